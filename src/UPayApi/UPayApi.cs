/*
 * Sends one request to {url}/{action} and returns the whole reply body, decoded as UTF-8 whatever
 * charset the server declares. The payParams object is serialized to JSON once and then used
 * either as the request body or as the source of query parameters.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PayModel.Base;

namespace UPayApi
{
    /// <summary>
    /// 云端支付接口（Yun=1）：把收银请求交给支付接口 PayUrl 处理
    /// </summary>
    public static class UPayApi
    {
        /// <summary>
        /// 调用支付接口 {url}/{action}：POST 时参数为 JSON 报文体，其余方式参数拼在 URL 上；超时取配置 TimeOut（毫秒，默认30000）
        /// </summary>
        /// <param name="url">支付接口地址</param>
        /// <param name="param">收银请求参数</param>
        /// <param name="action">接口名，如 payment</param>
        /// <param name="method">POST / GET</param>
        /// <returns>接口返回（XML）</returns>
        public static string Run(string url, payParams param, string action, string method)
        {
            string path = url.TrimEnd('/') + "/" + action;
            string json = JsonConvert.SerializeObject(param);
            bool isPost = string.Equals(method, "POST", StringComparison.OrdinalIgnoreCase);
            if (!isPost)
            {
                // Null-valued fields are left out. Every other top-level value is rendered with
                // ToString and UTF-8 URL-encoded, so {"amt":1,"memo":null} becomes amt=1.
                var query = string.Join("&", JObject.Parse(json).Properties().Where(p => p.Value.Type != JTokenType.Null)
                    .Select(p => p.Name + "=" + HttpUtility.UrlEncode(p.Value.ToString(), Encoding.UTF8)));
                path += (path.Contains("?") ? "&" : "?") + query;
            }
            int timeOut;
            // The same timeout bounds both writing the request body and waiting for the response.
            if (!int.TryParse(ConfigurationManager.AppSettings.Get("TimeOut"), out timeOut))
            {
                timeOut = 30000;
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(path);
            request.Method = isPost ? "POST" : method;
            request.Timeout = timeOut;
            if (isPost)
            {
                byte[] data = Encoding.UTF8.GetBytes(json);
                request.ContentType = "application/json;charset=UTF-8";
                request.ContentLength = data.Length;
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(data, 0, data.Length);
                }
            }
            // GetResponse throws WebException for error statuses and timeouts, so only a
            // successful reply reaches the reader.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
