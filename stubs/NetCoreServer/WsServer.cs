// Stand-in replacement for the NetCoreServer package, not the real library: written from its callers.
using System.Net;
using System.Text;

namespace NetCoreServer;

/// <summary>A TCP server whose sessions speak WebSocket once their upgrade is done.</summary>
public class WsServer : TcpServer
{
    // Builds the frames every session gets; its send buffer is used only under its send lock.
    private readonly WebSocket _frameWs = new((IWebSocket)null);

    public WsServer(IPAddress address, int port) : base(address, port)
    {
    }

    protected override TcpSession CreateSession() => new WsSession(this);

    /// <summary>Sends one text frame to every upgraded session. False when the server is not started.</summary>
    public bool MulticastText(string text)
    {
        if (!IsStarted)
            return false;
        lock (_frameWs.WsSendLock)
        {
            _frameWs.PrepareSendFrame(0x81, false, Encoding.UTF8.GetBytes(text));
            foreach (TcpSession session in Sessions.Values)
                if (session is WsSession ws && ws.WebSocket.WsHandshaked)
                    ws.Send(_frameWs.WsSendBuffer);
        }
        return true;
    }

    /// <summary>Sends every session a close frame with 1001 (going away) before disconnecting it.</summary>
    public override bool Stop()
    {
        foreach (TcpSession session in Sessions.Values)
            (session as WsSession)?.Close(1001);
        return base.Stop();
    }
}
