/*
 * Runs barcode payment, query and refund against a gateway that takes signed XML messages, and
 * turns each reply into a WU_ROOT XML result. Load reads the decrypted config and can swap in a
 * merchant and terminal for the given code. Pay, Inquire and Refund each build a Body, send it
 * through Call, and read fields back with Get. Call wraps Head and Body, signs the plain message,
 * sends it Base64-encoded, verifies the reply and flattens it into a dictionary. Success and Error
 * build the result XML.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace NORVADEX.Pay.EvroLin.HHAPAY
{
    /// <summary>
    /// 瀚华安派收单(付款码支付、查询、退款)。报文为 XML:
    /// &lt;Message&gt;&lt;Head&gt;TxCode、MerchantId、TermId、ReqSsn、ReqTime&lt;/Head&gt;&lt;Body&gt;业务字段&lt;/Body&gt;&lt;/Message&gt;,
    /// 以 &lt;Request&gt;&lt;Message&gt;报文 Base64&lt;/Message&gt;&lt;Signature&gt;CMS 签名&lt;/Signature&gt;&lt;/Request&gt; 提交(SignHelper, 商户证书在 cert 目录),
    /// 应答 &lt;Response&gt; 同样结构, 用 cert\HHAPAY.cer 验签。应答 Head/RspCode 为 0000 时受理成功, Body/TradeState 为 SUCCESS 成功、PAYING 处理中。
    /// 金额单位为分。
    /// </summary>
    public class Submit
    {
        protected string url { get; set; }
        /// <summary>
        /// merchantId and termId start from the config file, may be replaced by a CodeRelation
        /// entry, and go into every request Head.
        /// </summary>
        protected string merchantId { get; set; }
        protected string termId { get; set; }
        protected string certName { get; set; }
        protected string certPwd { get; set; }
        /// <summary>
        /// SubmitV2 sets its own log name before it calls Load.
        /// </summary>
        protected string LogName = "HHAPAY";

        /// <summary>
        /// 门店(V2 为收银机)与商户号、终端号的对应
        /// </summary>
        protected class CodeRelation
        {
            public string Code { get; set; }
            public string merchantId { get; set; }
            public string termId { get; set; }
        }

        /// <summary>
        /// The store code rec_organ is the key looked up in CodeRelation.
        /// </summary>
        public Submit(string rec_organ, string filename)
        {
            Load(filename, rec_organ);
        }

        /// <summary>
        /// Lets a subclass call Load itself with a different lookup code.
        /// </summary>
        protected Submit()
        {
        }

        protected void Load(string filename, string code)
        {
            try
            {
                // The file is decrypted with this machine's MAC address, so a file made on another
                // machine will not load. A null result leaves every field unset, with no error.
                XElement config = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (config != null)
                {
                    url = config.Element("url")?.Value.Trim();
                    merchantId = config.Element("merchantId")?.Value.Trim();
                    termId = config.Element("termId")?.Value.Trim();
                    certName = config.Element("certName")?.Value.Trim();
                    certPwd = config.Element("certPwd")?.Value.Trim();
                    string relation = config.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(relation))
                    {
                        // Only the first entry whose Code matches is used. Malformed JSON throws
                        // here, and the catch below rewraps it.
                        var codeRelation = JsonConvert.DeserializeObject<List<CodeRelation>>(relation).FirstOrDefault(x => x.Code == code);
                        if (codeRelation == null)
                        {
                            throw new Exception("前置机未找到" + code + "的商户配置信息");
                        }
                        // merchantId always comes from the matched entry, even when that entry
                        // leaves it empty. termId falls back to the file's value when the entry's
                        // termId is empty.
                        merchantId = codeRelation.merchantId;
                        termId = string.IsNullOrEmpty(codeRelation.termId) ? termId : codeRelation.termId;
                    }
                }
            }
            catch (Exception e)
            {
                // Every load failure becomes a plain Exception that carries the inner messages,
                // and the original stack trace is not kept.
                throw new Exception("加载配置出错,请检查" + e.Message + e.InnerException?.Message);
            }
        }

        /// <summary>
        /// 付款码支付; 处理中时轮询查询
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code,
            string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            try
            {
                var rsp = Call("PAY", new Dictionary<string, string>
                {
                    { "OrderId", order_id },
                    { "AuthCode", auth_code },
                    { "Amount", money.ToString() },
                    { "Subject", subject },
                    { "StoreId", rec_organ },
                    { "DeviceId", rec_device },
                    { "Operator", rec_man }
                }, order_id, "支付");
                // Get returns null for a missing field, so a reply without RspCode is treated as a
                // failure.
                if (Get(rsp, "RspCode") != "0000")
                {
                    return Error("远程错误", "支付失败," + Get(rsp, "RspMsg") + "_" + Get(rsp, "RspCode"));
                }
                if (Get(rsp, "TradeState") == "PAYING")
                {
                    // An empty pay_nd is left out of the QUERY Body by Call, so polling looks the
                    // order up by OrderId alone.
                    return Inquire(order_id, "", auth_type, rec_organ, money, true);
                }
                if (Get(rsp, "TradeState") != "SUCCESS")
                {
                    return Error("远程错误", "支付失败," + Get(rsp, "TradeState") + Get(rsp, "RspMsg"));
                }
                // The reported money is the amount that was sent, in fen.
                return Success(order_id, Get(rsp, "TradeNo"), money.ToString(), "支付", GetPayment(Get(rsp, "PayType")));
            }
            catch (Exception ex)
            {
                return Error("支付方法内部错误", ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 查询; isFor 时按 LMPollingTimes 每 2 秒查一次, 直到不再处理中
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string pay_typ, string rec_organ, int money, bool isFor)
        {
            try
            {
                int times = 1;
                if (isFor)
                {
                    string text = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // The count defaults to 45 when the setting is unset or empty. A non-numeric
                    // value throws FormatException, which the catch reports as an internal error.
                    times = Convert.ToInt32(string.IsNullOrEmpty(text) ? "45" : text);
                }
                while (true)
                {
                    var rsp = Call("QUERY", new Dictionary<string, string> { { "OrderId", order_id }, { "TradeNo", pay_nd } }, order_id, "查询");
                    if (Get(rsp, "RspCode") != "0000")
                    {
                        return Error("远程错误", "查询失败," + Get(rsp, "RspMsg") + "_" + Get(rsp, "RspCode"));
                    }
                    string state = Get(rsp, "TradeState");
                    if (state == "SUCCESS")
                    {
                        string amount = Get(rsp, "Amount");
                        // The amount the gateway returns wins. The caller's money is used only
                        // when that field is missing or empty.
                        return Success(order_id, Get(rsp, "TradeNo"), string.IsNullOrEmpty(amount) ? money.ToString() : amount, "支付", GetPayment(Get(rsp, "PayType")));
                    }
                    // Worked example with times 3: the first PAYING reply makes it 2 and sleeps,
                    // the second makes it 1 and sleeps, and the third reaches 0 and returns an
                    // error. That is three queries and two sleeps. With isFor false, the first
                    // PAYING reply returns at once.
                    if (state != "PAYING" || --times <= 0)
                    {
                        return Error("远程错误", "查询失败,交易状态:" + state + Get(rsp, "RspMsg"));
                    }
                    Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                return Error("查询方法内部错误", ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 退款; money、refund_fee 单位为分
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, decimal money, decimal refund_fee, string pay_typ,
            string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                var rsp = Call("REFUND", new Dictionary<string, string>
                {
                    { "RefundId", refund_id },
                    { "OrderId", order_id },
                    { "TradeNo", pay_nd },
                    { "Amount", Convert.ToInt32(money).ToString() },
                    { "RefundAmount", Convert.ToInt32(refund_fee).ToString() },
                    { "Reason", reason },
                    { "Operator", rec_man }
                }, order_id, "退款");
                // Only an explicit FAIL state rejects an accepted refund. A missing TradeState or
                // PAYING is reported as success.
                if (Get(rsp, "RspCode") != "0000" || Get(rsp, "TradeState") == "FAIL")
                {
                    return Error("远程错误", "退款失败," + Get(rsp, "RspMsg") + "_" + Get(rsp, "RspCode"));
                }
                // The reported money is the refund amount. The caller's pay_typ is used when the
                // reply has no PayType.
                return Success(order_id, Get(rsp, "TradeNo"), Convert.ToInt32(refund_fee).ToString(), "退款", GetPayment(Get(rsp, "PayType") ?? pay_typ));
            }
            catch (Exception ex)
            {
                return Error("退款方法内部错误", ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 发送报文并返回应答字段(Head 与 Body 的子元素)
        /// </summary>
        protected virtual Dictionary<string, string> Call(string txCode, Dictionary<string, string> body, string order_id, string title)
        {
            // ReqSsn is a 17-digit millisecond timestamp plus a 4-digit random number from 1000 to
            // 9998. Body fields with null or empty values are left out.
            XElement message = new XElement("Message",
                new XElement("Head",
                    new XElement("TxCode", txCode),
                    new XElement("MerchantId", merchantId),
                    new XElement("TermId", termId),
                    new XElement("ReqSsn", DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999)),
                    new XElement("ReqTime", DateTime.Now.ToString("yyyyMMddHHmmss"))),
                new XElement("Body", body.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => new XElement(x.Key, x.Value))));
            string msg = message.ToString(SaveOptions.DisableFormatting);
            // The signature covers the unformatted message text, while the Message element carries
            // that same text as UTF-8 Base64. Both must come from the same msg string.
            string request = new XElement("Request",
                new XElement("Message", Convert.ToBase64String(Encoding.UTF8.GetBytes(msg))),
                new XElement("Signature", SignHelper.Sign(msg, certName, certPwd))).ToString(SaveOptions.DisableFormatting);
            NoPay.Submit.Log(LogName, order_id + "======" + title + "请求报文：" + msg);
            string res = HttpHelper.HttpPost(url, request, null);
            XElement response = XElement.Parse(res);
            // A reply without a Message element decodes to an empty string, and it then fails
            // verification rather than throwing here.
            string rspMsg = Encoding.UTF8.GetString(Convert.FromBase64String(response.Element("Message")?.Value ?? ""));
            NoPay.Submit.Log(LogName, order_id + "======" + title + "响应报文：" + rspMsg);
            // The signature is checked before the XML is parsed, so no field of an unverified
            // reply is returned.
            if (!SignHelper.Verify(response.Element("Signature")?.Value ?? "", rspMsg))
            {
                throw new Exception("应答验签失败");
            }
            XElement rsp = XElement.Parse(rspMsg);
            // The children of Head and Body are merged into one dictionary. When a name appears
            // more than once, the first element in document order wins, so a Head field shadows a
            // Body field with the same name.
            return rsp.Elements().SelectMany(x => x.Elements()).GroupBy(x => x.Name.LocalName).ToDictionary(g => g.Key, g => g.First().Value);
        }

        protected static string Get(Dictionary<string, string> rsp, string name)
        {
            string value;
            // A missing field gives null instead of throwing, so callers can compare with string
            // literals or use ??.
            return rsp.TryGetValue(name, out value) ? value : null;
        }

        protected static string GetPayment(string payType)
        {
            // Both the name and the numeric code of each wallet are accepted. A null or unknown
            // value gives 其他.
            switch (payType)
            {
                case "WECHAT":
                case "001": return "微信";
                case "ALIPAY":
                case "002": return "支付宝";
                case "UNIONPAY":
                case "005": return "银联";
                default: return "其他";
            }
        }

        protected XmlDocument Success(string order_id, string pay_nd, string money, string action, string payment)
        {
            // A null pay_nd becomes an empty string, and a null money becomes 0, so every
            // RETURN_DATA element is always present.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            doc.Root.Add(new XElement("BODY", new XElement("RETURN_DATA",
                new XElement("return_code", "SUCCESS"),
                new XElement("MESSAGE", ""),
                new XElement("order_id", order_id),
                new XElement("pay_nd", pay_nd ?? ""),
                new XElement("money_type", "CNY"),
                new XElement("money", money ?? "0"),
                new XElement("pay_info", "瀚华安派_" + action),
                new XElement("payment", payment))));
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }

        protected static XmlDocument Error(string title, string message)
        {
            // The title and message are set through XElement.Value, so any markup characters in
            // the exception text are escaped. CODE is always 200.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE/><MESSAGE/></HEAD><BODY/></WU_ROOT>");
            doc.Root.Element("HEAD").Element("TITLE").Value = title;
            doc.Root.Element("HEAD").Element("MESSAGE").Value = message;
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
    }
}
