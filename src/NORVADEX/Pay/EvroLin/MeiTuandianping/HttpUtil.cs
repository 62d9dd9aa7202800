/*
 * Sends signed parameters as a UTF-8 form-encoded POST and returns the response body as text. Both
 * public overloads turn their collection into key/value pairs and pass them to one private sender,
 * so encoding, timeout and headers are set in a single place.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace NORVADEX.Pay.EvroLin.MeiTuandianping
{
    public class HttpUtil
    {
        /// <summary>
        /// 以表单方式 POST 已签名参数, 返回应答原文
        /// </summary>
        public string HttpPost(SortedDictionary<string, object> parms, string url)
        {
            // A SortedDictionary enumerates by key, so the fields go into the body in sorted key
            // order.
            return PostForm(url, parms.Select(x => new KeyValuePair<string, object>(x.Key, x.Value)));
        }

        /// <summary>
        /// 以表单方式 POST 已签名参数, 返回应答原文
        /// </summary>
        public string HttpPost(Hashtable parms, string url)
        {
            // Hashtable order is unspecified, and each key is turned into a string with ToString.
            return PostForm(url, parms.Cast<DictionaryEntry>().Select(x => new KeyValuePair<string, object>(x.Key.ToString(), x.Value)));
        }

        private static string PostForm(string url, IEnumerable<KeyValuePair<string, object>> parms)
        {
            // Null values are dropped and only values are URL-encoded, so {a=1, b=null, c="x y"}
            // gives "a=1&c=x+y".
            string content = string.Join("&", parms.Where(x => x.Value != null)
                .Select(x => x.Key + "=" + System.Web.HttpUtility.UrlEncode(x.Value.ToString(), Encoding.UTF8)));
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            // Stays at 20 seconds when the TimeOut setting is missing or not an integer, because
            // int.Parse throws and the empty catch swallows it.
            int timeout = 20;
            try
            {
                // TimeOut 单位为秒
                timeout = int.Parse(System.Configuration.ConfigurationManager.AppSettings["TimeOut"]);
            }
            catch { }
            req.Timeout = timeout * 1000;
            req.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            byte[] data = Encoding.UTF8.GetBytes(content);
            // The length is counted in encoded bytes, not in characters.
            req.ContentLength = data.Length;
            using (Stream reqStream = req.GetRequestStream()) { reqStream.Write(data, 0, data.Length); }
            // GetResponse throws WebException on an HTTP error status, so the caller gets an
            // exception rather than a body.
            using (var rsp = (HttpWebResponse)req.GetResponse())
            using (var sr = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
