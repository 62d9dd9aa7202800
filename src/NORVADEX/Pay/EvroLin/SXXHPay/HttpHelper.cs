/*
 * Sends a UTF-8 JSON body by HTTP POST and returns the response text, adding non-empty parameters
 * to the URL as query values and taking the timeout from the TimeOut app setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace NORVADEX.Pay.EvroLin.SXXHPay
{
    public class HttpHelper
    {
        /// <summary>
        /// HTTP POST方式请求数据：parms为JSON报文体，parameters作为URL参数追加（值按UTF-8编码）
        /// </summary>
        /// <param name="Url">URL（可已带参数，如?action=5）</param>
        /// <param name="parms">POST的数据</param>
        /// <param name="parameters">URL参数</param>
        public static string HttpPost(string Url, string parms, Dictionary<string, string> parameters)
        {
            string path = Url;
            if (parameters != null && parameters.Count != 0)
            {
                StringBuilder buffer = new StringBuilder();
                foreach (var item in parameters)
                {
                    // Null or empty values are left out of the query string entirely.
                    if (string.IsNullOrEmpty(item.Value))
                        continue;
                    // Only the value is URL-encoded, not the key; {"a":"x y"} becomes "a=x+y".
                    buffer.AppendFormat("{0}{1}={2}", buffer.Length > 0 ? "&" : "", item.Key, HttpUtility.UrlEncode(item.Value, Encoding.UTF8));
                }
                if (buffer.Length > 0)
                    path = Url + (Url.Contains("?") ? "&" : "?") + buffer.ToString();
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(path);
            request.Method = "POST";
            //设置http连接超时（TimeOut配置，单位秒，默认20）
            int timeOut = 20;
            try
            {
                // A missing or non-numeric TimeOut throws here and is swallowed, so 20 seconds
                // stays in effect.
                timeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            // The setting is in seconds; 20 becomes 20000 ms.
            request.Timeout = timeOut * 1000;
            request.ContentType = "application/json;charset=UTF-8";
            // A null body is sent as zero bytes.
            byte[] data = Encoding.UTF8.GetBytes(parms ?? "");
            request.ContentLength = data.Length;
            using (Stream s = request.GetRequestStream())
            {
                s.Write(data, 0, data.Length);
            }
            // A non-success HTTP status makes GetResponse throw WebException instead of returning
            // a body.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
