// Stand-in stub of Kucoin.Net's spot models, not the real library.
using Kucoin.Net.Enums;

namespace Kucoin.Net.Objects.Models.Spot;

public class KucoinAccount
{
    public AccountType Type { get; init; }

    public required string Asset { get; init; }

    public decimal Total { get; init; }
}

public class KucoinOrder
{
    public required string Id { get; init; }

    public required string Symbol { get; init; }

    public OrderSide Side { get; init; }

    public OrderType Type { get; init; }

    public decimal Quantity { get; init; }

    public decimal? Price { get; init; }
}

/// <summary>
/// Unlike Kucoin.Net's kline, this stub has no high, low or volume.
/// </summary>
public class KucoinKline
{
    public DateTime OpenTime { get; init; }

    public decimal OpenPrice { get; init; }

    public decimal ClosePrice { get; init; }
}
