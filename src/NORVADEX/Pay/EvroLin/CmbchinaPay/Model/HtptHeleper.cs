/*
 * Posts a string dictionary as a URL-encoded UTF-8 form and returns the response body as text.
 * Submit sends each of its gateway calls through HttpPost. The timeout comes from the TimeOut app
 * setting in seconds. Failures reach the caller as exceptions thrown by the request, not as a
 * result string.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.CmbchinaPay.Model
{
    public class HtptHeleper
    {
        /// <summary>
        /// Matches the RemoteCertificateValidationCallback signature and accepts a server
        /// certificate only when validation reported no SSL policy errors.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate,
                                                   X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// 发送Post请求
        /// </summary>
        public static string HttpPost(string url, Dictionary<string, string> dic)
        {
            string result = "";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            int TimeOut = 20;
            try
            {
                // A missing or non-integer setting makes int.Parse throw, and the empty catch then
                // keeps the 20-second default.
                TimeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            req.Timeout = TimeOut * 1000;
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            StringBuilder builder = new StringBuilder();
            int i = 0;
            foreach (var item in dic)
            {
                if (i > 0)
                    builder.Append("&");
                // Keys and values are URL encoded, so a '&', '=' or '+' inside the JSON does not
                // change how the server splits the form.
                builder.AppendFormat("{0}={1}", WebUtility.UrlEncode(item.Key), WebUtility.UrlEncode(item.Value));
                i++;
            }
            byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
            // ContentLength is the UTF-8 byte count, not the character count, and it has to be set
            // before the request stream is opened.
            req.ContentLength = data.Length;
            using (Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(data, 0, data.Length);
                reqStream.Close();
            }


            // Timeouts and non-success HTTP statuses surface here as WebException, which Pay turns
            // into a polled lookup.
            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            Stream stream = resp.GetResponseStream();
            //获取响应内容
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                result = reader.ReadToEnd();
            }
            return result;
        }

    }
}
