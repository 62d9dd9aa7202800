/*
 * Encrypts or decrypts text with RSA PKCS#1 padding under one Base64 public key, splitting the
 * data into blocks because each RSA operation takes at most one block. Encrypt turns UTF-8 text
 * into Base64 ciphertext and Decrypt reverses it, and both go through Process.
 */
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace NORVADEX.Pay.EvroLin.BYZNPos
{
    /// <summary>
    /// 报文RSA加解密：请求用商户公钥分段加密，应答用同一公钥分段解密（银行以私钥加密应答），Base64传输
    /// </summary>
    public class RSAUtil
    {
        /// <summary>
        /// 公钥分段加密(PKCS1)，返回Base64
        /// </summary>
        /// <param name="src">明文</param>
        /// <param name="publicKey">Base64公钥</param>
        public static string Encrypt(string src, string publicKey)
        {
            return Convert.ToBase64String(Process(true, Encoding.UTF8.GetBytes(src), publicKey));
        }

        /// <summary>
        /// 公钥分段解密(PKCS1)，入参为Base64密文
        /// </summary>
        /// <param name="src">Base64密文</param>
        /// <param name="publicKey">Base64公钥</param>
        public static string Decrypt(string src, string publicKey)
        {
            // Trim drops surrounding whitespace, such as a trailing newline, before Base64
            // decoding.
            return Encoding.UTF8.GetString(Process(false, Convert.FromBase64String(src.Trim()), publicKey));
        }

        private static byte[] Process(bool encrypt, byte[] data, string publicKey)
        {
            AsymmetricKeyParameter key = PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey));
            IBufferedCipher cipher = CipherUtilities.GetCipher("RSA/ECB/PKCS1Padding");
            cipher.Init(encrypt, key);
            //分段长度：加密为模长-11，解密为模长
            int block = cipher.GetBlockSize();
            using (MemoryStream ms = new MemoryStream())
            {
                // With a 2048-bit key, 600 plaintext bytes are encrypted as chunks of 245, 245 and
                // 110 bytes, each giving 256 bytes, so 768 bytes in all; decryption then reads
                // them back in 256-byte chunks.
                for (int offSet = 0; offSet < data.Length; offSet += block)
                {
                    byte[] cache = cipher.DoFinal(data, offSet, Math.Min(block, data.Length - offSet));
                    ms.Write(cache, 0, cache.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
