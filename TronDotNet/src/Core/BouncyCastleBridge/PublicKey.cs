using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Asn1.Sec;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class PublicKey : ECPublicKeyParameters
    {
        /// <summary>
        /// Q = D·G on the private key's own domain.
        /// </summary>
        internal PublicKey(PrivateKey pk) : base("EC", pk.Parameters.G.Multiply(pk.D), SecObjectIdentifiers.SecP256k1)
        {
        }

        /// <summary>
        /// SEC encoding: uncompressed is 65 bytes starting 0x04, compressed 33 bytes starting 0x02
        /// or 0x03.
        /// </summary>
        internal byte[] GetUncompressed() => Q.GetEncoded(false);

        internal byte[] GetCompressed() => Q.GetEncoded(true);
    }
}
