// Stand-in stub of HyperLiquid.Net's enums, not the real library.
namespace HyperLiquid.Net.Enums;

public enum MarginType
{
    Cross,
    Isolated
}

public enum SymbolType
{
    Spot,
    Futures
}

public enum OrderSide
{
    Buy,
    Sell
}
