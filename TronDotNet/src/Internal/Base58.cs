using System.Numerics;
using System.Security.Cryptography;

namespace TronDotNet.Internal
{
    /// <summary>
    /// Base58Check as Tron addresses use it: the payload (0x41 and the 20-byte account) followed by
    /// the first four bytes of its double SHA-256, written in the Bitcoin alphabet.
    /// </summary>
    internal static class Base58
    {
        private const string Alphabet = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";

        /// <summary>
        /// True for a Tron address: valid characters, a matching checksum and a 21-byte payload that
        /// starts with 0x41. Null is false.
        /// </summary>
        internal static bool FormatCheck(string address)
        {
            try
            {
                var payload = address is null ? null : Decode(address);
                return payload?.Length == 21 && payload[0] == 0x41;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the payload without its checksum; throws FormatException on a bad character or checksum.
        /// </summary>
        internal static byte[] Decode(string text)
        {
            BigInteger n = BigInteger.Zero;
            foreach (var c in text)
            {
                int digit = Alphabet.IndexOf(c);
                if (digit < 0)
                    throw new FormatException($"'{c}' is not a Base58 character");
                n = n * 58 + digit;
            }
            // Each leading '1' stands for one leading zero byte.
            var data = new byte[text.TakeWhile(c => c == '1').Count()].Concat(n.IsZero ? Array.Empty<byte>() : n.ToByteArray(true, true)).ToArray();
            if (data.Length < 4 || !Checksum(data[..^4]).SequenceEqual(data[^4..]))
                throw new FormatException("Base58 checksum does not match");
            return data[..^4];
        }

        internal static string Encode(byte[] payload)
        {
            var data = payload.Concat(Checksum(payload)).ToArray();
            var n = new BigInteger(data, true, true);
            var text = new System.Text.StringBuilder();
            for (; n > 0; n /= 58)
                text.Insert(0, Alphabet[(int)(n % 58)]);
            return new string('1', data.TakeWhile(b => b == 0).Count()) + text;
        }

        private static byte[] Checksum(byte[] payload) => SHA256.HashData(SHA256.HashData(payload)).Take(4).ToArray();
    }
}
