/*
 * Calls a named web method by HTTP GET and returns its string result. The base URL comes from the
 * constructor or, when none is given, from CustomParameterHelper.PayUrl. HttpGet builds the query
 * from the sorted parameters and reads the body as UTF-8. If the body is an XML element named
 * string, it returns that element's text instead of the raw body.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace Common
{
    /// <summary>
    /// 云端模式（Yun）转发：以 GET 调用支付接口（PayUrl）上同名的 Web 方法，返回方法的字符串结果
    /// </summary>
    public class HttpHander
    {
        /// <summary>
        /// Fixed at construction; an empty value is rejected only when HttpGet runs.
        /// </summary>
        private readonly string baseUrl;

        public HttpHander() : this(null)
        {
        }

        /// <param name="baseUrl">支付接口地址（如 http://host/EvroLin.asmx），为空取配置 PayUrl</param>
        public HttpHander(string baseUrl)
        {
            this.baseUrl = string.IsNullOrEmpty(baseUrl) ? CustomParameterHelper.PayUrl : baseUrl;
        }

        /// <summary>
        /// GET {PayUrl}/{method}?参数（按键排序、UTF-8 编码），超时取配置 TimeOut（秒，默认20）
        /// </summary>
        /// <param name="parameters">请求参数</param>
        /// <param name="method">Web 方法名，如 Refund、Inquire</param>
        public string HttpGet(SortedDictionary<string, string> parameters, string method)
        {
            if (string.IsNullOrEmpty(baseUrl))
            {
                throw new Exception("未配置支付接口地址PayUrl");
            }
            // SortedDictionary yields keys in order, so the query is stable; only values are
            // encoded and null becomes empty, for example {b: "x y", a: "1"} gives "a=1&b=x+y".
            string query = string.Join("&", parameters.Select(a => a.Key + "=" + HttpUtility.UrlEncode(a.Value ?? "", Encoding.UTF8)));
            // A trailing slash on the base is removed, and no "?" is added when there are no
            // parameters.
            string url = baseUrl.TrimEnd('/') + "/" + method + (query.Length > 0 ? "?" + query : "");
            int timeOut;
            // A missing or non-numeric TimeOut falls back to 20 seconds; the value is converted to
            // milliseconds, so 30 gives 30000.
            if (!int.TryParse(ConfigurationManager.AppSettings.Get("TimeOut"), out timeOut))
            {
                timeOut = 20;
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = timeOut * 1000;
            string content;
            // GetResponse throws WebException for error status codes, and it is not caught here.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                content = sr.ReadToEnd();
            }
            // Web 方法的返回包在 <string xmlns="http://tempuri.org/">…</string> 里
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(content);
                // Only the root's local name is checked, so any namespace is accepted; InnerText
                // returns the text with XML entities decoded.
                if (doc.DocumentElement != null && doc.DocumentElement.LocalName == "string")
                {
                    return doc.DocumentElement.InnerText;
                }
            }
            catch (XmlException)
            {
            }
            // Bodies that are not XML, or whose root is another element, are returned unchanged.
            return content;
        }
    }
}
