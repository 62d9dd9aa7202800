/*
 * Sends signed JSON requests to the cloud payment gateway and turns each JSON reply into a WU_ROOT
 * XmlDocument for the caller. The constructor reads url, posNo, mid, key and isacronym once, and
 * every later call reads them. Pay, Refund and Cancel each send one request; on the pending code
 * "88" they hand off to Inquire, RefundInquire or CancelInquire, which poll until a final answer
 * or until the configured count runs out. Each request is built as a dictionary, signed by Sign,
 * serialized, logged, and posted with HttpHelper.HttpPost. GetPayType turns the gateway's payType
 * code into the payment label written into every success body.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.CloudPos.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using Utils;

namespace NORVADEX.Pay.EvroLin.CloudPos
{
    /// <summary>
    /// Client for the cloud payment gateway. Every request is signed with the merchant key, and
    /// every result comes back as a WU_ROOT XML document. On success, BODY/RETURN_DATA holds
    /// return_code SUCCESS. On failure, HEAD holds TYPE, CODE, TITLE and MESSAGE, and BODY is
    /// empty.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Configured terminal number. Every request except the cancel query sends it as "tid",
        /// while the caller's till number goes out under the "posNo" key.
        /// </summary>
        string posNo { get; set; }
        /// <summary>
        /// Merchant number, sent as "mid" in every request. A CodeRelation match in the constructor
        /// replaces the top-level config value.
        /// </summary>
        string mid { get; set; }
        /// <summary>
        /// Signing key. It is only passed to Sign, which appends it to the request JSON before
        /// hashing, so it never appears in the request body itself.
        /// </summary>
        string key { get; set; }
        /// <summary>
        /// Every transaction type posts to this one address. The gateway tells them apart by the
        /// tranType entry: C pay, G pay query, R refund, J refund query, D cancel, Z cancel query.
        /// </summary>
        string url { get; set; }
        /// <summary>
        /// Read only in the constructor, where "1" selects lookup by till and anything else selects
        /// lookup by store.
        /// </summary>
        string ConfigType { get; set; }
        /// <summary>
        /// Starts as "1". The constructor changes it to "0" when the config has no isacronym
        /// element or it is empty. GetPayType reads it to build the payment label.
        /// </summary>
        string isacronym { get; set; } = "1";

        /// <summary>
        /// Loads the gateway settings from the encrypted config file, then picks posNo and mid from
        /// CodeRelation for this till or store. Any failure, including a missing ConfigType
        /// element, is rethrown as one load error with the inner message appended. If decryption
        /// returns null, every setting stays null and the failure only shows up on the first
        /// request.
        /// </summary>
        public Submit(string recorgan, string device, string filename)
        {
            XElement pars = null;
            try
            {
                // The file is decrypted using this machine's MAC address, so it can only be read
                // on the machine it was prepared for.
                pars = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (pars != null)
                {
                    // Example: no element or an empty one gives "0", and " 2 " gives "2". A value
                    // made only of spaces passes the empty check and trims to "", which GetPayType
                    // then returns as the label.
                    this.isacronym = pars.Element("isacronym") == null || string.IsNullOrEmpty(pars.Element("isacronym").Value) ? "0" : pars.Element("isacronym").Value.Trim();
                    // These optional elements use ?. so a missing one leaves the setting null
                    // instead of throwing. Only ConfigType below is required.
                    url = pars.Element("url")?.Value;
                    posNo = pars.Element("posNo")?.Value;
                    mid = pars.Element("mid")?.Value;
                    key = pars.Element("key")?.Value;
                    // ConfigType is required. A missing element throws here, and the catch below
                    // reports it as a config load error.
                    ConfigType = pars.Element("ConfigType").Value;
                    // CodeRelation holds JSON text for a list of objects with Code, posNo and mid.
                    // A missing or blank element skips the mapping, and the top-level posNo and
                    // mid stay in force.
                    var relationlist = pars.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(relationlist))
                    {
                        // Malformed JSON throws here and reaches the caller through the catch
                        // below as a load error that carries the parser message.
                        var obj = JsonConvert.DeserializeObject<List<CodeRelation>>(relationlist);
                        CodeRelation relation = new CodeRelation();
                        // ConfigType "1" looks up the merchant by till number (device). Any other
                        // value looks it up by store code (recorgan).
                        if (ConfigType == "1")
                        {
                            // FirstOrDefault takes the first entry whose Code equals the till
                            // number, so with duplicate codes the later entries are ignored. The
                            // comparison is ordinal and case-sensitive.
                            relation = obj.FirstOrDefault(x => x.Code == device);
                            if (relation == null)
                            {
                                throw new Exception("前置机未找到当前收银机 " + device + " 的商户配置信息,请检查支付配置");
                            }
                        }
                        else
                        {
                            // Same rule as the till lookup, but matched against the store code
                            // passed to the constructor.
                            relation = obj.FirstOrDefault(x => x.Code == recorgan);
                            if (relation == null)
                            {
                                throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                            }
                        }
                        if (relation == null)
                        {
                            throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }
                        // A matched relation overrides the posNo and mid read from the top-level
                        // elements.
                        posNo = relation.posNo;
                        // The matched entry's values are copied as they are, so an entry without
                        // posNo or mid sets that setting to null even when the top-level element
                        // had a value.
                        mid = relation.mid;
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner message is appended so the cashier sees the cause, such as a bad
                // CodeRelation JSON or an unmatched till.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="auth_type">支付应用类型</param> 
        /// <param name="order_id">订单号</param> 
        /// <param name="subject">商户订单号</param> 
        /// <param name="money">支付金额</param> 
        /// <param name="discountableMoney">优惠金额</param> 
        /// <param name="auth_code">支付授权码</param> 
        /// <param name="rec_organ">收钱码back_no</param> 
        /// <param name="rec_device">收银机号</param> 
        /// <param name="rec_man">收银员号</param> 
        /// <param name="goods_info">商品信息</param> 
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Default success shell. Every branch below either replaces doc or returns early, so
            // this shell is never returned empty.
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            // The body element is kept in a variable so success fields can be added to it after it
            // is attached to the document.
            var body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            XmlDocument wDoc = new XmlDocument();
            string resp = "";
            try
            {
                // The request carries only these seven entries. The gateway sees the till,
                // terminal, merchant, amount, order number and the scanned customer code.
                Dictionary<string, string> paramDic = new Dictionary<string, string>();
                // The caller's till number goes out as posNo, and the configured posNo goes out as
                // tid.
                paramDic.Add("posNo", rec_device);
                paramDic.Add("tid", posNo);
                paramDic.Add("tranType", "C");
                paramDic.Add("mid", mid);
                // The integer amount is sent as its decimal text. For example 1250 is sent as
                // "1250".
                paramDic.Add("txnAmt", money.ToString());
                paramDic.Add("merTradeNo", order_id);
                // auth_code is the code scanned from the customer, sent to the gateway as
                // scanCode.
                paramDic.Add("scanCode", auth_code);
                // The signature covers the JSON of this same dictionary, so no entry may be added
                // or changed after signing.
                var sign = Sign(paramDic, key);
                // The body is serialized from the same dictionary that was signed, so the body and
                // the signed text agree.
                var req = JsonConvert.SerializeObject(paramDic);
                NoPay.Submit.Log("CloudPos", order_id + "======支付请求报文：" + req);
                // HttpPost receives the JSON body together with the dictionary and the signature.
                // resp is set before parsing so the catch blocks can add the raw reply to their
                // message.
                resp = HttpHelper.HttpPost(url, req, paramDic, sign);
                NoPay.Submit.Log("CloudPos", order_id + "======支付响应报文：" + resp);
                // An empty reply gives a null object, so every ?. test below yields null and the
                // reply ends in the failure branch with an empty code and message. Text that is
                // not JSON throws and is reported by the general catch, together with the raw
                // reply.
                var respobj = JsonConvert.DeserializeObject<PaymentResponse>(resp);
                // The platform trade number. On success it is written as pay_nd, and on a pending
                // answer it is passed on to Inquire.
                var pay_nd = respobj?.tradeNo;
                // "00" means the payment is settled. "88" means the result is still pending and is
                // resolved by polling. Any other code is a final failure.
                if (respobj?.respCode == "00")
                {
                    // Rebuilt from scratch so the success body holds only the fields added below.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    body = new XElement("RETURN_DATA");
                    doc.Root.Add(new XElement("BODY", body));
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("return_msg", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", pay_nd));
                    body.Add(new XElement("money_type", "CNY"));
                    // money is written as the same integer that was sent as txnAmt, so the caller
                    // gets back the amount it asked for.
                    body.Add(new XElement("money", money));
                    body.Add(new XElement("pay_info", "华禾_支付"));
                    // Example: payType "WEIX" with isacronym "1" gives the label 微信. An unknown or
                    // missing payType gives 其他.
                    body.Add(new XElement("payment", GetPayType(respobj?.payType)));
                }
                else if (respobj?.respCode == "88")
                {
                    // Pending result: polls with isFor true, so the configured LMPollingTimes
                    // count applies instead of a single query.
                    return Inquire(order_id, pay_nd, auth_type, rec_device, true);
                }
                else
                {
                    // The failure message carries the gateway code and text. HEAD CODE stays 200
                    // even here, so callers tell success from failure by return_code in BODY.
                    doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + System.Security.SecurityElement.Escape(respobj?.respCode + "；" + respobj?.respMsg) + "</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (System.Net.WebException wex)
            {
                // The request may have reached the gateway even though the response was lost, so
                // the order is queried instead of reported as failed. This avoids charging the
                // customer twice on a retry.
                NoPay.Submit.Log("CloudPos_Echase", order_id + "======客户端网络异常：" + wex.Message + wex.InnerException?.Message);
                var qr = new QueryRecord();
                // pay_nd is empty because no reply arrived. Inquire sends only merTradeNo, so the
                // order number alone is enough to find the payment.
                return Inquire(order_id, "", auth_type, rec_device, true);
            }
            catch (Exception ex)
            {
                // Reached on parse errors and any other non-network exception. The raw response
                // text is added to the message, so a bad reply can be read from the result.
                doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                 "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + resp) + "</MESSAGE>" +
                 "</HEAD><BODY/></WU_ROOT>");
            }
            // The result is built as an XDocument and handed back as an XmlDocument by serializing
            // and reparsing it. Every return path in the class ends this way.
            wDoc.LoadXml(doc.ToString());
            return wDoc;
        }

        /// <summary>
        /// 支付查询
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">平台支付单号</param>
        /// <param name="auth_type">支付类型</param>
        /// <param name="Rec_device">收银机</param>
        /// <param name="isFor">是否轮询</param>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string Rec_device, bool isFor = false)
        {
            // If the polling count is zero or negative, the loop never runs and this shell, with
            // an empty RETURN_DATA and no return_code, is what the caller gets.
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            string resp = "";
            try
            {
                // Without isFor, a single query is made. A pending answer then ends the loop after
                // one pass, and the last pending message is returned.
                int YLPollingTimes = 1;
                if (isFor)
                {
                    var LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // Example: with LMPollingTimes unset, up to 45 queries are made with a
                    // 2-second pause after each pending answer, so about 90 seconds plus request
                    // time. A non-numeric setting throws FormatException, which the general catch
                    // reports.
                    YLPollingTimes = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }
                // The loop ends on a final answer by setting the counter to -1, or when pending
                // attempts run out. In that case the last pending message is returned.
                while (YLPollingTimes > 0)
                {
                    Dictionary<string, string> paramDic = new Dictionary<string, string>();
                    // Rec_device is the till number, sent as posNo just as in Pay.
                    paramDic.Add("posNo", Rec_device);
                    paramDic.Add("tid", posNo);
                    paramDic.Add("tranType", "G");
                    paramDic.Add("mid", mid);
                    // The payment is looked up only by merchant order number. pay_nd and auth_type
                    // are not sent.
                    paramDic.Add("merTradeNo", order_id);
                    var sign = Sign(paramDic, key);
                    var req = JsonConvert.SerializeObject(paramDic);
                    NoPay.Submit.Log("CloudPos", order_id + "======查询请求报文：" + req);
                    resp = HttpHelper.HttpPost(url, req, paramDic, sign);
                    NoPay.Submit.Log("CloudPos", order_id + "======查询响应报文：" + resp);
                    // Each pass overwrites resp, so the error messages in the catch blocks show
                    // the most recent reply.
                    var respobj = JsonConvert.DeserializeObject<InquireResponse>(resp);
                    var trade_no = respobj.tradeNo;
                    // Success does not echo money, because the query is made by order number only.
                    if (respobj?.respCode == "00")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        body = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", body));
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("return_msg", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", trade_no));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("pay_info", "华禾_查询"));
                        body.Add(new XElement("payment", GetPayType(respobj?.payType)));
                        YLPollingTimes = -1;
                    }
                    else if (respobj?.respCode == "88" || respobj?.respCode == "99")
                    {
                        // Each not-final answer uses one attempt. The document is replaced each
                        // time, so when attempts run out the caller sees this message for the last
                        // code.
                        YLPollingTimes--;
                        doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(respobj?.respCode + ";" + respobj?.respMsg) + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
                        // Spaces consecutive queries 2 seconds apart. The sleep blocks the calling
                        // thread.
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        // Any code other than 00, 88 or 99 is treated as final. Its code and text
                        // go into MESSAGE, and BODY is left empty.
                        doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(respobj?.respCode + "；" + respobj?.respMsg) + "</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
                        // Any other code is final, so polling stops and this failure is returned.
                        YLPollingTimes = -1;
                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                // A network error ends the whole poll at once with no further attempt. resp still
                // holds the last reply received in an earlier pass, if there was one.
                doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + resp) + "</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                 "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + resp) + "</MESSAGE>" +
                 "</HEAD><BODY/></WU_ROOT>");
            }
            // Same XDocument-to-XmlDocument round trip as in Pay.
            XmlDocument wDoc = new XmlDocument();
            wDoc.LoadXml(doc.ToString());
            return wDoc;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">退款单号</param>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">平台支付单号</param>
        /// <param name="money">订单总金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">支付类型</param>
        /// <param name="rec_organ">门店号</param>
        /// <param name="rec_device">收银机</param>
        /// <param name="rec_man">收银人员</param>
        /// <param name="reason">退款原因</param>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XmlDocument doc = new XmlDocument();
            // Unlike Pay, the success branch adds its fields to this first shell directly instead
            // of rebuilding it. The shell is still untouched at that point, so the result has the
            // same form.
            var xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var body = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", body));
            string respText = "";
            try
            {
                //先在此处做一个重复退款的判断
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    // When RefundCache.GetRefundRedis returns true for this refund_id, order_id
                    // and pay_nd, no refund request is sent and the outcome comes from polling
                    // RefundInquire. rec_device is passed in its last argument, which that method
                    // sends as posNo.
                    return RefundInquire(refund_id, pay_nd, auth_type, rec_device);
                }
                Dictionary<string, string> paramDic = new Dictionary<string, string>();
                paramDic.Add("posNo", rec_device);
                paramDic.Add("tid", posNo);
                // tranType R marks a refund. The query for its result uses tranType J and the same
                // vfTradeNo.
                paramDic.Add("tranType", "R");
                // Only the refund amount is sent. The money argument (order total) is not part of
                // the request.
                paramDic.Add("txnAmt", refund_fee.ToString());
                paramDic.Add("mid", mid);
                paramDic.Add("vfTradeNo", refund_id); //客户端退款必须传原流水；另外可以传交易流水号；原流水号和交易流水号二选一即可
                // The order number is sent with the refund, although RefundInquire later looks the
                // refund up only by refund_id.
                paramDic.Add("merTradeNo", order_id);
                var sign = Sign(paramDic, key);
                var req = JsonConvert.SerializeObject(paramDic);
                NoPay.Submit.Log("CloudPos", order_id + "======退货请求报文：" + req);
                respText = HttpHelper.HttpPost(url, req, paramDic, sign);
                NoPay.Submit.Log("CloudPos", order_id + "======退货响应报文：" + respText);
                // Same parsing rules as Pay: an empty reply gives null and falls into the failure
                // branch, and text that is not JSON is reported by the general catch.
                var respobj = JsonConvert.DeserializeObject<RefundResponse>(respText);
                var refund_nd = respobj?.tradeNo;
                // On success, pay_nd holds the trade number from the refund reply, not the
                // original payment number, and money holds refund_fee.
                if (respobj?.respCode == "00")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("return_msg", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", refund_nd));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", refund_fee));
                    body.Add(new XElement("pay_info", "华禾_退款"));
                    body.Add(new XElement("payment", GetPayType(respobj?.payType)));
                }
                else if (respobj?.respCode == "88")
                {
                    // Pending refunds are polled by refund_id. Here pay_nd fills the orderNo
                    // argument and rec_device fills the argument sent as posNo.
                    return RefundInquire(refund_id, pay_nd, auth_type, rec_device);
                }
                else
                {
                    // A final refund failure rebuilds the document with an empty BODY, so callers
                    // see no return_code and read the cause from HEAD MESSAGE.
                    xDoc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + System.Security.SecurityElement.Escape(respobj?.respCode + "；" + respobj?.respMsg) + "</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (System.Net.WebException wex)
            {
                // A network error on a refund is reported straight away with the title 客户端网络异常.
                // Unlike Pay, no query is made first.
                xDoc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + respText) + "</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                 "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + respText) + "</MESSAGE>" +
                 "</HEAD><BODY/></WU_ROOT>");
            }
            // Same XDocument-to-XmlDocument round trip as the other methods.
            doc.LoadXml(xDoc.ToString());
            return doc;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="refund_id">退款单号</param>
        /// <param name="orderNo">订单号</param>
        public XmlDocument RefundInquire(string refund_id, string orderNo, string auth_type, string rec_organ)
        {
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            string resp = "";
            try
            {
                // Refund polling reads its own setting, RFDLMPollingTimes, and always polls.
                // Unlike Inquire, it has no single-shot mode.
                var LMPollingTimes = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
                // With the setting unset, the count is 45. A non-numeric value throws
                // FormatException, which the general catch reports as 退货查询内部错误.
                int YLPollingTimes = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                while (YLPollingTimes > 0)
                {
                    // Because the sleep is at the top of the loop, even the first query waits 2
                    // seconds. With 45 attempts that is at least 90 seconds before giving up.
                    Thread.Sleep(2000); //查询退资源方一次间隔2秒钟
                    Dictionary<string, string> paramDic = new Dictionary<string, string>();
                    // rec_organ is sent as posNo, and callers in this class pass the till number
                    // here.
                    paramDic.Add("posNo", rec_organ);
                    paramDic.Add("tid", posNo);
                    paramDic.Add("tranType", "J");
                    paramDic.Add("mid", mid);
                    // Refund queries are keyed by refund_id. The orderNo argument is not part of
                    // the request.
                    paramDic.Add("vfTradeNo", refund_id);
                    var sign = Sign(paramDic, key);
                    var req = JsonConvert.SerializeObject(paramDic);
                    NoPay.Submit.Log("CloudPos", refund_id + "======退款查询请求报文：" + req);
                    resp = HttpHelper.HttpPost(url, req, paramDic, sign);
                    NoPay.Submit.Log("CloudPos", refund_id + "======退款查询响应报文：" + resp);
                    // Each pass overwrites resp, so the error messages below show the latest
                    // reply.
                    var respobj = JsonConvert.DeserializeObject<RefundInquireResponse>(resp);
                    var pay_nd = respobj.tradeNo;
                    if (respobj?.respCode == "00")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        body = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", body));
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("return_msg", ""));
                        // order_id in the result carries refund_id, because that is the key the
                        // query used.
                        body.Add(new XElement("order_id", refund_id));
                        // pay_nd in the result is the trade number from the refund query reply.
                        body.Add(new XElement("pay_nd", pay_nd));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("pay_info", "华禾_退款查询"));
                        body.Add(new XElement("payment", GetPayType(respobj?.payType)));
                        YLPollingTimes = -1;
                    }
                    else if (respobj?.respCode == "88" || respobj?.respCode == "99")
                    {
                        // No sleep here, because the next pass sleeps at the top of the loop. The
                        // message is rebuilt each time so the last not-final code is the one
                        // returned.
                        YLPollingTimes--;
                        doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(respobj?.respCode + ";" + respobj?.respMsg) + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    {
                        // Any other code ends polling at once and is returned as a query failure.
                        doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(respobj?.respCode + "；" + respobj?.respMsg) + "</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
                        YLPollingTimes = -1;
                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                // A network error ends polling at once, and resp may hold the reply from an
                // earlier pass.
                doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + resp) + "</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                 "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + resp) + "</MESSAGE>" +
                 "</HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument wDoc = new XmlDocument();
            wDoc.LoadXml(doc.ToString());
            return wDoc;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="order_id">当前订单号</param>
        /// <param name="rec_device">收银机</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="pay_nd">支付流水号</param>
        /// <returns></returns>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            // Cancel always sends its own request, with no RefundCache check as in Refund. On a
            // pending answer it hands off to CancelInquire.
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            string respText = "";
            try
            {
                Dictionary<string, string> paramDic = new Dictionary<string, string>();
                // As in Pay, the till number is sent as posNo and the configured terminal number
                // as tid.
                paramDic.Add("posNo", rec_device);
                paramDic.Add("tid", posNo);
                // tranType D marks a cancel. The matching query uses tranType Z and the same
                // merTradeNo.
                paramDic.Add("tranType", "D");
                // The cancel carries the amount and the order number, so it names the payment by
                // merchant order number, not by pay_nd or cancel_Id.
                paramDic.Add("txnAmt", money.ToString());
                paramDic.Add("mid", mid);
                paramDic.Add("merTradeNo", order_id);
                var sign = Sign(paramDic, key);
                var req = JsonConvert.SerializeObject(paramDic);
                NoPay.Submit.Log("CloudPos", order_id + "======撤销请求报文：" + req);
                respText = HttpHelper.HttpPost(url, req, paramDic, sign);
                NoPay.Submit.Log("CloudPos", order_id + "======撤销响应报文：" + respText);
                var respobj = JsonConvert.DeserializeObject<CancelResponse>(respText);
                // The trade number from the cancel reply, written as pay_nd on success. The
                // caller's pay_nd argument is only passed on to CancelInquire.
                var pay_nd_return = respobj?.tradeNo;
                if (respobj?.respCode == "00")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("return_msg", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", pay_nd_return));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", money));
                    // The success label here is 统一收单平台_撤销, unlike the labels used by the other
                    // operations.
                    body.Add(new XElement("pay_info", "统一收单平台_撤销"));
                    body.Add(new XElement("payment", GetPayType(respobj?.payType)));
                }
                else if (respobj?.respCode == "88")
                {
                    // order_id is the first argument, which CancelInquire sends as merTradeNo. The
                    // empty string fills auth_type, and rec_device fills the argument sent as
                    // posNo.
                    return CancelInquire(order_id, pay_nd, "", rec_device);
                }
                else
                {
                    // A final cancel failure returns an empty BODY with the gateway code and text
                    // in MESSAGE, under the title 退款.
                    doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>撤销失败:" + System.Security.SecurityElement.Escape(respobj?.respCode + "；" + respobj?.respMsg) + "</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // This single catch covers network errors too, so a lost connection during a
                // cancel is reported under 撤销内部错误, with respText still empty.
                doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                 "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + respText) + "</MESSAGE>" +
                 "</HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument wDoc = new XmlDocument();
            wDoc.LoadXml(doc.ToString());
            return wDoc;
        }

        /// <summary>
        /// Polls a cancel result by merchant trade number, using the same RFDLMPollingTimes limit
        /// and 2-second spacing as RefundInquire. The request carries posNo but no tid.
        /// </summary>
        public XmlDocument CancelInquire(string refund_id, string orderNo, string auth_type, string rec_organ)
        {
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            string resp = "";
            try
            {
                // Uses the same RFDLMPollingTimes setting and default of 45 as RefundInquire, so
                // changing that setting affects both refund and cancel polling.
                var LMPollingTimes = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
                int YLPollingTimes = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                while (YLPollingTimes > 0)
                {
                    // The sleep comes before each query, so the first cancel query waits 2 seconds
                    // after the cancel request.
                    Thread.Sleep(2000); //查询退资源方一次间隔2秒钟
                    Dictionary<string, string> paramDic = new Dictionary<string, string>();
                    paramDic.Add("posNo", rec_organ);
                    // tranType Z asks for the result of a cancel. The dictionary has four entries,
                    // and the signature covers exactly these.
                    paramDic.Add("tranType", "Z");
                    paramDic.Add("mid", mid);
                    // The first parameter is sent as merTradeNo, so it must be the order number
                    // the cancel was made for.
                    paramDic.Add("merTradeNo", refund_id);
                    var sign = Sign(paramDic, key);
                    var req = JsonConvert.SerializeObject(paramDic);
                    NoPay.Submit.Log("CloudPos", refund_id + "======撤销查询请求报文：" + req);
                    resp = HttpHelper.HttpPost(url, req, paramDic, sign);
                    NoPay.Submit.Log("CloudPos", refund_id + "======撤销查询响应报文：" + resp);
                    // Each pass overwrites resp, so the catch blocks report the latest reply.
                    var respobj = JsonConvert.DeserializeObject<CancelInquireResponse>(resp);
                    var pay_nd = respobj.tradeNo;
                    if (respobj?.respCode == "00")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        body = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", body));
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("return_msg", ""));
                        // order_id in the result echoes the first argument, which Cancel fills
                        // with the original order number.
                        body.Add(new XElement("order_id", refund_id));
                        body.Add(new XElement("pay_nd", pay_nd));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("pay_info", "华禾_撤销查询"));
                        body.Add(new XElement("payment", GetPayType(respobj?.payType)));
                        YLPollingTimes = -1;
                    }
                    else if (respobj?.respCode == "88" || respobj?.respCode == "99")
                    {
                        // 88 and 99 are both treated as not final. The loop sleeps at its top
                        // before the next query, and when attempts run out this message is
                        // returned.
                        YLPollingTimes--;
                        doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(respobj?.respCode + ";" + respobj?.respMsg) + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    {
                        // Any other code is final and ends the polling with an empty BODY.
                        doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(respobj?.respCode + "；" + respobj?.respMsg) + "</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
                        YLPollingTimes = -1;
                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                // A network error stops polling at once. resp may hold the reply from an earlier
                // pass.
                doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + resp) + "</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                 "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + resp) + "</MESSAGE>" +
                 "</HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument wDoc = new XmlDocument();
            wDoc.LoadXml(doc.ToString());
            return wDoc;
        }

        /// <summary>
        /// MD5加签 
        /// </summary>
        public static string Sign(IDictionary<string, string> dictionary, string key)
        {
            dictionary.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
            // The signed text is the dictionary's JSON followed by "&" and the key. For example
            // {"posNo":"P1","tid":"T1"} with key k is hashed as {"posNo":"P1","tid":"T1"}&k.
            // Callers serialize the body from the same dictionary, so the body and the signed JSON
            // are the same text.
            var text = JsonConvert.SerializeObject(dictionary) + "&" + key;
            return MD5(text);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text, so non-ASCII characters in any field change the
        /// digest in a fixed way.
        /// </summary>
        private static string MD5(string source)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // BitConverter gives "AB-01-..." form. Removing the dashes and lowercasing gives 32
            // lowercase hex characters.
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(source))).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Maps the gateway's payType code to a display name, with unknown or null codes giving
        /// "其他". isacronym "0" adds the platform prefix, "1" gives the bare name, "2" gives only
        /// the platform name, and any other value is returned as the label itself.
        /// </summary>
        private string GetPayType(string pay_type)
        {
            var ptype = "";
            // The match is exact and case-sensitive, so "weix" or a null payType falls to the
            // default 其他.
            switch (pay_type)
            {
                case "ZFBA":
                    ptype = "支付宝";
                    break;
                case "WEIX":
                    ptype = "微信";
                    break;
                case "UPAY":
                    ptype = "银联";
                    break;
                case "DCEP":
                    ptype = "数字人民币";
                    break;
                default:
                    ptype = "其他";
                    break;
            }
            // Example: payType "ZFBA" with isacronym "0" gives the platform prefix followed by
            // 支付宝, while "1" gives only 支付宝.
            if (isacronym == "0")
            {
                return "华禾支付" + ptype;
            } 
            else if (isacronym == "1")
            {
                return ptype;
            }
            else if (isacronym == "2")
            {
                return "华禾支付";
            }
            else
            { 
                // Any other configured value becomes the label for every payment, whatever the
                // payType. For example "X" gives "X".
                return isacronym;
            }
        }
    }
}
