/*
 * Standalone NetCoreServer WebSocket server that creates one MessageSession per accepted
 * connection, using the ISignalHandler resolved from the application container.
 */
using System.Net;
using Autofac;
using BusinessObjects;
using Serilog;

namespace DallaVik
{
    public class MessagingServer : NetCoreServer.WsServer, IMessagingServer
    {
        private static readonly Serilog.ILogger log = Log.ForContext<MessagingServer>();

        public MessagingServer(IPAddress address, int port) : base(address, port)
        {
        }

        protected override NetCoreServer.TcpSession CreateSession()
        {
            // No session is created while the container is not yet built or no handler resolves.
            if (Program.Container == null)
                return null;

            ISignalHandler signalHandler = Program.Container.Resolve<ISignalHandler>();
            if (signalHandler != null)
                return new MessageSession(this, log, signalHandler);

            return null;
        }

        protected override void OnError(System.Net.Sockets.SocketError error)
        {
            log.Error($"WebSocket server caught an error with code {error}");
        }

        bool IMessagingServer.MulticastText(string text)
        {
            // Forwards to the base server's broadcast to connected sessions.
            return MulticastText(text);
        }
    }
}
