/*
 * Sends scanned-code payment requests for one configured merchant terminal to a remote JSON
 * payment gateway, and turns each reply into the XML envelope the callers expect. Every operation
 * (pay, pay query, refund, refund query, void) follows the same path: it makes sure Token holds an
 * access token from GetToken, serializes a small dictionary to JSON, posts it through
 * Tools.PostMoths with the token, logs request and reply, deserializes the reply, and builds
 * either a success WU_ROOT document with a filled RETURN_DATA body or a failure document whose
 * HEAD carries TITLE and MESSAGE. Pay falls back to polling Inquire when the network call throws a
 * WebException. Refund falls back to polling RefundInquire when the gateway does not confirm the
 * refund or when the cache check says so. The config loaded in the constructor and the Token
 * property are the only state the methods share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORVADEX.Pay.EvroLin.ChinaTM.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.ChinaTM.Entity;
using System.Configuration;
using System.Threading.Tasks;
using System.Collections.Concurrent;
namespace NORVADEX.Pay.EvroLin.ChinaTM
{
    /// <summary>
    /// Gateway client bound to one merchant and terminal configuration. An instance keeps its
    /// access token between calls, so reusing one instance avoids a token request for each
    /// operation.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Settings read by every request: base url, API version, the merchant and terminal codes
        /// (mchntNoIn, termNoIn), AppId and Key for token signing, and isacronym for the format of
        /// the payment label.
        /// </summary>
        public Entity.Config config { get; set; }
        /// <summary>
        /// Cached access token. Each operation fills it through GetToken only while it is null or
        /// empty, and nothing in this class clears it afterwards, so the first token obtained is
        /// sent on every later request of this instance.
        /// </summary>
        public string Token { get; set; }
        public Submit(string recorgan, string filename)
        {
            // Configuration comes wholly from Tools.Init with the organisation and file name. No
            // method checks it again, so a missing value shows up only when a request URL or body
            // is built.
            config = Tools.Init(recorgan, filename);
        }
        #region 支付
        /// <summary>
        /// 请求支付
        /// </summary>
        /// <param name="CpnId"></param>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="discountableMoney"></param>
        /// <param name="auth_code"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info"></param>
        /// <param name="cpnid"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Pay(string CpnId, string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string cpnid, ref PayRecord.PayRecord pr)
        {
            // Gateway reply; it is set only after a response body has been read.
            payResponse re;
            // Placeholder envelope with an empty HEAD and an empty RETURN_DATA. Each path below
            // replaces it, so it is returned unchanged only if none of them runs.
            XDocument doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
                                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));

            XmlDocument cur = new XmlDocument();
            // Declared outside the try so the catch blocks can append whatever raw response was
            // read before the failure.
            string content = "";

            try
            {

                //获取token
                if (string.IsNullOrEmpty(Token))
                {
                    // A failure here throws out of the try. A WebException without a response
                    // lands in the WebException branch and starts the Inquire poll, while a
                    // gateway error body is rethrown by GetToken as a plain Exception and produces
                    // the internal-error document.
                    Token = GetToken();
                }

                // The endpoint is config.url, then config.version, then the fixed pay path: url
                // "A" with version "v1" gives "A/v1/poslink/transaction/pay".
                var url = config.url + "/" + config.version + "/poslink/transaction/pay";

                // The amount is sent as the integer money unchanged, and the customer's scanned
                // code goes in payCode with payMode CODE_SCAN. order_id becomes merchantOrderId,
                // which Inquire later uses to find the same order. subject, discountableMoney,
                // goods_info, rec_device and pr are not part of the request.
                string json = JsonConvert.SerializeObject(new Dictionary<string, object> {
                  { "merchantCode", config.mchntNoIn},
                  { "terminalCode", config.termNoIn},
                  { "transactionAmount", money},
                  { "transactionCurrencyCode","156"},
                  { "merchantOrderId",order_id },
                  { "merchantRemark", ""},
                  { "payMode", "CODE_SCAN"},
                  { "payCode", auth_code},
                  { "deviceType", "11"},
                  { "ip", Common.IPHelper.getIPAddr(null)}
                });

                NoPay.Submit.Log("ChinaTM", order_id + "======支付请求报文：" + json);

                content = Tools.PostMoths(url, json, Token);

                NoPay.Submit.Log("ChinaTM", order_id + "======支付响应报文：" + content);

                // An empty body deserializes to null. The null-conditional checks below then route
                // it to the failure document instead of throwing.
                re = JsonConvert.DeserializeObject<payResponse>(content);

                // Only errCode "00" counts as paid. Any other code, including a missing reply, is
                // reported as a payment failure without querying the order.
                if (re?.errCode == "00")
                {
                    #region 成功
                    // The envelope is rebuilt here so the success document starts from an empty
                    // RETURN_DATA.
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
                                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                    body = new XElement("RETURN_DATA");
                    doc.Root.Add(new XElement("BODY", body));

                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("return_msg", ""));
                    body.Add(new XElement("order_id", order_id));
                    // pay_nd carries the gateway's own order id, which differs from the merchant
                    // order_id echoed above.
                    body.Add(new XElement("pay_nd", re?.orderId));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", money));
                    body.Add(new XElement("pay_info", "银联_支付"));

                    // The payment label depends on both the gateway's thirdPartyName and
                    // config.isacronym; see GetPayType.
                    body.Add(new XElement("payment", GetPayType(re?.thirdPartyName) ));

                    // Only for this one company id, the payment details are pushed to TD on a
                    // background task. The task is not awaited, so the payment result is returned
                    // without waiting for it. TD catches and logs its own errors, so they never
                    // reach the caller.
                    if (CpnId == "001611")
                    {
                        //发送才文小程序
                        var Td = Task.Run(() => { TD(CpnId, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), re.thirdPartyBuyerId, money.ToString(), order_id,GetPayType(re?.thirdPartyName), re?.orderId, re?.thirdPartyOrderId, rec_organ, rec_man); });
                    }
                    #endregion
                }
                else
                {
                    // Failure envelope: HEAD with TYPE, CODE 200, TITLE and a MESSAGE that joins
                    // errInfo and errCode. SecurityElement.Escape turns characters such as < and &
                    // into entities, so gateway text cannot break XDocument.Parse. When re is
                    // null, both parts are empty and only the separator remains.
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + System.Security.SecurityElement.Escape(re?.errInfo + "；" + re?.errCode) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException exp)
            {
                // A network fault can leave the payment state unknown, so the order is polled
                // instead of being reported as failed.
                NoPay.Submit.Log("ChinaTMRSA_Echase", order_id + "======客户端网络异常：" + exp.Message+exp.InnerException?.Message);
                new PayRecord.QueryRecord();
                // isFor true makes Inquire repeat the query up to the configured number of rounds.
                // Its document, success or failure, is returned in place of this method's own.
                // Inquire catches its own exceptions, so this call does not throw.
                return Inquire(order_id, "", auth_type, "", "pay", true);
            }
            catch (Exception error)
            {
                // Any other error, including deserialization and token errors, becomes an
                // internal-error document whose MESSAGE ends with the raw response text read so
                // far.
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(error.Message + error.InnerException?.Message + content) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            // XDocument.ToString writes no XML declaration. LoadXml reparses that text into the
            // XmlDocument type the callers receive.
            cur.LoadXml(doc.ToString());
            return cur;
        }

        /// <summary>
        /// Posts a notice of a completed payment as form fields to a fixed address and logs the
        /// reply. Every value arrives already formatted as a string, for example dateTime as
        /// yyyy/MM/dd HH:mm:ss. Errors are logged and swallowed, which lets Pay start it without
        /// waiting for it.
        /// </summary>
        public void TD(string cpnid, string dateTime, string OpenID, string Amt, string orderId, string payment, string payId, string threePayId,string organ,string rec_man)
        {
            try
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("noticeType", "pay");
                param.Add("dateTime", dateTime);
                param.Add("OpenID", OpenID);
                param.Add("Amt", Amt);
                param.Add("orderId", orderId);
                param.Add("payment", payment);
                param.Add("payId", payId);
                param.Add("threePayId", threePayId);
                param.Add("organ", organ);
                param.Add("rec_man", rec_man);
                param.Add("cpnid", cpnid);

                string body = Common.HttpHelper.Post("http://admin-mall.example/rest/crm/message", param);
                // This runs on a background task started by Pay, so this log line has no fixed
                // order relative to Pay's own log lines.
                NoPay.Submit.Log("ChinaTMRSA_EchaseTD", orderId + "======发送才文小程序返回：" + body);
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("ChinaTMRSA_EchaseTD", orderId + "======发送才文小程序失败：" + ex.Message +ex.InnerException?.Message);
            }

        }
        #endregion
        #region 查询
        /// <summary>
        /// 查询 order_id  pay_nd  (二选一)
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <param name="orderTransType">pay查询支付，refund查询退款</param>
        /// <param name="isFor">是否轮询标识</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string orderTransType = "pay", bool isFor = false)
        {
            XDocument doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
                                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));

            string content = "";

            try
            {
                // The default is one round: without isFor the gateway is asked only once.
                int num = 1;
                if (isFor)
                {
                    string lmpollingTimes = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                    // A missing or empty LMPollingTimes setting means 45 rounds. With a two-second
                    // pause on each pending round, that is about 90 seconds of waiting at most. A
                    // non-numeric value throws FormatException, which is caught below as an
                    // internal error. A value of 0 or less skips the loop, so the empty
                    // placeholder envelope is returned.
                    num = Convert.ToInt32(String.IsNullOrEmpty(lmpollingTimes) ? "45" : lmpollingTimes);
                }

                // The loop ends when num is set to -1 on a final answer or when pending answers
                // count it down to zero. doc always holds the outcome of the latest round.
                while (num > 0)
                {
                    //获取token
                    if (string.IsNullOrEmpty(Token))
                    {
                        // Token is checked on every round, but once set it stays, so later rounds
                        // reuse it.
                        Token = GetToken();
                    }

                    // The order is looked up by merchantOrderId only. The pay_nd, auth_type and
                    // rec_organ parameters are not sent.
                    string json = JsonConvert.SerializeObject(new Dictionary<string, string> {
                      { "terminalCode", config.termNoIn},
                      { "merchantOrderId", order_id},
                      { "merchantCode", config.mchntNoIn}
                    });

                    NoPay.Submit.Log("ChinaTM", order_id + "======查询请求报文：" + json);
                    content = Tools.PostMoths(config.url + "/" + config.version + "/poslink/transaction/query", json, Token);
                    NoPay.Submit.Log("ChinaTM", order_id + "======查询响应报文：" + content);
                    var recontent = JsonConvert.DeserializeObject<queryResponse>(content);
                    // Success needs both errCode "00" and queryResCode "0". errCode alone only
                    // means the query itself was answered.
                    if (recontent?.errCode == "00")
                    {
                        if (recontent?.queryResCode == "0")
                        {
                            #region 查询成功
                            string detail = string.Empty;
                            doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
                                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                            body = new XElement("RETURN_DATA");
                            doc.Root.Add(new XElement("BODY", body));

                            body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("return_msg", ""));
                            body.Add(new XElement("order_id", order_id));
                            // pay_detail is always an empty element here.
                            body.Add(new XElement("pay_detail", detail));
                            body.Add(new XElement("pay_nd", recontent?.orderId));
                            body.Add(new XElement("money_type", "CNY"));
                            body.Add(new XElement("money", recontent?.amount.ToString()));
                            body.Add(new XElement("pay_info", "银联_查询"));
                            body.Add(new XElement("payment", GetPayType(recontent?.thirdPartyName)));
                            // -1 together with continue makes the while condition false, so the
                            // loop ends with this success document.
                            num = -1;
                            continue;
                            #endregion
                        }

                    }
                    if (recontent?.errCode == "00")
                    {
                        // Codes 1, 5 and FF are treated as not yet final. The round is counted and
                        // the order is asked again after a pause.
                        if (recontent?.queryResCode == "1" || recontent?.queryResCode == "5" ||
                            recontent?.queryResCode == "FF")
                        {

                            num--;
                            #region 查询中

                            // Written on every pending round so that, when the rounds run out, the
                            // last pending reply is what the caller gets, reported as a query
                            // failure. With one round, for example, a reply with queryResCode "1"
                            // sleeps two seconds and then returns this document.
                            doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(recontent?.errCode + ";" + recontent?.errInfo + "-" + recontent?.orderStatus) + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            Thread.Sleep(2000);
                            #endregion
                            continue;
                        }
                    }

                    #region 查询失败
                    // Reached for any other reply: an errCode other than "00", a query code that
                    // is neither success nor pending, or a null reply. It ends the loop at once.
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(recontent?.orderStatus + "；" + recontent?.errInfo) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    num = -1;
                    #endregion
                }
            }
            catch (WebException exp)
            {
                // Unlike in Pay, a network fault here is reported directly, with no further retry.
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(exp.Message + exp.InnerException?.Message + content) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception error)
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(error.Message + error.InnerException?.Message + content) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument cur = new XmlDocument();
            cur.LoadXml(doc.ToString());
            return cur;
        }
        #endregion
        #region 退款
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XmlDocument cur = new XmlDocument();
            XDocument doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
                                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));

            string content = "";

            try
            {

                // When RefundCache.GetRefundRedis returns true for this refund, no new refund
                // request is sent. The refund is looked up through RefundInquire instead, and that
                // result is returned from inside the try.
                if (RefundCache.GetRefundRedis(refund_id,order_id,pay_nd))
                {
                    return RefundInquire(refund_id, order_id, auth_type, rec_device);
                }

                //获取token
                if (string.IsNullOrEmpty(Token))
                {
                    Token = GetToken();
                }
                // refund_fee is the amount sent and echoed back; money is not used. refund_id
                // becomes refundRequestId, the key RefundInquire later queries by.
                string json = JsonConvert.SerializeObject(new Dictionary<string, object> {
                  { "merchantOrderId", order_id},
                  { "refundRequestId", refund_id},
                  { "merchantCode", config.mchntNoIn},
                  { "transactionAmount", refund_fee},
                  { "terminalCode", config.termNoIn}
                });
                NoPay.Submit.Log("ChinaTM", order_id + "======支付退款报文：" + json);
                content = Tools.PostMoths(config.url + "/" + config.version + "/poslink/transaction/refund", json, Token);
                NoPay.Submit.Log("ChinaTM", order_id + "======支付退款报文：" + content);
                var recontent = JsonConvert.DeserializeObject<refundRelation>(content);
                // On errCode "00" the body is filled into the placeholder envelope created at the
                // top, which already has HEAD and RETURN_DATA in place.
                if (recontent?.errCode == "00")
                {
                    #region 退款成功
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("return_msg", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", recontent?.orderId));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", refund_fee));
                    body.Add(new XElement("pay_info", "银联_退款"));
                    body.Add(new XElement("payment", GetPayType(recontent?.thirdPartyName)));
                    #endregion
                }
                else
                {
                    // Any other reply is not reported as a failure directly. RefundInquire polls
                    // the refund, so a refund that completed despite the error reply is still
                    // reported as a success.
                    return RefundInquire(refund_id, order_id, auth_type, rec_device);
                }
            }
            catch (WebException exp)
            {
                // Network faults from the token, cache or refund call are reported as they are.
                // Only a gateway reply leads on to the refund query.
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(exp.Message + exp.InnerException?.Message + content) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception error)
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(error.Message + error.InnerException?.Message + content) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            // Reached only from the success branch and the two catch blocks. The other paths have
            // already returned RefundInquire's document.
            cur.LoadXml(doc.ToString());
            return cur;
        }
        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument RefundInquire(string refund_id, string orderNo, string auth_type, string rec_organ)
        {
            XDocument doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
                                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));

            string content = "";
            try
            {
                string lmpollingTimes = System.Configuration.ConfigurationManager.AppSettings["RFDLMPollingTimes"];
                // RFDLMPollingTimes sets the round count, with 45 when it is missing or empty.
                // Unlike Inquire there is no single-round mode, so each call can wait up to two
                // seconds per round, about 90 seconds with the default.
                int num = Convert.ToInt32(String.IsNullOrEmpty(lmpollingTimes) ? "45" : lmpollingTimes);
                while (num > 0)
                {
                    // The pause comes before each request, including the first, so even an
                    // immediate answer takes at least two seconds.
                    Thread.Sleep(2000);

                    //获取token
                    if (string.IsNullOrEmpty(Token))
                    {
                        Token = GetToken();
                    }

                    // The refund is identified by both merchantOrderId and refundRequestId.
                    string json = JsonConvert.SerializeObject(new Dictionary<string, string> {
                  { "terminalCode", config.termNoIn},
                  { "merchantOrderId", orderNo},
                  { "merchantCode", config.mchntNoIn},
                  {"refundRequestId", refund_id }
                    });

                    NoPay.Submit.Log("ChinaTM", refund_id + "======退款查询请求报文：" + json);
                    content = Tools.PostMoths(config.url + "/" + config.version + "/poslink/transaction/query-refund", json, Token);
                    NoPay.Submit.Log("ChinaTM", refund_id + "======退款查询响应报文：" + content);

                    var recontent = JsonConvert.DeserializeObject<queryrefundResponse>(content);
                    if (recontent?.errCode == "00")
                    {
                        // Success here is queryResCode "00" with two digits, unlike the single "0"
                        // that Inquire checks.
                        if (recontent?.queryResCode == "00")
                        {
                            #region 退货查询成功
                            doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
                                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                            body = new XElement("RETURN_DATA");
                            doc.Root.Add(new XElement("BODY", body));

                            body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("return_msg", ""));
                            body.Add(new XElement("order_id", orderNo));
                            body.Add(new XElement("pay_nd", recontent?.orderId));
                            body.Add(new XElement("money_type", "CNY"));
                            // The amount reported is refundInvoiceAmount from the gateway, not the
                            // refund_fee that Refund requested.
                            body.Add(new XElement("money", recontent?.refundInvoiceAmount));
                            body.Add(new XElement("pay_info", "银联_退货查询"));
                            body.Add(new XElement("payment", GetPayType(recontent?.thirdPartyName)));
                            num = -1;
                            continue;
                            #endregion
                        }

                    }

                    if (recontent?.errCode == "00")
                    {
                        // As in payment queries, these codes are still pending: the refund is
                        // queried again until the rounds run out.
                        if (recontent?.queryResCode == "1" || recontent?.queryResCode == "5" ||
                          recontent?.queryResCode == "FF")
                        {
                            #region 退款失败
                            // recontent.errCode is read without a null check, but this branch is
                            // reached only when errCode was "00", so recontent is not null here.
                            doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(recontent?.errInfo + "；" + recontent.errCode) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            num--;
                            #endregion
                            continue;
                        }
                    }
                    // Every other non-success reply ends the polling at once with a failure.
                    num = -1;
                    #region 退款失败
                    // If the reply did not deserialize and recontent is null, these unguarded
                    // reads throw NullReferenceException, which the general catch turns into the
                    // internal-error document.
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(recontent.errInfo + "；" + recontent.errCode) + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    #endregion
                }
            }
            catch (WebException exp)
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(exp.Message + exp.InnerException?.Message + content) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception error)
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(error.Message + error.InnerException?.Message + content) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument cur = new XmlDocument();
            cur.LoadXml(doc.ToString());
            return cur;
        }
        #endregion
        #region 撤销
        /// <summary>
        /// 撤销order_id  pay_nd  (二选一)
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="cancel_Id"></param>
        /// <param name="money"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
                                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));

            string content = "";

            try
            {

                //获取token
                if (string.IsNullOrEmpty(Token))
                {
                    Token = GetToken();
                }

                // A void needs only the merchant order id with the merchant and terminal codes.
                // pay_nd, cancel_Id and money are not sent.
                string json = JsonConvert.SerializeObject(new Dictionary<string, object> {
                  { "merchantOrderId", order_id},
                  { "merchantCode", config.mchntNoIn},
                  { "terminalCode",config.termNoIn}
                });

                NoPay.Submit.Log("ChinaTM", order_id + "======支付撤销报文：" + json);
                content = Tools.PostMoths(config.url + "/" + config.version + "/poslink/transaction/voidpayment", json, Token);
                NoPay.Submit.Log("ChinaTM", order_id + "======支付撤销报文：" + content);
                var recontent = JsonConvert.DeserializeObject<voidpaymentRelation>(content);

                // A single request decides the outcome; unlike Refund, there is no follow-up
                // query.
                if (recontent?.errCode == "00")
                {
                    #region 撤销成功
                    // The success body has no money element, unlike the other operations.
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("return_msg", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", recontent?.orderId));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("pay_info", "银联_撤销"));
                    body.Add(new XElement("payment", GetPayType(recontent?.thirdPartyName)));
                    #endregion
                }
                else
                {
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + System.Security.SecurityElement.Escape(recontent?.errInfo + "；" + recontent?.errCode) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception error)
            {
                // This one catch also covers network faults, so a WebException is reported as an
                // internal error and not retried.
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(error.Message + error.InnerException?.Message + content) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument cur = new XmlDocument();
            cur.LoadXml(doc.ToString());
            return cur;
        }
        #endregion
        #region 获取token
        /// <summary>
        /// Obtains a new access token. The request is signed with AppId, a local timestamp, a
        /// random nonce and the shared Key, and it is posted without a token. Errors are thrown,
        /// never returned, so callers meet them in their own handlers.
        /// </summary>
        public string GetToken()
        {
            try
            {
                // A GUID without hyphens gives a 32-character hexadecimal nonce, new for every
                // request.
                string nonce = Guid.NewGuid().ToString().Replace("-", string.Empty);
                // Local time to the second, as fourteen digits: year, month, day, hour, minute and
                // second in that order.
                string timestamp = DateTime.Now.ToString(@"yyyyMMddHHmmss");

                TokenModel t = new TokenModel();

                t.appId = config.AppId;
                t.timestamp = timestamp;
                t.nonce = nonce;
                // The signature is Tools.EncryptToSHA1 of the four values joined in this exact
                // order with no separators, then lowercased. Changing the order or the case
                // changes the signature.
                t.signature = Tools.EncryptToSHA1(config.AppId + timestamp + nonce + config.Key).ToLower();

                // The token path is fixed at /v1 and does not use config.version, unlike the
                // transaction endpoints.
                JObject joinfo = JObject.Parse(Tools.PostMoths(config.url + "/v1/token/access", JsonConvert.SerializeObject(t), string.Empty));

                // The token success code is "0000", not the "00" used in transaction replies. A
                // reply without errCode makes the indexer yield null and ToString throw
                // NullReferenceException, which the catch rethrows.
                if (joinfo["errCode"].ToString() == "0000")
                {
                    return joinfo["accessToken"].ToString();
                }
                else
                {
                    throw new Exception("获取token失败");
                }
            }
            catch (Exception exp)
            {
                // A WebException that carries an HTTP response has its error body read and turned
                // into a plain Exception with errInfo as its message and the WebException as inner
                // exception. Callers then meet it in their general catch and not in their
                // WebException catch.
                if (exp is WebException)
                {
                    var response = (exp as WebException).Response as HttpWebResponse;
                    String responseVal = String.Empty;
                    // Without a response, as on a timeout, the original exception is rethrown
                    // below, so Pay still sees a WebException.
                    if (response != null)
                    {
                        var statusCode = response.StatusCode;
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            string resp = reader.ReadToEnd();
                            // The body is read as JSON with errCode and errInfo. A body that is
                            // not JSON makes this call throw its own exception instead.
                            CancelEntity entity = JsonConvert.DeserializeObject<CancelEntity>(resp);
                            bool isOK = entity.errCode == "1000";
                            // When the failed token call returns an HTTP error body, its error
                            // text is thrown to the caller, so nothing is stored in Token.
                            throw new Exception(entity.errInfo, exp);
                        }
                    }
                }

                // This also rethrows the exception raised for a reply that was not "0000".
                throw exp;

            }


        }
        #endregion
        /// <summary>
        /// 功能描述:根据参数Key排序 参数类型必须实现IComparer接口
        /// </summary>
        /// <returns></returns>
        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            // Orders the pairs by key with ComparerString from YYPay.Submit, then joins them as
            // key=value pairs separated by &. Values are written as they are, with no URL
            // encoding.
            Dictionary<string, string> order = paramsMap.OrderBy(x => x.Key, new YYPay.Submit.ComparerString()).ToDictionary(x => x.Key, y => y.Value);

            StringBuilder buff = new StringBuilder();
            foreach (KeyValuePair<string, string> entry in order)
            {
                string value = entry.Value;
                string key = entry.Key;
                buff.Append(key + "=" + value + "&");
            }
            // Removes the trailing &: "a=1&b=2&" becomes "a=1&b=2" when the comparer puts a first.
            // An empty dictionary leaves an empty buffer, and Substring(0, -1) then throws
            // ArgumentOutOfRangeException.
            return buff.ToString().Substring(0, buff.ToString().Length - 1);
        }
        /// <summary>
        /// 获取当前时间搓
        /// </summary>
        /// <returns></returns>
        public static string GetTimeStamp()
        {
            DateTime span = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Milliseconds since the Unix epoch in UTC, as a decimal string. For example, 1.5
            // seconds after the epoch yields "1500". Convert.ToInt64 rounds the double to the
            // nearest whole millisecond.
            return (Convert.ToInt64((DateTime.Now.ToUniversalTime() - span).TotalMilliseconds)).ToString();
        }
        /// <summary>
        /// 获取支付类型
        /// </summary>
        /// <param name="typename"></param>
        /// <returns></returns>
        private string GetPayType(string typename)
        {
            // A null name, as from a missing gateway field, is treated as empty and so falls
            // through to 其他.
            typename = typename ?? "";

            string payName = "";
            // The checks run in this order and the first match wins, so a name that contains both
            // 微信 and 银联 yields 微信.
            if (typename.Contains("微信"))
            {
                payName = "微信";
            }
            else if (typename.Contains("银联"))
            {
                payName = "银联";
            }
            else if (typename.Contains("支付宝"))
            {
                payName = "支付宝";
            }
            else if (typename.Contains("数字货币"))
            {
                payName = "数字货币";
            }
            else if (typename.Contains("云闪付"))
            {
                payName = "云闪付";
            }
            else
            {
                payName = "其他";
            }
            // isacronym picks the format. "0" prefixes 银联, giving for example 银联支付宝; "1" returns
            // the short name alone; "2" returns one fixed label whatever the type.
            if (config.isacronym == "0")
            {
                return "银联"+ payName;
            }
            if (config.isacronym == "1")
            {
                return payName;
            }
            if (config.isacronym == "2")
            {
                return "银联天满支付";
            }
            // Any other setting is returned word for word as the label, and the detected type is
            // dropped.
            return config.isacronym;
        }
    }
}
