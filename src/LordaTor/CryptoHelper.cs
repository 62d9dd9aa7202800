/*
 * Provides the gateway's two cryptographic steps: AES encryption of request JSON into Base64 text
 * (and back), and an uppercase MD5 hex signature over sorted key=value pairs. Both AES methods
 * derive the key identically by zero-padding or truncating its UTF-8 bytes, so text encrypted by
 * one decrypts with the other under the same key string. PaymentClient applies AesEncrypt to each
 * outgoing request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LordaTor
{
    public static class CryptoHelper
    {
        // AES加密 (AES/ECB/PKCS7)
        public static string AesEncrypt(string plainText, string key)
        {
            using (Aes aes = Aes.Create())
            {
                // ECB takes no IV, so the same plaintext and key always give the same ciphertext,
                // and the key alone decrypts it.
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                
                // 确保密钥长度为16、24或32字节
                byte[] keyBytes = Encoding.UTF8.GetBytes(key);
                // Rounds the UTF-8 key up to the next AES size with zero bytes and cuts anything
                // longer than 32: a 10-byte key gains 6 zeros to make 16, a 20-byte key becomes
                // 24, and a 40-byte key keeps its first 32 bytes.
                byte[] aesKey = new byte[keyBytes.Length <= 16 ? 16 : keyBytes.Length <= 24 ? 24 : 32];
                Array.Copy(keyBytes, aesKey, Math.Min(keyBytes.Length, aesKey.Length));
                
                aes.Key = aesKey;
                
                ICryptoTransform encryptor = aes.CreateEncryptor();
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                // PKCS7 always adds 1 to 16 padding bytes, so 20 plaintext bytes become 32 cipher
                // bytes, and exactly 16 also become 32.
                byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                
                return Convert.ToBase64String(cipherBytes);
            }
        }
        
        // AES解密
        public static string AesDecrypt(string cipherText, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;

                // 确保密钥长度为16、24或32字节
                byte[] keyBytes = Encoding.UTF8.GetBytes(key);
                byte[] aesKey;
                // Same sizing as AesEncrypt, written out as branches; the two must stay identical
                // or round-tripping fails.
                if(keyBytes.Length <= 16){
                    aesKey = new byte[16];
                    Array.Copy(keyBytes, aesKey, Math.Min(keyBytes.Length, 16));
                }else if(keyBytes.Length <= 24){
                    aesKey = new byte[24];
                    Array.Copy(keyBytes, aesKey, Math.Min(keyBytes.Length, 24));
                }else{
                    aesKey = new byte[32];
                    Array.Copy(keyBytes, aesKey, Math.Min(keyBytes.Length, 32));
                }
                aes.Key = aesKey;

                ICryptoTransform decryptor = aes.CreateDecryptor();
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                // Throws CryptographicException when the padding check fails, as with a wrong key
                // or damaged data; FromBase64String above throws FormatException on text that is
                // not Base64.
                byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                
                return Encoding.UTF8.GetString(plainBytes);
            }
        }
        
        // MD5哈希
        public static string Md5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                // BitConverter yields "AB-CD-..."; removing the hyphens and uppercasing leaves 32
                // uppercase hex characters.
                return BitConverter.ToString(hash).Replace("-", "").ToUpper();
            }
        }
        
        // 生成签名 (按照文档规范)
        public static string GenerateSign(Dictionary<string, object> parameters, string md5Key)
        {
            // 1. 按照参数名字典序升序排列
            var sortedParams = parameters
                .Where(p => p.Key != "sign" && p.Value != null)
                .OrderBy(p => p.Key)
                .Select(p => $"{p.Key}={p.Value}")
                .ToList();
            
            // 2. 拼接字符串并在末尾加上&key=MD5KEY
            string signString = string.Join("&", sortedParams) + "&key=" + md5Key;
            // Example: {b:"2", a:"1", sign:"x", c:null} drops sign and c, sorts to "a=1&b=2", and
            // hashes "a=1&b=2&key=" followed by the key. Values render through ToString, so an
            // empty string still appears as "a=" while a null is left out. Ordering uses the
            // default, culture-aware string comparer. The printed line omits the key suffix.
            Console.WriteLine("待签:" + string.Join("&", sortedParams));
            // 3. 进行MD5运算生成签名
            return Md5Hash(signString);
        }
    }
}
