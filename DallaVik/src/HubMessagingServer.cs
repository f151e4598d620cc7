/*
 * Serves dashboard clients over WebSocket at a fixed path and broadcasts text messages to every
 * connected session. HandleAsync checks the upgrade request, stopping state and container
 * readiness, resolves the signal handler, and keeps the request open while the session runs.
 * Sessions are held in a concurrent map keyed by session Id through Register and Unregister.
 * MulticastText builds a single text frame once and enqueues the same bytes on every session.
 * Stop, also triggered when the application is stopping, closes all sessions with status 1001 and
 * makes new requests return 503.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using BusinessObjects;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Hosting;
using NetCoreServer;
using Serilog;

namespace DallaVik;
public sealed class HubMessagingServer : IMessagingServer
{
    public const string Path = "/hub/dashboard";
    private static readonly ILogger log = Log.ForContext<HubMessagingServer>();
    private readonly ConcurrentDictionary<Guid, HubSession> _sessions = new();
    private readonly object _frameLock = new();
    /// <summary>
    /// Created without a connection and used only to build frames; its send buffer is reused for
    /// each frame, which is why _frameLock guards it.
    /// </summary>
    private readonly WebSocket _frameWs = new((IWebSocket)null!);
    private volatile bool _stopping;

    public int ConnectionCount => _sessions.Count;

    public HubMessagingServer(IHostApplicationLifetime lifetime)
    {
        lifetime?.ApplicationStopping.Register(() => Stop());
    }

    public bool Start() => true;

    public bool Stop()
    {
        _stopping = true;
        foreach (HubSession session in _sessions.Values)
            session.Close(1001, "Server shutting down");
        return true;
    }

    public bool MulticastText(string text)
    {
        // With no sessions this returns false without building a frame.
        if (_sessions.IsEmpty) return false;
        byte[] payload = Encoding.UTF8.GetBytes(text);
        byte[] frame;
        lock (_frameLock)
        {
            // The first frame byte is 0x81, which per the WebSocket framing rules is a final frame
            // carrying text.
            _frameWs.PrepareSendFrame(129, false, payload);
            // The bytes are copied out while the lock is still held, because the next call reuses
            // the buffer; every session then gets the same array.
            frame = _frameWs.WsSendBuffer.AsSpan().ToArray();
        }
        foreach (HubSession session in _sessions.Values)
            session.EnqueueRawFrame(frame);
        return true;
    }

    public async Task HandleAsync(HttpContext context)
    {
        IHttpUpgradeFeature? upgradeFeature = context.Features.Get<IHttpUpgradeFeature>();
        if (upgradeFeature == null || !upgradeFeature.IsUpgradableRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            await context.Response.WriteAsync("WebSocket upgrade required");
            return;
        }
        if (_stopping)
        {
            // Drain: reject new clients while existing sessions close themselves.
            context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
            return;
        }
        if (Program.Container == null)
        {
            context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
            // The container is not built yet, so the client is told to retry after 2 seconds.
            context.Response.Headers.RetryAfter = "2";
            return;
        }
        ISignalHandler signalHandler = Program.Container.Resolve<ISignalHandler>();
        var session = new HubSession(this, context, upgradeFeature, signalHandler);
        // Awaiting here keeps the HTTP request alive for as long as the session runs.
        await session.RunAsync();
    }

    internal void Register(HubSession session)
    {
        // Indexer assignment means a session registered again under the same Id replaces the
        // earlier entry instead of throwing.
        _sessions[session.Id] = session;
        log.Debug($"Hub client connected: {session.Id}, User: {session.UserName}, total: {_sessions.Count}");
    }

    internal void Unregister(HubSession session)
    {
        _sessions.TryRemove(session.Id, out _);
        log.Debug($"Hub client disconnected: {session.Id}, total: {_sessions.Count}");
    }
}
