// Stand-in stub of Kucoin.Net's enums, not the real library.
namespace Kucoin.Net.Enums;

public enum OrderSide
{
    Buy,
    Sell
}

public enum OrderType
{
    Limit,
    Market,
    Limit_Stop,
    Market_Stop,
    Stop
}

public enum NewOrderType
{
    Limit,
    Market
}

public enum OrderStatus
{
    Active
}

public enum AccountType
{
    Main,
    Trade
}

public enum FuturesMarginMode
{
    Isolated,
    Cross
}

/// <summary>Candle widths; each value is its length in seconds.</summary>
public enum KlineInterval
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
