/*
 * Posts a dictionary as a UTF-8 URL-encoded form and returns the reply body read as UTF-8 text.
 * Before each request it changes process-wide ServicePointManager settings: the connection limit,
 * the TLS 1.0 to 1.2 protocol set and, for https URLs, a certificate check that passes only when
 * the handshake found no policy errors. HTTP and network failures are not caught here and reach
 * the caller as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.UNBankMerchant.Model
{
    public class HtptHeleper
    {
        public static bool CheckValidationResult(Object theSender, X509Certificate theCertificate, X509Chain theChainOfTrust, SslPolicyErrors theSslPolicyErrors)
        {
            return theSslPolicyErrors == SslPolicyErrors.None;
        }
        public static string HttpPost(string url, Dictionary<string, string> dic)
        {
            ServicePointManager.DefaultConnectionLimit = 200;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            }
            // SecurityProtocol is global, so this protocol set applies to all outgoing connections
            // in the process from here on.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            var ret = "";
            var req = (HttpWebRequest)WebRequest.Create(url);

            // The timeout is read from the TimeOut app setting in seconds, falling back to 20 s
            // when the setting is absent or not a number.
            var timeOut = 20;
            try
            {
                timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            req.Timeout = timeOut * 1000;
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";

            var postDataStr = new StringBuilder();
            var i = 0;
            // Pairs are joined with '&' in the order the dictionary enumerates them, so {a: "1",
            // b: "x y"} becomes a=1&b=x+y.
            foreach (var item in dic)
            {
                if (i > 0)
                {
                    postDataStr.Append("&");
                }
                // Keys and values are form URL-encoded, so '&', '=', '+' and other reserved
                // characters reach the server intact.
                postDataStr.AppendFormat("{0}={1}", WebUtility.UrlEncode(item.Key), WebUtility.UrlEncode(item.Value));
                i++;
            }
            var postData = Encoding.UTF8.GetBytes(postDataStr.ToString());
            req.ContentLength = postData.Length;

            using (var stream = req.GetRequestStream())
            {
                stream.Write(postData, 0, postData.Length);
                stream.Close();
            }

            var response = (HttpWebResponse)req.GetResponse();
            using (var rd = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                ret = rd.ReadToEnd();
            }
            return ret;
        }
    }
}
