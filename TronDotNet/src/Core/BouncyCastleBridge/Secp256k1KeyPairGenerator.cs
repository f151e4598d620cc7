using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class Secp256k1KeyPairGenerator : ECKeyPairGenerator
    {
        /// <summary>
        /// Must be called before GenerateKeys. It returns itself for chaining.
        /// </summary>
        internal Secp256k1KeyPairGenerator SetParameters(KeyGenParameters kgp) { Init(kgp); return this; }

        /// <summary>
        /// Only D is kept from the generated pair. Both keys are rebuilt on fresh secp256k1
        /// parameters, and the public key is recomputed.
        /// </summary>
        internal System.Tuple<PrivateKey, PublicKey> GenerateKeys() { var pk = new PrivateKey(((ECPrivateKeyParameters)GenerateKeyPair().Private).D, new Secp256k1DomainParameters()); return new System.Tuple<PrivateKey, PublicKey>(pk, new PublicKey(pk)); }
    }
}
