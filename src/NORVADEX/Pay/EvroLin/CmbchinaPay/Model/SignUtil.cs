/*
 * Builds signing strings and hex digests for request parameters. GetsignSHA256WithRSA joins the
 * parameters through GetParamSrc as key=value pairs, appends the merchant key, takes a SHA-256
 * digest of the UTF-8 bytes and returns it through HexString as uppercase hex. ParseDictionary is
 * separate: it builds a URL-encoded query string and is not called by the signing path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using NORVADEX.Pay.EvroLin.NoPay;
using Common;
using PayModel;
namespace NORVADEX.Pay.EvroLin.CmbchinaPay.Model
{
    /// <summary>
    /// 签名工具<see cref="SignUtil"/>
    /// </summary>
    public class SignUtil
    {
        //SHA256WithRSA 签名工具
        public static string GetsignSHA256WithRSA(SortedDictionary<string, object> parms, string sMerchantKey)
        {
            //将json数据进行拼接(UTF-8格式编码)
            string sinurl = GetParamSrc(parms);
            // Logged before the key is appended, so the logged text holds only the parameter
            // pairs.
            NoPay.Submit.Log("CmbchinaPay", "======请求报文sinurl：" + sinurl);


            // Example: pairs a=1 and b=2 with key K give the text a=1&b=2&K, and its SHA-256
            // digest in hex is the returned value.
            sinurl = sinurl + "&" + sMerchantKey;

            byte[] Bytes_Sign = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(sinurl);

            //SHA256签名
            SHA256CryptoServiceProvider signprovider = new SHA256CryptoServiceProvider();
            byte[] bt = signprovider.ComputeHash(Bytes_Sign);
            return HexString(bt);
        }
        public static string HexString(byte[] baSrc)
        {
            if (baSrc == null)
            {
                return "";
            }

            int iLen = baSrc.Length;
            StringBuilder sb = new StringBuilder(iLen * 2);
            for (int i = 0; i < iLen; i++)
            {
                //字节高4位
                byte bT = (byte)((baSrc[i] & 0xF0) >> 4);
                char c;

                // Example: byte 0x3C gives high nibble 3, written as 0x30+3 = '3', and low nibble
                // 12, written as 0x41+2 = 'C', so "3C"; letters are always uppercase and an empty
                // array gives "".
                if (bT < 10)
                {
                    c = (char)(0x30 + bT);
                }
                else
                {
                    c = (char)(0x41 + (bT - 10));
                }

                sb.Append(c);

                //字节低4位
                bT = (byte)(baSrc[i] & 0x0F);

                if (bT < 10)
                {
                    c = (char)(0x30 + bT);
                }
                else
                {
                    c = (char)(0x41 + (bT - 10));
                }

                sb.Append(c);

            }

            return sb.ToString();
        }

        public static string ParseDictionary(SortedDictionary<string, string> @params)
        {
            string param = "";
            if (@params.Count == 0)
            {
                return param;
            }
            foreach (string key in @params.Keys)
            {
                // Null or empty values are dropped and only values are URL-encoded, so {a: "x y",
                // b: ""} yields a=x+y; keys are written raw, in the dictionary's sorted order.
                if (!string.IsNullOrEmpty(@params[key]))
                {
                    param += key + "=" + HttpUtility.UrlEncode(@params[key]) + "&";
                }
            }
            param = param.TrimEnd('&');
            return param;
        }

        private static string GetParamSrc(SortedDictionary<string, object> paramsMap)
        {
            var vDic = from objDic in paramsMap orderby objDic.Key select objDic;
            StringBuilder str = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in vDic)
            {
                string pkey = kv.Key;
                // A null value throws here; values are written without URL-encoding, unlike
                // ParseDictionary.
                string pvalue = kv.Value.ToString();
                str.Append(pkey + "=" + pvalue + "&");
            }

            // Removes the trailing '&'; an empty map leaves an empty string, and Substring with
            // length -1 then throws ArgumentOutOfRangeException.
            return str.ToString().Substring(0, (str.ToString().Length - 1));
        }

    }
}
