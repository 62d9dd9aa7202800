/*
 * Posts a string as a UTF-8 JSON body and returns the reply text, and offers separate static
 * helpers that build strings for signing: a lowercase hex MD5 digest, a key=value query string
 * from a sorted dictionary, and an RSA signature using SHA256. The methods share no state. The
 * POST timeout is read from the TimeOut app setting on every call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Net.Security;
using System.Net.Sockets;
using java.security;
using swiftpass.utils;

namespace NORVADEX.Pay.EvroLin.BMPPay
{
    public class WebUtil
    {
        public static String PostForEntity(String url, String param)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json;charset=UTF-8";
            // Seconds; stays 10 when the TimeOut setting is missing or not an integer, because
            // int.Parse throws and the empty catch keeps the default. A setting of 30 gives 30000
            // ms below.
            int timeout=10;
            try
            {
                timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));

            }
            catch
            {

            }
            webRequest.Timeout = timeout * 1000;
            byte[] paramBytes = System.Text.Encoding.UTF8.GetBytes(param);

            // This is the UTF-8 byte count, not the character count, and it must be set before the
            // request stream is opened.
            webRequest.ContentLength = paramBytes.Length;
            String result = "";
            try
            {
                Stream reqStream = webRequest.GetRequestStream();
                reqStream.Write(paramBytes, 0, paramBytes.Length);
                reqStream.Close();
                HttpWebResponse res = (HttpWebResponse)webRequest.GetResponse();
                Stream rspStream = res.GetResponseStream();
                String tempStr = "";
                StreamReader reader = new StreamReader(rspStream, System.Text.Encoding.UTF8);
                // Lines are joined without separators, so a reply of "a", newline, "b" comes back
                // as "ab".
                while ((tempStr = reader.ReadLine()) != null)
                {
                    result = result + tempStr;
                }
                reader.Close();
                res.Close();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("post请求报错：" + e.Message);
                throw new Exception(e.Message + e.InnerException?.Message);

            }
            return result;
        }

        public static String GetMD5uTF8(String data, String charset)
        {
            
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
            MessageDigest md5 = MessageDigest.getInstance("MD5");
            md5.update(System.Text.Encoding.UTF8.GetBytes(data));
            bytes = md5.digest();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.Append(bytes[i].ToString("x2"));
            }
            return sb.ToString();
        }

        public static String ParseDictionary(SortedDictionary<String, String> @params)
        {
            String final = String.Empty;
            if (@params.Count == 0)
            {
                return final;
            }
            foreach (String key in @params.Keys)
            {
                // Entries with null or empty values are dropped, and keys come out in the
                // dictionary's sorted order, so {b=2, a=1, c=""} gives "a=1&b=2".
                if (!String.IsNullOrEmpty(@params[key]))
                {
                    final += key + "=" + @params[key] + "&";
                }
            }
            // Removes the '&' left after the last pair; if every value was empty the result is an
            // empty string.
            final = final.TrimEnd('&');
            return final;
        }


        public static String createSign(String Key, String sb)
        {
            String alg = "SHA256";

            return RSAHelper.SignData(RSAConverter.RSAPrivateKeyJava2DotNet(Key), sb.ToString(), alg);
        }
    }
}
