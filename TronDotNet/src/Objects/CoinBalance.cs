/*
 * Pairs a coin name with its converted balance, as the mutable value type that the wallet balance
 * queries return.
 */
namespace TronDotNet.Objects;

public struct CoinBalance
{
    public string CoinName
    {
        get;

        set;
    }

    public double Balance
    {
        set;

        get;
    }

    public CoinBalance(string CoinName, double Balance)
    {
        this.CoinName = CoinName;
        this.Balance = Balance;
    }
}
