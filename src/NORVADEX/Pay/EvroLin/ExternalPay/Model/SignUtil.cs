/*
 * Builds and signs payment request strings, and encrypts or decrypts text with RSA keys. For
 * signing, GetParamSrc turns a sorted parameter map into a key=value& string. Its UTF-8 bytes are
 * then signed with SHA-256 RSA, using the private key from the certificate file at privateKeyPath
 * opened with privateKeyPassword. The encryption methods take a Base64 public key, rebuild it as
 * .NET RSA parameters and encrypt in chunks. EnsignSHA256WithRSA decrypts, chunk by chunk, data
 * produced with the matching private key. The remaining helpers handle Base64 and URL-encoded
 * query formatting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace NORVADEX.Pay.EvroLin.ExternalPay.Model
{
    /// <summary>
    /// 签名公用类
    /// </summary>
    public class SignUtil
    {
        /**
    * 支付证书类型 JKS
    */
        private string JKS = "JKS";
        /**
        * 支付证书类型 P12
        */
        private string P12 = "P12";
        /**
        * 支付证书类型 PKCS12
        */
        private string PKCS12 = "PKCS12";
        /**
        * 支付证书类型 JCEKS
        */
        private string JCEKS = "JCEKS";
        /**
         * 支付证书类型 JCK
         */
        private string JCK = "JCK";
        /**
        * 支付证书类型 PFX
        */
        private string PFX = "PFX";
        /**
        * 默认签名编码格式
        */
        public string DEFAULT_ENCODING = "UTF-8";
        /**
        * 签名算法 SHA1WithRSA
        */
        public string SHA1WithRSA = "SHA1WithRSA";
        /**
        * 签名算法 SHA256WithRSA
        */
        public string SHA256WithRSA = "SHA256WithRSA";

        /// <summary>
        /// Path of a certificate file that contains a private key. Both signing methods read it
        /// from disk on each call, together with privateKeyPassword.
        /// </summary>
        public string privateKeyPath { get; set; }
        /// <summary>
        /// 秘钥
        /// </summary>
        public string privateKeyPassword { get; set; }
        public string publickey { get; set; }
        /// <summary>
        /// 获取签名 之前参数先排序
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string GetsignSHA256WithRSA(SortedDictionary<string, string> parms)
        {
            // Empty values and the sign and sign_type entries are dropped before signing, so the
            // map may already hold signature fields.
            string signparms = GetParamSrc(parms);
            // Exportable is needed because ExportParameters(true) below has to read the private
            // key parameters.
            var cert = new X509Certificate2(privateKeyPath, privateKeyPassword, X509KeyStorageFlags.Exportable);
            var privateKey = (RSACryptoServiceProvider)cert.PrivateKey;
            var rsaProvider = new RSACryptoServiceProvider();
            // The exported key parameters are copied into a fresh provider, which does the
            // signing.
            rsaProvider.ImportParameters(privateKey.ExportParameters(true));
            byte[] bytesForParms = System.Text.Encoding.UTF8.GetBytes(signparms);
            // SignData with "SHA256" hashes the bytes and produces an RSA PKCS#1 v1.5 signature,
            // returned as Base64.
            return Convert.ToBase64String(rsaProvider.SignData(bytesForParms, "SHA256"));
        }
        /// <summary>
        /// 此方法不排序 原样签名
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string GetsignSHA256WithRSA(String str )
        {
            // Same signing as the overload above, except that the caller's string is signed
            // exactly as given, with no sorting or filtering.
            var cert = new X509Certificate2(privateKeyPath, privateKeyPassword, X509KeyStorageFlags.Exportable);
            var privateKey = (RSACryptoServiceProvider)cert.PrivateKey;
            var rsaProvider = new RSACryptoServiceProvider();
            rsaProvider.ImportParameters(privateKey.ExportParameters(true));
            byte[] bytesForParms = System.Text.Encoding.UTF8.GetBytes(str);
            return Convert.ToBase64String(rsaProvider.SignData(bytesForParms, "SHA256"));

        }

        //使用公钥加密字符串
        public static string EncryptByRSABypublickey(string encryptStr)
        {
            //公钥
            string pcert = @"MFwwDQYJKoZIhvcNAQEBBQADSwAwSAJBALAyl3Kswr8e70xTyBZXJv7gUf7x6PFfDwVwBAVZzNawt3QQgj7lxRUy0bIKGNh+mMsjaDMHo0JJqfnOFIwgMTUCAwEAAQ==";
            // The key text is a Base64 DER public key. BouncyCastle parses it, and its modulus and
            // exponent are rewritten in the XML form that RSACryptoServiceProvider.FromXmlString
            // accepts.
            var DotNetUtilities = Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(Convert.FromBase64String(pcert)) as RsaKeyParameters;
            pcert = string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>"
               , Convert.ToBase64String(DotNetUtilities.Modulus.ToByteArrayUnsigned()), Convert.ToBase64String(DotNetUtilities.Exponent.ToByteArrayUnsigned()));
            var rsaProvider = new RSACryptoServiceProvider();
            rsaProvider.FromXmlString(pcert);

            byte[] inputBytes = Encoding.UTF8.GetBytes(encryptStr);
            byte[] outputBytes;
            if (inputBytes == null || inputBytes.Length == 0)
            {
                // An empty string is rejected here with NotSupportedException; a null string has
                // already thrown in GetBytes.
                throw new NotSupportedException();
            }
            if (rsaProvider == null)
            {
                throw new ArgumentNullException();
            }
            using (MemoryStream ms = new MemoryStream(inputBytes))
            {
                using (MemoryStream ms2 = new MemoryStream())
                {
                    // PKCS#1 v1.5 padding takes 11 bytes, so each chunk carries KeySize/8 − 11
                    // plaintext bytes. With a 2048-bit key that is 245, and a 300-byte input is
                    // encrypted as chunks of 245 and 55 bytes, giving 2 × 256 = 512 ciphertext
                    // bytes.
                    int bufferSize = rsaProvider.KeySize / 8 - 11;
                    byte[] buffer = new byte[bufferSize];

                    int readSize = ms.Read(buffer, 0, bufferSize);
                    while (readSize > 0)
                    {
                        byte[] temp = new byte[readSize];
                        Array.Copy(buffer, 0, temp, 0, readSize);
                        // false selects PKCS#1 v1.5 padding rather than OAEP. Every output block
                        // is one full key length, which lets the decrypt side split the result by
                        // key size.
                        byte[] output = rsaProvider.Encrypt(temp, false);
                        ms2.Write(output, 0, output.Length);
                        readSize = ms.Read(buffer, 0, bufferSize);
                    }
                    outputBytes = ms2.ToArray();
                }
            }
            return Convert.ToBase64String(outputBytes);
        }

        //使用公钥加密字符串
        public  static string EncryptByRSABypublickey(String publickey, string encryptStr)
        {
            //公钥
            string pcert = publickey;
            // Works like the overload above, except that the Base64 public key comes from the
            // caller. Text that is not valid Base64 throws FormatException.
            var DotNetUtilities = Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(Convert.FromBase64String(pcert)) as RsaKeyParameters;
            pcert = string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>"
               , Convert.ToBase64String(DotNetUtilities.Modulus.ToByteArrayUnsigned()), Convert.ToBase64String(DotNetUtilities.Exponent.ToByteArrayUnsigned()));
            var rsaProvider = new RSACryptoServiceProvider();
            rsaProvider.FromXmlString(pcert);

            byte[] inputBytes = Encoding.UTF8.GetBytes(encryptStr);
            byte[] outputBytes;
            if (inputBytes == null || inputBytes.Length == 0)
            {
                throw new NotSupportedException();
            }
            if (rsaProvider == null)
            {
                throw new ArgumentNullException();
            }
            using (MemoryStream ms = new MemoryStream(inputBytes))
            {
                using (MemoryStream ms2 = new MemoryStream())
                {
                    int bufferSize = rsaProvider.KeySize / 8 - 11;
                    byte[] buffer = new byte[bufferSize];
                    
                    int readSize = ms.Read(buffer, 0, bufferSize);
                    while (readSize > 0)
                    {
                        byte[] temp = new byte[readSize];
                        Array.Copy(buffer, 0, temp, 0, readSize);
                        byte[] output = rsaProvider.Encrypt(temp, false);
                        ms2.Write(output, 0, output.Length);
                        readSize = ms.Read(buffer, 0, bufferSize);
                    }
                    outputBytes = ms2.ToArray();
                }
            }
            return Convert.ToBase64String(outputBytes);
        }

        //用公钥解密字符串
        public string EnsignSHA256WithRSA(string str)
        {

            //公钥
            string pcert = @"MFwwDQYJKoZIhvcNAQEBBQADSwAwSAJBALAyl3Kswr8e70xTyBZXJv7gUf7x6PFfDwVwBAVZzNawt3QQgj7lxRUy0bIKGNh+mMsjaDMHo0JJqfnOFIwgMTUCAwEAAQ==";
            // Decrypts with the public key: BouncyCastle's cipher accepts a public key in decrypt
            // mode, which recovers data that the other side encrypted with its private key.
            var DotNetUtilities = Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(Convert.FromBase64String(pcert)) as RsaKeyParameters;
            pcert = string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>"
               , Convert.ToBase64String(DotNetUtilities.Modulus.ToByteArrayUnsigned()), Convert.ToBase64String(DotNetUtilities.Exponent.ToByteArrayUnsigned()));
            var rsaProvider = new RSACryptoServiceProvider();
            rsaProvider.FromXmlString(pcert);
            // The type name is fully qualified because the local variable named DotNetUtilities
            // hides it in this method.
            var publicKey = Org.BouncyCastle.Security.DotNetUtilities.GetRsaPublicKey(rsaProvider.ExportParameters(false));
            var cipher = Org.BouncyCastle.Security.CipherUtilities.GetCipher("RSA/ECB/PKCS1Padding");

            // false puts the cipher in decrypt mode, using the public key parameters.
            cipher.Init(false, publicKey);

            byte[] outputBytes;

            byte[] encryptBytes = (Convert.FromBase64String(str));
            using (MemoryStream ms = new MemoryStream(encryptBytes))
            {
                using (MemoryStream ms2 = new MemoryStream())
                {
                    // Ciphertext is read in whole key-length blocks, matching the output of the
                    // encrypt methods. With a 2048-bit key, 512 input bytes form two 256-byte
                    // blocks, each decrypted on its own and then joined.
                    int keySize = rsaProvider.KeySize / 8;
                    byte[] buffer = new byte[keySize];
                    int bufferSize = ms.Read(buffer, 0, keySize);
                    while (bufferSize > 0)
                    {
                        byte[] temp = new byte[bufferSize];
                        Array.Copy(buffer, 0, temp, 0, bufferSize);
                        byte[] output = cipher.DoFinal(temp);
                        ms2.Write(output, 0, output.Length);
                        bufferSize = ms.Read(buffer, 0, keySize);
                    }
                    outputBytes = ms2.ToArray();
                }
            }

            // The joined plaintext is read as UTF-8, the encoding the encrypt methods use for
            // their input.
            return Encoding.UTF8.GetString(outputBytes);
        }
        /// <summary>
        /// base64 解码
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        public string base64Decode(string txt)
        {
            string result = "";
            // FromBase64String sits outside the try, so malformed Base64 throws FormatException to
            // the caller; only the text decoding is inside the try.
            byte[] decbuff = Convert.FromBase64String(txt);
            try
            {
                result = System.Text.Encoding.GetEncoding("UTF-8").GetString(decbuff);
            }
            catch
            {
                result = "UTF-8";
            }
            return result;
        }
        /// <summary>
        /// base64 编码
        /// </summary>
        /// <param name="encodeType"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public string base64Eecode(System.Text.Encoding encodeType, string source)
        {
            string result = string.Empty;
            // The chosen encoding decides the bytes. For example, Encoding.UTF8 with "ab" gives
            // 0x61 0x62, which encodes as "YWI=".
            byte[] bytes = encodeType.GetBytes(source);
            try
            {
                result = Convert.ToBase64String(bytes);
            }
            catch
            {
                result = source;
            }
            return result;
        }
        /// <summary>
        /// ParseDictionary，UrlEncode方式
        /// </summary>
        /// <param name="params">SortedDictionary对象</param>
        /// <returns>System.String.</returns>
        public String ParseDictionary(SortedDictionary<String, string> @params)
        {
            // An empty map returns an empty string, and so does a map whose values are all null or
            // empty, once the trim runs.
            string sortStr = string.Empty;
            if (@params.Count == 0) return sortStr;
            foreach (string key in @params.Keys)
            {
                // Entries with null or empty values are left out and only values are URL-encoded,
                // so {a:"1", b:"", c:"x y"} becomes "a=1&c=x+y".
                if (!string.IsNullOrEmpty(@params[key]))
                {
                    sortStr += key + "=" + HttpUtility.UrlEncode(@params[key]) + "&";
                }
            }
            sortStr = sortStr.TrimEnd('&');
            return sortStr;
        }

        /// <summary>
        /// GetParamSrc，Encode： Default；
        /// </summary>
        /// <param name="paramsMap">参数</param>
        /// <returns>System.String.</returns>
        private String GetParamSrc(SortedDictionary<String, string> paramsMap)
        {
            //使用GetParamSrc方法按照参数名ASCII码从小到大排序（字典序） 
            //除去数组中的空值和签名参数并以字母a到z的顺序排序 
            var vDic = from objDic in paramsMap orderby objDic.Key select objDic;
            // Values are appended as they are, with no URL encoding, unlike in ParseDictionary.
            // For example, {a:"1", b:"null", c:"2", sign:"s"} gives "a=1&c=2".
            StringBuilder str = new StringBuilder();
            foreach (var item in vDic)
            {
                String key = item.Key;
                String val = item.Value;
                // Skips empty values, the literal text "null", and the sign and sign_type keys, so
                // a signature never covers itself.
                if (!String.IsNullOrEmpty(val) && !"null".Equals(val) && val != null && !val.Equals("") && !key.Equals("sign")
                        && !key.Equals("sign_type"))
                {
                    str.Append((key + "=" + val));
                    str.Append("&");
                }
            }
            // Substring drops the final '&'. When every entry was skipped, the builder is empty
            // and Substring(0, -1) throws ArgumentOutOfRangeException.
            return str.ToString().Substring(0, str.ToString().Length - 1);
        }
    }
}
