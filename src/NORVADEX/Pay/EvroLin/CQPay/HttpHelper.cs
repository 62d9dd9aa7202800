/*
 * Sends JSON requests over HTTP and returns the response body as a string. HttpPost sends a UTF-8
 * JSON body by POST and can add URL-encoded query parameters. HttpGet sends a GET with accessKey,
 * timestamp and token headers. GetTimeStamp can supply that timestamp value. Both request methods
 * change process-wide ServicePointManager settings, and both read their timeout in seconds from
 * the "TimeOut" app setting, with 20 seconds as the fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace NORVADEX.Pay.EvroLin.CQPay
{
    public class HttpHelper
    {
        /// <summary>
        /// Used as the certificate validation callback. It accepts a server certificate only when
        /// the SSL policy check reports no errors, so a name mismatch or an untrusted chain fails
        /// the request.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// HTTP POST方式请求数据
        /// </summary>
        /// <param name="Url">URL.</param>
        /// <param name="parms">POST的数据.</param>
        /// <param name="parameters">URL参数.</param>
        public static string HttpPost(string Url, string parms, Dictionary<string, string> parameters = null)
        {
            // Any failure here is logged and turned into an empty string, so callers cannot tell a
            // failed request from an empty response body.
            try
            {
                GC.Collect();
                // ServicePointManager settings are static, so this limit and the validation
                // callback apply to every later request in the application domain, not just this
                // one.
                ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                }
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                Encoding encoding= Encoding.GetEncoding("UTF-8");
                string path = Url;
                // Builds the query string in dictionary order and skips null or empty values. For
                // example, {a:"1", b:"", c:"x y"} becomes Url + "?a=1&c=x+y". Keys are appended
                // without encoding.
                if (parameters != null && parameters.Count != 0)
                {
                    StringBuilder buffer = new StringBuilder();
                    int i = 0;
                    foreach (var key in parameters.Keys)
                    {
                        if (parameters[key] != null && !parameters[key].Equals(""))
                        {
                            // The counter counts only pairs that were written, so the first
                            // written pair has no leading '&' even when earlier keys were skipped.
                            if (i > 0)
                            {
                                buffer.AppendFormat("&{0}={1}", key, HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));
                            }
                            else
                            {
                                buffer.AppendFormat("{0}={1}", key, HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));
                            }
                            i++;
                        }
                    }
                    path = Url + "?" + buffer.ToString();
                }
                HttpWebRequest conn = (HttpWebRequest)WebRequest.Create(path);
                conn.Method = "POST";
                //设置http连接超时
                int to = 20;
                try
                {
                    // A missing or non-numeric setting makes int.Parse throw, and the empty catch
                    // keeps the default. A value of 20 gives Timeout = 20000 ms.
                    to = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {

                }
                conn.Timeout = to * 1000;
                conn.ContentType = "application/json";
                conn.Headers.Add("charset", "UTF-8");
                byte[] data = new UTF8Encoding().GetBytes(parms);
                // ContentLength must be set before GetRequestStream is called. It is the byte
                // count, so a 3-character Chinese string counts as 9 bytes.
                conn.ContentLength = data.Length;
                using (Stream s = conn.GetRequestStream())
                {
                    s.Write(data, 0, data.Length);
                }

                // GetResponse throws on non-success HTTP status codes, so error responses go to
                // the catch below instead of being returned.
                Stream stream = conn.GetResponse().GetResponseStream();
                StreamReader sr = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                string str = sr.ReadToEnd(); sr.Close(); stream.Close();
                GC.Collect();
                return str;

            }
            catch (Exception ex)
            {
                // The log message joins the outer message and the inner message when there is one.
                NoPay.Submit.Log("CQPay", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                return "";
            }

        }

        /// <summary>
        /// HTTP GET方式请求数据
        /// </summary>
        /// <param name="Url">URL.</param>
        /// <param name="timestamp">时间戳.</param>
        /// <param name="accessKey">accessKey.</param>
        /// <param name="token">token.</param>
        /// <param name="parms">URL路径参数.</param>
        public string HttpGet(string Url, string timestamp, string accessKey, string token, string parms)
        {
            GC.Collect();
            ServicePointManager.DefaultConnectionLimit = 200;
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            }
            // A non-empty parms value is appended as a path segment, so "q" gives Url + "/q". An
            // empty value leaves Url unchanged.
            HttpWebRequest conn = (HttpWebRequest)WebRequest.Create(Url + (parms == "" ? "" : "/") + parms);
            //设置http连接超时
            int to = 20;
            // HttpGet has no outer catch, so network errors, HTTP errors and a null Url all
            // propagate to the caller.
            try
            {
                to = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {

            }
            conn.Timeout = to * 1000;
            conn.Method = "GET";
            conn.ContentType = "application/json";
            // These three header values are passed in as they are and are not computed here.
            conn.Headers["accessKey"] = accessKey;
            conn.Headers["timestamp"] = timestamp;
            conn.Headers["token"] = token;

            Stream stream = conn.GetResponse().GetResponseStream();
            StreamReader sr = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
            string str = sr.ReadToEnd(); sr.Close(); stream.Close();
            return str;
        }
        /// <summary>  
        /// 获取10位时间戳  
        /// </summary>  
        /// <returns></returns>  
        public string GetTimeStamp()
        {
            // Counts seconds since the Unix epoch in UTC. Convert.ToInt64 rounds the fraction to
            // the nearest second, so 1700000000.6 gives "1700000001", a 10-digit string.
            return Convert.ToInt64(
                (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
    }
}
