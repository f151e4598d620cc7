// Stand-in replacement for the NetCoreServer package, not the real library: written from its callers
// and RFC 6455.
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

namespace NetCoreServer;

/// <summary>
/// The WebSocket protocol without a transport: the server side of the opening handshake, frames
/// built into <see cref="WsSendBuffer"/>, and received bytes parsed into callbacks on the handler.
/// Whoever owns it moves the bytes (a socket session, or any stream).
/// </summary>
public class WebSocket
{
    private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

    private readonly IWebSocket _wsHandler;
    private byte[] _send = new byte[256];
    private int _sendSize;
    private byte[] _recv = new byte[4096];
    private int _recvSize;
    // A fragmented message is collected here until its final frame.
    private readonly MemoryStream _message = new();

    public WebSocket(IWebSocket wsHandler)
    {
        _wsHandler = wsHandler;
    }

    public bool WsHandshaked { get; set; }

    /// <summary>Guards <see cref="WsSendBuffer"/>, which every PrepareSendFrame call reuses.</summary>
    public object WsSendLock { get; } = new();

    /// <summary>The frame built by the last PrepareSendFrame call.</summary>
    public ArraySegment<byte> WsSendBuffer => new(_send, 0, _sendSize);

    /// <summary>
    /// Checks a client's upgrade request and answers it through SendUpgrade: 101 with the
    /// Sec-WebSocket-Accept key, or 400 with the reason in the body (then false).
    /// </summary>
    public bool PerformServerUpgrade(HttpRequest request, HttpResponse response)
    {
        string key = request.Header("Sec-WebSocket-Key");
        string error = null;
        if (!string.Equals(request.Method, "GET", StringComparison.OrdinalIgnoreCase))
            error = "WebSocket upgrade needs a GET request";
        else if (!HasToken(request.Header("Upgrade"), "websocket") || !HasToken(request.Header("Connection"), "Upgrade"))
            error = "Missing Upgrade: websocket or Connection: Upgrade header";
        else if (string.IsNullOrWhiteSpace(key))
            error = "Missing Sec-WebSocket-Key header";
        else if (request.Header("Sec-WebSocket-Version")?.Trim() != "13")
            error = "Unsupported Sec-WebSocket-Version, 13 expected";
        if (error != null)
        {
            _wsHandler.SendUpgrade(response.SetBegin(400, "Bad Request").SetBody(error));
            return false;
        }

        string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key.Trim() + AcceptGuid)));
        response.SetBegin(101, "Switching Protocols")
            .SetHeader("Upgrade", "websocket")
            .SetHeader("Connection", "Upgrade")
            .SetHeader("Sec-WebSocket-Accept", accept);
        WsHandshaked = true;
        _wsHandler.SendUpgrade(response);
        _wsHandler.OnWsConnected(request);
        return true;
    }

    /// <summary>
    /// Builds one frame into <see cref="WsSendBuffer"/>. The opcode byte is sent as given, so it
    /// carries the FIN bit (0x81 text, 0x88 close, 0x89 ping, 0x8A pong). A non-zero status goes
    /// before the payload, as a close frame carries it. Clients mask, servers do not.
    /// </summary>
    public void PrepareSendFrame(byte opcode, bool mask, ReadOnlySpan<byte> buffer, int status = 0)
    {
        int extra = status != 0 ? 2 : 0;
        long size = buffer.Length + extra;
        int header = 2 + (size > 65535 ? 8 : size > 125 ? 2 : 0) + (mask ? 4 : 0);
        if (_send.Length < header + size)
            _send = new byte[header + size];

        _send[0] = opcode;
        int pos = 2;
        if (size <= 125)
            _send[1] = (byte)size;
        else if (size <= 65535)
        {
            _send[1] = 126;
            BinaryPrimitives.WriteUInt16BigEndian(_send.AsSpan(2), (ushort)size);
            pos = 4;
        }
        else
        {
            _send[1] = 127;
            BinaryPrimitives.WriteUInt64BigEndian(_send.AsSpan(2), (ulong)size);
            pos = 10;
        }
        if (mask)
        {
            _send[1] |= 0x80;
            RandomNumberGenerator.Fill(_send.AsSpan(pos, 4));
            pos += 4;
        }

        int start = pos;
        if (extra != 0)
        {
            BinaryPrimitives.WriteUInt16BigEndian(_send.AsSpan(pos), (ushort)status);
            pos += 2;
        }
        buffer.CopyTo(_send.AsSpan(pos));
        pos += buffer.Length;
        if (mask)
            for (int i = 0; i < size; i++)
                _send[start + i] ^= _send[start - 4 + (i & 3)];
        _sendSize = pos;
    }

    /// <summary>
    /// Takes received bytes, which may hold part of a frame or several frames, and calls the handler
    /// for each complete one. What is left of an incomplete frame waits for the next call.
    /// </summary>
    public void PrepareReceiveFrame(byte[] buffer, long offset, long size)
    {
        if (_recv.Length < _recvSize + size)
            Array.Resize(ref _recv, (int)Math.Max(_recv.Length * 2L, _recvSize + size));
        Array.Copy(buffer, offset, _recv, _recvSize, size);
        _recvSize += (int)size;

        int pos = 0;
        while (_recvSize - pos >= 2)
        {
            int available = _recvSize - pos;
            byte first = _recv[pos];
            bool masked = (_recv[pos + 1] & 0x80) != 0;
            long length = _recv[pos + 1] & 0x7F;
            int header = 2;
            if (length == 126)
            {
                if (available < 4) break;
                length = BinaryPrimitives.ReadUInt16BigEndian(_recv.AsSpan(pos + 2));
                header = 4;
            }
            else if (length == 127)
            {
                if (available < 10) break;
                length = (long)BinaryPrimitives.ReadUInt64BigEndian(_recv.AsSpan(pos + 2));
                header = 10;
            }
            if (masked)
                header += 4;
            if (available < header + length)
                break;

            int data = pos + header;
            if (masked)
                for (int i = 0; i < length; i++)
                    _recv[data + i] ^= _recv[data - 4 + (i & 3)];
            pos = data + (int)length;
            if (!OnFrame(first, data, (int)length))
            {
                // After a close or a protocol error nothing more is read.
                pos = _recvSize;
                break;
            }
        }
        Array.Copy(_recv, pos, _recv, 0, _recvSize - pos);
        _recvSize -= pos;
    }

    private bool OnFrame(byte first, int data, int length)
    {
        bool fin = (first & 0x80) != 0;
        int opcode = first & 0x0F;
        if ((first & 0x70) != 0)
        {
            _wsHandler.OnWsError("WebSocket frame with reserved bits set");
            return false;
        }
        switch (opcode)
        {
            case 0x0: // continuation
            case 0x1: // text
            case 0x2: // binary
                if (fin && opcode != 0 && _message.Length == 0)
                {
                    _wsHandler.OnWsReceived(_recv, data, length);
                    return true;
                }
                _message.Write(_recv, data, length);
                if (fin)
                {
                    byte[] message = _message.ToArray();
                    _message.SetLength(0);
                    _wsHandler.OnWsReceived(message, 0, message.Length);
                }
                return true;
            case 0x8:
                // A close frame without a status means a normal close.
                int status = length >= 2 ? BinaryPrimitives.ReadUInt16BigEndian(_recv.AsSpan(data)) : 1000;
                int skip = length >= 2 ? 2 : 0;
                _wsHandler.OnWsClose(_recv, data + skip, length - skip, status);
                return false;
            case 0x9:
                _wsHandler.OnWsPing(_recv, data, length);
                return true;
            case 0xA:
                _wsHandler.OnWsPong(_recv, data, length);
                return true;
            default:
                _wsHandler.OnWsError($"Unknown WebSocket opcode {opcode}");
                return false;
        }
    }

    private static bool HasToken(string header, string token)
    {
        return header != null && header.Split(',').Any(t => string.Equals(t.Trim(), token, StringComparison.OrdinalIgnoreCase));
    }
}
