// Stand-in replacement for the NetCoreServer package, not the real library: written from its callers.
namespace NetCoreServer;

/// <summary>An HTTP request line and its headers, as the WebSocket upgrade reads them.</summary>
public class HttpRequest
{
    private readonly List<(string Key, string Value)> _headers = new();

    public string Method { get; private set; } = "";
    public string Url { get; private set; } = "";
    public string Protocol { get; private set; } = "";

    public HttpRequest SetBegin(string method, string url, string protocol = "HTTP/1.1")
    {
        Method = method;
        Url = url;
        Protocol = protocol;
        _headers.Clear();
        return this;
    }

    public HttpRequest SetHeader(string key, string value)
    {
        _headers.Add((key, value));
        return this;
    }

    /// <summary>The value of the first header with this name (any case), or null.</summary>
    public string Header(string key)
    {
        foreach ((string k, string v) in _headers)
            if (string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
                return v;
        return null;
    }
}
