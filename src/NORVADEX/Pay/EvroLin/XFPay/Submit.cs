/*
 * Sends micropay, query and refund requests as signed JSON to a payment gateway and converts each
 * reply into the XML result document callers receive. Settings come from an encrypted config file
 * keyed by the machine's MAC address. The public constructor fixes the default log and display
 * names, while the protected one lets derived classes supply their own names, and they may also
 * set organ. Every public method builds its own fields and passes them to Call, which adds
 * merchant fields, signs with MakeSign, posts, verifies and maps the reply. GetPayType picks the
 * payment name from auth_type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.XFPay
{
    /*
     * 配置：<url>接口地址</url><mchid>商户号</mchid><key>签名密钥</key><isacronym>0</isacronym>
     * 报文：JSON，非空参数按名排序 key=value&…&key=密钥 取MD5大写为 sign；应答同样验签。
     * 应答 return_code=SUCCESS 为通信成功；result_code：SUCCESS 成功，USERPAYING 处理中，其余失败(err_msg)
     */
    /// <summary>
    /// 讯飞支付（刷卡支付、查询、退款）；51买单、银联聚合为同一接口协议，由此派生，只换名称
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Read once in the constructor; key only enters signatures and is never sent as a field.
        /// </summary>
        private string url;
        private string mchid;
        private string key;
        private string isacronym;

        /// <summary>
        /// 门店号：请求未带 store_id 时上送（银联聚合）
        /// </summary>
        protected string organ;

        /// <summary>
        /// Fixed at construction: logName labels both request logs and error logs, payName prefixes
        /// pay_info and is the default payment name, and the other three are the short names
        /// GetPayType returns when isacronym is "1".
        /// </summary>
        private readonly string logName;
        private readonly string payName;
        private readonly string shortName;
        private readonly string wxName;
        private readonly string aliName;

        public Submit(string filename) : this(filename, "XFPay", "讯飞支付", "讯飞支付", "讯飞", "讯飞微信", "讯飞支付宝")
        {
        }

        /// <summary>
        /// logName 日志名；configName 配置出错时的名称；payName 全称（pay_info 前缀、isacronym 为 "0" 时的支付方式）；
        /// shortName、wxName、aliName 为 isacronym 为 "1" 时的简称
        /// </summary>
        protected Submit(string filename, string logName, string configName, string payName, string shortName, string wxName, string aliName)
        {
            this.logName = logName;
            this.payName = payName;
            this.shortName = shortName;
            this.wxName = wxName;
            this.aliName = aliName;
            XElement xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            if (xe == null)
            {
                throw new Exception(configName + "配置读取失败");
            }
            // The trailing slash is removed because Call appends paths that already start with
            // "/".
            url = xe.Element("url")?.Value.Trim().TrimEnd('/');
            mchid = xe.Element("mchid")?.Value.Trim();
            key = xe.Element("key")?.Value.Trim();
            // A missing or empty isacronym defaults to "0"; a value of only spaces trims to an
            // empty string, which GetPayType then returns as the name.
            isacronym = string.IsNullOrEmpty(xe.Element("isacronym")?.Value) ? "0" : xe.Element("isacronym").Value.Trim();
        }

        /// <summary>
        /// 刷卡支付（money单位：分）
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            // Pay always adds a store_id key, even when rec_organ is null, so Call never
            // substitutes organ for payments; a null or empty value is simply not sent.
            var data = new SortedDictionary<string, string>
            {
                { "out_trade_no", order_id },
                { "total_fee", money.ToString() },
                { "body", subject },
                { "auth_code", auth_code },
                { "store_id", rec_organ },
                { "terminal_id", rec_device },
                { "operator_id", rec_man },
                { "goods_detail", goods_info }
            };
            // auth_type is not sent to the gateway; it only selects the payment name on success.
            return Call("/pay/micropay", data, order_id, auth_type, "支付");
        }

        /// <summary>
        /// 查询
        /// </summary>
        public XmlDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ, ref QueryRecord pr)
        {
            // No store_id key here, so Call fills it from organ.
            var data = new SortedDictionary<string, string>
            {
                { "out_trade_no", order_id },
                { "transaction_id", pay_nd }
            };
            return Call("/pay/query", data, order_id, auth_type, "查询");
        }

        /// <summary>
        /// 退款（金额单位：分）
        /// </summary>
        public XmlDocument Refund(string auth_type, string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // Both the order total and refund_fee are in cents; a successful refund result reports
            // out_refund_no and refund_fee in place of the payment values.
            var data = new SortedDictionary<string, string>
            {
                { "out_trade_no", order_id },
                { "transaction_id", pay_nd },
                { "out_refund_no", refund_id },
                { "total_fee", money.ToString() },
                { "refund_fee", refund_fee.ToString() },
                { "operator_id", rec_man },
                { "refund_reason", reason }
            };
            return Call("/pay/refund", data, order_id, auth_type, "退款");
        }

        /// <summary>
        /// Does not throw: every failure, including HTTP and JSON errors, ends as an Error
        /// document. The caller's dictionary is modified in place.
        /// </summary>
        protected XmlDocument Call(string path, SortedDictionary<string, string> data, string order_id, string auth_type, string title)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            string response = string.Empty;
            try
            {
                data["mch_id"] = mchid;
                if (!data.ContainsKey("store_id"))
                {
                    data["store_id"] = organ;
                }
                // A fresh nonce per call makes each signature differ even for identical fields.
                data["nonce_str"] = Guid.NewGuid().ToString("N");
                // Signed before empties are dropped; MakeSign skips empty values and sign itself,
                // so the signed pairs equal the JSON sent apart from sign. The SortedDictionary
                // order only shapes the JSON, since MakeSign sorts ordinally on its own.
                data["sign"] = MakeSign(data);
                string request = JsonConvert.SerializeObject(data.Where(p => !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value));
                NoPay.Submit.Log(logName, order_id + "======" + title + "请求：" + request);
                response = Common.HttpHelper.PostText(url + path, request, "application/json;charset=UTF-8");
                NoPay.Submit.Log(logName, order_id + "======" + title + "响应：" + response);
                var res = JObject.Parse(response).Properties().ToDictionary(p => p.Name, p => p.Value.ToString());
                // Verification runs before return_code is checked and only when the reply carries
                // sign, so a failure reply with a bad signature reports the signature error rather
                // than return_msg.
                if (res.ContainsKey("sign") && res["sign"] != MakeSign(res))
                {
                    throw new Exception("应答验签失败");
                }
                if (Get(res, "return_code") != "SUCCESS")
                {
                    throw new Exception(Get(res, "return_msg"));
                }
                string result = Get(res, "result_code");
                string status = Get(res, "trade_state");
                // Success needs result_code SUCCESS and trade_state either absent or SUCCESS; for
                // example result_code SUCCESS with trade_state NOTPAY falls to the pending branch.
                if (result == "SUCCESS" && (string.IsNullOrEmpty(status) || status == "SUCCESS"))
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", ""));
                    body.Add(new XElement("order_id", order_id));
                    // Refund fields are tried first so a refund result reports its refund number
                    // and refunded amount; other calls fall back to transaction_id and total_fee,
                    // and with neither present the element is left empty.
                    body.Add(new XElement("pay_nd", Get(res, "out_refund_no") ?? Get(res, "transaction_id")));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", Get(res, "refund_fee") ?? Get(res, "total_fee")));
                    body.Add(new XElement("pay_info", payName + "_" + title));
                    body.Add(new XElement("payment", GetPayType(auth_type)));
                }
                else if (result == "USERPAYING" || status == "USERPAYING" || status == "NOTPAY")
                {
                    body.Add(new XElement("return_code", "USER_PAYING"));
                    body.Add(new XElement("MESSAGE", "需要查询"));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", Get(res, "transaction_id") ?? ""));
                }
                else
                {
                    // err_msg is preferred, then trade_state; with neither, the message ends at
                    // the failure label.
                    doc = Error("远程错误", title + "失败：" + (Get(res, "err_msg") ?? status));
                }
            }
            catch (Exception ex)
            {
                // The raw response is appended so failures after the HTTP call keep the gateway
                // text; before it, response is still empty.
                doc = Error(title + "内部错误", ex.Message + response);
            }
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(doc.ToString());
            return xd;
        }

        /// <summary>
        /// Every failure is logged under "MicroPay-" plus logName, so each derived service logs
        /// separately.
        /// </summary>
        private XDocument Error(string title, string message)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE></TITLE><MESSAGE></MESSAGE></HEAD><BODY/></WU_ROOT>");
            doc.Root.Element("HEAD").Element("TITLE").Value = title;
            doc.Root.Element("HEAD").Element("MESSAGE").Value = message ?? "";
            WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-" + logName, doc.ToString());
            return doc;
        }

        /// <summary>
        /// A missing key and an empty value both return null, so callers can chain fallbacks with
        /// ??.
        /// </summary>
        private static string Get(Dictionary<string, string> res, string name)
        {
            return res.ContainsKey(name) && !string.IsNullOrEmpty(res[name]) ? res[name] : null;
        }

        private string MakeSign(IDictionary<string, string> data)
        {
            // The key is appended after the sorted pairs instead of being sorted among them:
            // mch_id=M, total_fee=100 and key K give "mch_id=M&total_fee=100&key=K", hashed with
            // MD5 to uppercase hex.
            string str = string.Join("&", data.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value)).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + "&key=" + key;
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(str)).Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// 支付方式名称：isacronym 为 "1" 时显示简称，否则显示配置值
        /// </summary>
        private string GetPayType(string auth_type)
        {
            // "0" gives payName and any value other than "0" or "1" is itself the name. With "1",
            // a null or empty auth_type gives shortName, one ending in 001 gives wxName, one
            // ending in 002 gives aliName, and anything else shortName.
            if (isacronym != "1")
            {
                return isacronym == "0" ? payName : isacronym;
            }
            if (string.IsNullOrEmpty(auth_type))
            {
                return shortName;
            }
            return auth_type.EndsWith("001") ? wxName : auth_type.EndsWith("002") ? aliName : shortName;
        }
    }
}
