// Stand-in stub of HyperLiquid.Net's models, not the real library.
using HyperLiquid.Net.Enums;

namespace HyperLiquid.Net.Objects.Models;

public class HyperLiquidFuturesAccount
{
    public required HyperLiquidPosition[] Positions { get; init; }

    public HyperLiquidMarginSummary? MarginSummary { get; init; }
}

/// <summary>
/// Only AccountValue is kept; the real summary also carries margin used and position totals.
/// </summary>
public class HyperLiquidMarginSummary
{
    /// <summary>Perp collateral plus the unrealized profit of the open positions.</summary>
    public decimal AccountValue { get; init; }
}

public class HyperLiquidPosition
{
    public HyperLiquidPositionDetails? Position { get; init; }
}

public class HyperLiquidPositionDetails
{
    public required string Symbol { get; init; }

    /// <summary>Signed: positive long, negative short.</summary>
    public decimal? PositionQuantity { get; init; }

    public decimal? AverageEntryPrice { get; init; }

    /// <summary>Size times the mark price.</summary>
    public decimal? PositionValue { get; init; }

    public decimal? UnrealizedPnl { get; init; }

    public HyperLiquidLeverage? Leverage { get; init; }
}

public class HyperLiquidLeverage
{
    public MarginType MarginType { get; init; }

    public int Value { get; init; }
}

public class HyperLiquidOpenOrder
{
    public long OrderId { get; init; }

    public required string Symbol { get; init; }

    public SymbolType SymbolType { get; init; }

    public OrderSide OrderSide { get; init; }

    public decimal Price { get; init; }

    public decimal QuantityRemaining { get; init; }
}

public class HyperLiquidBalances
{
    public required HyperLiquidBalance[] Balances { get; init; }
}

public class HyperLiquidBalance
{
    public required string Asset { get; init; }

    public decimal Total { get; init; }
}
