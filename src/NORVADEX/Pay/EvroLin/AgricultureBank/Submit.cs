/*
 * Wraps a payment gateway for the point-of-sale flow: pay, order query, refund, refund query and
 * cancel. Each public operation builds a parameter dictionary, signs its key-sorted query string
 * with getParamSrc and Sign, posts it as JSON to url plus an operation path, logs both messages
 * and maps the JSON reply into a WU_ROOT XmlDocument. The constructor must run first, because it
 * loads the gateway address, merchant ids and private key from a config file decrypted with the
 * machine's MAC address. Pay and Refund hand off to the polling queries Inquire and RefundInquire
 * when the outcome is pending, unknown or, for refunds, not SUCCESS. Success replies carry fields
 * under BODY/RETURN_DATA; failures carry a HEAD with TYPE, CODE, TITLE and MESSAGE and an empty
 * BODY.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.AgricultureBank.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.AgricultureBank
{
    /// <summary>
    /// 农行
    /// </summary>
    public class Submit
    {
        #region 参数

        /// <summary>
        /// Base gateway address. Each call appends a path that starts with a slash (/micropay,
        /// /orderquery, /refundquery, /refund, /reverse), so a value ending in a slash produces a
        /// double slash.
        /// </summary>
        private string url { get; set; }

        /// <summary>
        /// Merchant number sent as mch_id in every request, so it is part of every signature.
        /// </summary>
        private string mch_id { get; set; }
        /// <summary>
        /// Only Pay sends this value.
        /// </summary>
        private string terminal_id { get; set; }

        /// <summary>
        /// Only Pay sends this value. If it is null or empty, getParamSrc leaves it out of the
        /// signed text, but the serialized JSON still carries the key.
        /// </summary>
        private string pos_ga { get; set; }

        /// <summary>
        /// Key text passed to Sign for every request.
        /// </summary>
        private string Privatekey { get; set; }


        /// <summary>
        /// Label mode read by GetPayType. The default "1" survives only when the decrypted config
        /// is null; once a config loads, a missing or blank element becomes "0".
        /// </summary>
        private string isacronym { get; set; } = "1";

        /// <summary>
        /// Shop entries parsed from the CodeRelation JSON. They are stored only after the
        /// constructor has confirmed that recorgan matches one of their Code values.
        /// </summary>
        private List<CodeRelation> CodeRelationList { get; set; }


        #endregion

        /// <summary>
        /// 农行配置
        /// </summary>
        /// <param name="recorgan">门店号</param>
        /// <param name="filename">配置文件名称</param>
        public Submit(string recorgan, string device, string filename)
        {
            XElement configRoot = null;
            try
            {
                // The file name and the MAC address both go to the decryptor. If it returns null,
                // no setting is read and construction still succeeds, so later requests are built
                // with null url, ids and key.
                configRoot = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (configRoot != null)
                {
                    // A missing or empty element gives "0"; otherwise the trimmed text is used, so
                    // " 2 " becomes "2".
                    isacronym = (configRoot.Element("isacronym") == null || string.IsNullOrEmpty(configRoot.Element("isacronym")?.Value))
                    ? "0" : configRoot.Element("isacronym")?.Value.Trim();
                    url = configRoot.Element("url")?.Value;
                    pos_ga = configRoot.Element("pos_ga")?.Value;
                    mch_id = configRoot.Element("mch_id")?.Value;
                    terminal_id = configRoot.Element("terminal_id")?.Value;
                    Privatekey = configRoot.Element("Privatekey")?.Value;
                    // The value is trimmed before the emptiness check, so a whitespace-only
                    // element skips the shop check entirely.
                    string share = configRoot.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(share))
                    {
                        var codelist = JsonConvert.DeserializeObject<List<CodeRelation>>(share);
                        CodeRelationList = codelist;
                        // Codes are compared with ==, an exact case-sensitive match. If the JSON
                        // text is the literal null, codelist is null, shareitem is null and the
                        // exception below is thrown.
                        var shareitem = codelist?.FirstOrDefault(x => x.Code == recorgan);
                        if (shareitem == null)
                        {
                            // This exception is caught by the catch just below and rewrapped with
                            // the config-error prefix.
                            throw new Exception($"前置机未找到当前门店 {recorgan} 的商户配置信息,请检查支付配置");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the missing-shop check, is rethrown as a plain
                // Exception whose message joins the original message and its inner message. The
                // original exception is not attached, so its stack trace is not kept.
                throw new Exception($"加载配置出错,请检查{ex.Message}{ex.InnerException?.Message}");
            }

        }
        /// <summary>
        /// 1004
        /// 消费扣款
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject,
        int money, decimal discountableMoney, string auth_code,
        string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Starting template only. Every branch below either replaces doc or returns another
            // document.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            string returnStr = "";
            try
            {
                // The amount is sent unchanged as a string: money 1250 becomes total_fee "1250",
                // with no unit conversion.
                Dictionary<string, string> dicArray = new Dictionary<string, string>();
                dicArray.Add("mch_id", mch_id);            // 商户号
                dicArray.Add("out_trade_no", order_id);         // 交易凭证号
                dicArray.Add("total_fee", money.ToString());         // 交易总金额
                dicArray.Add("body", "消费");              // 商品描述
                dicArray.Add("auth_code", auth_code);                // 支付码
                // A fresh GUID with its dashes removed gives 32 hex digits, so each request is
                // signed over different text.
                dicArray.Add("nonce_str", Guid.NewGuid().ToString().Replace("-", string.Empty));
                dicArray.Add("pos_ga", pos_ga);// 机构号
                dicArray.Add("terminal_id", terminal_id);
                // The signature text is built before "sign" is added, so the signature never
                // covers itself. The JSON then carries all eight fields plus sign.
                string singvalue = getParamSrc(dicArray);
                dicArray.Add("sign", Sign(singvalue, Privatekey, "UTF-8"));
                string jsonstr = JsonConvert.SerializeObject(dicArray);
                NoPay.Submit.Log("AgricultureBank", order_id + "======支付请求报文：" + jsonstr);
                // A WebException thrown here is caught below and turned into a status poll instead
                // of a failure.
                returnStr = HttpHelper.HttpPost(url + "/micropay", jsonstr);
                NoPay.Submit.Log("AgricultureBank", order_id + "======支付响应报文：" + returnStr);
                // Text that is not valid JSON throws, and the general catch then reports it with
                // the raw reply attached. A null result makes every payInfo?. test below false, so
                // it falls to the failure branch.
                payResponse payInfo = JsonConvert.DeserializeObject<payResponse>(returnStr);
                //成功
                if (payInfo?.code == "SUCCESS" && payInfo?.trade_state == "SUCCESS")
                {
                    // Success needs both code and trade_state to be SUCCESS. money echoes the
                    // caller's amount, and pay_nd is the gateway's transaction_id.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    data = new XElement("RETURN_DATA");
                    doc.Root.Add(new XElement("BODY", data));
                    data.Add(new XElement("return_code", "SUCCESS"));
                    data.Add(new XElement("return_msg", ""));
                    data.Add(new XElement("order_id", order_id));
                    data.Add(new XElement("pay_detail", ""));
                    data.Add(new XElement("pay_nd", payInfo?.transaction_id)); //交易流水号
                    data.Add(new XElement("money_type", "CNY"));
                    data.Add(new XElement("money", money));
                    data.Add(new XElement("pay_info", "农行_支付"));
                    // The label depends on both trade_type and the isacronym mode; see GetPayType.
                    data.Add(new XElement("payment", GetPayType(payInfo?.trade_type)));
                }
                else if (payInfo?.code == "SUCCESS" && payInfo?.trade_state == "PROCESSING")
                {
                    //查询
                    return Inquire(order_id, "", auth_type, "", true);
                }
                else
                {
                    // This branch covers any other reply, for example code SUCCESS with a
                    // trade_state other than SUCCESS or PROCESSING, or a null reply. Code and
                    // message appear in MESSAGE without further lookup.
                    doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:{payInfo?.code}；{payInfo?.message}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (System.Net.WebException e)
            {
                // After a network failure the request may already have reached the gateway. The
                // outcome is therefore settled by polling Inquire with isFor true, not by
                // reporting failure. This log entry uses its own log name.
                NoPay.Submit.Log("AgricultureBank_RSA_Echase", order_id + "======客户端网络异常：" + e.Message + e.InnerException?.Message);
                QueryRecord query_record = new QueryRecord();
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception e)
            {
                // The raw bank response is appended to the message to help diagnose it. It is
                // escaped before it is spliced into the XML text.
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + returnStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The XDocument is serialized to text and reparsed so that callers receive an
            // XmlDocument.
            XmlDocument doc1 = new XmlDocument();
            doc1.LoadXml(doc.ToString());
            return doc1;
        }

        /// <summary>
        /// 1008
        /// 订单查询
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd,
            string auth_type, string rec_organ, bool isFor = false)
        {
            // This template is returned unchanged only when the loop never runs, which happens
            // when isFor is true and LMPollingTimes is zero or negative.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            string returnStr = "";
            try
            {
                // With isFor false there is exactly one query. With isFor true the count comes
                // from LMPollingTimes, or 45 when that setting is absent or empty.
                int times = 1;
                if (isFor)
                {
                    string lmSearchTime = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // A non-numeric setting makes Convert.ToInt32 throw a FormatException, which
                    // the general catch turns into a query internal-error document.
                    times = Convert.ToInt32(string.IsNullOrEmpty(lmSearchTime) ? "45" : lmSearchTime);
                }
                // The loop ends when times reaches zero after repeated PROCESSING replies, or when
                // a final answer sets the sentinel -1.
                while (times > 0)
                {
                    // Each round rebuilds and re-signs the request with a new nonce.
                    Dictionary<string, string> dicArray = new Dictionary<string, string>();
                    dicArray.Add("mch_id", mch_id);            // 商户号
                    dicArray.Add("out_trade_no", order_id);
                    dicArray.Add("nonce_str", Guid.NewGuid().ToString().Replace("-", string.Empty));
                    string singvalue = getParamSrc(dicArray);
                    dicArray.Add("sign", Sign(singvalue, Privatekey, "UTF-8"));
                    string jsonstr = JsonConvert.SerializeObject(dicArray);
                    NoPay.Submit.Log("AgricultureBank", order_id + "======查询请求报文：" + jsonstr);
                    returnStr = HttpHelper.HttpPost(url + "/orderquery", jsonstr);
                    NoPay.Submit.Log("AgricultureBank", order_id + "======查询响应报文：" + returnStr);
                    queryResponse payInfo = JsonConvert.DeserializeObject<queryResponse>(returnStr);
                    //成功
                    if (payInfo?.code == "SUCCESS" && payInfo?.is_need_query == "N" && payInfo?.trade_state == "SUCCESS")
                    {
                        // Success needs code SUCCESS, is_need_query "N" and trade_state SUCCESS.
                        // money comes from the reply's total_fee, not from any caller amount.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        data = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", data));
                        data.Add(new XElement("return_code", "SUCCESS"));
                        data.Add(new XElement("return_msg", ""));
                        data.Add(new XElement("order_id", order_id));
                        data.Add(new XElement("pay_detail", ""));
                        data.Add(new XElement("pay_nd", payInfo?.transaction_id)); //交易流水号
                        data.Add(new XElement("money_type", "CNY"));
                        data.Add(new XElement("money", payInfo?.total_fee));
                        data.Add(new XElement("pay_info", "农行_查询"));
                        data.Add(new XElement("payment", GetPayType(payInfo?.trade_type)));
                        // The sentinel -1 stops the loop after this round.
                        times = -1;
                    }
                    else if (payInfo?.code == "SUCCESS" && payInfo?.is_need_query == "Y" && payInfo?.trade_state == "PROCESSING")
                    {
                        //继续查询
                        times--;
                        // This pending document replaces doc on each round, so when the attempts
                        // run out the last pending message is what gets returned. With the default
                        // 45 attempts that means up to 45 requests and 90 seconds of sleeping,
                        // because the pause also follows the final attempt.
                        doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:{payInfo?.message}_；{payInfo?.code}_:交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // A two-second pause between queries that blocks the calling thread.
                        System.Threading.Thread.Sleep(2000);
                    }
                    else
                    {
                        // Any other reply ends polling at once. That includes code SUCCESS with
                        // trade_state SUCCESS but is_need_query not "N", and a null reply.
                        doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:{payInfo?.message}_；{payInfo?.code}_</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        times = -1;
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                // A network error in any round stops polling; no further attempt is made.
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + returnStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + returnStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument doc1 = new XmlDocument();
            doc1.LoadXml(doc.ToString());
            return doc1;
        }

        /// <summary>
        /// 1072
        /// 退款查询
        /// </summary>
        public XmlDocument RefundInquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            string returnStr = "";
            try
            {
                // Unlike Inquire, this query always polls; there is no single-shot mode.
                string lmSearchTime = ConfigurationManager.AppSettings["LMPollingTimes"];   //查询次数
                // A non-numeric setting throws here and ends in the query internal-error document.
                int times = Convert.ToInt32(string.IsNullOrEmpty(lmSearchTime) ? "45" : lmSearchTime);
                while (times > 0)
                {
                    Dictionary<string, string> dicArray = new Dictionary<string, string>();
                    dicArray.Add("mch_id", mch_id);            // 商户号
                    // The order_id parameter is sent as out_refund_no. Refund passes its refund_id
                    // in this slot.
                    dicArray.Add("out_refund_no", order_id);
                    dicArray.Add("nonce_str", Guid.NewGuid().ToString().Replace("-", string.Empty));
                    string singvalue = getParamSrc(dicArray);
                    dicArray.Add("sign", Sign(singvalue, Privatekey, "UTF-8"));
                    string jsonstr = JsonConvert.SerializeObject(dicArray);
                    NoPay.Submit.Log("AgricultureBank", order_id + "======退款查询请求报文：" + jsonstr);
                    returnStr = HttpHelper.HttpPost(url + "/refundquery", jsonstr);
                    NoPay.Submit.Log("AgricultureBank", order_id + "======退款查询响应报文：" + returnStr);
                    // Unlike Inquire, the tests below do not look at is_need_query.
                    queryrefundResponse payInfo = JsonConvert.DeserializeObject<queryrefundResponse>(returnStr);
                    //成功
                    if (payInfo?.code == "SUCCESS" && payInfo?.trade_state == "SUCCESS")
                    {
                        // On success, pay_nd carries the reply's refund_id and money carries its
                        // refund_fee.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        data = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", data));
                        data.Add(new XElement("return_code", "SUCCESS"));
                        data.Add(new XElement("return_msg", ""));
                        data.Add(new XElement("order_id", order_id));
                        data.Add(new XElement("pay_detail", ""));
                        data.Add(new XElement("pay_nd", payInfo?.refund_id));
                        data.Add(new XElement("money_type", "CNY"));
                        data.Add(new XElement("money", payInfo?.refund_fee));
                        data.Add(new XElement("pay_info", "农行_退款查询"));
                        data.Add(new XElement("payment", GetPayType(payInfo?.trade_type)));
                        times = -1;
                    }
                    else if (payInfo?.code == "SUCCESS" && payInfo?.trade_state == "PROCESSING")
                    {
                        //继续查询
                        times--;
                        // This pending document is replaced on each round. If attempts run out,
                        // the last one is returned after up to 45 two-second pauses by default.
                        doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>查询失败:{payInfo?.message}_；{payInfo?.code}_:交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        System.Threading.Thread.Sleep(2000);
                    }
                    else
                    {
                        doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>查询失败:{payInfo?.message}_；{payInfo?.code}_</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // break leaves the loop at once; setting times to -1 would also stop it at
                        // the loop test.
                        times = -1; break;
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                // A network error stops polling and reports the exception text plus any reply
                // already received.
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + returnStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + returnStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument doc1 = new XmlDocument();
            doc1.LoadXml(doc.ToString());
            return doc1;
        }

        /// <summary>
        /// 1030
        /// 退货
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type,
        string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            string returnStr = "";
            try
            {
                // When RefundCache reports a hit for this refund, order and pay_nd, no new refund
                // is sent. The result instead comes from polling RefundInquire with refund_id.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    //退款单重复
                    return RefundInquire(refund_id, "", auth_type, "");
                }

                Dictionary<string, string> dicArray = new Dictionary<string, string>();
                dicArray.Add("mch_id", mch_id);            // 商户号
                dicArray.Add("out_refund_no", refund_id);         // 退款凭证号
                dicArray.Add("out_trade_no", order_id);         // 交易凭证号
                // The requested refund amount is refund_fee. The money argument is only echoed in
                // the success result.
                dicArray.Add("refund_fee", refund_fee.ToString());         // 退款总金额
                dicArray.Add("nonce_str", Guid.NewGuid().ToString().Replace("-", string.Empty));
                string singvalue = getParamSrc(dicArray);
                dicArray.Add("sign", Sign(singvalue, Privatekey, "UTF-8"));
                string jsonstr = JsonConvert.SerializeObject(dicArray);
                NoPay.Submit.Log("AgricultureBank", order_id + "======退款请求报文：" + jsonstr);
                // Unlike Pay, a network failure here is reported directly and not followed by a
                // query.
                returnStr = HttpHelper.HttpPost(url + "/refund", jsonstr);
                NoPay.Submit.Log("AgricultureBank", order_id + "======退款响应报文：" + returnStr);
                refundRelation refundinfo = JsonConvert.DeserializeObject<refundRelation>(returnStr);
                // Only code is checked; no trade state is read. Success echoes the caller's money,
                // not refund_fee.
                if (refundinfo?.code == "SUCCESS")
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    data = new XElement("RETURN_DATA");
                    doc.Root.Add(new XElement("BODY", data));
                    data.Add(new XElement("return_code", "SUCCESS"));
                    data.Add(new XElement("return_msg", ""));
                    data.Add(new XElement("order_id", order_id));
                    data.Add(new XElement("pay_detail", ""));
                    data.Add(new XElement("pay_nd", refundinfo?.refund_id)); //交易流水号
                    data.Add(new XElement("money_type", "CNY"));
                    data.Add(new XElement("money", money));
                    data.Add(new XElement("pay_info", "农行_退款"));
                    data.Add(new XElement("payment", GetPayType(refundinfo?.trade_type)));
                }
                else
                {
                    // Any reply without code SUCCESS, including a null reply, polls the refund
                    // status instead of returning a failure. The final document therefore comes
                    // from RefundInquire's handling of the query reply.
                    return RefundInquire(refund_id, "", auth_type, "");
                }

            }
            catch (System.Net.WebException e)
            {
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + returnStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + returnStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument doc1 = new XmlDocument();
            doc1.LoadXml(doc.ToString());
            return doc1;
        }


        /// <summary>
        /// 1071
        /// 撤销
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            string returnStr = "";
            try
            {
                // cancel_Id is sent as out_reverse_no, and order_id identifies the trade being
                // reversed.
                Dictionary<string, string> dicArray = new Dictionary<string, string>();
                dicArray.Add("mch_id", mch_id);            // 商户号
                dicArray.Add("out_reverse_no", cancel_Id);         // 撤销凭证号
                dicArray.Add("out_trade_no", order_id);         // 交易凭证号
                dicArray.Add("nonce_str", Guid.NewGuid().ToString().Replace("-", string.Empty));
                string singvalue = getParamSrc(dicArray);
                dicArray.Add("sign", Sign(singvalue, Privatekey, "UTF-8"));
                string jsonstr = JsonConvert.SerializeObject(dicArray);
                NoPay.Submit.Log("AgricultureBank", order_id + "======撤销请求报文：" + jsonstr);
                returnStr = HttpHelper.HttpPost(url + "/reverse", jsonstr);
                NoPay.Submit.Log("AgricultureBank", order_id + "======撤销响应报文：" + returnStr);
                cancelRelation cacelinfo = JsonConvert.DeserializeObject<cancelRelation>(returnStr);
                // Success needs code SUCCESS and recall "N". A recall of "Y", a missing recall or
                // a null reply all fall to the failure document.
                if (cacelinfo?.code == "SUCCESS" && cacelinfo?.recall == "N")
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    data = new XElement("RETURN_DATA");
                    doc.Root.Add(new XElement("BODY", data));
                    data.Add(new XElement("return_code", "SUCCESS"));
                    data.Add(new XElement("return_msg", ""));
                    data.Add(new XElement("order_id", order_id));
                    data.Add(new XElement("pay_detail", ""));
                    // pay_nd is left empty for a cancel.
                    data.Add(new XElement("pay_nd", ""));
                    data.Add(new XElement("money_type", "CNY"));
                    // money comes from the reply's reverse_fee, not from the money argument.
                    data.Add(new XElement("money", cacelinfo?.reverse_fee));
                    data.Add(new XElement("pay_info", "农行_撤销"));
                    data.Add(new XElement("payment", GetPayType(cacelinfo?.trade_type)));
                }
                else
                {
                    doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销交易</TITLE><MESSAGE>撤销失败:{cacelinfo?.message}；{cacelinfo?.code}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception e)
            {
                // A single catch handles every exception, network errors included, and no query
                // follows.
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + returnStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument doc1 = new XmlDocument();
            doc1.LoadXml(doc.ToString());
            return doc1;
        }

        /// <summary>
        /// Returns whole seconds since 1970-01-01 UTC as text. Convert.ToInt64 rounds the double to
        /// the nearest value rather than truncating it, so 1.6 seconds becomes "2".
        /// </summary>
        public string GetTimeStamp()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }


        //构造签名
        public static string getParamSrc(Dictionary<string, string> param)
        {
            Dictionary<string, string> sPara = new Dictionary<string, string>();
            // Keys are sorted ascending with the default string comparer, so the signed text does
            // not depend on the order in which fields were added.
            var sortedParams = param.OrderBy(s => s.Key);
            StringBuilder prestr = new StringBuilder();
            bool hasParam = false;
            foreach (var item in sortedParams)
            {
                string key = item.Key;
                string value = item.Value;
                // Pairs with a null or empty value, or a null key, are skipped. For mch_id "M1",
                // nonce_str "ab", out_trade_no "O1" and pos_ga "", the result is
                // "mch_id=M1&nonce_str=ab&out_trade_no=O1".
                if (value != null && key != null && !value.Equals(""))
                {
                    if (hasParam)
                    {
                        // An ampersand goes only between pairs, never at the start or end.
                        prestr.Append("&");
                    }
                    else
                    {
                        hasParam = true;
                    }
                    prestr.Append(key).Append("=").Append(value);
                }
            }
            // An empty dictionary, or one whose values are all empty, yields "".
            return prestr.ToString();
        }
        /// <summary>
        /// Passes the text, the key and the charset to the RSAClass helper and returns its
        /// signature string. Every caller here passes "UTF-8" explicitly.
        /// </summary>
        public static string Sign(string prestr, string key, string _input_charset = "UTF-8")
        {
            return RSAClass.RSAFromPkcs8.signWithRSASHA256(prestr, key, _input_charset);
        }


        #region 私有方法

        /// <summary>
        /// Works in two steps: the gateway's trade_type code picks a display label, then isacronym
        /// decides how that label is returned. A null or unknown code falls to the "other" label.
        /// </summary>
        private string GetPayType(string payType)
        {
            string value = "";
            switch (payType)
            {
                case "wx":
                    value = "微信";
                    break;
                case "ali":
                    value = "支付宝";
                    break;
                case "mb_bdt":
                    value = "云闪付";
                    break;
                case "mb_bdb":
                    value = "农行掌银";
                    break;
                case "cbdc":
                    value = "数字人民币";
                    break;
                default:
                    value = "其他";
                    break;
            }
            // "0" puts a fixed bank prefix before the label, and "1" returns the label alone. "2"
            // returns a fixed bank name whatever the trade type. Any other value, for example
            // "Store", is returned verbatim as the label for every payment.
            if (isacronym == "0")
            {
                return "农行" + value;
            }
            else if (isacronym == "1")
            {
                return value;
            }
            else if (isacronym == "2")
            {
                return "中国农行";
            }
            else
            {
                return isacronym;
            }
        }
        #endregion
    }
}
