/*
 * Drives the dashboard hub at HubMessagingServer.Path on the test host, and the messaging service
 * on its own TCP port, with real ClientWebSocket clients. Both exchange WsMessage objects as JSON
 * text frames. Send writes one frame, Receive reads one whole message, and Ask combines them and
 * requires a reply of the same type. Tests read the crypto positions manager after
 * CryptoTests.UseStandInExchanges, the default positions manager, and the signal handler from the
 * container. Recorder takes the server's place for the signal handler so its multicast texts can
 * be counted.
 */
using System.Net;
using System.Net.WebSockets;
using System.Text;
using Autofac;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using DallaVik;
using Newtonsoft.Json;
using Xunit;

namespace Tests;

/// <summary>The dashboard hub and the messaging servers, driven by real WebSocket clients.</summary>
[Collection("backend")]
public class HubTests(BackendHost host)
{
    private static IContainer Container => (IContainer)DallaVik.Program.Container;

    /// <summary>
    /// Options are applied before ConnectAsync, because ClientWebSocketOptions can no longer be
    /// changed once the socket has connected.
    /// </summary>
    private async Task<ClientWebSocket> ConnectHub(Action<ClientWebSocketOptions> options = null)
    {
        var socket = new ClientWebSocket();
        options?.Invoke(socket.Options);
        await socket.ConnectAsync(new Uri($"ws://{host.Client.BaseAddress!.Authority}{HubMessagingServer.Path}"), CancellationToken.None);
        return socket;
    }

