// Stand-in stub of HyperLiquid.Net's REST client, not the real library: every call is answered
// from the "hyperliquid" section of the exchange stand-in state (CryptoExchange.Net.StandIn) for
// the wallet address asked about (the entries' owner). Accounts: "spot" and "perp" (USDC
// collateral). Open orders are kept with market "spot" or "futures" and numeric ids.
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.StandIn;
using HyperLiquid.Net.Enums;
using HyperLiquid.Net.Objects.Models;

namespace HyperLiquid.Net.Clients;

public class HyperLiquidRestClient
{
    internal const string Exchange = "hyperliquid";

    public HyperLiquidRestClientSpotApi SpotApi { get; } = new();

    public HyperLiquidRestClientFuturesApi FuturesApi { get; } = new();

    /// <summary>Every open order of the wallet, spot and perp alike.</summary>
    internal static Task<WebCallResult<HyperLiquidOpenOrder[]>> OpenOrders(string address) =>
        StandInExchange.Answer(Exchange, state => state.Orders
            .Where(o => o.OwnedBy(address) && o.IsActive)
            .Select(o => new HyperLiquidOpenOrder
            {
                OrderId = long.TryParse(o.Id, out var id) ? id : 0,
                Symbol = o.Symbol,
                SymbolType = o.Market.Equals("futures", StringComparison.OrdinalIgnoreCase) ? SymbolType.Futures : SymbolType.Spot,
                OrderSide = Enum.Parse<OrderSide>(o.Side, true),
                Price = o.Price ?? 0,
                QuantityRemaining = o.Remaining
            })
            .ToArray());
}

public class HyperLiquidRestClientSpotApi
{
    public HyperLiquidRestClientSpotApiAccount Account { get; } = new();

    public HyperLiquidRestClientSpotApiTrading Trading { get; } = new();

    public StandInSharedClient SharedClient { get; } = new(HyperLiquidRestClient.Exchange);
}

public class HyperLiquidRestClientSpotApiAccount
{
    /// <summary>The wallet's spot balances, summed per asset.</summary>
    public Task<WebCallResult<HyperLiquidBalances>> GetBalancesAsync(string address, CancellationToken ct = default) =>
        StandInExchange.Answer(HyperLiquidRestClient.Exchange, state => new HyperLiquidBalances
        {
            Balances = state.BalancesOf(address, a => a.Equals("spot", StringComparison.OrdinalIgnoreCase))
                .Select(b => new HyperLiquidBalance { Asset = b.Asset, Total = b.Total })
                .ToArray()
        });
}

public class HyperLiquidRestClientSpotApiTrading
{
    /// <summary>
    /// Orders in the state whose id is not a number come back with OrderId 0, while the exchange
    /// gives each order its own numeric id.
    /// </summary>
    public Task<WebCallResult<HyperLiquidOpenOrder[]>> GetOpenOrdersAsync(string address, CancellationToken ct = default) =>
        HyperLiquidRestClient.OpenOrders(address);
}

public class HyperLiquidRestClientFuturesApi
{
    public HyperLiquidRestClientFuturesApiAccount Account { get; } = new();

    public HyperLiquidRestClientFuturesApiTrading Trading { get; } = new();
}

public class HyperLiquidRestClientFuturesApiAccount
{
    /// <summary>The wallet's perp positions valued at the mark price, and the account value.</summary>
    public Task<WebCallResult<HyperLiquidFuturesAccount>> GetAccountInfoAsync(string address, CancellationToken ct = default) =>
        StandInExchange.Answer(HyperLiquidRestClient.Exchange, state =>
        {
            var positions = state.PositionsOf(address).ToList();
            return new HyperLiquidFuturesAccount
            {
                Positions = positions.Select(p => new HyperLiquidPosition
                {
                    Position = new HyperLiquidPositionDetails
                    {
                        Symbol = p.Symbol,
                        PositionQuantity = p.Quantity,
                        AverageEntryPrice = p.EntryPrice,
                        PositionValue = Math.Abs(p.Quantity) * state.MarkPrice(p.Symbol),
                        UnrealizedPnl = state.UnrealizedPnl(p),
                        Leverage = new HyperLiquidLeverage { MarginType = p.CrossMargin ? MarginType.Cross : MarginType.Isolated, Value = p.Leverage }
                    }
                }).ToArray(),
                MarginSummary = new HyperLiquidMarginSummary
                {
                    AccountValue = state.BalancesOf(address, a => a.Equals("perp", StringComparison.OrdinalIgnoreCase))
                                       .Where(b => b.Asset == "USDC").Sum(b => b.Total)
                                   + positions.Sum(state.UnrealizedPnl)
                }
            };
        });
}

public class HyperLiquidRestClientFuturesApiTrading
{
    public Task<WebCallResult<HyperLiquidOpenOrder[]>> GetOpenOrdersAsync(string address, CancellationToken ct = default) =>
        HyperLiquidRestClient.OpenOrders(address);
}
