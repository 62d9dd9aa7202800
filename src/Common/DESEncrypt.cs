/*
 * Provides DES encryption with Base64 text on both sides, plain Base64 encoding, and MD5 hex
 * digests, all over UTF-8 text. Each DES call builds a fresh CBC/PKCS7 instance through Create,
 * which turns the key and IV strings into 8 bytes each through KeyBytes. Hex formats every digest.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common
{
    /// <summary>
    /// DES 加解密(CBC/PKCS7，密钥取前 8 字节，向量默认同密钥)、Base64 与 MD5
    /// </summary>
    public static class DESEncrypt
    {
        /// <summary>
        /// DES 加密，结果 Base64
        /// </summary>
        public static string EncryptByDES(string text, string key)
        {
            // With no IV the key bytes also serve as the IV, so the result decrypts only with
            // DecryptByDES or with DecryptByBase64 given no iv.
            return EncryptByBase64(text, key, null);
        }

        /// <summary>
        /// DES 解密(Base64 密文)
        /// </summary>
        public static string DecryptByDES(string cipher, string key)
        {
            return DecryptByBase64(cipher, key, null);
        }

        /// <summary>
        /// DES 加密，结果 Base64；iv 为空时向量同密钥
        /// </summary>
        public static string EncryptByBase64(string text, string key, string iv = null)
        {
            if (text == null)
            {
                // Null passes through as null, but an empty string still encrypts to one block of
                // padding.
                return null;
            }
            using (var des = Create(key, iv))
            using (var ms = new MemoryStream())
            {
                // The CryptoStream must be disposed before ms.ToArray so that the final padded
                // block is written into the stream.
                using (var cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var data = Encoding.UTF8.GetBytes(text);
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// DES 解密(Base64 密文)；iv 为空时向量同密钥
        /// </summary>
        public static string DecryptByBase64(string cipher, string key, string iv = null)
        {
            if (string.IsNullOrEmpty(cipher))
            {
                // Null and empty cipher text come back unchanged. Malformed Base64 throws a
                // FormatException.
                return cipher;
            }
            using (var des = Create(key, iv))
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    var data = Convert.FromBase64String(cipher);
                    cs.Write(data, 0, data.Length);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Base64 编码(UTF-8)
        /// </summary>
        public static string EncryptBase64(string text)
        {
            return text == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Base64 解码(UTF-8)
        /// </summary>
        public static string DecryptBase64(string text)
        {
            return string.IsNullOrEmpty(text) ? text : Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        /// <summary>
        /// MD5(UTF-8)，32 位小写十六进制
        /// </summary>
        public static string MD5Hash(string text)
        {
            using (var md5 = MD5.Create())
            {
                // Null is hashed as the empty string.
                return Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")), false);
            }
        }

        /// <summary>
        /// MD5 连续计算 times 次(每次对上次的十六进制结果)，upper 为真时大写
        /// </summary>
        public static string EncryptByMD5(string text, bool upper, int times)
        {
            var result = text ?? "";
            using (var md5 = MD5.Create())
            {
                // A times value of zero or less still hashes once. With times 2, the second round
                // hashes the 32 hex characters from the first round in the chosen case, so upper
                // also changes the final digest.
                for (int i = 0; i < Math.Max(1, times); i++)
                {
                    result = Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(result)), upper);
                }
            }
            return result;
        }

        private static System.Security.Cryptography.DES Create(string key, string iv)
        {
            var des = System.Security.Cryptography.DES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            des.Key = KeyBytes(key);
            des.IV = string.IsNullOrEmpty(iv) ? KeyBytes(key) : KeyBytes(iv);
            return des;
        }

        private static byte[] KeyBytes(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("DES 密钥不能为空");
            }
            // Keys are cut or zero-filled to exactly 8 UTF-8 bytes: "ab" gives a, b and six zero
            // bytes, and a 10-byte key keeps its first 8. A multi-byte character can be split at
            // the cut.
            var bytes = new byte[8];
            var src = Encoding.UTF8.GetBytes(key);
            Array.Copy(src, bytes, Math.Min(8, src.Length));
            return bytes;
        }

        private static string Hex(byte[] data, bool upper)
        {
            var sb = new StringBuilder(data.Length * 2);
            foreach (var b in data)
            {
                // x2 and X2 pad each byte to two digits, so 0x0A becomes 0a or 0A and the output
                // is twice the input length.
                sb.Append(b.ToString(upper ? "X2" : "x2"));
            }
            return sb.ToString();
        }
    }
}
