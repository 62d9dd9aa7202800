/*
 * Connects point-of-sale pay, query and refund calls to a JSON payment gateway and returns every
 * result as WU_ROOT XML. The constructor reads settings from an encrypted config file bound to
 * this machine's MAC address and can replace the terminal id from a store or device mapping. Each
 * public method fills a biz_content object, signs it through BuildRequest, posts it with
 * XYSQBClient.Post and reads the reply as an XYSQBResponse. The reply becomes a SUCCESS body, a
 * USER_PAYING body or an error HEAD. Pending payments and refunds block while a query is polled
 * every 2 seconds. The Channel property is overwritten by each call and read by the label helpers.
 */
using Common;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Utils;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.XYSQB
{
    /// <summary>
    /// Holds its configuration in private properties for the life of the instance. Pay, Inquire and
    /// Refund each rewrite Channel, so one instance shared across calls labels results by the
    /// channel of its latest call.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Lifetime passed to DataCache.SetCache for refund marks; 1440 minutes is 24 hours, the
        /// window in which a repeated refund_id takes the query path instead of resending.
        /// </summary>
        private const int RefundMarkExpirationMinutes = 1440;

        private string Url { get; set; }
        private string AuthId { get; set; }
        /// <summary>
        /// Starts as the config "channel" value, then is replaced by the method name in Pay or the
        /// recovered channel in Inquire and Refund; GetPayType tests it for "card" and
        /// GetChannelFromPayRcd falls back to it.
        /// </summary>
        private string Channel { get; set; }
        private string SecretKey { get; set; }
        private string BusinessFormat { get; set; }
        private string OrganCode { get; set; }
        private string OperatorId { get; set; }
        private string SourceSystem { get; set; }
        private string TerminalId { get; set; }
        /// <summary>
        /// Label mode read by GetPayType: "0" or empty selects the long labels, "1" the short ones,
        /// and any other value is itself the label.
        /// </summary>
        private string isacronym { get; set; }
        private string ConfigType { get; set; }
        /// <summary>
        /// Filled only when the config has a CodeRelation JSON list and a device was passed to the
        /// constructor.
        /// </summary>
        private List<CodeRelation> CodeRelationList { get; set; }

        /// <summary>
        /// Any failure, including a missing mapping, is logged and rethrown with a gateway prefix,
        /// so a half-configured instance is never returned.
        /// </summary>
        public Submit(string filename, string recorgan, string device)
        {
            try
            {
                // The key is the local MAC address, so a config file copied from another machine
                // decrypts to null and reaches the "decryption failed" branch.
                XElement XMLDoc = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (null != XMLDoc)
                {
                    // recorgan is used only when the element is absent; an empty element leaves
                    // OrganCode as "", and Pay and Refund then send the caller's rec_organ.
                    OrganCode = XMLDoc.Element("OrganCode")?.Value.Trim() ?? recorgan;
                    // A missing or empty element becomes "0", which selects the long payment
                    // labels in GetPayType.
                    isacronym = XMLDoc.Element("isacronym") == null || string.IsNullOrEmpty(XMLDoc.Element("isacronym").Value) ? "0" : XMLDoc.Element("isacronym").Value.Trim();
                    AuthId = XMLDoc.Element("auth_id")?.Value;
                    Url = XMLDoc.Element("url")?.Value;
                    OperatorId = XMLDoc.Element("operator_id")?.Value;
                    SourceSystem = XMLDoc.Element("source_system")?.Value;
                    BusinessFormat = XMLDoc.Element("business_format")?.Value;
                    TerminalId = XMLDoc.Element("terminal_id")?.Value;
                    SecretKey = XMLDoc.Element("Privatekey")?.Value;
                    ConfigType = XMLDoc.Element("ConfigType")?.Value;
                    Channel = XMLDoc.Element("channel")?.Value;

                    string codejson = XMLDoc.Element("CodeRelation")?.Value.Trim();
                    // Without a device id the mapping is skipped and TerminalId stays as read from
                    // terminal_id.
                    if (!string.IsNullOrEmpty(codejson) && !string.IsNullOrEmpty(device))
                    {
                        var CodeRelationList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeRelation>>(codejson);
                        this.CodeRelationList = CodeRelationList;
                        CodeRelation relation = new CodeRelation();
                        // ConfigType "1" matches the entry by cashier device; any other value
                        // matches it by store id. Either way the first match wins and no match
                        // throws.
                        if (ConfigType == "1")
                        {
                            relation = CodeRelationList.FirstOrDefault(x => x.rec_device == device);
                            if (relation == null)
                            {
                                throw new Exception($"前置机未找到当前收银机 {device} 的商户配置信息,请检查支付配置");
                            }
                        }
                        else
                        {
                            relation = CodeRelationList.FirstOrDefault(x => x.orgid == recorgan);
                            if (relation == null)
                            {
                                throw new Exception($"前置机未找到当前门店 {recorgan} 的商户配置信息,请检查支付配置");
                            }
                        }
                        // The mapped termNo replaces the configured terminal_id, so it becomes the
                        // default terminal for Pay, Inquire, Refund and the polls.
                        TerminalId = relation.termNo;
                    }
                }
                else
                {
                    throw new Exception($"支付配置文件解密失败,请检查配置文件是否存在且与本机MAC绑定");
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("XYSQBException", ex.Message);
                // The outer message concatenates the original message and any inner message, so
                // the caller sees the missing device or store id.
                throw new Exception($"【西亚支付中台】{ex.Message}{ex.InnerException?.Message}");
            }
        }

        /// <summary>
        /// money is sent as an integer string, so it is expected in the gateway's minor unit; the
        /// reply's PayAmount is divided by 100 on success. pr receives the method name and the raw
        /// request and response JSON.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // The base document is returned as is on success or pending; any error branch replaces
            // xdoc entirely, which discards what was added to RETURN_DATA.
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", xe));

            try
            {
                // method 路由：扫码(非018)vs刷卡(018)
                string method = auth_type == "018" ? "shouqianba.card" : "shouqianba.qrcode";
                // Stores the chosen method on the pay record and in Channel, so later labels and
                // channel lookups see "shouqianba.card" or "shouqianba.qrcode".
                pr.MK = method;
                Channel = method;

                var bizContent = new JObject();
                bizContent["order_id"] = order_id;
                bizContent["amount"] = money.ToString();
                // The configured or mapped terminal wins; the cashier device id is used only when
                // neither gave one, and the same value is reused for polling.
                string terminalId = !string.IsNullOrEmpty(TerminalId) ? TerminalId : rec_device;
                bizContent["terminal_id"] = terminalId;
                bizContent["business_format"] = BusinessFormat;
                bizContent["organ_code"] = (!string.IsNullOrEmpty(OrganCode) ? OrganCode : rec_organ);
                bizContent["operator_id"] = rec_man;
                bizContent["source_ip"] = IPHelper.getIPAddr(null);
                bizContent["source_system"] = SourceSystem;

                if (!string.IsNullOrEmpty(subject))
                {
                    bizContent["subject"] = subject;
                }
                // For auth_type "018" the code is not sent as card_no; for any other type with a
                // code present it is.
                if (!string.IsNullOrEmpty(auth_code) && auth_type != "018")
                {
                    bizContent["card_no"] = auth_code;
                }

                JObject request = BuildRequest("pay", method, bizContent);
                string reqJson = request.ToString(Newtonsoft.Json.Formatting.None);
                pr.ReqMessage = reqJson;
                NoPay.Submit.Log("XYSQB", $"{order_id} ======支付请求：{reqJson}");

                // A network or parse exception here skips the result branches and ends in the
                // "internal error" XML.
                JObject responseObj = XYSQBClient.Post(Url, request);
                string respJson = responseObj.ToString(Newtonsoft.Json.Formatting.None);
                pr.RepMessage = respJson;
                NoPay.Submit.Log("XYSQB", $"{order_id} ======支付响应：{respJson}");

                XYSQBResponse resp = XYSQBResponse.FromJson(responseObj);
                // Order matters: a failed call is checked first, then pending, then paid; any
                // other successful status is reported as a payment failure with its reason or
                // status text.
                if (!resp.IsSuccess)
                {
                    xdoc = BuildErrorXml("远程错误", $"支付失败,{resp.ErrorMessage}");
                }
                else if (resp.IsPending)
                {
                    // 二维码扫描/刷卡场景，需轮询查询支付实际结果
                    XYSQBResponse queryResult = PollPayQuery(resp.TradeId, order_id, method, terminalId);
                    // A null result means the polls ran out or all failed; the cashier then gets
                    // USER_PAYING with the trade id so a later Inquire can settle it.
                    if (queryResult != null && queryResult.IsPaid)
                    {
                        BuildPaySuccessXml(xe, order_id, queryResult);
                    }
                    else
                    {
                        xe.Add(new XElement("return_code", "USER_PAYING"));
                        xe.Add(new XElement("MESSAGE", ""));
                        xe.Add(new XElement("pay_nd", resp.TradeId));
                    }
                }
                else if (resp.IsPaid)
                {
                    BuildPaySuccessXml(xe, order_id, resp);
                }
                else
                {
                    // Reason is preferred; the raw status is shown when the gateway gave no
                    // reason.
                    string reason = !string.IsNullOrEmpty(resp.Reason) ? resp.Reason : resp.Status;
                    xdoc = BuildErrorXml("远程错误", $"支付失败,{reason}");
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("XYSQB", $"{order_id} ======支付异常：{ex.Message}");
                xdoc = BuildErrorXml("支付内部错误", ex.Message + ex.InnerException?.Message);
            }

            XmlDocument dd = new XmlDocument();
            // The XDocument is turned into the XmlDocument callers expect by serializing it and
            // reloading the text.
            dd.LoadXml(xdoc.ToString());
            return dd;
        }

        /// <summary>
        /// Looks up one payment by gateway trade id when pay_nd is given, otherwise by merchant
        /// order id. The channel comes from the stored pay record, and the request and response
        /// JSON go into pr.
        /// </summary>
        public XmlDocument Inquire(string out_trade_no, string pay_nd, string payRcdjson, ref QueryRecord pr)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", xe));

            try
            {
                // Also assigned to Channel, so the label in a success body follows the queried
                // record's channel rather than the last Pay call.
                string channel = GetChannelFromPayRcd(payRcdjson);
                Channel = channel;

                var bizContent = new JObject();
                if (!string.IsNullOrEmpty(pay_nd))
                {
                    bizContent["trade_id"] = pay_nd;
                }
                else
                {
                    bizContent["order_id"] = out_trade_no;
                }
                bizContent["business_format"] = BusinessFormat;
                if (!string.IsNullOrEmpty(OrganCode))
                {
                    bizContent["organ_code"] = OrganCode;
                }
                bizContent["operator_id"] = OperatorId;
                // Uses only the configured or mapped terminal; unlike Pay there is no fallback to
                // a device id.
                bizContent["terminal_id"] = TerminalId;
                bizContent["source_ip"] = IPHelper.getIPAddr(null);
                bizContent["source_system"] = SourceSystem;

                JObject request = BuildRequest("payQuery", channel, bizContent);
                string reqJson = request.ToString(Newtonsoft.Json.Formatting.None);
                pr.ReqMessage = reqJson;
                NoPay.Submit.Log("XYSQB", $"{out_trade_no} ======查询请求：{reqJson}");

                JObject responseObj = XYSQBClient.Post(Url, request);
                string respJson = responseObj.ToString(Newtonsoft.Json.Formatting.None);
                pr.RepMessage = respJson;
                NoPay.Submit.Log("XYSQB", $"{out_trade_no} ======查询响应：{respJson}");

                XYSQBResponse resp = XYSQBResponse.FromJson(responseObj);
                // A successful reply that is neither paid nor pending falls to the error branch,
                // as does any call that failed.
                if (resp.IsSuccess && resp.IsPaid)
                {
                    BuildPaySuccessXml(xe, out_trade_no, resp);
                }
                else if (resp.IsSuccess && resp.IsPending)
                {
                    xe.Add(new XElement("return_code", "USER_PAYING"));
                    xe.Add(new XElement("MESSAGE", ""));
                    xe.Add(new XElement("pay_nd", resp.TradeId));
                }
                else
                {
                    // For a failed call the gateway error message is shown; for a successful call
                    // with a final non-paid status, the reason or else the status.
                    string reason = resp.IsSuccess ? (!string.IsNullOrEmpty(resp.Reason) ? resp.Reason : resp.Status) : resp.ErrorMessage;
                    xdoc = BuildErrorXml("远程错误", $"查询失败,{reason}");
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("XYSQB", $"{out_trade_no} ======查询异常：{ex.Message}");
                xdoc = BuildErrorXml("查询内部错误", ex.Message + ex.InnerException?.Message);
            }

            XmlDocument dd = new XmlDocument();
            dd.LoadXml(xdoc.ToString());
            return dd;
        }

        /// <summary>
        /// refund_amount is sent as a whole number after truncation, e.g. 1299.0 becomes "1299". A
        /// per-refund cache mark keeps a retried refund_id from reaching the refund API again until
        /// the first attempt's outcome is known.
        /// </summary>
        public XmlDocument Refund(string refund_id, string orderid, string pay_nd, int money, decimal refund_amount, string auth_type, string rec_organ, string rec_device, string rec_man, string reason, string payRcdjson)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", xe));

            try
            {
                string channel = GetChannelFromPayRcd(payRcdjson);
                Channel = channel;
                // The cast drops any fraction, e.g. 12.7 becomes 12.
                int refundAmountCent = (int)refund_amount;

                string terminalId = TerminalId;

                // 重复发起退款处理：首次发起后写入标记，重复发起则跳过退款API，通过退款查询确认
                string cacheKey = "XYSQB_Refund_" + refund_id;
                // The mark is "" right after sending and the gateway trade id once a reply carried
                // one. Both count as present, because only a missing entry is null.
                string cachedTradeId = Common.DataCache.GetCache(cacheKey) as string;
                bool needRefundApi = true;

                // A repeat with mark "" has no trade id, so PollRefundQuery looks the refund up by
                // refund_id instead.
                if (cachedTradeId != null)
                {
                    // 发现退款标记：可能是退款API在超时前已到达收钱吧，重新发起退款会报"重复lo_sn"
                    // 通过退款查询确认原始退款状态
                    XYSQBResponse queryResult = PollRefundQuery(cachedTradeId, refund_id, channel, terminalId);
                    // Only three outcomes: confirmed refunded returns success without resending; a
                    // status containing the failure text lets the refund be sent again; anything
                    // else, including a null poll, returns an error and sends nothing.
                    if (queryResult != null && queryResult.IsRefunded)
                    {
                        NoPay.Submit.Log("XYSQB", $"{refund_id} ======重复发起退款,退款查询确认已退款成功");
                        BuildRefundSuccessXml(xe, refund_id, queryResult);
                        needRefundApi = false;
                    }
                    else if (queryResult != null && queryResult.Status.Contains("失败"))
                    {
                        // 退款查询已确认失败，可以重新发起退款
                        NoPay.Submit.Log("XYSQB", $"{refund_id} ======重复发起退款,退款查询未成功({queryResult.Status}),重新发起退款");
                    }
                    else
                    {
                        // 退款状态不确定（进行中或查询超时），不重新发起退款以防重复退款
                        xdoc = BuildErrorXml("远程错误", $"退款结果未确认,请稍后重试");
                        // Leaving the mark in place means every later retry with this refund_id
                        // takes the query path again until the mark expires or is removed.
                        needRefundApi = false;
                    }
                }

                // The mark is written before the post, so if the call throws or times out the mark
                // stays and the next retry checks status instead of refunding again.
                if (needRefundApi)
                {
                    // 写入退款标记，防止后续重复发起退款
                    // A refund the gateway refuses drops the mark so it can be sent again.
                    Common.DataCache.SetCache(cacheKey, "", RefundMarkExpirationMinutes);

                    var bizContent = new JObject();
                    bizContent["order_id"] = refund_id;
                    bizContent["trade_id"] = pay_nd;
                    bizContent["amount"] = refundAmountCent.ToString();
                    bizContent["terminal_id"] = terminalId;
                    bizContent["business_format"] = BusinessFormat;
                    bizContent["organ_code"] = (!string.IsNullOrEmpty(OrganCode) ? OrganCode : rec_organ);
                    bizContent["operator_id"] = rec_man;
                    bizContent["source_ip"] = IPHelper.getIPAddr(null);
                    bizContent["source_system"] = SourceSystem;
                    if (!string.IsNullOrEmpty(reason))
                    {
                        bizContent["subject"] = reason;
                    }

                    JObject request = BuildRequest("refund", channel, bizContent);
                    string reqJson = request.ToString(Newtonsoft.Json.Formatting.None);
                    NoPay.Submit.Log("XYSQB", $"{refund_id} ======退款请求：{reqJson}");

                    JObject responseObj = XYSQBClient.Post(Url, request);
                    string respJson = responseObj.ToString(Newtonsoft.Json.Formatting.None);
                    NoPay.Submit.Log("XYSQB", $"{refund_id} ======退款响应：{respJson}");

                    XYSQBResponse resp = XYSQBResponse.FromJson(responseObj);

                    // 更新退款标记：退款API已返回tradeId
                    if (!string.IsNullOrEmpty(resp.TradeId))
                    {
                        // Replaces the empty mark with the trade id so a later retry can query by
                        // it.
                        Common.DataCache.SetCache(cacheKey, resp.TradeId, RefundMarkExpirationMinutes);
                    }

                    // A failed call removes the mark; a pending or refunded reply keeps it.
                    if (!resp.IsSuccess)
                    {
                        Common.DataCache.RemoveCache(cacheKey);
                        xdoc = BuildErrorXml("远程错误", $"退款失败,{resp.ErrorMessage}");
                    }
                    else if (resp.IsPending)
                    {
                        // 退款为 SECURITY_CHECK 进行中，需轮询退款查询确认最终状态
                        XYSQBResponse refundQuery = PollRefundQuery(resp.TradeId, refund_id, channel, terminalId);
                        // Here the mark is kept, so a retry after this timeout checks the refund
                        // status again rather than resending.
                        if (refundQuery != null && refundQuery.IsRefunded)
                        {
                            BuildRefundSuccessXml(xe, refund_id, refundQuery);
                        }
                        else
                        {
                            // Shows the last known status, or the unconfirmed text when every poll
                            // returned nothing.
                            xdoc = BuildErrorXml("远程错误", $"退款超时,{refundQuery?.Status ?? "未确认"}");
                        }
                    }
                    else if (resp.IsRefunded)
                    {
                        BuildRefundSuccessXml(xe, refund_id, resp);
                    }
                    else
                    {
                        string failReason = !string.IsNullOrEmpty(resp.Reason) ? resp.Reason : resp.Status;
                        // A final non-refunded status removes the mark, so the same refund_id may
                        // be sent again.
                        Common.DataCache.RemoveCache(cacheKey);
                        xdoc = BuildErrorXml("远程错误", $"退款失败,{failReason}");
                    }
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("XYSQB", $"{refund_id} ======退款异常：{ex.Message}");
                // The mark written above is not removed here, so a retry after an exception goes
                // through the status check.
                xdoc = BuildErrorXml("退款内部错误", ex.Message + ex.InnerException?.Message);
            }

            XmlDocument dd = new XmlDocument();
            dd.LoadXml(xdoc.ToString());
            return dd;
        }

        /// <summary>
        /// 轮询支付查询，用于pay返回SECURITY_CHECK后获取实际支付结果。
        /// 轮询次数可通过 LMPollingTimes（默认8次）配置，间隔2秒。
        /// </summary>
        private XYSQBResponse PollPayQuery(string tradeId, string orderId, string channel, string terminalId)
        {
            // Defaults to 8 attempts; a missing, empty or unparsable LMPollingTimes keeps 8, and a
            // value of 0 or less skips polling and returns null.
            int maxTimes = 8;
            try
            {
                string cfg = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                if (!string.IsNullOrEmpty(cfg)) maxTimes = Convert.ToInt32(cfg);
            }
            catch { }

            for (int i = 0; i < maxTimes; i++)
            {
                // Each attempt sleeps first, so the default 8 attempts block the caller for at
                // least 16 seconds when nothing settles.
                System.Threading.Thread.Sleep(2000);
                try
                {
                    var bizContent = new JObject();
                    bizContent["trade_id"] = tradeId;
                    bizContent["business_format"] = BusinessFormat;
                    if (!string.IsNullOrEmpty(OrganCode))
                    {
                        bizContent["organ_code"] = OrganCode;
                    }
                    bizContent["operator_id"] = OperatorId;
                    bizContent["terminal_id"] = terminalId;
                    bizContent["source_ip"] = IPHelper.getIPAddr(null);
                    bizContent["source_system"] = SourceSystem;

                    JObject request = BuildRequest("payQuery", channel, bizContent);
                    string reqJson = request.ToString(Newtonsoft.Json.Formatting.None);
                    NoPay.Submit.Log("XYSQB", $"{orderId} ======轮询支付查询请求({i + 1}/{maxTimes})：{reqJson}");

                    JObject responseObj = XYSQBClient.Post(Url, request);
                    string respJson = responseObj.ToString(Newtonsoft.Json.Formatting.None);
                    NoPay.Submit.Log("XYSQB", $"{orderId} ======轮询支付查询响应({i + 1}/{maxTimes})：{respJson}");

                    XYSQBResponse resp = XYSQBResponse.FromJson(responseObj);
                    // A failed call or a still-pending status is not final, so polling goes on; a
                    // paid or other final status ends the loop.
                    if (resp.IsSuccess && resp.IsPaid)
                    {
                        return resp; // 支付成功
                    }
                    if (resp.IsSuccess && !resp.IsPending)
                    {
                        // 非进行中状态(USER_PAY_FAIL/CANCELED等)，终止轮询
                        return resp;
                    }
                    // 仍在进行中 → 继续轮询
                }
                catch (Exception ex)
                {
                    // An exception costs only this attempt; the loop keeps going until maxTimes is
                    // used up.
                    NoPay.Submit.Log("XYSQB", $"{orderId} ======轮询异常({i + 1})：{ex.Message}");
                }
            }
            // Null is returned when every attempt was pending, failed or threw, and callers treat
            // it as unconfirmed.
            return null; // 超时未确认
        }

        /// <summary>
        /// 轮询退款查询，用于退款返回SECURITY_CHECK后确认最终退款结果。
        /// 固定轮询8次，间隔2秒。
        /// </summary>
        private XYSQBResponse PollRefundQuery(string tradeId, string refundId, string channel, string terminalId)
        {
            // Always 8 attempts, 2 seconds apart, with no config override.
            int maxTimes = 8;
            for (int i = 0; i < maxTimes; i++)
            {
                System.Threading.Thread.Sleep(2000);
                try
                {
                    var bizContent = new JObject();
                    // 退款查询优先用收钱吧 trade_id；缺失时回退商户退款流水号 order_id
                    if (!string.IsNullOrEmpty(tradeId))
                    {
                        // The merchant refund id in the else branch covers the case where the
                        // cached mark was still "" and no trade id was known.
                        bizContent["trade_id"] = tradeId;
                    }
                    else
                    {
                        bizContent["order_id"] = refundId;
                    }
                    bizContent["business_format"] = BusinessFormat;
                    if (!string.IsNullOrEmpty(OrganCode))
                    {
                        bizContent["organ_code"] = OrganCode;
                    }
                    bizContent["operator_id"] = OperatorId;
                    bizContent["terminal_id"] = terminalId;
                    bizContent["source_ip"] = IPHelper.getIPAddr(null);
                    bizContent["source_system"] = SourceSystem;

                    JObject request = BuildRequest("refundQuery", channel, bizContent);
                    string reqJson = request.ToString(Newtonsoft.Json.Formatting.None);
                    NoPay.Submit.Log("XYSQB", $"{refundId} ======轮询退款查询请求({i + 1}/{maxTimes})：{reqJson}");

                    JObject responseObj = XYSQBClient.Post(Url, request);
                    string respJson = responseObj.ToString(Newtonsoft.Json.Formatting.None);
                    NoPay.Submit.Log("XYSQB", $"{refundId} ======轮询退款查询响应({i + 1}/{maxTimes})：{respJson}");

                    XYSQBResponse resp = XYSQBResponse.FromJson(responseObj);
                    // Returns any final status, refunded or failed, and callers tell them apart
                    // via IsRefunded and Status.
                    if (resp.IsSuccess && !resp.IsPending)
                    {
                        // SUCCESS 或 REFUND_FAIL，不再是中间态
                        return resp;
                    }
                }
                catch (Exception ex)
                {
                    NoPay.Submit.Log("XYSQB", $"{refundId} ======退款轮询异常({i + 1})：{ex.Message}");
                }
            }
            // Null means no final status was seen within the 8 attempts.
            return null;
        }

        /// <summary>
        /// Recovers the channel from an Mk field in the stored pay record JSON. Empty input, bad
        /// JSON or an empty Mk returns the current Channel value.
        /// </summary>
        private string GetChannelFromPayRcd(string payRcdjson)
        {
            if (!string.IsNullOrEmpty(payRcdjson))
            {
                try
                {
                    var payRcd = JsonConvert.DeserializeObject<PayRcdjson>(payRcdjson);
                    if (null != payRcd && !string.IsNullOrEmpty(payRcd.Mk))
                    {
                        return payRcd.Mk;
                    }
                }
                catch { }
            }
            return Channel;
        }

        /// <summary>
        /// Builds the gateway envelope in two steps: the signature is computed over auth_id,
        /// channel, method, timestamp and biz_content, and sign_type is added only after, so it is
        /// not part of the signed content.
        /// </summary>
        private JObject BuildRequest(string method, string channel, JObject bizContent)
        {
            var request = new JObject();
            request["auth_id"] = AuthId;
            request["channel"] = channel;
            request["method"] = method;
            // Local time in a fixed "yyyy-MM-dd HH:mm:ss" format.
            request["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            request["biz_content"] = bizContent;
            request["sign"] = XYSQBClient.Sign(request, SecretKey);
            request["sign_type"] = "SHA256WithRSA";
            return request;
        }

        /// <summary>
        /// Same envelope as the other overload but without a channel field.
        /// </summary>
        private JObject BuildRequest(string method, JObject bizContent)
        {
            var request = new JObject();
            request["auth_id"] = AuthId;
            request["method"] = method;
            request["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            request["biz_content"] = bizContent;
            request["sign"] = XYSQBClient.Sign(request, SecretKey);
            request["sign_type"] = "SHA256WithRSA";
            return request;
        }

        /// <summary>
        /// Fills RETURN_DATA for a settled payment; the amount comes from PayAmount in minor units.
        /// </summary>
        private void BuildPaySuccessXml(XElement xe, string orderId, XYSQBResponse resp)
        {
            xe.Add(new XElement("return_code", "SUCCESS"));
            xe.Add(new XElement("MESSAGE", ""));
            xe.Add(new XElement("order_id", orderId));
            xe.Add(new XElement("pay_nd", resp.TradeId));
            xe.Add(new XElement("money_type", "CNY"));
            // Divides by 100 with two decimals, e.g. 1234 becomes "12.34".
            xe.Add(new XElement("money", ((decimal)resp.PayAmount / 100).ToString("0.00")));
            xe.Add(new XElement("pay_info", GetPayType()));
            xe.Add(new XElement("payment", GetPaymentName(resp)));
        }

        private void BuildRefundSuccessXml(XElement xe, string refundId, XYSQBResponse resp)
        {
            xe.Add(new XElement("return_code", "SUCCESS"));
            xe.Add(new XElement("MESSAGE", ""));
            xe.Add(new XElement("order_id", refundId));
            xe.Add(new XElement("pay_nd", resp.TradeId));
            xe.Add(new XElement("money_type", "CNY"));
            // A refund body takes TotalAmount from the refund reply; e.g. 500 becomes "5.00".
            xe.Add(new XElement("money", ((decimal)resp.TotalAmount / 100).ToString("0.00")));
            xe.Add(new XElement("pay_info", GetPayType() + "退款"));
            xe.Add(new XElement("payment", GetPaymentName(resp)));
        }

        /// <summary>
        /// The error document has an empty BODY and a HEAD of type REMOTEACCESS with code 200, and
        /// the title and message follow in HEAD.
        /// </summary>
        private XDocument BuildErrorXml(string title, string message)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE></HEAD><BODY/></WU_ROOT>");
            xdoc.Root.Element("HEAD").Add(new XElement("TITLE", title));
            xdoc.Root.Element("HEAD").Add(new XElement("MESSAGE", message));
            return xdoc;
        }

        /// <summary>
        /// Returns the same label as GetPayType without reading resp, so payment matches pay_info
        /// except for the refund suffix.
        /// </summary>
        private string GetPaymentName(XYSQBResponse resp)
        {
            return GetPayType();
        }

        /// <summary>
        /// Chooses the display label from isacronym and whether Channel contains "card"; e.g.
        /// "shouqianba.card" with isacronym "1" gives the short card label.
        /// </summary>
        private string GetPayType()
        {
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                if (!string.IsNullOrEmpty(Channel) && Channel.Contains("card"))
                {
                    return "民生刷卡";
                }
                else
                {
                    return "民生扫码";
                }
            }
            else if (isacronym == "1")
            {
                if (!string.IsNullOrEmpty(Channel) && Channel.Contains("card"))
                {
                    return "刷卡";
                }
                else
                {
                    return "扫码";
                }
            }
            else
            {
                // Any isacronym value other than "0", "1" or empty is used directly as the label,
                // whatever the channel.
                return isacronym;
            }
        }
    }
}
