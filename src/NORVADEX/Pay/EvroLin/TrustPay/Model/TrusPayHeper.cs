/*
 * Builds JSON gateway requests, signs the Message part with a merchant PFX certificate, posts
 * them, and turns the results into WU_ROOT XmlDocuments. Merchant settings live in one static
 * dictionary shared by every instance in the process. ModifyWebconfig fills it and must run before
 * any transaction; otherwise Send throws for a missing TrustPayUrl or MerchantID. The four payment
 * entry points all go through MicroPay, which places the order and then polls Query until the
 * status leaves 01/02. Amounts go out in yuan with two decimals and come back in fen through
 * ToFen.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuateRo.Domain.Model.Entities;

namespace NORVADEX.Pay.EvroLin.TrustPay.Model
{
    /// <summary>
    /// 农行综合收银台（TrustPay）交易：JSON报文{"MSG":{"Message":{...,"TrxRequest":{...}},"Signature":""}}，
    /// 用商户证书（cert\trus\mercert\商户号.pfx）对Message签名后POST到TrustPayUrl。
    /// </summary>
    public class TrusPayHeper
    {
        /// <summary>
        /// 商户配置（ModifyWebconfig写入，按元素名保存：MerchantID、TerminalNo、MerchantCertPassword、TrustPayUrl、TrustPayCertFile…）
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> settings = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Returns null for a name that ModifyWebconfig never stored, and callers treat null as not
        /// configured.
        /// </summary>
        private static string Setting(string name)
        {
            string value;
            return settings.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// 把解密后的商户配置写入本进程的收银台配置，后续交易按此配置签名和发送
        /// </summary>
        public void ModifyWebconfig(XElement root)
        {
            foreach (XElement e in root.Elements())
            {
                // Each child element overwrites the entry with the same local name. Nothing clears
                // the dictionary, so keys that a later root lacks keep their earlier values, and
                // every instance sees the change.
                settings[e.Name.LocalName] = e.Value.Trim();
            }
        }

        public XmlDocument WXPay(string TerminalNo, string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string auth_type)
        {
            // The discount, organ, device and cashier arguments are not forwarded. These three
            // wrappers differ only in trade type and label, and they pass null key data, so Send
            // signs with the configured merchant's default certificate.
            return MicroPay("WXMicroPay", "微信", TerminalNo, order_id, subject, money, auth_code, goods_info, auth_type, null, null, null);
        }

        public XmlDocument ALIPay(string TerminalNo, string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string auth_type)
        {
            return MicroPay("ALIMicroPay", "支付宝", TerminalNo, order_id, subject, money, auth_code, goods_info, auth_type, null, null, null);
        }

        public XmlDocument ABCQPay(string TerminalNo, string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string auth_type)
        {
            return MicroPay("ABCMicroPay", "农行掌银", TerminalNo, order_id, subject, money, auth_code, goods_info, auth_type, null, null, null);
        }

        /// <summary>
        /// 数字人民币付款码支付，用传入的商户证书签名
        /// </summary>
        public XmlDocument SZHB(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string auth_type, string MerchantID, string privateKeyPath, string privateKeyPassword)
        {
            // The terminal number comes from stored settings rather than an argument. A non-empty
            // MerchantID and key path make Send sign with that certificate instead of the
            // configured one.
            return MicroPay("DCEPMicroPay", "数字人民币", Setting("TerminalNo"), order_id, subject, money, auth_code, goods_info, auth_type, MerchantID, privateKeyPath, privateKeyPassword);
        }

        /// <summary>
        /// 订单查询
        /// </summary>
        public XmlDocument TrusQuey(string order_id, string pay_nd, string auth_type)
        {
            // Query throws when the code is not 0000 or the reply has no order, so those cases
            // reach the caller as exceptions rather than a Fail reply.
            QueryRoot order = Query(order_id, auth_type);
            // 04：支付成功；其余为未支付或失败
            if (order.Status == "04")
            {
                // Uses the caller's pay_nd when the reply has no iRspRef. The amount is converted
                // to fen, so "12.34" gives 1234.
                return Success(order_id, string.IsNullOrEmpty(order.iRspRef) ? pay_nd : order.iRspRef, ToFen(order.OrderAmount), "农行收银台_查询", GetPayment(order.PayTypeID, auth_type));
            }
            return Fail("查询失败", "订单状态：" + order.Status);
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="money">原订单金额（元）</param>
        /// <param name="refund_fee">退款金额（元）</param>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, decimal money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // Only refund_fee is sent, formatted so 5m becomes "5.00"; the original amount money
            // is not part of the request. Date and time are local.
            var trx = new JObject
            {
                ["TrxType"] = "Refund",
                ["OrderDate"] = DateTime.Now.ToString("yyyy/MM/dd"),
                ["OrderTime"] = DateTime.Now.ToString("HH:mm:ss"),
                ["OrderNo"] = order_id,
                ["NewOrderNo"] = refund_id,
                ["CurrencyCode"] = "156",
                ["TrxAmount"] = refund_fee.ToString("0.00"),
                ["MerRefundAccountNo"] = "",
                ["MerchantRemarks"] = reason ?? ""
            };
            // No merchant override is passed, so refunds sign as the configured merchant with its
            // default certificate path.
            JObject res = Send(trx, order_id, null, null, null);
            string code = res["ReturnCode"]?.ToString();
            if (code == "0000")
            {
                // The reported money is the refund amount in fen, so a refund_fee of 5.5 gives
                // 550.
                return Success(order_id, res["iRspRef"]?.ToString() ?? pay_nd, ToFen(refund_fee.ToString()), "农行收银台_退款", GetPayment(null, auth_type));
            }
            return Fail("退款失败", code + ":" + res["ErrorMessage"]);
        }

        /// <summary>
        /// 对账单：取请求参数endTime的前一天（无endTime取昨天）的结算明细，
        /// 明细每条以^^分隔，字段以|分隔：订单号|交易类型(PAY/REFUND)|金额(元)|交易时间yyyyMMddHHmmss|银行流水号|支付方式|状态
        /// </summary>
        public string GetSettle(string MerchantID)
        {
            // Also runs without an HTTP context: CpnID and endTime are then null, and the end date
            // defaults to today.
            var query = HttpContext.Current?.Request.QueryString;
            string cpnid = query?["CpnID"];
            string endTime = query?["endTime"];
            DateTime end = string.IsNullOrEmpty(endTime) ? DateTime.Today : Convert.ToDateTime(endTime);
            // Settles the calendar day before the end date, so omitting endTime settles yesterday.
            string settleDate = end.AddDays(-1).ToString("yyyy/MM/dd");
            var re = new Common.APITipResult();
            var datas = new List<OthpayRecord>();
            var lines = new List<string> { "订单号,交易类型,金额,交易时间,银行流水号,支付方式,状态" };
            try
            {
                var trx = new JObject
                {
                    ["TrxType"] = "Settle",
                    ["SettleDate"] = settleDate,
                    ["SettleType"] = "TRX",
                    ["ZIP"] = "0"
                };
                // settleDate takes the order_id slot, which Send uses only to label log lines.
                JObject res = Send(trx, settleDate, MerchantID, null, null);
                if (res["ReturnCode"]?.ToString() != "0000")
                {
                    re.Success = false;
                    re.Message = res["ReturnCode"] + ":" + res["ErrorMessage"];
                    return JsonConvert.SerializeObject(re);
                }
                // Splits records on "^^", dropping empty pieces, so an absent or empty
                // DetailRecords yields no records and still succeeds.
                foreach (string rec in (res["DetailRecords"]?.ToString() ?? "").Split(new[] { "^^" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] ss = rec.Split('|');
                    // A record with fewer than five fields is left out of both the CSV lines and
                    // the records.
                    if (ss.Length < 5)
                        continue;
                    lines.Add(string.Join(",", ss));
                    // A malformed time throws. The catch turns that into a failed result, and
                    // records parsed before it are still returned because re.data is set after the
                    // catch.
                    DateTime trxTime = DateTime.ParseExact(ss[3], "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                    int amt = ToFen(ss[2]);
                    var rcd = new OthpayRecord
                    {
                        Dt = end,
                        ReqDt = trxTime,
                        ResDt = trxTime,
                        H = end.Hour,
                        CpnID = cpnid,
                        PID = MerchantID,
                        PayChannel = "00054",
                        PayTyp = ss.Length > 5 ? ss[5] : "",
                        PayID = ss[0],
                        TransID = ss[4],
                        OrgID = "0000",
                        Amt = amt,
                        Price = amt
                    };
                    // A record with no seventh field counts as successful; otherwise only SUCCESS
                    // or 04 do.
                    bool ok = ss.Length <= 6 || ss[6] == "SUCCESS" || ss[6] == "04";
                    // Successful records that are not PAY are counted as reversals. Records that
                    // are not successful keep the default Typ and Stt but are still added.
                    if (ss[1] == "PAY" && ok)
                    {
                        rcd.Typ = (int)PRIRODORPay.Model.PayTransType.Sale;
                        rcd.Stt = 1;
                    }
                    else if (ok)
                    {
                        rcd.Typ = (int)PRIRODORPay.Model.PayTransType.Reverse;
                        rcd.Stt = 2;
                    }
                    datas.Add(rcd);
                }
                re.Success = true;
            }
            catch (Exception ex)
            {
                re.Success = false;
                re.Message = ex.Message + ex.InnerException?.Message;
                NoPay.Submit.Log("TrustPay", "对账单处理异常；" + re.Message);
            }
            // Runs after the try/catch, so both outcomes return the header line and any records
            // parsed so far.
            re.data = new PayBLL.PRIRODORPay.Model.RecModel
            {
                Act = MerchantID,
                CpnId = cpnid,
                Rcdata = datas,
                BcPaydata = lines
            };
            return JsonConvert.SerializeObject(re);
        }

        /// <summary>
        /// 付款码支付：下单返回0000后查单确认状态
        /// </summary>
        private XmlDocument MicroPay(string trxType, string payment, string TerminalNo, string order_id, string subject, decimal money, string auth_code, string goods_info, string auth_type, string merchantId, string keyPath, string keyPwd)
        {
            List<OrderItems> items = new List<OrderItems>();
            // goods_info must be a JSON array. Elements that are not objects are skipped, and a
            // malformed string throws out of MicroPay.
            foreach (JObject g in JArray.Parse(string.IsNullOrEmpty(goods_info) ? "[]" : goods_info).OfType<JObject>())
            {
                items.Add(new OrderItems
                {
                    ProductID = g["goods_id"]?.ToString(),
                    ProductName = g["goods_name"]?.ToString(),
                    UnitPrice = g["price"]?.ToString(),
                    Qty = g["quantity"]?.ToString()
                });
            }
            // OrderAmount uses the "0.00" format, so 12.5m becomes "12.50".
            var trx = new JObject
            {
                ["TrxType"] = trxType,
                ["PaymentType"] = "A",
                ["PaymentLinkType"] = "1",
                ["AuthCode"] = auth_code,
                ["TerminalNo"] = TerminalNo ?? "",
                ["Order"] = new JObject
                {
                    ["PayTypeID"] = "ImmediatePay",
                    ["OrderNo"] = order_id,
                    ["OrderAmount"] = money.ToString("0.00"),
                    ["OrderDesc"] = subject ?? "",
                    ["OrderDate"] = DateTime.Now.ToString("yyyy/MM/dd"),
                    ["OrderTime"] = DateTime.Now.ToString("HH:mm:ss"),
                    ["CurrencyCode"] = "156",
                    ["CommodityType"] = "0202",
                    ["OrderItems"] = JArray.FromObject(items)
                }
            };
            JObject res = Send(trx, order_id, merchantId, keyPath, keyPwd);
            string code = res["ReturnCode"]?.ToString();
            // Any code other than 0000 or 2308 fails at once without a query.
            if (code != "0000" && code != "2308")
            {
                return Fail("支付失败", code + ":" + res["ErrorMessage"]);
            }
            // 0000下单成功、2308用户支付中：查单确认，未完成时每2秒再查
            string times = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
            // The attempt count comes from LMPollingTimes and defaults to 45. Forty-five queries
            // with 44 two-second pauses wait about 88 seconds plus request time. A non-numeric
            // setting throws.
            int n = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
            QueryRoot order = null;
            // n-- > 0 runs exactly n queries, so 3 gives three. With 0 or a negative count the
            // loop never runs, order stays null, and the reply is Fail with an empty status.
            while (n-- > 0)
            {
                order = Query(order_id, auth_type, merchantId, keyPath, keyPwd);
                // Only 01 and 02 are treated as pending; any other status ends polling at once.
                if (order.Status != "01" && order.Status != "02")
                    break;
                // Skips the pause after the last attempt.
                if (n > 0)
                    System.Threading.Thread.Sleep(2000);
            }
            // An exception thrown by Query during polling is not caught here and propagates to the
            // caller.
            if (order?.Status == "04")
            {
                // Uses the requested money when the reply has no OrderAmount.
                return Success(order_id, order.iRspRef, ToFen(order.OrderAmount ?? money.ToString()), "农行收银台_支付", payment);
            }
            return Fail("支付失败", "订单状态：" + order?.Status);
        }

        /// <summary>
        /// 查单：应答中的Order为Base64编码的订单JSON
        /// </summary>
        private QueryRoot Query(string order_id, string auth_type, string merchantId = null, string keyPath = null, string keyPwd = null)
        {
            var trx = new JObject
            {
                ["TrxType"] = "Query",
                ["PayTypeID"] = "ImmediatePay",
                ["OrderNo"] = order_id,
                ["QueryDetail"] = "1"
            };
            JObject res = Send(trx, order_id, merchantId, keyPath, keyPwd);
            if (res["ReturnCode"]?.ToString() != "0000")
            {
                throw new Exception(res["ReturnCode"] + ":" + res["ErrorMessage"]);
            }
            string order = res["Order"]?.ToString();
            if (string.IsNullOrEmpty(order))
            {
                throw new Exception("查询结果无订单信息");
            }
            // The Order field holds Base64 of UTF-8 JSON. Invalid Base64 throws a FormatException.
            return JsonConvert.DeserializeObject<QueryRoot>(Encoding.UTF8.GetString(Convert.FromBase64String(order)));
        }

        /// <summary>
        /// 组报文、签名、发送，返回TrxResponse
        /// </summary>
        private JObject Send(JObject trxRequest, string order_id, string merchantId, string keyPath, string keyPwd)
        {
            // An empty merchantId falls back to the configured MerchantID.
            merchantId = string.IsNullOrEmpty(merchantId) ? Setting("MerchantID") : merchantId;
            string url = Setting("TrustPayUrl");
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(merchantId))
            {
                throw new Exception("农行收银台配置不全：TrustPayUrl、MerchantID");
            }
            // Without an explicit key path, the PFX is looked up by merchant ID under the
            // application base directory. The password is then read from settings, replacing any
            // keyPwd that was passed.
            if (string.IsNullOrEmpty(keyPath))
            {
                keyPath = AppDomain.CurrentDomain.BaseDirectory + "cert\\trus\\mercert\\" + merchantId + ".pfx";
                keyPwd = Setting("MerchantCertPassword");
            }
            var message = new JObject
            {
                ["Version"] = "V3.0.0",
                ["Format"] = "JSON",
                ["Merchant"] = new JObject { ["ECMerchantType"] = "EBUS", ["MerchantID"] = merchantId },
                ["TrxRequest"] = trxRequest
            };
            // The compact text is both signed and embedded unchanged, so the signature covers
            // exactly what the gateway receives. Reformatting between these two steps would break
            // it.
            string messageText = message.ToString(Newtonsoft.Json.Formatting.None);
            // The signature is Base64, which contains no characters that need JSON escaping inside
            // the quotes.
            string request = "{\"MSG\":{\"Message\":" + messageText + ",\"Signature\":\"" + SignUtil.Sign(messageText, keyPath, keyPwd) + "\"}}";
            NoPay.Submit.Log("TrustPay", order_id + "======请求报文：" + request);
            string res = Common.HttpHelper.PostText(url, request, "application/json;charset=UTF-8");
            NoPay.Submit.Log("TrustPay", order_id + "======响应报文：" + res);
            // A reply without MSG gives a null msg, and the later Message access throws.
            JObject msg = (JObject)JObject.Parse(res)["MSG"];
            string certFile = Setting("TrustPayCertFile");
            // Verification runs only when TrustPayCertFile is set. Message is re-serialized
            // compactly, so the check depends on that text matching what the gateway signed.
            if (!string.IsNullOrEmpty(certFile) && !SignUtil.VerifySign(msg["Message"].ToString(Newtonsoft.Json.Formatting.None), msg["Signature"]?.ToString(), certFile))
            {
                throw new Exception("返回数据验签失败");
            }
            // A missing TrxResponse yields an empty object, so callers read a null ReturnCode and
            // take their failure branch.
            return msg["Message"]?["TrxResponse"] as JObject ?? new JObject();
        }

        private static int ToFen(string yuan)
        {
            // Parses with the current culture. Math.Round on a decimal rounds halves to even, so
            // "12.345" gives 1234.5, which becomes 1234.
            return string.IsNullOrEmpty(yuan) ? 0 : (int)Math.Round(Convert.ToDecimal(yuan) * 100);
        }

        private static string GetPayment(string payTypeId, string auth_type)
        {
            // payTypeId is not consulted; the label depends only on auth_type, and unknown codes
            // get the generic label.
            switch (auth_type)
            {
                case "001": return "微信";
                case "002": return "支付宝";
                case "012": return "农行掌银";
                case "015": return "数字人民币";
                default: return "农行收银台";
            }
        }

        private static XmlDocument Success(string order_id, string pay_nd, int money, string pay_info, string payment)
        {
            // The success reply has an empty HEAD with the data under BODY/RETURN_DATA, and money
            // is an integer count of fen.
            var doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            doc.Root.Add(new XElement("BODY", new XElement("RETURN_DATA",
                new XElement("return_code", "SUCCESS"),
                new XElement("MESSAGE", ""),
                new XElement("order_id", order_id),
                new XElement("pay_nd", pay_nd ?? ""),
                new XElement("money_type", "CNY"),
                new XElement("money", money),
                new XElement("pay_info", pay_info),
                new XElement("payment", payment))));
            // Converts the XDocument into an XmlDocument by re-parsing its text.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml;
        }

        private static XmlDocument Fail(string title, string message)
        {
            // The failure reply puts the title and message in HEAD with CODE 200 and leaves BODY
            // empty.
            var doc = new XDocument(new XElement("WU_ROOT",
                new XElement("HEAD",
                    new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                    new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                    new XElement("TYPE", "REMOTEACCESS"),
                    new XElement("CODE", "200"),
                    new XElement("TITLE", title),
                    new XElement("MESSAGE", message)),
                new XElement("BODY")));
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml;
        }
    }
}
