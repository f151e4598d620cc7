// Stand-in replacement for the NetCoreServer package, not the real library: written from its callers.
using System.Net.Sockets;
using System.Text;

namespace NetCoreServer;

/// <summary>
/// A TCP session that reads the client's HTTP upgrade request, answers it, and then exchanges
/// WebSocket frames. Pings are answered with pongs and a client's close is answered and ends the
/// connection, unless a subclass overrides those callbacks.
/// </summary>
public class WsSession : TcpSession, IWebSocket
{
    // Bytes of the upgrade request until its blank line arrives.
    private MemoryStream _request = new();
    private int _closeSent;

    public WsSession(WsServer server) : base(server)
    {
        WebSocket = new WebSocket(this);
    }

    public WebSocket WebSocket { get; }

    public bool SendText(string text) => SendFrame(0x81, Encoding.UTF8.GetBytes(text));

    /// <summary>Sends a close frame with the status once; the client's answering close ends the connection.</summary>
    public bool Close(int status)
    {
        if (Interlocked.Exchange(ref _closeSent, 1) != 0)
            return false;
        return SendFrame(0x88, ReadOnlySpan<byte>.Empty, status);
    }

    private bool SendFrame(byte opcode, ReadOnlySpan<byte> payload, int status = 0)
    {
        if (!WebSocket.WsHandshaked)
            return false;
        lock (WebSocket.WsSendLock)
        {
            WebSocket.PrepareSendFrame(opcode, false, payload, status);
            return Send(WebSocket.WsSendBuffer);
        }
    }

    protected override void OnReceived(byte[] buffer, long offset, long size)
    {
        if (WebSocket.WsHandshaked)
        {
            WebSocket.PrepareReceiveFrame(buffer, offset, size);
            return;
        }
        if (_request == null)
            return;

        _request.Write(buffer, (int)offset, (int)size);
        byte[] data = _request.GetBuffer();
        int length = (int)_request.Length;
        int end = data.AsSpan(0, length).IndexOf("\r\n\r\n"u8);
        if (end < 0)
            return;
        _request = null;

        string[] lines = Encoding.ASCII.GetString(data, 0, end).Split("\r\n");
        var request = new HttpRequest();
        string[] begin = lines[0].Split(' ');
        if (begin.Length == 3)
            request.SetBegin(begin[0], begin[1], begin[2]);
        foreach (string line in lines.Skip(1))
        {
            int colon = line.IndexOf(':');
            if (colon > 0)
                request.SetHeader(line[..colon].Trim(), line[(colon + 1)..].Trim());
        }

        if (!WebSocket.PerformServerUpgrade(request, new HttpResponse()))
        {
            Disconnect();
            return;
        }
        // Frames the client sent right behind its request.
        if (end + 4 < length)
            WebSocket.PrepareReceiveFrame(data, end + 4, length - end - 4);
    }

    protected override void OnDisconnected()
    {
        if (WebSocket.WsHandshaked)
        {
            WebSocket.WsHandshaked = false;
            OnWsDisconnected();
        }
    }

    protected override void OnError(SocketError error) => OnWsError(error);

    public void SendUpgrade(HttpResponse response) => Send(response.ToBytes());

    public virtual void OnWsConnected(HttpRequest request)
    {
    }

    public virtual void OnWsDisconnected()
    {
    }

    public virtual void OnWsReceived(byte[] buffer, long offset, long size)
    {
    }

    public virtual void OnWsClose(byte[] buffer, long offset, long size, int status = 1000)
    {
        Close(status);
        Disconnect();
    }

    public virtual void OnWsPing(byte[] buffer, long offset, long size)
    {
        SendFrame(0x8A, new ReadOnlySpan<byte>(buffer, (int)offset, (int)size));
    }

    public virtual void OnWsPong(byte[] buffer, long offset, long size)
    {
    }

    public virtual void OnWsError(string error)
    {
        Disconnect();
    }

    public virtual void OnWsError(SocketError error)
    {
    }
}
