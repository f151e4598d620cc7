using TronDotNet.Core.BouncyCastleBridge;
using TronDotNet.Core.Encoding;
using TronDotNet.Node;

namespace TronDotNet.Internal
{
    /// <summary>
    /// Conversions between the forms TronGrid speaks (hex addresses, raw integer amounts, ABI words)
    /// and the forms callers see (Base58 addresses, scaled amounts).
    /// </summary>
    internal static class TokenCodec
    {
        /// <summary>
        /// Raw integer amount to the displayed amount: 1234567 with 6 decimals is 1.234567.
        /// </summary>
        internal static double ToAmount(long raw, int decimals) => raw / Math.Pow(10, decimals);

        /// <summary>
        /// Hex address ("41" and 20 bytes) to Base58.
        /// </summary>
        internal static string HexToAddress(string hex) => Base58.Encode(hex.HexToBytes());

        /// <summary>
        /// Base58 address to hex ("41" and 20 bytes).
        /// </summary>
        internal static string AddressToHex(string address) => Base58.Decode(address).ToHexString();

        /// <summary>
        /// The ABI word for an address argument: the 20 account bytes without the 0x41 prefix,
        /// left-padded with zeros to 32 bytes. Every token contract in the table takes it in this
        /// same form.
        /// </summary>
        internal static string AddressWord(string hexAddress, TransactionType transactionType) => hexAddress.Substring(2).PadLeft(64, '0');

        /// <summary>
        /// Hex number, such as a 32-byte constant_result word, to a long.
        /// </summary>
        internal static long HexToLong(string hex) => new BigNumber(hex).Number.LongValue;
    }
}
