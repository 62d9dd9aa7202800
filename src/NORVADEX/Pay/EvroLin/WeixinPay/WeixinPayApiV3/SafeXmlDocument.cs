/*
 * An XmlDocument whose null XmlResolver keeps loads from resolving external DTDs and entities.
 */
using System.Xml;

namespace NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3
{
    public class SafeXmlDocument : XmlDocument
    {
        public SafeXmlDocument()
        {
            XmlResolver = null;
        }
    }
}
