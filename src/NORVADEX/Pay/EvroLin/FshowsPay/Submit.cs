/*
 * Sends payment, query and refund requests for one merchant store to a JSON gateway and turns each
 * reply into the shared XmlDocument result through Success or Fail. The constructor loads the
 * gateway address, credentials and store from an encrypted config file. Every operation builds a
 * biz dictionary and passes it to Request, which adds the common fields, signs them with MD5 and
 * posts them. Pay falls back to polling Query when the reply is pending or the post throws a
 * WebException, and Query retries every three seconds while the order stays USERPAYING. GetPayType
 * maps the gateway's pay type to a display label chosen by isacronym.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORVADEX.Pay.EvroLin.PayRecord;
using static NORVADEX.Pay.EvroLin.PayXml;

namespace NORVADEX.Pay.EvroLin.FshowsPay
{
    /// <summary>
    /// 付呗开放平台：JSON 提交到网关，公共参数 app_id、method、format、sign_method、nonce、version、biz_content，
    /// 签名为除 sign 外非空参数按名称升序 key=value&amp; 拼接后加 app_secret 做 MD5 转大写。
    /// 应答 {result_code:200, result_message, data}。
    /// </summary>
    public class Submit
    {
        private string url { get; set; }
        private string app_id { get; set; }
        private string app_secret { get; set; }
        private string store_id { get; set; }
        /// <summary>
        /// Stays "1" only when the decrypted config is null; otherwise the constructor sets it and
        /// uses "0" when the element is missing or blank.
        /// </summary>
        private string isacronym { get; set; } = "1";

        /// <summary>
        /// 加载配置：url、app_id、app_secret、store_id、isacronym
        /// </summary>
        public Submit(string filename)
        {
            try
            {
                // The config is decrypted with the value from GetSystemInfo.GetMacAddress() as
                // key; because of the ?. lookups, a missing element leaves its field null instead
                // of throwing.
                XElement xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xe != null)
                {
                    isacronym = string.IsNullOrEmpty(xe.Element("isacronym")?.Value) ? "0" : xe.Element("isacronym").Value.Trim();
                    url = xe.Element("url")?.Value.Trim();
                    app_id = xe.Element("app_id")?.Value.Trim();
                    app_secret = xe.Element("app_secret")?.Value.Trim();
                    store_id = xe.Element("store_id")?.Value.Trim();
                }
            }
            catch (Exception ex)
            {
                // Any load failure, including a decrypt error, is rethrown as a new Exception
                // whose message carries the original and inner messages; the original exception is
                // not attached as InnerException.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 付款码支付（金额单位分）
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            try
            {
                // total_amount is sent in yuan with two decimals: money 1234 fen becomes "12.34",
                // and 5 becomes "0.05".
                var biz = new Dictionary<string, object>
                {
                    { "merchant_order_sn", order_id },
                    { "auth_code", auth_code },
                    { "total_amount", (money / 100m).ToString("0.00") },
                    { "store_id", store_id },
                    { "body", string.IsNullOrEmpty(subject) ? "消费" : subject },
                    { "device_no", rec_device }
                };
                JObject rsp = Request("fbpay.order.pay", biz, order_id, "支付");
                JToken data = rsp["data"];
                string status = data?["order_status"]?.ToString();
                if (IsOk(rsp) && status == "SUCCESS")
                {
                    // The success result reports the requested amount in fen, not an amount read
                    // from the reply.
                    return Success(order_id, data?["order_sn"]?.ToString(), money.ToString(), GetPayType(data?["pay_type"]?.ToString()), "付呗_支付");
                }
                // A pending or missing order_status is settled by polling Query, so this call can
                // block for several attempts three seconds apart.
                if (IsOk(rsp) && (status == "USERPAYING" || string.IsNullOrEmpty(status)))
                {
                    return Query(order_id, "", true);
                }
                return Fail("支付交易", "付款失败:" + Message(rsp));
            }
            catch (WebException ex)
            {
                // A WebException leaves the outcome unknown, so the order is queried rather than
                // failed; other exceptions, including a reply that is not JSON, reach the general
                // catch and become a Fail result.
                NoPay.Submit.Log("FshowsPay", order_id + "======支付网络异常：" + ex.Message);
                return Query(order_id, "", true);
            }
            catch (Exception ex)
            {
                return Fail("支付交易", "付款失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public XmlDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ, ref QueryRecord pr)
        {
            XmlDocument result = Query(order_id, pay_nd, false);
            // Reads the outcome back from the result document; pr may be null, and then the
            // document is returned without filling any record.
            XmlNode node = result.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA");
            if (pr != null && node?.SelectSingleNode("return_code")?.InnerText == "SUCCESS")
            {
                pr.TransID = node.SelectSingleNode("pay_nd")?.InnerText;
                pr.Payment = node.SelectSingleNode("payment")?.InnerText;
                pr.Stt = Common.Enums.Enum_PayStatuss.Success;
            }
            return result;
        }

        /// <summary>
        /// isFor selects polling: false makes exactly one request, true repeats up to
        /// LMPollingTimes attempts.
        /// </summary>
        private XmlDocument Query(string order_id, string pay_nd, bool isFor)
        {
            int times = 1;
            if (isFor)
            {
                // A missing or non-numeric setting makes TryParse set times to 0, which the next
                // line turns into 10; with 10 attempts the loop sleeps at most nine times, about
                // 27 seconds plus request time.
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
                        // The pause comes only before retries, never before the first request.
                        System.Threading.Thread.Sleep(3000);
                    }
                    var biz = new Dictionary<string, object> { { "merchant_order_sn", order_id } };
                    if (!string.IsNullOrEmpty(pay_nd))
                    {
                        biz.Add("order_sn", pay_nd);
                    }
                    JObject rsp = Request("fbpay.order.query", biz, order_id, "查询");
                    JToken data = rsp["data"];
                    string status = data?["order_status"]?.ToString();
                    if (IsOk(rsp) && status == "SUCCESS")
                    {
                        // The amount comes from the reply's total_amount in yuan, converted to fen
                        // by ToFen.
                        return Success(order_id, data?["order_sn"]?.ToString(), ToFen(data?["total_amount"]?.ToString()), GetPayType(data?["pay_type"]?.ToString()), "付呗_查询");
                    }
                    // Keeps the reason from the latest attempt so the Fail message after the loop
                    // explains why polling stopped or ran out.
                    message = IsOk(rsp) ? "订单状态:" + status : Message(rsp);
                    // Only result_code 200 with USERPAYING keeps polling; an error code or any
                    // other status ends the loop at once.
                    if (!IsOk(rsp) || status != "USERPAYING")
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
        public XmlDocument Refund(string auth_type, string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                var biz = new Dictionary<string, object>
                {
                    { "merchant_order_sn", order_id },
                    { "merchant_refund_sn", refund_id },
                    { "refund_amount", (refund_fee / 100m).ToString("0.00") }
                };
                if (!string.IsNullOrEmpty(pay_nd))
                {
                    biz.Add("order_sn", pay_nd);
                }
                JObject rsp = Request("fbpay.order.refund", biz, order_id, "退款");
                JToken data = rsp["data"];
                string status = data?["refund_status"]?.ToString();
                // A REFUNDING or missing refund_status also counts as success, so the refund is
                // reported done before the gateway confirms it.
                if (IsOk(rsp) && (status == "SUCCESS" || status == "REFUNDING" || string.IsNullOrEmpty(status)))
                {
                    // Falls back to pay_nd as the transaction number when the reply has no
                    // refund_sn; the reported amount is refund_fee in fen.
                    return Success(refund_id, data?["refund_sn"]?.ToString() ?? pay_nd, refund_fee.ToString(), GetPayType(data?["pay_type"]?.ToString()), "付呗_退款");
                }
                return Fail("退款交易", "退款失败:" + (IsOk(rsp) ? "退款状态:" + status : Message(rsp)));
            }
            catch (Exception ex)
            {
                return Fail("退款交易", "退款失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 组公共参数、签名并提交
        /// </summary>
        private JObject Request(string method, Dictionary<string, object> biz, string order_id, string title)
        {
            // The Ordinal SortedDictionary keeps keys in byte order, which the signing string
            // needs: app_id, biz_content, format, method, nonce, sign_method, version; biz_content
            // is the JSON text of biz and is signed as one string.
            var parms = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "app_id", app_id },
                { "method", method },
                { "format", "json" },
                { "sign_method", "md5" },
                { "nonce", Guid.NewGuid().ToString("N") },
                { "version", "1.0" },
                { "biz_content", JsonConvert.SerializeObject(biz) }
            };
            // Empty or null values are left out of the signing string, and app_secret is appended
            // right after the last pair with no separator, e.g. "...&version=1.0" followed
            // directly by the secret.
            string src = string.Join("&", parms.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => x.Key + "=" + x.Value)) + app_secret;
            using (MD5 md5 = MD5.Create())
            {
                // The MD5 digest is written as 32 uppercase hex characters; sign is added after
                // src is built, so it is not part of its own input.
                parms.Add("sign", string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(src)).Select(b => b.ToString("X2"))));
            }
            string body = JsonConvert.SerializeObject(parms);
            NoPay.Submit.Log("FshowsPay", order_id + "======" + title + "请求报文：" + body);
            string text = Common.HttpHelper.PostText(url, body, "application/json;charset=UTF-8");
            NoPay.Submit.Log("FshowsPay", order_id + "======" + title + "响应报文：" + text);
            // JObject.Parse throws on a reply that is not JSON, and each caller's catch turns that
            // into a Fail result.
            return JObject.Parse(text);
        }

        private static bool IsOk(JObject rsp)
        {
            // Only the exact text "200" counts; a null reply or missing result_code is not OK.
            return rsp?["result_code"]?.ToString() == "200";
        }

        private static string Message(JObject rsp)
        {
            // With rsp null or both fields missing this yields just "；".
            return rsp?["result_code"] + "；" + rsp?["result_message"];
        }

        private static string ToFen(string yuan)
        {
            // Converts a yuan string to fen: "12.34" gives "1234"; Convert.ToInt32 rounds half to
            // even, so "0.005" gives "0"; a null or unparsable value gives an empty string.
            return decimal.TryParse(yuan, out decimal v) ? Convert.ToInt32(v * 100).ToString() : "";
        }

        /// <summary>
        /// isacronym "0" 付呗+类型，"1" 类型，"2" 付呗支付，其他原样
        /// </summary>
        private string GetPayType(string payType)
        {
            string type;
            switch (payType)
            {
                case "wxpay":
                    type = "微信";
                    break;
                case "alipay":
                    type = "支付宝";
                    break;
                case "unionpay":
                    type = "银联";
                    break;
                default:
                    type = "其他";
                    break;
            }
            // Any unmatched pay type becomes the "其他" label; isacronym "1" returns the bare label,
            // "0" puts the fixed prefix before it, "2" returns one fixed text for every type, and
            // any other isacronym value is returned itself.
            if (isacronym == "0")
                return "付呗" + type;
            if (isacronym == "1")
                return type;
            if (isacronym == "2")
                return "付呗支付";
            return isacronym;
        }
    }
}
