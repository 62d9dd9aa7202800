/*
 * Talks to a bank's order-based acquiring API for barcode payment, status query, refund and
 * statement download, turning each outcome into an XmlDocument or, for the statement, a JSON
 * string. A constructor first loads the url, merchant id, terminal id and signing key from an
 * encrypted XML config, and may remap merchant and terminal by store code. Every remote call goes
 * through Post, which adds the account fields, a nonce and a timestamp, signs the sorted
 * parameters with MD5 and logs request and response. Pay hands a pending payment to Query, which
 * polls every two seconds. Success and Error build the two result document shapes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuateRo.Domain.Model.Entities;

namespace NORVADEX.Pay.EvroLin.LZBank
{
    /// <summary>
    /// 银行订单式收单: 条码支付、查询、退款和对账单下载。
    /// 请求为 JSON(mch_id、term_id、nonce_str、timestamp 及业务字段), sign = MD5(非空参数按键名升序 k=v&amp;k=v + "&amp;key=" + 密钥) 大写;
    /// 应答 code 为 0000 时受理成功, trade_state 为 SUCCESS 成功、USERPAYING 支付中、其余失败。金额单位为分。
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Base address with any trailing slash removed, so appending a path that starts with /
        /// yields exactly one slash.
        /// </summary>
        private string url { get; set; }
        /// <summary>
        /// Sent with every request by Post; Load may overwrite it from the store mapping.
        /// </summary>
        private string mch_id { get; set; }
        private string term_id { get; set; }
        /// <summary>
        /// Signing secret that Post appends as &amp;key= to the hashed string; it is never added to
        /// the request body.
        /// </summary>
        private string key { get; set; }
        /// <summary>
        /// Set only by the parameterless constructor, and copied into the statement result by
        /// DownloadFile.
        /// </summary>
        private string Cpnid { get; set; }

        /// <summary>
        /// 门店号映射商户号、终端号
        /// </summary>
        private class CodeRelation
        {
            /// <summary>
            /// Compared exactly, case-sensitively, with rec_organ in Load.
            /// </summary>
            public string Code { get; set; }
            public string mch_id { get; set; }
            public string term_id { get; set; }
        }

        /// <summary>
        /// Decrypts the config file with this machine's MAC address and loads it for the given
        /// store. Any failure, including an unknown store, is rethrown as one Exception whose
        /// message joins the outer and inner messages.
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            try
            {
                Load(Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress()), rec_organ);
            }
            catch (Exception e)
            {
                throw new Exception("加载配置出错,请检查" + e.Message + e.InnerException?.Message);
            }
        }

        /// <summary>
        /// 对账用: 按本机商户(CustomParameterHelper)取本渠道账户配置
        /// </summary>
        public Submit()
        {
            // Looks up this installation's company account settings; when none are found nothing
            // is loaded, so Cpnid and every connection field stay null.
            var cfg = PayBLL.PayLogHelper.GetActCfg(CustomParameterHelper.ErpCpnId, CustomParameterHelper.Area, "1");
            Cpnid = cfg?.CpnId;
            if (cfg != null)
            {
                try
                {
                    // Only the first account record for the LZBank channel is used, and rec_organ
                    // is null, so the store mapping is skipped.
                    Load(Utils.FileEncrypt.DecryptFile(
                        cfg.cpnActMchinRcd.FirstOrDefault(x => x.PayChannel == Common.Enums.Enum_ChannelType.LZBank).ActCfg,
                        Common.GetSystemInfo.GetMacAddress()), null);
                }
                catch (Exception ex)
                {
                    throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
                }
            }
        }

        /// <summary>
        /// Fills the connection fields from the decrypted XML; a null config returns early and
        /// leaves them unset.
        /// </summary>
        private void Load(XElement config, string rec_organ)
        {
            if (config == null)
            {
                return;
            }
            url = config.Element("url")?.Value.Trim().TrimEnd('/');
            mch_id = config.Element("mch_id")?.Value.Trim();
            term_id = config.Element("term_id")?.Value.Trim();
            key = config.Element("key")?.Value.Trim();
            // CodeRelation holds a JSON array of entries with Code, mch_id and term_id, and is
            // consulted only when a store code was passed.
            string relation = config.Element("CodeRelation")?.Value.Trim();
            if (rec_organ != null && !string.IsNullOrEmpty(relation))
            {
                var codeRelation = JsonConvert.DeserializeObject<List<CodeRelation>>(relation).FirstOrDefault(x => x.Code == rec_organ);
                if (codeRelation == null)
                {
                    throw new Exception("前置机未找到当前门店" + rec_organ + "配置信息");
                }
                // A matching store always replaces the merchant id, even with an empty value,
                // while term_id is replaced only when the entry has one.
                mch_id = codeRelation.mch_id;
                term_id = string.IsNullOrEmpty(codeRelation.term_id) ? term_id : codeRelation.term_id;
            }
        }

        /// <summary>
        /// 条码支付; 支付中时按 LMPollingTimes 每 2 秒查询一次
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code,
            string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Receives the raw response text so the catch can append it to the error message; it
            // stays empty if Post failed before getting a response.
            string res = "";
            try
            {
                // The ordinal ordering matters because Post builds the signature string in this
                // dictionary's key order. money is already in fen, e.g. 1234 for 12.34 yuan.
                var param = new SortedDictionary<string, string>(StringComparer.Ordinal)
                {
                    { "out_trade_no", order_id },
                    { "auth_code", auth_code },
                    { "total_fee", money.ToString() },
                    { "body", subject },
                    { "device_info", rec_device },
                    { "operator_id", rec_man }
                };
                JObject rsp = Post("/order/micropay", param, order_id, "支付", out res);
                // Code 0000 means only that the request was accepted; the trade outcome is read
                // from trade_state below.
                if (rsp["code"]?.ToString() != "0000")
                {
                    return Error("远程错误", "支付失败," + rsp["msg"]);
                }
                if (rsp["trade_state"]?.ToString() == "USERPAYING")
                {
                    // For a pending payment, polls by our order id with an empty transaction id.
                    // Post drops that empty value from both the signature and the body.
                    return Query(order_id, "", auth_type, true);
                }
                if (rsp["trade_state"]?.ToString() != "SUCCESS")
                {
                    return Error("远程错误", "支付失败," + rsp["trade_state_desc"] + rsp["msg"]);
                }
                // The amount echoed back is the requested money in fen, not a value from the
                // response.
                return Success(order_id, rsp["transaction_id"]?.ToString(), money.ToString(), "支付", GetPayment(auth_type));
            }
            catch (Exception ex)
            {
                return Error("支付方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// 查询支付结果
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string pay_typ, string rec_organ)
        {
            return Query(order_id, pay_nd, pay_typ, false);
        }

        /// <summary>
        /// isFor selects polling: false queries once, and true repeats the query while the trade
        /// stays USERPAYING.
        /// </summary>
        private XmlDocument Query(string order_id, string pay_nd, string pay_typ, bool isFor)
        {
            string res = "";
            try
            {
                int times = 1;
                if (isFor)
                {
                    string text = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // Defaults to 45 attempts, and a non-numeric setting throws into the
                    // internal-error result. With 45, a trade that stays pending is queried 45
                    // times with 44 two-second waits, about 88 seconds of sleeping.
                    times = Convert.ToInt32(string.IsNullOrEmpty(text) ? "45" : text);
                }
                while (true)
                {
                    // Built fresh on each pass because Post writes nonce, timestamp and sign into
                    // the dictionary it is given.
                    var param = new SortedDictionary<string, string>(StringComparer.Ordinal) { { "out_trade_no", order_id }, { "transaction_id", pay_nd } };
                    JObject rsp = Post("/order/query", param, order_id, "查询", out res);
                    if (rsp["code"]?.ToString() != "0000")
                    {
                        return Error("远程错误", "查询失败," + rsp["msg"]);
                    }
                    string state = rsp["trade_state"]?.ToString();
                    if (state == "SUCCESS")
                    {
                        return Success(order_id, rsp["transaction_id"]?.ToString(), rsp["total_fee"]?.ToString(), "支付", GetPayment(pay_typ));
                    }
                    // Any state other than SUCCESS or USERPAYING fails at once. With times 1, as
                    // from Inquire, a pending trade fails after one query because the decrement
                    // reaches 0.
                    if (state != "USERPAYING" || --times <= 0)
                    {
                        return Error("远程错误", "查询失败,订单状态:" + state + rsp["trade_state_desc"]);
                    }
                    Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                return Error("查询方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// 退款; money、refund_fee 单位为分
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, decimal money, decimal refund_fee, string pay_typ,
            string rec_organ, string rec_device, string rec_man, string reason)
        {
            string res = "";
            try
            {
                // Convert.ToInt32 on a decimal rounds to the nearest integer with ties to even, so
                // 100.5 becomes 100; the amounts are expected in whole fen.
                var param = new SortedDictionary<string, string>(StringComparer.Ordinal)
                {
                    { "out_trade_no", order_id },
                    { "transaction_id", pay_nd },
                    { "out_refund_no", refund_id },
                    { "total_fee", Convert.ToInt32(money).ToString() },
                    { "refund_fee", Convert.ToInt32(refund_fee).ToString() },
                    { "refund_desc", reason },
                    { "operator_id", rec_man }
                };
                JObject rsp = Post("/order/refund", param, order_id, "退款", out res);
                // Only an explicit FAIL refund_state counts as failure; any other or missing state
                // with code 0000 is reported as success.
                if (rsp["code"]?.ToString() != "0000" || rsp["refund_state"]?.ToString() == "FAIL")
                {
                    return Error("远程错误", "退款失败," + rsp["msg"] + rsp["refund_state_desc"]);
                }
                // pay_nd carries the bank's refund_id, and the amount is the requested refund in
                // fen.
                return Success(order_id, rsp["refund_id"]?.ToString(), Convert.ToInt32(refund_fee).ToString(), "退款", GetPayment(pay_typ));
            }
            catch (Exception ex)
            {
                return Error("退款方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// 下载 endTime 前一天的对账单(请求参数 CpnID、endTime、Paychannel), 返回 APITipResult(data 为 RecModel)的 JSON。
        /// 对账单每行: 交易时间(yyyyMMddHHmmss),商户号,交易类型(PAY/REFUND),商户订单号,银行流水号,金额(元),手续费(元),渠道(WECHAT/ALIPAY/UNIONPAY),状态(SUCCESS)
        /// </summary>
        public string DownloadFile()
        {
            // The parameters come from the current HTTP request's query string, so this runs only
            // inside a request. An unparsable endTime throws before the try block, and then no
            // result JSON is produced.
            string cpnid = HttpContext.Current.Request.QueryString["CpnID"];
            string endTime = HttpContext.Current.Request.QueryString["endTime"];
            string payChannel = HttpContext.Current.Request.QueryString["Paychannel"];
            DateTime end = Convert.ToDateTime(endTime);
            // The statement requested is for the day before endTime, formatted as yyyyMMdd.
            string billDate = end.AddDays(-1).ToString("yyyyMMdd");
            APITipResult re = new APITipResult();
            List<OthpayRecord> datas = new List<OthpayRecord>();
            // This header row comes first, followed by the raw statement lines, and is returned
            // alongside the parsed records.
            List<string> bcPaydata = new List<string> { "交易时间,商户号,交易类型,商户订单号,银行流水号,交易金额,手续费,支付渠道,交易状态" };
            try
            {
                string res;
                var param = new SortedDictionary<string, string>(StringComparer.Ordinal) { { "bill_date", billDate } };
                // billDate is passed as the log key in place of an order id.
                JObject rsp = Post("/bill/download", param, billDate, "对账单", out res);
                if (rsp["code"]?.ToString() != "0000")
                {
                    re.Message = "账单未生成," + rsp["msg"];
                }
                else
                {
                    // content holds the statement as text. Both CRLF and LF line endings are split
                    // on, and blank lines are dropped.
                    foreach (string line in (rsp["content"]?.ToString() ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] fields = line.Split(',');
                        // Lines with fewer than nine comma-separated fields are skipped and kept
                        // out of both lists; extra fields are ignored.
                        if (fields.Length < 9)
                        {
                            continue;
                        }
                        bcPaydata.Add(line);
                        // A first field that is not yyyyMMddHHmmss throws and ends the whole parse
                        // in the catch. re.Success stays false, while records already parsed are
                        // still returned.
                        DateTime tradeTime = DateTime.ParseExact(fields[0], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        // Dt and H come from endTime, not from the trade time. Yuan amounts become
                        // fen, e.g. 12.34 becomes 1234, and Amt and Price both take the
                        // transaction amount.
                        var rcd = new OthpayRecord
                        {
                            Dt = end,
                            ReqDt = tradeTime,
                            ResDt = tradeTime,
                            H = end.Hour,
                            CpnID = cpnid,
                            PID = fields[1],
                            PayChannel = payChannel,
                            PayTyp = GetTypeForName(fields[7]),
                            PayID = fields[3],
                            TransID = fields[4],
                            OrgID = "0000",
                            Amt = Convert.ToInt32(Convert.ToDecimal(fields[5]) * 100),
                            Price = Convert.ToInt32(Convert.ToDecimal(fields[5]) * 100),
                            ServiceCharge = Convert.ToInt32(Convert.ToDecimal(fields[6]) * 100)
                        };
                        // Typ and Stt are set only for SUCCESS rows, and other statuses keep their
                        // default values. Any type other than PAY counts as a refund.
                        if (fields[8].Trim() == "SUCCESS")
                        {
                            // 支付记为 0-支付/1-已支付, 其余成功交易记为 3-退款/2-已退款
                            rcd.Typ = fields[2].Trim() == "PAY" ? 0 : 3;
                            rcd.Stt = fields[2].Trim() == "PAY" ? 1 : 2;
                        }
                        datas.Add(rcd);
                    }
                    // Set only after every line has been handled without an exception.
                    re.Success = true;
                }
            }
            catch (Exception ex)
            {
                re.Message = ex.Message + ex.InnerException?.Message;
                NoPay.Submit.Log("LZBank", "账单处理异常；" + re.Message);
            }
            // data is filled even after a failure, so callers receive the records built so far and
            // the configured merchant id.
            re.data = new PayBLL.PRIRODORPay.Model.RecModel
            {
                Act = mch_id,
                CpnId = Cpnid,
                Rcdata = datas,
                BcPaydata = bcPaydata
            };
            return JsonConvert.SerializeObject(re);
        }

        /// <summary>
        /// Adds mch_id, term_id, a 32-character hex nonce (a GUID without hyphens) and a local-time
        /// timestamp into the caller's dictionary, modifying it in place.
        /// </summary>
        private JObject Post(string path, SortedDictionary<string, string> param, string order_id, string title, out string res)
        {
            param["mch_id"] = mch_id;
            param["term_id"] = term_id;
            param["nonce_str"] = Guid.NewGuid().ToString("N");
            param["timestamp"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The signature source is every non-empty value in ordinal key order, joined as k=v
            // with &, then &key= and the secret. For example, {a=1, b=""} gives a=1&key= followed
            // by the secret. Any existing sign entry is excluded.
            string src = string.Join("&", param.Where(x => x.Key != "sign" && !string.IsNullOrEmpty(x.Value)).Select(x => x.Key + "=" + x.Value)) + "&key=" + key;
            using (var md5 = MD5.Create())
            {
                // Uppercase hex of the MD5 over the UTF-8 bytes, 32 characters long.
                param["sign"] = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(src)).Select(b => b.ToString("X2")));
            }
            // Empty values are also left out of the JSON body, so the body holds exactly the
            // signed fields plus sign.
            string body = JsonConvert.SerializeObject(param.Where(x => !string.IsNullOrEmpty(x.Value)).ToDictionary(x => x.Key, x => x.Value));
            NoPay.Submit.Log("LZBank", order_id + "======" + title + "请求报文：" + body);
            // res is assigned before parsing, so a non-JSON response still reaches the caller's
            // error text when JObject.Parse throws.
            res = Common.HttpHelper.PostText(url + path, body, "application/json; charset=UTF-8");
            NoPay.Submit.Log("LZBank", order_id + "======" + title + "响应报文：" + res);
            return JObject.Parse(res);
        }

        /// <summary>
        /// Turns a statement channel name into the pay-type code that GetPayment understands;
        /// unknown names give 000, which GetPayment labels as other.
        /// </summary>
        private static string GetTypeForName(string type)
        {
            switch (type)
            {
                case "WECHAT": return "001";
                case "ALIPAY": return "002";
                case "UNIONPAY": return "005";
                default: return "000";
            }
        }

        /// <summary>
        /// Codes 001, 002 and 005 match GetTypeForName; anything else, including null, falls to the
        /// default label.
        /// </summary>
        private static string GetPayment(string pay_typ)
        {
            switch (pay_typ)
            {
                case "001": return "微信";
                case "002": return "支付宝";
                case "005": return "银联";
                default: return "其他";
            }
        }

        /// <summary>
        /// Builds the success shape: an empty HEAD with namespace declarations, then
        /// BODY/RETURN_DATA. A null pay_nd becomes empty, a null money becomes 0, and the XDocument
        /// is converted through its text into an XmlDocument.
        /// </summary>
        private static XmlDocument Success(string order_id, string pay_nd, string money, string action, string payment)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            doc.Root.Add(new XElement("BODY", new XElement("RETURN_DATA",
                new XElement("return_code", "SUCCESS"),
                new XElement("MESSAGE", ""),
                new XElement("order_id", order_id),
                new XElement("pay_nd", pay_nd ?? ""),
                new XElement("money_type", "CNY"),
                new XElement("money", money ?? "0"),
                new XElement("pay_info", "银行订单式_" + action),
                new XElement("payment", payment))));
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }

        private static XmlDocument Error(string title, string message)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE/><MESSAGE/></HEAD><BODY/></WU_ROOT>");
            // Assigning through Value escapes the text, so messages containing < or & do not break
            // the document.
            doc.Root.Element("HEAD").Element("TITLE").Value = title;
            doc.Root.Element("HEAD").Element("MESSAGE").Value = message;
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
    }
}
