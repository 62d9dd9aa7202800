/*
 * Builds a random string of digits and ASCII letters from cryptographic random bytes, mapping each
 * byte onto the 62-character alphabet by remainder.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common
{
    /// <summary>
    /// 随机字符
    /// </summary>
    public static class RandomHelper
    {
        private const string Chars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// length 位随机字符(数字与字母)
        /// </summary>
        public static string GetRandomNumber(int length)
        {
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            var sb = new StringBuilder(length);
            foreach (var b in bytes)
            {
                // Each byte picks Chars[b % 62], e.g. byte 70 gives index 8, the digit 8. A length
                // of 0 gives an empty string.
                sb.Append(Chars[b % Chars.Length]);
            }
            return sb.ToString();
        }
    }
}
