using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class PrivateKey : ECPrivateKeyParameters
    {
        internal PrivateKey(BigInteger d, ECDomainParameters parameters) : base(d, parameters)
        {
        }

        /// <summary>
        /// Minimal unsigned big-endian, so a key with leading zero bytes comes out shorter than 32
        /// bytes.
        /// </summary>
        internal byte[] GetKeyBytes() => D.ToByteArrayUnsigned();
    }
}
