/*
 * Static wrappers that turn text into bytes and hand them to RsaKeyHelper, either signing with
 * SHA256withRSA or encrypting with a public key; null content is treated as empty.
 */
using System;
using System.Text;
using Common;

namespace RSAClass
{
    /// <summary>
    /// RSA 签名与加密(PKCS8 私钥、X.509 公钥，Base64)
    /// </summary>
    public sealed class RSAFromPkcs8
    {
        /// <summary>
        /// SHA256withRSA 签名，结果 Base64
        /// </summary>
        public static string signWithRSASHA256(string content, string privateKey, string input_charset)
        {
            // A null or empty charset falls back to UTF-8; an unknown charset name makes
            // Encoding.GetEncoding throw.
            var data = Encoding.GetEncoding(string.IsNullOrEmpty(input_charset) ? "UTF-8" : input_charset).GetBytes(content ?? "");
            return Convert.ToBase64String(RsaKeyHelper.Sign(data, privateKey, "SHA256withRSA"));
        }

        /// <summary>
        /// SHA256withRSA 签名(UTF-8)，返回签名字节
        /// </summary>
        public static byte[] SignData(string content, string privateKey)
        {
            // Always uses UTF-8, so for non-ASCII text the signature can differ from
            // signWithRSASHA256 called with another charset.
            return SignData(Encoding.UTF8.GetBytes(content ?? ""), privateKey);
        }

        /// <summary>
        /// SHA256withRSA 签名，返回签名字节
        /// </summary>
        public static byte[] SignData(byte[] data, string privateKey)
        {
            return RsaKeyHelper.Sign(data, privateKey, "SHA256withRSA");
        }

        /// <summary>
        /// 公钥加密(UTF-8，PKCS1 分段)，结果 Base64
        /// </summary>
        public static string EncryptByRSABypublickey(string publicKey, string content)
        {
            return Convert.ToBase64String(RsaKeyHelper.Encrypt(Encoding.UTF8.GetBytes(content ?? ""), publicKey));
        }
    }
}
