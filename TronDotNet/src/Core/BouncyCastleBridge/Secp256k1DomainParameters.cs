using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Parameters;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class Secp256k1DomainParameters : ECDomainParameters
    {
        internal Secp256k1DomainParameters() : base(SecNamedCurves.GetByName("secp256k1"))
        {
        }
    }
}
