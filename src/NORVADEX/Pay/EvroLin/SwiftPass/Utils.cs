/*
 * Builds pieces of a gateway message: a random string from a new GUID, and XML from Hashtables of
 * parameters. toXml writes the whole request document in a fixed key order. HashtableToXml adds
 * response entries as child elements of a node the caller supplies. MerInfo only holds store,
 * merchant number and key strings.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.SwiftPass
{
    /// <summary>
    /// 威富通报文工具：随机串、参数转XML
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// 32位随机串
        /// </summary>
        public static string random()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 参数转为&lt;xml&gt;&lt;k&gt;&lt;![CDATA[v]]&gt;&lt;/k&gt;...&lt;/xml&gt;，按参数名排序
        /// </summary>
        public static string toXml(Hashtable parameters)
        {
            StringBuilder sb = new StringBuilder("<xml>");
            // Keys are sorted ordinally, so "B" precedes "a" and the same parameters always give
            // the same text.
            foreach (string k in parameters.Keys.Cast<object>().Select(x => x.ToString()).OrderBy(x => x, StringComparer.Ordinal))
            {
                // A null value is written as an empty CDATA section.
                string v = parameters[k]?.ToString() ?? "";
                // A value containing ]]> is split across two CDATA sections, so it cannot end the
                // section early.
                sb.Append("<" + k + "><![CDATA[" + v.Replace("]]>", "]]]]><![CDATA[>") + "]]></" + k + ">");
            }
            sb.Append("</xml>");
            return sb.ToString();
        }

        /// <summary>
        /// 把应答参数逐个加到返回节点下
        /// </summary>
        public static void HashtableToXml(Hashtable parameters, ref XElement node)
        {
            foreach (DictionaryEntry item in parameters)
            {
                node.Add(new XElement(item.Key.ToString(), item.Value?.ToString()));
            }
        }
    }

    /// <summary>
    /// 门店商户信息（配置MerInfo，JSON数组）
    /// </summary>
    public class MerInfo
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string Organ { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string Merno { get; set; }
        /// <summary>
        /// 商户密钥
        /// </summary>
        public string Key { get; set; }
    }
}
