/*
 * Sends a JSON body by HTTP POST and returns the response text, logging the target address and any
 * failure through Submit.Log. Before each request it sets process-wide ServicePointManager values
 * (TLS 1.2, a connection limit of 200 and a certificate callback), so they affect every other
 * request in the process. It also offers a reflection-based header setter and a Unix-seconds
 * timestamp.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.MeldeNo.code
{
    public class HttpUtil
    {
        /// <summary>
        /// Accepts the server certificate only when no SSL policy error was reported.
        /// </summary>
        public bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        public string HttpPost(string Url, string parms)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeldeNo", "请求地址：" + Url);

                System.GC.Collect();
                //本站点使用的最大并发TCP连接数
                ServicePointManager.DefaultConnectionLimit = 200;

                //验证服务器证书回调自动验证
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback
                            = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Url);
                int nTimeOutSecs = 20;
                try
                {
                    // TimeOut is read in seconds; when the setting is missing or not an integer
                    // the parse throws, the catch swallows it and 20 stays, giving a Timeout of
                    // 20000 ms.
                    nTimeOutSecs = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }

                httpWebRequest.Timeout = nTimeOutSecs * 1000; //设置连接超时时间
                httpWebRequest.Method = "POST";
                httpWebRequest.KeepAlive = false; //是否保持连接状态
                httpWebRequest.ContentType = "application/json";
                // The body is encoded as GB2312 while the response is decoded as UTF-8, and the
                // Content-Type header names no charset.
                StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream(), Encoding.GetEncoding("gb2312"));
                streamWriter.Write(parms);
                streamWriter.Close();

                Stream responseStream = ((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream();
                StreamReader sr = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
                string responseText = sr.ReadToEnd();

                sr.Close();
                responseStream.Close();
                System.GC.Collect();
                return responseText;
            }
            catch (Exception e)
            {
                // The failure is logged with the inner exception's message, if any, and then
                // rethrown to the caller.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RKGHError", "======http请求异常：" + e.Message + e.InnerException?.Message);
                throw e;
            }
        }

        /// <summary>
        /// 修改请求头信息
        /// </summary>
        /// <param name="header"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            // Writes straight into the non-public InnerCollection; if that property is not found
            // on the running framework, the call silently does nothing.
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (property != null)
            {
                var collection = property.GetValue(header, null) as System.Collections.Specialized.NameValueCollection;
                collection[name] = value;
            }
        }

        public string GetTimeStamp()
        {
            // Whole seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional
            // seconds to the nearest integer, half to even, so 1.5 s gives 2.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
    }
}
