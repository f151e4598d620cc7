using Newtonsoft.Json;

namespace DallaVik;

/// <summary>
/// The startup state of this process. Every change is written to standard output as one line,
/// "DALLAVIK_STATUS {json}", so the launching process can follow it.
/// </summary>
public sealed class StartupStatus
{
    public static StartupStatus Current { get; } = new();

    public string Phase { get; private set; } = "starting";

    public int? Port { get; private set; }

    public void MarkListening(int port)
    {
        Port = port;
        SetPhase("listening");
    }

    public void SetPhase(string phase)
    {
        Phase = phase;
        Console.Out.WriteLine("DALLAVIK_STATUS " + JsonConvert.SerializeObject(new { phase, port = Port, exitCode = Environment.ExitCode }));
        Console.Out.Flush();
    }

    public void MarkReady() => SetPhase("ready");

    /// <summary>The code becomes the process exit code.</summary>
    public void MarkFatal(int exitCode)
    {
        Environment.ExitCode = exitCode;
        SetPhase("fatal");
    }
}
