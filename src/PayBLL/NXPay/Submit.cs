/*
 * Submits scan-code payments, order queries and refunds to a remote JSON gateway, and turns each
 * outcome into an XML reply with a WU_ROOT/HEAD/BODY layout. The constructor loads a decrypted
 * configuration file into instance fields, which every later call reads. Each public operation
 * either hands off to SubmitSDK when isSdk is "1", or builds a Hashtable of request fields, runs
 * it through Tools to get a request model, a body with its fmKey and a signature, and posts it to
 * apiurl plus an operation path. Pay and Refund confirm their outcome by polling the private Query
 * method, while Inquire calls it once. Failures set the record's status to FAIL through
 * PayRecordHelp and replace the whole reply with a HEAD-only document carrying a title and
 * message.
 */
using Common;
using Common.Enums;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.NXPay.code;
using NORVADEX.Pay.EvroLin.PayRecord;
using NoPaySubmit = NORVADEX.Pay.EvroLin.NoPay.Submit;

namespace PayBLL.NXPay
{
    /// <summary>
    /// One instance holds the configuration for one file and organisation, so a caller builds it
    /// once and then calls Pay, Inquire or Refund on it.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// 渠道日志, 写入 NoPay 日志
        /// </summary>
        public static void Log(string name, string msg)
        {
            // Only forwards to the NoPay logger, so channel entries end up in the same log as that
            // channel's.
            NoPaySubmit.Log(name, msg);
        }

        /// <summary>
        /// Controls the payment label built by GetPayment: "0" or empty adds the fixed prefix, "1"
        /// gives the bare name, "2" gives only the prefix, and any other value is returned
        /// unchanged as the label.
        /// </summary>
        private string isacronym;
        private string apiurl;
        private string appId;
        private string appSecret;
        private string mchtNo;
        private string pubk;
        private string prik;
        private string signPubk;
        private string signPrik;
        /// <summary>
        /// When this is "1", every public operation is delegated to SubmitSDK and none of the HTTP
        /// code below runs.
        /// </summary>
        public string isSdk;
        /// <summary>
        /// Filename and Orgid are kept only so the SubmitSDK delegate can be built from the same
        /// configuration source.
        /// </summary>
        private string Filename;
        private string Orgid;
        //支付下单
        private string create_url = "/open-gate/qrcodepay/OPC321560202000100000000";

        //查询交易
        private string query_url = "/open-gate/qrcodepay/OPC321560202000100000300";

        //退款申请
        private string refund_url = "/open-gate/qrcodepay/OPC321560202000100000200";

