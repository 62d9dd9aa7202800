/*
 * Sends a merchant-scanned payment, payment query, refund and refund query to one HTTP JSON
 * gateway, and turns each answer into an XmlDocument with a WU_ROOT/HEAD/BODY shape. The
 * constructor loads the merchant identity, gateway base URL and RSA public key from an encrypted
 * config file, and every request method reads those fields. Each request is a parameter dictionary
 * that createSign signs; the sign is then added, and the dictionary is serialized and posted. Pay
 * hands pending or network-failed payments to Inquire for polling. Refund hands pending refunds,
 * and refunds found in RefundCache, to RefundInquire.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text;
using System.Configuration;
using System.Collections.Generic;
using NORVADEX.Pay.EvroLin.PayRecord;
using Utils;
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Threading;

namespace NORVADEX.Pay.EvroLin.YYPay
{
    /// <summary>
    /// A success result has an empty HEAD and BODY/RETURN_DATA with return_code SUCCESS. A failure
    /// result has a HEAD holding TYPE REMOTEACCESS, CODE 200, a TITLE and a MESSAGE, and an empty
    /// BODY. The config fields are set only in the constructor and read by every request method.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Chooses how GetPayType labels the payment method. The constructor defaults it to "0"
        /// when the element is missing or empty.
        /// </summary>
        private string isacronym { get; set; }
        private string custLogin { get; set; }
        private string custId { get; set; }
        private string agetId { get; set; }
        /// <summary>
        /// Base64-encoded RSA public key. EncryptByRSABypublickey parses it as key data, and
        /// createSign uses it to encrypt the parameter digest.
        /// </summary>
        private string Key { get; set; }
        /// <summary>
        /// Gateway base address. Endpoint paths such as "yyfsevr/order/refund" are appended
        /// directly, so the value must end with a slash.
        /// </summary>
        private string url { get; set; }
        /// <summary>
        /// recorgan is the store code used to pick the per-store merchant identity when the config
        /// holds a CodeRelation list.
        /// </summary>
        public Submit(string recorgan, string filename)
        {
            XElement root = null;
            try
            {
                // The config file is decrypted with the local MAC address as the key material, so
                // a file made on another machine is not expected to load here. If root comes back
                // null, every field stays null and the first request fails.
                root = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (root != null)
                {
                    custLogin = root.Element("custLogin")?.Value;
                    // The null check comes before .Value, so a missing element yields "0" instead
                    // of a NullReferenceException.
                    isacronym = (root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value)) ? "0" : root.Element("isacronym").Value.Trim();
                    custId = root.Element("custId")?.Value;
                    agetId = root.Element("agetId")?.Value;
                    url = root.Element("url")?.Value;
                    Key = root.Element("Key")?.Value;
                    //多门店关系号，多门店时公司支付宝账号和微信账号必须不同，设置该字段来明确交易归属
                    string CodeRelation = root.Element("CodeRelation")?.Value.Trim();
                    // With CodeRelation present, its entry overrides custId and custLogin from the
                    // plain elements. agetId, url and Key stay shared across all stores.
                    if (!string.IsNullOrEmpty(CodeRelation))
                    {
                        var CodeRelationList = JsonConvert.DeserializeObject<List<CodeRelation>>(CodeRelation);
                        // The match is exact on Code. If two entries share a code, the first one
                        // wins. If none match, an exception is thrown, and the catch below wraps
                        // it with the config-load message.
                        CodeRelation relation = CodeRelationList.FirstOrDefault(x => x.Code == recorgan);
                        if (relation == null)
                        {
                            throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }
                        custId = relation.CustId;
                        custLogin = relation.CustLogin;
                    }
                }
            }
            catch (Exception ex) { throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message); }
        }

        /// <summary>
        /// Money goes to the gateway as the integer's string, used for both txamt and txamtOrder. A
        /// "000000" code builds a success document. A "222222" code returns the result of Inquire's
        /// polling. A WebException also defers to Inquire, because the payment may have reached the
        /// gateway. Any other code, or an exception, yields an error document.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            XDocument xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement bodyNode = new XElement("RETURN_DATA");
            xmlDoc.Root.Add(new XElement("BODY", bodyNode));
            string responseData = "";

            try
            {
                Dictionary<string, string> param = new Dictionary<string, string>();

                param.Add("access", "3");
                param.Add("agetId", agetId);
                param.Add("custId", custId);
                param.Add("driveNo", rec_device);
                param.Add("tradingIp", IPHelper.getIPAddrPubic());
                param.Add("custLogin", custLogin);
                param.Add("type", "C");
                param.Add("txamt", money.ToString());
                param.Add("txamtOrder", money.ToString());
                param.Add("code", auth_code);
                param.Add("orderNo", order_id);
                // Local time in yyyyMMddHHmmss form, for example 20240101093005. It is part of the
                // signed string, so the signature differs every second.
                param.Add("timeStamp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                param.Add("version", "1.0.0");

                // The signature is computed over every parameter added so far. The sign key itself
                // is added afterwards, so it is not part of the signed text.
                string signMsg = createSign(Key, param);

                param.Add("sign", signMsg);

                string RequestData = JsonConvert.SerializeObject(param);
                NoPay.Submit.Log("YYPay", order_id + "======支付请求报文：" + RequestData);

                // The parameter dictionary is passed along with the JSON body.
                responseData = HttpHelper.HttpPost(url + "yyfsevr/order/scanByMerchant", RequestData, param);
                NoPay.Submit.Log("YYPay", order_id + "======支付响应报文：" + responseData);

                JObject Response = JObject.Parse(responseData);

                // A success response is read from data.torderNo, the gateway's order number, which
                // is returned as pay_nd. A null data gives an empty pay_nd.
                if (Response["code"] != null && Response["code"].ToString() == "000000")
                {
                    string tOrderNo = Response["data"] == null ? "" : Response["data"]["torderNo"].ToString();
                    xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    bodyNode = new XElement("RETURN_DATA");
                    xmlDoc.Root.Add(new XElement("BODY", bodyNode));
                    bodyNode.Add(new XElement("return_code", "SUCCESS"));
                    bodyNode.Add(new XElement("return_msg", ""));
                    bodyNode.Add(new XElement("order_id", order_id)); //订单号
                    bodyNode.Add(new XElement("pay_nd", tOrderNo));
                    bodyNode.Add(new XElement("money_type", "CNY")); //标价币种CNY：人民币
                    bodyNode.Add(new XElement("money", money)); //标价金额
                    bodyNode.Add(new XElement("pay_info", "邮驿付")); //商品描述
                    bodyNode.Add(new XElement("payment", GetPayType(auth_type))); //支付产品类型
                }
                else if (Response["code"] != null && Response["code"].ToString() == "222222")
                {
                    string tOrderNo = Response["data"] == null ? "" : Response["data"]["torderNo"].ToString();
                    // isFor true makes Inquire poll repeatedly instead of querying once. The
                    // gateway order number read here is passed as pay_nd.
                    return Inquire(order_id, tOrderNo, auth_type, "", true);//待支付需要查询
                }
                else
                {
                    // The failure message is built from the gateway's msg and escaped so that
                    // characters such as < or & cannot break XDocument.Parse. When code is missing
                    // entirely, the next line replaces it with a fixed message.
                    xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,错误信息:" + EscapeXml(Response["msg"].ToString()) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    if (Response["code"] == null)
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,错误信息:未获取到三方支付信息</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // A network failure leaves the payment outcome unknown, so the polling query
                // decides the result instead of reporting an error.
                NoPay.Submit.Log("YYPayRSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                QueryRecord qr = new QueryRecord();
                return Inquire(order_id, "", auth_type, "", true); //支付结果需要查询
            }
            catch (Exception ex)
            {
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + EscapeXml(ex.Message + ex.InnerException?.Message + responseData) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            // The document is built with LINQ to XML and reloaded as an XmlDocument, which is the
            // type every public method returns.
            XmlDocument lmDoc = new XmlDocument();
            lmDoc.LoadXml(xmlDoc.ToString());
            return lmDoc;
        }

        /// <summary>
        /// The query is keyed by the merchant order_id. "000000" means success and ends the loop.
        /// "222222" means still pending: it costs 5 from the budget and waits 1 second. Any other
        /// code, or a missing code, ends the loop with an error. When the budget runs out, the last
        /// pending error document is returned.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement bodyNode = new XElement("RETURN_DATA");
            xmlDoc.Root.Add(new XElement("BODY", bodyNode));
            string responseData = "";

            try
            {
                int num = 1;
                if (isFor)
                {
                    // The LMPollingTimes setting is a budget, not a count of attempts. Each
                    // pending reply subtracts 5, so the default of 45 gives 9 queries about 1
                    // second apart, and 20 would give 4. A non-numeric setting makes Convert
                    // throw, which the generic catch reports.
                    string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                    num = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }
                // Every stopping case sets num to -1 to leave the loop. An exception in any
                // iteration also ends polling and falls to the catch blocks.
                while (num > 0)
                {
                    Dictionary<string, string> param = new Dictionary<string, string>();
                    param.Add("orderNo", order_id);
                    param.Add("agetId", agetId);
                    param.Add("custId", custId);
                    // The timestamp and signature are rebuilt on each pass, so each poll is a
                    // freshly signed request.
                    param.Add("timeStamp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    param.Add("version", "1.0.0");

                    string signMsg = createSign(Key, param);

                    param.Add("sign", signMsg);


                    string RequestData = JsonConvert.SerializeObject(param);
                    NoPay.Submit.Log("YYPay", order_id + "======查询请求报文：" + RequestData);

                    responseData = HttpHelper.HttpPost(url + "yyfsevr/order/tradeQuery", RequestData, param);
                    NoPay.Submit.Log("YYPay", order_id + "======查询响应报文：" + responseData);

                    JObject Response = JObject.Parse(responseData);

                    if (Response["code"] == null)
                    {
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败,错误信息:未获取到三方支付信息</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        num = -1;
                    }
                    else if (Response["code"].ToString() == "000000")
                    {
                        string tOrderNo = Response["data"] == null ? "" : Response["data"]["torderNo"].ToString();
                        if (Response["data"] != null) { string payType = Response["data"]["payWay"].ToString(); }
                        string txamt = Response["data"] == null ? "" : Response["data"]["txamt"].ToString();
                        string payWay = Response["data"] == null ? "" : Response["data"]["payWay"].ToString();
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        bodyNode = new XElement("RETURN_DATA");
                        xmlDoc.Root.Add(new XElement("BODY", bodyNode));
                        bodyNode.Add(new XElement("return_code", "SUCCESS"));
                        bodyNode.Add(new XElement("return_msg", ""));
                        bodyNode.Add(new XElement("order_id", order_id)); //订单号
                        bodyNode.Add(new XElement("pay_nd", tOrderNo));
                        bodyNode.Add(new XElement("money_type", "CNY")); //标价币种CNY：人民币
                        // The amount is the gateway's txamt string as returned, not the amount Pay
                        // requested.
                        bodyNode.Add(new XElement("money", txamt)); //标价金额
                        bodyNode.Add(new XElement("pay_info", "邮驿付")); //商品描述
                        // payWay here is the gateway's own method code, such as "1" or "2", which
                        // GetPayType maps alongside the auth_type codes.
                        bodyNode.Add(new XElement("payment", GetPayType(payWay))); //支付产品类型
                        num = -1;
                    }
                    else if (Response["code"].ToString() == "222222")
                    {
                        // The error document is stored before the sleep, so if the budget runs
                        // out, this pending message is what gets returned.
                        num = num - 5;
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + EscapeXml(Response["code"].ToString() + "; " + Response["msg"].ToString()) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                    {
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + EscapeXml(Response["code"].ToString() + "; " + Response["msg"].ToString()) + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        num = -1;
                    }
                }
            }
            catch (WebException ex)
            {
                // A WebException during polling stops the loop at once, with no retry.
                // responseData still holds the last reply, or the empty string if none arrived.
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + EscapeXml(ex.Message + ex.InnerException?.Message + responseData) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + EscapeXml(ex.Message + ex.InnerException?.Message + responseData) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument lmDoc = new XmlDocument();
            lmDoc.LoadXml(xmlDoc.ToString());
            return lmDoc;
        }

        /// <summary>
        /// A refund is first checked against RefundCache and, when that returns true, is settled by
        /// RefundInquire without posting again. Otherwise it posts one refund. If the gateway
        /// reports the order not found and auth_type is blank or "000", it retries under other
        /// payment tags. orderStatus "4" is success, "5" hands off to RefundInquire polling, and
        /// anything else is a failure.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XmlDocument lmDoc = new XmlDocument();
            XDocument xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement bodyNode = new XElement("RETURN_DATA");
            xmlDoc.Root.Add(new XElement("BODY", bodyNode));
            string responseData = "";

            try
            {
                // Only the cached case passes an empty pay_nd to RefundInquire, which queries by
                // refund_id alone.
                if (RefundCache.GetRefundRedis(refund_id, order_id, pay_nd)) return RefundInquire(refund_id, order_id, "", auth_type, "");

                // auth_type "" and "000" both map to tag "2", so the first attempt for an untyped
                // order uses the same tag as "001".
                string RefundType = GetAuth_Type(auth_type);

                responseData = RefundHttp(refund_id, order_id, pay_nd, money, refund_fee, RefundType, rec_organ, rec_device, rec_man, reason);

                JObject Response = JObject.Parse(responseData);

                if (Response["code"] == null)
                {
                    xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败,错误信息:未获取到三方支付信息</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    lmDoc.LoadXml(xmlDoc.ToString());
                    return lmDoc;
                }

                //未查询到订单，尝试其他类型退款
                if (Response["code"].ToString() == "021000" && Response["msg"].ToString() == "未查询到该订单" && (auth_type == "" || auth_type == "000"))
                {
                    // These are tried in order as tags "1", "9" and "12", after the first
                    // attempt's "2". The loop stops at the first reply whose code or message
                    // differs from the not-found pair. If all three still say not found, the check
                    // below reports that last reply as a failure.
                    string[] auth_types = { "002", "005", "015" };
                    foreach (string item in auth_types)
                    {
                        RefundType = GetAuth_Type(item);

                        responseData = RefundHttp(refund_id, order_id, pay_nd, money, refund_fee, RefundType, rec_organ, rec_device, rec_man, reason);

                        Response = JObject.Parse(responseData);

                        if (Response["code"] == null)
                        {
                            xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败,错误信息:未获取到三方支付信息</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            lmDoc.LoadXml(xmlDoc.ToString());
                            return lmDoc;
                        }

                        // Any other reply, whether success, pending or a different error, is kept
                        // in Response and judged by the common handling below.
                        if (Response["code"].ToString() != "021000") break;

                        if (Response["msg"].ToString() != "未查询到该订单") break;
                    }
                }

                // Reached with either the first reply or the last fallback reply. RefundType then
                // holds the tag of the attempt that produced it.
                if (Response["code"].ToString() != "000000")
                {
                    xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款交易</TITLE><MESSAGE>退款失败:" + EscapeXml(Response["code"].ToString() + "；" + Response["msg"].ToString()) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    string orderStatus = Response["data"] == null ? "" : Response["data"]["orderStatus"].ToString();
                    string orderFlowNo = Response["data"] == null ? "" : Response["data"]["orderFlowNo"].ToString();

                    if (orderStatus == "4")
                    {
                        bodyNode.Add(new XElement("return_code", "SUCCESS"));
                        bodyNode.Add(new XElement("return_msg", ""));
                        bodyNode.Add(new XElement("order_id", order_id));
                        bodyNode.Add(new XElement("pay_nd", orderFlowNo));
                        bodyNode.Add(new XElement("money_type", "CNY")); //标价币种CNY：人民币
                        // The success amount is the requested refund_fee, not an amount read back
                        // from the gateway. pay_nd carries the gateway's orderFlowNo.
                        bodyNode.Add(new XElement("money", refund_fee));
                        bodyNode.Add(new XElement("pay_info", "邮驿付_退款"));
                        // RefundType is a tag from GetAuth_Type such as "2" or "1", which
                        // GetPayType maps in the same switch as the gateway's method codes.
                        bodyNode.Add(new XElement("payment", GetPayType(RefundType)));
                    }
                    else if (orderStatus == "5")
                    {
                        // The refund is still in progress, so the result comes from polling
                        // RefundInquire rather than from this reply.
                        return RefundInquire(refund_id, order_id, orderFlowNo, auth_type, "");//退款处理中需要查询
                    }
                    else
                    {
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + EscapeXml(orderStatus + ";" + Response["msg"].ToString()) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
            }
            catch (WebException ex)
            {
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + EscapeXml(ex.Message + ex.InnerException?.Message + responseData) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + EscapeXml(ex.Message + ex.InnerException?.Message + responseData) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            lmDoc.LoadXml(xmlDoc.ToString());
            return lmDoc;
        }

        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement bodyNode = new XElement("RETURN_DATA");
            xmlDoc.Root.Add(new XElement("BODY", bodyNode));

            XmlDocument lmDoc = new XmlDocument();
            lmDoc.LoadXml(xmlDoc.ToString());
            return lmDoc;
        }

        /// <summary>
        /// Builds, signs, logs and posts one refund request, returning the raw response body
        /// without parsing it. Network errors propagate to the caller's WebException handler.
        /// </summary>
        public string RefundHttp(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The refund's own id is sent as orderNo, and the original payment's gateway number is
            // sent as tOrderNo. RefundInquire later queries by the same refund_id.
            param.Add("orderNo", refund_id);
            param.Add("tOrderNo", pay_nd);
            param.Add("agetId", agetId);
            param.Add("custId", custId);
            param.Add("refundAmount", refund_fee.ToString());
            // auth_type here is already a gateway tag produced by GetAuth_Type, not a raw
            // auth_type code.
            param.Add("tag", auth_type);
            param.Add("timeStamp", DateTime.Now.ToString("yyyyMMddHHmmss"));
            param.Add("version", "1.0.0");

            string signMsg = createSign(Key, param);

            param.Add("sign", signMsg);
            string RequestData = JsonConvert.SerializeObject(param);
            NoPay.Submit.Log("YYPay", order_id + "======退款请求报文：" + RequestData);

            string responseData = HttpHelper.HttpPost(url + "yyfsevr/order/refund", RequestData, param);
            NoPay.Submit.Log("YYPay", order_id + "======退款响应报文：" + responseData);

            return responseData;
        }

        /// <summary>
        /// Polls the refund status by refund_id. orderStatus "4" or "7" is success. orderStatus "5"
        /// or "98", or code "121338", counts as pending and costs 5 from the budget. Anything else
        /// ends the loop with an error. pay_nd and auth_type are not part of the request.
        /// </summary>
        public XmlDocument RefundInquire(string refund_id, string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement bodyNode = new XElement("RETURN_DATA");
            xmlDoc.Root.Add(new XElement("BODY", bodyNode));
            string responseData = "";

            try
            {
                string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                // Same setting as Inquire but a default of 60. Each pending reply subtracts 5, so
                // by default there are 12 queries. Each is preceded by a 2-second sleep, so the
                // longest wait is roughly 24 seconds plus request time.
                int num = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "60" : LMPollingTimes);
                while (num > 0)
                {
                    // The sleep sits at the top of the loop, so even the first query waits 2
                    // seconds, which gives a just-posted refund time to register.
                    Thread.Sleep(2000);

                    Dictionary<string, string> param = new Dictionary<string, string>();
                    param.Add("orderNo", refund_id);
                    param.Add("agetId", agetId);
                    param.Add("custId", custId);

                    param.Add("timeStamp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    param.Add("version", "1.0.0");

                    string signMsg = createSign(Key, param);

                    param.Add("sign", signMsg);
                    string RequestData = JsonConvert.SerializeObject(param);
                    NoPay.Submit.Log("YYPay", order_id + "======退款查询请求报文：" + RequestData);

                    responseData = HttpHelper.HttpPost(url + "yyfsevr/order/refundQuery", RequestData, param);
                    NoPay.Submit.Log("YYPay", order_id + "======退款查询响应报文：" + responseData);


                    JObject Response = JObject.Parse(responseData);
                    if (Response["code"] == null)
                    {
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败,错误信息:未获取到三方支付信息</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        num = -1;
                    }
                    else if (Response["code"].ToString() == "000000")
                    {
                        string orderStatus = Response["data"] == null ? "" : Response["data"]["orderStatus"].ToString();

                        // "4" and "7" are both accepted as a finished refund. The success body has
                        // no payment element, unlike the other success documents.
                        if (orderStatus == "4" || orderStatus == "7")
                        {
                            string orderFlowNo = Response["data"] == null ? "" : Response["data"]["orderFlowNo"].ToString();
                            string txamt = Response["data"] == null ? "" : Response["data"]["refundAmt"].ToString();
                            xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                            bodyNode = new XElement("RETURN_DATA");
                            xmlDoc.Root.Add(new XElement("BODY", bodyNode));
                            bodyNode.Add(new XElement("return_code", "SUCCESS"));
                            bodyNode.Add(new XElement("return_msg", ""));
                            bodyNode.Add(new XElement("order_id", order_id)); //订单号
                            bodyNode.Add(new XElement("pay_nd", orderFlowNo));
                            bodyNode.Add(new XElement("money_type", "CNY")); //标价币种CNY：人民币
                            // refundAmt is parsed as a decimal and made positive, so "-1.50" is
                            // reported as 1.50. An empty or non-numeric value makes Convert throw,
                            // which the generic catch turns into an internal-error document.
                            bodyNode.Add(new XElement("money", Math.Abs(Convert.ToDecimal(txamt)))); //标价金额
                            bodyNode.Add(new XElement("pay_info", "邮驿付_退款")); //商品描述
                            num = -1;
                        }
                        else if (orderStatus == "5" || orderStatus == "98")
                        {
                            // The pending message is stored each time, so it is the result when
                            // the budget runs out.
                            num = num - 5;
                            xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>退款状态:" + EscapeXml(orderStatus + "; " + Response["msg"].ToString()) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                        else
                        {
                            xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>退款状态:" + EscapeXml(Response["code"].ToString() + ";" + Response["msg"].ToString()) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            num = -1;
                        }
                    }
                    else if (Response["code"].ToString() == "121338")
                    {
                        // This gateway code is treated like a pending status: polling continues on
                        // the same budget.
                        num = num - 5;
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>退款状态:" + EscapeXml(Response["code"].ToString() + "; " + Response["msg"].ToString()) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    {
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>退款状态:" + EscapeXml(Response["code"].ToString() + ";" + Response["msg"].ToString()) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        num = -1;
                    }
                }
            }
            catch (WebException ex)
            {
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + EscapeXml(ex.Message + ex.InnerException?.Message + responseData) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + EscapeXml(ex.Message + ex.InnerException?.Message + responseData) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument lmDoc = new XmlDocument();
            lmDoc.LoadXml(xmlDoc.ToString());
            return lmDoc;
        }
        /// <summary>
        /// Builds the string to sign. Keys are sorted in ordinal order and joined as key=value
        /// pairs separated by &amp;. Values are not escaped. The map must not be empty, because
        /// trimming the trailing &amp; from an empty builder would call Substring with length -1.
        /// </summary>
        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            // Sort the dictionary by key using ComparerString
            var sortedParams = paramsMap.OrderBy(x => x.Key, new ComparerString()).ToDictionary(x => x.Key, y => y.Value);

            // Under ordinal order, uppercase letters sort before lowercase. For refunds this gives
            // "refundAmount", "tOrderNo", "tag", "timeStamp", because 'O' (79) is less than 'a'
            // (97) and 'i' (105).
            StringBuilder sb = new StringBuilder();
            foreach (var kvp in sortedParams)
            {
                sb.Append(kvp.Key + "=" + kvp.Value + "&");
            }
            // Drops only the final & appended by the loop. For {b=2, a=1} the result is "a=1&b=2".
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }
        /// <summary>
        /// The signature is the lowercase hex SHA-256 of the UTF-8 parameter string, 64 characters,
        /// RSA-encrypted with the configured public key and Base64-encoded. The gateway checks
        /// requests against this value.
        /// </summary>
        public static string createSign(string Key, Dictionary<string, string> paramsMap)
        {
            string data = getParamSrc(paramsMap);
            byte[] sourceBytes = Encoding.UTF8.GetBytes(data);

            SHA256CryptoServiceProvider hasher = new SHA256CryptoServiceProvider();
            byte[] hashBytes = hasher.ComputeHash(sourceBytes);

            var sb = new StringBuilder();
            for (var i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString("x2"));
            }

            // The 64-byte hex digest fits in a single RSA block for common key sizes. With a
            // 2048-bit key, one 256-byte ciphertext comes out, which is 344 Base64 characters.
            return EncryptByRSABypublickey(Key, sb.ToString());
        }

        /// <summary>
        /// Encrypts with RSA PKCS#1 v1.5 padding, because false selects that over OAEP. PKCS#1 v1.5
        /// encryption uses random padding, so the same input gives a different output on each call.
        /// </summary>
        public static string EncryptByRSABypublickey(string publickey, string encryptStr)
        {
            // BouncyCastle reads publickey as a Base64 encoded public key. Its modulus and
            // exponent are then re-encoded as the RSAKeyValue XML that RSACryptoServiceProvider
            // accepts. Input that is not valid Base64, or is not an RSA key, throws here.
            Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters publicKeyParam = (Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(Convert.FromBase64String(publickey));
            publickey = string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>",
                Convert.ToBase64String(publicKeyParam.Modulus.ToByteArrayUnsigned()),
                Convert.ToBase64String(publicKeyParam.Exponent.ToByteArrayUnsigned()));

            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(publickey);

            byte[] sourceBytes = Encoding.UTF8.GetBytes(encryptStr);
            if (sourceBytes == null || sourceBytes.Length == 0)
            {
                throw new NotSupportedException();
            }

            if (key == null)
            {
                throw new ArgumentNullException();
            }


            byte[] encrypBytes = null;
            // PKCS#1 v1.5 padding needs 11 bytes, so each block carries at most KeySize/8 - 11
            // bytes. That is 245 for a 2048-bit key, and longer input is split into consecutive
            // blocks.
            int bufferSize = key.KeySize / 8 - 11;
            byte[] buffer = new byte[bufferSize];

            using (MemoryStream inputStream = new MemoryStream(sourceBytes), outputStream = new MemoryStream())
            {
                while (true)
                {
                    int readSize = inputStream.Read(buffer, 0, bufferSize);
                    if (readSize <= 0)
                    {
                        break;
                    }

                    byte[] temp = new byte[readSize];
                    Array.Copy(buffer, 0, temp, 0, readSize);
                    // Each chunk becomes one full-size ciphertext block, and the blocks are
                    // concatenated in order in outputStream.
                    byte[] encrypt = key.Encrypt(temp, false);
                    outputStream.Write(encrypt, 0, encrypt.Length);
                }

                encrypBytes = outputStream.ToArray();
            }

            return Convert.ToBase64String(encrypBytes);
        }


        /// <summary>
        /// 转换支付方式
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            // Inputs come from three sources: Pay's auth_type codes such as "002", the gateway's
            // query payWay codes such as "1", and Refund's tags from GetAuth_Type. Unmatched
            // values give the unknown label.
            string payWay = "";
            switch (payType)
            {
                case "005":
                case "045":
                case "0": payWay = "云闪付"; break;
                case "002":
                case "1": payWay = "支付宝"; break;
                case "001":
                case "2": payWay = "微信"; break;
                case "015":
                case "60": payWay = "数币"; break;
                default: payWay = "未知"; break;
            }
            // isacronym "0" prefixes the method name, "1" returns the bare name, and "2" returns a
            // fixed label. Any other configured value is returned verbatim as the payment text.
            // For example, "002" with "0" returns the prefix joined to the Alipay name.
            if (isacronym == "0") return "邮驿" + payWay;
            else if (isacronym == "1") return payWay;
            else if (isacronym == "2") return "邮驿支付";
            return isacronym;
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with entities. Messages are
        /// concatenated into XML strings before XDocument.Parse, so unescaped text from the gateway
        /// or an exception could make the parse throw.
        /// </summary>
        private static string EscapeXml(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }

        /// <summary>
        /// Maps a payment auth_type to the refund tag the gateway expects. Unlisted codes give an
        /// empty tag, which is still sent in the refund request.
        /// </summary>
        private string GetAuth_Type(string payType)
        {
            string payWay = "";
            switch (payType)
            {
                case "": case "000": case "001": payWay = "2"; break;
                case "002": payWay = "1"; break;
                case "005": payWay = "9"; break;
                case "015": payWay = "12"; break;
                default: break;
            }
            return payWay;
        }
        /// <summary>
        /// Ordinal comparison depends only on character codes, not on the current culture, so the
        /// signed parameter order stays the same on every machine.
        /// </summary>
        public class ComparerString : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return string.CompareOrdinal(x, y);
            }
        }


    }
}
