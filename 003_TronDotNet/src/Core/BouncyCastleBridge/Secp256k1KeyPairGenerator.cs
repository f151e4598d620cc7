using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class Secp256k1KeyPairGenerator : ECKeyPairGenerator
    {
        internal Secp256k1KeyPairGenerator SetParameters(KeyGenParameters kgp) => ((System.Func<Secp256k1KeyPairGenerator>)(() => { Init(kgp); return this; })).Invoke();

        internal System.Tuple<PrivateKey2, PublicKey2> GenerateKeys() { var pk = new PrivateKey2(((ECPrivateKeyParameters)GenerateKeyPair().Private).D, new Secp256k1DomainParameters()); return new System.Tuple<PrivateKey2, PublicKey2>(pk, new PublicKey2(pk)); }
    }
}
