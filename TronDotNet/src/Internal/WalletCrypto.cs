using TronDotNet.Core.BouncyCastleBridge;
using TronDotNet.Core.Encoding;

namespace TronDotNet.Internal
{
    /// <summary>
    /// Key, mnemonic and address work, all offline.
    /// </summary>
    internal static class WalletCrypto
    {
        private static readonly Secp256k1DomainParameters Domain = new Secp256k1DomainParameters();

        /// <summary>
        /// The BIP-44 path m/44'/195'/0'/0 (195 is Tron's coin type); the account index is the last step.
        /// </summary>
        private static readonly (long Id, bool Hardened)[] Path = { (0x8000002C, true), (0x800000C3, true), (0x80000000, true), (0, false) };

        /// <summary>
        /// Keys seeded from the text's bytes, so the same text gives the same keys.
        /// </summary>
        internal static (string, string, string) Generate_Wallet_Keys(string randomText)
        {
            var keys = new Secp256k1KeyPairGenerator().SetParameters(new KeyGenParameters(randomText.ToUtf8Bytes())).GenerateKeys();
            var publicKey = keys.Item2.GetUncompressed();
            return (Pad32(keys.Item1.GetKeyBytes()).ToHexString(), publicKey.ToHexString(), Address(publicKey));
        }

        /// <summary>
        /// BIP-39 words from 16 bytes of entropy, their seed, and the BIP-32 key of m/44'/195'/0'/0/index.
        /// </summary>
        internal static (string, string, string, string) Generate_Wallet_Keys(byte[] entropy, byte index)
        {
            var bits = string.Concat(entropy.Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
            var mnemonic = (bits + entropy.ChecksumBits()).BitsToWords();

            var master = "Bitcoin seed".ToUtf8Bytes().ComputeHmacSha512(new MnemonicSeedGenerator(mnemonic).Seed);
            byte[] key = master.FirstHalf(), chainCode = master.SecondHalf();
            foreach (var (id, hardened) in Path.Append(((long)index, false)))
            {
                // A hardened step hashes the parent private key, a normal step its compressed public key.
                var data = hardened ? key : new PublicKey(PrivateKeyOf(key)).GetCompressed();
                var child = Domain.DeriveChild(key, chainCode, data, id, hardened);
                // The child key may come back shorter than 32 bytes; the chain code is always the last 32.
                key = Pad32(child[..^32]);
                chainCode = child[^32..];
            }

            var publicKey = new PublicKey(PrivateKeyOf(key)).GetUncompressed();
            return (mnemonic, key.ToHexString(), publicKey.ToHexString(), Address(publicKey));
        }

        /// <summary>
        /// The 16 bytes of entropy behind 12 words; null when a word is not in the list.
        /// </summary>
        internal static byte[] Backup_Entropy(string[] words)
        {
            var indexes = words.Select(Mnemonic.IndexOfWord).ToArray();
            if (indexes.Any(i => i < 0))
                return null;
            // 12 words of 11 bits are 128 bits of entropy and 4 checksum bits, which are dropped.
            var bits = string.Concat(indexes.Select(i => Convert.ToString(i, 2).PadLeft(11, '0')));
            return Enumerable.Range(0, 16).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2)).ToArray();
        }

        /// <summary>
        /// The address of a hex private key, or of a hex uncompressed public key.
        /// </summary>
        internal static string Get_Tron_Address(string key, bool isPrivateKey) =>
            Address(isPrivateKey ? new PublicKey(PrivateKeyOf(key.HexToBytes())).GetUncompressed() : key.HexToBytes());

        internal static PrivateKey PrivateKeyOf(byte[] key) => new PrivateKey(new BigNumber(key).Number, Domain);

        internal static byte[] Pad32(byte[] b) => new byte[Math.Max(0, 32 - b.Length)].Concat(b).ToArray();

        /// <summary>
        /// 0x41 and the last 20 bytes of the Keccak-256 of the 64 key bytes after the 0x04 prefix, in Base58Check.
        /// </summary>
        private static string Address(byte[] uncompressedPublicKey)
        {
            var digest = new Keccak256Digest();
            digest.BlockUpdate(uncompressedPublicKey, 1, 64);
            var hash = new byte[32];
            digest.DoFinal(hash, 0);
            return Base58.Encode(new byte[] { 0x41 }.Concat(hash.Skip(12)).ToArray());
        }
    }
}
