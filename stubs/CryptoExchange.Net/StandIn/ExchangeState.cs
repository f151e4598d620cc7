// Stand-in for the exchanges themselves, shared by every exchange client stub; not part of the
// real CryptoExchange.Net. One JSON file holds, per exchange, prices, candles, balances,
// positions and open orders; the stubs compute their answers from it.
using Newtonsoft.Json;

namespace CryptoExchange.Net.StandIn;

/// <summary>The stand-in state file: tick period and one section per exchange.</summary>
public class StandInStateFile
{
    /// <summary>How often subscriptions push a tick.</summary>
    public int TickMilliseconds { get; set; } = 1000;

    public Dictionary<string, ExchangeState> Exchanges { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

public class PriceState
{
    public decimal Last { get; set; }

    public decimal? Bid { get; set; }

    public decimal? Ask { get; set; }

    public decimal? Mark { get; set; }

    public decimal? Index { get; set; }

    /// <summary>Percent change over the last 24 hours.</summary>
    public decimal? ChangePercentage { get; set; }
}

public class CandleState
{
    /// <summary>Open time (UTC).</summary>
    public DateTime Time { get; set; }

    public decimal Open { get; set; }

    public decimal Close { get; set; }
}

/// <summary>Entries without an owner belong to every caller; others only to the caller whose
/// wallet address or API key is the owner.</summary>
public abstract class OwnedState
{
    public string? Owner { get; set; }

    public bool OwnedBy(string? caller) =>
        Owner is null || string.Equals(Owner, caller, StringComparison.OrdinalIgnoreCase);
}

public class BalanceState : OwnedState
{
    /// <summary>The exchange's account name, for example "trade", "main", "futures", "spot", "perp".</summary>
    public string Account { get; set; } = "";

    public string Asset { get; set; } = "";

    public decimal Total { get; set; }
}

public class PositionState : OwnedState
{
    public string Symbol { get; set; } = "";

    /// <summary>Signed: positive long, negative short.</summary>
    public decimal Quantity { get; set; }

    public decimal EntryPrice { get; set; }

    public int Leverage { get; set; } = 1;

    public bool CrossMargin { get; set; } = true;

    /// <summary>The asset profit and loss settle in.</summary>
    public string Settle { get; set; } = "USDT";
}

public class OrderState : OwnedState
{
    public string Id { get; set; } = "";

    /// <summary>"spot" or "futures".</summary>
    public string Market { get; set; } = "spot";

    public string Symbol { get; set; } = "";

    public string Side { get; set; } = "Buy";

    public string Type { get; set; } = "Limit";

    public decimal Quantity { get; set; }

    public decimal Filled { get; set; }

    public decimal? Price { get; set; }

    public decimal? StopPrice { get; set; }

    public bool CloseOrder { get; set; }

    /// <summary>"active" while open; "done" once cancelled or filled.</summary>
    public string Status { get; set; } = "active";

    [JsonIgnore]
    public bool IsActive => Status.Equals("active", StringComparison.OrdinalIgnoreCase);

    [JsonIgnore]
    public decimal Remaining => Quantity - Filled;
}

/// <summary>A request the stand-in state cannot answer (unknown symbol, order, missing file).</summary>
public class StandInException(string message) : Exception(message);

/// <summary>One exchange's section of the state, with the arithmetic the stubs share.</summary>
public class ExchangeState
{
    public Dictionary<string, PriceState> Prices { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, List<CandleState>> Candles { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public List<BalanceState> Balances { get; set; } = new();

    public List<PositionState> Positions { get; set; } = new();

    public List<OrderState> Orders { get; set; } = new();

    public PriceState Price(string symbol) =>
        Prices.TryGetValue(symbol, out var price) ? price : throw new StandInException($"Unknown symbol {symbol}");

    public decimal MarkPrice(string symbol)
    {
        var price = Price(symbol);
        return price.Mark ?? price.Last;
    }

    public decimal UnrealizedPnl(PositionState position) =>
        position.Quantity * (MarkPrice(position.Symbol) - position.EntryPrice);

    /// <summary>The caller's balances in the accounts picked, summed per account and asset.</summary>
    public List<BalanceState> BalancesOf(string? owner, Func<string, bool> account) =>
        Balances.Where(b => b.OwnedBy(owner) && account(b.Account))
            .GroupBy(b => (Account: b.Account.ToLowerInvariant(), Asset: b.Asset.ToUpperInvariant()))
            .Select(g => new BalanceState { Account = g.Key.Account, Asset = g.Key.Asset, Total = g.Sum(b => b.Total) })
            .ToList();

    public IEnumerable<PositionState> PositionsOf(string? owner) =>
        Positions.Where(p => p.OwnedBy(owner) && p.Quantity != 0);

    public IEnumerable<OrderState> ActiveOrdersOf(string? owner, string market) =>
        Orders.Where(o => o.OwnedBy(owner) && o.IsActive && o.Market.Equals(market, StringComparison.OrdinalIgnoreCase));

    /// <summary>Candles of the symbol opening in [start, end), merged into buckets of the
    /// interval, oldest first.</summary>
    public List<CandleState> Klines(string symbol, TimeSpan interval, DateTime? start, DateTime? end)
    {
        if (!Candles.TryGetValue(symbol, out var candles))
            throw new StandInException($"Unknown symbol {symbol}");

        var from = Utc(start) ?? DateTime.MinValue;
        var to = Utc(end) ?? DateTime.MaxValue;
        return candles.Where(c => c.Time >= from && c.Time < to)
            .OrderBy(c => c.Time)
            .GroupBy(c => c.Time.Ticks / interval.Ticks)
            .Select(g => new CandleState
            {
                Time = new DateTime(g.Key * interval.Ticks, DateTimeKind.Utc),
                Open = g.First().Open,
                Close = g.Last().Close
            })
            .ToList();
    }

    public OrderState AddOrder(OrderState order)
    {
        order.Id = Guid.NewGuid().ToString("N");
        Orders.Add(order);
        return order;
    }

    /// <summary>Marks the caller's active order done; unknown or closed ids are refused.</summary>
    public OrderState CancelOrder(string? owner, string id)
    {
        var order = Orders.FirstOrDefault(o => o.OwnedBy(owner) && o.IsActive && o.Id == id)
                    ?? throw new StandInException($"Order {id} not found or not active");
        order.Status = "done";
        return order;
    }

    /// <summary>
    /// Fills a market order at the mark price against the caller's position in the symbol. A
    /// reduce-only order is capped at the position's size and refused without an opposite
    /// position. The profit of the closed part goes to the settle asset in balanceAccount.
    /// </summary>
    public decimal FillMarket(string? owner, string symbol, decimal signedQuantity, bool reduceOnly, int leverage, bool crossMargin, string balanceAccount)
    {
        var mark = MarkPrice(symbol);
        var position = Positions.FirstOrDefault(p => p.OwnedBy(owner) && p.Symbol.Equals(symbol, StringComparison.OrdinalIgnoreCase) && p.Quantity != 0);
        var opposite = position is not null && Math.Sign(position.Quantity) != Math.Sign(signedQuantity);
        if (reduceOnly)
        {
            if (!opposite)
                throw new StandInException($"Reduce-only order on {symbol} has no position to reduce");
            signedQuantity = Math.Sign(signedQuantity) * Math.Min(Math.Abs(signedQuantity), Math.Abs(position!.Quantity));
        }

        if (position is null)
        {
            Positions.Add(new PositionState { Owner = owner, Symbol = symbol, Quantity = signedQuantity, EntryPrice = mark, Leverage = leverage, CrossMargin = crossMargin });
            return signedQuantity;
        }

        if (opposite)
        {
            var closed = Math.Min(Math.Abs(signedQuantity), Math.Abs(position.Quantity)) * Math.Sign(position.Quantity);
            var balance = Balances.FirstOrDefault(b => b.OwnedBy(owner) && b.Account.Equals(balanceAccount, StringComparison.OrdinalIgnoreCase) && b.Asset.Equals(position.Settle, StringComparison.OrdinalIgnoreCase));
            if (balance is null)
                Balances.Add(balance = new BalanceState { Owner = owner, Account = balanceAccount, Asset = position.Settle });
            balance.Total += closed * (mark - position.EntryPrice);
            // Beyond the closed size the order opens the other side at the mark price.
            if (Math.Abs(signedQuantity) > Math.Abs(position.Quantity))
                position.EntryPrice = mark;
        }
        else
        {
            position.EntryPrice = (position.EntryPrice * position.Quantity + mark * signedQuantity) / (position.Quantity + signedQuantity);
        }

        position.Quantity += signedQuantity;
        return signedQuantity;
    }

    public static DateTime? Utc(DateTime? time) => time switch
    {
        null => null,
        { Kind: DateTimeKind.Local } t => t.ToUniversalTime(),
        var t => DateTime.SpecifyKind(t.Value, DateTimeKind.Utc)
    };
}