    internal static Task Send(WebSocket socket, string text) =>
        socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);

    /// <summary>
    /// Reads into a 64 KiB buffer and appends each fragment until EndOfMessage. The token cancels
    /// the wait after timeoutMs, which defaults to 10 s. A close frame instead of text fails the
    /// type assertion.
    /// </summary>
    internal static async Task<WsMessage> Receive(WebSocket socket, int timeoutMs = 10_000)
    {
        using var timeout = new CancellationTokenSource(timeoutMs);
        var buffer = new byte[1 << 16];
        var text = new StringBuilder();
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, timeout.Token);
            text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
        } while (!result.EndOfMessage);
        Assert.Equal(WebSocketMessageType.Text, result.MessageType);
        return JsonConvert.DeserializeObject<WsMessage>(text.ToString());
    }

    /// <summary>
    /// Ask takes the very next frame as the reply, so it fits only request types the server
    /// answers.
    /// </summary>
    private static async Task<WsMessage> Ask(WebSocket socket, WsMessageType type, string data = null)
    {
        await Send(socket, JsonConvert.SerializeObject(new WsMessage { Type = type, Data = data }));
        var reply = await Receive(socket);
        Assert.Equal(type, reply.Type);
        return reply;
    }

    [Fact]
    public async Task A_plain_get_is_refused_and_an_upgrade_connects()
    {
        // A plain GET without an upgrade is turned away with 400 and a text body.
        var plain = await host.Client.GetAsync(HubMessagingServer.Path);
        Assert.Equal(HttpStatusCode.BadRequest, plain.StatusCode);
        Assert.Equal("WebSocket upgrade required", await plain.Content.ReadAsStringAsync());

        using var socket = await ConnectHub();
        Assert.Equal(WebSocketState.Open, socket.State);
        // Awaiting CloseAsync completes the close handshake, so the state reads Closed right
        // after.
        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
        Assert.Equal(WebSocketState.Closed, socket.State);
    }

    [Fact]
    public async Task Logs_are_read_written_and_cleared_and_a_bad_frame_leaves_the_session_open()
    {
        using var socket = await ConnectHub();
        // WriteLog gets no reply. The following Ask takes the next frame, so any reply to the log
        // write, the non-JSON text or the typeless object would fail its type check.
        await Send(socket, JsonConvert.SerializeObject(new WsMessage { Type = WsMessageType.WriteLog, Data = "hello from the dashboard" }));
        await Send(socket, "this is not a message");
        await Send(socket, "{\"Data\":\"no type\"}");
        Assert.Contains("hello from the dashboard", (await Ask(socket, WsMessageType.GetAllText)).Data);

        await Send(socket, JsonConvert.SerializeObject(new WsMessage { Type = WsMessageType.ClearLog }));
        // Clearing leaves an empty string, not null.
        Assert.Equal("", (await Ask(socket, WsMessageType.GetAllText)).Data);
    }

    [Fact]
    public async Task Positions_and_balances_are_answered_and_a_client_role_is_taken_over()
    {
        await CryptoTests.UseStandInExchanges(host);
        using var socket = await ConnectHub();

        var crypto = JsonConvert.DeserializeObject<List<PositionInfo>>((await Ask(socket, WsMessageType.GetCryptoPositions)).Data);
        var btc = Assert.Single(crypto, p => p.Role == "RegularTrail");

        // The role is changed on the client and pushed without waiting for a reply. The check on
        // the manager comes after the UpdateBalance round trip on the same socket.
        btc.Role = "ShouldBeClosed";
        await Send(socket, JsonConvert.SerializeObject(new WsMessage { Type = WsMessageType.UpdateCryptoPosition, Data = JsonConvert.SerializeObject(btc) }));
        var balance = JsonConvert.DeserializeObject<TodayStat>((await Ask(socket, WsMessageType.UpdateBalance)).Data);
        // 3500 is the same stable balance that the Hyperliquid crypto test derives.
        Assert.Equal(3500m, balance.BalanceStable);
        var manager = (PositionsManagerBase)Container.ResolveNamed<ITerminalEvents>("crypto");
        Assert.Equal("ShouldBeClosed", manager.getPosition(btc.Ticket).Role);
    }

    [Fact]
    public async Task Position_changes_reach_every_dashboard_and_pings_keep_the_session()
    {
        // Only the first client sends pings every 100 ms and allows 1 s for the answer.
        using var first = await ConnectHub(o => { o.KeepAliveInterval = TimeSpan.FromMilliseconds(100); o.KeepAliveTimeout = TimeSpan.FromSeconds(1); });
        using var second = await ConnectHub();
        // Starting the receive first keeps a read pending through the 1.5 s delay, which is longer
        // than the 1 s keep-alive timeout. The final Open state therefore shows the pings were
        // answered.
        var firstReceive = Receive(first);
        await Task.Delay(1500);

        // The unnamed ITerminalEvents is the default manager, unlike the one named "crypto".
        var manager = (PositionsManagerBase)Container.Resolve<ITerminalEvents>();
        manager.AddOrders(0, 5, [new PositionInfo { Ticket = 424242, Symbol = "EURUSD", Account = 5 }]);

        // Both clients, with and without keep-alive, must get the same InsertPosition message for
        // the new ticket.
        foreach (var message in new[] { await firstReceive, await Receive(second) })
        {
            Assert.Equal(WsMessageType.InsertPosition, message.Type);
            Assert.Equal(424242, JsonConvert.DeserializeObject<PositionInfo>(message.Data).Ticket);
        }
        Assert.Equal(WebSocketState.Open, first.State);
    }

    [Fact]
    public async Task The_messaging_server_dispatches_like_the_hub_and_takes_tcp_broadcasts()
    {
        var messaging = Container.Resolve<IServiceProvider>().GetService(typeof(IMessagingService)) as IMessagingService;
        // The messaging service listens on its own port, read by casting LocalServer to
        // NetCoreServer.TcpServer.
        var port = ((NetCoreServer.TcpServer)messaging!.LocalServer).Port;
        using var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);

        await Send(socket, JsonConvert.SerializeObject(new WsMessage { Type = WsMessageType.WriteLog, Data = "from a terminal" }));
        Assert.Contains("from a terminal", (await Ask(socket, WsMessageType.GetAllText)).Data);

        // SendTcpMessage reaches the WebSocket client as an ordinary message, with the double 1.5
        // carried as the string "1.5".
        messaging.SendTcpMessage(WsMessageType.ChartValue, 1.5);
        var broadcast = await Receive(socket);
        Assert.Equal((WsMessageType.ChartValue, "1.5"), (broadcast.Type, broadcast.Data));
    }

    /// <summary>
    /// Records every multicast text and reports success, so the handler's output can be counted.
    /// </summary>
    private sealed class Recorder : IMessagingServer
    {
        public readonly List<string> Texts = [];
        public bool MulticastText(string text) { Texts.Add(text); return true; }
        public bool Start() => true;
        public bool Stop() => true;
    }

    [Fact]
    public void A_posted_signal_goes_to_the_server_and_is_listened_for_once()
    {
        var handler = Container.Resolve<ISignalHandler>();
        var server = new Recorder();
        // One signal with the Expert flag and object 77 must produce exactly one multicast text.
        handler.PostSignal(new SignalInfo { Id = (int)EnumSignals.SIGNAL_CHECK_BALANCE, Flags = (long)SignalFlags.Expert, ObjectId = 77 }, server);

        Assert.Equal((int)EnumSignals.SIGNAL_CHECK_BALANCE, JsonConvert.DeserializeObject<SignalInfo>(Assert.Single(server.Texts)).Id);
        // Listening with the Server flag finds nothing. The Expert flag returns the signal once,
        // and a second listen finds it already taken.
        Assert.Null(handler.ListenSignal((long)SignalFlags.Server, 77));
        Assert.Equal(77, handler.ListenSignal((long)SignalFlags.Expert, 77).ObjectId);
        Assert.Null(handler.ListenSignal((long)SignalFlags.Expert, 77));

        // ChartDone adds no text, so the count stays at one.
        handler.ProcessMessage(new WsMessage { Type = WsMessageType.ChartDone }, server);
        Assert.Single(server.Texts);
    }
}
