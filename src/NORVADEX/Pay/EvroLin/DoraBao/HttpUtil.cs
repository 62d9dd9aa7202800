/*
 * Sends signed requests to the payment API and returns each reply body as UTF-8 text. HttpPost
 * writes a JSON body and HttpGet adds par to the URL as a path segment. Both build the request in
 * Create, which adds the accessKey, timestamp and token headers, and both read the reply in Read.
 * The caller passes the timestamp it used to compute the token.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace NORVADEX.Pay.EvroLin.DoraBao
{
    /// <summary>
    /// 哆啦宝接口请求：请求头带 accessKey、timestamp、token（token 由调用方按 secretKey、timestamp、path、body 计算）
    /// </summary>
    public class HttpUtil
    {
        /// <summary>
        /// 时间戳 yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string GetTimeStamp()
        {
            // This is local time to the second, with no time zone.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// POST Json 报文
        /// </summary>
        public string HttpPost(string url, string timestamp, string accessKey, string token, string body)
        {
            HttpWebRequest request = Create(url, "POST", timestamp, accessKey, token);
            request.ContentType = "application/json;charset=UTF-8";
            byte[] data = Encoding.UTF8.GetBytes(body);
            // The length is counted in UTF-8 bytes, not characters. For example, "哆啦" is 2
            // characters but 6 bytes.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return Read(request);
        }

        /// <summary>
        /// GET 请求，参数为路径段（url/par）
        /// </summary>
        public string HttpGet(string url, string timestamp, string accessKey, string token, string par)
        {
            // par is added without escaping, and the GET token is signed over path + "/" + par.
            HttpWebRequest request = Create(url + "/" + par, "GET", timestamp, accessKey, token);
            return Read(request);
        }

        private static HttpWebRequest Create(string url, string method, string timestamp, string accessKey, string token)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            int timeOut = 20;
            try
            {
                // The setting is in seconds. If it is missing or not a number, the timeout stays
                // at 20, which gives 20000 ms.
                timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            request.Timeout = timeOut * 1000;
            request.Headers.Add("accessKey", accessKey ?? "");
            request.Headers.Add("timestamp", timestamp);
            request.Headers.Add("token", token);
            return request;
        }

        private static string Read(HttpWebRequest request)
        {
            // For an error HTTP status, GetResponse throws a WebException instead of returning the
            // body.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
