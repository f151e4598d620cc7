// Stand-in replacement for the NetCoreServer package, not the real library: written from its callers.
using System.Text;

namespace NetCoreServer;

/// <summary>An HTTP response: status, headers by index, and a text body.</summary>
public class HttpResponse
{
    private readonly List<(string, string)> _headers = new();

    private string _phrase = "";

    public int Status { get; private set; }
    public string Body { get; private set; } = "";
    public int Headers => _headers.Count;

    public (string, string) Header(int i) => _headers[i];

    public HttpResponse SetBegin(int status, string phrase)
    {
        Status = status;
        _phrase = phrase;
        _headers.Clear();
        Body = "";
        return this;
    }

    public HttpResponse SetHeader(string key, string value)
    {
        _headers.Add((key, value));
        return this;
    }

    public HttpResponse SetBody(string body)
    {
        Body = body ?? "";
        return this;
    }

    /// <summary>The response as it goes on the wire; a body gets its Content-Length.</summary>
    public byte[] ToBytes()
    {
        var text = new StringBuilder($"HTTP/1.1 {Status} {_phrase}\r\n");
        foreach ((string key, string value) in _headers)
            text.Append($"{key}: {value}\r\n");
        byte[] body = Encoding.UTF8.GetBytes(Body);
        if (body.Length > 0)
            text.Append($"Content-Type: text/plain; charset=utf-8\r\nContent-Length: {body.Length}\r\n");
        text.Append("\r\n");
        return Encoding.ASCII.GetBytes(text.ToString()).Concat(body).ToArray();
    }
}
