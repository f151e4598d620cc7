/*
 * Enumerates transaction kinds with integer values 0 through 3, TRX first.
 */
namespace TronDotNet.Node;

public enum TransactionType
{
    TRX = 0,
    USDT,
    USDC,
    BTC
}
