/*
 * Prepares a string map and encodes text, with no shared state between the static methods.
 * paraFilter returns a new map without empty values, the "sign" key or keys that begin with
 * "reserved", and that map can be passed to createLinkstring. createLinkstring sorts the keys
 * ordinally and joins the pairs as key=value separated by &. UrlEncode escapes one character at a
 * time, and UTF8ToGBK passes text through GBK bytes.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#endregion

namespace NORVADEX.Pay.EvroLin.PRIRODORPay.Model
{
    public class Utils
    {
        /// <summary>
        /// 除去数组中的空值和签名参数
        /// </summary>
        /// <param name="map">签名参数组</param>
        /// <returns>去掉空值与签名参数后的新签名参数组</returns>
        public static Dictionary<string, string> paraFilter(Dictionary<string, string> map)
        {
            var result = new Dictionary<string, string>();

            // A null or empty input gives back a new empty dictionary, never null.
            if (map == null || map.Count() <= 0)
            {
                return result;
            }

            foreach (string key in map.Keys)
            {
                string value = map[key];
                if (string.IsNullOrEmpty(value))
                    continue;
                // The match ignores case, so "SIGN" and "Sign" are dropped as well.
                if (key.Equals("sign", StringComparison.CurrentCultureIgnoreCase))
                    continue;
                // The length check keeps Substring in range: "reserved1" and "Reserved" are
                // dropped, while the seven-letter "reserve" is kept.
                if (key.Length >= 8 && key.Substring(0, 8).Equals("reserved", StringComparison.CurrentCultureIgnoreCase))
                    continue;
                result.Add(key, value);
            }
            return result;
        }


        /// <summary>
        /// 把数组所有元素按照key的字母先后顺序排序后拼接成 key=value&格式的字符串。
        /// </summary>
        public static String createLinkstring(Dictionary<string, string> map)
        {
            // There is no null check here, so the map must not be null.
            List<String> keys = new List<string>(map.Keys);
            // Keys are sorted in ordinal order, independent of the current culture.
            keys.Sort(StringComparer.Ordinal);

            string prestr = "";

            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                string value = map[key];

                // For example, {b:"2", a:"1"} gives "a=1&b=2", and an empty map gives "".
                if (i == keys.Count - 1)
                {//拼接时，不包括最后一个&字符
                    prestr = prestr + key + "=" + value;
                }
                else
                {
                    prestr = prestr + key + "=" + value + "&";
                }
            }

            return prestr;
        }

        /// <summary> 
        /// 特殊URL编码转换，逐个字符urlencode，被编码的字符转成大写 
        /// </summary> 
        public static String UrlEncode (string temp, Encoding encoding)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < temp.Length; i++)
            {
                string t = temp[i].ToString();
                string k = System.Web.HttpUtility.UrlEncode(t, encoding);
                // A character that encodes to itself is kept as it is. Otherwise its escape is
                // uppercased, so "/" comes back as "%2f" and is appended as "%2F".
                if (t == k)
                {
                    builder.Append(t);
                }
                else
                {
                    builder.Append(k.ToUpper());
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// 将系统默认编码的字符转换为GBK编码的字符
        /// </summary>
        public static string UTF8ToGBK(string str)
        {
            string result = string.Empty;

            // The bytes come from the system default encoding. Characters that GBK cannot
            // represent are replaced during the conversion, so the returned string can differ from
            // the input.
            Encoding utf8 = Encoding.Default;
            Encoding gb2312 = Encoding.GetEncoding("GBK");
            byte[] utf8Bytes = utf8.GetBytes(str);
            byte[] gb2312Bytes = Encoding.Convert(utf8, gb2312, utf8Bytes);
            char[] gb2312Chars = new char[gb2312.GetCharCount(gb2312Bytes, 0, gb2312Bytes.Length)];
            gb2312.GetChars(gb2312Bytes, 0, gb2312Bytes.Length, gb2312Chars, 0);
            result = new string(gb2312Chars);

            return result;
        }

    }
}
