/*
 * Runs payment, status query and refund requests against a remote gateway through the ScrcuSdk
 * client, and returns each outcome as an XmlDocument shaped WU_ROOT/HEAD/BODY. The file-based
 * constructor reads gateway settings and keys from an encrypted config file into private fields,
 * and every business operation reuses them the same way. Each operation builds a java.util.HashMap
 * of request fields, calls a relative path, strips wrapping quotes from the header and body
 * strings with trimFirstAndLastChar, and parses both as JSON. Pay and Refund report success only
 * after the private Query confirms the order state by polling, while Inquire queries once.
 * GetPayment turns a pay-type code into the display label, shaped by the isacronym setting.
 */
using Common;
using Common.Enums;
using com.scrcu.opensdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NXPay.code;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Threading;
using NORVADEX.Pay.EvroLin.PayRecord;
using System.Web;
using Utils;

namespace PayBLL.NXPay
{
    /// <summary>
    /// With the parameterless constructor every configuration field stays null; the Handle* methods
    /// and trimFirstAndLastChar do not read those fields, while Pay, Inquire and Refund pass them
    /// to ScrcuSdk.getInstance and into the request.
    /// </summary>
    public class SubmitSDK
    {
        /// <summary>
        /// Relative paths handed to client.call after setDomainName(apiurl), one each for create,
        /// query and refund; VERSION is passed as the third argument of every call.
        /// </summary>
        private string create_url = "/open-gate/qrcodepay/OPC321560202000100000000";
        private string query_url = "/open-gate/qrcodepay/OPC321560202000100000300";
        private string refund_url = "/open-gate/qrcodepay/OPC321560202000100000200";
        private string VERSION = "1.0.0";
        /// <summary>
        /// Controls GetPayment's label: "0" or empty adds the fixed prefix to the name, "1" gives
        /// the bare name, "2" gives only the prefix, and any other value is itself returned as the
        /// label.
        /// </summary>
        private string isacronym;
        private string apiurl;
        private string appId;
        private string appSecret;
        private string mchtNo;
        private string pubk;
        private string signPubk;
        /// <summary>
        /// Filled from the config elements prik and signPrik. With appId, appSecret, openEPubKey
        /// and openSPubkey they go to ScrcuSdk.getInstance in the argument order appId, appSecret,
        /// openEPubKey, appEPrikey, openSPubkey, appSPrikey.
        /// </summary>
        private string appEPrikey;
        private string appSPrikey;
        private string openEPubKey;
        private string openSPubkey;
        public SubmitSDK(string filename, string orgid)
        {
            XElement m_xpath = null;
            try
            {
                // The config is decrypted with this machine's MAC address as the second argument
                // to DecryptFile. Element returns null for an absent element, so reading .Value on
                // any required element that is missing throws and skips every assignment after it.
                m_xpath = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                apiurl = m_xpath.Element("apiurl").Value.Trim();
                appId = m_xpath.Element("appId").Value.Trim();
                appSecret = m_xpath.Element("appSecret").Value.Trim();
                mchtNo = m_xpath.Element("mchtNo").Value.Trim();
                // mchtNolst holds a JSON array of ParamConfig. The first entry whose OrgID equals
                // orgid replaces the default mchtNo. With a null list, no match, or an empty
                // mchtNo on the match, the value from the mchtNo element stays. Example: entries
                // for orgs A and B with orgid B make every request carry B's merchant number.
                var paramConfigs = JsonConvert.DeserializeObject<List<ParamConfig>>(m_xpath.Element("mchtNolst").Value.Trim());
                string orgno = paramConfigs?.FirstOrDefault(x => x.OrgID == orgid)?.mchtNo;
                if (!string.IsNullOrEmpty(orgno))
                {
                    mchtNo = orgno;
                }
                pubk = m_xpath.Element("pubk").Value.Trim(); ;
                appEPrikey = m_xpath.Element("prik").Value.Trim(); ;
                signPubk = m_xpath.Element("signPubk").Value.Trim(); ;
                appSPrikey = m_xpath.Element("signPrik").Value.Trim();
                openEPubKey = m_xpath.Element("openEPubKey").Value.Trim();
                openSPubkey = m_xpath.Element("openSPubkey").Value.Trim();
                // The empty check runs on the untrimmed value, so a whitespace-only element passes
                // it and is stored as "" after Trim. GetPayment treats "" the same as "0".
                isacronym = (m_xpath.Element("isacronym") == null || string.IsNullOrEmpty(m_xpath.Element("isacronym").Value)) ? "0" : m_xpath.Element("isacronym").Value.Trim();
            }
            catch (Exception ex)
            {
                // The exception is only logged. The instance is still created, holding the fields
                // assigned before the failure; the remaining fields stay null.
                Submit.Log("NXPayException", "加载配置文件出错：" + ex.Message);
            }
        }

