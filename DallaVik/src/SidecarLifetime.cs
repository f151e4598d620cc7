using System.Diagnostics;

namespace DallaVik;

/// <summary>
/// Ties the back end to the process that launched it: it stops when that process ends or closes
/// our standard input.
/// </summary>
public static class SidecarLifetime
{
    /// <summary>The launching process, given as --ParentPid; null when none is.</summary>
    public static int? ParentPid { get; set; }

    public static TimeSpan ParentPollInterval { get; set; } = TimeSpan.FromSeconds(2);

    public static void WatchStdin(TextReader input, IHostApplicationLifetime lifetime, Action<string> info)
    {
        new Thread(() =>
        {
            try
            {
                while (input.ReadLine() != null) { }
            }
            catch (IOException) { }
            info("Standard input closed, stopping");
            lifetime.StopApplication();
        }) { IsBackground = true, Name = "stdin watcher" }.Start();
    }

    public static void WatchParent(int parentPid, IHostApplicationLifetime lifetime, TimeSpan poll, Action<string> info)
    {
        Task.Run(async () =>
        {
            while (IsRunning(parentPid))
                await Task.Delay(poll);
            info($"Parent process {parentPid} ended, stopping");
            lifetime.StopApplication();
        });
    }

    private static bool IsRunning(int pid)
    {
        try
        {
            using var process = Process.GetProcessById(pid);
            return !process.HasExited;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
}
