/*
 * Sends card-voucher payment, query, refund and balance requests to a JSON gateway and turns each
 * answer into a WU_ROOT reply document. The constructor reads url, appid, key and merchant_no from
 * an encrypted config file, and a per-store entry can replace merchant_no. Every request then
 * shares these four values. Each public method builds a sorted business dictionary and passes it
 * to Post, which adds the common fields, signs the request and sends it. The method then checks
 * code and data.status and ends in Success or Error. When Pay sees PAYING, it falls back to
 * polling through the private Inquire.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PayBLL.IxdaNo.Model;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.IxdaNo
{
    /// <summary>
    /// 卡券支付(融通/立刷/力生卡券): 付款码为卡号, 或 {"card","code","expire_time"} 形式的动态卡码。
    /// 请求为 JSON: appid、merchant_no、timestamp、nonce_str、biz_content(业务 JSON 串)、sign;
    /// sign = MD5(非空参数按键名升序 k=v&amp;k=v + "&amp;key=" + 密钥) 大写。应答 code 为 0000 时成功, data 为业务结果。
    /// 每个公开方法都返回 WU_ROOT/HEAD/BODY 报文, 不抛异常(构造除外)。
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Trimmed and stripped of trailing '/', so a configured base ending in "/" still gives a
        /// single slash when Post appends a path such as "/card/pay".
        /// </summary>
        private string url { get; set; }
        private string appid { get; set; }
        /// <summary>
        /// Used only by Sign, where it is appended as "&amp;key="; it is never sent as a field of
        /// its own.
        /// </summary>
        private string key { get; set; }
        /// <summary>
        /// Global merchant number, replaced in the constructor by the matching store entry from
        /// CodeRelation.
        /// </summary>
        private string merchant_no { get; set; }

        /// <summary>
        /// 门店号映射商户号
        /// </summary>
        private class CodeRelation
        {
            public string Code { get; set; }
            public string merchant_no { get; set; }
        }

        public Submit(string rec_organ, string filename)
        {
            try
            {
                // The config is decrypted with this machine's MAC address; a null result leaves
                // every field null without throwing.
                XElement config = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (config != null)
                {
                    url = config.Element("url")?.Value.Trim().TrimEnd('/');
                    appid = config.Element("appid")?.Value.Trim();
                    key = config.Element("key")?.Value.Trim();
                    merchant_no = config.Element("merchant_no")?.Value.Trim();
                    string relation = config.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(relation))
                    {
                        // The first entry whose Code equals rec_organ wins; no match keeps the
                        // global merchant_no rather than failing.
                        var codeRelation = JsonConvert.DeserializeObject<List<CodeRelation>>(relation).FirstOrDefault(x => x.Code == rec_organ);
                        if (codeRelation != null)
                        {
                            merchant_no = codeRelation.merchant_no;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any load failure, including malformed relation JSON, surfaces as one exception
                // carrying the inner messages.
                throw new Exception("加载配置出错,请检查" + e.Message + e.InnerException?.Message);
            }
        }

        /// <summary>
        /// 卡券消费; money 单位为元, 应答 money 为分。处理中(PAYING)时按 LMPollingTimes 轮询查询。
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code,
            string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            string res = "";
            try
            {
                CardCode card = ParseCardCode(auth_code);
                // expire_time is 0 for a plain card number, which skips this check; a dynamic code
                // whose Unix-seconds expiry is already past is rejected before any request is
                // sent.
                if (card.expire_time > 0 && card.expire_time < DateTimeOffset.Now.ToUnixTimeSeconds())
                {
                    return Error("支付失败", "卡券码已过期,请刷新后重试");
                }
                // Post drops null or empty values from biz_content, so a plain card's empty
                // card_code is not sent.
                var biz = new SortedDictionary<string, object>
                {
                    { "out_trade_no", order_id },
                    { "card_no", card.card },
                    { "card_code", card.code },
                    { "total_amount", money.ToString("0.00") },
                    { "subject", subject },
                    { "store_id", rec_organ },
                    { "device_id", rec_device },
                    { "operator_id", rec_man },
                    { "goods_detail", goods_info }
                };
                // res receives the raw response text, so the catch below can append it to the
                // error message.
                JObject rsp = Post("/card/pay", biz, order_id, "支付", out res);
                JToken data = rsp["data"];
                // code is checked before status because data may be absent on failure.
                if (rsp["code"]?.ToString() != "0000")
                {
                    return Error("远程错误", "支付失败," + rsp["msg"]);
                }
                string status = data?["status"]?.ToString();
                if (status == "PAYING")
                {
                    // The follow-up query goes by out_trade_no only; the empty trade_no is dropped
                    // by Post.
                    return Inquire(order_id, "", true);
                }
                if (status != "SUCCESS")
                {
                    return Error("远程错误", "支付失败," + (data?["status_desc"] ?? rsp["msg"]));
                }
                // Only the card number is recorded, not the dynamic code.
                pr.AuthCode = card.card;
                // The requested yuan amount is converted to fen, e.g. 12.34 becomes "1234";
                // Convert.ToInt32 rounds half to even, so 0.125 yuan (12.5) becomes "12".
                return Success(order_id, data?["trade_no"]?.ToString(), Convert.ToInt32(money * 100).ToString(), "支付");
            }
            catch (Exception ex)
            {
                return Error("支付方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// 查询支付结果
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd)
        {
            return Inquire(order_id, pay_nd, false);
        }

        /// <summary>
        /// isFor is true only when called from Pay; the public overload makes a single attempt.
        /// </summary>
        private XmlDocument Inquire(string order_id, string pay_nd, bool isFor)
        {
            string res = "";
            try
            {
                int times = 1;
                if (isFor)
                {
                    string text = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // A non-numeric LMPollingTimes throws here and is reported as an internal
                    // query error.
                    times = Convert.ToInt32(string.IsNullOrEmpty(text) ? "45" : text);
                }
                var biz = new SortedDictionary<string, object> { { "out_trade_no", order_id }, { "trade_no", pay_nd } };
                while (true)
                {
                    JObject rsp = Post("/card/query", biz, order_id, "查询", out res);
                    JToken data = rsp["data"];
                    if (rsp["code"]?.ToString() != "0000")
                    {
                        return Error("远程错误", "查询失败," + rsp["msg"]);
                    }
                    string status = data?["status"]?.ToString();
                    if (status == "SUCCESS")
                    {
                        // The amount comes from the gateway's total_amount through ToFen, not from
                        // the caller.
                        return Success(order_id, data?["trade_no"]?.ToString(), ToFen(data?["total_amount"]), "支付");
                    }
                    // Pre-decrement bounds the requests: with times = 45 a still-PAYING order is
                    // queried 45 times with 44 waits, and times = 1 gives one request. Any status
                    // other than SUCCESS or PAYING stops at once.
                    if (status != "PAYING" || --times <= 0)
                    {
                        return Error("远程错误", "查询失败,订单状态:" + (status ?? "") + (data?["status_desc"] ?? ""));
                    }
                    // Blocks the calling thread for 2 seconds between attempts, so the default can
                    // wait about 88 seconds plus request time.
                    Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                return Error("查询方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// 退款; money、refund_fee 单位为元
        /// </summary>
        public XmlDocument Refund(string order_id, string refund_id, decimal money, decimal refund_fee, string goods_info)
        {
            string res = "";
            try
            {
                var biz = new SortedDictionary<string, object>
                {
                    { "out_trade_no", order_id },
                    { "out_refund_no", refund_id },
                    { "total_amount", money.ToString("0.00") },
                    { "refund_amount", refund_fee.ToString("0.00") },
                    { "goods_detail", goods_info }
                };
                JObject rsp = Post("/card/refund", biz, order_id, "退款", out res);
                JToken data = rsp["data"];
                // Both the code and the status must succeed; a pending or unknown refund status is
                // reported as a failure without polling.
                if (rsp["code"]?.ToString() != "0000" || data?["status"]?.ToString() != "SUCCESS")
                {
                    return Error("远程错误", "退款失败," + (data?["status_desc"] ?? rsp["msg"]));
                }
                // pay_nd carries the gateway's refund_no, and money is refund_fee in fen.
                XmlDocument doc = Success(order_id, data?["refund_no"]?.ToString(), Convert.ToInt32(refund_fee * 100).ToString(), "退款");
                // The XPath relies on the layout Success builds; refundno echoes the caller's
                // refund_id.
                doc.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA").AppendChild(doc.CreateElement("refundno")).InnerText = refund_id;
                return doc;
            }
            catch (Exception ex)
            {
                return Error("退款方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// 卡余额查询, money 为分
        /// </summary>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            string res = "";
            try
            {
                CardCode card = ParseCardCode(CardId);
                // OldPwd is sent as password; Post omits it when null or empty.
                var biz = new SortedDictionary<string, object> { { "card_no", card.card }, { "card_code", card.code }, { "password", OldPwd }, { "store_id", rec_organ } };
                JObject rsp = Post("/card/balance", biz, order_id, "余额查询", out res);
                if (rsp["code"]?.ToString() != "0000")
                {
                    return Error("远程错误", "余额查询失败," + rsp["msg"]);
                }
                // pay_nd holds the card number in a balance reply, and the balance is converted to
                // fen.
                return Success(order_id, card.card, ToFen(rsp["data"]?["balance"]), "余额查询");
            }
            catch (Exception ex)
            {
                return Error("余额查询内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// 付款码: JSON 动态卡码或卡号
        /// </summary>
        private static CardCode ParseCardCode(string auth_code)
        {
            // A null code becomes empty text and is treated as an empty card number.
            string text = (auth_code ?? "").Trim();
            if (text.StartsWith("{"))
            {
                // Text that starts with "{" but is not valid JSON throws and reaches the caller's
                // catch. Missing fields keep their defaults, so the expiry check is skipped.
                return JsonConvert.DeserializeObject<CardCode>(text);
            }
            return new CardCode { card = text, code = "", expire_time = 0 };
        }

        private JObject Post(string path, SortedDictionary<string, object> biz, string order_id, string title, out string res)
        {
            // The ordinal comparer gives the code-point order that Sign joins in, e.g. uppercase
            // keys sort before lowercase.
            var param = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "appid", appid },
                { "merchant_no", merchant_no },
                { "timestamp", DateTime.Now.ToString("yyyyMMddHHmmss") },
                { "nonce_str", Guid.NewGuid().ToString("N") },
                { "biz_content", JsonConvert.SerializeObject(biz.Where(x => x.Value != null && x.Value.ToString() != "").ToDictionary(x => x.Key, x => x.Value)) }
            };
            // The signature covers the five fields above and is added last; Sign also skips any
            // "sign" key.
            param.Add("sign", Sign(param, key));
            string body = JsonConvert.SerializeObject(param);
            NoPay.Submit.Log("IxdaNo", order_id + "======" + title + "请求报文：" + body);
            // The reply must be JSON; JObject.Parse throws otherwise, and the caller's catch
            // appends res.
            res = Common.HttpHelper.PostText(url + path, body, "application/json; charset=UTF-8");
            NoPay.Submit.Log("IxdaNo", order_id + "======" + title + "响应报文：" + res);
            return JObject.Parse(res);
        }

        private static string Sign(SortedDictionary<string, string> param, string key)
        {
            // Joins the non-empty pairs in the dictionary's sorted order, e.g.
            // "appid=A&biz_content=...&merchant_no=M&nonce_str=N&timestamp=T&key=K".
            string src = string.Join("&", param.Where(x => x.Key != "sign" && !string.IsNullOrEmpty(x.Value)).Select(x => x.Key + "=" + x.Value)) + "&key=" + key;
            using (var md5 = MD5.Create())
            {
                // "X2" yields uppercase hex, giving 32 characters for the 16-byte MD5 hash.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(src)).Select(b => b.ToString("X2")));
            }
        }

        private static string ToFen(JToken yuan)
        {
            decimal value;
            // "12.34" becomes "1234"; a missing or non-numeric value becomes "0". decimal.TryParse
            // uses the current culture.
            return decimal.TryParse(yuan?.ToString(), out value) ? Convert.ToInt32(value * 100).ToString() : "0";
        }

        private static XmlDocument Success(string order_id, string pay_nd, string money, string action)
        {
            // A HEAD holding only namespace declarations marks success; error replies fill HEAD
            // with TYPE, CODE, TITLE and MESSAGE.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", xe));
            xe.Add(new XElement("return_code", "SUCCESS"));
            xe.Add(new XElement("MESSAGE", ""));
            xe.Add(new XElement("order_id", order_id));
            // A missing trade number becomes an empty element rather than being left out.
            xe.Add(new XElement("pay_nd", pay_nd ?? ""));
            xe.Add(new XElement("money_type", "CNY"));
            xe.Add(new XElement("money", money));
            xe.Add(new XElement("pay_info", "卡券_" + action));
            xe.Add(new XElement("payment", "卡券"));
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }

        private static XmlDocument Error(string title, string message)
        {
            // LINQ to XML escapes title and message, so gateway text containing '<' or '&' cannot
            // break the document.
            XDocument doc = new XDocument(new XElement("WU_ROOT",
                new XElement("HEAD",
                    new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                    new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                    new XElement("TYPE", "REMOTEACCESS"),
                    new XElement("CODE", "200"),
                    new XElement("TITLE", title),
                    new XElement("MESSAGE", message)),
                new XElement("BODY")));
            // Converted to XmlDocument because every public method returns that type.
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
    }
}
