using System.Collections.Concurrent;
using Autofac;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using Newtonsoft.Json;
using Serilog;

namespace DallaVik;

/// <summary>
/// Answers the requests the dashboards and the messaging servers' clients send as WsMessages,
/// to the session they came from; the answer carries the request's type and its payload as JSON.
/// Posted signals wait, by flags and object, until they are listened for.
/// </summary>
public class SignalHandler : ISignalHandler
{
    private static readonly ILogger log = Log.ForContext<SignalHandler>();
    private readonly ConcurrentDictionary<(long Flags, long ObjectId), SignalInfo> posted = new();

    private static ITerminalEvents Crypto => Program.Container.ResolveNamed<ITerminalEvents>("crypto");

    /// <summary>The signal posted for the flags and object, taken once; null when none waits.</summary>
    public SignalInfo ListenSignal(long flags, long objectId) =>
        posted.TryRemove((flags, objectId), out var signal) ? signal : null;

    public void PostSignal(SignalInfo signal, IMessagingServer server)
    {
        posted[(signal.Flags, signal.ObjectId)] = signal;
        server?.MulticastText(JsonConvert.SerializeObject(signal));
    }

    /// <summary>
    /// GetAllText and ClearLog take a log key in Data (empty for the main log), WriteLog the text
    /// for the main log, UpdateCryptoPosition a position whose Role the client changed.
    /// </summary>
    public void ProcessMessage(WsMessage wsMessage, IMessagingServer server)
    {
        var webLog = Program.Container.Resolve<IWebLog>();
        switch (wsMessage.Type)
        {
            case WsMessageType.GetAllText:
                Reply(server, wsMessage.Type, string.IsNullOrEmpty(wsMessage.Data) ? webLog.GetAllText() : webLog.GetAllText(wsMessage.Data));
                break;
            case WsMessageType.ClearLog:
                if (string.IsNullOrEmpty(wsMessage.Data)) webLog.ClearLog();
                else webLog.ClearLog(wsMessage.Data);
                break;
            case WsMessageType.WriteLog:
                webLog.Log(wsMessage.Data);
                break;
            case WsMessageType.GetAllPositions:
                Reply(server, wsMessage.Type, JsonConvert.SerializeObject(Program.Container.Resolve<ITerminalEvents>().GetAllPositions()));
                break;
            case WsMessageType.GetCryptoPositions:
                Reply(server, wsMessage.Type, JsonConvert.SerializeObject(Crypto.GetAllPositions()));
                break;
            case WsMessageType.UpdateCryptoPosition:
                Crypto.UpdatePositionFromClient(JsonConvert.DeserializeObject<PositionInfo>(wsMessage.Data));
                break;
            case WsMessageType.UpdateBalance:
                Reply(server, wsMessage.Type, JsonConvert.SerializeObject(Crypto.GetTodayStat().GetAwaiter().GetResult()));
                break;
            default:
                log.Warning("No handler for {Type} messages", wsMessage.Type);
                break;
        }
    }

    private static void Reply(IMessagingServer server, WsMessageType type, string data) =>
        server.MulticastText(JsonConvert.SerializeObject(new WsMessage { Type = type, Data = data }));
}
