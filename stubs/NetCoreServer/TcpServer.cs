// Stand-in replacement for the NetCoreServer package, not the real library: written from its callers.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace NetCoreServer;

/// <summary>
/// A TCP listener that makes one session per accepted client through CreateSession. A null
/// session refuses the client: its connection is closed.
/// </summary>
public class TcpServer
{
    private Socket _listener;
    internal readonly ConcurrentDictionary<Guid, TcpSession> Sessions = new();

    public TcpServer(IPAddress address, int port)
    {
        Address = address;
        Port = port;
    }

    public IPAddress Address { get; }

    /// <summary>The port listened on; after Start, the one the system gave when 0 was asked for.</summary>
    public int Port { get; private set; }

    public bool IsStarted { get; private set; }

    public virtual bool Start()
    {
        if (IsStarted)
            return false;
        _listener = new Socket(Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        _listener.Bind(new IPEndPoint(Address, Port));
        _listener.Listen();
        Port = ((IPEndPoint)_listener.LocalEndPoint!).Port;
        IsStarted = true;
        _ = AcceptLoopAsync(_listener);
        return true;
    }

    /// <summary>Stops listening and disconnects every session.</summary>
    public virtual bool Stop()
    {
        if (!IsStarted)
            return false;
        IsStarted = false;
        _listener.Close();
        foreach (TcpSession session in Sessions.Values)
            session.Disconnect();
        return true;
    }

    protected virtual TcpSession CreateSession() => new TcpSession(this);

    protected virtual void OnError(SocketError error)
    {
    }

    internal void Unregister(TcpSession session) => Sessions.TryRemove(session.Id, out _);

    private async Task AcceptLoopAsync(Socket listener)
    {
        while (IsStarted)
        {
            Socket socket;
            try
            {
                socket = await listener.AcceptAsync();
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch (SocketException e)
            {
                // Closing the listener in Stop ends a pending accept with an error.
                if (IsStarted)
                    OnError(e.SocketErrorCode);
                continue;
            }

            TcpSession session = CreateSession();
            if (session == null)
            {
                socket.Close();
                continue;
            }
            Sessions[session.Id] = session;
            session.Connect(socket);
        }
    }
}
