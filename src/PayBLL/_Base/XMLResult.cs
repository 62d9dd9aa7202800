/*
 * Builds the WU_ROOT XML replies returned by the payment layer. Success turns an XMLResData or a
 * plain dictionary into a RETURN_DATA body with return_code SUCCESS, an escaped MESSAGE, one
 * element per field and an optional other_info block, while Faild puts a title and message into
 * HEAD with an empty BODY. Both parse the built text, log it under MicroPay-Trace and return an
 * XmlDocument. ToResultString flattens a document to text and patches extra elements into it by
 * string replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Common;
using Newtonsoft.Json;
using WeixinPayApiV3 = NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace PayBLL._Base
{
    /// <summary>
    /// 支付返回数据
    /// </summary>
    public class XMLResData
    {
        /// <summary>
        /// return_code starts as SUCCESS, though Success ignores it and always writes SUCCESS.
        /// </summary>
        public XMLResData()
        {
            return_code = "SUCCESS";
        }

        public string return_code { get; set; }

        /// <summary>
        /// 返回信息
        /// </summary>
        public string MESSAGE { get; set; }

        /// <summary>
        /// 返回类型 CNY人民币、login需要登录、URL转URL、img返回一个图片地址
        /// </summary>
        public string money_type { get; set; } = "CNY";

        public string order_id { get; set; }

        /// <summary>
        /// 域名
        /// </summary>
        public string pay_nd { get; set; }

        /// <summary>
        /// 订单总金额
        /// </summary>
        public string money { get; set; }

        /// <summary>
        /// 金额明细
        /// </summary>
        public string pay_detail { get; set; }

        /// <summary>
        /// 支付信息
        /// </summary>
        public string pay_info { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string payment { get; set; }

        /// <summary>
        /// 其他附加信息（会序列化为XML元素输出）
        /// </summary>
        public Dictionary<string, object> other_info { get; set; }
    }

    /// <summary>
    /// 返回XML格式
    /// </summary>
    public static class XMLResult
    {
        /// <summary>
        /// Public string properties of XMLResData, found once in the static constructor; other_info
        /// is left out because it is a dictionary emitted separately.
        /// </summary>
        private static readonly PropertyInfo[] _xmlResDataProperties;

        static XMLResult()
        {
            _xmlResDataProperties = typeof(XMLResData)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(string))
                .ToArray();
        }

        public static XmlDocument Success(XMLResData data ,string message = "")
        {
            // An explicit message wins; data.MESSAGE is used only when none is passed.
            if (string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(data.MESSAGE))
            {
                message = data.MESSAGE;
            }

            var _data = new Dictionary<string, string>();
            foreach (var item in _xmlResDataProperties)
            {
                var itemName = item.Name;
                // The dictionary overload writes return_code and MESSAGE itself, so copying them
                // would duplicate the elements.
                if (itemName is "return_code" or "MESSAGE") continue;
                var tmp = item.GetValue(data, null) as string;
                // Null and empty fields produce no element; money_type defaults to CNY and so
                // appears unless set empty.
                if (!string.IsNullOrEmpty(tmp))
                {
                    _data[itemName] = tmp;
                }
            }
            return Success(_data, message, data.other_info);
        }

        /// <summary>
        /// 成功返回：return_code=SUCCESS + _data赋值到字段中
        /// </summary>
        /// <param name="_data">返回字段</param>
        /// <param name="_message">提示内容</param>
        /// <param name="_otherInfo">其他附加信息（会序列化为XML元素输出，值为对象时将自动JSON序列化）</param>
        /// <returns></returns>
        public static XmlDocument Success(Dictionary<string, string> _data, string _message = "", Dictionary<string, object> _otherInfo = null)
        {
            StringBuilder paraData = new StringBuilder();
            // Element order is return_code, MESSAGE, the dictionary entries in enumeration order,
            // then other_info.
            paraData.Append("<WU_ROOT>\r\n    <HEAD\r\n        xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"\r\n        xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />\r\n        <BODY>\r\n            <RETURN_DATA>");
            paraData.Append(string.Format("<return_code>{0}</return_code>", "SUCCESS"));
            paraData.Append(string.Format("<MESSAGE>{0}</MESSAGE>", SecurityElement.Escape(_message)));
            foreach (var item in _data)
            {
                // Values are escaped but keys are inserted raw, so a key that is not a valid XML
                // name makes XDocument.Parse throw.
                paraData.Append(string.Format("<{0}>{1}</{0}>", item.Key, SecurityElement.Escape(item.Value)));
            }
            // 添加 other_info（如果有值）
            paraData.Append(BuildOtherInfoXml(_otherInfo));
            paraData.Append("</RETURN_DATA>\r\n        </BODY>\r\n    </WU_ROOT>");
            // XDocument.Parse checks the text is well formed and its ToString re-indents it for
            // the trace log; the same text is then loaded into the returned XmlDocument.
            var xml = XDocument.Parse(paraData.ToString());
            WeixinPayApiV3.Log.Error2("MicroPay-Trace",xml.ToString());
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// 将 other_info 字典构建为 XML 字符串
        /// </summary>
        private static string BuildOtherInfoXml(Dictionary<string, object> otherInfo)
        {
            if (otherInfo == null || otherInfo.Count == 0)
            {
                return "";
            }

            var sb = new StringBuilder();
            sb.Append("<other_info>");
            foreach (var item in otherInfo)
            {
                if (item.Value == null)
                    continue;
                
                // 将对象转换为字符串
                string value;
                // Strings are used verbatim, anything else as JSON, e.g. the int 5 becomes 5 and a
                // list of a and b becomes ["a","b"] before escaping.
                if (item.Value is string strValue)
                {
                    value = strValue;
                }
                else
                {
                    value = JsonConvert.SerializeObject(item.Value);
                }

                if (!string.IsNullOrEmpty(value))
                {
                    sb.Append(string.Format("<{0}>{1}</{0}>", item.Key, SecurityElement.Escape(value)));
                }
            }
            
            // If every entry was null or empty only the opening tag was written, so nothing is
            // returned instead of an empty other_info element; e.g. {a: null, b: ""} yields an
            // empty string.
            if (sb.Length == "<other_info>".Length)
            {
                return "";
            }
            
            sb.Append("</other_info>");
            return sb.ToString();
        }

        /// <summary>
        /// 失败返回XMLDocument对像
        /// </summary>
        /// <param name="_message"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public static XmlDocument Faild(string _message, string title)
        {
            // Failure replies put TYPE REMOTEACCESS, CODE 200, title and message in HEAD and have
            // no RETURN_DATA, so ToResultString's payRcdjson insertion finds nothing to replace.
            var xml = XDocument.Parse(
                "<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>" + SecurityElement.Escape(title) + "</TITLE><MESSAGE>" + SecurityElement.Escape(_message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            
            WeixinPayApiV3.Log.Error2("MicroPay-Trace",xml.ToString());
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// 失败，传入对象
        /// </summary>
        /// <param name="_obj"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public static XmlDocument Faild<T>(T _obj, string title)
        {
            // The object's JSON becomes the MESSAGE text; a plain string argument binds to the
            // non-generic overload instead, so it is not JSON-quoted.
            return Faild(JsonConvert.SerializeObject(_obj), title);
        }

        /// <summary>
        /// 返回结果
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="channelName">名称</param>
        /// <returns></returns>
        public static string ToResultString(XmlDocument xml, string channelName = "", string Act = "", string bancrd = "", string payRcdjson = "")
        {
            // A null document gives a null string, which the string overload returns unchanged.
            return ToResultString(xml?.InnerXml, channelName, Act,bancrd, payRcdjson);
        }

        public static string ToResultString(XmlDocument xml, TipResult tipreult, string channelName = "", string Act = "", string bancrd = "", string payRcdjson = "")
        {
            // A TipResult that is present and not successful replaces the document with its Data
            // text.
            return ToResultString(tipreult != null && !tipreult.Success ? tipreult.Data : xml?.InnerXml, channelName, Act,bancrd, payRcdjson);
        }

        public static string ToResultString(string result, string channelName = "", string Act = "", string bancrd = "", string payRcdjson = "")
        {
            if (string.IsNullOrEmpty(result))
            {
                return result;
            }

            try
            {
                // Replace acts on every occurrence; an empty return_msg follows each closing
                // MESSAGE tag.
                result = result.Replace("</MESSAGE>", "</MESSAGE><return_msg></return_msg>");
                // Act and bancrd are inserted after order_id only when both are non-empty.
                if (!string.IsNullOrEmpty(Act) && !string.IsNullOrEmpty(bancrd) && result.Contains("order_id"))
                {
                    result = result.Replace("</order_id>", "</order_id><Act>" + SecurityElement.Escape(Act) + "</Act><bancrd>" + SecurityElement.Escape(bancrd) + "</bancrd>");
                }

                // Covers a MESSAGE written as a self-closed element, which the earlier replacement
                // cannot match.
                if (!result.Contains("return_msg"))
                {
                    result = result.Replace("<MESSAGE />", "<MESSAGE /><return_msg></return_msg>");
                }

                if (!string.IsNullOrEmpty(payRcdjson))
                {
                    result = result.Replace("<RETURN_DATA>", "<RETURN_DATA><payRcdjson>" + SecurityElement.Escape(payRcdjson) + "</payRcdjson>");
                }

                if (!string.IsNullOrEmpty(channelName))
                {
                    // E.g. channelName X turns the message text ok into 【X】ok; a self-closed
                    // MESSAGE gets no prefix.
                    result = result.Replace("<MESSAGE>", "<MESSAGE>【" + SecurityElement.Escape(channelName) + "】");
                }
            }
            catch (Exception)
            {
            }

            // Any exception during patching is swallowed, returning whatever replacements were
            // already applied.
            return result;
        }
    }
}
