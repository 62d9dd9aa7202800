/*
 * Wraps the sm2, sm3 and sm4 helpers into string-based signing, verification, hashing and
 * encryption, with keys, IVs and ciphertext passed as hex strings. Objects are turned into JSON
 * before signing or encryption, and decrypted text is parsed back from JSON. Decrypt<T> and
 * DecryptWithSm3<T> check the signature first and decrypt only when it verifies; otherwise they
 * throw SignatureException.
 */
using System;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace ZalsaRio.common.util
{
    public class SmHelper
    {
        /// <summary>
        /// A single static instance serves all Sign and Verify calls.
        /// </summary>
        private static readonly sm2.Sm2 Sm2 = new sm2.Sm2();

        public static string SignJsonObject(object obj, string priKey)
        {
            return Sign(JsonUtil.ToJson(obj), priKey);
        }

        public static string Sign(string src, string priKey)
        {
            // The public key is derived from the hex private key on every call, so callers supply
            // only the private key.
            var pubKey = sm2.Sm2Util.GeneratePubKeyByPriKey(priKey);
            var priBigInteger = new BigInteger(priKey, 16);
            var keyPair = new sm2.Sm2KeyPair(pubKey, priBigInteger);
            return Sm2.SignWithEncode(src, keyPair);
        }

        public static bool Verify(string src, String signData, string pubKey)
        {
            var ecPoint = sm2.Sm2Util.GetPubKeyFromHexString(pubKey);
            return Sm2.VerifyWithEncoded(src, signData, ecPoint);
        }

        public static string EncryptJsonObject(object obj, string key, string iv)
        {
            return Encrypt(JsonUtil.ToJson(obj), key, iv);
        }

        /// <summary>
        /// The plaintext is UTF-8 encoded, encrypted in CBC mode with padding, and returned as
        /// uppercase hex; Decrypt reverses these steps.
        /// </summary>
        public static string Encrypt(string src, string key, string iv)
        {
            return StringUtils.Bytes2Hex(sm4.Sm4Util.EncryptCbcPadding(StringUtils.Hex2Bytes(key), StringUtils.Hex2Bytes(iv),
                StringUtils.Str2Bytes(src))).ToUpper();
        }

        public static T DecryptJsonObject<T>(string encryptData, string key, string iv)
        {
            return JsonUtil.FromJson<T>(Decrypt(encryptData, key, iv));
        }

        public static string Decrypt(string encryptData, string key, string iv)
        {
            return StringUtils.Bytes2Str(sm4.Sm4Util.DecryptCbcPadding(
                StringUtils.Hex2Bytes(key),
                StringUtils.Hex2Bytes(iv),
                StringUtils.Hex2Bytes(encryptData)));
        }

        public static string Digest(string data)
        {
            return sm3.Sm3Util.Sm3DigestAsString(data);
        }

        /// <summary>
        /// Here the signature covers the SM3 digest of the hex ciphertext string, matching
        /// SignWithSm3, whereas Decrypt&lt;T&gt; below verifies over the ciphertext itself.
        /// </summary>
        public static T DecryptWithSm3<T>(string publicKey, string key, string iv, string encryptData, string signature)
        {
            if (Verify(Digest(encryptData), signature, publicKey))
            {
                return DecryptJsonObject<T>(encryptData, key, iv);
            }

            throw new SignatureException("Signature verify failed");
        }
        
        public static T Decrypt<T>(string publicKey, string key, string iv, string encryptData, string signature)
        {
            if (Verify(encryptData, signature, publicKey))
            {
                return DecryptJsonObject<T>(encryptData, key, iv);
            }

            throw new SignatureException("Signature verify failed");
        }

        public static string SignWithSm3(string privateKey, string data)
        {
           return Sign(Digest(data), privateKey);
        }
    }
}
