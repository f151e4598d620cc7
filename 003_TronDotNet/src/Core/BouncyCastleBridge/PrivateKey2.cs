using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class PrivateKey2 : ECPrivateKeyParameters
    {
        internal PrivateKey2(BigInteger d, ECDomainParameters parameters) : base(d, parameters)
        {
        }

        internal byte[] GetKeyBytes() => D.ToByteArrayUnsigned();
    }
}
