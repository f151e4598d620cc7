// Stand-in replacement for the NetCoreServer package, not the real library: written from its callers.
using System.Net.Sockets;

namespace NetCoreServer;

/// <summary>
/// What a <see cref="WebSocket"/> calls back: the upgrade response to send, the connection, and
/// each received message or control frame. Buffers are only valid during the call.
/// </summary>
public interface IWebSocket
{
    void OnWsConnected(HttpRequest request);
    void OnWsDisconnected();
    void OnWsReceived(byte[] buffer, long offset, long size);
    void OnWsClose(byte[] buffer, long offset, long size, int status = 1000);
    void OnWsPing(byte[] buffer, long offset, long size);
    void OnWsPong(byte[] buffer, long offset, long size);
    void OnWsError(string error);
    void OnWsError(SocketError error);
    void SendUpgrade(HttpResponse response);
}
