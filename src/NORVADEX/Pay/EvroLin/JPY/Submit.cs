/*
 * Runs payment, query, refund and cancel calls against the gateway and turns each result into a
 * WU_ROOT XML document. The constructor loads merchant settings from an encrypted file. Each
 * public method builds a request model, signs its dictionary with Key, posts it to Url, and
 * branches on respcd. A 00 reply fills BODY/RETURN_DATA with success fields, and a 09 reply after
 * a payment or refund hands over to Query or RefundQuery, which poll with a blocking sleep between
 * attempts. Any other reply or exception replaces the whole document with an error header.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Utils;

namespace NORVADEX.Pay.EvroLin.JPY
{
    /// <summary>
    /// 鲸品云聚合支付 - 主类
    /// </summary>
    public class Submit
    {
        #region 配置字段

        /// <summary>
        /// Set only by the constructor and read by every request. The configured Terminalid is used
        /// by Cancel, Query and RefundQuery, while Pay and Refund take the terminal and store from
        /// their arguments.
        /// </summary>
        private string Url { get; set; }
        private string Inscd { get; set; }
        private string Mchntid { get; set; }
        private string Terminalid { get; set; }
        private string Storeid { get; set; }
        private string Key { get; set; }
        /// <summary>
        /// Decides how GetPayType labels the payment channel in success results.
        /// </summary>
        private string isacronym { get; set; }

        #endregion

        #region 构造

        /// <summary>
        /// 构造：读取加密配置文件
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            try
            {
                // The configuration is decrypted with the local MAC address, so the file only
                // works on a machine with the same address.
                var doc = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                // When decryption returns null, no exception is raised and every field stays null,
                // including isacronym, which GetPayType then handles like "0".
                if (doc != null)
                {
                    // A missing element leaves its field null. Only isacronym gets a default, "1".
                    Url = doc.Element("Url")?.Value.Trim();
                    Inscd = doc.Element("Inscd")?.Value.Trim();
                    Mchntid = doc.Element("Mchntid")?.Value.Trim();
                    Terminalid = doc.Element("terminalid")?.Value.Trim();
                    Storeid = doc.Element("storeid")?.Value.Trim();
                    Key = doc.Element("Key")?.Value.Trim();
                    // A value made only of spaces passes the empty check and trims to "".
                    // GetPayType treats that like "0", not like the default "1".
                    isacronym = doc.Element("isacronym") == null || string.IsNullOrEmpty(doc.Element("isacronym").Value) ? "1" : doc.Element("isacronym").Value.Trim();
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("JPYException", ex.Message);
                // The original message and any inner message are joined into the new exception's
                // text after being logged.
                throw new Exception("【鲸品云礼品卡】" + ex.Message + ex.InnerException?.Message);
            }
        }

        #endregion

        #region 公共API方法

        /// <summary>
        /// 主扫支付，返回 PENDING 时轮询查询结果
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money,
            decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info,
            ref PayRecord.PayRecord pr)
        {
            // Every result is built under WU_ROOT/BODY/RETURN_DATA. On failure the whole document
            // is replaced by BuildErrorXml.
            var xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            // xe stays attached to xDoc, so the success builders fill xDoc through this reference;
            // if xDoc is later replaced, whatever was added to xe is discarded.
            var xe = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", xe));

            // money is in fen and goes through FormatAmount, so 1234m becomes "000000001234".
            try
            {
                // 步骤1: 构建支付请求参数
                var request = new PayRequest
                {
                    Inscd = Inscd,
                    Mchntid = Mchntid,
                    Terminalid = rec_device,
                    Storeid = rec_organ,
                    OrderNum = order_id,
                    Txamt = JPYClient.FormatAmount(money),
                    ScanCodeId = auth_code,
                    Subject = subject
                };

                var dict = request.ToDictionary();
                // The signature is computed over the dictionary before sign is added, so it must
                // be the last entry set.
                dict["sign"] = JPYClient.Sign(dict, Key);

                // The logged request includes sign, but Key never appears in it, because Key is
                // only appended inside Sign.
                NoPay.Submit.Log("JPY", order_id + " ======支付请求报文：" + Newtonsoft.Json.JsonConvert.SerializeObject(dict));
                // Network errors, timeouts and HTTP error statuses throw out of Post and end in
                // the catch below as an internal error.
                var resultJson = JPYClient.Post(Url, dict);
                var resp = PayResponse.FromJson(resultJson);
                NoPay.Submit.Log("JPY", order_id + " ======支付响应报文：" + resultJson);
                if (resp.IsSuccess)
                {
                    BuildSuccessXml(xe, order_id, resp);
                }
                else if (resp.IsPending)
                {
                    // 轮询查询
                    var queryResp = Query(order_id, true);
                    if (queryResp != null && queryResp.IsSuccess)
                    {
                        BuildSuccessXml(xe, order_id, queryResp);
                    }
                    else
                    {
                        // "支付超时" is only used when Query returns null, which happens when the
                        // polling count is zero or less.
                        string errorDetail = queryResp?.ErrorDetail ?? "支付超时";
                        // A failed poll returns the last reply, so its errorDetail is reported. A
                        // reply that stayed 09 for every attempt also lands here.
                        xDoc = BuildErrorXml("远程错误", "支付失败," + errorDetail);
                    }
                }
                else
                {
                    // Covers every other respcd, including the empty one that FromJson gives for
                    // an empty reply.
                    xDoc = BuildErrorXml("远程错误", "支付失败," + resp.ErrorDetail);
                }
            }
            catch (Exception ex)
            {
                xDoc = BuildErrorXml("支付方法内部错误", ex.Message + ex.InnerException?.Message);
            }

            // The XDocument is converted to XmlDocument by reparsing its text.
            var result = new XmlDocument();
            result.LoadXml(xDoc.ToString());
            return result;
        }

        /// <summary>
        /// 扫码查询（单次查询）
        /// </summary>
        public XmlDocument Inquire(string out_trade_no, string Pay_nd)
        {
            var xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var xe = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", xe));

            try
            {
                // With polling off, one attempt is made. A 09 reply still waits 5 seconds before
                // Query returns it, and then it fails the success check below.
                var queryResp = Query(out_trade_no, false);
                if (queryResp != null && queryResp.IsSuccess)
                {
                    BuildSuccessXml(xe, out_trade_no, queryResp);
                }
                else
                {
                    // Query makes at least one attempt here, so it returns a reply; the fallback
                    // text appears only when that reply has no errorDetail.
                    string errorDetail = queryResp?.ErrorDetail ?? "查询失败";
                    xDoc = BuildErrorXml("远程错误", "查询失败," + errorDetail);
                }
            }
            catch (Exception ex)
            {
                // Unlike Pay, only the outer exception message is reported.
                xDoc = BuildErrorXml("查询方法内部错误", ex.Message);
            }

            var result = new XmlDocument();
            result.LoadXml(xDoc.ToString());
            return result;
        }

        /// <summary>
        /// 退款/反扫退货
        /// 退款也是异步，需要查询
        /// </summary>
        public XmlDocument Refund(string recorgan, string recdevice, string out_trade_no, string refund_id,
            string orderid, int money, decimal refund_amount)
        {
            var xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var xe = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", xe));

            try
            {
                // If the refund cache already has this refund, no new refund request is sent and
                // the existing result is queried instead, so a repeated call does not refund
                // twice.
                if (Common.RefundCache.GetRefundRedis(refund_id, out_trade_no, ""))
                {
                    // The refund query uses refund_id, the same order number as the refund
                    // request.
                    var refundQueryResp = RefundQuery(refund_id);
                    // The cached branch polls with RFDLMPollingTimes exactly like a fresh pending
                    // refund does.
                    if (refundQueryResp != null && refundQueryResp.IsSuccess)
                    {
                        BuildRefundSuccessXml(xe, out_trade_no, refundQueryResp);
                    }
                    else
                    {
                        string errorDetail = refundQueryResp?.ErrorDetail ?? "退款失败";
                        xDoc = BuildErrorXml("远程错误", "退款失败," + errorDetail);
                    }
                    // This early return builds the XmlDocument the same way as the end of the
                    // method.
                    var outDoc = new XmlDocument();
                    outDoc.LoadXml(xDoc.ToString());
                    return outDoc;
                }

                // 步骤1: 构建退款请求参数
                var request = new RefundRequest
                {
                    Inscd = Inscd,
                    Mchntid = Mchntid,
                    Terminalid = recdevice,
                    Storeid = recorgan,
                    OrderNum = refund_id,        // 商户退款单号
                    OrigOrderNum = orderid,        // 原交易订单号
                    Txamt = JPYClient.FormatAmount(refund_amount)
                };

                // refund_amount is formatted in fen and orderid is sent as the original order.
                // out_trade_no is only used in the log lines and as order_id in the result.
                var dict = request.ToDictionary();
                dict["sign"] = JPYClient.Sign(dict, Key);

                NoPay.Submit.Log("JPY", out_trade_no + " ======退款请求报文：" + Newtonsoft.Json.JsonConvert.SerializeObject(dict));
                var resultJson = JPYClient.Post(Url, dict);
                var resp = PayResponse.FromJson(resultJson);
                NoPay.Submit.Log("JPY", out_trade_no + " ======退款响应报文：" + resultJson);

                if (resp.IsSuccess)
                {
                    BuildRefundSuccessXml(xe, out_trade_no, resp);
                }
                else if (resp.IsPending)
                {
                    // 轮询查询退款结果
                    var refundQueryResp = RefundQuery(refund_id);
                    if (refundQueryResp != null && refundQueryResp.IsSuccess)
                    {
                        BuildRefundSuccessXml(xe, out_trade_no, refundQueryResp);
                    }
                    else
                    {
                        string errorDetail = refundQueryResp?.ErrorDetail ?? "退款失败";
                        xDoc = BuildErrorXml("远程错误", "退款失败," + errorDetail);
                    }
                }
                else
                {
                    // Any reply other than 00 or 09 fails the refund at once, without polling.
                    xDoc = BuildErrorXml("远程错误", "退款失败," + resp.ErrorDetail);
                }
            }
            catch (Exception ex)
            {
                xDoc = BuildErrorXml("退款方法内部错误", ex.Message);
            }

            var result = new XmlDocument();
            result.LoadXml(xDoc.ToString());
            return result;
        }

        /// <summary>
        /// 撤销交易
        /// </summary>
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            var xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var xe = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", xe));

            // The cancel's own OrderNum is 17 digits from the local clock down to the millisecond.
            // Terminalid here comes from the configuration file, not from an argument.
            try
            {
                // 构建撤销请求参数（使用 CancelRequest 类）
                var request = new CancelRequest
                {
                    Inscd = Inscd,
                    Mchntid = Mchntid,
                    Terminalid = Terminalid,
                    OrderNum = DateTime.Now.ToString("yyyyMMddHHmmssfff"),
                    OrigOrderNum = out_trade_no
                };

                var dict = request.ToDictionary();
                dict["sign"] = JPYClient.Sign(dict, Key);
                NoPay.Submit.Log("JPY", out_trade_no + " ======取消请求报文：" + Newtonsoft.Json.JsonConvert.SerializeObject(dict));
                var resultJson = JPYClient.Post(Url, dict);
                var resp = PayResponse.FromJson(resultJson);
                NoPay.Submit.Log("JPY", out_trade_no + " ======取消响应报文：" + resultJson);
                // Only 00 counts as cancelled; a 09 reply is not polled and goes to the error
                // branch.
                if (resp.IsSuccess)
                {
                    // The cancel success result carries just return_code, MESSAGE and order_id,
                    // without the amount and channel fields that payment results have.
                    xe.Add(new XElement("return_code", "SUCCESS"));
                    xe.Add(new XElement("MESSAGE", ""));
                    xe.Add(new XElement("order_id", out_trade_no));
                }
                else
                {
                    xDoc = BuildErrorXml("远程错误", "取消失败," + resp.ErrorDetail);
                }
            }
            catch (Exception ex)
            {

                xDoc = BuildErrorXml("撤销内部错误", ex.Message);
            }

            var result = new XmlDocument();
            result.LoadXml(xDoc.ToString());
            return result;
        }

        #endregion

        #region 内部轮询方法

        /// <summary>
        /// 支付状态查询
        /// isPolling 为 true 时，PENDING 状态按配置次数轮询，每次间隔5秒；否则只查一次
        /// </summary>
        private PayResponse Query(string orderNum, bool isPolling)
        {
            // Without polling, one attempt is made.
            int PollingTimes = 1;
            if (isPolling)
            {
                string pollingText = ConfigurationManager.AppSettings["LMPollingTimes"];
                // A missing setting defaults to 10 attempts. A non-numeric value makes Convert
                // throw.
                PollingTimes = Convert.ToInt32(string.IsNullOrEmpty(pollingText) ? "10" : pollingText);
            }

            var request = new QueryRequest
            {
                Inscd = Inscd,
                Mchntid = Mchntid,
                Terminalid = Terminalid,
                OrigOrderNum = orderNum
            };

            // The dictionary is built and signed once and reused, so every attempt posts the same
            // body and sign.
            var dict = request.ToDictionary();
            dict["sign"] = JPYClient.Sign(dict, Key);
            if (isPolling)
            {
                // Requests and replies are only logged when polling, so a single Inquire call
                // leaves no query log.
                NoPay.Submit.Log("JPY", orderNum + " ======查询请求报文：" + Newtonsoft.Json.JsonConvert.SerializeObject(dict));
            }

            // Stays null only if PollingTimes is zero or less and no request is sent.
            PayResponse lastResp = null;

            // With the default 10 attempts, waiting on a pending payment can take about 50 seconds
            // of sleep, plus up to the HTTP timeout for each request.
            while (PollingTimes > 0)
            {
                // Example with LMPollingTimes 3: replies 09, 09, 00 mean three posts and two
                // sleeps, and the third reply is returned as success. Replies 09, 09, 09 mean
                // three sleeps, and the last pending reply is returned.
                var resultJson = JPYClient.Post(Url, dict);
                lastResp = PayResponse.FromJson(resultJson);
                if (isPolling)
                {
                    NoPay.Submit.Log("JPY", orderNum + " ======查询响应报文：" + resultJson);
                }

                if (lastResp.IsSuccess)
                {
                    return lastResp;
                }

                if (lastResp.IsPending)
                {
                    PollingTimes--;
                    // The sleep also follows the last attempt, so a result that stays pending
                    // waits an extra 5 seconds before returning.
                    Thread.Sleep(5000);
                }
                else
                {
                    // Any state other than success or pending stops polling at once.
                    return lastResp; // 终态错误
                }
            }

            return lastResp;
        }

        /// <summary>
        /// 退款状态轮询查询
        /// </summary>
        private PayResponse RefundQuery(string orderNum)
        {
            // A non-numeric RFDLMPollingTimes makes Convert.ToInt32 throw, and Refund reports that
            // as an internal error.
            string pollingText = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
            // The refund query always polls. Its attempt count is set separately by
            // RFDLMPollingTimes, with a default of 10.
            int PollingTimes = Convert.ToInt32(string.IsNullOrEmpty(pollingText) ? "10" : pollingText);

            var request = new QueryRequest
            {
                Busicd = "INQY",
                Inscd = Inscd,
                Mchntid = Mchntid,
                Terminalid = Terminalid,
                OrigOrderNum = orderNum
            };

            var dict = request.ToDictionary();
            dict["sign"] = JPYClient.Sign(dict, Key);

            PayResponse lastResp = null;

            // Same loop as Query but with no logging, so refund polling leaves no request or reply
            // in the log.
            while (PollingTimes > 0)
            {
                var resultJson = JPYClient.Post(Url, dict);
                lastResp = PayResponse.FromJson(resultJson);

                if (lastResp.IsSuccess)
                {
                    return lastResp;
                }

                if (lastResp.IsPending)
                {
                    PollingTimes--;
                    Thread.Sleep(5000);
                }
                else
                {
                    return lastResp; // 终态错误
                }
            }

            return lastResp;
        }

        #endregion

        #region XML构建方法

        /// <summary>
        /// 构建成功响应XML
        /// </summary>
        private void BuildSuccessXml(XElement xe, string orderId, PayResponse resp)
        {
            xe.Add(new XElement("return_code", "SUCCESS"));
            xe.Add(new XElement("MESSAGE", ""));
            xe.Add(new XElement("order_id", orderId));
            // pay_nd is the channel order number from the reply, so it is empty when the reply has
            // no channelOrderNum.
            xe.Add(new XElement("pay_nd", resp.ChannelOrderNum));     // 渠道交易号
            xe.Add(new XElement("money_type", "CNY"));
            // The amount comes from the reply, not from the request: "000000000100" becomes "100",
            // and a missing txamt becomes "0".
            xe.Add(new XElement("money", JPYClient.ParseAmount(resp.Txamt)));
            xe.Add(new XElement("pay_info", "鲸品云支付"));
            xe.Add(new XElement("payment", GetPayType(resp.Chcd)));
        }

        /// <summary>
        /// 构建退款成功响应XML
        /// </summary>
        private void BuildRefundSuccessXml(XElement xe, string orderId, PayResponse resp)
        {
            // Same fields as BuildSuccessXml; only pay_info differs.
            xe.Add(new XElement("return_code", "SUCCESS"));
            xe.Add(new XElement("MESSAGE", ""));
            xe.Add(new XElement("order_id", orderId));
            xe.Add(new XElement("pay_nd", resp.ChannelOrderNum));
            xe.Add(new XElement("money_type", "CNY"));
            xe.Add(new XElement("money", JPYClient.ParseAmount(resp.Txamt)));
            xe.Add(new XElement("pay_info", "鲸品云支付退款"));
            xe.Add(new XElement("payment", GetPayType(resp.Chcd)));
        }

        /// <summary>
        /// 构建错误XML
        /// </summary>
        private XDocument BuildErrorXml(string title, string message)
        {
            // The message is escaped before it is joined into the markup; the title is always a
            // fixed text.
            var xDoc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE>" +
                "<CODE>200</CODE>" +
                "<TITLE>" + title + "</TITLE>" +
                "<MESSAGE>" + System.Security.SecurityElement.Escape(message) + "</MESSAGE>" +
                "</HEAD>" +
                "<BODY/>" +
                "</WU_ROOT>");
            // Every error has the same TYPE and CODE and an empty BODY without RETURN_DATA, so
            // callers tell errors apart only by TITLE and MESSAGE.
            return xDoc;
        }

        /// <summary>
        /// 根据支付渠道代码返回支付方式名称
        /// </summary>
        private string GetPayType(string chcd)
        {
            // The switch below sets every path, including default, so this starting value is never
            // returned.
            string PayType = "";

            // Codes are matched case-sensitively. Any unknown or null code maps to "其他".
            switch (chcd)
            {
                case "WXP":
                    PayType = "微信";
                    break;   // 微信
                case "ALP":
                    PayType = "支付宝";
                    break;   // 支付宝
                case "YLP":
                    PayType = "银联钱包";
                    break;   // 银联
                case "DDQ":
                    PayType = "抖音";
                    break;
                case "MTQ":
                    PayType = "美团";
                    break;
                case "LPP":
                    PayType = "礼品卡";
                    break;
                case "WCP":
                    PayType = "储值卡";
                    break;
                case "CustPay":
                    PayType = "满减券";
                    break;
                case "WA":
                    PayType = "皖韵通";
                    break;
                default:
                    PayType = "其他";
                    break;   // 其他
            }

            // 0:鲸品云微信,1:微信,2:鲸品云
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                // Example: chcd "WXP" with isacronym "0" gives "鲸品云微信". A null isacronym, left
                // when the configuration did not load, also ends here.
                return "鲸品云" + PayType;
            }
            else if (isacronym == "1")
            {
                // With the default "1", only the channel label is returned, such as "支付宝" for
                // "ALP".
                return PayType;
            }
            else if (isacronym == "2")
            {
                return "鲸品云";
            }
            else
            {
                // Any other configured text, such as "ABC", is returned unchanged and replaces the
                // label for every channel.
                return isacronym;
            }
        }

        #endregion
    }
}
