/*
 * Sends payment, query, refund and cancel requests to a form-based payment gateway and turns each
 * JSON reply into the XML result document callers receive. The constructor reads the gateway
 * settings from an encrypted config file keyed by the machine's MAC address. Each public method
 * builds only its own fields and hands them to Result. Result adds the shared merchant fields,
 * signs, posts, checks the reply and builds the XML. Both outgoing and incoming signatures go
 * through MakeSign with the same appkey, and GetPayType chooses the payment name written into
 * successful results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.WxPay
{
    /*
     * 收银宝统一支付接口
     * 配置：<url>接口地址（…/apiweb/unitorder）</url><cusid>商户号</cusid><appid>应用ID</appid><appkey>MD5密钥</appkey>
     *       <orgid>集团号（可空）</orgid><isacronym>0</isacronym>
     * 请求：表单，参数加 key=appkey 按名排序 key=value&… 取MD5大写为 sign（key 不上送）；应答JSON同样验签。
     * 应答 retcode=SUCCESS 为通信成功；trxstatus：0000 成功，2000/2008 处理中，其余失败(errmsg)
     */
    /// <summary>
    /// 收银宝支付服务（付款码支付、查询、退款、撤销）
    /// </summary>
    public class SybWxPayService
    {
        /// <summary>
        /// These settings are read once in the constructor and shared by every request; appkey only
        /// enters signatures and is never sent as a field.
        /// </summary>
        private string url;
        private string cusid;
        private string appid;
        private string appkey;
        private string orgid;
        private string isacronym;

        /// <summary>
        /// Throws when the decrypted config is null, so an instance always holds parsed settings; a
        /// missing element just leaves its field null.
        /// </summary>
        public SybWxPayService(string filename, string rec_organ)
        {
            XElement xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            if (xe == null)
            {
                throw new Exception("收银宝配置读取失败");
            }
            // The trailing slash is stripped because Result joins url, "/" and the method name; a
            // url ending in "unitorder/" plus "query" then gives "unitorder/query" rather than a
            // double slash.
            url = xe.Element("url")?.Value.Trim().TrimEnd('/');
            cusid = xe.Element("cusid")?.Value.Trim();
            appid = xe.Element("appid")?.Value.Trim();
            appkey = xe.Element("appkey")?.Value.Trim();
            orgid = xe.Element("orgid")?.Value.Trim();
            // A missing or empty isacronym becomes "0"; any other value is trimmed, so one made
            // only of spaces ends up as an empty string, which GetPayType then returns as the
            // name.
            isacronym = string.IsNullOrEmpty(xe.Element("isacronym")?.Value) ? "0" : xe.Element("isacronym").Value.Trim();
        }

        /// <summary>
        /// 付款码支付（trxamt单位：分）
        /// </summary>
        public XmlDocument payV2(int trxamt, string reqsn, string paytype, string body, string remark, string acct, string authcode, string cusip, string limit_pay, string rec_organ, string rec_man, string rec_device, ref PayRecord.PayRecord pr)
        {
            // Null or empty entries, such as an unused limit_pay or remark, are dropped by Result
            // before signing and sending; terminfo embeds the device number as termno inside a
            // JSON string.
            var data = new Dictionary<string, string>
            {
                { "trxamt", trxamt.ToString() },
                { "reqsn", reqsn },
                { "body", body },
                { "remark", remark },
                { "acct", acct },
                { "authcode", authcode },
                { "cusip", cusip },
                { "limit_pay", limit_pay },
                { "terminfo", "{\"termno\":\"" + rec_device + "\",\"devicetype\":\"11\"}" },
                { "operatorid", rec_man }
            };
            // reqsn becomes the order_id written into the result and the log lines.
            return Result("scanqrpay", data, reqsn, paytype, "支付");
        }

        /// <summary>
        /// 交易查询
        /// </summary>
        public XmlDocument query(string reqsn, string trxid, int money, ref QueryRecord pr)
        {
            var data = new Dictionary<string, string>
            {
                { "reqsn", reqsn },
                { "trxid", trxid }
            };
            // Either reqsn or trxid may be empty; Result drops the empty one, so only the other
            // identifies the trade.
            return Result("query", data, reqsn, null, "查询");
        }

        /// <summary>
        /// 退款（trxamt单位：分）
        /// </summary>
        public XmlDocument refund(int trxamt, string reqsn, string oldtrxid, string oldreqsn)
        {
            var data = new Dictionary<string, string>
            {
                { "trxamt", trxamt.ToString() },
                { "reqsn", reqsn },
                { "oldtrxid", oldtrxid },
                { "oldreqsn", oldreqsn }
            };
            // The original request number, not the new reqsn, becomes order_id in the result and
            // logs, so refund entries are filed under the original order.
            return Result("refund", data, oldreqsn, null, "退款");
        }

        /// <summary>
        /// 撤销（当天交易，trxamt单位：分）
        /// </summary>
        public XmlDocument cancel(int trxamt, string oldreqsn, string reqsn, string oldtrxid)
        {
            var data = new Dictionary<string, string>
            {
                { "trxamt", trxamt.ToString() },
                { "reqsn", reqsn },
                { "oldreqsn", oldreqsn },
                { "oldtrxid", oldtrxid }
            };
            // As with refund, results and logs are keyed by oldreqsn.
            return Result("cancel", data, oldreqsn, null, "撤销");
        }

        /// <summary>
        /// Always returns an XmlDocument and does not throw: any exception, including HTTP or JSON
        /// parse failures, becomes an Error document. Success and pending outcomes fill
        /// BODY/RETURN_DATA under an empty HEAD; failures replace the whole document with Error's
        /// form.
        /// </summary>
        private XmlDocument Result(string method, Dictionary<string, string> data, string order_id, string paytype, string title)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            string response = string.Empty;
            try
            {
                // Common fields are written into the caller's dictionary, overwriting same-named
                // entries; a null orgid from config is removed by the filtering step below.
                data["cusid"] = cusid;
                data["appid"] = appid;
                data["orgid"] = orgid;
                data["version"] = "11";
                // A fresh random string per call makes each signed request differ even when all
                // other fields are identical.
                data["randomstr"] = Guid.NewGuid().ToString("N");
                data["signtype"] = "MD5";
                // Filtering empties before signing keeps the signed set and the sent set the same.
                var send = data.Where(p => !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value);
                send["sign"] = MakeSign(send);
                // Values are URL-encoded only for transport; the signature covers the raw,
                // unencoded values.
                string request = string.Join("&", send.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value, Encoding.UTF8)));
                NoPay.Submit.Log("SybWxPay", order_id + "======" + title + "请求：" + request);
                response = Common.HttpHelper.PostText(url + "/" + method, request, "application/x-www-form-urlencoded;charset=UTF-8");
                NoPay.Submit.Log("SybWxPay", order_id + "======" + title + "响应：" + response);
                var res = JObject.Parse(response).Properties().ToDictionary(p => p.Name, p => p.Value.ToString());
                // retcode is checked before the signature, so a reply reporting a communication
                // failure surfaces its retmsg even if unsigned.
                if (Get(res, "retcode") != "SUCCESS")
                {
                    throw new Exception(Get(res, "retmsg"));
                }
                // The reply is verified only when it carries a sign; MakeSign ignores the sign
                // field and empty values, so this recomputes over the remaining fields with
                // appkey.
                if (res.ContainsKey("sign") && res["sign"] != MakeSign(res))
                {
                    throw new Exception("应答验签失败");
                }
                string trxstatus = Get(res, "trxstatus");
                if (trxstatus == "0000")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", Get(res, "trxid")));
                    body.Add(new XElement("money_type", "CNY"));
                    // Falls back to the requested trxamt when the reply has none, and to an empty
                    // string for query, which sends no amount.
                    body.Add(new XElement("money", Get(res, "trxamt") ?? (data.ContainsKey("trxamt") ? data["trxamt"] : "")));
                    body.Add(new XElement("pay_info", "收银宝_" + title));
                    body.Add(new XElement("payment", GetPayType(Get(res, "trxcode"), paytype)));
                }
                else if (trxstatus == "2000" || trxstatus == "2008")
                {
                    // Pending results carry only order_id and pay_nd, which may be empty, and no
                    // money or payment elements.
                    body.Add(new XElement("return_code", "USER_PAYING"));
                    body.Add(new XElement("MESSAGE", "需要查询"));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", Get(res, "trxid") ?? ""));
                }
                else
                {
                    // Any other status, including a missing one, becomes an error carrying the
                    // status and errmsg.
                    doc = Error("远程错误", title + "失败：" + trxstatus + " " + Get(res, "errmsg"));
                }
            }
            catch (Exception ex)
            {
                // The raw response is appended so failures after the HTTP call keep the gateway
                // text; if the failure happened earlier, response is still empty.
                doc = Error(title + "内部错误", ex.Message + response);
            }
            // The XDocument is converted to the returned XmlDocument by reserialising its text.
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(doc.ToString());
            return xd;
        }

        /// <summary>
        /// Builds the failure form: HEAD holds TYPE REMOTEACCESS, CODE 200, the title and message,
        /// BODY is empty, and every such document is also logged.
        /// </summary>
        private static XDocument Error(string title, string message)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE></TITLE><MESSAGE></MESSAGE></HEAD><BODY/></WU_ROOT>");
            doc.Root.Element("HEAD").Element("TITLE").Value = title;
            doc.Root.Element("HEAD").Element("MESSAGE").Value = message ?? "";
            WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-SybWxPay", doc.ToString());
            return doc;
        }

        /// <summary>
        /// A missing key and an empty value both return null, which lets callers chain fallbacks
        /// with ??.
        /// </summary>
        private static string Get(Dictionary<string, string> res, string name)
        {
            return res.ContainsKey(name) && !string.IsNullOrEmpty(res[name]) ? res[name] : null;
        }

        /// <summary>
        /// Works on a copy, so adding key does not touch the dictionary being sent. All pairs, key
        /// included, are sorted ordinally and joined raw: appid=A, trxamt=100 and appkey K give
        /// "appid=A&amp;key=K&amp;trxamt=100", whose MD5 is returned as uppercase hex.
        /// </summary>
        private string MakeSign(IDictionary<string, string> data)
        {
            var all = data.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value);
            all["key"] = appkey;
            string str = string.Join("&", all.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(str)).Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// 支付方式名称：isacronym 为 "1" 时按交易类型显示简称，否则显示配置值
        /// </summary>
        private string GetPayType(string trxcode, string paytype)
        {
            // "0" gives the generic name and any value other than "0" or "1" is itself used as the
            // name; only "1" looks at trxcode, and an unlisted or null trxcode falls to the
            // default. paytype is not consulted.
            if (isacronym != "1")
            {
                return isacronym == "0" ? "收银宝" : isacronym;
            }
            switch (trxcode)
            {
                case "VSP501": return "收银宝微信";
                case "VSP511": return "收银宝支付宝";
                case "VSP551": return "收银宝云闪付";
                default: return "收银宝";
            }
        }
    }
}
