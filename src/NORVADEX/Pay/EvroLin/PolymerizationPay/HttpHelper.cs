/*
 * Sends HTTP requests and returns each raw response body as a string. HttpPost is static, sends a
 * form-encoded body and logs any failure before rethrowing it. HttpGet is an instance method that
 * authenticates with accessKey, timestamp and token headers. GetTimeStamp builds a Unix-seconds
 * string for that timestamp header. Both request methods change process-wide ServicePointManager
 * settings, so every other request in the process is affected too.
 */
namespace NORVADEX.Pay.EvroLin.PolymerizationPay
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Security;
    using System.Text;
    using System.Security.Cryptography.X509Certificates;
    using System.IO;
    using NORVADEX.Pay.EvroLin.NoPay;

    public class HttpHelper
    {
        private static readonly string DefaultUserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors reports no problem.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// post请求
        /// </summary>
        public static String HttpPost(string Url, Dictionary<string, string> parameters)
        {
            try
            {
                HttpWebRequest request = null;
                //HTTPS请求  
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                request = WebRequest.Create(Url) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version10;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.UserAgent = DefaultUserAgent;
                //如果需要POST数据  
                if (!(parameters == null || parameters.Count == 0))
                {


                    StringBuilder buffer = new StringBuilder();
                    int i = 0;
                    // Pairs are joined in dictionary enumeration order, with keys and values
                    // written as given. For example, {a:"1", b:"2"} becomes "a=1&b=2".
                    foreach (string key in parameters.Keys)
                    {
                        if (i > 0)
                        {
                            buffer.AppendFormat("&{0}={1}", key, parameters[key]);
                        }
                        else
                        {
                            buffer.AppendFormat("{0}={1}", key, parameters[key]);
                        }
                        i++;
                    }
                    byte[] data = Encoding.UTF8.GetBytes(buffer.ToString());
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }


                return new StreamReader(request.GetResponse().GetResponseStream()).ReadToEnd();
            }
            catch (Exception err)
            {
                // The message includes the inner exception's message when there is one; the same
                // exception is then rethrown to the caller.
                NoPay.Submit.Log("PolymerizationPay", "======http请求异常：" + err.Message + err.InnerException?.Message);
                throw err;
            }


        }

        public string HttpGet(string Url, string timestamp, string accessKey, string token, string parms)
        {
            GC.Collect();
            // This limit applies to every endpoint in the process, not just this request.
            ServicePointManager.DefaultConnectionLimit = 200;
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
            }
            var request = (HttpWebRequest)WebRequest.Create(Url + (parms=="" ? "" : "/" )+ parms);
            // The timeout is in milliseconds, so this is 60 seconds.
            request.Timeout = 60000;
            request.Method = "GET";
            request.ContentType = "application/json";
            request.Headers["accessKey"] = accessKey;
            request.Headers["timestamp"] = timestamp;
            request.Headers["token"] = token;
            Stream responseStream = request.GetResponse().GetResponseStream();
            var myStreamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string retString = myStreamReader.ReadToEnd();
            myStreamReader.Close();
            responseStream.Close();

            return retString;
        }

        public string GetTimeStamp()
        {
            // Measured from the Unix epoch in UTC, so the result does not depend on the local time
            // zone.
            TimeSpan cha = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0));
            // Convert.ToInt64 rounds the fractional seconds to the nearest whole number instead of
            // truncating, so 1.6 gives 2.
            return Convert.ToInt64(cha.TotalSeconds).ToString();
        }
    }
}
