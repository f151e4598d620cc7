/*
 * Starts the built back end as a separate dotnet process on a free loopback port, with its own
 * temporary data directory. It then follows the start-up through the status lines the process
 * prints on standard output. Each test checks one way the process ends, along with its exit code:
 * standard input closing, the watched parent process dying, or a vault that fails to migrate.
 */
using System.Diagnostics;
using System.Net;
using System.Data.SQLite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

/// <summary>The back end started as its own process, as the launching program starts it.</summary>
public class StartupTests
{
    private static Process Start(string dataDir, int port, int? parentPid = null)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardInput = true,
            UseShellExecute = false
        };
        // ParentPid defaults to the test runner's own id, so the child is tied to a live process
        // unless a test names another.
        foreach (var arg in new[] { typeof(DallaVik.Program).Assembly.Location, "--urls", $"http://127.0.0.1:{port}", "--ParentPid", (parentPid ?? Environment.ProcessId).ToString(), "--Messaging:Port", "0", "--Messaging:LocalPort", "0" })
            info.ArgumentList.Add(arg);
        info.Environment["DALLAVIK_DATA_DIR"] = dataDir;
        return Process.Start(info);
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick a free port, which is read back and released so the back end
        // can bind it.
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static async Task<List<string>> PhasesUntil(Process process, string last)
    {
        var phases = new List<string>();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        // Only lines starting with DALLAVIK_STATUS and a space are taken, and the rest of each is
        // parsed as JSON for its phase. Reading stops at the wanted phase or at the end of output;
        // after 60 seconds the token cancels the read, which throws.
        while (await process.StandardOutput.ReadLineAsync(timeout.Token) is { } line)
        {
            if (!line.StartsWith("DALLAVIK_STATUS ")) continue;
            phases.Add(JObject.Parse(line["DALLAVIK_STATUS ".Length..]).Value<string>("phase"));
            if (phases[^1] == last) break;
        }
        return phases;
    }

    [Fact]
    public async Task Desktop_start_publishes_its_phases_gives_the_owner_a_token_and_stops_when_stdin_closes_closing_the_hub()
    {
        var port = FreePort();
        using var process = Start(Directory.CreateTempSubdirectory("dallavik-desktop").FullName, port);

        // The phases must come in exactly this order, with nothing else before ready.
        Assert.Equal(new[] { "listening", "migrating-vault", "init", "scheduler", "ready" }, await PhasesUntil(process, "ready"));

        using var client = new HttpClient();
        // The bootstrap route needs no token and answers with the owner's credentials: the seeded
        // administrator with ADMIN privilege.
        var token = JObject.Parse(await client.GetStringAsync($"http://127.0.0.1:{port}/api/token/bootstrap"));
        Assert.Equal(BackendHost.Admin, token.Value<string>("userName"));
        Assert.Equal("ADMIN", token.Value<string>("privilege"));

        using var hub = new System.Net.WebSockets.ClientWebSocket();
        await hub.ConnectAsync(new Uri($"ws://127.0.0.1:{port}{DallaVik.HubMessagingServer.Path}"), CancellationToken.None);

        // Closing standard input is the stop signal. The hub must first close its socket with
        // EndpointUnavailable, then the process must exit with code 0 within 30 seconds.
        process.StandardInput.Close();
        var closing = await hub.ReceiveAsync(new byte[256], new CancellationTokenSource(30_000).Token);
        Assert.Equal(System.Net.WebSockets.WebSocketCloseStatus.EndpointUnavailable, closing.CloseStatus);
        Assert.True(process.WaitForExit(30_000));
        Assert.Equal(0, process.ExitCode);
    }

    [Fact]
    public async Task The_back_end_stops_when_its_parent_process_ends()
    {
        // A sleeping process serves as the parent; killing it must stop the back end with exit
        // code 0.
        using var parent = Process.Start("sleep", "120");
        using var process = Start(Directory.CreateTempSubdirectory("dallavik-parent").FullName, FreePort(), parent.Id);
        Assert.Equal("ready", (await PhasesUntil(process, "ready"))[^1]);

        parent.Kill();
        Assert.True(process.WaitForExit(30_000));
        Assert.Equal(0, process.ExitCode);
    }

    [Fact]
    public async Task A_vault_that_cannot_be_migrated_stops_the_program_with_exit_code_11()
    {
        var dir = Directory.CreateTempSubdirectory("dallavik-badvault").FullName;
        using (var connection = new SQLiteConnection($"Data Source={Path.Combine(dir, "vault.db")}"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            // A view named Person, placed in vault.db before start, makes the migration fail; the
            // process reports this as phase fatal and exit code 11.
            command.CommandText = "CREATE VIEW Person AS SELECT 1 AS Id";
            command.ExecuteNonQuery();
        }
        using var process = Start(dir, FreePort());

        Assert.Equal("fatal", (await PhasesUntil(process, "fatal"))[^1]);
        Assert.True(process.WaitForExit(30_000));
        Assert.Equal(11, process.ExitCode);
    }
}
