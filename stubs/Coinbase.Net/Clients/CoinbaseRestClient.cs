// Stand-in stub of the Coinbase client package's REST client, not the real library: the Advanced
// Trade public market data, answered from the "coinbase" section of the exchange stand-in state
// (symbols spelled like "BTC-USD").
using CryptoExchange.Net.StandIn;

namespace Coinbase.Net.Clients;

public class CoinbaseRestClient
{
    public CoinbaseRestClientAdvancedTradeApi AdvancedTradeApi { get; } = new();
}

public class CoinbaseRestClientAdvancedTradeApi
{
    /// <summary>Ticker and klines (ISpotTickerRestClient, IKlineRestClient).</summary>
    public StandInSharedClient SharedClient { get; } = new("coinbase");
}
