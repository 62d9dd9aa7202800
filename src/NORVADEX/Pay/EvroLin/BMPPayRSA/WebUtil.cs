/*
 * Static HTTP and signing helpers that share no state, so they can be called in any order.
 * PostForEntity sends a JSON body and returns the response text. The other methods build request
 * data: an MD5 hex digest, a key=value&... string from sorted parameters, and an RSA signature
 * over a string with SHA256.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using java.security;
using System.Security.Cryptography;
using swiftpass.utils;

namespace NORVADEX.Pay.EvroLin.BMPPayRSA
{
    public class WebUtil
    {
        public static String PostForEntity(String url, String param)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            // Content-Length is set from the UTF-8 byte count, not param.Length, so non-ASCII text
            // (three bytes per Chinese character) is sized correctly.
            byte[] bytes = Encoding.UTF8.GetBytes(param);
            request.ContentLength = bytes.Length;
            String strResult = "";

            try
            {
                System.IO.Stream newStream = request.GetRequestStream();
                newStream.Write(bytes, 0, bytes.Length);
                newStream.Close();

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (System.IO.Stream responseStream = response.GetResponseStream())
                using (System.IO.StreamReader sr = new System.IO.StreamReader(responseStream, System.Text.Encoding.UTF8))
                {
                    String res = "";
                    // Lines are joined with no separator, so a body of "a\nb" comes back as "ab".
                    while ((res = sr.ReadLine()) != null)
                    {
                        strResult += res;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, including an error status that makes GetResponse throw, is only
                // printed to the console and becomes null, so callers must check for null, not an
                // empty string.
                System.Console.WriteLine("post请求报错：" + ex.Message);
                return null;
            }
            return strResult;
        }




        /// <summary>  
        /// MD5加密  
        /// </summary>  
        /// <param name="data"></param>  
        /// <param name="charset"></param>  
        /// <returns></returns>  
        public static string GetMD5uTF8(string data, string charset)
        {
            //将字符串转成字节数Utf-8编码  
            byte[] result = Encoding.UTF8.GetBytes(data);
            // MessageDigest here comes from java.security, not from .NET's cryptography classes.
            MessageDigest md = MessageDigest.getInstance("MD5");
            md.update(Encoding.UTF8.GetBytes(data));
            result = md.digest();

            //将加密后的字节数组转换成字符串  
            StringBuilder sb = new StringBuilder();
            // Each byte becomes two lowercase hex digits, so the 16-byte MD5 digest always gives
            // 32 characters.
            for (int i = 0; i < result.Length; i++)
            {
                //Hex格式,小写。大写的话参数用X  
                sb.Append(result[i].ToString("x2"));
            }
            return sb.ToString().Trim();
        }

        /// <summary>  
        /// 参数拼接  
        /// </summary>  
        /// <param name="params"></param>  
        /// <returns></returns>  
        public static string ParseDictionary(SortedDictionary<string, string> @params)
        {
            string param = string.Empty;  //定义一个sting类型的参数  
            if (@params.Count == 0)  //如果没有参数  
            {
                return param;
            }
            // Keys come out in the SortedDictionary's order, and pairs with null or empty values
            // are dropped. Values are not URL-encoded. Example: {b:"2", a:"1", c:""} gives
            // "a=1&b=2".
            foreach (var key in @params.Keys)
            {
                if (!string.IsNullOrEmpty(@params[key]))//如果指定的string 不是 null 或者是不是空字符串  返回 true  
                {
                    param += key + "=" + @params[key] + "&";
                }
            }
            // This strips the '&' left after the last pair. If every value was empty, the result
            // is "".
            param = param.TrimEnd('&');
            return param;
        }
        public static string createSign(string Key, string sb)
        {
            string alg = "SHA256";
            // Key goes through RSAConverter.RSAPrivateKeyJava2DotNet before RSAHelper.SignData
            // signs sb with SHA256.
            return RSAHelper.SignData(RSAConverter.RSAPrivateKeyJava2DotNet(Key), sb.ToString(), alg);
        }
    }
}
