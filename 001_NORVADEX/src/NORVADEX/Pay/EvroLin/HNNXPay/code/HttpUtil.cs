using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace NORVADEX.Pay.EvroLin.HNNXPay.code
{
    public class HttpUtil
    {
        /// <summary>
        /// POST JSON 业务报文, 公共头放在 HTTP 请求头中, 返回应答原文
        /// </summary>
        public string HttpPost(string url, string body, Dictionary<string, string> header)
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
            req.Timeout = timeout * 1000;
            req.ContentType = "application/json; charset=UTF-8";
            if (header != null)
            {
                foreach (var h in header)
                {
                    req.Headers[h.Key] = h.Value;
                }
            }
            byte[] data = Encoding.UTF8.GetBytes(body ?? "");
            req.ContentLength = data.Length;
            using (Stream reqStream = req.GetRequestStream()) { reqStream.Write(data, 0, data.Length); }
            using (var rsp = (HttpWebResponse)req.GetResponse())
            using (var sr = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
