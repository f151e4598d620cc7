using Org.BouncyCastle.Crypto.Digests;
using System.Text;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class MnemonicSeedGenerator : Pkcs5S2ParametersGenerator
    {
        internal byte[] Seed;

        internal MnemonicSeedGenerator(string w) : base(new Sha512Digest()) { Init(PbeParametersGenerator.Pkcs5PasswordToBytes(w.ToCharArray()), System.Text.Encoding.UTF8.GetBytes("mnemonic"), 2048); Seed = ((KeyParameter)GenerateDerivedMacParameters(512)).GetKey(); }
    }
}
