/*
 * Quartz job that resolves UpdateCheckService from the application container and runs its due
 * check; DisallowConcurrentExecution keeps runs from overlapping.
 */
using Autofac;
using DallaVik;
using Quartz;

namespace BusinessLogic.Services;

/// <summary>The scheduled update check (see UpdateCheckService.Schedule).</summary>
[DisallowConcurrentExecution]
public class UpdateCheckJob : IJob
{
    public static readonly JobKey Key = new("update-check");

    public Task Execute(IJobExecutionContext context) =>
        Program.Container.Resolve<UpdateCheckService>().CheckIfDue(context.CancellationToken);
}
