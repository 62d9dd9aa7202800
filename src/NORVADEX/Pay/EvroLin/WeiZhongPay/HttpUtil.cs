/*
 * Sends HTTP requests with HttpWebRequest and hands back the raw HttpWebResponse, which the caller
 * reads and disposes. The GET and POST builders handle the user agent, an optional timeout and
 * optional cookies in the same way. The POST builder also form-encodes a parameter dictionary with
 * ToURLEncode, and for HTTPS addresses it installs CheckValidationResult as the process-wide
 * certificate callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace NORVADEX.Pay.EvroLin.WeiZhongPay
{
    /// <summary>
    /// http请求辅助
    /// </summary>
    public class HttpUtil
    {
        /// <summary>
        /// Sent whenever the caller passes a null or empty userAgent.
        /// </summary>
        private static readonly string DefaultUserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
        /// <summary>
        /// 创建GET方式的HTTP请求
        /// </summary>
        /// <param name="url">请求的URL</param>
        /// <param name="timeout">请求的超时时间</param>
        /// <param name="userAgent">请求的客户端浏览器信息，可以为空</param>
        /// <param name="cookies">随同HTTP请求发送的Cookie信息，如果不需要身份验证可以为空</param>
        public static HttpWebResponse CreateGetHttpResponse(string url, int? timeout, string userAgent, CookieCollection cookies)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url");
            }
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            request.UserAgent = DefaultUserAgent;
            if (!string.IsNullOrEmpty(userAgent))
            {
                request.UserAgent = userAgent;
            }
            // Without a timeout, the HttpWebRequest default of 100 seconds applies.
            if (timeout.HasValue)
            {
                request.Timeout = timeout.Value;
            }
            if (cookies != null)
            {
                // A fresh container is made for each request, so cookies the server sets are not
                // carried into later calls.
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }
            // GetResponse throws WebException for error status codes and connection failures, so
            // callers see those as exceptions rather than as responses.
            return request.GetResponse() as HttpWebResponse;
        }

        /// <summary>
        /// 创建POST方式的HTTP请求
        /// </summary>
        /// <param name="url">请求的URL</param>
        /// <param name="parameters">随同请求POST的参数名称及参数值字典</param>
        /// <param name="timeout">请求的超时时间</param>
        /// <param name="userAgent">请求的客户端浏览器信息，可以为空</param>
        /// <param name="requestEncoding">发送HTTP请求时所用的编码</param>
        /// <param name="cookies">随同HTTP请求发送的Cookie信息，如果不需要身份验证可以为空</param>
        public static HttpWebResponse CreatePostHttpResponse(string url, IDictionary<string, object> parameters, int? timeout, string userAgent, Encoding requestEncoding, CookieCollection cookies)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url");
            }
            if (requestEncoding == null)
            {
                throw new ArgumentNullException("requestEncoding");
            }
            HttpWebRequest request = null;
            //如果是发送HTTPS请求  
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // ServicePointManager's callback is static, so setting it here affects every later
                // HTTPS request in the process, not just this one; HTTP/1.0 is then forced for
                // this request.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                request = WebRequest.Create(url) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            if (!string.IsNullOrEmpty(userAgent))
            {
                request.UserAgent = userAgent;
            }
            else
            {
                request.UserAgent = DefaultUserAgent;
            }

            if (timeout.HasValue)
            {
                request.Timeout = timeout.Value;
            }
            if (cookies != null)
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }
            //如果需要POST数据  
            if (!(parameters == null || parameters.Count == 0))
            {
                // The body is written only when there are parameters; with none, the request is
                // sent without writing a body.
                byte[] data = requestEncoding.GetBytes(ToURLEncode(parameters));
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

            }
            return request.GetResponse() as HttpWebResponse;
        }

        protected static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a certificate only when the platform reports no chain, name or availability
            // errors.
            return errors == SslPolicyErrors.None; //仅接受有效证书
        }
        /// <summary> 
        /// URL字符编码
        /// </summary>
        protected static string ToURLEncode(IDictionary<string, object> parameters)
        {
            // Keys are written as they are and only values are URL-encoded, in the dictionary's
            // enumeration order, so {a: "x y", b: 1} gives "a=x+y&b=1". Null or empty input gives
            // an empty string.
            string data = "";
            if (!(parameters == null || parameters.Count == 0))
            {
                StringBuilder buffer = new StringBuilder();
                int i = 0;
                foreach (string key in parameters.Keys)
                {
                    // i marks the first pair, so only later pairs get a leading '&'.
                    if (i > 0)
                    {
                        buffer.AppendFormat("&{0}={1}", key, HttpUtility.UrlEncode(parameters[key].ToString()));
                    }
                    else
                    {
                        buffer.AppendFormat("{0}={1}", key, HttpUtility.UrlEncode(parameters[key].ToString()));
                    }
                    i++;
                }
                data = buffer.ToString();
            }
            return data;
        }
    }
}
