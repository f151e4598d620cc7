/*
 * Runs the desktop backend's domain startup once the web host is listening, publishing each phase
 * through the shared StartupStatus. StartAsync registers service release for shutdown and, when a
 * parent process ID is known, watches stdin and the parent process so the sidecar stops with them.
 * ExecuteAsync waits for the host's started signal, marks the status as listening, and then runs
 * Initialize on a thread-pool thread. Initialize migrates the vault, runs startup checks and
 * initializes the scheduler, moving the phase from "migrating-vault" to "init" to "scheduler" and
 * then to ready. Any failure marks the status fatal with an exit code and stops the application.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using BusinessLogic;
using BusinessLogic.Services;
using Serilog;
namespace DallaVik;

/// <summary>
/// Desktop sidecar startup. The HTTP listener starts first; the domain startup then runs in the background
/// while its phase is published, so clients can observe it and retry.
/// </summary>
public sealed class DesktopStartupHostedService : BackgroundService
{
    private static readonly ILogger log = Log.ForContext<DesktopStartupHostedService>();
    private readonly IHostApplicationLifetime lifetime;
    private readonly IConfiguration config;
    private readonly IWebHostEnvironment env;
    private readonly StartupStatus status = StartupStatus.Current;

    public DesktopStartupHostedService(IHostApplicationLifetime lifetime, IConfiguration config,
        IWebHostEnvironment env)
    {
        this.lifetime = lifetime;
        this.config = config;
        this.env = env;
    }

    public override Task StartAsync(CancellationToken cancellationToken)
    {
        // This is registered before startup work begins, so services are still released if
        // shutdown arrives while initialization is running.
        lifetime.ApplicationStopping.Register(ReleaseServices);
        if (SidecarLifetime.ParentPid is int parentPid)
        {
            SidecarLifetime.WatchStdin(Console.In, lifetime, Info);
            SidecarLifetime.WatchParent(parentPid, lifetime,
                poll: SidecarLifetime.ParentPollInterval, info: Info);
            log.Information("[Desktop] Watching parent process {ParentPid} and stdin", parentPid);
        }
        return base.StartAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // "Listening" must mean reachable: wait for the host to report started before publishing status.
        var started = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // The await using declarations dispose both registrations when the method leaves, so
        // neither callback can fire on a completed method.
        await using var startedRegistration = lifetime.ApplicationStarted.Register(() => started.TrySetResult());
        await using var cancellationRegistration = stoppingToken.Register(() => started.TrySetCanceled());
        // If stopping is requested before the host has started, the task is cancelled and the
        // method returns without publishing any status.
        try { await started.Task; }
        catch (OperationCanceledException) { return; }
        status.MarkListening(2020);
        // keep migration and startup side effects off the hosting thread.
        await Task.Run(Initialize, stoppingToken);
    }

    private void Initialize()
    {
        try
        {
            // Exit code 11 is used when migration reports failure, and 12 when any step throws.
            if (!MigrateVault()) { Fatal(11); return; }
            status.SetPhase("init");
            Startup.RunStartupChecks();
            status.SetPhase("scheduler");
            QuartzServer.Server.Initialize(Startup.AngularFolder, env.EnvironmentName);
            status.MarkReady();
            log.Information("[Desktop] Startup complete");
        }
        catch (Exception ex)
        {
            log.Fatal(ex, "[Desktop] Startup failed: {Message}", ex.Message);
            Fatal(12);
        }
    }

    /// <summary>
    /// Brings an existing, not encrypted desktop vault up to date.
    /// </summary>
    private bool MigrateVault()
    {
        status.SetPhase("migrating-vault");
        var path = Program.DesktopVaultPath;
        // No path, a missing file or an encrypted vault all count as success, because there is
        // nothing here to migrate.
        if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path) || DbSecurity.IsEncryptedPath(path))
            return true;
        // The migrator writes its progress to the log and can update the published phase through
        // the callback.
        var migration = VaultMigrator.EnsureUpToDate(path, progress: Info, phase: status.SetPhase);
        if (migration.Success) return true;
        log.Error("[Desktop] Vault {Path} was not migrated: {Error}", path, migration.Error);
        // The failure is also written to standard error, in addition to the log.
        Console.Error.WriteLine("Vault migration failed: " + migration.Error);
        return false;
    }

    private void Fatal(int exitCode)
    {
        // The status is marked fatal before stopping, so observers see the exit code before the
        // host goes down.
        status.MarkFatal(exitCode);
        lifetime.StopApplication();
    }

    /// <summary>
    /// Runs in the ApplicationStopping callback, so exceptions are logged as warnings instead of
    /// propagating.
    /// </summary>
    private void ReleaseServices()
    {
        try
        {
            QuartzServer.Server.ReleaseServices(config);
            log.Information("[Desktop] Scheduler and services released");
        }
        catch (Exception ex)
        {
            log.Warning(ex, "[Desktop] Releasing services failed: {Message}", ex.Message);
        }
    }

    private static void Info(string message) => log.Information("{Message}", message);
}
