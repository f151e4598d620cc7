/*
 * Keccak digest fixed at a 256-bit output size via BouncyCastle.
 */
using System.Text;

using Org.BouncyCastle.Crypto.Digests;

namespace TronDotNet.Core.Encoding
{
    class Keccak256Digest : KeccakDigest
    {
        internal Keccak256Digest() : base(256) { }
    }
}