        public SubmitSDK()
        {
        }
        /// <summary>
        /// 提交
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money">实收</param>
        /// <param name="discountableMoney">折扣金额</param>
        /// <param name="auth_code"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info"></param>
        /// <param name="pay_typ"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string pay_typ, ref PayRecord pr)
        {
            // Starts the success-shaped reply, with an empty HEAD and BODY/RETURN_DATA. Every
            // failure path replaces XD with a fresh document whose HEAD carries TYPE, CODE, TITLE
            // and MESSAGE and whose BODY is empty, so RETURN_DATA reaches the caller only on
            // success.
            XDocument XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");


            XElement BODY = new XElement("RETURN_DATA");
            XD.Root.Add(new XElement("BODY", BODY));

            string result_code = String.Empty;//请求交易返回码 
            try
            {
                // A client is obtained on each call from the six credential values; the domain
                // comes from apiurl and the relative path from create_url.
                var client = ScrcuSdk.getInstance(appId, appSecret, openEPubKey, appEPrikey, openSPubkey, appSPrikey);
                client.setDomainName(apiurl);
                java.util.HashMap @params = new java.util.HashMap();
                // reqSsn is the caller's order_id, and the confirming Query later sends the same
                // value as origReqSsn to find this order. token carries auth_code, validTime is
                // 600, orderAmt is the decimal's ToString text, and reqTime is the local time as
                // yyyyMMddHHmmss.
                @params.put("reqSsn", order_id);
                @params.put("mchtNo", mchtNo);
                @params.put("token", auth_code);
                @params.put("mchtTermId", "00000000");
                @params.put("validTime", "600");
                @params.put("orderAmt", money.ToString());
                @params.put("orderDesc", subject);
                @params.put("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                ScrcuRequest scrcuRequest = new ScrcuRequest(@params);// 交易请求参数放置

                // The request is logged before devFpId is set, so the log shows only the HashMap
                // fields.
                Submit.Log("NXPay", order_id + " 支付请求报文：" + JsonConvert.SerializeObject(@params));
                // devFpId is set on the request object after construction, using the same fixed
                // value as every other call in this class.
                scrcuRequest.setRequestParam(scrcuRequest, "devFpId", "12345678900987654321123456789009");
                ScrcuResponse scrcuResponse = client.call(create_url, scrcuRequest,VERSION);
                // The SDK returns header and body as strings that may be wrapped in double quotes,
                // and stripping them lets JObject.Parse read the JSON object. Text that is not a
                // JSON object throws and ends in the generic system-error reply.
                string body = trimFirstAndLastChar(scrcuResponse.getBodyString(), "\"");
                string header = trimFirstAndLastChar(scrcuResponse.getHeaderString(), "\"");
                Submit.Log("NXPay", order_id + " 支付响应报文：header:" + header + ",body:" + body);
                JObject headerObj = JObject.Parse(header);
                JObject bodyObj = JObject.Parse(body);
                // Success needs both the header errorCode and the body respCode to equal ten
                // zeros. A missing errorCode key yields null here, and the ToString call throws
                // NullReferenceException, which ends in the system-error reply.
                if (headerObj["errorCode"].ToString() == "0000000000")
                {
                    if (bodyObj != null && bodyObj["respCode"].ToString() == "0000000000")
                    {
                        // An accepted request is not yet treated as paid. Query polls with a fresh
                        // reqSsn (local time to milliseconds followed by appId) and origReqSsn =
                        // order_id until the state leaves the pending set or the attempts run out.
                        // Only orderState "00" counts as paid, so a state still pending after the
                        // last poll lands in the failure branch below.
                        var query = Query(DateTime.Now.ToString("yyyyMMddHHmmssfff") + appId, order_id, "", true);
                        if (query.orderState == "00")
                        {
                            pr.Stt = Enum_PayStatuss.支付成功;
                            BODY.Add(new XElement("return_code", "SUCCESS"));

                            BODY.Add(new XElement("MESSAGE", Tools.GetOrderState(query.orderState)));
                            BODY.Add(new XElement("order_id", order_id));
                            // pay_nd takes requestId from the gateway header, not the caller's
                            // order_id.
                            BODY.Add(new XElement("pay_nd", headerObj["requestId"].ToString()));
                            BODY.Add(new XElement("money_type", "CNY"));
                            // The amount goes out in cents: money 12.34 becomes 1234.
                            // Convert.ToInt32 rounds a fractional cent to the nearest integer with
                            // ties to even, so 0.125 gives 12.
                            BODY.Add(new XElement("money", Convert.ToInt32(money * 100)));
                            BODY.Add(new XElement("pay_info", "四川农信支付_支付"));
                            BODY.Add(new XElement("payment", GetPayment(pay_typ)));
                        }
                        else
                        {
                            pr.Stt = Enum_PayStatuss.支付异常;
                            // The message joins query.respMsg, the raw orderState and its text
                            // from Tools.GetOrderState; pr.Stt is set to the error state.
                            XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + query.respMsg + ",支付状态：" + query.orderState + Tools.GetOrderState(query.orderState) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            Submit.Log("NXPay", "支付失败:" + XD.ToString());
                        }
                    }
                    else
                    {
                        pr.Stt = Enum_PayStatuss.支付异常;
                        // The header succeeded but respCode did not. The body's respMsg becomes
                        // the message, and the state reads as none because no query was made.
                        XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + bodyObj["respMsg"].ToString() + ",支付状态：无</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Submit.Log("NXPay", "支付失败:" + XD.ToString());
                    }
                }
                else
                {
                    pr.Stt = Enum_PayStatuss.支付异常;
                    // The header errorCode failed, so the header's errorMsg is shown and the body
                    // is not examined.
                    XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>农信远程错误</TITLE><MESSAGE>" + headerObj["errorMsg"].ToString() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Submit.Log("NXPay", "支付异常:" + XD.ToString());
                }
            }
            catch (System.Net.WebException e)
            {
                pr.Stt = Enum_PayStatuss.支付异常;
                // Network failures from the call get CODE 400, while every other failure uses 200.
                // Escape turns <, >, &, quotes and apostrophes into entities, so the exception
                // text parses as element content.
                XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>网络错误</TITLE><MESSAGE>Micropay API interface call failure, return_msg :" + System.Security.SecurityElement.Escape(result_code + e.Message + e.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Submit.Log("NXPay", "网络错误:" + XD.ToString());
            }
            catch (Exception ex)
            {
                pr.Stt = Enum_PayStatuss.支付异常;
                XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>Micropay API interface call failure, return_msg :" + System.Security.SecurityElement.Escape(result_code + ex.Message + ex.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Submit.Log("NXPay", "下单异常:" + XD.ToString());
            }
            // The XDocument is serialized and reloaded into an XmlDocument, which is the type
            // callers receive.
            XmlDocument resultXmldoc = new XmlDocument();
            resultXmldoc.LoadXml(XD.ToString());
            return resultXmldoc;
        }


        #region 农村信用云支付查询
        /// <summary>
        /// 农村信用云支付查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_no"></param>
        /// <param name="pay_typ"></param>
        /// <param name="pr"></param>
        public XmlDocument Inquire(string order_id, string pay_no, string pay_typ, ref QueryRecord pr)
        {
            // Same reply shape as Pay: success fills RETURN_DATA, and each failure replaces XD
            // with a HEAD-only error document and sets pr.Stt. The success path leaves pr
            // untouched.
            XDocument XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement BODY = new XElement("RETURN_DATA");
            XD.Root.Add(new XElement("BODY", BODY));

            try
            {
                string payType = pay_typ;
                // A single query: isFor is false, so there is one attempt and no waiting. reqSsn
                // is pay_no followed by one random digit from 0 to 8, because Next's upper bound
                // is exclusive; pay_no "A1" may give "A15". origReqSsn is the order_id being
                // looked up.
                QueryResult queryResult = Query(pay_no + new Random().Next(0, 9), order_id, "");
                // Only "00" fills the success body. Every other state, including a still-pending
                // one, is reported as a query failure together with the state's text.
                if (queryResult.orderState == "00")
                {
                    BODY.Add(new XElement("return_code", "SUCCESS"));

                    BODY.Add(new XElement("MESSAGE", Tools.GetOrderState(queryResult.orderState)));
                    BODY.Add(new XElement("order_id", order_id));
                    BODY.Add(new XElement("pay_nd", pay_no));
                    BODY.Add(new XElement("money_type", "CNY"));
                    // money comes from the gateway's txnAmt string in whole currency units,
                    // converted to cents: "8.80" becomes 880. A non-numeric txnAmt throws and ends
                    // in the system-error reply.
                    BODY.Add(new XElement("money", Convert.ToInt32(Convert.ToDecimal(queryResult.txnAmt) * 100)));
                    BODY.Add(new XElement("pay_info", "四川农信支付_查询"));
                    BODY.Add(new XElement("payment", GetPayment(payType)));
                }
                else
                {
                    pr.Stt = Enum_PayStatuss.支付异常;
                    XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>" + queryResult.respMsg + ",支付状态：" + queryResult.orderState + Tools.GetOrderState(queryResult.orderState) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Submit.Log("NXPay", "查询失败：" + XD.ToString());
                }
            }
            catch (Exception ex)
            {
                pr.Stt = Enum_PayStatuss.支付异常;
                // The message holds ex.Message followed by the whole exception text from ToString,
                // stack trace included, escaped for XML.
                XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Submit.Log("NXPay", "查询异常：" + XD.ToString());
            }
            XmlDocument resultXmldoc = new XmlDocument();
            resultXmldoc.LoadXml(XD.ToString());
            return resultXmldoc;
        }
        #endregion

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="out_trade_no"></param>
        /// <param name="origOrderNo"></param>
        /// <param name="refund_amount"></param>
        /// <param name="pay_typ"></param>
        /// <param name="reason"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Refund(string out_trade_no, string origOrderNo, decimal refund_amount, string pay_typ, string reason, ref RefundRecord pr)
        {
            // Same reply shape as Pay; pr.Stt is set only on the failure paths.
            XDocument XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");


            XElement BODY = new XElement("RETURN_DATA");
            XD.Root.Add(new XElement("BODY", BODY));
            try
            {
                var client = ScrcuSdk.getInstance(appId, appSecret, openEPubKey, appEPrikey, openSPubkey, appSPrikey);
                client.setDomainName(apiurl);
                java.util.HashMap @params = new java.util.HashMap();
                // reqSsn is the new refund serial and origReqSsn is the serial of the original
                // payment. orderAmt is the refund amount's ToString text, and an empty or
                // whitespace reason is sent as the default description.
                @params.put("reqSsn", out_trade_no);
                @params.put("mchtNo", mchtNo);
                @params.put("origReqSsn", origOrderNo);
                @params.put("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                @params.put("orderAmt", refund_amount.ToString());
                @params.put("orderDesc", string.IsNullOrWhiteSpace(reason) ? "退款" : reason);

                ScrcuRequest scrcuRequest = new ScrcuRequest(@params);// 交易请求参数放置
                Submit.Log("NXPay", origOrderNo + " 退款请求报文：" + JsonConvert.SerializeObject(@params));
                scrcuRequest.setRequestParam(scrcuRequest, "devFpId", "12345678900987654321123456789009");
                ScrcuResponse scrcuResponse = client.call(refund_url, scrcuRequest,VERSION);
                string body = trimFirstAndLastChar(scrcuResponse.getBodyString(), "\"");
                string header = trimFirstAndLastChar(scrcuResponse.getHeaderString(), "\"");
                Submit.Log("NXPay", origOrderNo + " 退款响应报文：header:" + header + ",body:" + body);
                JObject headerObj = JObject.Parse(header);
                JObject bodyObj = JObject.Parse(body);
                // Header and body codes are checked in one condition, so a failure of either leads
                // to the combined errorMsg-plus-respMsg reply.
                if (headerObj["errorCode"].ToString() == "0000000000" && bodyObj["respCode"].ToString() == "0000000000")
                {
                    string payType = pay_typ;
                    // The refund is confirmed by polling Query on out_trade_no, the refund's own
                    // serial, with the same timestamp-plus-appId reqSsn scheme as Pay. Only state
                    // "00" yields the SUCCESS body.
                    var query = Query(DateTime.Now.ToString("yyyyMMddHHmmssfff") + appId, out_trade_no, "", true);
                    if (query.orderState == "00")
                    {
                        BODY.Add(new XElement("return_code", "SUCCESS"));

                        BODY.Add(new XElement("MESSAGE", Tools.GetOrderState(query.orderState)));
                        BODY.Add(new XElement("order_id", out_trade_no));
                        BODY.Add(new XElement("pay_nd", headerObj["requestId"].ToString()));
                        BODY.Add(new XElement("money_type", "CNY"));
                        // Cents come from refund_amount as in Pay, so a 5.00 refund reports 500.
                        BODY.Add(new XElement("money", Convert.ToInt32(refund_amount * 100)));
                        BODY.Add(new XElement("pay_info", "农信支付_退款"));
                        BODY.Add(new XElement("payment", GetPayment(payType)));
                    }
                    else
                    {
                        pr.Stt = Enum_PayStatuss.支付异常;
                        XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + query.respMsg + ",支付状态：" + query.orderState + Tools.GetOrderState(query.orderState) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Submit.Log("NXPay", "退款失败：" + XD.ToString());
                    }
                }
                else
                {
                    pr.Stt = Enum_PayStatuss.支付异常;
                    // Both messages are joined without a separator. If either key is absent, its
                    // ToString call throws and the generic catch reports the exception instead.
                    XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>" + headerObj["errorMsg"].ToString() + bodyObj["respMsg"].ToString() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Submit.Log("NXPay", "退款:" + XD.ToString());
                }
            }
            catch (Exception ex)
            {
                pr.Stt = Enum_PayStatuss.支付异常;
                XD = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Submit.Log("NXPay", "退款异常:" + XD.ToString());
            }
            XmlDocument resultXmldoc = new XmlDocument();
            resultXmldoc.LoadXml(XD.ToString());
            return resultXmldoc;
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="reqSsn"></param>
        /// <param name="origReqSsn"></param>
        /// <param name="origReqTime"></param>
        /// <returns></returns>
        private QueryResult Query(string reqSsn, string origReqSsn, string origReqTime, bool isFor = false)
        {
            // Attempt count is 1 for a single lookup. With isFor it comes from the LMPollingTimes
            // app setting, or 45 when that setting is unset or empty. A non-numeric setting throws
            // FormatException before the try, so the exception reaches the caller.
            int num = 1;
            if (isFor)
            {
                string PollingTimesStr = ConfigurationManager.AppSettings["LMPollingTimes"];
                num = Convert.ToInt32(string.IsNullOrEmpty(PollingTimesStr) ? "45" : PollingTimesStr); // 查询次数
            }
            // Returned unchanged when no attempt gets a successful header, so callers then see the
            // default-constructed result.
            QueryResult queryResult = new QueryResult();
            try
            {
                var client = ScrcuSdk.getInstance(appId, appSecret, openEPubKey, appEPrikey, openSPubkey, appSPrikey);
                client.setDomainName(apiurl);
                java.util.HashMap @params = new java.util.HashMap();
                @params.put("reqSsn", reqSsn);
                @params.put("mchtNo", mchtNo);
                @params.put("origReqSsn", origReqSsn);
                @params.put("origReqTime", "");//时间格式为yyyyMMddHHmmss
                @params.put("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                // The request object is built once and reused for every attempt, so each poll
                // carries the same reqSsn and reqTime.
                ScrcuRequest scrcuRequest = new ScrcuRequest(@params);// 交易请求参数放置
                Submit.Log("NXPay", origReqSsn + " 查询请求报文：" + JsonConvert.SerializeObject(@params));
                // The loop ends when num reaches zero or when a final state sets num to -1, which
                // makes the post-decrement test -1 > 0 fail. With 45 attempts there are up to 45
                // calls and a two-second pause after each pending answer. A header failure skips
                // both the parse and the pause, so the next attempt follows at once.
                while (num-- > 0)
                {
                    scrcuRequest.setRequestParam(scrcuRequest, "devFpId", "12345678900987654321123456789009");
                    ScrcuResponse scrcuResponse = client.call(query_url, scrcuRequest,VERSION);
                    string body = trimFirstAndLastChar(scrcuResponse.getBodyString(), "\"");
                    string header = trimFirstAndLastChar(scrcuResponse.getHeaderString(), "\"");
                    Submit.Log("NXPay", origReqSsn + " 查询响应报文：header:" + header + ",body:" + body);
                    JObject headerObj = JObject.Parse(header);
                    JObject bodyObj = JObject.Parse(body);
                    if (headerObj["errorCode"].ToString() == "0000000000")
                    {
                        // The body is deserialized into QueryResult. A null result returns
                        // respCode "-1" with the raw body as the message.
                        queryResult = JsonConvert.DeserializeObject<QueryResult>(body);
                        if (queryResult == null)
                        {
                            return new QueryResult { respCode = "-1", respMsg = body };
                        }
                        else if (new[] { "10", "11", "12", "13", "" }.Contains(queryResult.orderState))
                        {
                            Thread.Sleep(2000);
                        }
                        else
                        {
                            num = -1;
                        }
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                // Failures become a result with respCode "-1" and the error text. Callers treat
                // any orderState other than "00" as not paid. The network case is not logged here,
                // unlike the generic case below.
                queryResult = new QueryResult { respCode = "-1", respMsg = "网络异常:" + e.Message };
            }
            catch (Exception ex)
            {
                Submit.Log("NXPay", "查询异常：" + JsonConvert.SerializeObject(ex));
                queryResult = new QueryResult { respCode = "-1", respMsg = ex.Message };
            }
            return queryResult;
        }

        #region 在线接口
        /// <summary>
        /// 日终对账
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="appSecret"></param>
        public void HandleOnlinepay(string appId, string appSecret, string appEPrikey, string appSPrikey, string openEPubKey, string openSPubkey)
        {
            // Sends a reconciliation request with fixed literal values and the caller's
            // credentials. The domain already ends in the gateway prefix, so the relative path
            // leaves it out. Header and body are parsed and then dropped, so the only effects are
            // the remote request and the log lines. With no catch, any failure reaches the caller.
            string baseUrl = "https://open-test.scrcu.com:9051/open-gate";
            var client = ScrcuSdk.getInstance(appId, appSecret, openEPubKey, appEPrikey, openSPubkey, appSPrikey);
            client.setDomainName(baseUrl);
            java.util.HashMap @params = new java.util.HashMap();
            @params.put("reqSsn", "POSTEST202203171106");
            @params.put("mchtNo", "129765100270890");
            @params.put("settleDate", "20200820");
            @params.put("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
            ScrcuRequest scrcuRequest = new ScrcuRequest(@params);// 交易请求参数放置
            Submit.Log("NXPay", "请求报文：" + JsonConvert.SerializeObject(@params));
            scrcuRequest.setRequestParam(scrcuRequest, "devFpId", "12345678900987654321123456789009");
            ScrcuResponse scrcuResponse = client.call("/qrcodepay/OPC321560202000100000400", scrcuRequest,VERSION);
            string body = trimFirstAndLastChar(scrcuResponse.getBodyString(), "\"");
            string header = trimFirstAndLastChar(scrcuResponse.getHeaderString(), "\"");
            Submit.Log("NXPay", "响应报文：header:" + header + ",body:" + body);
            JObject headerObj = JObject.Parse(header);
            JObject bodyObj = JObject.Parse(body);
        }
        #endregion

        #region 示例
        public void HandlePay()
        {
            // Same steps as Pay but with local empty credentials, literal request values, no
            // status check and no catch. After parsing the reply it calls HandleRefund and then
            // HandleOnlinepay, passing the empty credentials on.
            var baseUrl = "https://open-test.scrcu.com:9051";//测试环境
            var appId = "";
            var appSecret = "";
            var appEPrikey = "";
            var appSPrikey = "";
            var openEPubKey = "";
            var openSPubkey = "";
            var client = ScrcuSdk.getInstance(appId, appSecret, openEPubKey, appEPrikey, openSPubkey, appSPrikey);
            client.setDomainName(baseUrl);
            java.util.HashMap @params = new java.util.HashMap();
            @params.put("reqSsn", "c7c123456mhgca8zxc9458737912gb60");
            @params.put("mchtNo", "129765100270890");
            @params.put("token", "134517664659024817");
            @params.put("mchtTermId", "00000000");
            @params.put("validTime", "600");
            @params.put("orderAmt", "0.01");
            @params.put("orderDesc", "测试");
            @params.put("notifyUrl", "http://testpay.test.cn/mvc/test.do");
            @params.put("reqTime", "20200712103647");
            ScrcuRequest scrcuRequest = new ScrcuRequest(@params);// 交易请求参数放置
            Submit.Log("NXPay", " 支付请求报文：" + JsonConvert.SerializeObject(@params));
            scrcuRequest.setRequestParam(scrcuRequest, "devFpId", "12345678900987654321123456789009");
            ScrcuResponse scrcuResponse = client.call("/open-gate/qrcodepay/OPC321560202000100000000", scrcuRequest,VERSION);
            string body = trimFirstAndLastChar(scrcuResponse.getBodyString(), "\"");
            string header = trimFirstAndLastChar(scrcuResponse.getHeaderString(), "\"");
            Submit.Log("NXPay", "支付响应报文：header:" + header + ",body:" + body);
            JObject headerObj = JObject.Parse(header);
            JObject bodyObj = JObject.Parse(body);
            HandleRefund(appId, appSecret, appEPrikey, appSPrikey, openEPubKey, openSPubkey);
            HandleOnlinepay(appId, appSecret, appEPrikey, appSPrikey, openEPubKey, openSPubkey);
        }

        #region 订单查询
        public void HandleQueryOpenid(string appId, string appSecret, string appEPrikey, string appSPrikey, string openEPubKey, string openSPubkey)
        {
            // Sends a status query with fixed serials and times against the query path without the
            // prefix; the parsed reply is discarded.
            var baseUrl = "https://open-test.scrcu.com:9051/open-gate";//测试环境
            var client = ScrcuSdk.getInstance(appId, appSecret, openEPubKey, appEPrikey, openSPubkey, appSPrikey);
            client.setDomainName(baseUrl);
            java.util.HashMap @params = new java.util.HashMap();
            @params.put("reqSsn", "c7c12345678pca8zxc9458737912hb98");
            @params.put("mchtNo", "129765100270890");
            @params.put("origReqSsn", "c7c12345678pca8zxc9458737912hb60");
            @params.put("origReqTime", "20200712103647");
            @params.put("reqTime", "20200901103647");
            ScrcuRequest scrcuRequest = new ScrcuRequest(@params);// 交易请求参数放置
            Submit.Log("NXPay", "查询请求报文：" + JsonConvert.SerializeObject(@params));
            scrcuRequest.setRequestParam(scrcuRequest, "devFpId", "12345678900987654321123456789009");
            ScrcuResponse scrcuResponse = client.call("/qrcodepay/OPC321560202000100000300", scrcuRequest,VERSION);
            string body = trimFirstAndLastChar(scrcuResponse.getBodyString(), "\"");
            string header = trimFirstAndLastChar(scrcuResponse.getHeaderString(), "\"");
            Submit.Log("NXPay", "查询响应报文：header:" + header + ",body:" + body);
            JObject headerObj = JObject.Parse(header);
            JObject bodyObj = JObject.Parse(body);
        }
        #endregion

        #region 退款
        public void HandleRefund(string appId, string appSecret, string appEPrikey, string appSPrikey, string openEPubKey, string openSPubkey)
        {
            var baseUrl = "https://open-test.scrcu.com:9051/open-gate";//测试环境
            // The six arguments are overwritten with the fixed strings below, so the values a
            // caller passes, including those from HandlePay, never reach getInstance.
            appId = "YOUR_APP_ID";
            appSecret = "YOUR_APP_SECRET";
            appEPrikey = "YOUR_APP_ENCRYPT_PRIVATE_KEY";
            appSPrikey = "YOUR_APP_SIGN_PRIVATE_KEY";
            openEPubKey = "3A743B476533D137EAA130F266501CAAE6D0870B1CAF0934D1CA5566F90B763F5B11C4A57B402C102C956ADF0DFDA3BD91F2843C648EAF159A9B08C0C8ACF541";
            openSPubkey = "7EAFB55A843DCBB33E07E4E59D3AF14216768CC0C8055985633AC753E29F9A5C07586CDBC9806CD31F66B17B12B07193B3C471C3A707C07E793D42B676AF80B1";
            var client = ScrcuSdk.getInstance(appId, appSecret, openEPubKey, appEPrikey, openSPubkey, appSPrikey);
            client.setDomainName(baseUrl);
            java.util.HashMap @params = new java.util.HashMap();
            @params.put("reqSsn", "c7c19nh5678pca80959458737980331b");
            @params.put("mchtNo", "129765100270890");
            @params.put("origReqSsn", "c7c12345678pcg8zxc9458737912hb60");
            @params.put("reqTime", "20200902103647");
            @params.put("orderAmt", "0.01");
            @params.put("orderDesc", "退款");
            ScrcuRequest scrcuRequest = new ScrcuRequest(@params);// 交易请求参数放置
            Submit.Log("NXPay", "请求报文：" + JsonConvert.SerializeObject(@params));
            scrcuRequest.setRequestParam(scrcuRequest, "devFpId", "12345678900987654321123456789009");
            ScrcuResponse scrcuResponse = client.call("/qrcodepay/OPC321560202000100000200", scrcuRequest,VERSION);
            string body = trimFirstAndLastChar(scrcuResponse.getBodyString(), "\"");
            string header = trimFirstAndLastChar(scrcuResponse.getHeaderString(), "\"");
            Submit.Log("NXPay", "退款响应报文：header:" + header + ",body:" + body);
            JObject headerObj = JObject.Parse(header);
            JObject bodyObj = JObject.Parse(body);
        }
        /// <summary>
        /// Repeatedly strips the given character from both ends until neither end has it.
        /// A quote at both ends is removed in one pass: "\"abc\"" becomes "abc".
        /// </summary>
        public string trimFirstAndLastChar(string source, string element)
        {
            // Each pass removes at most one leading and one trailing occurrence, and the flags
            // then decide whether another pass is needed; two quotes on each side of a value take
            // two passes.
            bool beginIndexHasChar = true;
            bool endIndexHasChar = true;

            do
            {
                // 去除 source 头部的指定字符
                int beginIndex = source.IndexOf(element) == 0 ? 1 : 0;

                // 去除 source 尾部的指定字符
                int endIndex = source.Length > 0 && source.LastIndexOf(element) + 1 == source.Length ? source.LastIndexOf(element) : source.Length;

                // Math.Max keeps the substring length from going negative when the start and end
                // cut points cross.
                source = source.Substring(beginIndex, Math.Max(endIndex - beginIndex, 0));

                beginIndexHasChar = (source.IndexOf(element) == 0);
                endIndexHasChar = source.Length > 0 && (source.LastIndexOf(element) + 1 == source.Length);
            } while (beginIndexHasChar || endIndexHasChar);

            return source;
        }

        #endregion
        #endregion


        /// <summary>
        /// 交易方式
        /// </summary>
        /// <param name="pay_Type"></param>
        /// <returns></returns>
        private string GetPayment(string pay_Type)
        {
            // Codes "001" to "006" each map to a wallet name, and anything else, null included,
            // falls back to the "001" name. Example: "004" with isacronym "1" returns only that
            // name, with "2" only the fixed prefix, and with "0" the prefix followed by the name.
            string retunValue = "";
            switch (pay_Type)
            {
                case "002":
                    retunValue = "支付宝";
                    break;
                case "001":
                    retunValue = "微信";
                    break;
                case "003":
                    retunValue = "翼支付";
                    break;
                case "004":
                    retunValue = "京东";
                    break;
                case "005":
                    retunValue = "云闪付";
                    break;
                case "006":
                    retunValue = "QQ钱包";
                    break;
                default:
                    retunValue = "微信";
                    break;
            }
            // A null isacronym, as after the parameterless constructor, also takes the prefixed
            // branch.
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "农信" + retunValue;
            }
            else if (isacronym == "1")
            {
                return retunValue;
            }
            else if (isacronym == "2")
            {
                return "农信";
            }
            else
            {
                // Any other configured value becomes the label verbatim, whatever pay_Type is.
                return isacronym;
            }
        }
    }
}
