// Stand-in replacement for the NetCoreServer package, not the real library: written from its callers.
using System.Net.Sockets;

namespace NetCoreServer;

/// <summary>
/// One accepted client. Received bytes arrive in OnReceived on a pool thread, one read at a time;
/// Send writes whole buffers, one sender at a time.
/// </summary>
public class TcpSession
{
    private readonly object _sendLock = new();
    private Socket _socket;
    private int _disconnected;

    public TcpSession(TcpServer server)
    {
        Server = server;
    }

    public Guid Id { get; } = Guid.NewGuid();
    public TcpServer Server { get; }
    public bool IsConnected { get; private set; }

    internal void Connect(Socket socket)
    {
        _socket = socket;
        IsConnected = true;
        OnConnected();
        _ = ReceiveLoopAsync();
    }

    public bool Send(ReadOnlySpan<byte> buffer)
    {
        if (!IsConnected)
            return false;
        try
        {
            lock (_sendLock)
            {
                while (!buffer.IsEmpty)
                    buffer = buffer.Slice(_socket.Send(buffer));
            }
            return true;
        }
        catch (SocketException e)
        {
            OnError(e.SocketErrorCode);
            Disconnect();
            return false;
        }
        catch (ObjectDisposedException)
        {
            return false;
        }
    }

    /// <summary>Closes the connection once; later calls return false.</summary>
    public bool Disconnect()
    {
        if (Interlocked.Exchange(ref _disconnected, 1) != 0)
            return false;
        IsConnected = false;
        try
        {
            _socket.Shutdown(SocketShutdown.Both);
        }
        catch (SocketException)
        {
        }
        _socket.Close();
        Server.Unregister(this);
        OnDisconnected();
        return true;
    }

    protected virtual void OnConnected()
    {
    }

    protected virtual void OnDisconnected()
    {
    }

    protected virtual void OnReceived(byte[] buffer, long offset, long size)
    {
    }

    protected virtual void OnError(SocketError error)
    {
    }

    private async Task ReceiveLoopAsync()
    {
        byte[] buffer = new byte[8192];
        try
        {
            while (IsConnected)
            {
                int read = await _socket.ReceiveAsync(buffer, SocketFlags.None);
                if (read <= 0)
                    break;
                OnReceived(buffer, 0, read);
            }
        }
        catch (SocketException e)
        {
            if (IsConnected)
                OnError(e.SocketErrorCode);
        }
        catch (ObjectDisposedException)
        {
        }
        finally
        {
            Disconnect();
        }
    }
}
