// Stand-in stub of Kucoin.Net's REST client, not the real library: every call is answered from
// the "kucoin" section of the exchange stand-in state (CryptoExchange.Net.StandIn). Private calls
// need credentials and see the entries whose owner is the API key or unset. Accounts: "main" and
// "trade" (spot), "futures" (futures balances by coin).
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.StandIn;
using Kucoin.Net.Enums;
using Kucoin.Net.Objects.Models;
using Kucoin.Net.Objects.Models.Futures;
using Kucoin.Net.Objects.Models.Spot;
using Kucoin.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Kucoin.Net.Clients;

public class KucoinRestClient
{
    internal const string Exchange = "kucoin";
    internal const string FuturesAccount = "futures";

    /// <summary>
    /// httpClient and loggerFactory are ignored, and only the options' ApiCredentials are read; the
    /// real client sends its requests through the HttpClient and logs through the factory.
    /// </summary>
    public KucoinRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<KucoinRestOptions> options)
    {
        var credentials = options.Value.ApiCredentials;
        SpotApi = new KucoinRestClientSpotApi(credentials);
        FuturesApi = new KucoinRestClientFuturesApi(credentials);
    }

    public KucoinRestClientSpotApi SpotApi { get; }

    public KucoinRestClientFuturesApi FuturesApi { get; }

    /// <summary>Runs a private call for the credentials' owner; without credentials it is refused.</summary>
    internal static Task<WebCallResult<T>> Private<T>(KucoinCredentials? credentials, Func<ExchangeState, string, T> answer) =>
        string.IsNullOrEmpty(credentials?.Key) || string.IsNullOrEmpty(credentials.Secret) || string.IsNullOrEmpty(credentials.PassPhrase)
            ? Task.FromResult(new WebCallResult<T>(new ServerError("API credentials required", 400003)))
            : StandInExchange.Answer(Exchange, state => answer(state, credentials.Key));

    internal static OrderSide Side(OrderState order) => Enum.Parse<OrderSide>(order.Side, true);

    internal static OrderType Type(OrderState order) => Enum.Parse<OrderType>(order.Type, true);
}

public class KucoinRestClientSpotApi
{
    internal KucoinRestClientSpotApi(KucoinCredentials? credentials)
    {
        Account = new KucoinRestClientSpotApiAccount(credentials);
        Trading = new KucoinRestClientSpotApiTrading(credentials);
        SharedClient = new StandInSharedClient(KucoinRestClient.Exchange, "trade") { Owner = credentials?.Key };
    }

    public KucoinRestClientSpotApiAccount Account { get; }

    public KucoinRestClientSpotApiTrading Trading { get; }

    public KucoinRestClientSpotApiExchangeData ExchangeData { get; } = new();

    public StandInSharedClient SharedClient { get; }
}

public class KucoinRestClientSpotApiAccount(KucoinCredentials? credentials)
{
    /// <summary>Main and trade account balances, summed per account and asset.</summary>
    public Task<WebCallResult<KucoinAccount[]>> GetAccountsAsync(CancellationToken ct = default) =>
        KucoinRestClient.Private(credentials, (state, owner) => state
            .BalancesOf(owner, account => Enum.TryParse<AccountType>(account, true, out _))
            .Select(b => new KucoinAccount { Type = Enum.Parse<AccountType>(b.Account, true), Asset = b.Asset, Total = b.Total })
            .ToArray());
}

public class KucoinRestClientSpotApiTrading(KucoinCredentials? credentials)
{
    /// <summary>Spot orders, active or done, optionally of one symbol.</summary>
    public Task<WebCallResult<KucoinPaginated<KucoinOrder>>> GetOrdersAsync(string? symbol = null, OrderStatus? status = null, CancellationToken ct = default) =>
        KucoinRestClient.Private(credentials, (state, owner) => new KucoinPaginated<KucoinOrder>
        {
            Items = state.Orders
                .Where(o => o.OwnedBy(owner) && o.Market.Equals("spot", StringComparison.OrdinalIgnoreCase)
                            && (symbol is null || o.Symbol.Equals(symbol, StringComparison.OrdinalIgnoreCase))
                            && (status is null || o.IsActive == (status == OrderStatus.Active)))
                .Select(o => new KucoinOrder { Id = o.Id, Symbol = o.Symbol, Side = KucoinRestClient.Side(o), Type = KucoinRestClient.Type(o), Quantity = o.Quantity, Price = o.Price })
                .ToArray()
        });
}

