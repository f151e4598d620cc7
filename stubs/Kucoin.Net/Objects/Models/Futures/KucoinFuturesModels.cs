// Stand-in stub of Kucoin.Net's futures models, not the real library.
using Kucoin.Net.Enums;

namespace Kucoin.Net.Objects.Models.Futures;

public class KucoinPosition
{
    public required string Symbol { get; init; }

    /// <summary>Signed: positive long, negative short.</summary>
    public decimal CurrentQuantity { get; init; }

    public decimal AverageEntryPrice { get; init; }

    public decimal MarkPrice { get; init; }

    public decimal UnrealizedPnl { get; init; }

    public decimal RealLeverage { get; init; }

    public bool CrossMode { get; init; }
}

public class KucoinFuturesOrder
{
    public required string Id { get; init; }

    public required string Symbol { get; init; }

    public OrderSide Side { get; init; }

    public OrderType Type { get; init; }

    public decimal Quantity { get; init; }

    public decimal? Price { get; init; }

    public decimal? StopPrice { get; init; }

    public bool CloseOrder { get; init; }
}

public class KucoinAccountOverview
{
    public required string Asset { get; init; }

    /// <summary>Futures balance plus the unrealized profit of the positions settled in the asset.</summary>
    public decimal AccountEquity { get; init; }
}

public class KucoinOrderId
{
    public required string Id { get; init; }
}
