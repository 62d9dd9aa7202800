/*
 * Sends barcode payments, payment queries and refunds to one remote service over HTTP POST, and
 * turns each JSON reply into the XML document the caller gets back. The constructor must run
 * first: it decrypts the config file and fills the shared fields (base URL, keys, terminal and
 * merchant numbers, name style) that all three operations read. Each operation builds a parameter
 * dictionary, appends an MD5 mac computed from it and signkey, posts it to its own path and sets
 * the status on the ref record. A reply code of "00" yields a filled RETURN_DATA body; any other
 * code or any exception replaces the document with a HEAD-only error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.PayRecord;
using Common.Enums;
using NORVADEX.Pay.EvroLin.PRIVONEXPay.code;
using Newtonsoft.Json.Linq;
namespace PayBLL.PRIVONEXPay
{
    public class Submit
    {
        /// <summary>
        /// Name style flag read by GetPayment: "0" selects prefixed display names, any other value
        /// bare names.
        /// </summary>
        string isacronym;
        string apiurl;
        /// <summary>
        /// Terminal and merchant numbers come from the config entry that matches orgid and
        /// rec_device; both stay null when no entry matches, and Pay and Refund then send them as
        /// null values.
        /// </summary>
        string termNo;
        string merchantNo;
        /// <summary>
        /// apikey seeds the common request parameters, while signkey is only used as the second
        /// argument when the mac is computed.
        /// </summary>
        string apikey;
        string signkey;
        /// <summary>
        /// These paths are appended to apiurl by plain string concatenation, so a trailing slash on
        /// apiurl would produce a double slash.
        /// </summary>
        string create_url = "/culsite/PRIVONEXAppApi/consumeFromSST";     //条码支付地址
        string query_url = "/culsite/PRIVONEXAppApi/txnInfoFromSST";      //查询支付结果
        string refund_url = "/culsite/PRIVONEXAppApi/refundFromSST";      //退款交易
        public Submit(string filename, string orgid, string rec_device)
        {
            XElement XEle = null;
            try
            {
                // The local MAC address is passed to DecryptFile as its second argument.
                XEle = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPayException", ex.Message);
            }
            apiurl = XEle.Element("apiurl").Value.Trim();
            // The mchtNo element holds a JSON array of ParamConfig entries; the first one whose
            // rec_device and orgid both equal the constructor arguments is used, and config is
            // null when none does.
            var config = JsonConvert.DeserializeObject<List<NORVADEX.Pay.EvroLin.PRIVONEXPay.code.ParamConfig>>(XEle.Element("mchtNo").Value.Trim())
                    .FirstOrDefault(x => x.rec_device == rec_device && x.orgid == orgid); 
            termNo = config?.termNo;
            merchantNo = config?.merchantNo;
            apikey = XEle.Element("apikey").Value.Trim();
            signkey = XEle.Element("signkey").Value.Trim();
            //是否简称  0或不传不是简称 其他是简称
            isacronym = XEle.Element("isacronym") == null || string.IsNullOrEmpty(XEle.Element("isacronym").Value) ? "0" : XEle.Element("isacronym").Value.Trim();
        }
        /// <summary>
        /// Charges the scanned barcode auth_code for money under order_id. On success pay_nd and
        /// money come from the first txnInfo entry of the reply, so the returned money is the
        /// service's payAmount, not the money argument.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money,decimal discountableMoney, string auth_code,
            string rec_organ, string rec_device, string rec_man,string goods_info,string pay_typ, ref PayRecord pr)
        {
            // The BODY/RETURN_DATA skeleton is filled only on success; both failure paths replace
            // xml wholesale.
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", body));
            // Declared outside the try so the catch can quote the reply; it is still empty when
            // HttpPost itself throws, and the message then ends right after "return_msg :".
            string response = string.Empty;
            try
            {
                // Dictionary.Add throws on a duplicate key, so if GetPubParam already returned any
                // of the keys added below, the call ends in the system-error branch.
                Dictionary<string, string> dict = Tools.GetPubParam(apikey);
                dict.Add("txnDate", System.DateTime.Now.ToString("yyyyMMdd"));
                dict.Add("txnTime", System.DateTime.Now.ToString("HHmmss"));
                dict.Add("barcode", auth_code);
                dict.Add("billNo", order_id);
                dict.Add("amount", money.ToString());
                dict.Add("merchantNo", merchantNo);
                dict.Add("termNo", termNo);
                // The mac is computed before it is added, so it covers every field above it; a
                // field added after mac would be sent but not signed.
                string _sign = EncryptHelper.Md5(EncryptHelper.GetParamSrc(dict, signkey));
                dict.Add("mac", _sign);
                // The logged JSON holds every request field, including the barcode and the mac.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", "支付地址："+apiurl+create_url + ",支付参数：" + JsonConvert.SerializeObject(dict));
                response = new HttpUtil().HttpPost(apiurl + create_url, Tools.ParseDictionary(dict));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", order_id+"支付响应："+response);
                // A reply that is not JSON, or lacks code, msg or a non-empty txnInfo array,
                // throws here or below and is reported through the catch, which quotes the raw
                // reply.
                JObject joResult = JObject.Parse(response);
                if (joResult["code"].ToString() == "00")
                {
                    pr.Stt = Enum_PayStatuss.支付成功;
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", joResult["msg"].ToString().Replace("&","")));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", joResult["txnInfo"][0]["txnId"].ToString()));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", joResult["txnInfo"][0]["payAmount"].ToString()));
                    body.Add(new XElement("pay_info", "西亚和美支付_支付"));
                    body.Add(new XElement("payment",GetPayment(pay_typ)));
                }
                else
                {
                    //支付失败
                    pr.Stt = Enum_PayStatuss.进入异常;
                    // The service message is pasted unescaped into the XML text, so a '<' in it
                    // makes Parse throw here; the catch below then reports the raw reply.
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + joResult["msg"].ToString().Replace("&", "") + ",支付状态："+ joResult["code"].ToString() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", "支付失败:"+xml.ToString());
                }
            }
            catch (Exception)
            {
                pr.Stt = Enum_PayStatuss.进入异常;
                // Unlike the other two operations, this quotes the reply text rather than
                // ex.Message, escaped so that its characters cannot break the parse.
                xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + "Micropay API interface call failure, return_msg :" + System.Security.SecurityElement.Escape(response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", "下单异常:" + xml.ToString());
            }
            // The XDocument is serialised and reloaded so it can be returned as the XmlDocument
            // type this method declares.
            XmlDocument xDoEnd = new XmlDocument();
            xDoEnd.LoadXml(xml.ToString());
            return xDoEnd;
        }

        /// <summary>
        /// Looks up one transaction. On success, order_id in the body comes from the reply's
        /// billNo, not from the argument.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_no,string pay_typ, ref QueryRecord pr)
        {
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", body));
            try
            {
                Dictionary<string, string> dict = Tools.GetPubParam(apikey);
                // pay_no takes priority when it holds any non-blank character; an empty, null or
                // whitespace-only pay_no falls back to querying by order_id.
                if (!string.IsNullOrWhiteSpace(pay_no))
                {
                    dict.Add("txnId", pay_no);
                }
                else
                {
                    dict.Add("billNo", order_id);
                }
                dict.Add("opeType", "IDAD");
                dict.Add("queryType", "ALL");
                string _sign = EncryptHelper.Md5(EncryptHelper.GetParamSrc(dict, signkey));
                dict.Add("mac", _sign);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", "查询地址：" + apiurl + query_url + ",查询参数：" + JsonConvert.SerializeObject(dict));
                string response = new HttpUtil().HttpPost(apiurl + query_url, Tools.ParseDictionary(dict));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", order_id + "查询响应：" + response);
                JObject joResult = JObject.Parse(response);
                if (joResult["code"].ToString() == "00")
                {
                    pr.Stt = Enum_PayStatuss.支付成功;
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", joResult["msg"].ToString().Replace("&","")));
                    body.Add(new XElement("order_id", joResult["txnInfo"][0]["billNo"].ToString()));
                    body.Add(new XElement("pay_nd", joResult["txnInfo"][0]["txnId"].ToString()));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", joResult["txnInfo"][0]["payAmount"].ToString()));
                    body.Add(new XElement("pay_info", "西亚和美支付_查询"));
                    body.Add(new XElement("payment", GetPayment(pay_typ)));
                }
                else
                {
                    //查询失败
                    pr.Stt = Enum_PayStatuss.进入异常;
                    // Removing '&' keeps the message from being read as the start of an entity
                    // reference when the string is parsed: with code "05" and msg "A&B", MESSAGE
                    // becomes "AB,支付状态：05".
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>" + joResult["msg"].ToString().Replace("&","") + ",支付状态：" + joResult["code"].ToString() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", "查询："+ xml.ToString());
                }
            }
            catch (Exception ex)
            {
                pr.Stt = Enum_PayStatuss.进入异常;
                // ex.Message is escaped before it goes into the XML text.
                xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", "查询异常："+ xml.ToString());
            }
            XmlDocument xDoEnd = new XmlDocument();
            xDoEnd.LoadXml(xml.ToString());
            return xDoEnd;
        }

        /// <summary>
        /// Refunds refund_fee against the original transaction pay_nd. refund_id is sent as billNo
        /// and echoed back as order_id, and pr.Stt receives the same two status values that Pay
        /// uses.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type,
            string rec_organ, string rec_device, string rec_man, string reason, ref RefundRecord pr)
        {
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", body));
            try
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", "退款auth_type：" + auth_type);
                Dictionary<string, string> dict = Tools.GetPubParam(apikey);
                // The refund is tied to the original payment through its transaction id, which is
                // the pay_nd that Pay returned.
                dict.Add("originTxnId", pay_nd);
                dict.Add("billNo", refund_id);
                dict.Add("amount", refund_fee.ToString());
                dict.Add("merchantNo", merchantNo);
                dict.Add("termNo", termNo);
                dict.Add("txnDate", System.DateTime.Now.ToString("yyyyMMdd"));
                dict.Add("txnTime", System.DateTime.Now.ToString("HHmmss"));
                string _sign = EncryptHelper.Md5(EncryptHelper.GetParamSrc(dict, signkey));
                dict.Add("mac", _sign);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", "退款地址：" + apiurl + refund_url + ",退款参数：" + JsonConvert.SerializeObject(dict));
                string response = new HttpUtil().HttpPost(apiurl + refund_url, Tools.ParseDictionary(dict));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", pay_nd+ "退款响应："+response);
                JObject joResult = JObject.Parse(response);
                if (joResult["code"].ToString() == "00")
                {
                    pr.Stt = Enum_PayStatuss.支付成功;
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", joResult["msg"].ToString().Replace("&","")));
                    body.Add(new XElement("order_id", refund_id));
                    // Here pay_nd is the refund's own transaction id from the reply, not the
                    // original pay_nd argument.
                    body.Add(new XElement("pay_nd", joResult["txnInfo"][0]["txnId"].ToString()));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", joResult["txnInfo"][0]["payAmount"].ToString()));
                    body.Add(new XElement("pay_info", "西亚和美支付_退款"));
                    body.Add(new XElement("payment",GetPayment(auth_type)));
                }
                else
                {
                    //退款失败
                    pr.Stt = Enum_PayStatuss.进入异常;
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + joResult["msg"].ToString().Replace("&","") +  ",支付状态：" + joResult["code"].ToString() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", "退款失败："+ xml.ToString());
                }
            }
            catch (Exception ex)
            {
                pr.Stt = Enum_PayStatuss.进入异常;
                // As in Inquire, the exception message is escaped before it goes into the parsed
                // XML text.
                xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PRIVONEXPay", "退款异常:" + xml.ToString());
            }
            XmlDocument xDoEnd = new XmlDocument();
            xDoEnd.LoadXml(xml.ToString());
            return xDoEnd;
        }

        /// <summary>
        /// Maps a pay-type code to a display name, prefixed with "jaltato" unless isacronym asks
        /// for short names.
        /// </summary>
        private string GetPayment(string pay_Type)
        {
            // Starts empty, so the prefix is added only when the branch below selects it.
            string payment = "";
            // The constructor turns a missing or empty setting into "0", so both give the prefixed
            // name; any other value, such as "1", gives the bare name.
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                payment = "jaltato";
            }
            // With isacronym "0" and pay_Type "002" the result is "jaltato支付宝"; with isacronym "1"
            // it is "支付宝".
            switch (pay_Type)
            {
                case "002":
                    payment = payment + "支付宝";
                    break;

                case "001":
                    payment = payment + "微信";
                    break;

                case "003":
                    payment = payment + "翼支付";
                    break;

                case "004":
                    payment = payment + "京东支付";
                    break;

                case "005":
                    payment = payment + "云闪付";
                    break;

                case "006":
                    payment = payment + "QQ钱包";
                    break;

                case "007":
                    payment = payment + "提货卡";
                    break;

                case "008":
                    payment = payment + "联通券支付";
                    break;

                case "009":
                    payment = payment + "联通沃支付";
                    break;

                case "010":
                    payment = payment + "龙支付";
                    break;

                case "011":
                    payment = payment + "华西一卡通";
                    break;

                case "013":
                    payment = payment + "预付卡";
                    break;

                case "045":
                    payment = payment + "京东或云闪付";
                    break;
                case "000":
                    payment = payment + "未指定";
                    break;
                // The default assigns instead of appending, so an unlisted code such as "012", or
                // a null pay_Type, returns "其他" with no prefix in either style.
                default:
                    payment = "其他";
                    break;
            }
            return payment;
        }
    }
}
