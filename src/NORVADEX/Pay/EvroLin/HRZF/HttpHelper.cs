/*
 * Sends HTTP requests marked as application/json and returns the response body as a UTF-8 string.
 * HttpPost puts non-empty, URL-encoded parameters in the query string and posts a JSON string as
 * the body. On failure it logs through NoPay.Submit.Log, fills msg and rethrows, using the
 * server's error text when there is one. HttpGet builds a path from Url and parms, sends
 * accessKey, timestamp and token as headers, and lets exceptions escape unchanged. Both read a
 * TimeOut app setting in seconds and change process-wide ServicePointManager settings, including
 * the certificate callback CheckValidationResult, which then applies to every later request in the
 * app domain.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Configuration;
using System.Web;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.HRZF
{
    public class HttpHelper
    {
        //校验服务器证书，仅接受无错误的证书
        public static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Any policy error, such as a name mismatch or an untrusted chain, makes the handshake
            // fail, and the request then throws.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// Url is the base address, parameters go into the query string, and parms is the raw JSON
        /// body; msg stays empty on success.
        /// </summary>
        public static string HttpPost(string Url, string parms, Dictionary<string, string> parameters, out string msg)
        {
            msg = "";
            try
            {
                System.GC.Collect();
                ///设置最大连接数
                ServicePointManager.DefaultConnectionLimit = 200;
                //检查是否使用https
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                // ServicePointManager is static, so this callback replaces any earlier one and
                // stays in force for HttpGet and every other request in the process.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                Encoding encoding = Encoding.GetEncoding("UTF-8");
                string uri = Url;
                //如果需要POST数据       
                if (parameters != null && parameters.Count > 0)
                {
                    StringBuilder buffer = new StringBuilder();
                    int i = 0;
                    foreach (string key in parameters.Keys)
                    {
                        // Keys go in unencoded; only values are UTF-8 URL-encoded, and null or
                        // empty values are dropped, so {a:"1", b:"", c:"x y"} gives a=1&c=x+y.
                        if (parameters[key] != null && !parameters[key].Equals(""))
                        {
                            // i counts kept pairs, not keys, so the first kept pair gets no
                            // leading & even when earlier keys were dropped.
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
                    // If every value was dropped, the buffer is empty and the URL ends in a bare
                    // "?".
                    uri = Url + "?" + buffer.ToString();
                }
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                req.Method = "POST";
                //增加配置文件中连接超时时间
                int timeout = 20;
                // A missing key gives null and int.Parse throws, as it does for non-numeric text;
                // the empty catch then keeps the 20-second default, while "30" gives 30000 ms.
                try
                {
                    timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                req.Timeout = timeout * 1000;
                req.ContentType = "application/json";
                byte[] data = new UTF8Encoding().GetBytes(parms);
                // ContentLength is the UTF-8 byte count, not the character count, so one Chinese
                // character adds 3; it must be set before GetRequestStream opens the body.
                req.ContentLength = data.Length;
                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                //响应内容
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                Stream responseStream = resp.GetResponseStream();
                // The body is decoded as UTF-8 whatever charset the server declares.
                StreamReader reader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
                string restr = reader.ReadToEnd();
                reader.Close();
                responseStream.Close();
                System.GC.Collect();
                return restr;
            }
            catch (WebException ex)
            {
                string errMsg = ex.Message;
                // HTTP error statuses such as 400 or 500 carry a response, and its body then
                // replaces ex.Message as the error text; with no response, as on a timeout,
                // ex.Message is kept.
                if (ex.Response != null)
                {
                    using (WebResponse response = ex.Response)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)response;
                        using (Stream data = response.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            errMsg = reader.ReadToEnd();
                        }
                    }
                }
                NoPay.Submit.Log("HRZF", "======http请求异常：" + errMsg);
                msg = errMsg;
                // Only the text survives, with no status code or inner exception attached; because
                // it is thrown from a catch block, the general handler below does not catch it
                // again.
                throw new WebException(errMsg);
            }
            catch (Exception ex)
            {
                // With no inner exception, InnerException?.Message is null and concatenating null
                // adds nothing, so msg is just ex.Message.
                NoPay.Submit.Log("HRZF", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                msg = ex.Message + ex.InnerException?.Message;
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// GET请求
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="timestamp"></param>
        /// <param name="accessKey"></param>
        /// <param name="token"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string HttpGet(string Url, string timestamp, string accessKey, string token, string parms)
        {
            System.GC.Collect();
            ///设置最大连接数
            ServicePointManager.DefaultConnectionLimit = 200;
            //检查是否使用https
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            }
            HttpWebRequest request;
            request = (HttpWebRequest)HttpWebRequest.Create(Url + (parms == "" ? "" : "/") + parms);
            //增加配置文件中连接超时时间
            int timeout = 20;
            try
            {
                timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            request.Timeout = timeout * 1000;
            request.Method = "GET";
            request.ContentType = "application/json";
            // Credentials travel as custom headers; this method does not compute timestamp or
            // token itself.
            request.Headers["accessKey"] = accessKey;
            request.Headers["timestamp"] = timestamp;
            request.Headers["token"] = token;
            //响应内容
            HttpWebResponse resp = (HttpWebResponse)request.GetResponse();
            // Nothing in HttpGet catches, so a timeout or HTTP error status from GetResponse
            // reaches the caller as a WebException, without the logging HttpPost does.
            Stream responseStream = resp.GetResponseStream();
            StreamReader reader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string restr = reader.ReadToEnd();
            reader.Close();
            responseStream.Close();
            return restr;
        }

        public string GetTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 rounds to the nearest second rather than truncating, so 1000.6
            // seconds past the epoch gives "1001".
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }
    }
}
