/*
 * Sends the requests the payment submitter uses: a form-encoded POST, a GET authenticated by
 * headers, and a Unix-seconds timestamp. HttpPost turns the parameter dictionary into a
 * URL-encoded UTF-8 body and reads the whole reply as UTF-8 text. It logs any failure and rethrows
 * it, so callers still see the exception type, such as WebException. Both request methods change
 * process-wide ServicePointManager settings on every call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.PAYCOOPLUS
{
    public class HttpHelper
    {
        /// <summary>
        /// Accepts a server certificate only when the SSL policy check reported no errors.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        public static string HttpPost(string Url, string parms, Dictionary<string, string> parameters)
        {
            try
            {
                HttpWebRequest Post = null;
                GC.Collect();
                // ServicePointManager settings are static, so this limit and the callback below
                // reach later connections across the whole process, not just this request.
                ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                }
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                Post = WebRequest.Create(Url) as HttpWebRequest;
                Post.Method = "POST";
                // TimeOut is in seconds. A missing or non-numeric setting makes int.Parse throw,
                // and the empty catch keeps 20 s. For example, TimeOut 45 gives Timeout 45000 ms,
                // while ReadWriteTimeout stays at 30 s.
                int timeOut = 20;
                try
                {
                    timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                Post.Timeout = timeOut * 1000;
                Post.ReadWriteTimeout = 30000;
                Post.ContentType = "application/x-www-form-urlencoded";
                Encoding encoding = Encoding.GetEncoding("UTF-8");
                String responseContent;
                // With a null or empty dictionary, no request stream is opened and no body is
                // written.
                if (parameters != null && parameters.Count != 0)
                {
                    var sbody = new StringBuilder();
                    // i counts the pairs actually written, so '&' goes only between pairs. Entries
                    // with a null or empty value are dropped: {a:"1", b:"", c:"x y"} gives
                    // "a=1&c=x+y". Values are URL-encoded as UTF-8; keys are written as they are.
                    int i = 0;
                    foreach (string key in parameters.Keys)
                    {
                        if (parameters[key] != null && !parameters[key].Equals(""))
                        {
                            if (i > 0)
                            {
                                sbody.AppendFormat("&{0}={1}", key, System.Web.HttpUtility.UrlEncode((parameters[key]), Encoding.GetEncoding("UTF-8")));
                            }
                            else
                            {
                                sbody.AppendFormat("{0}={1}", key, System.Web.HttpUtility.UrlEncode((parameters[key]), Encoding.GetEncoding("UTF-8")));
                            }
                            i++;
                        }
                    }
                    var bytes = encoding.GetBytes(sbody.ToString());
                    using (var reqstream = Post.GetRequestStream())
                    {
                        reqstream.Write(bytes, 0, bytes.Length);
                    }
                }
                // A non-success HTTP status makes GetResponse throw a WebException, which the
                // catch logs and rethrows.
                var rep = Post.GetResponse() as HttpWebResponse;
                var stream = rep.GetResponseStream();
                var rdr = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                responseContent = rdr.ReadToEnd();
                rdr.Close();
                stream.Close();
                return responseContent;
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("HHAPAY", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                throw ex;
            }

        }

        /// <summary>
        /// Unlike HttpPost, this is an instance method. It sends auth in the accessKey, timestamp
        /// and token headers and lets every exception propagate without logging.
        /// </summary>
        public string HttpGet(string Url, string timestamp, string accessKey, string token, string parms)
        {
            GC.Collect();
            ServicePointManager.DefaultConnectionLimit = 200;
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            }
            // parms becomes one more path segment: a Url ending in /orders with parms 42 gives
            // .../orders/42. An empty parms leaves Url unchanged.
            var webRequest = (HttpWebRequest)WebRequest.Create(Url + ((parms == "") ? "" : "/") + parms);
            int timeOut = 20;
            try
            {
                timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            webRequest.Timeout = timeOut * 1000;
            webRequest.Method = "GET";
            webRequest.ContentType = "application/json";
            webRequest.Headers["accessKey"] = accessKey;
            webRequest.Headers["timestamp"] = timestamp;
            webRequest.Headers["token"] = token;

            var rep = (HttpWebResponse)webRequest.GetResponse();
            var stream = rep.GetResponseStream();
            var rdr = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
            var content = rdr.ReadToEnd();
            rdr.Close();
            stream.Close();
            return content;
        }

        /// <summary>
        /// 获取时间戳（秒）
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            // Seconds since the Unix epoch in UTC. Convert.ToInt64 rounds to the nearest second
            // instead of truncating, so 100.6 s gives "101".
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }
    }

}
