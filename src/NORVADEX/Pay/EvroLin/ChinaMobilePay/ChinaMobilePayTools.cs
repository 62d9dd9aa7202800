/*
 * Builds, signs and verifies XML messages for the 和包 payment channel. Sign and CheckSign both feed
 * a plain concatenation of field values, with no names or separators, into the private Hmac
 * helper. Hmac produces lowercase hex HMAC-MD5 keyed with the merchant key. BuilderXml wraps a
 * field map in a MESSAGE element for PostMoths to send, and GetMsgByCode turns an order status
 * code into display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.ChinaMobilePay
{
    /// <summary>
    /// 和包支付工具类：签名（HMAC-MD5，按字段顺序拼接各值）、验签、报文构建与请求
    /// </summary>
    public class ChinaMobilePayTools
    {
        /// <summary>
        /// 签名：字段按加入顺序将值依次拼接，以商户密钥做HMAC-MD5，小写十六进制
        /// </summary>
        public static string Sign(Dictionary<string, string> parms, string key)
        {
            // The SIGN entry is skipped and null values count as empty. The remaining values are
            // joined in the order the dictionary enumerates them, so that order must match the
            // order the other side concatenates in.
            return Hmac(string.Concat(parms.Where(x => x.Key != "SIGN").Select(x => x.Value ?? "")), key);
        }

        /// <summary>
        /// 验签：应答 MESSAGE 下除 SIGN 外各节点的值依次拼接，与 SIGN 比较
        /// </summary>
        public static bool CheckSign(XmlNode node, string key)
        {
            if (node == null)
            {
                return false;
            }
            var sign = node.SelectSingleNode("SIGN")?.InnerText;
            if (string.IsNullOrEmpty(sign))
            {
                return false;
            }
            // Only element children are used, in document order, so text or comment nodes do not
            // affect the source. For example, A=1, B=2, SIGN=x gives the source "12".
            StringBuilder src = new StringBuilder();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name != "SIGN")
                {
                    src.Append(child.InnerText);
                }
            }
            // The comparison ignores case, so an uppercase hex SIGN still matches the lowercase
            // output of Hmac.
            return string.Equals(Hmac(src.ToString(), key), sign, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 构建请求报文 &lt;MESSAGE&gt;&lt;字段&gt;值&lt;/字段&gt;...&lt;/MESSAGE&gt;
        /// </summary>
        public static string BuilderXml(Dictionary<string, string> parms)
        {
            // Each key becomes an element name and a null value becomes an empty element. A key
            // that is not a valid XML name makes XElement throw.
            XElement message = new XElement("MESSAGE", parms.Select(x => new XElement(x.Key, x.Value ?? "")));
            // XElement.ToString never writes a declaration, so one is prepended by hand.
            // DisableFormatting keeps the message on one line with no whitespace between elements.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + message.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// 提交XML报文，返回应答；TimeOut取自配置（秒），缺省20
        /// </summary>
        public static string PostMoths(string url, string xml)
        {
            return Common.HttpHelper.PostText(url, xml, "text/xml; charset=utf-8");
        }

        /// <summary>
        /// 订单状态说明
        /// </summary>
        public static string GetMsgByCode(string code)
        {
            // Only "S" and "B" have fixed texts. Any other code, including null, yields a failure
            // text that ends with the code itself.
            switch (code)
            {
                case "S":
                    return "支付成功";
                case "B":
                    return "等待用户支付";
                default:
                    return "支付失败,订单状态:" + code;
            }
        }

        private static string Hmac(string src, string key)
        {
            // A null key is treated as an empty key rather than throwing.
            using (HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(key ?? "")))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(src));
                // MD5 gives 16 bytes, so the result is always 32 lowercase hex characters.
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
