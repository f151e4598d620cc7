using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto.Signers;
using System.Linq;
using static TronDotNet.Core.Encoding.HexConverter;
using static TronDotNet.Core.Encoding.ByteExtensions;

namespace TronDotNet.Core.BouncyCastleBridge
{
    internal sealed class EcdsaSigner : ECDsaSigner
    {
        internal EcdsaSigner()
        {
        }

        /// <summary>
        /// Init(true, …) puts the signer in signing mode. It returns itself for chaining.
        /// </summary>
        internal EcdsaSigner Initialize(PrivateKey pk) { Init(true, pk); return this; }

        /// <summary>
        /// The inverted bytes of d are signed, not d itself. r and s are minimal-length, so a short
        /// component shortens the hex.
        /// </summary>
        internal string SignHex(byte[] d) => string.Join(string.Empty, GenerateSignature(d.InvertBytes()).Select(x => x.ToByteArrayUnsigned().ToHexString()));

        internal byte[][] SignToByteArrays(byte[] d) => GenerateSignature(d.InvertBytes()).Select(x => x.ToByteArrayUnsigned()).ToArray();
    }
}
