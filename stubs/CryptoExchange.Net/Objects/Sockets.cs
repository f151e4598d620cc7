// Stand-in stub of CryptoExchange.Net's socket types, not the real library.
namespace CryptoExchange.Net.Objects.Sockets;

/// <summary>One update pushed to a subscription's handler.</summary>
public class DataEvent<T>
{
    public DataEvent(T data, string? symbol)
    {
        Data = data;
        Symbol = symbol;
    }

    public T Data { get; }

    public string? Symbol { get; }
}

/// <summary>A live subscription; closing it stops its updates.</summary>
public class UpdateSubscription
{
    private readonly IDisposable _feed;

    public UpdateSubscription(IDisposable feed)
    {
        _feed = feed;
    }

    public Task CloseAsync()
    {
        _feed.Dispose();
        return Task.CompletedTask;
    }
}
