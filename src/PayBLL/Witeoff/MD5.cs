/*
 * A reversible text encoding, not a hash. Encrypt XORs each ASCII byte with 160 plus its index,
 * writes two hex digits per byte, then maps each hex digit to a letter. Decrypt reverses every
 * step. The letter map lives in a static field that Encrypt fills, so Decrypt runs Encrypt once if
 * the map is still null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PayBLL.Witeoff
{
    public class MD5 
    {
        /// <summary>
        /// Shared by all instances and rebuilt on every Encrypt call; it always holds the same 16
        /// pairs.
        /// </summary>
        private static List<KeyValuePair<char, char>> MappingList;

        public string Encrypt(string str)
        {
            var mappingList = new List<KeyValuePair<char, char>>();
            for (char c = '0'; c <= '9'; c++)
            {
                // Digits 0-9 map to a-j.
                mappingList.Add(new KeyValuePair<char, char>(c, (char)(c - '0' + 'a')));
            }
            for (char c = 'a'; c <= 'f'; c++)
            {
                // Hex letters a-f map to u-z.
                mappingList.Add(new KeyValuePair<char, char>(c, (char)(c - 'a' + 'u')));
            }
            MappingList = mappingList;
            // For example, "A" (0x41) XOR 0xA0 gives 0xE1, written "e1", which maps to "yb". The
            // (byte) cast wraps 160+i past 255, and non-ASCII characters become '?' before the
            // XOR.
            return (from b in (from b in Encoding.ASCII.GetBytes(str).Select((byte b, int i) => (byte)(b ^ (byte)(160 + i))) select b.ToString("x2")).Aggregate("", (string s, string c) => s + c).ToCharArray()
                    select (from kv in MappingList
                            where kv.Key == b
                            select kv).First().Value).Aggregate("", (string s, char c) => s + c);
        }

        public string Decrypt(string str)
        {
            // This also covers a fresh process where Decrypt is called before any Encrypt.
            if (MappingList == null)
            {
                Encrypt(string.Empty);
            }
            string base16 = (from c in str.ToCharArray()
                             select (from kv in MappingList
                                     where kv.Value == c
                                     select kv).First().Key).Aggregate("", (string s, char c) => s + c);
            // The output length is half the hex length. A character outside the map makes First
            // throw InvalidOperationException.
            return Encoding.ASCII.GetString(new byte[base16.Length / 2].Select((byte b, int i) => (byte)(Convert.ToByte(base16.Substring(i * 2, 2), 16) ^ (byte)(160 + i))).ToArray());
        }


    }
}
