using Org.BouncyCastle.Security;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class SeededRandom : SecureRandom
    {
        internal SeededRandom()
        {
        }

        internal static SecureRandom CreateSeeded(byte[] sw) => ((System.Func<SecureRandom>)(() => { var aa = GetInstance("SHA1PRNG", false); aa.SetSeed(sw); return aa; })).Invoke();
    }
}
