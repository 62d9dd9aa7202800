/*
 * Provides matching encrypt and decrypt operations. Each call builds a new cipher from the key's
 * UTF-8 bytes, using ECB with PKCS7 padding and no IV, so the same plaintext and key always give
 * the same Base64 ciphertext.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.JYPay.Model
{
    /// <summary>
    /// 报文加解密: AES/ECB/PKCS7, 密钥为配置 pdk 的 UTF-8 字节(16/24/32 位), 密文 Base64
    /// </summary>
    public class AES
    {
        private static RijndaelManaged Create(string key)
        {
            return new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
        }

        public static string Encrypt(string plainText, string key)
        {
            using (var aes = Create(key))
            {
                byte[] data = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string cipherText, string key)
        {
            using (var aes = Create(key))
            {
                // Invalid Base64 throws FormatException; a wrong key usually fails at padding
                // removal with CryptographicException.
                byte[] data = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
