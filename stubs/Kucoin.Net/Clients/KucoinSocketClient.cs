// Stand-in stub of Kucoin.Net's socket client, not the real library: subscriptions push ticks
// built from the symbol's price in the "kucoin" section of the exchange stand-in state.
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Kucoin.Net.Objects.Models.Futures.Socket;
using Kucoin.Net.Objects.Models.Spot.Socket;
using Kucoin.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Kucoin.Net.Clients;

public class KucoinSocketClient : IDisposable
{
    private readonly List<UpdateSubscription> _subscriptions = new();

    public KucoinSocketClient(IOptions<KucoinSocketOptions> options, ILoggerFactory? loggerFactory)
    {
        SpotApi = new KucoinSocketClientSpotApi(Track);
        FuturesApi = new KucoinSocketClientFuturesApi(Track);
    }

    public KucoinSocketClientSpotApi SpotApi { get; }

    public KucoinSocketClientFuturesApi FuturesApi { get; }

    private WebSocketResult<UpdateSubscription> Track(WebSocketResult<UpdateSubscription> result)
    {
        if (result.Success)
            lock (_subscriptions)
                _subscriptions.Add(result.Data);
        return result;
    }

    /// <summary>Closes every subscription made through this client.</summary>
    public void Dispose()
    {
        lock (_subscriptions)
        {
            foreach (var subscription in _subscriptions)
                subscription.CloseAsync().GetAwaiter().GetResult();
            _subscriptions.Clear();
        }
    }
}

public class KucoinSocketClientSpotApi(Func<WebSocketResult<UpdateSubscription>, WebSocketResult<UpdateSubscription>> track)
{
    /// <summary>Best bid and ask (the last price where the state gives none) of a spot symbol.</summary>
    public Task<WebSocketResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string symbol, Action<DataEvent<KucoinStreamTick>> onData, CancellationToken ct = default) =>
        Task.FromResult(track(StandInExchange.Subscribe(KucoinRestClient.Exchange, symbol,
            price => new KucoinStreamTick { Symbol = symbol, LastPrice = price.Last, BestBidPrice = price.Bid ?? price.Last, BestAskPrice = price.Ask ?? price.Last },
            onData)));
}

public class KucoinSocketClientFuturesApi(Func<WebSocketResult<UpdateSubscription>, WebSocketResult<UpdateSubscription>> track)
{
    /// <summary>Mark and index price (the last price where the state gives none) of a futures symbol.</summary>
    public Task<WebSocketResult<UpdateSubscription>> SubscribeToSymbolUpdatesAsync(string symbol, Action<DataEvent<KucoinStreamFuturesMarkIndexPrice>> onMarkIndexPriceUpdate, CancellationToken ct = default) =>
        Task.FromResult(track(StandInExchange.Subscribe(KucoinRestClient.Exchange, symbol,
            price => new KucoinStreamFuturesMarkIndexPrice { Symbol = symbol, MarkPrice = price.Mark ?? price.Last, IndexPrice = price.Index ?? price.Last },
            onMarkIndexPriceUpdate)));
}