public class KucoinRestClientSpotApiExchangeData
{
    /// <summary>Candles of the symbol in [startTime, endTime), in buckets of the interval, oldest first.</summary>
    public Task<WebCallResult<KucoinKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null, CancellationToken ct = default) =>
        StandInExchange.Answer(KucoinRestClient.Exchange, state => state
            .Klines(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime)
            .Select(c => new KucoinKline { OpenTime = c.Time, OpenPrice = c.Open, ClosePrice = c.Close })
            .ToArray());
}

public class KucoinRestClientFuturesApi
{
    internal KucoinRestClientFuturesApi(KucoinCredentials? credentials)
    {
        Account = new KucoinRestClientFuturesApiAccount(credentials);
        Trading = new KucoinRestClientFuturesApiTrading(credentials);
    }

    public KucoinRestClientFuturesApiAccount Account { get; }

    public KucoinRestClientFuturesApiTrading Trading { get; }
}

public class KucoinRestClientFuturesApiAccount(KucoinCredentials? credentials)
{
    /// <summary>Open positions valued at the symbol's mark price.</summary>
    public Task<WebCallResult<KucoinPosition[]>> GetPositionsAsync(CancellationToken ct = default) =>
        KucoinRestClient.Private(credentials, (state, owner) => state.PositionsOf(owner)
            .Select(p => new KucoinPosition
            {
                Symbol = p.Symbol,
                CurrentQuantity = p.Quantity,
                AverageEntryPrice = p.EntryPrice,
                MarkPrice = state.MarkPrice(p.Symbol),
                UnrealizedPnl = state.UnrealizedPnl(p),
                RealLeverage = p.Leverage,
                CrossMode = p.CrossMargin
            })
            .ToArray());

    /// <summary>Equity of the futures account in one coin: its balance plus the unrealized
    /// profit of the positions settled in it.</summary>
    public Task<WebCallResult<KucoinAccountOverview>> GetAccountOverviewAsync(string asset = "USDT", CancellationToken ct = default) =>
        KucoinRestClient.Private(credentials, (state, owner) => new KucoinAccountOverview
        {
            Asset = asset,
            AccountEquity = state.BalancesOf(owner, a => a.Equals(KucoinRestClient.FuturesAccount, StringComparison.OrdinalIgnoreCase))
                                .Where(b => b.Asset.Equals(asset, StringComparison.OrdinalIgnoreCase)).Sum(b => b.Total)
                            + state.PositionsOf(owner).Where(p => p.Settle.Equals(asset, StringComparison.OrdinalIgnoreCase)).Sum(state.UnrealizedPnl)
        });
}

public class KucoinRestClientFuturesApiTrading(KucoinCredentials? credentials)
{
    private static KucoinFuturesOrder ToModel(OrderState o) => new()
    {
        Id = o.Id,
        Symbol = o.Symbol,
        Side = KucoinRestClient.Side(o),
        Type = KucoinRestClient.Type(o),
        Quantity = o.Quantity,
        Price = o.Price,
        StopPrice = o.StopPrice,
        CloseOrder = o.CloseOrder
    };

