/*
 * Encrypts and decrypts card-service message text with a symmetric cipher built from one Base64
 * key, and returns or takes Base64 ciphertext. Both public methods build their cipher through
 * Create, so the algorithm, IV, mode and padding always match for a given key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.VellelixPosCard.Model
{
    /// <summary>
    /// 卡服务报文加解密：密钥为Base64（8字节用DES，16/24字节用3DES），CBC，IV取密钥前8字节，结果Base64
    /// </summary>
    public class DesHelper
    {
        public static string EncryptByBase64(string text, string base64Key, Encoding encoding)
        {
            using (SymmetricAlgorithm alg = Create(base64Key))
            using (ICryptoTransform tf = alg.CreateEncryptor())
            {
                // A null text is encrypted as an empty string. With PKCS7 padding even that gives
                // one 8-byte block, and "abc" (3 bytes) also pads to 8 bytes, which comes out as
                // 12 Base64 characters.
                byte[] data = encoding.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(tf.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DecryptByBase64(string text, string base64Key, Encoding encoding)
        {
            using (SymmetricAlgorithm alg = Create(base64Key))
            using (ICryptoTransform tf = alg.CreateDecryptor())
            {
                byte[] data = Convert.FromBase64String(text);
                return encoding.GetString(tf.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static SymmetricAlgorithm Create(string base64Key)
        {
            byte[] key = Convert.FromBase64String(base64Key);
            // An 8-byte key selects DES and any other length goes to TripleDES, whose Key setter
            // rejects lengths other than 16 or 24 bytes. The IV is a copy of the first 8 key
            // bytes, so the IV is the same for every message encrypted under one key.
            SymmetricAlgorithm alg = key.Length == 8 ? (SymmetricAlgorithm)System.Security.Cryptography.DES.Create() : TripleDES.Create();
            alg.Key = key;
            byte[] iv = new byte[8];
            Array.Copy(key, iv, 8);
            alg.IV = iv;
            alg.Mode = CipherMode.CBC;
            alg.Padding = PaddingMode.PKCS7;
            return alg;
        }
    }
}
