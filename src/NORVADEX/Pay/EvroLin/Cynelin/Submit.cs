/*
 * Runs payment-code transactions against a form-posting HTTP API. Each public operation builds an
 * ordinal-sorted parameter set from Base, signs and posts it through Request, and turns the JSON
 * reply into the shared XmlDocument result via Success or Fail. The constructor loads url,
 * appcode, key and mchid once from an encrypted file tied to the machine's MAC address, and every
 * request uses them. Pay and Inquire both rely on Query, which can poll while an order is pending.
 * On success they copy the transaction number and status into the caller's record.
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
using Newtonsoft.Json.Linq;
using NORVADEX.Pay.EvroLin.PayRecord;
using static NORVADEX.Pay.EvroLin.PayXml;

namespace NORVADEX.Pay.EvroLin.Cynelin
{
    /// <summary>
    /// 钱方支付：表单提交（CynelinHelper.ParseDictionary），请求头 X-QF-APPCODE 与 X-QF-SIGN，
    /// 签名为参数按名称升序 key=value&amp; 拼接后加 key 做 MD5 转大写。
    /// 接口 /trade/v1/payment、/trade/v1/query、/trade/v1/refund、/trade/v1/reversal，respcd 0000 成功，1143/1145 处理中。
    /// </summary>
    public class Submit
    {
        private string url { get; set; }
        private string appcode { get; set; }
        private string key { get; set; }
        private string mchid { get; set; }
        /// <summary>
        /// Defaults to "1", but once the config file has been read, a missing or empty isacronym
        /// element sets it to "0".
        /// </summary>
        private string isacronym { get; set; } = "1";

        /// <summary>
        /// 加载配置：url、appcode、key、mchid、isacronym
        /// </summary>
        public Submit(string filename)
        {
            try
            {
                // If DecryptFile returns null, every setting except isacronym stays null. Any
                // exception is rethrown with its own message and its inner message appended.
                XElement xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xe != null)
                {
                    isacronym = string.IsNullOrEmpty(xe.Element("isacronym")?.Value) ? "0" : xe.Element("isacronym").Value.Trim();
                    // TrimEnd('/') lets Request append paths that begin with a slash without
                    // producing a double slash.
                    url = xe.Element("url")?.Value.Trim().TrimEnd('/');
                    appcode = xe.Element("appcode")?.Value.Trim();
                    key = xe.Element("key")?.Value.Trim();
                    mchid = xe.Element("mchid")?.Value.Trim();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 付款码支付（金额单位分）
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            try
            {
                var parms = Base();
                // Amounts are sent as whole-unit integer strings; for example, money 1250 becomes
                // txamt "1250".
                parms.Add("txamt", money.ToString());
                parms.Add("txcurrcd", "CNY");
                parms.Add("pay_type", PayType(auth_code));
                parms.Add("out_trade_no", order_id);
                parms.Add("txdtm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                parms.Add("auth_code", auth_code);
                parms.Add("goods_name", string.IsNullOrEmpty(subject) ? "消费" : subject);
                JObject rsp = Request("/trade/v1/payment", parms, order_id, "支付");
                string respcd = rsp["respcd"]?.ToString();
                if (respcd == "0000")
                {
                    UpdateRecord(pr, rsp["syssn"]?.ToString(), rsp["pay_type"]?.ToString());
                    return Success(order_id, rsp["syssn"]?.ToString(), money.ToString(), GetPayType(rsp["pay_type"]?.ToString()), "钱方_支付");
                }
                // A pending code leads to a polling query by out_trade_no and the returned syssn.
                // The query's result is returned as is, whether success or failure, and pr is
                // updated only when its RETURN_DATA reports SUCCESS.
                if (respcd == "1143" || respcd == "1145")
                {
                    XmlDocument result = Query(order_id, rsp["syssn"]?.ToString(), true);
                    XmlNode node = result.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA");
                    if (node?.SelectSingleNode("return_code")?.InnerText == "SUCCESS")
                    {
                        UpdateRecord(pr, node.SelectSingleNode("pay_nd")?.InnerText, null);
                    }
                    return result;
                }
                return Fail("支付交易", "付款失败:" + respcd + "；" + (rsp["resperr"] ?? rsp["respmsg"]));
            }
            catch (WebException ex)
            {
                NoPay.Submit.Log("Cynelin", order_id + "======支付网络异常：" + ex.Message);
                // After a network error the outcome is unknown, so the order is polled by
                // out_trade_no alone. This path does not update pr.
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
        public XmlDocument Inquire(string order_id, string pay_nd, ref QueryRecord pr)
        {
            XmlDocument result = Query(order_id, pay_nd, false);
            XmlNode node = result.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA");
            if (node?.SelectSingleNode("return_code")?.InnerText == "SUCCESS")
            {
                UpdateRecord(pr, node.SelectSingleNode("pay_nd")?.InnerText, null);
            }
            return result;
        }

        private XmlDocument Query(string order_id, string pay_nd, bool isFor)
        {
            // When isFor is true, polling runs LMPollingTimes attempts, or 10 if the setting is
            // absent, unparsable or not positive. Attempts are spaced 3 seconds apart, so with 10
            // attempts a pending order can block for about 27 seconds plus request time. Without
            // isFor there is a single attempt.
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
                    var parms = Base();
                    parms.Add("out_trade_no", order_id);
                    if (!string.IsNullOrEmpty(pay_nd))
                    {
                        parms.Add("syssn", pay_nd);
                    }
                    JObject rsp = Request("/trade/v1/query", parms, order_id, "查询");
                    // Only the first entry of data is read. If data is missing or not an array,
                    // item is null, the check below fails, and message uses the top-level respcd.
                    JToken item = (rsp["data"] as JArray)?.FirstOrDefault();
                    string respcd = item?["respcd"]?.ToString();
                    if (rsp["respcd"]?.ToString() == "0000" && respcd == "0000")
                    {
                        return Success(order_id, item["syssn"]?.ToString(), item["txamt"]?.ToString(), GetPayType(item["pay_type"]?.ToString()), "钱方_查询");
                    }
                    message = (respcd ?? rsp["respcd"]?.ToString()) + "；" + (item?["errmsg"] ?? rsp["resperr"] ?? rsp["respmsg"]);
                    // Any item code other than 1143 or 1145, including null, ends the loop. When
                    // the attempts run out, the last message is returned as a failure.
                    if (respcd != "1143" && respcd != "1145")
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
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                var parms = Base();
                parms.Add("syssn", pay_nd);
                // The refund's own id goes in out_trade_no, and the paid transaction is named
                // through syssn. txamt carries refund_fee, not the original money.
                parms.Add("out_trade_no", refund_id);
                parms.Add("txamt", refund_fee.ToString());
                parms.Add("txdtm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                JObject rsp = Request("/trade/v1/refund", parms, order_id, "退款");
                if (rsp["respcd"]?.ToString() == "0000")
                {
                    return Success(refund_id, rsp["syssn"]?.ToString(), refund_fee.ToString(), GetPayType(rsp["pay_type"]?.ToString()), "钱方_退款");
                }
                return Fail("退款交易", "退款失败:" + rsp["respcd"] + "；" + (rsp["resperr"] ?? rsp["respmsg"]));
            }
            catch (Exception ex)
            {
                return Fail("退款交易", "退款失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 撤销（冲正，金额单位分）
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            try
            {
                var parms = Base();
                parms.Add("out_trade_no", order_id);
                if (!string.IsNullOrEmpty(pay_nd))
                {
                    parms.Add("syssn", pay_nd);
                }
                parms.Add("txamt", money.ToString());
                parms.Add("txdtm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                JObject rsp = Request("/trade/v1/reversal", parms, order_id, "撤销");
                if (rsp["respcd"]?.ToString() == "0000")
                {
                    // If the reply has no syssn, the caller's pay_nd is echoed in the result
                    // instead.
                    return Success(order_id, rsp["syssn"]?.ToString() ?? pay_nd, money.ToString(), GetPayType(rsp["pay_type"]?.ToString()), "钱方_撤销");
                }
                return Fail("撤销交易", "撤销失败:" + rsp["respcd"] + "；" + (rsp["resperr"] ?? rsp["respmsg"]));
            }
            catch (Exception ex)
            {
                return Fail("撤销交易", "撤销失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        private SortedDictionary<string, string> Base()
        {
            // Ordinal sorting fixes the key order that Request signs. mchid is added only when
            // configured. Adding the same key twice would throw ArgumentException.
            var parms = new SortedDictionary<string, string>(StringComparer.Ordinal);
            if (!string.IsNullOrEmpty(mchid))
            {
                parms.Add("mchid", mchid);
            }
            return parms;
        }

        private JObject Request(string path, SortedDictionary<string, string> parms, string order_id, string title)
        {
            // The sorted k=v pairs are joined by & and the key is appended directly, with no
            // separator. For example, {mchid=9, txamt=100} with key K signs "mchid=9&txamt=100K".
            // X2 formatting gives upper-case hex.
            string src = string.Join("&", parms.Select(x => x.Key + "=" + x.Value)) + key;
            string sign;
            using (MD5 md5 = MD5.Create())
            {
                sign = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(src)).Select(b => b.ToString("X2")));
            }
            string body = CynelinHelper.ParseDictionary(parms);
            NoPay.Submit.Log("Cynelin", order_id + "======" + title + "请求报文：" + body);
            string text = Common.HttpHelper.PostText(url + path, body, "application/x-www-form-urlencoded;charset=UTF-8",
                new Dictionary<string, string> { { "X-QF-APPCODE", appcode ?? "" }, { "X-QF-SIGN", sign } });
            NoPay.Submit.Log("Cynelin", order_id + "======" + title + "响应报文：" + text);
            // A non-JSON reply makes JObject.Parse throw, and the calling operation's general
            // catch turns that into a Fail result.
            return JObject.Parse(text);
        }

        /// <summary>
        /// A null record is left alone. A null payType keeps the record's existing Payment, which
        /// is how the query paths call this.
        /// </summary>
        private void UpdateRecord(PayRecordHelp pr, string pay_nd, string payType)
        {
            if (pr == null)
            {
                return;
            }
            pr.TransID = pay_nd;
            pr.Stt = Common.Enums.Enum_PayStatuss.Success;
            if (payType != null)
            {
                pr.Payment = GetPayType(payType);
            }
        }

        /// <summary>
        /// 付款码前缀定支付类型：微信 800208，支付宝 800108，其余 800008
        /// </summary>
        private static string PayType(string auth_code)
        {
            // A null code, or one shorter than two characters, gets an empty prefix and falls
            // through to the last value.
            string head = auth_code != null && auth_code.Length >= 2 ? auth_code.Substring(0, 2) : "";
            if ("10,11,12,13,14,15".Split(',').Contains(head))
                return "800208";
            if ("25,26,27,28,29,30".Split(',').Contains(head))
                return "800108";
            return "800008";
        }

        /// <summary>
        /// isacronym "0" 钱方+类型，"1" 类型，"2" 钱方支付，其他原样
        /// </summary>
        private string GetPayType(string payType)
        {
            string type;
            // Unknown or null codes become 其他 before isacronym is applied. For example, with
            // isacronym "1" an unknown code returns 其他, and any isacronym other than "0", "1" or
            // "2" is returned itself as the label.
            switch (payType)
            {
                case "800208":
                    type = "微信";
                    break;
                case "800108":
                    type = "支付宝";
                    break;
                case "800008":
                    type = "银联";
                    break;
                default:
                    type = "其他";
                    break;
            }
            if (isacronym == "0")
                return "钱方" + type;
            if (isacronym == "1")
                return type;
            if (isacronym == "2")
                return "钱方支付";
            return isacronym;
        }
    }
}
