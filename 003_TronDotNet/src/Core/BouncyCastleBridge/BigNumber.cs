using Org.BouncyCastle.Math;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class BigNumber
    {
        private string pk;

        private byte[] arr;

        internal BigNumber(string pk) => this.pk = pk;

        internal BigNumber(byte[] arr) => this.arr = arr;

        internal static BigInteger valof(long v) => BigInteger.ValueOf(v);

        internal BigInteger Number => arr != null ? new BigInteger(1, arr) : new BigInteger(pk, 16);

        internal static BigInteger Zero => BigInteger.Zero;
    }
}
