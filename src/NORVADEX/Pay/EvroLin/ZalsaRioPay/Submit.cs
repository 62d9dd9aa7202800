/*
 * Sends scan-code payment, order-query, refund and refund-query requests to a remote payment
 * gateway for one store, and turns each outcome into a WU_ROOT XmlDocument for the caller. The
 * constructor loads merchant settings from an encrypted file, and can replace them with the entry
 * for one store. Each request method builds a nested dictionary (header fields, with the body
 * under bizContent, all under a Data key) and sends it through HttpPost. Pay hands off to Inquire
 * polling when the answer is undecided, and Refund hands off to RefundInquire polling once a
 * refund is accepted. Success documents put a RETURN_DATA element under BODY; failure documents
 * put TYPE, CODE, TITLE and MESSAGE under HEAD and leave BODY empty.
 */
using ZalsaRio;
using ZalsaRio.common.util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Utils;
using NORVADEX.Pay.EvroLin.ZalsaRioPay.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.ZalsaRioPay
{
    /// <summary>
    /// Holds one store's gateway settings. Only the constructor sets the fields; every other method
    /// reads them and never changes them, so one instance can serve repeated calls for the same
    /// store.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Comes from the isacronym element, trimmed, or "0" when the element is missing or empty.
        /// A whitespace-only value is not empty, so it trims to "" rather than becoming "0".
        /// GetPayType reads this field.
        /// </summary>
        private string isacronym { get; set; }
        /// <summary>
        /// Base address handed to OpenApiClient. Each method supplies only a relative path, such as
        /// /V1/uaps/unified-order. The store entry in CodeRelation never replaces it.
        /// </summary>
        private string url { get; set; }
        /// <summary>
        /// Sent as both mchtNo and platform in every request header.
        /// </summary>
        private string mchtNo { get; set; }
        /// <summary>
        /// AppId and the four key fields below are passed unchanged to OpenApiClient on each
        /// HttpPost. When a matching CodeRelation entry exists, its values replace the top-level
        /// ones.
        /// </summary>
        private string AppId { get; set; }
        private string signKey { get; set; }
        private string verifyKey { get; set; }
        private string encryptKey { get; set; }
        private string encryptIV { get; set; }



        /// <summary>
        /// recorgan picks the store entry in CodeRelation, and filename names the encrypted
        /// settings file. Every failure leaves the constructor as a wrapped Exception.
        /// </summary>
        public Submit(string recorgan, string filename)
        {
            XElement xmlinfo = null;
            
            try
            {
                // The file is read through FileEncrypt.DecryptFile, with the value from
                // Common.GetSystemInfo.GetMacAddress() as the key argument. If it returns null, no
                // setting is read and no error is raised here, so all fields stay null.
                xmlinfo = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xmlinfo != null)
                {
                    // Example: an isacronym element holding " 1 " gives "1", and an absent element
                    // gives "0".
                    isacronym=xmlinfo.Element("isacronym")==null|| string.IsNullOrEmpty(xmlinfo.Element("isacronym").Value)? "0":xmlinfo.Element("isacronym").Value.Trim();

                    url = xmlinfo.Element("url")?.Value;
                    mchtNo = xmlinfo.Element("mchtNo")?.Value;
                    AppId= xmlinfo.Element("AppId")?.Value;
                    signKey= xmlinfo.Element("signKey")?.Value;
                    verifyKey= xmlinfo.Element("verifyKey")?.Value;   
                    encryptKey= xmlinfo.Element("encryptKey")?.Value;
                    encryptIV= xmlinfo.Element("encryptIV")?.Value;                 
                    // CodeRelation holds a JSON array of per-store entries. When it is present and
                    // non-empty, it overrides the merchant fields, so one file can hold the
                    // settings for several stores.
                    var codeRelation = xmlinfo.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(codeRelation))
                    {
                        var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeRelation>>(codeRelation);
                        // The match on Code is exact and case-sensitive. If several entries share
                        // a Code, the first one in the array wins.
                        var _model= list.FirstOrDefault(x => x.Code==recorgan);
                        if (_model == null) 
                        {
                            // The catch below catches this exception and wraps it again, so
                            // callers see this text after the generic loading prefix.
                            throw new Exception("前置机未找到当前门店 "+ recorgan + " 的商户配置信息,请检查支付配置");
                        }
                        // Only these six fields come from the store entry; url and isacronym keep
                        // the values from the top level of the file.
                        mchtNo = _model.mchtNo;
                        AppId = _model.AppId;
                        signKey = _model.signKey;
                        verifyKey = _model.verifyKey;
                        encryptKey = _model.encryptKey;
                        encryptIV = _model.encryptIV;
                    }
                }
       
            }
            catch (Exception ex)
            {
                // Every failure, including bad JSON in CodeRelation, becomes a plain Exception.
                // Its message joins the outer message with the first inner message, if there is
                // one.
                throw new Exception("加载配置出错,请检查"+ex.Message+ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Builds the value for the mac header field from the first network interface that reports
        /// Up.
        /// </summary>
        private string macAddress()
        {
            try
            {
                string strs = "";
                System.Net.NetworkInformation.NetworkInterface[] fNetworkInterfaceArray = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                foreach (System.Net.NetworkInformation.NetworkInterface interfaces in fNetworkInterfaceArray)
                {
                    if (interfaces.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                    {
                        // The loop stops at the first interface that is Up, so the order of
                        // GetAllNetworkInterfaces decides which address is used.
                        strs = (interfaces.GetPhysicalAddress()).ToString();
                        break;
                    }
                }
                // Each Insert index is three past the previous one, which skips the colon just
                // added, so twelve characters become six pairs joined by five colons. If no
                // interface is Up, strs is empty, Insert at index 2 throws, and the catch returns
                // an empty string. The same happens with any address shorter than ten characters.
                strs = strs.Insert(2, ":").Insert(5, ":").Insert(8, ":").Insert(11, ":").Insert(14, ":");
                return strs;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// money and the amounts sent are in cents. Sends one unified-order request and maps the
        /// answer in one of three ways: paid gives a success document, undecided hands off to
        /// Inquire polling, and anything else gives a failure document.
        /// </summary>
        public XmlDocument Pay(string auth_type, String order_id, String subject, int money,
          decimal discountableMoney, string auth_code, String rec_organ, String rec_device, String rec_man, String goods_info,
          ref PayRecord.PayRecord pr)
        {
            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"" +
                                           " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", RETURN_DATA));
            var result = "";
            try
            {
                var codeTypeOrpayType = "";
                // Any auth_type other than these four codes leaves bizType as an empty string, and
                // the request is still sent.
                switch (auth_type)
                {
                    case "001":
                        codeTypeOrpayType = "WX_SCAN";
                        break;
                    case "002":
                        codeTypeOrpayType = "ALI_SCAN";
                        break;
                    case "005":
                        codeTypeOrpayType = "UN_SCAN";
                        break;
                    case "015":
                        codeTypeOrpayType = "DCEP_ICBC_SCAN";
                        break;
                }

                //报文头参数
                Dictionary<string, object> HeaderBase = new Dictionary<string, object>();
                // order_id serves both as businessSeqNo and as the body's tradeNo; Inquire later
                // looks the order up by that tradeNo.
                HeaderBase.Add("businessSeqNo", order_id);//商户系统请求系列号
                HeaderBase.Add("version", "1.0");//版本
                HeaderBase.Add("mchtNo", mchtNo);//商户号
                HeaderBase.Add("clientDate", DateTime.Now.ToString("yyyyMMdd"));//商户系统交易日期
                HeaderBase.Add("clientTime", DateTime.Now.ToString("HHmmss"));//商户系统交易时间
                HeaderBase.Add("platform", mchtNo);//平台编码
                HeaderBase.Add("sceneId", "00");//场景编码
                HeaderBase.Add("txnType", "BG0006");//交易代码
                HeaderBase.Add("requestIp", Common.IPHelper.getIPAddrPubic());//ip地址
                HeaderBase.Add("mac", macAddress());//MAC地址

                //报文体参数
                Dictionary<string, object> BodyBase = new Dictionary<string, object>();
                BodyBase.Add("bizType", codeTypeOrpayType);//交易类型
                BodyBase.Add("currency", "CNY");//币种
                // Converts cents to yuan: money 1234 gives "12.34" here as a string.
                // orderMode.amount below carries the same 12.34 as a decimal, which the JSON
                // serializer writes as a number rather than a string.
                BodyBase.Add("orderAmount", (Convert.ToDecimal(money) / 100).ToString());//交易金额
                BodyBase.Add("tradeNo", order_id);//交易流水号
                BodyBase.Add("tradeType", "WEB");//渠道类型
                BodyBase.Add("tradeTime", System.DateTime.Now.ToString("yyyyMMddHHmmss"));//交易订单时间

                List<Dictionary<string, object>> orderModeList = new List<Dictionary<string, object>>();//联机交易模式
                Dictionary<string, object> orderMode = new Dictionary<string, object>();
                orderMode.Add("type", "TRANS");//交易类型
                orderMode.Add("amount", Convert.ToDecimal(money) / 100);//交易金额
                orderMode.Add("payMethod", "ScanCode");//支付方式
                orderMode.Add("deviceInfo", "WEB");//设备类型
                orderMode.Add("authCode", auth_code);//授权码

                orderModeList.Add(orderMode);
                BodyBase.Add("orderMode", orderModeList);

                // The body is nested inside the header dictionary, and headDic wraps both under
                // Data. The response models are read through the same Data level.
                HeaderBase.Add("bizContent", BodyBase);//报文体


                Dictionary<string, object> headDic = new Dictionary<string, object>();
                headDic.Add("Data", HeaderBase);
                // The whole serialized request is logged under order_id, before it is sent.
                NoPay.Submit.Log("ZalsaRioPay", order_id + "======支付请求报文：" + Newtonsoft.Json.JsonConvert.SerializeObject(headDic));
                // HttpPost rethrows WebException, so a network failure lands in the WebException
                // catch below rather than in this branching.
                result = HttpPost("/V1/uaps/unified-order", headDic);
                NoPay.Submit.Log("ZalsaRioPay", order_id + "======支付响应报文：" + result);
                ZalsaRioUnifiedResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<ZalsaRioUnifiedResponse>(result);
                // Both tests must hold. A RetCode of "00000000" with any status other than PAYED
                // or UNPAY falls through to the failure branch.
                if (response?.Data?.RetCode == "00000000" && response?.Data?.bizContent?.orderStatus == "PAYED")
                {
                    xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"" +
                                        " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>" +
                                        "</WU_ROOT>");
                    RETURN_DATA = new XElement("RETURN_DATA");
                    xd.Root.Add(new XElement("BODY", RETURN_DATA));

                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("return_msg", ""));
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    RETURN_DATA.Add(new XElement("pay_nd", response?.Data?.bizContent?.orderNo));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    // This is the caller's cents value, whereas Inquire reports the gateway's
                    // amount field instead.
                    RETURN_DATA.Add(new XElement("money", money));
                    RETURN_DATA.Add(new XElement("pay_info", "长沙银行_支付"));
                    // The payment element holds whatever GetPayType gives for the configured
                    // isacronym.
                    RETURN_DATA.Add(new XElement("payment", GetPayType()));
                }
                else if ((response?.Data?.RetCode == "00000000" && response?.Data?.bizContent?.orderStatus == "UNPAY") ||
                   response?.Data?.RetCode == "BCSOPEN-X00002001" ||
                   response?.Data?.RetCode == "BCSOPEN-X00000003" ||
                   response?.Data?.RetCode == "BCSOPEN-X00000005" ||
                    response?.Data?.RetCode == "BCSOPEN-X00000006")
                {
                    // An UNPAY status, or any of the four listed RetCodes, counts as undecided.
                    // Inquire runs with isFor true, so it polls up to the configured count, and
                    // its document becomes the result of Pay.
                    return Inquire(order_id, response?.Data?.bizContent?.orderNo, auth_type, "", true);
                }
                else
                {
                    // MESSAGE takes RetCode and RetMsg. An empty result deserializes to null,
                    // which leaves both blank after the prefix.
                    xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                        + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                        + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:"
                        + response?.Data?.RetCode + "；"+ response?.Data?.RetMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException webe)
            {
                // A network failure is not reported as a payment failure. The order is looked up
                // by polling Inquire, with an empty pay_nd, and that outcome is returned.
                NoPay.Submit.Log("YYPayRSA_Echase", order_id + "======客户端网络异常：" + webe.Message + webe.InnerException?.Message);
                QueryRecord bps = new QueryRecord();
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception e)
            {
                // Escape turns markup characters in the exception text into entities, so
                // XDocument.Parse accepts the literal. result is appended so that the gateway's
                // raw answer, if any arrived, shows in the message.
                xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                    + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                    + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>"
                    + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            // The return type is XmlDocument, so the LINQ to XML tree is serialized to text and
            // reloaded.
            XmlDocument ro = new XmlDocument();
            ro.LoadXml(xd.ToString());
            return ro;
        }

        /// <summary>
        /// Queries the order state by order_id. With isFor false it makes one query; with isFor
        /// true it repeats until it gets PAYED or FAIL, or until the attempts run out.
        /// </summary>
        public XmlDocument Inquire(String order_id, string pay_nd, string auth_type, String rec_organ, bool isFor = false)
        {
            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                                                    + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                                                    + "/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", RETURN_DATA));
            var result = "";
            try
            {
                int n = 1;//默认查询一次，轮询时按配置次数
                if (isFor)
                {

                    string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // Example: with LMPollingTimes unset, n is 45. With a 2-second sleep after
                    // each undecided answer, polling lasts about 90 seconds plus request time. A
                    // non-numeric setting makes Convert throw, and the general catch reports it as
                    // an internal error.
                    n = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }
                while (n > 0)
                {
                    //报文头参数
                    Dictionary<string, object> HeaderBase = new Dictionary<string, object>();
                    HeaderBase.Add("businessSeqNo", order_id);//商户系统请求系列号
                    HeaderBase.Add("version", "1.0");//版本
                    HeaderBase.Add("mchtNo", mchtNo);//商户号
                    HeaderBase.Add("clientDate", DateTime.Now.ToString("yyyyMMdd"));//商户系统交易日期
                    HeaderBase.Add("clientTime", DateTime.Now.ToString("HHmmss"));//商户系统交易时间
                    HeaderBase.Add("platform", mchtNo);//平台编码
                    HeaderBase.Add("sceneId", "00");//场景编码
                    HeaderBase.Add("txnType", "BG0006");//交易代码
                    HeaderBase.Add("requestIp", Common.IPHelper.getIPAddrPubic());//ip地址
                    HeaderBase.Add("mac", (macAddress()));//MAC地址

                    //报文体参数
                    Dictionary<string, object> BodyBase = new Dictionary<string, object>();
                    // The query body carries only tradeNo, which is the order_id that Pay sent.
                    BodyBase.Add("tradeNo", order_id);//交易流水号

                    HeaderBase.Add("bizContent", BodyBase);//报文体

                    Dictionary<string, object> headDic = new Dictionary<string, object>();
                    headDic.Add("Data", HeaderBase);
                    NoPay.Submit.Log("ZalsaRioPay", order_id + "======查询请求报文：" + Newtonsoft.Json.JsonConvert.SerializeObject(headDic));
                    result = HttpPost("/V1/uaps/order-state/query", headDic);
                    NoPay.Submit.Log("ZalsaRioPay", order_id + "======查询响应报文：" + result);
                    ZalsaRioQueryResponse zalsaRioQueryResponse = JsonConvert.DeserializeObject<ZalsaRioQueryResponse>(result);
                    // A PAYED status is final: the success document is built and polling stops.
                    if (zalsaRioQueryResponse?.Data?.RetCode == "00000000")
                    {
                        if (zalsaRioQueryResponse?.Data?.bizContent?.orderStatus == "PAYED")
                        {
                            xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                                                           + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                                                           + "/></WU_ROOT>");
                            RETURN_DATA = new XElement("RETURN_DATA");
                            xd.Root.Add(new XElement("BODY", RETURN_DATA));
                            RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                            RETURN_DATA.Add(new XElement("return_msg", ""));
                            RETURN_DATA.Add(new XElement("order_id", order_id));
                            RETURN_DATA.Add(new XElement("pay_nd", zalsaRioQueryResponse?.Data?.bizContent?.orderNo));
                            RETURN_DATA.Add(new XElement("money_type","CNY"));
                            // money is the amount the gateway reports for the order, in whatever
                            // form it returns it; the caller's cents value is not used here.
                            RETURN_DATA.Add(new XElement("money", zalsaRioQueryResponse?.Data?.bizContent?.amount));
                            RETURN_DATA.Add(new XElement("pay_info", "长沙银行_查询"));
                            RETURN_DATA.Add(new XElement("payment", GetPayType()));
                            n = -1;
                            // break leaves the loop with this success document as the result.
                            break;
                        }
                    }
                    if (zalsaRioQueryResponse?.Data?.RetCode == "00000000")
                    {
                        // A FAIL status is also final: it stops polling at once with a failure
                        // document carrying RetCode and RetMsg.
                        if (zalsaRioQueryResponse?.Data?.bizContent?.orderStatus == "FAIL")
                        {
                            xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                                                      + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                                                      + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE>"
                                                      + "<MESSAGE>查询失败:"
                                                      + zalsaRioQueryResponse?.Data?.RetCode + "；"
                                                      + zalsaRioQueryResponse?.Data?.RetMsg
                                                      + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            n = -1;
                            break;
                        }
                    }
                    // Any other answer, including a non-zero RetCode, uses up one attempt and
                    // stores a closed-trade failure document. If the attempts run out, the caller
                    // gets that document; a later PAYED or FAIL replaces it.
                    n--;
                    xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                                                   + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                                                   + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE>"
                                                   + "<MESSAGE>查询失败:"
                                                   + zalsaRioQueryResponse?.Data?.RetCode + ";"
                                                   + zalsaRioQueryResponse?.Data?.RetMsg
                                                   + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    // The wait comes after each undecided answer, before the next query.
                    System.Threading.Thread.Sleep(2 * 1000);
                }

            }
            catch (WebException webe)
            {
                // Unlike in Pay, a network error here ends polling at once and is reported in the
                // returned document.
                xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                    + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                    + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>"
                    + System.Security.SecurityElement.Escape(webe.Message + webe.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {

                xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                    + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                    + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE>"
                    + "<MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument ro = new XmlDocument();
            ro.LoadXml(xd.ToString());
            return ro;
        }

        /// <summary>
        /// refund_fee is in cents. The request names the original order by order_id and the refund
        /// by refund_id.
        /// </summary>
        public XmlDocument Refund(string refund_id, String order_id, string pay_nd,
            int money, int refund_fee, string auth_type, String rec_organ, String rec_device, String rec_man, String reason)
        {
            XmlDocument ro = new XmlDocument();
            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                                                   + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                                                   + "/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", RETURN_DATA));
            var result = "";
            try
            {
                // When Common.RefundCache.GetRefundRedis returns true for this refund, no refund
                // request is sent, and the result comes from polling RefundInquire.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                   // The amount reaches RefundInquire already in yuan: refund_fee 250 becomes
                   // "2.5", and RefundInquire places that string in money.
                   return RefundInquire(refund_id, order_id, auth_type, "", (Convert.ToDecimal(refund_fee) / 100).ToString());
                }

                //报文头参数
                Dictionary<string, object> HeaderBase = new Dictionary<string, object>();
                // refund_id, not order_id, is the header sequence number here. It is also the
                // eRefundSn that RefundInquire later looks up.
                HeaderBase.Add("businessSeqNo", refund_id);//商户系统请求系列号
                HeaderBase.Add("version", "1.0");//版本
                HeaderBase.Add("mchtNo", mchtNo);//商户号
                HeaderBase.Add("clientDate", DateTime.Now.ToString("yyyyMMdd"));//商户系统交易日期
                HeaderBase.Add("clientTime", DateTime.Now.ToString("HHmmss"));//商户系统交易时间
                HeaderBase.Add("platform", mchtNo);//平台编码
                HeaderBase.Add("sceneId", "00");//场景编码
                HeaderBase.Add("txnType", "BG0006");//交易代码
                HeaderBase.Add("requestIp", Common.IPHelper.getIPAddrPubic());//ip地址
                HeaderBase.Add("mac", (macAddress()));//MAC地址

                //报文体参数
                Dictionary<string, object> BodyBase = new Dictionary<string, object>();
                BodyBase.Add("oTradeNo", order_id);//原交易流水号
                // Uses the same cents-to-yuan conversion as the path above, so the amount sent and
                // the amount later reported match.
                BodyBase.Add("amount", (Convert.ToDecimal(refund_fee) / 100).ToString());//交易金额
                BodyBase.Add("refundFundingMethod", "2");//退款出款方式标识
                BodyBase.Add("eRefundSn", refund_id);//商户退款交易流水号
                BodyBase.Add("cancelReason", "");//退款原因

                HeaderBase.Add("bizContent", BodyBase);//报文体
                Dictionary<string, object> headDic = new Dictionary<string, object>();
                headDic.Add("Data", HeaderBase);
                NoPay.Submit.Log("ZalsaRioPay", order_id + "======退款请求报文：" + Newtonsoft.Json.JsonConvert.SerializeObject(headDic));
                result = HttpPost("/V1/uaps/order-refund", headDic);
                NoPay.Submit.Log("ZalsaRioPay", order_id + "======退款响应报文：" + result);

                ZalsaRioRefundResponse response = JsonConvert.DeserializeObject<ZalsaRioRefundResponse>(result);
                // A matching RetCode only means the refund was accepted. RefundInquire then polls
                // for its final state, and its document is returned.
                if (response?.Data?.RetCode == "00000000")
                {
                    return RefundInquire(refund_id, order_id, auth_type, "",(Convert.ToDecimal(refund_fee)/100).ToString());
                }
                else
                {
                    // A rejected refund is not polled; RetCode and RetMsg go straight into the
                    // failure document.
                    xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                   + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                   + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款交易</TITLE><MESSAGE>退款失败:"
                   + response?.Data?.RetCode + "；" + response?.Data?.RetMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException webe)
            {
                // Unlike a payment, a refund that hits a network error is reported as a failure
                // and is not polled.
                xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                    + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                    + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>"
                    + System.Security.SecurityElement.Escape(webe.Message + webe.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {

                xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                    + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                    + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>"
                    + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            // ro was created at the top of the method; it receives the final document only on the
            // paths that do not return early.
            ro.LoadXml(xd.ToString());
            return ro;
        }

        /// <summary>
        /// Polls the refund by refund_id until it gets SUCCESS or FAIL, or the attempts run out.
        /// refund_fee is the yuan string that goes into money on success.
        /// </summary>
        public XmlDocument RefundInquire(String refund_id, string orderNo, string auth_type, String rec_organ, string refund_fee)
        {
            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                                                  + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                                                  + "/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", RETURN_DATA));
            var result = "";
            try
            {
                string RFDLMPollingTimes = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
                // Example: with RFDLMPollingTimes unset, n is 45, and the 1-second sleep gives
                // about 45 seconds of polling plus request time. A non-numeric setting throws into
                // the general catch.
                int n = Convert.ToInt32(string.IsNullOrEmpty(RFDLMPollingTimes) ? "45" : RFDLMPollingTimes);
                while (n > 0)
                {
                    // The sleep comes before each query, so even the first lookup waits one second
                    // after the refund was submitted.
                    System.Threading.Thread.Sleep(1 * 1000);

                    //报文头参数
                    Dictionary<string, object> HeaderBase = new Dictionary<string, object>();
                    HeaderBase.Add("businessSeqNo", refund_id);//商户系统请求系列号
                    HeaderBase.Add("version", "1.0");//版本
                    HeaderBase.Add("mchtNo", mchtNo);//商户号
                    HeaderBase.Add("clientDate", DateTime.Now.ToString("yyyyMMdd"));//商户系统交易日期
                    HeaderBase.Add("clientTime", DateTime.Now.ToString("HHmmss"));//商户系统交易时间
                    HeaderBase.Add("platform", mchtNo);//平台编码
                    HeaderBase.Add("sceneId", "00");//场景编码
                    HeaderBase.Add("txnType", "BG0006");//交易代码
                    HeaderBase.Add("requestIp", Common.IPHelper.getIPAddrPubic());//ip地址
                    HeaderBase.Add("mac", (macAddress()));//MAC地址

                    //报文体参数
                    Dictionary<string, object> BodyBase = new Dictionary<string, object>();
                    BodyBase.Add("eRefundSn", refund_id);//商户系统交易流水号
                    HeaderBase.Add("bizContent", BodyBase);//报文体

                    Dictionary<string, object> headDic = new Dictionary<string, object>();
                    headDic.Add("Data", HeaderBase);
                    NoPay.Submit.Log("ZalsaRioPay", refund_id + "======退款查询请求报文：" + Newtonsoft.Json.JsonConvert.SerializeObject(headDic));
                    result = HttpPost("/V1/uaps/refund-order/query", headDic);
                    NoPay.Submit.Log("ZalsaRioPay", refund_id + "======退款查询响应报文：" + result);
                    ZalsaRioRefundQueryResponse zalsaRioQueryResponse = JsonConvert.DeserializeObject<ZalsaRioRefundQueryResponse>(result);
                    if (zalsaRioQueryResponse?.Data?.RetCode == "00000000")
                    {
                        if (zalsaRioQueryResponse?.Data?.bizContent?.orderStatus == "SUCCESS")
                        {
                            xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                                                           + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                                                           + "/></WU_ROOT>");
                            RETURN_DATA = new XElement("RETURN_DATA");
                            xd.Root.Add(new XElement("BODY", RETURN_DATA));
                            RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                            RETURN_DATA.Add(new XElement("return_msg", ""));
                            // order_id here holds refund_id, and pay_nd holds the original order's
                            // number as the gateway returns it.
                            RETURN_DATA.Add(new XElement("order_id", refund_id));
                            RETURN_DATA.Add(new XElement("pay_nd", zalsaRioQueryResponse?.Data?.bizContent?.oOrderNo));
                            RETURN_DATA.Add(new XElement("money_type", "CNY"));
                            RETURN_DATA.Add(new XElement("money", refund_fee));
                            RETURN_DATA.Add(new XElement("pay_info", "长沙银行_退款查询"));
                            RETURN_DATA.Add(new XElement("payment", GetPayType()));
                            n = -1;
                            // Setting n to -1 makes the while test fail, so continue ends the loop
                            // with this document kept.
                            continue;
                        }
                    }
                    if (zalsaRioQueryResponse?.Data?.RetCode == "00000000")
                    {
                        if (zalsaRioQueryResponse?.Data?.bizContent?.orderStatus == "FAIL")
                        {
                            xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                                                      + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                                                      + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE>"
                                                      + "<MESSAGE>查询失败:"
                                                      + zalsaRioQueryResponse?.Data?.RetCode + "；"
                                                      + zalsaRioQueryResponse?.Data?.RetMsg
                                                      + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            n = -1;
                            // Same exit as for SUCCESS, but the failure document is kept instead.
                            continue;
                        }
                    }
                    // Any other answer uses up one attempt, and the closed-trade failure document
                    // becomes the result if no later SUCCESS or FAIL arrives.
                    n--;
                    xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                                                   + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                                                   + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE>"
                                                   + "<MESSAGE>查询失败:"
                                                   + zalsaRioQueryResponse?.Data?.RetCode + ";"
                                                   + zalsaRioQueryResponse?.Data?.RetMsg
                                                   + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException webe)
            {
                xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                    + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                    + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>"
                    + System.Security.SecurityElement.Escape(webe.Message + webe.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {

                xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                    + " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                    + "><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询内部错误</TITLE>"
                    + "<MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument ro = new XmlDocument();
            ro.LoadXml(xd.ToString());
            return ro;
        }
        public XmlDocument Cancel(String order_id, String rec_organ, String rec_device, String rec_man, String pay_nd, string cancel_Id, int money)
        {
            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                                                    + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
                                                    + "/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", RETURN_DATA));

            XmlDocument ro = new XmlDocument();
            ro.LoadXml(xd.ToString());
            return ro;
        }

        /// <summary>
        /// Every request goes through here. Url is the relative path, and dataObjDic is the
        /// Data-wrapped dictionary that is posted.
        /// </summary>
        public string HttpPost(string Url,object dataObjDic)
        {
            try
            {
                // A new client is built on each call from the configured url, keys and AppId, so
                // the settings loaded by the constructor apply to every request.
                OpenApiClient oClient = new OpenApiClient(url, signKey, verifyKey, encryptKey, encryptIV, AppId);
                LinkedHashMap<string, string> header = new LinkedHashMap<string, string>();
                // The same fixed header entry goes with every request.
                header["x-aob-bankID"] = "BCS";
                return oClient.Post<object>(Url, "null", dataObjDic, header).ToString();
            }
            catch (WebException)
            {
                // Rethrown so that each caller's WebException branch can handle network failures:
                // Pay turns them into polling, and the other methods report them.
                throw;
            }
            catch (Exception ex)
            {
                // Other errors come back as text in place of a response. Callers deserialize it as
                // if it were a response, and text that isn't JSON makes the deserializer throw
                // into their general catch, where result shows the text.
                return ex.Message;
            }
        }

        /// <summary>
        /// isacronym "1" maps to a fixed label; any other value, "0" by default, is returned as it
        /// stands and becomes the payment element.
        /// </summary>
        private string GetPayType()
        {
            if (isacronym == "1")
            {
                return "长沙银行";
            }
            return isacronym;
        }

    }
}
