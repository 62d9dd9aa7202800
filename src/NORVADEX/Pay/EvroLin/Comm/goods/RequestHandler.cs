/*
 * Builds outgoing gateway requests: callers fill a Hashtable of parameters, then one createSign
 * overload stores a signature under "sign" in that same table. SwiftSignHelper holds the logic
 * shared with the reply side. SignString makes the canonical string, Md5Sign appends the key and
 * hashes the result, and RsaSign and RsaVerify use SHA256WithRSA through BouncyCastle. setKey must
 * be called before the MD5 createSign. Because SignString skips sign, signing a second time
 * replaces the old value instead of including it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace NORVADEX.Pay.EvroLin.Comm.goods
{
    /// <summary>
    /// 威富通请求参数处理：收集参数、生成签名（MD5密钥或RSA_1_256私钥）
    /// </summary>
    public class RequestHandler
    {
        /// <summary>
        /// 网关地址
        /// </summary>
        private string gateUrl;

        /// <summary>
        /// MD5签名密钥
        /// </summary>
        private string key;

        /// <summary>
        /// 请求参数
        /// </summary>
        protected Hashtable parameters = new Hashtable();

        /// <param name="httpContext">调用方传null，不使用</param>
        public RequestHandler(object httpContext)
        {
        }

        public void setGateUrl(string url)
        {
            gateUrl = url;
        }

        public string getGateUrl()
        {
            return gateUrl;
        }

        public void setKey(string key)
        {
            this.key = key;
        }

        /// <summary>
        /// 设置参数，null作为空串保存（空值不参与签名）
        /// </summary>
        public void setParameter(string parameter, string parameterValue)
        {
            if (!string.IsNullOrEmpty(parameter))
            {
                // A null value is stored as an empty string. It stays in the table, but
                // SignString's empty-value filter keeps it out of the signature.
                parameters[parameter] = parameterValue ?? "";
            }
        }

        public Hashtable getAllParameters()
        {
            return parameters;
        }

        /// <summary>
        /// MD5签名：非空参数按参数名ASCII排序拼成k=v&amp;...&amp;key=密钥，MD5后转大写
        /// </summary>
        public void createSign()
        {
            parameters["sign"] = SwiftSignHelper.Md5Sign(parameters, key);
        }

        /// <summary>
        /// RSA_1_256签名：待签名串同上（不带key），SHA256WithRSA，Base64
        /// </summary>
        /// <param name="mchPrivateKey">商户私钥（PKCS8或PKCS1，Base64）</param>
        public void createSign(string mchPrivateKey)
        {
            parameters["sign"] = SwiftSignHelper.RsaSign(SwiftSignHelper.SignString(parameters), mchPrivateKey);
        }
    }

    /// <summary>
    /// 威富通签名工具
    /// </summary>
    public static class SwiftSignHelper
    {
        /// <summary>
        /// 待签名串：去掉sign和空值，按参数名ASCII排序，k=v以&amp;连接
        /// </summary>
        public static string SignString(Hashtable parameters)
        {
            // Keys are sorted by ordinal comparison, so the order does not depend on the current
            // culture and upper-case names sort before lower-case ones. For example, {b=2, a=1,
            // c="", sign=X} yields "a=1&b=2".
            var keys = parameters.Keys.Cast<object>().Select(k => k.ToString())
                .Where(k => k != "sign" && parameters[k] != null && parameters[k].ToString() != "")
                .OrderBy(k => k, StringComparer.Ordinal);
            return string.Join("&", keys.Select(k => k + "=" + parameters[k]));
        }

        public static string Md5Sign(Hashtable parameters, string key)
        {
            // With no non-empty parameters, the join is empty and the source string becomes just
            // "&key=" followed by the key.
            string src = SignString(parameters) + "&key=" + key;
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(src));
                // BitConverter produces dash-separated hex pairs. Removing the dashes and
                // upper-casing gives 32 upper-case hex characters.
                return BitConverter.ToString(hash).Replace("-", "").ToUpper();
            }
        }

        public static string RsaSign(string content, string privateKey)
        {
            byte[] keyBytes = Convert.FromBase64String(CleanKey(privateKey));
            AsymmetricKeyParameter priKey;
            try
            {
                // PrivateKeyFactory reads a PKCS#8 structure. If it throws, the bytes are reread
                // as a PKCS#1 RSA key and rebuilt as CRT parameters. A key in neither format makes
                // the fallback throw out of RsaSign.
                priKey = PrivateKeyFactory.CreateKey(keyBytes);
            }
            catch
            {
                // PKCS1格式私钥
                RsaPrivateKeyStructure rsa = RsaPrivateKeyStructure.GetInstance(keyBytes);
                priKey = new RsaPrivateCrtKeyParameters(rsa.Modulus, rsa.PublicExponent, rsa.PrivateExponent,
                    rsa.Prime1, rsa.Prime2, rsa.Exponent1, rsa.Exponent2, rsa.Coefficient);
            }
            ISigner signer = SignerUtilities.GetSigner("SHA256WithRSA");
            signer.Init(true, priKey);
            byte[] data = Encoding.UTF8.GetBytes(content);
            signer.BlockUpdate(data, 0, data.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        public static bool RsaVerify(string content, string sign, string publicKey)
        {
            // A missing signature or public key returns false instead of throwing. Malformed
            // Base64 or an unreadable key still throws.
            if (string.IsNullOrEmpty(sign) || string.IsNullOrEmpty(publicKey))
                return false;
            AsymmetricKeyParameter pubKey = PublicKeyFactory.CreateKey(Convert.FromBase64String(CleanKey(publicKey)));
            ISigner signer = SignerUtilities.GetSigner("SHA256WithRSA");
            signer.Init(false, pubKey);
            byte[] data = Encoding.UTF8.GetBytes(content);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(Convert.FromBase64String(sign));
        }

        private static string CleanKey(string key)
        {
            // PEM header and footer lines starting with dashes, line breaks and spaces are
            // removed, leaving the bare Base64 body. A null key throws here.
            var lines = key.Replace("\r", "\n").Split('\n').Where(l => !l.StartsWith("-----"));
            return string.Join("", lines).Replace(" ", "");
        }
    }
}
