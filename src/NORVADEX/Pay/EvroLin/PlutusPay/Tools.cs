/*
 * Provides RSA signing and verification plus a form-encoded HTTP POST helper. SignatureFormatter
 * passes the private key string through UnicomPay.RSAKeyConvert.RSAPrivateKeyJava2DotNet, loads
 * the result with FromXmlString, signs the bytes and returns Base64. VerifySign decodes a Base64
 * public key, takes its modulus and exponent from fixed byte offsets and checks the signature; any
 * failure gives false. PostMoths does not use either.
 */
using LitJson;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.PlutusPay
{
    public class Tools
    {

        /// <summary>
        /// halg names the hash for SignData. The default "SHA256" gives a PKCS#1 v1.5 signature
        /// over the SHA-256 of strContent; with a 2048-bit key the Base64 result is 344 characters.
        /// </summary>
        public static string SignatureFormatter(string strPrivateKey, byte[] strContent, string halg = "SHA256")
        {
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.FromXmlString(UnicomPay.RSAKeyConvert.RSAPrivateKeyJava2DotNet(strPrivateKey));
            SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider();
            byte[] result = RSA.SignData(strContent, halg);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// 验签
        /// </summary>
        /// <param name="data">待验签数据</param>
        /// <param name="signature">签名</param>
        /// <param name="publicKey">公钥</param>
        /// <param name="halg">默认摘要算法：SHA256</param>
        /// <returns></returns>
        public static bool VerifySign(byte[] data, byte[] signature, string publicKey, string halg= "SHA256")
        {
            try
            {
                // A malformed Base64 key, a key that is too short or an unknown hash name all
                // throw, and the catch reports them as a failed check instead of an error.
                byte[] key = Convert.FromBase64String(publicKey);
                RSAParameters RSAParameterKey = ConvertFromPublicKey(key);
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(RSAParameterKey);
                    return rsa.VerifyData(data, halg, signature);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the key by position instead of parsing ASN.1: 256 modulus bytes from offset 33 and
        /// 3 exponent bytes from offset 291. This fits only a layout with a 2048-bit modulus and a
        /// three-byte exponent. A key of fewer than 294 bytes makes Array.Copy throw.
        /// </summary>
        private static RSAParameters ConvertFromPublicKey(byte[] key)
        {
            byte[] Modulus = new byte[256];
            byte[] Exponent = new byte[3];
            Array.Copy(key, 33, Modulus, 0, 256);
            Array.Copy(key, 291, Exponent, 0, 3);
            return new RSAParameters { Modulus = Modulus, Exponent = Exponent };
        }

        public static string PostMoths(string url, string param,int timeout=0)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            int TimeOut = 20;
            try
            {
                TimeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            request.Timeout = TimeOut * 1000;

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // The timeout argument is in milliseconds. When it is not zero it replaces the TimeOut
            // app setting, which is in seconds with a default of 20. So timeout 5000 gives 5 s,
            // while the setting "30" gives 30000 ms.
            if (timeout != 0)
            {
                request.Timeout = timeout;
            }

            byte[] payload = System.Text.Encoding.UTF8.GetBytes(param);

            request.ContentLength = payload.Length;

            // There is no try/catch here, so network errors, timeouts and non-success HTTP
            // statuses reach the caller as a WebException from GetRequestStream or GetResponse.
            Stream writer = request.GetRequestStream();
            writer.Write(payload, 0, payload.Length);
            writer.Close();
            writer.Dispose();
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream s = response.GetResponseStream();
            string line = "";
            string strValue = "";
            StreamReader Reader = new StreamReader(s, Encoding.UTF8); //解决Post提交参数是的乱码问题
            // Joins the lines with no separators, so line breaks in the response are dropped:
            // "a\r\nb" comes back as "ab".
            while ((line = Reader.ReadLine()) != null)
            {
                strValue += line;
            }
            Reader.Close();
            Reader.Dispose();

            return strValue;
        }
    }
}
