/*
 * Posts a JSON string as a UTF-8 body and returns the reply body read as UTF-8 text.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace NORVADEX.Pay.EvroLin.CCBQYF.Model
{
    /// <summary>
    /// Http请求快捷操作类
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// Http POST请求（JSON报文）
        /// </summary>
        /// <param name="Url">地址</param>
        /// <param name="json">请求报文</param>
        /// <param name="Params">报文参数（已序列化为json）</param>
        /// <returns>应答报文</returns>
        public static string HttpPost(string Url, string json, Dictionary<string, object> Params)
        {
            // Raises the process-wide limit of concurrent connections per host, so it affects
            // every later request in the process.
            ServicePointManager.DefaultConnectionLimit = 200;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            int time = 20;
            try
            {
                // A missing or non-numeric TimeOut setting is swallowed and leaves 20 seconds. A
                // setting of "30" gives a 30000 ms timeout.
                time = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            request.Timeout = time * 1000;
            request.ContentType = "application/json; charset=utf-8";
            byte[] bodyData = Encoding.UTF8.GetBytes(json);
            // The length is the byte count, not the character count, and a Chinese character takes
            // 3 bytes.
            request.ContentLength = bodyData.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bodyData, 0, bodyData.Length);
            }
            // A non-success status makes GetResponse throw a WebException instead of returning.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return streamReader.ReadToEnd();
            }
        }
    }
}
