/*
 * Returns the MD5 hash of a string's UTF-8 bytes as 32 uppercase hexadecimal characters; null or
 * empty input returns null.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace solreBex.utils
{
    public class Md5Utils
    {
        public static string getMD5Code(string context)
        {
            return MD5Encrypt(context, new UTF8Encoding());
        }

        private static string MD5Encrypt(string input, Encoding encode)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bytes = md5.ComputeHash(encode.GetBytes(input));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte becomes two hex digits, e.g. 0x0a becomes "0A".
                sb.Append(bytes[i].ToString("x2").ToUpper());
            }
            return sb.ToString();
        }

    }
}
