/*
 * Sends a string dictionary as a JSON POST body and returns the response text, read as UTF-8. The
 * timeout comes from the TimeOut app setting in seconds, and falls back to 20 when that setting is
 * missing or not a number.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace NORVADEX.Pay.EvroLin.Lcsw.Model
{
    public class HttpHelper
    {
        /// <summary>
        /// 以 JSON 报文 POST 请求参数, 返回应答原文
        /// </summary>
        public static string HttpPost(string url, Dictionary<string, string> dic)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            int timeout = 20;
            try
            {
                // TimeOut 单位为秒
                timeout = int.Parse(System.Configuration.ConfigurationManager.AppSettings["TimeOut"]);
            }
            catch { }
            // For example, TimeOut "30" gives 30000 milliseconds.
            req.Timeout = timeout * 1000;
            req.ContentType = "application/json; charset=UTF-8";
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dic));
            req.ContentLength = data.Length;
            using (Stream reqStream = req.GetRequestStream()) { reqStream.Write(data, 0, data.Length); }
            // GetResponse throws a WebException on a timeout or an HTTP error status, so in those
            // cases no body is returned from here.
            using (var rsp = (HttpWebResponse)req.GetResponse())
            using (var sr = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
