/*
 * Turns bit strings into words and derives child keys with HMAC-SHA512. BitsToWords reads 11 bits
 * at a time as word-list indices, and ChecksumBits supplies four hash bits. DeriveChild keys the
 * HMAC with the parent chain code, adds its left half to the parent key modulo dp.N, and returns
 * the child key bytes followed by the right half as the chain code.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using Newtonsoft.Json;
using TronDotNet.Core.BouncyCastleBridge;

namespace TronDotNet.Core.Encoding {
    static class Mnemonic {
        static internal string GetWord(int index, bool withSpace) => ContractAddressBook.WordsList[index] + (withSpace ? " " : string.Empty);
        static internal int IndexOfWord(string word) => Array.IndexOf(ContractAddressBook.WordsList, word);
        /// <summary>
        /// Keeps the top four bits of the hash's first byte: 0x05 becomes "00000101", giving
        /// "0000".
        /// </summary>
        static internal string ChecksumBits(this byte[] entropy) => Convert.ToString((
            SHA256.Create().ComputeHash(entropy).First()), 2).PadLeft(8, '0').Substring(0, 4);
        
        static internal string BitsToWords(this string bits) {
            var words = "";
            // Each 11-bit chunk indexes the word list; only chunks starting before bit 121 get a
            // trailing space, so 132 bits give 12 words ending without one.
            for (var b = 0; b < bits.Length; b += 11) words += GetWord(Convert.ToInt32(bits.Substring(b, 11), 2), (b < 121));
            return words;
        }

        static internal byte[] DeriveChild(this Secp256k1DomainParameters dp, byte[] parentKey, byte[] parentChainCode , byte[] data , long id, bool hardened) {
             // Hardened mode prefixes a zero byte, and the index is written as eight hex digits,
             // so id 1 appends 00 00 00 01.
             if (hardened) data = new byte[1].Concat(data).ToArray(); 
             var hmac = parentChainCode.ComputeHmacSha512( (data.Concat( id.ToString("x8").HexToBytes() ).ToArray()) );
             var leftHalf = hmac.FirstHalf();
             var childKey = new PrivateKey( new BigNumber(leftHalf).Number.Add(new BigNumber(parentKey).Number).Mod( dp.N ) , dp ).D.ToByteArrayUnsigned();
            var chainCode = ByteUtils.SecondHalf(hmac);
            return childKey.Concat(chainCode).ToArray();
        } 
    }
    static class HexConverter {
        static internal string ToHexString (this byte[] b) => BitConverter.ToString(b).Replace("-", "");
       }
    static class ByteCopier {
        static internal void CopyBytes (byte[] b1 , int i1 , byte[] b2 , int i2 , int i3 ) => Buffer.BlockCopy(
            b1 , i1 , b2 , i2 , i3 );
    }
    static class ByteUtils {
        static internal byte[] HexToBytes (this string s) => Enumerable.Range( (0) , (s.Length) ).Where(x =>
            x % 2 == 0).Select(x => Convert.ToByte( s.Substring(x, 2) , 16 )).ToArray();
        static internal string ToHex(this long d) => d.ToString("X");
        static internal byte[] FirstHalf(this byte[] d) => d.Take(d.Length / 0x02).ToArray();
        static internal byte[] SecondHalf(this byte[] d) => d.Skip(d.Length / 0x02).ToArray();
    }
    static class HmacUtils {
 
        static internal byte[] ComputeHmacSha512( this byte[] k , byte[] d) => new HMACSHA512(k).ComputeHash(d);
    }
    
}
