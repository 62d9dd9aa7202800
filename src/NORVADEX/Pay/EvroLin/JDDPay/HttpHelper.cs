/*
 * Sends HTTP requests with HttpWebRequest: a static POST that sends a JSON body to a URL with an
 * optional query string, and an instance GET that adds accessKey, timestamp and token headers,
 * plus a helper giving Unix seconds for that timestamp. Both request methods change process-wide
 * ServicePointManager settings (connection limit 200 and a certificate callback), so every later
 * request in the process is affected. Both read the TimeOut app setting in seconds, falling back
 * to 20. POST catches all failures, logs them under CQRCB and returns an empty string; GET lets
 * exceptions reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading;

namespace NORVADEX.Pay.EvroLin.JDDPay
{
    public class HttpHelper
    {
        /// <summary>
        /// 证书校验
        /// </summary>
        /// <param name="sender">客户请求凭证</param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors">不受信任的凭证</param>
        /// <returns></returns>
        public static bool CheckValidationResult(object sender,
            X509Certificate certificate, X509Chain chain,
            SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// hpptPost请求
        /// </summary>
        /// <param name="Url">请求地址</param>
        /// <param name="parameters">请求参数</param>
        /// <returns></returns>
        public static string HttpPost(string Url, string parms, Dictionary<string, string> parameters)
        {
            try
            {
                GC.Collect();
                ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                Encoding encoding = Encoding.GetEncoding("UTF-8");
                string requestUrl = Url;
                if (parameters != null && parameters.Count != 0)
                {
                    StringBuilder queryString = new StringBuilder();

                    int i = 0;
                    // Entries with null or empty values are skipped, and the counter advances only
                    // for written pairs, so "&" goes only between kept pairs; for {a:"1", b:"",
                    // c:"x y"} the query is a=1&c=x+y, with values UTF-8 URL-encoded and keys left
                    // as they are.
                    foreach (var key in parameters.Keys)
                    {
                        if (parameters[key] != null && !parameters[key].Equals(""))
                        {
                            if (i > 0)
                            {
                                queryString.AppendFormat("&{0}={1}", key, System.Web.HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));
                            }
                            else
                            {
                                queryString.AppendFormat("{0}={1}", key, System.Web.HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));

                            }
                            i++;
                        }
                    }
                    requestUrl = Url + "?" + queryString.ToString();
                }

                var req = (HttpWebRequest)WebRequest.Create(requestUrl);
                req.Method = "POST";
                // If TimeOut is absent or not an integer, int.Parse throws, the empty catch
                // swallows it and 20 seconds remains; a setting of 30 gives a 30000 ms timeout.
                int timeout = 20;
                try
                {
                    timeout = int.Parse(System.Configuration.ConfigurationManager.AppSettings["TimeOut"]);
                }
                catch { }
                req.Timeout = timeout * 1000;
                req.ContentType = "application/json; charset=UTF-8;";

                // ContentLength must be the UTF-8 byte count, not the character count, because
                // characters such as Chinese text take several bytes each.
                byte[] data = new UTF8Encoding().GetBytes(parms);
                req.ContentLength = data.Length;
                using (Stream reqStream = req.GetRequestStream()) { reqStream.Write(data, 0, data.Length); }

                // A non-success HTTP status makes GetResponse throw a WebException, which lands in
                // the catch below, so a server's error body is never returned to the caller.
                HttpWebResponse rsp = (HttpWebResponse)req.GetResponse();
                Stream result = rsp.GetResponseStream();
                StreamReader readStream = new StreamReader(result, Encoding.GetEncoding("utf-8"));
                string str = readStream.ReadToEnd();
                readStream.Close();
                result.Close();

                GC.Collect();
                return str;
            }
            catch (Exception ex)
            {
                // Joins the outer message with the inner exception's message when there is one;
                // the null-conditional adds nothing when there is no inner exception.
                NoPay.Submit.Log("CQRCB", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                return "";
            }
        }
        /// <summary>
        /// hpptGet请求
        /// </summary>
        /// <param name="Url">请求地址</param>
        /// <param name="parms">请求参数</param>
        /// <returns></returns>
        public string HttpGet(string Url, string timestamp, string accessKey, string token, string parms)
        {
            GC.Collect();
            ServicePointManager.DefaultConnectionLimit = 200;
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
            }
            // A slash is inserted only when parms is non-empty, so a Url ending in "orders" with
            // parms "42" requests "orders/42", while an empty parms leaves the Url as it is.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(Url + (parms == "" ? "" : "/") + parms);
            int timeout = 20;
            try
            {
                timeout = int.Parse(System.Configuration.ConfigurationManager.AppSettings["TimeOut"]);
            }
            catch { }
            webRequest.Timeout = timeout * 1000;
            webRequest.Method = "GET";
            webRequest.ContentType = "application/json";
            // Header values go through unchanged; the caller supplies the timestamp, for example
            // from GetTimeStamp, along with the key and token.
            webRequest.Headers["accessKey"] = accessKey;
            webRequest.Headers["timestamp"] = timestamp;
            webRequest.Headers["token"] = token;
            // With no try block here, a timeout, a non-success status or a network error
            // propagates to the caller as an exception instead of an empty string.
            HttpWebResponse rsp = (HttpWebResponse)webRequest.GetResponse();
            Stream result = rsp.GetResponseStream();
            StreamReader readStream = new StreamReader(result, Encoding.GetEncoding("utf-8"));
            string str = readStream.ReadToEnd();//读取流
            readStream.Close();//关闭读取流
            result.Close();//关闭连接
            return str;
        }
        public String GetTimeStamp()
        {
            // Takes the seconds elapsed since the Unix epoch in UTC and lets Convert.ToInt64 round
            // them to the nearest whole number, so a TotalSeconds of 100.6 yields "101"; the
            // result is a decimal string of seconds, not milliseconds.
            return Convert.ToInt64(DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
    }
}
