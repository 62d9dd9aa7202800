/*
 * Sends a JSON body by HTTP POST and returns the response text decoded as UTF-8. The timeout comes
 * from the TimeOut app setting and defaults to 20 seconds. Any failure is logged under XYPayError
 * and rethrown to the caller.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.XYPay.code
{
    /// <summary>
    /// 西亚会员接口的http请求：请求体为JSON，由function字段区分业务
    /// </summary>
    public class HttpUtil
    {
        /// <summary>
        /// Accepts a server certificate only when the platform reports no SSL policy errors.
        /// </summary>
        public bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// post提交JSON
        /// </summary>
        /// <param name="Url">apiurl</param>
        /// <param name="parms">JSON请求报文</param>
        public string HttpPost(string Url, string parms)
        {
            try
            {
                // Both ServicePointManager settings here are process-wide, so they affect every
                // later request in the process, not only this one.
                ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                int timeout = 20;
                // A missing or non-numeric TimeOut leaves 20, because the parse exception is
                // swallowed. For example, "35" gives a timeout of 35000 ms.
                try
                {
                    timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                request.Timeout = timeout * 1000;
                request.Method = "POST";
                request.KeepAlive = false;
                request.ContentType = "application/json";
                byte[] bytes = Encoding.UTF8.GetBytes(parms);
                // ContentLength must be the UTF-8 byte count, not the string length, because a
                // Chinese character encodes to three bytes.
                request.ContentLength = bytes.Length;
                using (Stream writer = request.GetRequestStream())
                {
                    writer.Write(bytes, 0, bytes.Length);
                }
                // A non-success HTTP status makes GetResponse throw, so the catch below handles
                // it, not the return.
                using (StreamReader sr = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPayError", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                throw;
            }
        }
    }
}
