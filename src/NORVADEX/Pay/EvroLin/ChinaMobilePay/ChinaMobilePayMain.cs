/*
 * Loads merchant settings from an encrypted XML file, then sends pay, order-query, cancel and
 * refund requests as signed XML over HTTP POST and turns each reply into a
 * WU_ROOT/HEAD/BODY/RETURN_DATA XmlDocument for the caller. The constructor must run first because
 * it fills the URL, merchant, currency, key and organ-to-store list that the request methods read.
 * Each request method clears the shared Dictionary and adds its fields. It then signs them with
 * conKEY through ChinaMobilePayTools.Sign, appends SIGN, posts the XML built from the dictionary,
 * and checks the reply's signature before reading RCODE. A failed signature check, a non-success
 * RCODE and a success are all reported through return_code in RETURN_DATA.
 */
namespace NORVADEX.Pay.EvroLin.ChinaMobilePay
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using System.Xml.Linq;
    using Utils;
    using NORVADEX.Pay.EvroLin.NoPay;
    using NORVADEX.Pay.EvroLin.PayRecord;

    public class ChinaMobilePayMain
    {
        /// <summary>
        /// 参数集合
        /// </summary>
        private Dictionary<string, string> Dictionary = null;

        /// <summary>
        /// 网址
        /// </summary>
        private string conURL = "";

        /// <summary>
        /// 商户
        /// </summary>
        private string conMERID = "";

        /// <summary>
        /// 币种
        /// </summary>
        private string conCURRENCY = "";

        /// <summary>
        /// 密匙
        /// </summary>
        private string conKEY = "";

        /// <summary>
        /// Filled from the conSTORE_NUM JSON in the constructor, and read only by Pay to choose
        /// STORE_NUM and STORE_ID for an organ.
        /// </summary>
        private List<ChinaMobileChildMer> mers;
        private List<ChinaMobileChildStore> stores;

        /// <summary>
        /// 构造方法
        /// </summary>
        public ChinaMobilePayMain(string filename)
        {
            // Assigned before anything can fail, so the dictionary exists even when the rest of
            // the constructor returns early.
            Dictionary = new Dictionary<string, string>();

            //解密配置文件
            XElement element = null;
            try
            {
                // The file is decrypted with the result of GetMacAddress as the second argument.
                // Any exception ends the constructor here, leaving every con field empty and mers
                // unassigned.
                element = FileEncrypt.DecryptFile(filename,Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception ex)
            {
                return;
            }

            //非空验证
            if (element.Element("conURL") == null || string.IsNullOrEmpty(element.Element("conURL").Value.Trim()) ||
                element.Element("conMERID") == null || string.IsNullOrEmpty(element.Element("conMERID").Value.Trim()) ||
                element.Element("conCURRENCY") == null || string.IsNullOrEmpty(element.Element("conCURRENCY").Value.Trim()) ||
                element.Element("conSTORE_NUM") == null || string.IsNullOrEmpty(element.Element("conSTORE_NUM").Value.Trim()) ||
                element.Element("conSTORE_ID") == null || string.IsNullOrEmpty(element.Element("conSTORE_ID").Value.Trim()) ||
                element.Element("conKEY") == null || string.IsNullOrEmpty(element.Element("conKEY").Value.Trim()))
            {
                // Each of the six elements must exist and be non-blank after trimming. If any one
                // is missing, the constructor returns before any field is assigned.
                return;
            }

            // Values are stored trimmed, matching how they were checked above.
            conURL = element.Element("conURL").Value.Trim();
            conMERID = element.Element("conMERID").Value.Trim();
            conCURRENCY = element.Element("conCURRENCY").Value.Trim();
            try
            {
                // conSTORE_NUM holds a JSON array that pairs each organ with its childmer, for
                // example [{"organ":"A1","childmer":"M9"}].
                mers = JsonConvert.DeserializeObject<List<ChinaMobileChildMer>>(element.Element("conSTORE_NUM").Value.Trim());
            }
            catch
            {
                // Text that is not valid JSON for this list yields an empty list, so Pay falls
                // back to its "0000" defaults for every organ.
                mers = new List<ChinaMobileChildMer>();
            }

            // conKEY is both the signing key for requests and the key passed to CheckSign for
            // replies.
            conKEY = element.Element("conKEY").Value.Trim();
        }

        /// <summary>
        /// 微信扫码支付
        /// usertoken 客户扫码后识别的码
        /// </summary>
        /// <param name="Mids"></param>
        /// <param name="orderIDs"></param>
        /// <param name="amts"></param>
        /// <returns></returns>
        public XmlDocument Pay(string mid, string orderid, string amt, string usertoken,string organ)
        {
            // These defaults are sent as STORE_NUM and STORE_ID when no entry in mers matches
            // organ.
            string conStore = "0000";
            string conOrgan = "0000";
            // The first entry whose organ equals the argument wins. For example, organ "A1" with
            // entry {organ:"A1", childmer:"M9"} sends STORE_NUM "M9" and STORE_ID "A1", while an
            // unknown organ sends "0000" for both.
            var zhongduanbianhao= mers.Where(p => p.organ == organ).FirstOrDefault();
            if (zhongduanbianhao != null) {
                conStore = zhongduanbianhao.childmer;
                conOrgan = zhongduanbianhao.organ;
            }
            

            var xml = (XDocument)null;
            // Every method builds the same reply skeleton. returnElement has no parent when it is
            // passed to BODY, so LINQ to XML attaches it rather than copying it, and every field
            // added to returnElement later appears in xml.
            xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var returnElement = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", returnElement));

            // Dictionary is instance state shared by all request methods. Clear is required
            // because Add throws on a key left over from an earlier call, and it means one
            // instance serves one request at a time.
            Dictionary.Clear();
            // MCODE selects the operation, and each request method sends its own fixed value.
            Dictionary.Add("MCODE", "101439");
            // MID is the current local time as 14 digits, from year down to second. DATE and TIME
            // are its date and clock parts, and each of them reads DateTime.Now separately.
            Dictionary.Add("MID", DateTime.Now.ToString("yyyyMMddHHmmss"));
            Dictionary.Add("DATE", DateTime.Now.ToString("yyyyMMdd"));
            Dictionary.Add("TIME", DateTime.Now.ToString("HHmmss"));
            Dictionary.Add("MERID", conMERID);
            Dictionary.Add("ORDERID", orderid);
            Dictionary.Add("ORDERDATE", DateTime.Now.ToString("yyyyMMdd"));
            // amt is sent exactly as the caller passed it, with no conversion.
            Dictionary.Add("AMT", amt);
            Dictionary.Add("CURRENCY", conCURRENCY);
            Dictionary.Add("PERIOD", "5");
            Dictionary.Add("PERIODUNIT", "00");
            // The order id is also sent as the product name.
            Dictionary.Add("PRODUCTNAME", orderid);
            Dictionary.Add("RESERVER1", string.Empty);
            Dictionary.Add("RESERVER2", string.Empty);
            Dictionary.Add("COUFLAG", "0");
            Dictionary.Add("VCHFLAG", "0");
            Dictionary.Add("CASHFLAG", "0");
            Dictionary.Add("USERTOKEN", usertoken);
            Dictionary.Add("PIKFLG", "0");
            Dictionary.Add("STORE_NUM", conStore);
            Dictionary.Add("STORE_ID", conOrgan);

            // Sign receives only the fields added so far, so SIGN itself is never in the signed
            // set, and a field added after this line would not be part of what Sign received.
            string sign = ChinaMobilePayTools.Sign(Dictionary, conKEY);
            Dictionary.Add("SIGN", sign);
            // The XML built here is only logged; the body that is posted is built again from the
            // same dictionary below.
            string str3 = ChinaMobilePayTools.BuilderXml(Dictionary);
            Submit.Log("ChinaMobilePay", str3);


            // SerializeObject on a string writes it as a quoted, escaped JSON string, which keeps
            // the XML on one log line.
            Submit.Log("ChinaMobilePayMain", "request-----" + orderid + "----" + JsonConvert.SerializeObject(str3));
            // conURL ?? "" passes an empty URL if conURL is null.
            string str = ChinaMobilePayTools.PostMoths(conURL ?? "", ChinaMobilePayTools.BuilderXml(Dictionary));

            Submit.Log("ChinaMobilePayMain", "response-----" + orderid + "----" + JsonConvert.SerializeObject(str));

            System.IO.StringReader reader = new System.IO.StringReader(str);
            XmlDocument xmls = new XmlDocument();
            // The reply must be well-formed XML, or Load throws and the exception leaves Pay.
            xmls.Load(reader);
            // This selects the document's root element only when it is named MESSAGE; RCODE, MID
            // and DESC are then read as its children.
            var node = xmls.SelectSingleNode("MESSAGE");
            // The signature is verified before RCODE is trusted. On failure the caller gets
            // return_code FAIL with a fixed message and none of the reply's fields.
            var rs = ChinaMobilePayTools.CheckSign(node, conKEY);
            if (!rs)
            {
                returnElement.Add(new XElement("return_code", "FAIL"));
                returnElement.Add(new XElement("MESSAGE", "签名认证失败"));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml.ToString());
                return xmlDoc;
            }
            // RCODE "000000" is the only value treated as success, and pay_nd carries the MID from
            // the reply.
            if (node.SelectSingleNode("RCODE").InnerText == "000000")
            {
                returnElement.Add(new XElement("return_code", "SUCCESS"));
                returnElement.Add(new XElement("pay_nd", node.SelectSingleNode("MID").InnerText));
                returnElement.Add(new XElement("MESSAGE", "支付成功"));
                returnElement.Add(new XElement("payment", "和包支付"));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml.ToString());

                Submit.Log("ChinaMobilePay", str);
                return xmlDoc;
            }
            else
            {
                // Any other RCODE returns FAIL, with the reply's DESC text as MESSAGE.
                returnElement.Add(new XElement("return_code", "FAIL"));
                returnElement.Add(new XElement("MESSAGE", node.SelectSingleNode("DESC").InnerText));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml.ToString());

                Submit.Log("ChinaMobilePay", str);
                return xmlDoc;
            }
        }

        /// <summary>
        /// 查询订单状态
        /// </summary>
        /// <param name="mid"></param>
        /// <param name="orderid"></param>
        /// <returns></returns>
        public XmlDocument Serch(string mid, string orderid, ref QueryRecord pr)
        {
            var xml = (XDocument)null;
            xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var returnElement = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", returnElement));

            Dictionary.Clear();
            // A query signs and sends only the header fields plus MERID and ORDERID; it sends no
            // date, amount or store.
            Dictionary.Add("MCODE", "101457");
            Dictionary.Add("MID", DateTime.Now.ToString("yyyyMMddHHmmss"));
            Dictionary.Add("DATE", DateTime.Now.ToString("yyyyMMdd"));
            Dictionary.Add("TIME", DateTime.Now.ToString("HHmmss"));
            Dictionary.Add("MERID", conMERID);
            Dictionary.Add("ORDERID", orderid);

            string sign = ChinaMobilePayTools.Sign(Dictionary, conKEY);
            Dictionary.Add("SIGN", sign);
            string str3 = ChinaMobilePayTools.BuilderXml(Dictionary);

            Submit.Log("ChinaMobilePay", str3);
            string str = ChinaMobilePayTools.PostMoths(conURL ?? "", ChinaMobilePayTools.BuilderXml(Dictionary));

            Submit.Log("ChinaMobilePay", str);

            System.IO.StringReader reader = new System.IO.StringReader(str);
            XmlDocument xmls = new XmlDocument();
            xmls.Load(reader);
            var node = xmls.SelectSingleNode("MESSAGE");
            // This is the same signature gate as in Pay: a reply that fails it returns FAIL before
            // RCODE or ORDSTS is read.
            var rs = ChinaMobilePayTools.CheckSign(node, conKEY);
            if (!rs)
            {
                returnElement.Add(new XElement("return_code", "FAIL"));
                returnElement.Add(new XElement("MESSAGE", "签名认证失败"));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml.ToString());
                return xmlDoc;
            }
            if (node.SelectSingleNode("RCODE").InnerText == "000000")
            {
                // ORDSTS "B" maps to USER_PAYING and "S" maps to SUCCESS. Any other status,
                // including an empty one, maps to FAIL but still reports pay_nd and a message.
                string sts = node.SelectSingleNode("ORDSTS").InnerText;
                if (sts == "B")
                {
                    returnElement.Add(new XElement("return_code", "USER_PAYING"));
                }
                else if (sts == "S")
                {
                    returnElement.Add(new XElement("return_code", "SUCCESS"));
                }
                else
                {
                    returnElement.Add(new XElement("return_code", "FAIL"));
                }

                returnElement.Add(new XElement("pay_nd", node.SelectSingleNode("MID").InnerText));
                // The message text comes from GetMsgByCode for the ORDSTS value, not from DESC.
                returnElement.Add(new XElement("MESSAGE", ChinaMobilePayTools.GetMsgByCode(sts)));
                returnElement.Add(new XElement("payment", "和包支付"));
            }
            else
            {
                // A non-success RCODE returns early, so the ORDSTS mapping runs only when the
                // query itself succeeded.
                returnElement.Add(new XElement("return_code", "FAIL"));
                returnElement.Add(new XElement("MESSAGE", node.SelectSingleNode("DESC").InnerText));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml.ToString());
                return xmlDoc;
            }
            // Reached only from the RCODE success branch, after one of the three return_code
            // values was added.
            XmlDocument result = new XmlDocument();
            result.LoadXml(xml.ToString());
            return result;
        }

        /// <summary>
        /// 撤销接口
        /// </summary>
        /// <param name="mid"></param>
        /// <param name="oldorderid"></param>
        /// <returns></returns>
        public XmlDocument cz(string mid, string oldorderid)
        {
            var xml = (XDocument)null;
            xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var returnElement = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", returnElement));

            Dictionary.Clear();
            Dictionary.Add("MCODE", "201440");
            Dictionary.Add("MID", DateTime.Now.ToString("yyyyMMddHHmmss"));
            Dictionary.Add("DATE", DateTime.Now.ToString("yyyyMMdd"));
            Dictionary.Add("TIME", DateTime.Now.ToString("HHmmss"));
            Dictionary.Add("MERID", conMERID);
            // The order to cancel is identified by oldorderid, and ORDERDATE is today's date
            // rather than the original order's date.
            Dictionary.Add("ORDERID", oldorderid);
            Dictionary.Add("ORDERDATE", DateTime.Now.ToString("yyyyMMdd"));
            string sign = ChinaMobilePayTools.Sign(Dictionary, conKEY);
            Dictionary.Add("SIGN", sign);
            // Neither the request nor the reply of a cancel is logged, unlike the other three
            // methods.
            System.IO.StringReader reader = new System.IO.StringReader(ChinaMobilePayTools.PostMoths(conURL ?? "", ChinaMobilePayTools.BuilderXml(Dictionary)));
            XmlDocument xmls = new XmlDocument();
            xmls.Load(reader);
            var node = xmls.SelectSingleNode("MESSAGE");
            var rs = ChinaMobilePayTools.CheckSign(node, conKEY);
            if (!rs)
            {
                returnElement.Add(new XElement("return_code", "FAIL"));
                returnElement.Add(new XElement("MESSAGE", "签名认证失败"));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml.ToString());
                return xmlDoc;
            }
            // On success, MESSAGE carries the reply's DESC, not a fixed text as in Pay.
            if (node.SelectSingleNode("RCODE").InnerText == "000000")
            {
                returnElement.Add(new XElement("return_code", "SUCCESS"));
                returnElement.Add(new XElement("pay_nd", node.SelectSingleNode("MID").InnerText));
                returnElement.Add(new XElement("MESSAGE", node.SelectSingleNode("DESC").InnerText));
                returnElement.Add(new XElement("payment", "和包支付"));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml.ToString());
                return xmlDoc;
            }
            else
            {
                returnElement.Add(new XElement("return_code", "FAIL"));
                returnElement.Add(new XElement("MESSAGE", node.SelectSingleNode("DESC").InnerText));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml.ToString());
                return xmlDoc;
            }
        }

        /// <summary>
        /// 退款接口
        /// </summary>
        /// <param name="mid"></param>
        /// <param name="oldorderid"></param>
        /// <param name="amout">退款金额单位（分）不得高于支付成功金额</param>
        /// <param name="omid">原交易商户号</param> 
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string mid, string oldorderid, long amout, string omid)
        {
            var xml = (XDocument)null;
            xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var returnElement = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", returnElement));

            Dictionary.Clear();
            Dictionary.Add("MCODE", "101456");
            Dictionary.Add("MID", DateTime.Now.ToString("yyyyMMddHHmmss"));
            Dictionary.Add("DATE", DateTime.Now.ToString("yyyyMMdd"));
            Dictionary.Add("TIME", DateTime.Now.ToString("HHmmss"));
            Dictionary.Add("MERID", conMERID);
            Dictionary.Add("ORDERID", oldorderid);
            Dictionary.Add("ORDERDATE", DateTime.Now.ToString("yyyyMMdd"));
            // amout is written with long.ToString, so 1250 becomes "1250", with no decimal point
            // or padding.
            Dictionary.Add("AMOUT", amout.ToString());
            // OMID is added before signing, so it is covered by SIGN together with ORDERID and
            // AMOUT.
            Dictionary.Add("OMID", omid);

            string sign = ChinaMobilePayTools.Sign(Dictionary, conKEY);
            Dictionary.Add("SIGN", sign);
            string str3 = ChinaMobilePayTools.BuilderXml(Dictionary);

            Submit.Log("ChinaMobilePay", str3);

            string str = ChinaMobilePayTools.PostMoths(conURL ?? "", ChinaMobilePayTools.BuilderXml(Dictionary));
            // The raw refund reply is logged under its own category, separate from the request
            // log.
            Submit.Log("ChinaMobilePayRe", str);
            System.IO.StringReader reader = new System.IO.StringReader(str);
            XmlDocument xmls = new XmlDocument();
            xmls.Load(reader);
            var node = xmls.SelectSingleNode("MESSAGE");
            var rs = ChinaMobilePayTools.CheckSign(node, conKEY);
            if (!rs)
            {
                returnElement.Add(new XElement("return_code", "FAIL"));
                returnElement.Add(new XElement("MESSAGE", "签名认证失败"));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml.ToString());
                return xmlDoc;
            }
            // Both the success branch and the failure branch read DESC, so the reply must contain
            // it in either case.
            if (node.SelectSingleNode("RCODE").InnerText == "000000")
            {
                returnElement.Add(new XElement("return_code", "SUCCESS"));
                returnElement.Add(new XElement("pay_nd", node.SelectSingleNode("MID").InnerText));
                returnElement.Add(new XElement("MESSAGE", node.SelectSingleNode("DESC").InnerText));
                returnElement.Add(new XElement("payment", "和包支付"));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml.ToString());
                return xmlDoc;
            }
            else
            {
                returnElement.Add(new XElement("return_code", "FAIL"));
                returnElement.Add(new XElement("MESSAGE", node.SelectSingleNode("DESC").InnerText));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml.ToString());
                return xmlDoc;
            }
        }
    }
}
