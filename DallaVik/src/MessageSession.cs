/*
 * Represents one WebSocket connection on a MessagingServer. Incoming frames go to
 * WsFrameDispatcher with this session passed as the reply target. The session implements
 * IMessagingServer so that handler replies go through SendText to this client alone. Connection
 * events and errors are logged.
 */
using System.Net.Sockets;
using BusinessObjects;
using NetCoreServer;
using Serilog;

namespace DallaVik
{
    /// <summary>
    /// One client of a MessagingServer. Its text frames go through WsFrameDispatcher like the hub's,
    /// and as the IMessagingServer the handler answers to, it sends only to this client.
    /// </summary>
    public class MessageSession : WsSession, IMessagingServer
    {
        private readonly ILogger _log;
        private readonly ISignalHandler _handler;

        public MessageSession(MessagingServer server, ILogger log, ISignalHandler handler) : base(server)
        {
            _log = log;
            _handler = handler;
        }

        public override void OnWsConnected(NetCoreServer.HttpRequest request)
        {
            _log.Debug($"WebSocket session {Id} connected");
        }

        public override void OnWsDisconnected()
        {
            _log.Debug($"WebSocket session {Id} disconnected");
        }

        public override void OnWsReceived(byte[] buffer, long offset, long size)
        {
            WsFrameDispatcher.Dispatch(buffer, offset, size, _handler, this, _log, Id);
        }

        public override void OnWsError(string error)
        {
            _log.Warning($"WebSocket session {Id} error: {error}");
            // The text-error overload passes on to the base handling after logging.
            base.OnWsError(error);
        }

        public override void OnWsError(SocketError error)
        {
            // The socket-code overload only logs.
            _log.Warning($"WebSocket session {Id} caught an error with code {error}");
        }

        bool IMessagingServer.MulticastText(string text)
        {
            // A "multicast" from the handler becomes a send to this one client.
            return SendText(text);
        }

        bool IMessagingServer.Start()
        {
            // The session is already open when it can receive, so Start has nothing to do and
            // reports success.
            return true;
        }

        bool IMessagingServer.Stop()
        {
            // 1000 is the WebSocket normal-closure status code.
            return Close(1000);
        }
    }
}
