/*
 * Builds the two reply documents handed back as XmlDocument, each with a WU_ROOT root that holds
 * HEAD and BODY. Success leaves HEAD holding only namespace declarations and puts the payment
 * fields in BODY/RETURN_DATA, with return_code fixed to SUCCESS and money_type to CNY. Fail fills
 * HEAD with TYPE, CODE, TITLE and MESSAGE and leaves BODY empty.
 */
using System.Xml;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin
{
    /// <summary>
    /// 通道应答报文 WU_ROOT（付呗、钱方、建行MIS、富友、翼支付共用）
    /// </summary>
    public static class PayXml
    {
        /// <summary>
        /// 成功：RETURN_DATA 带 return_code、return_msg、order_id、pay_detail、pay_nd、money_type、money、pay_info、payment
        /// </summary>
        public static XmlDocument Success(string order_id, string pay_nd, string money, string payment, string payInfo)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            // return_msg and pay_detail are always written empty.
            data.Add(new XElement("return_code", "SUCCESS"));
            data.Add(new XElement("return_msg", ""));
            data.Add(new XElement("order_id", order_id));
            data.Add(new XElement("pay_detail", ""));
            data.Add(new XElement("pay_nd", pay_nd));
            data.Add(new XElement("money_type", "CNY"));
            data.Add(new XElement("money", money));
            data.Add(new XElement("pay_info", payInfo));
            data.Add(new XElement("payment", payment));
            XmlDocument xml = new XmlDocument();
            // The document is built with LINQ to XML and then serialized and reparsed, because
            // callers expect XmlDocument.
            xml.LoadXml(doc.ToString());
            return xml;
        }

        /// <summary>
        /// 失败：HEAD 带 TYPE(REMOTEACCESS)、CODE(200)、TITLE、MESSAGE，BODY 为空
        /// </summary>
        public static XmlDocument Fail(string title, string message)
        {
            XmlDocument xml = new XmlDocument();
            // The title and message are element text, so XElement escapes characters such as & or
            // <, and a null gives an empty element.
            xml.LoadXml(new XDocument(new XElement("WU_ROOT",
                new XElement("HEAD", new XElement("TYPE", "REMOTEACCESS"), new XElement("CODE", "200"), new XElement("TITLE", title), new XElement("MESSAGE", message)),
                new XElement("BODY"))).ToString());
            return xml;
        }
    }
}
