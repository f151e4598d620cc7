/*
 * Brings up the main and messaging services, then creates and starts the Quartz scheduler and
 * hands it to the update check to schedule its job. ReleaseServices stops the scheduler and then
 * releases the messaging service; before Initialize it skips the scheduler.
 */
using Autofac;
using BusinessLogic.Services;
using BusinessObjects;
using DallaVik;
using Microsoft.Extensions.Configuration;
using Quartz;
using Quartz.Impl;
using Serilog;

namespace BusinessLogic;

/// <summary>
/// Starts the main service and the Quartz scheduler that runs the background jobs.
/// </summary>
public class QuartzServer
{
    private static readonly ILogger log = Log.ForContext<QuartzServer>();

    public static QuartzServer Server { get; } = new();

    public IScheduler Scheduler { get; private set; }

    public void Initialize(string angularFolder, string environmentName)
    {
        log.Information("Starting services ({Environment}), web folder {Folder}", environmentName, angularFolder);
        // Resolved only so the container builds it; the instance is not kept here.
        Program.Container.Resolve<IMainService>();
        Program.Container.Resolve<IMessagingService>().Init();
        Scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
        Scheduler.Start().GetAwaiter().GetResult();
        Program.Container.Resolve<UpdateCheckService>().Schedule(Scheduler);
    }

    public void ReleaseServices(IConfiguration configuration)
    {
        Scheduler?.Shutdown(waitForJobsToComplete: false).GetAwaiter().GetResult();
        // Cleared so that a second call skips the shutdown.
        Scheduler = null;
        (Program.Container?.Resolve<IMessagingService>() as MessagingService)?.ReleaseServices();
    }
}
