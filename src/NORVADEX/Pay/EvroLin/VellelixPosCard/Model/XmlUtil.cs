/*
 * Parses a decrypted card-service reply and chooses the result type from the root element: header
 * gives HDR, card gives CardInfo and account gives a list of AccInfo. Child elements are matched
 * to properties by name, and callers cast the returned object to the type they expect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.VellelixPosCard.Model
{
    /// <summary>
    /// 卡服务XML转结构：根节点 header→HDR，card→CardInfo，account→List&lt;AccInfo&gt;
    /// </summary>
    public class XmlUtil
    {
        public object XmlStringToStruct(string xml)
        {
            XElement root = XElement.Parse(xml);
            // Root names are lowered before the comparison, so <Header> and <header> both map to
            // HDR. header and card read only the first <row>, while account collects every <row>
            // and returns an empty list when there is none.
            switch (root.Name.LocalName.ToLower())
            {
                case "header":
                    return Fill(new HDR(), root.Element("row"));
                case "card":
                    return Fill(new CardInfo(), root.Element("row"));
                case "account":
                    var list = new List<AccInfo>();
                    foreach (XElement row in root.Elements("row"))
                    {
                        list.Add(Fill(new AccInfo(), row));
                    }
                    return list;
                default:
                    throw new Exception("无法识别的报文：" + root.Name.LocalName);
            }
        }

        private static T Fill<T>(T obj, XElement row)
        {
            if (row == null)
            {
                return obj;
            }
            foreach (XElement e in row.Elements())
            {
                PropertyInfo p = typeof(T).GetProperty(e.Name.LocalName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                // Elements with no matching writable property, or with empty text, are skipped and
                // leave that property at its default. Text that can't be converted, such as "x"
                // for an int, makes ChangeType throw.
                if (p == null || !p.CanWrite || string.IsNullOrEmpty(e.Value))
                {
                    continue;
                }
                Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                p.SetValue(obj, Convert.ChangeType(e.Value.Trim(), t, CultureInfo.InvariantCulture), null);
            }
            return obj;
        }
    }
}
