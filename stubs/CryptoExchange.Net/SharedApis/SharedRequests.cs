// Stand-in stub of CryptoExchange.Net's shared exchange API requests, not the real library.
namespace CryptoExchange.Net.SharedApis;

public enum TradingMode
{
    Spot
}

public enum SharedAccountType
{
    Spot
}

/// <summary>Candle widths; each value is its length in seconds.</summary>
public enum SharedKlineInterval
{
    OneMinute = 60,
    FiveMinutes = 300,
    FifteenMinutes = 900,
    ThirtyMinutes = 1800,
    OneHour = 3600,
    FourHours = 14400,
    OneDay = 86400,
    OneWeek = 604800
}

/// <summary>A pair; SymbolName, when set, is the exchange's own spelling of it.</summary>
public class SharedSymbol
{
    public SharedSymbol(TradingMode tradingMode, string baseAsset, string quoteAsset)
    {
        TradingMode = tradingMode;
        BaseAsset = baseAsset;
        QuoteAsset = quoteAsset;
    }

    public TradingMode TradingMode { get; }

    public string BaseAsset { get; }

    public string QuoteAsset { get; }

    public string? SymbolName { get; set; }
}

public class GetTickerRequest
{
    public GetTickerRequest(SharedSymbol symbol)
    {
        Symbol = symbol;
    }

    public SharedSymbol Symbol { get; }
}

public class GetKlinesRequest
{
    public GetKlinesRequest(SharedSymbol symbol, SharedKlineInterval interval, DateTime? startTime = null, DateTime? endTime = null)
    {
        Symbol = symbol;
        Interval = interval;
        StartTime = startTime;
        EndTime = endTime;
    }

    public SharedSymbol Symbol { get; }

    public SharedKlineInterval Interval { get; }

    public DateTime? StartTime { get; }

    public DateTime? EndTime { get; }
}

public class GetBalancesRequest
{
    public SharedAccountType? AccountType { get; set; }
}
