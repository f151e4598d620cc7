/*
 * Owns three outbound channels and chooses one by method. SendMessage serialises a WsMessage to
 * JSON for the dashboard hub, while SendTcpMessage sends the same JSON to both messaging servers.
 * Init starts all three, and ReleaseServices stops the two servers. The typed overloads wrap an
 * object into a WsMessage.
 */
using System.Net;
using BusinessObjects;
using BusinessObjects.BusinessObjects;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace DallaVik;

/// <summary>
/// The dashboard hub and the two messaging servers: Server on every interface at Messaging:Port,
/// LocalServer on the loopback address at Messaging:LocalPort.
/// </summary>
public class MessagingService : IMessagingService
{
    public MessagingService(IConfiguration configuration, HubMessagingServer hub)
    {
        Hub = hub;
        // The ports default to 2021 and 2022 when the configuration keys are absent.
        Server = new MessagingServer(IPAddress.Any, configuration.GetValue("Messaging:Port", 2021));
        LocalServer = new MessagingServer(IPAddress.Loopback, configuration.GetValue("Messaging:LocalPort", 2022));
    }

    public IMessagingServer Server { get; }

    public IMessagingServer LocalServer { get; }

    public IMessagingServer Hub { get; }

    public void Init()
    {
        Server.Start();
        LocalServer.Start();
        Hub.Start();
    }

    public void ReleaseServices()
    {
        Server.Stop();
        LocalServer.Stop();
    }

    public void SendMessage(WsMessage wsMessage) => Hub.MulticastText(JsonConvert.SerializeObject(wsMessage));

    public void SendMessage<T>(WsMessageType type, T obj) => SendMessage(ToMessage(type, obj));

    public void SendTcpMessage(WsMessage wsMessage)
    {
        var text = JsonConvert.SerializeObject(wsMessage);
        // Both servers get identical text, so clients on either interface see the same messages.
        Server.MulticastText(text);
        LocalServer.MulticastText(text);
    }

    public void SendTcpMessage<T>(WsMessageType type, T obj) => SendTcpMessage(ToMessage(type, obj));

    /// <summary>
    /// Data holds the object's own JSON as a string, so the payload is JSON nested inside JSON. For
    /// example, an object {"a":1} travels as Data = "{\"a\":1}".
    /// </summary>
    private static WsMessage ToMessage<T>(WsMessageType type, T obj) => new() { Type = type, Data = JsonConvert.SerializeObject(obj) };
}
