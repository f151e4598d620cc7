// Stand-in stub of CryptoExchange.Net's call results, not the real library.
namespace CryptoExchange.Net.Objects;

/// <summary>An error the exchange (here the stand-in state) answered with.</summary>
public class Error
{
    public Error(int? code, string message)
    {
        Code = code;
        Message = message;
    }

    public int? Code { get; }

    public string Message { get; }

    public override string ToString() => Code is null ? Message : $"{Code}: {Message}";
}

/// <summary>The exchange refused or could not answer the request.</summary>
public class ServerError : Error
{
    public ServerError(string message, int? code = null) : base(code, message)
    {
    }
}

/// <summary>Either data (Success) or an error.</summary>
public class CallResult<T>
{
    public CallResult(T data)
    {
        Data = data;
    }

    public CallResult(Error error)
    {
        Error = error;
        Data = default!;
    }

    public bool Success => Error is null;

    public T Data { get; }

    public Error? Error { get; }
}

/// <summary>Result of a REST call.</summary>
public class WebCallResult<T> : CallResult<T>
{
    public WebCallResult(T data) : base(data)
    {
    }

    public WebCallResult(Error error) : base(error)
    {
    }
}

/// <summary>Result of a websocket subscription.</summary>
public class WebSocketResult<T> : CallResult<T>
{
    public WebSocketResult(T data) : base(data)
    {
    }

    public WebSocketResult(Error error) : base(error)
    {
    }
}
