/*
 * Bridges a Kestrel HTTP upgrade into NetCoreServer's WebSocket framing for one hub client.
 * RunAsync converts the ASP.NET request and lets the library check the handshake. It then copies
 * the accept headers, upgrades the stream, registers with the hub server and runs receive, send
 * and ping loops until receiving or sending stops. Inbound bytes are parsed by the library, which
 * calls back into the IWebSocket members. Every outbound frame, including pings, pongs and close
 * replies, is prepared under the library's send lock and queued to the single sender.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using BusinessObjects;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core.Features;
using NetCoreServer;
using Serilog;
using HttpRequest = NetCoreServer.HttpRequest;
using HttpResponse = NetCoreServer.HttpResponse;

namespace DallaVik
{
	/// <summary>
	/// One hub client connection, hosted on NetCoreServer's WebSocket implementation. NetCoreServer's
	/// transport is socket/pipe based, so the upgraded Kestrel connection stream is wired through the
	/// socket/endpoint-free protected framing API: receives are pushed into the protocol through
	/// <see cref="WebSocket.PrepareReceiveFrame(byte[], long, long)"/>, and outbound socket-sized buffers
	/// are drained through <see cref="WebSocket.PrepareSendFrame(byte, bool, ReadOnlySpan{byte}, int)"/>
	/// under the library's own send lock. Outbound frames are funnelled through a bounded channel to a
	/// single sender loop; when the client falls behind, the oldest queued frame is dropped rather than
	/// blocking progress on the trading side.
	/// </summary>
	internal sealed class HubSession : IWebSocket, IMessagingServer
	{
		private static readonly ILogger log = Log.ForContext<HubSession>();

		private const int ReceiveBufferSize = 16384;
		private const int OutboxCapacity = 1024;
		private static readonly TimeSpan PingInterval = TimeSpan.FromSeconds(30);

		private readonly HubMessagingServer _server;
		private readonly HttpContext _context;
		private readonly IHttpUpgradeFeature _upgrade;
		private readonly ISignalHandler _handler;
		private readonly WebSocket _ws;
		private readonly CancellationTokenSource _cts;
		/// <summary>
		/// Only SendLoopAsync reads. With DropOldest, TryWrite succeeds while the writer is open
		/// and evicts the oldest frame once 1024 are queued; it returns false only after the writer
		/// has been completed.
		/// </summary>
		private readonly Channel<byte[]> _outbox = Channel.CreateBounded<byte[]>(
			new BoundedChannelOptions(OutboxCapacity) { FullMode = BoundedChannelFullMode.DropOldest, SingleReader = true });
		private HttpResponse _upgradeResponse;
		private Stream _stream;
		/// <summary>
		/// Is 0 while open and 1 once RunAsync starts teardown; it is read and written with
		/// Volatile so the enqueue paths on other threads see it.
		/// </summary>
		private int _closed;

		public Guid Id { get; } = Guid.NewGuid();
		public string UserName => _context.User?.Identity?.Name;

		public HubSession(HubMessagingServer server, HttpContext context, IHttpUpgradeFeature upgrade, ISignalHandler handler)
		{
			_server = server;
			_context = context;
			_upgrade = upgrade;
			_handler = handler;
			_ws = new WebSocket(this);
			_cts = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted);
		}

		/// <summary>Runs the whole session: handshake, then receive/send/ping until the connection ends.</summary>
		public async Task RunAsync()
		{
			HttpRequest request = ToNetCoreRequest(_context.Request);
			// When the library has passed a response through SendUpgrade, its status and body are
			// reused; a missing or zero status becomes 400.
			if (!_ws.PerformServerUpgrade(request, new HttpResponse()))
			{
				int status = _upgradeResponse?.Status ?? 400;
				_context.Response.StatusCode = status > 0 ? status : 400;
				await _context.Response.WriteAsync(_upgradeResponse?.Body ?? "Invalid WebSocket handshake");
				return;
			}

			// Only these two headers are copied onto the Kestrel response that UpgradeAsync sends
			// with the 101 status.
			for (int i = 0; i < _upgradeResponse.Headers; i++)
			{
				(string key, string value) = _upgradeResponse.Header(i);
				if (string.Equals(key, "Upgrade", StringComparison.OrdinalIgnoreCase)
					|| string.Equals(key, "Sec-WebSocket-Accept", StringComparison.OrdinalIgnoreCase))
					_context.Response.Headers[key] = value;
			}

			// Long-lived upgraded stream: drop the server's minimum data-rate enforcement.
			IHttpMinRequestBodyDataRateFeature bodyRate = _context.Features.Get<IHttpMinRequestBodyDataRateFeature>();
			if (bodyRate != null)
				bodyRate.MinDataRate = null;
			IHttpMinResponseDataRateFeature respRate = _context.Features.Get<IHttpMinResponseDataRateFeature>();
			if (respRate != null)
				respRate.MinDataRate = null;

			_stream = await _upgrade.UpgradeAsync();
			_server.Register(this);

			CancellationToken token = _cts.Token;
			Task receive = ReceiveLoopAsync(token);
			Task send = SendLoopAsync(token);
			Task ping = PingLoopAsync(token);
			try
			{
				// The session ends as soon as receiving or sending stops; the ping loop is not
				// awaited here, so its ending alone does not close the connection.
				await Task.WhenAny(receive, send);
			}
			finally
			{
				// Marking the session closed first makes Enqueue and EnqueueRawFrame refuse new
				// frames before the loops are cancelled and drained; the handshake flag is then
				// cleared so this teardown calls OnWsDisconnected once.
				Volatile.Write(ref _closed, 1);
				_cts.Cancel();
				_outbox.Writer.TryComplete();
				await SwallowAsync(receive);
				await SwallowAsync(send);
				await SwallowAsync(ping);
				_server.Unregister(this);
				if (_ws.WsHandshaked)
				{
					_ws.WsHandshaked = false;
					OnWsDisconnected();
				}
				_cts.Dispose();
			}
		}

		public bool SendText(byte[] payload)
		{
			return Enqueue(0x81, payload);
		}

		public bool EnqueueRawFrame(byte[] frame)
		{
			if (!_ws.WsHandshaked || Volatile.Read(ref _closed) != 0 || frame == null || frame.Length == 0)
				return false;
			return _outbox.Writer.TryWrite(frame);
		}

		public bool Close(int status, string reason)
		{
			if (Volatile.Read(ref _closed) != 0)
				return false;
			// 0x88 is a close frame carrying the status code. Completing the writer lets the
			// sender flush everything already queued, this frame included, after which
			// WaitToReadAsync returns false and the send loop, and with it RunAsync, ends.
			Enqueue(0x88, Encoding.UTF8.GetBytes(reason ?? string.Empty), status);
			_outbox.Writer.TryComplete();
			return true;
		}

		/// <summary>Builds a prepared outbound frame and queues a copy of its bytes for the sender loop.</summary>
		private bool Enqueue(byte opcode, ReadOnlySpan<byte> payload, int status = 0)
		{
			if (!_ws.WsHandshaked || Volatile.Read(ref _closed) != 0)
				return false;

			byte[] frame;
			// WsSendBuffer is shared and overwritten by each PrepareSendFrame, so building and
			// copying happen under the library lock and the queued array is an independent copy.
			lock (_ws.WsSendLock)
			{
				// false requests no masking, as server-to-client frames are unmasked under RFC
				// 6455.
				_ws.PrepareSendFrame(opcode, false, payload, status);
				frame = _ws.WsSendBuffer.AsSpan().ToArray();
			}
			return _outbox.Writer.TryWrite(frame);
		}

		private async Task SendLoopAsync(CancellationToken token)
		{
			ChannelReader<byte[]> reader = _outbox.Reader;
			// Drains every frame currently queued, then flushes once per batch; returns false once
			// the writer is completed and the queue is empty.
			while (await reader.WaitToReadAsync(token))
			{
				while (reader.TryRead(out byte[] frame))
					await _stream.WriteAsync(frame.AsMemory(), token);
				await _stream.FlushAsync(token);
			}
		}

		private async Task PingLoopAsync(CancellationToken token)
		{
			using var timer = new PeriodicTimer(PingInterval);
			// Queues a 0x89 ping every 30 seconds; a failed enqueue is ignored, and cancellation
			// ends the loop through an OperationCanceledException.
			while (await timer.WaitForNextTickAsync(token))
				Enqueue(0x89, ReadOnlySpan<byte>.Empty);
		}

		private async Task ReceiveLoopAsync(CancellationToken token)
		{
			byte[] buffer = new byte[ReceiveBufferSize];
			while (!token.IsCancellationRequested)
			{
				int read = await _stream.ReadAsync(buffer.AsMemory(), token);
				// A zero read means the client closed its side of the stream.
				if (read <= 0)
					break;
				// Parses the bytes and raises the IWebSocket callbacks below on this loop, so
				// dispatch and pong replies run here.
				_ws.PrepareReceiveFrame(buffer, 0, read);
				if (Volatile.Read(ref _closed) != 0)
					break;
			}
		}

		#region IWebSocket (NetCoreServer protocol callbacks)

		public void OnWsConnected(HttpRequest request)
		{
		}

		public void OnWsDisconnected()
		{
		}

		public void OnWsReceived(byte[] buffer, long offset, long size)
		{
			// Hands each completed message to the shared dispatcher along with the handler, this
			// session, the logger and the session Id.
			WsFrameDispatcher.Dispatch(buffer, offset, size, _handler, this, log, Id);
		}

		public void OnWsClose(byte[] buffer, long offset, long size, int status = 1000)
		{
			// Answers the client's close with a close frame echoing its status and an empty
			// reason.
			Close(status, string.Empty);
		}

		public void OnWsPing(byte[] buffer, long offset, long size)
		{
			Enqueue(0x8A, new ReadOnlySpan<byte>(buffer, (int)offset, (int)size));
		}

		public void OnWsPong(byte[] buffer, long offset, long size)
		{
		}

		public void OnWsError(string error)
		{
			log.Warning($"Hub session {Id} WebSocket error: {error}");
			_cts.Cancel();
		}

		public void OnWsError(SocketError error)
		{
			log.Warning($"Hub session {Id} WebSocket error: {error}");
			_cts.Cancel();
		}

		public void SendUpgrade(HttpResponse response)
		{
			_upgradeResponse = response;
		}

		#endregion

		#region IMessagingServer

		bool IMessagingServer.MulticastText(string text)
		{
			return SendText(Encoding.UTF8.GetBytes(text));
		}

		bool IMessagingServer.Start()
		{
			return true;
		}

		bool IMessagingServer.Stop()
		{
			return Close(1000, string.Empty);
		}

		#endregion

		private static HttpRequest ToNetCoreRequest(Microsoft.AspNetCore.Http.HttpRequest source)
		{
			var request = new HttpRequest();
			// Path plus query string forms the request target, for example /hub?x=1; multi-valued
			// headers are joined with commas by StringValues.ToString.
			request.SetBegin(source.Method, source.Path + source.QueryString, source.Protocol);
			foreach (var header in source.Headers)
				request.SetHeader(header.Key, header.Value.ToString());
			return request;
		}

		private static async Task SwallowAsync(Task task)
		{
			// Expected endings from cancellation, a completed channel or a broken stream are
			// silent; anything else is logged by message only.
			try
			{
				await task;
			}
			catch (OperationCanceledException)
			{
			}
			catch (ChannelClosedException)
			{
			}
			catch (IOException)
			{
			}
			catch (Exception e)
			{
				log.Warning("Hub session loop ended with error: " + e.Message);
			}
		}
	}
}
