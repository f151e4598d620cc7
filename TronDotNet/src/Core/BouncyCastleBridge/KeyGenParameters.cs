using Org.BouncyCastle.Crypto.Parameters;
using static TronDotNet.Core.BouncyCastleBridge.SeededRandom;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class KeyGenParameters : ECKeyGenerationParameters
    {
        /// <summary>
        /// The random source is seeded from these bytes alone, so the same seed gives the same key
        /// pair.
        /// </summary>
        internal KeyGenParameters(byte[] seed) : base(new Secp256k1DomainParameters(), CreateSeeded(seed))
        {
        }
    }
}
