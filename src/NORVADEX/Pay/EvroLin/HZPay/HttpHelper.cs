/*
 * Sends HTTP requests and returns the response body decoded as UTF-8: a JSON POST, and a GET that
 * carries credentials in headers. Both request methods first set process-wide ServicePointManager
 * values (the connection limit of 200 and the certificate callback), so these affect every later
 * request in the AppDomain. Both also read the TimeOut app setting in seconds. HttpPost reports
 * failure by logging and returning an empty string, while HttpGet lets exceptions reach its
 * caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace NORVADEX.Pay.EvroLin.HZPay
{
    public class HttpHelper
    {

        /// <summary>
        /// 证书验证回调函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a server certificate only when the framework found no chain, name or
            // availability error.
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Posts parms as the UTF-8 request body. A non-empty parameters map is URL-encoded onto
        /// the query string instead of the body; Submit always passes null, so its URL is used
        /// unchanged.
        /// </summary>
        public static string HttpPost(string Url, string parms, Dictionary<string, object> parameters)
        {

            try
            {
                System.GC.Collect();
                System.Net.ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                }
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                Encoding.GetEncoding("UTF-8");
                string requestUrl = Url;
                // Pairs whose value is null or the empty string are dropped, and only the first
                // kept pair has no leading '&'. Example: {a:"1", b:"", c:"x y"} gives "a=1&c=x+y".
                // If every value is dropped, the URL still ends with a bare '?'.
                if (parameters != null && parameters.Count != 0)
                {
                    StringBuilder buffer = new StringBuilder();
                    int i = 0;
                    foreach (string key in parameters.Keys)
                    {
                        if (parameters[key] != null && !parameters[key].Equals(""))
                        {
                            if (i > 0)
                            {
                                buffer.AppendFormat("&{0}={1}", key, System.Web.HttpUtility.UrlEncode(parameters[key].ToString(), Encoding.GetEncoding("UTF-8")));

                            }
                            else
                            {
                                buffer.AppendFormat("{0}={1}", key, System.Web.HttpUtility.UrlEncode(parameters[key].ToString(), Encoding.GetEncoding("UTF-8")));
                            }
                            i++;
                        }
                    }
                    requestUrl = Url + "?" + buffer.ToString();
                }

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(requestUrl);
                req.Method = "POST";

                // A missing or non-numeric TimeOut makes int.Parse throw; that exception is
                // swallowed, so 20 seconds stays. Example: "30" becomes 30000 ms.
                int timeout = 20;
                try
                {
                    timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                req.Timeout = timeout * 1000;
                req.ContentType = "application/json; charset=UTF-8;";
                //获取参数字节数 
                Encoding encoding = new UTF8Encoding();
                // ContentLength must be the byte count, not the character count, and must be set
                // before GetRequestStream. For example, "支付" is 2 characters but 6 UTF-8 bytes.
                byte[] buf = encoding.GetBytes(parms);

                //填充POST数据 
                req.ContentLength = buf.Length;

                using (Stream outputStream = req.GetRequestStream())
                {
                    outputStream.Write(buf, 0, buf.Length);
                }

                // GetResponse throws a WebException for HTTP error statuses, so such replies reach
                // the catch below and yield an empty string rather than the error body.
                Stream stream = req.GetResponse().GetResponseStream();

                //获取响应流     
                StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                string text = reader.ReadToEnd();
                reader.Close();
                stream.Close();
                System.GC.Collect();
                return text;
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("HHAPAY", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                return "";
            }
        }


        /// <summary>
        /// Appends "/" + parms to Url unless parms is empty; Url "base" with parms "42" gives
        /// "base/42". There is no catch here, so timeouts and HTTP errors propagate to the caller.
        /// </summary>
        public string HttpGet(string Url, string timestamp, string accessKey, string token, string parms)
        {

            System.GC.Collect();
            System.Net.ServicePointManager.DefaultConnectionLimit = 200;
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            }

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url + ((parms == "") ? "" : "/") + parms);

            int timeout = 20;
            try
            {
                timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            req.Timeout = timeout * 1000;
            req.Method = "GET";
            req.ContentType = "application/json";
            req.Headers["accessKey"] = accessKey;
            req.Headers["timestamp"] = timestamp;
            req.Headers["token"] = token;
            Stream stream = req.GetResponse().GetResponseStream();
            StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
            string strRevert = reader.ReadToEnd();
            reader.Close();
            stream.Close();
            return strRevert;

        }

        /// <summary>
        /// 获取当前时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Gives whole seconds since the Unix epoch. Convert.ToInt64 rounds to the nearest
            // second rather than truncating, so 1.6 s gives 2.
            return Convert.ToInt64(ts.TotalSeconds).ToString();

        }

    }
}
