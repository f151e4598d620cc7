using Org.BouncyCastle.Security;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class SeededRandom : SecureRandom
    {
        internal SeededRandom()
        {
        }

        /// <summary>
        /// Auto-seeding is off, so the output depends only on seed: the same seed gives the same
        /// sequence.
        /// </summary>
        internal static SecureRandom CreateSeeded(byte[] seed) { var random = GetInstance("SHA1PRNG", false); random.SetSeed(seed); return random; }
    }
}
