// Stand-in stub of Kucoin.Net's spot ticker stream update, not the real library.
namespace Kucoin.Net.Objects.Models.Spot.Socket;

public class KucoinStreamTick
{
    public required string Symbol { get; init; }

    public decimal? LastPrice { get; init; }

    public decimal? BestBidPrice { get; init; }

    public decimal? BestAskPrice { get; init; }
}
