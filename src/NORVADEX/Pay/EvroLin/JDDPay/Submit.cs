/*
 * Sends payment, query and refund requests to a remote JSON gateway and turns the replies into XML
 * envelopes rooted at WU_ROOT, with a HEAD and a BODY. The constructor must run first. It decrypts
 * a per-machine configuration file and fills the merchant identifiers, service name, gateway URL
 * and signing key that the request-building methods read. Pay, Query, Refund and RefundInquire
 * each build a dictionary of common parameters plus a JSON biz_content. They sign the sorted
 * key=value string through getParamSrc and Sign, post it, log request and response, and
 * deserialize the reply. Pay hands off to Query or Inquire when a payment is pending or the
 * network fails, and Refund hands an accepted refund to RefundInquire to poll for its final
 * status.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.JDDPay.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.JDDPay
{
    /// <summary>
    /// Only the constructor assigns the gateway settings, apart from isacronym's initializer, so
    /// one instance stays bound to the store code it was created with.
    /// </summary>
    public class Submit
    {
        //服务名称
        private string service_name { set; get; }
        //商户号
        private string mch_id { set; get; }
        //商户子编号
        private string sub_mchid { set; get; }
        //url
        private string url { set; get; }
        //私钥
        private string Privatekey { set; get; }

        /// <summary>
        /// 门店商户对照表
        /// </summary>
        private List<CodeRelation> CodeRelationList { set; get; }
        /// <summary>
        /// 支付类别显示方式
        /// 0:拼组
        /// 1:简称
        /// 2:金多多
        /// </summary>
        private string isacronym { set; get; } = "1";

        /// <summary>
        /// recorgan picks the store entry from the CodeRelation list. filename names the encrypted
        /// configuration file, which is decrypted using the value returned by
        /// GetSystemInfo.GetMacAddress().
        /// </summary>
        public Submit(string recorgan, string filename)
        {
            XElement root = null;
            try
            {
                // If DecryptFile returns null, nothing below runs: every setting stays null and
                // isacronym keeps its initializer value "1" rather than the "0" default used when
                // the file loads.
                root = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (null != root)
                {
                    // A missing or empty isacronym element yields "0". A present value is trimmed,
                    // so " 2 " becomes "2" before GetPayType compares it.
                    isacronym = null == root.Element("isacronym") || string.IsNullOrEmpty(root.Element("isacronym").Value) ? "0" : root.Element("isacronym").Value.Trim();
                    service_name = root.Element("service_name")?.Value;
                    url = root.Element("url")?.Value;
                    mch_id = root.Element("mch_id")?.Value;
                    sub_mchid = root.Element("sub_mchid")?.Value;
                    Privatekey = root.Element("Privatekey")?.Value;
                    // The null-conditional covers the whole chain, so a missing element gives null
                    // here, not an exception. When the JSON array is present, the matching store's
                    // entry overrides mch_id, sub_mchid and service_name read just above, while
                    // url and Privatekey stay the same for all stores.
                    var CodeRelationStr = root.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(CodeRelationStr))
                    {
                        CodeRelationList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeRelation>>(CodeRelationStr);
                        // Matching is an exact, case-sensitive comparison on Code, and with
                        // duplicate codes the first entry in the array wins.
                        var CodeRelation = CodeRelationList.FirstOrDefault(x => x.Code == recorgan);
                        if (null == CodeRelation)
                        {
                            throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }
                        mch_id = CodeRelation.mch_id;
                        sub_mchid = CodeRelation.sub_mchid;
                        service_name = CodeRelation.service_name;

                    }
                }
            }
            catch (Exception err)
            {
                // Every failure, including the missing-store exception above, is rethrown as a
                // plain Exception. Its message carries the original and inner messages, but the
                // original exception is not attached as its inner exception.
                throw new Exception("加载配置出错,请检查" + err.Message + err.InnerException?.Message);
            }

        }
        /// <summary>
        /// Returns a success envelope only when the gateway reports trade_status SUCCESS, either
        /// right away or after polling. Other outcomes become an error envelope built from the
        /// gateway's msg and code, except a WebException, which returns Inquire's result instead.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {

            // The empty envelope is built first because the WAIT_BUYER_PAY success path adds its
            // fields into this content element instead of rebuilding the document.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement content = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", content));
            string response = "";
            string payType = "";
            //WX/ALIPAY/UNIONPAY
            switch (auth_type)
            {
                // Only "001", "002" and "005" map to a channel name. Any other auth_type leaves
                // payType empty, and the empty string is still sent as pay_type.
                case "001":
                    payType = "WECHAT";
                    break;
                case "002":
                    payType = "ALIPAY";
                    break;
                case "005":
                    payType = "UNIONPAY";
                    break;
            }
            try
            {
                // These are the common parameters. sign is added only after the string to sign has
                // been built from this dictionary, so the signature never covers itself.
                var obj = new Dictionary<string, string>();
                obj.Add("api_name", "yz.trade.pay");
                obj.Add("service_name", service_name);
                obj.Add("timestamp", GetTimeStamp());
                obj.Add("charset", "UTF-8");
                obj.Add("version", "1.0");
                obj.Add("sign_type", "RSA2");

                // The business fields travel as one JSON string under biz_content. That string is
                // also one of the signed values. subject is always the fixed text shown.
                var form = new Dictionary<string, string>();
                form.Add("pay_type", payType);
                form.Add("mch_id", mch_id);
                form.Add("sub_mchid", sub_mchid);
                form.Add("auth_code", auth_code);
                // total_amount is the int money written with ToString, so no decimal point or
                // currency formatting is sent.
                form.Add("total_amount", money.ToString());
                form.Add("out_trade_no", order_id);
                form.Add("subject", "支付");
                form.Add("goods_detail", goods_info);

                obj.Add("biz_content", JsonConvert.SerializeObject(form));

                // Example: the keys api_name, biz_content, charset, service_name, sign_type,
                // timestamp and version sort into the string
                // api_name=yz.trade.pay&biz_content={...}&charset=UTF-8&service_name=...&sign_type=RSA2&timestamp=...&version=1.0.
                string src = getParamSrc(obj);
                obj.Add("sign", Sign(src, Privatekey, "UTF-8"));
                // The logged request includes the signature. The body posted below is the form
                // JSON, and the signed parameter dictionary goes to HttpPost as a separate
                // argument.
                string objStr = JsonConvert.SerializeObject(obj);
                NoPay.Submit.Log("JDDPay", order_id + "======支付请求报文：" + objStr);


                response = HttpHelper.HttpPost(url, JsonConvert.SerializeObject(form), obj);
                NoPay.Submit.Log("JDDPay", order_id + "======支付响应报文：" + response);

                // A body that is not valid JSON throws here and ends in the generic catch, which
                // appends the raw response to the error message.
                var outdata = JsonConvert.DeserializeObject<payResponse>(response);

                // Both "10000" and "100010113" go on to inspect trade_status. Any other code, or a
                // reply that deserializes to null, gives the failure envelope in the outer else.
                if (outdata?.code == "10000" || outdata?.code == "100010113")
                {
                    payModel myinfo = new payModel();
                    // When biz_content is blank, myinfo stays a freshly constructed payModel, and
                    // its trade_status decides which branch runs below.
                    if (!string.IsNullOrWhiteSpace(outdata?.biz_content))
                    {
                        myinfo = JsonConvert.DeserializeObject<payModel>(outdata?.biz_content);
                    }
                    if (myinfo?.trade_status == "SUCCESS")
                    {
                        // The SUCCESS path builds a fresh document. This body includes an empty
                        // pay_detail element, which the polled success path does not add.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        content = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", content));
                        content.Add(new XElement("return_code", "SUCCESS"));
                        content.Add(new XElement("return_msg", ""));
                        content.Add(new XElement("order_id", order_id));
                        content.Add(new XElement("pay_detail", ""));
                        content.Add(new XElement("pay_nd", myinfo?.trade_no));
                        content.Add(new XElement("money_type", "CNY"));
                        content.Add(new XElement("money", money.ToString()));
                        content.Add(new XElement("pay_info", "金多多_支付"));
                        content.Add(new XElement("payment", GetPayType(myinfo?.pay_type)));
                    }
                    else if (myinfo?.trade_status == "WAIT_BUYER_PAY")
                    {
                        //正在支付
                        var msg = Query(order_id, true);
                        // Query with IsFor true resends every two seconds while the trade is
                        // WAIT_BUYER_PAY, up to the configured count. When attempts run out, its
                        // reply still carries that status and lands in the error branch below.
                        queryModel queryInfo = new queryModel();
                        if (!string.IsNullOrWhiteSpace(msg.biz_content))
                        {
                            queryInfo = JsonConvert.DeserializeObject<queryModel>(msg.biz_content);
                        }
                        // The fields go into the original content element, which is still attached
                        // to the document created at the top of the method.
                        if (msg?.code == "10000" && queryInfo?.trade_status == "SUCCESS")
                        {
                            content.Add(new XElement("return_code", "SUCCESS"));
                            content.Add(new XElement("return_msg", ""));
                            content.Add(new XElement("order_id", order_id));
                            content.Add(new XElement("pay_nd", queryInfo?.trade_no));
                            content.Add(new XElement("money_type", "CNY"));
                            content.Add(new XElement("money", money.ToString()));
                            content.Add(new XElement("pay_info", "金多多_查询"));
                            content.Add(new XElement("payment", GetPayType(queryInfo?.pay_type)));
                        }
                        else
                        {
                            // Error envelopes have an empty BODY. HEAD carries TYPE, CODE, TITLE
                            // and MESSAGE, and CODE is 200 on every error path in this class, so
                            // callers must tell success from failure by looking for return_code.
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + msg?.msg + "_" + msg?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }

                    }
                    else
                    {
                        // This branch covers a known code whose trade_status is neither SUCCESS
                        // nor WAIT_BUYER_PAY. It reports the outer reply's msg and code, not the
                        // trade status.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + outdata?.msg + "_" + outdata?.code + ";</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + outdata?.msg + "_" + outdata?.code + ";</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                NoPay.Submit.Log("CQRCBRSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                var queryRecord = new QueryRecord();
                // A transport failure leaves the payment outcome unknown. The method therefore
                // returns Inquire's polled result, with IsFor true, instead of an error. Query
                // wraps its own failures, so a second network error during that polling comes back
                // as Inquire's internal-error envelope.
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape turns characters such as < and & in the messages and the
                // raw response into entities, so the concatenated text still parses as XML.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The LINQ document is converted to the XmlDocument returned to callers by serializing
            // it to a string and loading it again.
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());

            return result;
        }
        /// <summary>
        /// Returns the last deserialized gateway reply rather than an envelope. With IsFor false it
        /// sends exactly one request. With IsFor true it resends while trade_status is
        /// WAIT_BUYER_PAY, up to LMPollingTimes attempts.
        /// </summary>
        public queryResponse Query(string orderid, bool IsFor = false)
        {
            int tryCount = 1;
            if (IsFor)
            {
                var timesConfig = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                // A missing or empty setting means 45 attempts. At two seconds each, that is up to
                // 90 seconds of sleeping. This line is outside the try, so a non-numeric setting
                // throws FormatException straight to the caller.
                tryCount = Convert.ToInt32(string.IsNullOrEmpty(timesConfig) ? "45" : timesConfig); //轮询次数 每2秒一次

            }
            string response = "";
            queryResponse outdata = null;
            try
            {
                // The loop ends in one of two ways. tryCount is set to -1 on any final answer:
                // SUCCESS, any other status, or a code other than "10000". Or it counts down to 0
                // after repeated WAIT_BUYER_PAY. A configured value of zero or less skips the
                // loop, and null is returned.
                while (tryCount > 0)
                {
                    var obj = new Dictionary<string, string>();
                    obj.Add("api_name", "yz.trade.query");
                    obj.Add("service_name", service_name);
                    obj.Add("timestamp", GetTimeStamp());
                    obj.Add("charset", "UTF-8");
                    obj.Add("version", "1.0");
                    obj.Add("sign_type", "RSA2");

                    var form = new Dictionary<string, string>();
                    form.Add("mch_id", mch_id);
                    form.Add("sub_mchid", sub_mchid);
                    form.Add("out_trade_no", orderid);

                    obj.Add("biz_content", JsonConvert.SerializeObject(form));

                    string src = getParamSrc(obj);
                    obj.Add("sign", Sign(src, Privatekey, "UTF-8"));
                    string objStr = JsonConvert.SerializeObject(obj);
                    NoPay.Submit.Log("JDDPay", orderid + "======查询请求报文：" + objStr);


                    // Each attempt rebuilds and re-signs the request so that the timestamp is
                    // fresh. Only the latest response string is kept for the error message.
                    response = HttpHelper.HttpPost(url, JsonConvert.SerializeObject(form), obj);
                    NoPay.Submit.Log("JDDPay", orderid + "======查询响应报文：" + response);

                    outdata = JsonConvert.DeserializeObject<queryResponse>(response);
                    if (outdata?.code == "10000")
                    {
                        queryModel myInfo = new queryModel();
                        if (!string.IsNullOrWhiteSpace(outdata.biz_content))
                        {
                            myInfo = JsonConvert.DeserializeObject<queryModel>(outdata.biz_content);
                        }
                        if (myInfo?.trade_status == "SUCCESS")
                        {
                            tryCount = -1;
                        }
                        else if (myInfo?.trade_status == "WAIT_BUYER_PAY")
                        {
                            tryCount--;
                            // The pause follows the decrement and happens even after the last
                            // attempt. Example: with 2 attempts, both WAIT_BUYER_PAY, the method
                            // sends 2 requests and sleeps 4 seconds in total.
                            Thread.Sleep(2000);
                        }
                        else
                        {
                            tryCount = -1;
                        }
                    }
                    else
                    {
                        tryCount = -1;
                    }

                }
                // After exhaustion the returned reply still shows WAIT_BUYER_PAY, so callers must
                // check trade_status themselves.
                return outdata;

            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("JDDPay", "查询异常" + ex.Message + response);
                // Every failure, including a WebException from HttpPost, is rethrown as a plain
                // Exception with the last response appended. A caller's WebException handler
                // therefore never receives one from here.
                throw new Exception("查询异常" + ex.Message + response);
            }

        }
        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_type"></param>
        /// <returns></returns>
        public XmlDocument RefundInquire(string refund_id, string order_id, string pay_type)
        {
            // Polls the refund-query API on every call, with no single-shot mode. pay_type is sent
            // exactly as passed in, even when it is null.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement content = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", content));
            string response = "";
            try
            {
                var timesConfig = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                // Unlike in Query, the setting is read inside the try, so a non-numeric value
                // becomes a 查询内部错误 envelope instead of an exception.
                var tryCount = Convert.ToInt32(string.IsNullOrEmpty(timesConfig) ? "45" : timesConfig); //轮询次数 每2秒一次
                while (tryCount > 0)
                {
                    var obj = new Dictionary<string, string>();
                    obj.Add("api_name", "yz.trade.refund.query");
                    obj.Add("service_name", service_name);
                    obj.Add("timestamp", GetTimeStamp());
                    obj.Add("charset", "UTF-8");
                    obj.Add("version", "1.0");
                    obj.Add("sign_type", "RSA2");

                    var form = new Dictionary<string, string>();
                    form.Add("pay_type", pay_type);
                    form.Add("mch_id", mch_id);
                    form.Add("sub_mchid", sub_mchid);
                    form.Add("out_trade_no", order_id);
                    form.Add("out_refund_no", refund_id);
                    obj.Add("biz_content", JsonConvert.SerializeObject(form));

                    string src = getParamSrc(obj);
                    obj.Add("sign", Sign(src, Privatekey, "UTF-8"));
                    string objStr = JsonConvert.SerializeObject(obj);
                    NoPay.Submit.Log("JDDPay", order_id + "======退款查询请求报文：" + objStr);


                    response = HttpHelper.HttpPost(url, JsonConvert.SerializeObject(form), obj);
                    NoPay.Submit.Log("JDDPay", order_id + "======退款查询响应报文：" + response);

                    // The reply is deserialized into refundQueryRelation, and only code "10000"
                    // leads on to the refund status check.
                    var outdata = JsonConvert.DeserializeObject<refundQueryRelation>(response);
                    if (outdata?.code == "10000")
                    {
                        refundQueryModel refundQuery = new refundQueryModel();
                        if (!string.IsNullOrWhiteSpace(outdata?.biz_content))
                        {
                            refundQuery = JsonConvert.DeserializeObject<refundQueryModel>(outdata?.biz_content);
                        }
                        // REFUND_SUCCESS rebuilds the document and reports refund_amount and
                        // trade_no from the gateway reply, not from the caller, then stops
                        // polling.
                        if (refundQuery?.refund_status == "REFUND_SUCCESS")
                        {
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                            content = new XElement("RETURN_DATA");
                            doc.Root.Add(new XElement("BODY", content));
                            content.Add(new XElement("return_code", "SUCCESS"));
                            content.Add(new XElement("return_msg", ""));
                            content.Add(new XElement("order_id", order_id));
                            content.Add(new XElement("pay_detail", ""));
                            content.Add(new XElement("pay_nd", refundQuery?.trade_no));
                            content.Add(new XElement("money_type", "CNY"));
                            content.Add(new XElement("money", refundQuery?.refund_amount));
                            content.Add(new XElement("pay_info", "金多多_退款查询"));
                            content.Add(new XElement("payment", GetPayType(refundQuery?.pay_type)));

                            tryCount = -1;
                        }
                        else if (refundQuery?.refund_status == "REFUNDING" || refundQuery?.refund_status == "REFUND_CREATE")
                        {
                            // REFUNDING and REFUND_CREATE count down and store an error envelope
                            // before sleeping. If the attempts run out while the refund is still
                            // in one of these states, that stored error envelope is what the
                            // method returns.
                            tryCount--;
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>查询失败:" + outdata?.msg + "；" + outdata?.code + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            Thread.Sleep(2000);

                        }
                        else
                        {
                            // Any other refund status stops polling at once with an error envelope
                            // that carries the reply's msg and code.
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>查询失败:" + outdata?.msg + "；" + outdata?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            tryCount = -1;
                        }
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>查询失败:" + outdata?.msg + "；" + outdata?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        tryCount = -1;
                    }
                }
            }
            catch (WebException ex)
            {
                // In this method a network failure ends polling and is reported as an error
                // envelope. No further query is made.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
        /// <summary>
        /// Reports a payment's state by delegating to Query. Only order_id and IsFor are passed on,
        /// so with IsFor false a pending trade is reported after a single request.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool IsFor = false)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement content = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", content));
            string response = "";
            try
            {
                // Query never lets a WebException escape. A network failure therefore reaches the
                // generic catch below and is titled 查询内部错误, not 客户端网络异常.
                var msg = Query(order_id, IsFor);
                queryModel myinfo = new queryModel();
                // A null reply from Query, which happens when the configured attempt count is zero
                // or less, throws here and is caught below as an internal error.
                if (!string.IsNullOrWhiteSpace(msg.biz_content))
                {
                    myinfo = JsonConvert.DeserializeObject<queryModel>(msg.biz_content);
                }
                if (msg?.code == "10000")
                {
                    if (myinfo?.trade_status == "SUCCESS")
                    {
                        content.Add(new XElement("return_code", "SUCCESS"));
                        content.Add(new XElement("return_msg", ""));
                        content.Add(new XElement("order_id", order_id));
                        content.Add(new XElement("pay_nd", myinfo?.trade_no));
                        content.Add(new XElement("money_type", "CNY"));
                        // The amount reported is the gateway's total_amount, because Inquire
                        // receives no amount from its caller.
                        content.Add(new XElement("money", myinfo?.total_amount));
                        content.Add(new XElement("pay_info", "金多多_查询"));
                        content.Add(new XElement("payment", GetPayType(myinfo?.pay_type)));
                    }
                    else
                    {
                        // A trade still in WAIT_BUYER_PAY after polling, or in any status other
                        // than SUCCESS, is reported as a query failure.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + msg?.msg + "_" + msg?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + msg?.msg + "_" + msg?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (WebException ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
        /// <summary>
        /// Sends one refund request for refund_fee against order_id, with refund_id as the refund
        /// number. When the gateway accepts it, the final answer comes from RefundInquire's
        /// polling, so this call can block for the whole polling window.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement content = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", content));
            string response = "";
            try
            {
                var obj = new Dictionary<string, string>();
                obj.Add("api_name", "yz.trade.refund");
                obj.Add("service_name", service_name);
                obj.Add("timestamp", GetTimeStamp());
                obj.Add("charset", "UTF-8");
                obj.Add("version", "1.0");
                obj.Add("sign_type", "RSA2");

                var form = new Dictionary<string, string>();
                form.Add("mch_id", mch_id);
                form.Add("sub_mchid", sub_mchid);
                form.Add("out_trade_no", order_id);
                // refund_amount is the int refund_fee written with ToString. refund_reason is
                // always the fixed text below.
                form.Add("refund_amount", refund_fee.ToString());
                form.Add("out_refund_no", refund_id);
                form.Add("refund_reason", "退款");
                obj.Add("biz_content", JsonConvert.SerializeObject(form));

                string src = getParamSrc(obj);
                obj.Add("sign", Sign(src, Privatekey, "UTF-8"));
                string objStr = JsonConvert.SerializeObject(obj);
                NoPay.Submit.Log("JDDPay", order_id + "======退款请求报文：" + objStr);


                response = HttpHelper.HttpPost(url, JsonConvert.SerializeObject(form), obj);
                NoPay.Submit.Log("JDDPay", order_id + "======退款响应报文：" + response);

                // A body that is not valid JSON throws here and becomes the 退款内部错误 envelope, with
                // the raw response escaped into the message.
                var outdata = JsonConvert.DeserializeObject<refundRelation>(response);

                if (outdata?.code == "10000")
                {
                    refundModel myinfo = new refundModel();
                    if (!string.IsNullOrWhiteSpace(outdata?.biz_content))
                    {
                        myinfo = JsonConvert.DeserializeObject<refundModel>(outdata?.biz_content);
                    }
                    // Acceptance is not treated as the final result. RefundInquire polls until the
                    // refund status settles, and it receives the pay_type echoed in biz_content.
                    // When biz_content is blank, it receives whatever a new refundModel holds.
                    return RefundInquire(refund_id, order_id, myinfo?.pay_type);
                }
                else
                {
                    // A code other than "10000" is reported right away as a refund failure, with
                    // no follow-up query.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + outdata?.msg + "_" + outdata?.code + ";</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }
            }
            catch (WebException ex)
            {
                // Unlike Pay, a network failure during refund returns an error envelope. No
                // follow-up query is made.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
        /// <summary>
        /// Sends nothing to the gateway. Whatever the arguments, it returns an envelope whose
        /// RETURN_DATA is empty and has no return_code element.
        /// </summary>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement content = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", content));
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
        /// <summary>
        /// 获得时间戳（10位）
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            // Counts the seconds since the Unix epoch in UTC. Convert.ToInt64 rounds to the
            // nearest whole second, with halves going to even, so 90.6 seconds gives "91" rather
            // than "90".
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }

        /// <summary>
        /// Joins every entry as key=value with &amp; between them, without URL-encoding, and drops
        /// the trailing &amp;. Example: {b:"2", a:"1"} gives "a=1&amp;b=2".
        /// </summary>
        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            // orderby uses the default string comparer, which is culture-aware, not an ordinal
            // byte comparison.
            var vDic = from objDic in paramsMap orderby objDic.Key select objDic;
            StringBuilder str = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in vDic)
            {
                string key = kvp.Key;
                // A null value, such as an unset service_name, throws NullReferenceException here.
                string value = kvp.Value.ToString();
                str.Append(key + "=" + value + "&");
            }
            // An empty dictionary leaves the builder empty, so Substring is asked for length -1
            // and throws ArgumentOutOfRangeException.
            return str.ToString().Substring(0, str.ToString().Length - 1);
        }

        public static string Sign(string prestr, string key, string _input_charset)
        {
            // Passes the prepared string, the configured private key and the charset name straight
            // to signWithRSASHA256. The caller stores the result under the sign key.
            return RSAClass.RSAFromPkcs8.signWithRSASHA256(prestr, key, _input_charset);
        }

        /// <summary>
        /// The three known channel labels pass through unchanged, and anything else, including
        /// null, becomes 其他. isacronym then shapes the text. Example: "支付宝" gives "金多多支付宝" with
        /// isacronym "0", "支付宝" with "1" and "金多多" with "2".
        /// </summary>
        private string GetPayType(string payType)
        {
            var payTypeAll = "";

            switch (payType)
            {
                case "微信":
                    payTypeAll = "微信";
                    break;
                case "支付宝":
                    payTypeAll = "支付宝";
                    break;
                case "云闪付":
                    payTypeAll = "云闪付";
                    break;
                default:
                    payTypeAll = "其他";
                    break;
            }
            if (isacronym == "0")
            {
                return "金多多" + payTypeAll;
            }
            else if (isacronym == "1")
            {
                return payTypeAll;
            }
            else if (isacronym == "2")
            {
                return "金多多";
            }
            // Any other isacronym value is itself returned as the display text, so a configured
            // "3" yields "3" whatever the channel.
            return isacronym;
        }
    }
}
