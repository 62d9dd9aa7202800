using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace NORVADEX.Pay.EvroLin.JXNSH.Model
{
    public class HttpWebUtil
    {
        /// <summary>
        /// 以表单方式 POST, 返回应答原文
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="content">key=value&amp;... 报文</param>
        /// <param name="headers">附加请求头(可空)</param>
        public static string PostForEntity(string url, string content, Dictionary<string, string> headers)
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
            req.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    req.Headers[h.Key] = h.Value;
                }
            }
            byte[] data = Encoding.UTF8.GetBytes(content ?? "");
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
