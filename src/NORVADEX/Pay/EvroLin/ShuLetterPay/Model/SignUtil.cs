/*
 * Produces RSA SHA-256 signatures over a sorted key=value string, builds URL-encoded query strings
 * and decodes base64 text. Signing loads the key from the file at the static privateKeyPath with
 * privateKeyPassword, so both must be set before GetsignSHA256WithRSA is called. The signing
 * string comes from GetParamSrc, which drops empty values and the sign fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NORVADEX.Pay.EvroLin.ShuLetterPay.Model
{
    public class SignUtil
    {
        private static string JKS = "JKS";
        private static string P12 = "P12";
        private static string PKCS12 = "PKCS12";
        private static string JCEKS = "JCEKS";
        private static string JCK = "JCK";
        private static string PFX = "PFX";
        public static string DEFAULT_ENCODING = "UTF-8";
        public static string SHA1WithRSA = "SHA1WithRSA";
        public static string SHA256WithRSA = "SHA256WithRSA";

        public static string privateKeyPath { get; set; }

        public static string privateKeyPassword { get; set; }

        /**
         * 签名
         */
        public static string GetsignSHA256WithRSA(SortedDictionary<string, string> parms)
        {

            var publicSrc = GetParamSrc(parms);

            // Exportable is needed because the private parameters are exported and re-imported
            // into a fresh RSACryptoServiceProvider; the cast throws if the certificate's key is
            // not an RSACryptoServiceProvider.
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                   privateKeyPath, privateKeyPassword,
                   System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
            var privateKey = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PrivateKey;
            var csp = new System.Security.Cryptography.RSACryptoServiceProvider();
            csp.ImportParameters(privateKey.ExportParameters(true));



            var byteSign = System.Text.Encoding.UTF8.GetBytes(publicSrc);

            // SignData with SHA256 uses PKCS#1 v1.5 padding, and the raw signature is returned as
            // base64.
            return System.Convert.ToBase64String(csp.SignData(byteSign, "SHA256"));
        }

        public static string base64Decode(string txt)
        {
            string Ansi = "";
            // Invalid base64 throws here, outside the try; only a failure in the UTF-8 decode
            // returns the text UTF-8.
            var data = Convert.FromBase64String(txt);
            try
            {
                Ansi = System.Text.Encoding.GetEncoding("UTF-8").GetString(data);
            }
            catch
            {
                Ansi = "UTF-8";
            }
            return Ansi;
        }

        /// <summary>
        /// 参数拼接
        /// </summary>
        /// <param name="params">参数对象</param>
        /// <returns>参数拼接后的字符串</returns>
        public static string ParseDictionary(SortedDictionary<string, string> @params)
        {
            string result = string.Empty;
            if (@params.Count == 0)
            {
                return result;
            }

            foreach (string key in @params.Keys)
            {
                if (!string.IsNullOrEmpty(@params[key]))
                {
                    // Values are URL-encoded, with a space becoming +, but keys are not, and empty
                    // or null values are skipped: {a="x y", b=""} gives a=x+y.
                    result += key + "=" + System.Web.HttpUtility.UrlEncode(@params[key]) + "&";
                }
            }
            result = result.TrimEnd('&');
            return result;
        }


        /// <summary>
        /// 获取待签名的字符串
        /// </summary>
        /// <param name="paramsMap">关联数组</param>
        /// <returns>待签名的字符串</returns>
        private static string GetParamSrc(SortedDictionary<string, string> paramsMap)
        {
            var vDic = from objDic in paramsMap orderby objDic.Key select objDic;
            StringBuilder str = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in vDic)
            {
                string pkey = kv.Key;
                // A null value is left to the null checks below.
                string pvalue = kv.Value;
                // Skips null, empty and literal null values plus the sign and sign_type keys, and
                // values are not encoded: {amt=10, memo=null, sign=S} gives amt=10.
                if (!string.IsNullOrEmpty(pvalue) && !("null".Equals(pvalue)) && pvalue != null
                    && !("".Equals(pvalue)) && !("sign".Equals(pkey)) && !("sign_type".Equals(pkey)))
                {
                    str.Append(pkey + "=" + pvalue + "&");
                }
            }
            // If every entry is skipped, the builder is empty and Substring(0, -1) throws.
            return str.ToString().Substring(0, str.ToString().Length - 1);
        }

    }
}
