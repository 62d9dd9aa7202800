/*
 * Encrypts and decrypts text with AES under a string key and carries the ciphertext as hex text.
 * Both directions build their cipher through the same factory, so text only decrypts with the key
 * string that encrypted it.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common_AES
{
    /// <summary>
    /// 业务报文加解密: 密钥取 open_key 的 UTF-8 字节(32 字节即 AES-256), ECB + PKCS7, 密文为大写十六进制(不做 Base64)
    /// </summary>
    public class AES
    {
        /// <summary>
        /// The key's UTF-8 byte count must be 16, 24 or 32, or assigning Key throws. ECB uses no
        /// IV, so none is set.
        /// </summary>
        private static RijndaelManaged Create(string key)
        {
            return new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
        }

        /// <summary>
        /// 加密, 输出大写十六进制
        /// </summary>
        public static string AESEncryptNOtbase(string plainText, string key)
        {
            using (var aes = Create(key))
            {
                byte[] data = Encoding.UTF8.GetBytes(plainText);
                // PKCS7 always adds 1 to 16 bytes, so a 5-byte input gives 16 bytes of ciphertext,
                // which is 32 hex characters.
                byte[] result = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                StringBuilder sb = new StringBuilder(result.Length * 2);
                foreach (byte b in result)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 解密十六进制密文
        /// </summary>
        public static string Decrypt(string cipherText, string key)
        {
            using (var aes = Create(key))
            {
                // Each byte takes two hex characters, so 64 characters give 32 bytes. An odd
                // trailing character is ignored, and non-hex text makes Convert.ToByte throw.
                byte[] data = new byte[cipherText.Length / 2];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = Convert.ToByte(cipherText.Substring(i * 2, 2), 16);
                }
                // Input whose length is not a multiple of 16 bytes makes TransformFinalBlock
                // throw.
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
