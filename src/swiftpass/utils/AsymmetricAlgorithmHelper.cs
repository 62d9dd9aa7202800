/*
 * Provides RSA and DSA encryption and signing over the CryptoServiceProvider classes, with keys
 * given in their XML form. Execute creates a fresh algorithm instance, loads the key, runs the
 * supplied operation and disposes the instance, so no key state carries over between calls. Text
 * input is encoded as UTF-8, and ciphertext and signatures travel as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace swiftpass.utils
{
    public class AsymmetricAlgorithmHelper<T> where T : AsymmetricAlgorithm, new()
    {
        protected static TResult Execute<TResult>(string key, Func<T, TResult> func)
        {
            var algorithm = new T();
            try
            {
                // Public-key XML is enough for Encrypt and VerifyData, but Decrypt and SignData
                // need the private parameters. Malformed XML throws, and the exception propagates
                // after disposal.
                algorithm.FromXmlString(key);
                return func.Invoke(algorithm);
            }
            finally
            {
                if (algorithm != null)
                {
                    ((IDisposable)algorithm).Dispose();
                }
            }
        }
    }

    public class RSAHelper : AsymmetricAlgorithmHelper<RSACryptoServiceProvider>
    {/// <summary>
        /// 公钥加密
        /// </summary>     
        public static string Encrypt(string publickey, string content, bool fOAEP = false)
        {
            return Execute<string>(publickey, (algorithm) =>
            {
                // With fOAEP false, PKCS#1 v1.5 padding is used. This caps the plaintext at key
                // size minus 11 bytes, e.g. 117 UTF-8 bytes for a 1024-bit key.
                return Convert.ToBase64String(algorithm.Encrypt(Encoding.UTF8.GetBytes(content), fOAEP));
            });
        }
        /// <summary>
        /// 私钥解密
        /// </summary> 
        public static string Decrypt(string privatekey, string content, bool fOAEP = false)
        {
            return Execute<string>(privatekey, (algorithm) =>
            {
                // The content must be the Base64 produced by Encrypt with the same fOAEP setting.
                return Encoding.UTF8.GetString(algorithm.Decrypt(Convert.FromBase64String(content), fOAEP));
            });
        }

        public static string SignData(string privatekey, string content,object halg=null)
        {
            return Execute<string>(privatekey, (algorithm) =>
            {
                // The object overload of SignData accepts a hash name string, a HashAlgorithm
                // instance or a Type. GetHalg supplies "MD5" when none is given.
                return Convert.ToBase64String(algorithm.SignData(Encoding.UTF8.GetBytes( content),GetHalg(halg)));
            });
        }

        public static bool VerifyData(string publicKey, string content, string signature, object halg = null)
        {
            return Execute<bool>(publicKey, (algorithm) =>
            {
                // Returns false on a mismatch, but a signature that is not valid Base64 throws
                // FormatException.
                return algorithm.VerifyData(Encoding.UTF8.GetBytes(content),GetHalg(halg), Convert.FromBase64String(signature));
            });
        }

        /// <summary>
        /// Signing and verification use the same default, so both sides must agree on halg.
        /// </summary>
        static object GetHalg(object halg)
        {
            if (halg == null)
            {
                halg = "MD5";
            }
            return halg;
        }
    }

    public class DSAHelper : AsymmetricAlgorithmHelper<DSACryptoServiceProvider>
    {
        public static string SignData(string privatekey, string content)
        {
            return Execute<string>(privatekey, (algorithm) =>
            {
                // DSACryptoServiceProvider signs a SHA-1 hash of the content bytes.
                return Convert.ToBase64String(algorithm.SignData(Encoding.UTF8.GetBytes(content)));
            });
        }

        public static bool VerifyData(string publicKey, string content, string signature)
        {
            return Execute<bool>(publicKey, (algorithm) =>
            {
                return algorithm.VerifyData(Encoding.UTF8.GetBytes(content), Convert.FromBase64String(signature));
            });
        }
    }
}
