/*
 * Posts a JSON body with the caller's signature in a sign header and an optional cert header, and
 * returns the reply text. The reply's sign header is handed back through the ref parameter so the
 * caller can verify it.
 */
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace NORVADEX.Pay.EvroLin.YNNX.Model
{
    public class HtptHeleper
    {
        /// <summary>
        /// 提交JSON报文：请求头 sign 为报文签名、cert 为证书号；应答头 sign 为平台签名，由 Sign 带回
        /// </summary>
        public static string HttpGet(string url, string body, ref string Sign, string sign, string cert)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Timeout in seconds, 20 by default. A missing or non-numeric TimeOut setting makes
            // int.Parse throw, the error is ignored, and 20 stays; "30" gives 30000 ms.
            int timeout = 20;
            try
            {
                timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            request.Timeout = timeout * 1000;
            // The request is always a POST.
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            request.Headers.Add("sign", sign);
            if (!string.IsNullOrEmpty(cert))
            {
                request.Headers.Add("cert", cert);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            // ContentLength is the UTF-8 byte count, not the character count: Chinese text takes
            // three bytes per character.
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            // GetResponse throws WebException on non-success statuses, so this method returns only
            // bodies of successful replies.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // Null when the reply has no sign header; SM2Util.verifySign then throws.
                Sign = response.Headers["sign"];
                return reader.ReadToEnd();
            }
        }
    }
}
