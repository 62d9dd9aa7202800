/*
 * Builds the pieces of a form-style request: a parameter dictionary with the given apikey and a
 * fixed version "1.0", and a key=value string joined by "&" from any dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace NORVADEX.Pay.EvroLin.PRIVONEXPay.code
{
    public class Tools
    {
        /// <summary>
        /// 公共参数
        /// </summary>
        public static Dictionary<string, string> GetPubParam(string apikey)
        {
            return new Dictionary<string, string>
            {
                { "apikey", apikey },
                { "version", "1.0" }
            };
        }

        /// <summary>
        /// 表单报文: key=value&amp;key=value(值按 GB2312 做 URL 编码, 与 HttpUtil 的请求编码一致)
        /// </summary>
        public static string ParseDictionary(Dictionary<string, string> dict)
        {
            Encoding gb = Encoding.GetEncoding("gb2312");
            // Entries with a null value are dropped, not sent empty. Keys are not encoded and keep
            // the dictionary's order. For example, {a:"x y"} gives "a=x+y".
            return string.Join("&", dict.Where(x => x.Value != null).Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value, gb)));
        }
    }
}
