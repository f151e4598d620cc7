using System.Text;
using System.Collections.Generic;
using static TronDotNet.ApiConnection;
using System.Linq;
using static TronDotNet.ContractAddressBook;

using static TronDotNet.Internal.Base58;

namespace TronDotNet.Core.Encoding
{
    internal static class ByteExtensions
    {
        /// <summary>
        /// Each byte becomes 0xff minus itself, so inverting twice gives back the input.
        /// </summary>
        internal static byte[] InvertBytes(this IEnumerable<byte> d) => d.Select(x => (byte)(0xff - x)).ToArray();

        internal static byte Invert(this byte d) => (byte)(0xff - d);

        /// <summary>
        /// Row 0 is skipped, and rows are matched after their first two bytes. Returns -1 when none
        /// match. A bad address throws FormatException from Decode.
        /// </summary>
        internal static int FindAddressIndex(this string address) { var inverted = Decode(address).Select(c => c.Invert()).ToArray(); for (int i = 1; i < Tokens[NetworkId].Length; ++i) if (Tokens[NetworkId][i].Skip(2).SequenceEqual(inverted)) return i; return -1; }
    }
}
