// Stand-in stub of the Gate.io client package's REST client, not the real library: the v4 spot
// public market data, answered from the "gateio" section of the exchange stand-in state (symbols
// spelled like "BTC_USDT").
using CryptoExchange.Net.StandIn;

namespace GateIo.Net.Clients;

public class GateIoRestClient
{
    public GateIoRestClientSpotApi SpotApi { get; } = new();
}

public class GateIoRestClientSpotApi
{
    /// <summary>Ticker and klines (ISpotTickerRestClient, IKlineRestClient).</summary>
    public StandInSharedClient SharedClient { get; } = new("gateio");
}
