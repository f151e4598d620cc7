using System;
using System.Text;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using Newtonsoft.Json;
using Serilog;

namespace DallaVik
{
    /// <summary>
    /// Turns one received text frame into a WsMessage for the signal handler. The hub sessions and
    /// the messaging servers' sessions share it, so both take the same messages.
    /// </summary>
    internal static class WsFrameDispatcher
    {
        /// <summary>
        /// The server is where the handler answers, normally the session the frame came from. A
        /// frame that is not a WsMessage is logged and dropped, and the session stays open.
        /// </summary>
        public static void Dispatch(byte[] buffer, long offset, long size, ISignalHandler handler,
                                    IMessagingServer server, ILogger log, Guid sessionId)
        {
            WsMessage message;
            try
            {
                message = JsonConvert.DeserializeObject<WsMessage>(Encoding.UTF8.GetString(buffer, (int)offset, (int)size));
            }
            catch (JsonException e)
            {
                log.Warning($"Session {sessionId} sent a frame that is not a WsMessage: {e.Message}");
                return;
            }
            if (message == null)
            {
                log.Warning($"Session {sessionId} sent an empty frame");
                return;
            }

            // A failing request is logged; it does not end the session.
            try
            {
                handler.ProcessMessage(message, server);
            }
            catch (Exception e)
            {
                log.Error(e, $"Session {sessionId}: processing {message.Type} failed");
            }
        }
    }
}