    /// <summary>Futures orders without a stop price, active or done.</summary>
    public Task<WebCallResult<KucoinPaginated<KucoinFuturesOrder>>> GetOrdersAsync(string? symbol = null, OrderStatus? status = null, CancellationToken ct = default) =>
        KucoinRestClient.Private(credentials, (state, owner) => new KucoinPaginated<KucoinFuturesOrder>
        {
            Items = state.Orders
                .Where(o => o.OwnedBy(owner) && o.Market.Equals("futures", StringComparison.OrdinalIgnoreCase) && o.StopPrice is null
                            && (symbol is null || o.Symbol.Equals(symbol, StringComparison.OrdinalIgnoreCase))
                            && (status is null || o.IsActive == (status == OrderStatus.Active)))
                .Select(ToModel)
                .ToArray()
        });

    /// <summary>Active futures orders that wait on a stop price.</summary>
    public Task<WebCallResult<KucoinPaginated<KucoinFuturesOrder>>> GetUntriggeredStopOrdersAsync(string? symbol = null, CancellationToken ct = default) =>
        KucoinRestClient.Private(credentials, (state, owner) => new KucoinPaginated<KucoinFuturesOrder>
        {
            Items = state.ActiveOrdersOf(owner, "futures")
                .Where(o => o.StopPrice is not null && (symbol is null || o.Symbol.Equals(symbol, StringComparison.OrdinalIgnoreCase)))
                .Select(ToModel)
                .ToArray()
        });

    /// <summary>
    /// A market order fills at once at the mark price against the position (see
    /// ExchangeState.FillMarket); a limit order rests as an active order. Parameters typed object
    /// are accepted and not used by the stand-in.
    /// </summary>
    public Task<WebCallResult<KucoinOrderId>> PlaceOrderAsync(
        string symbol, OrderSide side, NewOrderType type, decimal? leverage, int? quantity = null, decimal? price = null,
        object? timeInForce = null, bool? postOnly = null, bool? hidden = null, bool? iceberg = null, decimal? visibleSize = null,
        string? clientOrderId = null, object? stopPriceType = null, object? stop = null, decimal? stopPrice = null,
        bool? reduceOnly = null, bool? closeOrder = null, bool? forceHold = null, string? remark = null, object? stp = null,
        FuturesMarginMode? marginMode = null, bool? autoDeposit = null, decimal? valueQuantity = null, object? positionSide = null,
        CancellationToken ct = default) =>
        KucoinRestClient.Private(credentials, (state, owner) =>
        {
            // valueQuantity is never read, so an order sized only by it is refused here, while the
            // real client passes it on to the exchange.
            if (quantity is null or <= 0)
                throw new StandInException("Quantity must be positive");
            var order = new OrderState
            {
                Owner = owner, Market = "futures", Symbol = symbol, Side = side.ToString(), Type = type.ToString(),
                Quantity = quantity.Value, Price = price, StopPrice = stopPrice, CloseOrder = closeOrder == true
            };
            // A market order fills here at once even when stopPrice is set, whereas on the
            // exchange a stop order waits for its trigger.
            if (type == NewOrderType.Market)
            {
                var signed = side == OrderSide.Buy ? quantity.Value : -quantity.Value;
                // Leverage is cut to a whole number for the position, so 2.5 is stored as 2, and
                // is 1 when not given.
                order.Filled = Math.Abs(state.FillMarket(owner, symbol, signed, reduceOnly == true, (int)(leverage ?? 1),
                    marginMode != FuturesMarginMode.Isolated, KucoinRestClient.FuturesAccount));
                // The order is recorded done at once, with Filled the size FillMarket applied,
                // which for a reduce-only order can be less than Quantity.
                order.Status = "done";
            }
            else if (price is null)
            {
                throw new StandInException("Limit order needs a price");
            }
            // A limit order is stored active with nothing filled even when its price crosses the
            // mark price, where the exchange would fill it at once.
            return new KucoinOrderId { Id = state.AddOrder(order).Id };
        });

    /// <summary>Cancels an active futures order; the ids cancelled come back.</summary>
    public Task<WebCallResult<string[]>> CancelOrderAsync(string orderId, CancellationToken ct = default) =>
        KucoinRestClient.Private(credentials, (state, owner) => new[] { state.CancelOrder(owner, orderId).Id });
}