        /// <summary>
        /// form表单加载配置
        /// </summary>
        public Submit(string filename, string orgid)
        {
            XElement config = null;
            try
            {
                Filename = filename;
                Orgid = orgid;

                // The file is decrypted with this machine's MAC address from GetSystemInfo, so a
                // file prepared on one machine is read here only when that call can decrypt it
                // with this machine's address.
                config = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());


                // A missing required element throws NullReferenceException here or further down;
                // the catch below only logs it, so construction still succeeds and every field not
                // yet assigned stays null.
                apiurl = config.Element("apiurl").Value.Trim();

                appId = config.Element("appId").Value.Trim();
                appSecret = config.Element("appSecret").Value.Trim();
                mchtNo = config.Element("mchtNo").Value.Trim();
                // mchtNolst is a JSON array of ParamConfig entries; the first entry whose OrgID
                // equals orgid overrides the default mchtNo, and no match or an empty mchtNo keeps
                // the value read from the mchtNo element.
                var mchtNolst = JsonConvert.DeserializeObject<List<ParamConfig>>(config.Element("mchtNolst").Value.Trim());
                string temMchtNo = mchtNolst?.FirstOrDefault(x => x.OrgID == orgid)?.mchtNo;
                if (!string.IsNullOrEmpty(temMchtNo))
                {
                    mchtNo = temMchtNo;
                }

                pubk = config.Element("pubk").Value.Trim();
                prik = config.Element("prik").Value.Trim();

                signPubk = config.Element("signPubk").Value.Trim();
                signPrik = config.Element("signPrik").Value.Trim();

                // Both optional flags fall back to "0" when their element is absent or empty,
                // which keeps the direct HTTP path and the prefixed label as the defaults.
                isacronym = (config.Element("isacronym") == null || string.IsNullOrEmpty(config.Element("isacronym").Value)) ? "0" : config.Element("isacronym").Value.Trim();
                isSdk = (config.Element("isSdk") == null || string.IsNullOrEmpty(config.Element("isSdk").Value)) ? "0" : config.Element("isSdk").Value.Trim();
            }
            catch (Exception ex)
            {
                NoPaySubmit.Log("NXPayException", "加载配置文件出错：" + ex.Message);
            }
        }


        /// <summary>
        /// 微信，支付宝，数字人民币付款
        /// </summary>
        /// <param name="auth_code">扫描顾客的付款码</param>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string pay_typ, ref PayRecord pr)
        {
            if (isSdk == "1")
            {
                // The delegate is built fresh on each call from the stored file name and
                // organisation, so it reloads the configuration itself.
                return new SubmitSDK(Filename, Orgid).Pay(order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, pay_typ, ref pr);
            }
            // Skeleton for the success reply: an empty HEAD and a BODY whose RETURN_DATA element
            // re is filled in only when the payment is confirmed.
            var return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement re = new XElement("RETURN_DATA");
            return_xml.Root.Add(new XElement("BODY", re));
            // Declared outside the try so the catch blocks can put the raw gateway response, if
            // any arrived, into their error messages.
            string res = string.Empty;
            try
            {

                Hashtable hashtable = new Hashtable();
                // order_id is sent as reqSsn, and the confirming Query below looks the payment up
                // by this same value as origReqSsn.
                hashtable.Add("reqSsn", order_id);
                hashtable.Add("mchtNo", mchtNo);
                hashtable.Add("token", auth_code);
                hashtable.Add("mchtTermId", "00000000");
                hashtable.Add("validTime", "600");

                hashtable.Add("orderAmt", money.ToString());
                hashtable.Add("orderDesc", subject);
                // Local clock time as 14 digits, with no separators.
                hashtable.Add("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));

                // The order of these steps matters: the body is replaced and fmKey added to the
                // header before GetSignData runs, and signData is added only afterwards, so the
                // signature covers the header and the final body but never itself.
                NXRequestModel nXRequestModel = Tools.getJsonParam(hashtable, appId, appSecret);
                Tuple<string, string> tuple = Tools.GetBody_fmkey(nXRequestModel.body, pubk, prik);
                nXRequestModel.body = tuple.Item1;
                nXRequestModel.header.Add("fmKey", tuple.Item2);
                string signData = Tools.GetSignData(nXRequestModel.header, tuple.Item1, signPubk, signPrik);
                nXRequestModel.header.Add("signData", signData);
                NoPaySubmit.Log("NXPay", order_id + "请求报文：" + JsonConvert.SerializeObject(nXRequestModel));
                res = HttpUtil.HttpPost(apiurl + create_url, JsonConvert.SerializeObject(nXRequestModel));
                NoPaySubmit.Log("NXPay", order_id + "支付响应：" + res);
                JObject response = JObject.Parse(res);
                // A header errorCode of "0000000000" only means the gateway accepted the request;
                // the decoded body's respCode and then the polled order state decide the payment
                // result.
                if (response["header"]["errorCode"].ToString() == "0000000000")
                {
                    JObject bodyJson = JObject.Parse(Tools.GetRespsonBody(response["body"].ToString(), response["header"]["fmKey"].ToString(), pubk, prik));
                    if (bodyJson != null && bodyJson["respCode"].ToString() == "0000000000")
                    {
                        // The lookup needs its own reqSsn, built from a millisecond timestamp plus
                        // appId, so it does not repeat order_id; isFor true makes Query keep
                        // asking while the order is still pending.
                        QueryResult queryResult = Query(DateTime.Now.ToString("yyyyMMddHHmmssfff") + appId, order_id, "", true);
                        // Only state "00" counts as paid; every other final or still pending state
                        // after polling ends up in the failure reply.
                        if (queryResult.orderState == "00")
                        {
                            ((PayRecordHelp)pr).Stt = Enum_PayStatuss.SUCCESS;
                            re.Add(new XElement("return_code", "SUCCESS"));
                            re.Add(new XElement("MESSAGE", Tools.GetOrderState(queryResult.orderState)));
                            re.Add(new XElement("order_id", order_id));
                            // pay_nd carries the requestId that Tools.getJsonParam placed in the
                            // request header, not an identifier returned by the gateway.
                            re.Add(new XElement("pay_nd", nXRequestModel.header["requestId"].ToString()));
                            re.Add(new XElement("money_type", "CNY"));
                            // The amount is reported in cents: 12.34 becomes 1234; Convert.ToInt32
                            // rounds a half cent to even, so 12.345 gives 1234.
                            re.Add(new XElement("money", Convert.ToInt32(money * 100)));
                            re.Add(new XElement("pay_info", "四川农信支付_支付"));
                            re.Add(new XElement("payment", GetPayment(pay_typ)));
                        }
                        else
                        {
                            ((PayRecordHelp)pr).Stt = Enum_PayStatuss.FAIL;
                            // Replacing return_xml drops the BODY skeleton, so a failure reply has
                            // an empty BODY and the reason only in HEAD/MESSAGE, with the state
                            // code and its text from Tools.GetOrderState.
                            return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + queryResult.respMsg + ",支付状态：" + queryResult.orderState + Tools.GetOrderState(queryResult.orderState) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            NoPaySubmit.Log("NXPay", "支付失败:" + return_xml.ToString());
                        }
                    }
                    else
                    {
                        ((PayRecordHelp)pr).Stt = Enum_PayStatuss.FAIL;
                        return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + bodyJson["respMsg"].ToString() + ",支付状态：无</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        NoPaySubmit.Log("NXPay", "支付失败:" + return_xml.ToString());
                    }
                }
                else
                {
                    ((PayRecordHelp)pr).Stt = Enum_PayStatuss.FAIL;
                    // The header's errorMsg becomes the message when the gateway rejects the
                    // request outright.
                    return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>农信远程错误</TITLE><MESSAGE>" + response["header"]["errorMsg"].ToString() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NoPaySubmit.Log("NXPay", "支付异常:" + return_xml.ToString());
                }
            }
            catch (WebException wex)
            {
                ((PayRecordHelp)pr).Stt = Enum_PayStatuss.FAIL;
                // Network failures are the only case reported with CODE 400; the message is
                // escaped with SecurityElement.Escape so that raw response text cannot break the
                // XML parse.
                return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>网络错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape("Micropay API interface call failure, return_msg :" + res + wex.Message + wex.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                NoPaySubmit.Log("NXPay", "网络错误:" + return_xml.ToString());
            }
            catch (Exception ex)
            {
                ((PayRecordHelp)pr).Stt = Enum_PayStatuss.FAIL;
                return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape("Micropay API interface call failure, return_msg :" + res + ex.Message + ex.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                NoPaySubmit.Log("NXPay", "下单异常:" + return_xml.ToString());
            }
            // Each path builds an XDocument, and the reply is converted to an XmlDocument by
            // serialising it and loading the text.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(return_xml.ToString());
            return doc;
        }

        public XmlDocument Inquire(string order_id, string pay_no, string pay_typ, ref QueryRecord pr)
        {
            if (isSdk == "1")
            {
                return new SubmitSDK(Filename, Orgid).Inquire(order_id, pay_no, pay_typ, ref pr);
            }
            var return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement re = new XElement("RETURN_DATA");
            return_xml.Root.Add(new XElement("BODY", re));
            try
            {
                // Inquire makes a single query attempt; its reqSsn is pay_no plus one random digit
                // from 0 to 8, so pay_no "P100" might give "P1003", while order_id is the order
                // being looked up.
                QueryResult result = Query(pay_no + new Random().Next(0, 9).ToString(), order_id, "");
                if (result.orderState == "00")
                {
                    re.Add(new XElement("return_code", "SUCCESS"));
                    re.Add(new XElement("MESSAGE", Tools.GetOrderState(result.orderState)));
                    re.Add(new XElement("order_id", order_id));
                    re.Add(new XElement("pay_nd", pay_no));
                    re.Add(new XElement("money_type", "CNY"));
                    // Here the reported amount comes from the gateway's txnAmt, parsed as a
                    // decimal and turned into cents, so "8.50" becomes 850.
                    re.Add(new XElement("money", Convert.ToInt32(Convert.ToDecimal(result.txnAmt) * 100)));
                    re.Add(new XElement("pay_info", "四川农信支付_查询"));
                    re.Add(new XElement("payment", GetPayment(pay_typ)));
                }
                else
                {
                    ((PayRecordHelp)pr).Stt = Enum_PayStatuss.FAIL;
                    // Any state other than "00", including one still pending after the single
                    // attempt, is reported as a query failure.
                    return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>" + result.respMsg + ",支付状态：" + result.orderState + Tools.GetOrderState(result.orderState) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NoPaySubmit.Log("NXPay", "查询失败：" + return_xml.ToString());
                }
            }
            catch (Exception ex)
            {
                ((PayRecordHelp)pr).Stt = Enum_PayStatuss.FAIL;
                return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                NoPaySubmit.Log("NXPay", "查询异常：" + return_xml.ToString());
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(return_xml.ToString());
            return doc;

        }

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
            if (isSdk == "1")
            {
                return new SubmitSDK(Filename, Orgid).Refund(out_trade_no, origOrderNo, refund_amount, pay_typ, reason, ref pr);
            }
            var return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement re = new XElement("RETURN_DATA");
            return_xml.Root.Add(new XElement("BODY", re));
            try
            {
                Hashtable hashtable = new Hashtable();
                // out_trade_no identifies the refund request, and origOrderNo points at the
                // payment being refunded.
                hashtable.Add("reqSsn", out_trade_no);
                hashtable.Add("mchtNo", mchtNo);
                hashtable.Add("origReqSsn", origOrderNo);
                hashtable.Add("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                // refund_amount is sent in the form decimal.ToString gives, with the same
                // formatting as the payment amount in Pay.
                hashtable.Add("orderAmt", refund_amount.ToString());
                // A blank or whitespace reason is replaced with a fixed default description, so
                // orderDesc is never empty.
                hashtable.Add("orderDesc", string.IsNullOrWhiteSpace(reason) ? "退款" : reason);

                NXRequestModel nXRequestModel = Tools.getJsonParam(hashtable, appId, appSecret);
                Tuple<string, string> tuple = Tools.GetBody_fmkey(nXRequestModel.body, pubk, prik);
                nXRequestModel.body = tuple.Item1;
                nXRequestModel.header.Add("fmKey", tuple.Item2);
                string signData = Tools.GetSignData(nXRequestModel.header, tuple.Item1, signPubk, signPrik);
                nXRequestModel.header.Add("signData", signData);
                // The request is built and signed in the same order as in Pay: body replaced,
                // fmKey added, then signed, then signData added.
                string res = HttpUtil.HttpPost(apiurl + refund_url, JsonConvert.SerializeObject(nXRequestModel));
                JObject response = JObject.Parse(res);
                if (response["header"]["errorCode"].ToString() == "0000000000")
                {
                    // The outcome is not read from this response body; the refund is judged by
                    // polling the original order below.
                    Tools.GetRespsonBody(response["body"].ToString(), response["header"]["fmKey"].ToString(), pubk, prik);
                    QueryResult queryResult = Query(DateTime.Now.ToString("yyyyMMddHHmmssfff") + appId, origOrderNo, "", true);
                    // Success is state "02" on the original payment order, not "00" as in Pay,
                    // because the lookup here follows origOrderNo.
                    if (queryResult.orderState == "02")
                    {
                        re.Add(new XElement("return_code", "SUCCESS"));
                        re.Add(new XElement("MESSAGE", Tools.GetOrderState(queryResult.orderState)));
                        re.Add(new XElement("order_id", out_trade_no));
                        re.Add(new XElement("pay_nd", nXRequestModel.header["requestId"].ToString()));
                        re.Add(new XElement("money_type", "CNY"));
                        // The reported amount is the requested refund in cents, for example 5.00
                        // gives 500, not an amount confirmed by the gateway.
                        re.Add(new XElement("money", Convert.ToInt32(refund_amount * 100)));
                        re.Add(new XElement("pay_info", "农信支付_退款"));
                        re.Add(new XElement("payment", GetPayment(pay_typ)));
                    }
                    else
                    {
                        ((PayRecordHelp)pr).Stt = Enum_PayStatuss.FAIL;
                        return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + queryResult.respMsg + ",支付状态：" + queryResult.orderState + Tools.GetOrderState(queryResult.orderState) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        NoPaySubmit.Log("NXPay", "退款失败：" + return_xml.ToString());
                    }
                }
                else
                {
                    ((PayRecordHelp)pr).Stt = Enum_PayStatuss.FAIL;
                    return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>" + response["header"]["errorMsg"].ToString() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NoPaySubmit.Log("NXPay", "退款:" + return_xml.ToString());
                }
            }
            catch (Exception ex)
            {
                ((PayRecordHelp)pr).Stt = Enum_PayStatuss.FAIL;
                return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                NoPaySubmit.Log("NXPay", "退款异常:" + return_xml.ToString());
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(return_xml.ToString());
            return doc;

        }

        /// <summary>
        /// 查询订单/支付码支付状态
        /// </summary>
        /// <param name="reqSsn"></param>
        /// <param name="origReqSsn"></param>
        /// <param name="origReqTime"></param>
        /// <param name="isFor">是否轮询</param>
        /// <returns></returns>
        private QueryResult Query(string reqSsn, string origReqSsn, string origReqTime, bool isFor = false)
        {
            // Without polling the loop runs once; with polling the count comes from the
            // LMPollingTimes app setting, defaulting to 45, and a value that is not a number
            // throws FormatException before any request is made.
            int executeTimes = 1;
            if (isFor)
            {
                string times = ConfigurationManager.AppSettings["LMPollingTimes"];
                executeTimes = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
            }

            // If no attempt returns a successful header, this default-constructed result is what
            // the caller receives.
            QueryResult queryResult = new QueryResult();

            try
            {
                Hashtable hashtable = new Hashtable();
                hashtable.Add("reqSsn", reqSsn);
                hashtable.Add("mchtNo", mchtNo);
                hashtable.Add("origReqSsn", origReqSsn);
                // The origReqTime parameter is not used; the field is always sent empty.
                hashtable.Add("origReqTime", "");//可选
                hashtable.Add("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));

                // The request is built and signed once, outside the loop, so every polling attempt
                // re-sends the identical body with the same reqSsn and reqTime.
                NXRequestModel nXRequestModel = Tools.getJsonParam(hashtable, appId, appSecret);
                Tuple<string, string> tuple = Tools.GetBody_fmkey(nXRequestModel.body, pubk, prik);

                nXRequestModel.body = tuple.Item1;
                nXRequestModel.header.Add("fmKey", tuple.Item2);
                string signData = Tools.GetSignData(nXRequestModel.header, tuple.Item1, signPubk, signPrik);
                nXRequestModel.header.Add("signData", signData);
                // Post-decrement means a count of 1 gives exactly one pass: the test sees 1, and
                // the next test sees 0 and stops. With 45 pending replies the loop makes up to 45
                // requests with 2 second pauses, roughly 90 seconds in all.
                while (executeTimes-- > 0)
                {
                    string res = HttpUtil.HttpPost(apiurl + query_url, JsonConvert.SerializeObject(nXRequestModel));
                    NoPaySubmit.Log("NXPay", origReqSsn + "查询响应：" + res);
                    JObject response = JObject.Parse(res);
                    // A reply whose errorCode is not success is skipped without a pause, and the
                    // loop moves straight to the next attempt.
                    if (response["header"]["errorCode"].ToString() == "0000000000")
                    {
                        string responseBody = Tools.GetRespsonBody(response["body"].ToString(), response["header"]["fmKey"].ToString(), pubk, prik);
                        NoPaySubmit.Log("NXPay", origReqSsn + "查询响应body：" + responseBody);
                        queryResult = JsonConvert.DeserializeObject<QueryResult>(responseBody);
                        // A body that deserialises to null is returned at once with respCode "-1"
                        // and the raw body as the message.
                        if (queryResult == null)
                        {
                            return new QueryResult()
                            {
                                respCode = "-1",
                                respMsg = responseBody
                            };
                        }
                        //订单状态（10-2已接收、11-2转换中、12-2转换失败、13-2已转换待支付）
                        if (new string[] { "10", "11", "12", "13", "" }.Contains(queryResult.orderState))
                        {
                            System.Threading.Thread.Sleep(2000);//等待2秒继续查询
                        }
                        else//支付成功，取消订单，支付失败及退款等流程性错误结束订单
                        {
                            // Setting the count to -1 makes the next post-decrement test fail,
                            // ending the loop with this final state kept in queryResult.
                            executeTimes = -1;//终止循环
                        }
                    }

                }
            }
            catch (WebException ex)
            {
                // Network errors and all other exceptions both produce respCode "-1", and the loop
                // stops at the first exception; only the general case is also logged here.
                queryResult = new QueryResult()
                {
                    respCode = "-1",
                    respMsg = "网络异常:" + ex.Message
                };
            }
            catch (Exception ex)
            {
                NoPaySubmit.Log("NXPay", "查询异常：" + JsonConvert.SerializeObject(ex));
                queryResult = new QueryResult()
                {
                    respCode = "-1",
                    respMsg = ex.Message
                };
            }
            return queryResult;
        }

        /// <summary>
        /// 获取支付方式显示名称
        /// </summary>
        private string GetPayment(string pay_Type)
        {

            string payment = "";
            // The pay type codes "001" to "006" map to fixed wallet display names, and an unknown
            // code gives an empty name.
            switch (pay_Type)
            {
                case "002":
                    payment = "支付宝";
                    break;
                case "001":
                    payment = "微信";
                    break;
                case "003":
                    payment = "翼支付";
                    break;
                case "004":
                    payment = "京东";
                    break;
                case "005":
                    payment = "云闪付";
                    break;
                case "006":
                    payment = "QQ钱包";
                    break;
                default:
                    payment = "";
                    break;
            }
            // With the default setting, code "003" gives the prefix followed by its wallet name,
            // and an unknown code gives the prefix alone.
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))//默认无差异。
            {

                return "农信" + payment;
            }
            else if (isacronym == "1")//简写
            {
                return payment;
            }
            else if (isacronym == "2")//仅显示农信
            {
                return "农信";
            }

            // Any isacronym value other than "0", "1", "2" or empty becomes the whole label, so a
            // custom display text can be set in the configuration.
            return isacronym;

        }

    }
}
