using NORVADEX.Pay.EvroLin.JHPay.Model;
using System.Collections.Generic;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.JHPay.Util
{
    public class XmlUtil
    {
        /// <summary>
        /// 向XmlDocument添加元素
        /// </summary>
        /// <param name="xdo"></param>
        /// <param name="paramName"></param>
        /// <param name="dicts"></param>
        /// <returns></returns>
        public XDocument AddXml(XDocument xdo, string paramName, Dictionary<string, BaseData> dicts)
        {
            string xmlString = string.Empty;
            foreach (string key in dicts.Keys)
                xmlString += "<" + key + ">" + dicts[key].GetXmlString() + "</" + key + ">";
            xmlString = "<document><" + paramName + ">" + xmlString + "</" + paramName + "></document>";
            return XDocument.Parse("<document>" + xmlString + "</document>");
        }

        public Dictionary<string, object> parseReceive(string xmlString, string function)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            var data = XDocument.Parse(xmlString).Descendants("body").Nodes();
            foreach (var n in data)
            {
                d.Add((n as XElement).Name.LocalName, (n as XElement).Value);
            }
            return d;
        }
    }
}
