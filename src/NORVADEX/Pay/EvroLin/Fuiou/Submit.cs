/*
 * Sends barcode payment, query, refund and cancel requests to a gateway as GBK-encoded XML and
 * turns each reply into the shared XmlDocument result through Success or Fail. The constructor
 * reads institution, merchant, terminal and private key settings from an encrypted config file and
 * may replace the merchant and terminal with the entry for the current store. Each operation
 * starts from BaseParms, adds its own fields and calls Request, which signs the fields with Sign,
 * posts them as a form and parses the XML reply. Pay polls through the private Inquire when the
 * gateway reports a pending result or the post throws a WebException.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using NORVADEX.Pay.EvroLin.PayRecord;
using static NORVADEX.Pay.EvroLin.PayXml;

namespace NORVADEX.Pay.EvroLin.Fuiou
{
    /// <summary>
    /// 富友条码支付：报文为 GBK 编码的 &lt;xml&gt;，以 req= 表单提交（报文 URL 编码）；
    /// 参数按名称升序（sign 与 reserved 开头的除外）拼接后以商户私钥 MD5withRSA 签名。
    /// 接口：micropay 支付、commonQuery 查询、commonRefund 退款、cancelorder 撤销；result_code 000000 成功。
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// GBK is used for the signing bytes, both URL-encoding passes and decoding the reply, so
        /// Chinese text in any field is sent and signed as GBK bytes.
        /// </summary>
        private static readonly Encoding GBK = Encoding.GetEncoding("GBK");

        private string url { get; set; }
        private string ins_cd { get; set; }
        private string mchnt_cd { get; set; }
        private string term_id { get; set; }
        private string privateKey { get; set; }
        private string isacronym { get; set; } = "1";

        /// <summary>
        /// 加载配置：url、ins_cd（机构号）、mchnt_cd、term_id、privateKey、isacronym，CodeRelation 按门店取商户号与终端号
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            try
            {
                XElement xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xe != null)
                {
                    isacronym = string.IsNullOrEmpty(xe.Element("isacronym")?.Value) ? "0" : xe.Element("isacronym").Value.Trim();
                    // The trailing slash is removed because each operation appends a path starting
                    // with '/', so a configured value ending in '/' does not produce a double
                    // slash.
                    url = xe.Element("url")?.Value.Trim().TrimEnd('/');
                    ins_cd = xe.Element("ins_cd")?.Value.Trim();
                    mchnt_cd = xe.Element("mchnt_cd")?.Value.Trim();
                    term_id = xe.Element("term_id")?.Value.Trim();
                    privateKey = xe.Element("privateKey")?.Value.Trim();
                    string share = xe.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(share))
                    {
                        // When CodeRelation holds a JSON list, the first entry whose Code equals
                        // rec_organ is used; no match throws, and the catch below wraps that
                        // message a second time with its own prefix.
                        var item = JsonConvert.DeserializeObject<List<CodeRelation>>(share)?.FirstOrDefault(x => x.Code == rec_organ);
                        if (item == null)
                        {
                            throw new Exception($"前置机未找到当前门店 {rec_organ} 的商户配置信息,请检查支付配置");
                        }
                        mchnt_cd = item.mchnt_cd;
                        // mchnt_cd is always replaced by the store entry, but term_id only when
                        // the entry gives one; otherwise the top-level term_id stays.
                        term_id = string.IsNullOrEmpty(item.term_id) ? term_id : item.term_id;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 条码支付（金额单位分）
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ,
            string rec_device, string rec_man, string goods_info, string auth_type, ref PayRecord.PayRecord pr)
        {
            try
            {
                // The order type is taken from the first two digits of the payment code: "134..."
                // gives WECHAT, "28..." gives ALIPAY, and anything else, including a null or
                // one-character code, gives UNIONPAY.
                string orderType = OrderType(auth_code);
                var parms = BaseParms();
                parms.Add("order_type", orderType);
                parms.Add("goods_des", string.IsNullOrEmpty(subject) ? "消费" : subject);
                parms.Add("goods_detail", "");
                parms.Add("addn_inf", "");
                parms.Add("mchnt_order_no", order_id);
                parms.Add("curr_type", "CNY");
                // money is already in fen and is sent as a whole number; Convert.ToInt32 rounds
                // half to even, so 1234.5 would be sent as "1234".
                parms.Add("order_amt", Convert.ToInt32(money).ToString());
                parms.Add("term_ip", "127.0.0.1");
                parms.Add("txn_begin_ts", DateTime.Now.ToString("yyyyMMddHHmmss"));
                parms.Add("goods_tag", "");
                parms.Add("auth_code", auth_code);
                parms.Add("sence", "1");
                // Empty fields such as goods_detail are still sent and signed, since Request keeps
                // empty values.
                XElement rsp = Request("/micropay", parms, order_id, "支付");
                string code = rsp.Element("result_code")?.Value;
                if (code == "000000")
                {
                    // pr must be non-null: each branch writes to it, and a null pr raises an
                    // exception that the general catch reports as a failed payment.
                    pr.TransID = rsp.Element("transaction_id")?.Value;
                    pr.Stt = Common.Enums.Enum_PayStatuss.Success;
                    // Prefers the order type echoed in the reply and falls back to the one derived
                    // from the payment code.
                    pr.Payment = GetPayType(rsp.Element("order_type")?.Value ?? orderType);
                    pr.ResDt = DateTime.Now;
                    // The transaction number prefers reserved_fy_order_no, then transaction_id;
                    // the amount prefers the reply's total_amount over the requested one.
                    return Success(order_id, rsp.Element("reserved_fy_order_no")?.Value ?? pr.TransID,
                        rsp.Element("total_amount")?.Value ?? Convert.ToInt32(money).ToString(), pr.Payment, "富友_支付");
                }
                if (code == "030010" || code == "010002" || code == "2002")
                {
                    // 用户支付中或结果未知：轮询查询
                    pr.Stt = Common.Enums.Enum_PayStatuss.支付中;
                    // Polling can block for LMPollingTimes attempts three seconds apart; pr keeps
                    // the pending status set above, since Inquire does not write to pr.
                    return Inquire(order_id, "", auth_type, rec_organ, true);
                }
                pr.Stt = Common.Enums.Enum_PayStatuss.FAIL;
                return Fail("支付交易", "付款失败:" + code + "；" + rsp.Element("result_msg")?.Value);
            }
            catch (WebException ex)
            {
                NoPay.Submit.Log("Fuiou", order_id + "======支付网络异常：" + ex.Message);
                // A WebException leaves the charge unknown, so the order is queried instead of
                // failed; pr is left as the caller passed it.
                return Inquire(order_id, "", auth_type, rec_organ, true);
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("Fuiou", order_id + "======支付异常：" + ex.Message + ex.InnerException?.Message);
                return Fail("支付交易", "付款失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            return Inquire(order_id, pay_nd, auth_type, rec_organ, false);
        }

        private XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor)
        {
            // isFor false makes one request; true reads LMPollingTimes and uses 10 when it is
            // missing, non-numeric or not positive.
            int times = 1;
            if (isFor)
            {
                int.TryParse(ConfigurationManager.AppSettings["LMPollingTimes"], out times);
                times = times <= 0 ? 10 : times;
            }
            string message = "";
            try
            {
                for (int i = 0; i < times; i++)
                {
                    if (i > 0)
                    {
                        System.Threading.Thread.Sleep(3000);
                    }
                    // BaseParms is rebuilt on each attempt, so every request carries a fresh
                    // random_str and a fresh signature.
                    var parms = BaseParms();
                    parms.Add("order_type", "");
                    parms.Add("mchnt_order_no", order_id);
                    XElement rsp = Request("/commonQuery", parms, order_id, "查询");
                    string code = rsp.Element("result_code")?.Value;
                    string stat = rsp.Element("trans_stat")?.Value;
                    if (code == "000000" && stat == "SUCCESS")
                    {
                        // The amount is order_amt from the reply, used as is with no unit
                        // conversion.
                        return Success(order_id, rsp.Element("reserved_fy_order_no")?.Value ?? rsp.Element("transaction_id")?.Value,
                            rsp.Element("order_amt")?.Value, GetPayType(rsp.Element("order_type")?.Value), "富友_查询");
                    }
                    // Keeps the code, message and status of the latest attempt so the Fail after
                    // the loop explains the final state.
                    message = code + "；" + rsp.Element("result_msg")?.Value + (string.IsNullOrEmpty(stat) ? "" : "；" + stat);
                    // The loop ends early only when the call succeeds and the status is settled
                    // but not SUCCESS; USERPAYING, NOTPAY and any code other than 000000 are
                    // retried until the attempts run out.
                    if (code == "000000" && stat != "USERPAYING" && stat != "NOTPAY")
                    {
                        break;
                    }
                }
                return Fail("支付查询", "查询失败:" + message);
            }
            catch (Exception ex)
            {
                return Fail("支付查询", "查询失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 退款（金额单位分）
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type,
            string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                var parms = BaseParms();
                parms.Add("mchnt_order_no", order_id);
                parms.Add("order_type", "");
                parms.Add("refund_order_no", refund_id);
                // Both amounts are fen integers as given: money 1000 and refund_fee 500 send
                // total_amt "1000" and refund_amt "500".
                parms.Add("total_amt", money.ToString());
                parms.Add("refund_amt", refund_fee.ToString());
                parms.Add("operator_id", rec_man);
                XElement rsp = Request("/commonRefund", parms, order_id, "退款");
                string code = rsp.Element("result_code")?.Value;
                // Success is judged by result_code alone; no refund status is read.
                if (code == "000000")
                {
                    // The refund number prefers the reply's refund_id, then transaction_id, and is
                    // null when both are absent.
                    return Success(refund_id, rsp.Element("refund_id")?.Value ?? rsp.Element("transaction_id")?.Value,
                        refund_fee.ToString(), GetPayType(rsp.Element("order_type")?.Value), "富友_退款");
                }
                return Fail("退款交易", "退款失败:" + code + "；" + rsp.Element("result_msg")?.Value);
            }
            catch (Exception ex)
            {
                return Fail("退款交易", "退款失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 撤销（金额单位分）
        /// </summary>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            try
            {
                var parms = BaseParms();
                parms.Add("mchnt_order_no", order_id);
                parms.Add("order_type", "");
                parms.Add("cancel_order_no", cancel_Id);
                parms.Add("operator_id", rec_man);
                XElement rsp = Request("/cancelorder", parms, order_id, "撤销");
                string code = rsp.Element("result_code")?.Value;
                if (code == "000000")
                {
                    // Falls back to pay_nd when the reply has no transaction_id; the reported
                    // amount is the money passed in.
                    return Success(order_id, rsp.Element("transaction_id")?.Value ?? pay_nd, money.ToString(),
                        GetPayType(rsp.Element("order_type")?.Value), "富友_撤销");
                }
                return Fail("撤销交易", "撤销失败:" + code + "；" + rsp.Element("result_msg")?.Value);
            }
            catch (Exception ex)
            {
                return Fail("撤销交易", "撤销失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Fields common to every request; the Ordinal SortedDictionary keeps all later additions
        /// in byte order, which fixes both the signing string and the XML element order.
        /// </summary>
        private SortedDictionary<string, string> BaseParms()
        {
            return new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "version", "1.0" },
                { "ins_cd", ins_cd },
                { "mchnt_cd", mchnt_cd },
                { "term_id", term_id },
                { "random_str", Guid.NewGuid().ToString("N") }
            };
        }

        /// <summary>
        /// 签名、组 xml、提交并验签解析
        /// </summary>
        private XElement Request(string path, SortedDictionary<string, string> parms, string order_id, string title)
        {
            // Every field except those starting with "reserved" is signed, empty ones included as
            // "key=", e.g. "addn_inf=&auth_code=...&curr_type=CNY"; reserved fields still go into
            // the XML below but stay out of the signature.
            string src = string.Join("&", parms.Where(x => !x.Key.StartsWith("reserved")).Select(x => x.Key + "=" + (x.Value ?? "")));
            XElement xml = new XElement("xml", parms.Select(x => new XElement(x.Key, x.Value ?? "")));
            // sign is appended after the sorted fields and is not part of the signed text.
            xml.Add(new XElement("sign", Sign(src)));
            string body = "<?xml version=\"1.0\" encoding=\"GBK\" standalone=\"yes\"?>" + xml.ToString(SaveOptions.DisableFormatting);
            NoPay.Submit.Log("Fuiou", order_id + "======" + title + "请求报文：" + body);
            // The XML is URL-encoded twice with GBK and sent as the req form field; the reply is
            // URL-decoded once with GBK on the next line.
            string text = Common.HttpHelper.PostText(url + path, "req=" + HttpUtility.UrlEncode(HttpUtility.UrlEncode(body, GBK), GBK), "application/x-www-form-urlencoded;charset=GBK", null, GBK);
            text = HttpUtility.UrlDecode(text, GBK);
            NoPay.Submit.Log("Fuiou", order_id + "======" + title + "响应报文：" + text);
            // Text before the first "<xml>" tag, such as a declaration, is cut off; without the
            // tag the whole text is parsed, and a reply that is not XML throws, which each
            // caller's catch reports as a failure.
            int start = text.IndexOf("<xml>", StringComparison.Ordinal);
            return XElement.Parse(start >= 0 ? text.Substring(start) : text);
        }

        private string Sign(string src)
        {
            // privateKey must be a Base64 PKCS#8 private key; it is decoded and parsed again on
            // every call.
            AsymmetricKeyParameter key = PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey));
            ISigner signer = SignerUtilities.GetSigner("MD5withRSA");
            signer.Init(true, key);
            // Signs the GBK bytes of the text, so the verifying side must build the same string
            // with the same encoding.
            byte[] data = GBK.GetBytes(src);
            signer.BlockUpdate(data, 0, data.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        /// <summary>
        /// 付款码前缀判断订单类型
        /// </summary>
        private static string OrderType(string auth_code)
        {
            string head = auth_code != null && auth_code.Length >= 2 ? auth_code.Substring(0, 2) : "";
            switch (head)
            {
                case "10":
                case "11":
                case "12":
                case "13":
                case "14":
                case "15":
                    return "WECHAT";
                case "25":
                case "26":
                case "27":
                case "28":
                case "29":
                case "30":
                    return "ALIPAY";
                default:
                    return "UNIONPAY";
            }
        }

        /// <summary>
        /// isacronym "0" 富友+类型，"1" 类型，"2" 富友支付，其他原样
        /// </summary>
        private string GetPayType(string orderType)
        {
            string type;
            switch (orderType)
            {
                case "WECHAT":
                    type = "微信";
                    break;
                case "ALIPAY":
                    type = "支付宝";
                    break;
                case "UNIONPAY":
                    type = "银联";
                    break;
                default:
                    type = "其他";
                    break;
            }
            // Any unmatched order type becomes the "其他" label; isacronym "1" returns the bare
            // label, "0" puts the fixed prefix before it, "2" returns one fixed text for every
            // type, and any other isacronym value is returned itself.
            if (isacronym == "0")
                return "富友" + type;
            if (isacronym == "1")
                return type;
            if (isacronym == "2")
                return "富友支付";
            return isacronym;
        }
    }
}
