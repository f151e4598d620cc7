using Org.BouncyCastle.Math;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class BigNumber
    {
        private string hex;

        private byte[] bytes;

        internal BigNumber(string hex) => this.hex = hex;

        internal BigNumber(byte[] bytes) => this.bytes = bytes;

        internal static BigInteger ValueOf(long v) => BigInteger.ValueOf(v);

        /// <summary>
        /// Bytes take precedence and are read as an unsigned big-endian number. Otherwise hex is
        /// parsed in base 16.
        /// </summary>
        internal BigInteger Number => bytes != null ? new BigInteger(1, bytes) : new BigInteger(hex, 16);

        internal static BigInteger Zero => BigInteger.Zero;
    }
}
