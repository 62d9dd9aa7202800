/*
 * Reversibly turns an ASCII string into a letters-only text and back; no hashing takes place.
 * Encrypt XORs each byte with 0xa0 plus its index, writes the result as two hex digits, then maps
 * the digits 0–9 to a–j and a–f to u–z. For example, "A" at index 0 gives 0x41^0xa0 = 0xe1,
 * written "e1", which maps to "yb". Decrypt reverses the letter map, the hex parse and the XOR,
 * using the shared static table that Encrypt builds.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PayBLL
{
    public class PayBLLMD5
    {
        private static List<KeyValuePair<char, char>> MappingList;
        public string Encrypt(string str)
        {
            var mappingList = new List<KeyValuePair<char, char>>();

            for (var value = '0'; value <= '9'; value++)
                mappingList.Add(new KeyValuePair<char, char>(value, (char)(value - 48 + 97))); // a - j
            for (var value = 'a'; value <= 'f'; value++)
                mappingList.Add(new KeyValuePair<char, char>(value, (char)(value - 97 + 117))); // u - z
            MappingList = mappingList;

            return Encoding.ASCII.GetBytes(str)
                .Select((b, i) => ((byte)(b ^ (byte)(0xa0 + i))).ToString("x2"))
                   .Aggregate("", (s, c) => s + c).ToCharArray().Select(c => MappingList.First(kv => kv.Key == c).Value)
                   .Aggregate("", (s, c) => s + c.ToString());
        }
        public string Decrypt(string str)
        {
            // Calling Encrypt with an empty string only builds the mapping table.
            if (MappingList == null)
                Encrypt(string.Empty);
            // A character outside a–j and u–z makes First throw. An odd-length input drops its
            // last letter, because the byte count is the halved length.
            string base16 = str.ToArray().Select(c => MappingList.First(kv => kv.Value == c).Key)
                   .Aggregate("", (s, c) => s + c.ToString());

            return Encoding.ASCII.GetString(new byte[base16.Length / 2]
                .Select((b, i) => (byte)(Convert.ToByte(base16.Substring(i * 2, 2), 16) ^ (byte)(0xa0 + i)))
                .ToArray());
        }
    }
}
