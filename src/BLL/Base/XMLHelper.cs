/*
 * Pulls one element's text out of an XML string and turns parse errors into an empty string.
 */
using System.Xml;

namespace BLL.Base
{
    public static class XMLHelper
    {
        /// <summary>
        /// 取 XML 中第一个名为 name 的节点的文本，没有或不是 XML 时为空串
        /// </summary>
        public static string GetParam(string xml, string name)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNodeList nodes = doc.GetElementsByTagName(name);
                // Only the first matching element in document order counts. Any child markup
                // inside it is flattened into plain text.
                return nodes.Count > 0 ? nodes[0].InnerText : "";
            }
            catch (XmlException)
            {
                return "";
            }
        }
    }
}
