using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Asn1.Sec;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class PublicKey2 : ECPublicKeyParameters
    {
        internal PublicKey2(PrivateKey2 pk) : base("EC", pk.Parameters.G.Multiply(pk.D), SecObjectIdentifiers.SecP256k1)
        {
        }

        internal byte[] GetUncompressed() => Q.GetEncoded(false);

        internal byte[] GetCompressed() => Q.GetEncoded(true);
    }
}
