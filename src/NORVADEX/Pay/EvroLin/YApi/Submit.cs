/*
 * Charges a payment code and queries its status on a JSON gateway, returning the outcome as the
 * WU_ROOT XML shape that callers read. Pay and Inquire each build a parameter dictionary and pass
 * it to Call. Call adds the merchant number, a fresh nonce and an MD5 signature, posts the JSON,
 * logs both directions and checks the reply's signature. Replies go into a Success skeleton filled
 * by Fill, or are replaced by an Error document. A charge that is still pending is handed to
 * Inquire with polling on, so one Pay call can block for the whole polling window. The constructor
 * reads every field once from the decrypted configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORVADEX.Pay.EvroLin.YApi
{
    /*
     * 配置：<url>接口地址</url><mchId>商户号</mchId><key>签名密钥</key><isacronym>0</isacronym>
     * 报文：JSON，非空参数按名排序 key=value&…&key=密钥 取MD5大写为 sign；应答同样验签。
     * 应答 returnCode=SUCCESS 为通信成功；resultCode：SUCCESS 成功，USERPAYING/NOTPAY 处理中，其余失败(resultMsg)
     */
    /// <summary>
    /// YApi 支付（刷卡支付、查询）
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Base address with trailing '/' trimmed, so appending Call's paths, which start with '/',
        /// never produces a doubled slash.
        /// </summary>
        private string url;
        private string mchId;
        /// <summary>
        /// Signing secret; MakeSign appends it as "&amp;key=..." at the end of the sign string, and
        /// it is never added to the request fields.
        /// </summary>
        private string key;
        /// <summary>
        /// Display mode for GetPayType; "0" when the element is missing or empty.
        /// </summary>
        private string isacronym;
        /// <summary>
        /// Store id sent as storeId whenever the caller's rec_organ is null or empty.
        /// </summary>
        private string organ;

        public Submit(string filename, string rec_organ)
        {
            // DecryptFile is given the local MAC address; a null result aborts construction with
            // an exception instead of leaving the fields unset.
            XElement xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            if (xe == null)
            {
                throw new Exception("YApi配置读取失败");
            }
            organ = rec_organ;
            // A missing element leaves the field null through ?.; of the config fields, only
            // isacronym gets a default.
            url = xe.Element("url")?.Value.Trim().TrimEnd('/');
            mchId = xe.Element("mchId")?.Value.Trim();
            key = xe.Element("key")?.Value.Trim();
            isacronym = string.IsNullOrEmpty(xe.Element("isacronym")?.Value) ? "0" : xe.Element("isacronym").Value.Trim();
        }

        /// <summary>
        /// 刷卡支付（金额单位：分）；处理中时转入轮询查询
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_type, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // doc starts as the success skeleton; failure branches replace it with an Error
            // document rather than adding to it.
            XDocument doc = Success();
            // Declared outside the try so the catch can append the raw reply, e.g. when JSON
            // deserialization of the reply fails.
            string response = string.Empty;
            try
            {
                // Amounts are integers in fen. Entries with null or empty values are dropped from
                // both the signature and the posted JSON in Call, so optional fields such as
                // goodsDetail may be null. Call also adds mchId, nonceStr and sign to this same
                // dictionary.
                var data = new Dictionary<string, string>
                {
                    { "outOrderNo", order_id },
                    { "totalFee", money.ToString() },
                    { "discountableFee", discountableMoney.ToString() },
                    { "body", subject },
                    { "authCode", auth_code },
                    { "storeId", string.IsNullOrEmpty(rec_organ) ? organ : rec_organ },
                    { "deviceNo", rec_device },
                    { "operatorId", rec_man },
                    { "goodsDetail", goods_info }
                };
                // Call throws on an HTTP failure or a reply signature mismatch; the catch below
                // turns either into a "支付内部错误" document.
                response = Call("/pay/micropay", data, order_id, "支付");
                YApiOrderRetunInfo info = JsonConvert.DeserializeObject<YApiOrderRetunInfo>(response);
                // A failed returnCode takes precedence, so its returnMsg is reported and
                // resultCode is not looked at.
                if (info.returnCode != "SUCCESS")
                {
                    doc = Error("远程错误", "支付失败：" + info.returnMsg);
                }
                else if (info.resultCode == "SUCCESS")
                {
                    // pay_nd is the gateway's orderNo; Fill converts totalFee from fen to yuan.
                    Fill(doc, order_id, info.orderNo, info.totalFee, "支付", auth_type);
                }
                else if (info.resultCode == "USERPAYING" || info.resultCode == "NOTPAY")
                {
                    // Pending: the gateway orderNo goes to Inquire with polling on, and Inquire's
                    // own XmlDocument becomes the result, so the doc built here is discarded.
                    return Inquire(order_id, info.orderNo, auth_type, rec_organ, true);
                }
                else
                {
                    doc = Error("远程错误", "支付失败：" + info.resultMsg);
                }
            }
            catch (Exception ex)
            {
                // Exception text and raw reply are joined with no separator.
                doc = Error("支付内部错误", ex.Message + response);
            }
            return ToXml(doc);
        }

        /// <summary>
        /// 查询；isFor 为 true 时在处理中状态下按 LMPollingTimes 轮询（每2秒）
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor)
        {
            XDocument doc = Success();
            string response = string.Empty;
            try
            {
                // One query by default; with isFor the count comes from LMPollingTimes, default
                // 45. A non-numeric setting makes Convert.ToInt32 throw, reported as "查询内部错误".
                int times = 1;
                if (isFor)
                {
                    string config = ConfigurationManager.AppSettings["LMPollingTimes"];
                    times = Convert.ToInt32(string.IsNullOrEmpty(config) ? "45" : config);
                }
                YApiQueryRetunInfo info = null;
                // times-- > 0 runs the body exactly times times: with 3, times is 2, 1, then 0
                // inside. With 0 or less the body never runs, info stays null, and reading
                // info.returnCode below throws into the catch.
                while (times-- > 0)
                {
                    // Call adds mchId, a new nonceStr and sign to this dictionary on every
                    // attempt, so each query is signed afresh.
                    var data = new Dictionary<string, string>
                    {
                        { "outOrderNo", order_id },
                        { "orderNo", pay_nd }
                    };
                    response = Call("/pay/query", data, order_id, "查询");
                    info = JsonConvert.DeserializeObject<YApiQueryRetunInfo>(response);
                    // Polling continues only while communication succeeded and the state is
                    // USERPAYING or NOTPAY; any other result ends it.
                    if (info.returnCode != "SUCCESS" || (info.resultCode != "USERPAYING" && info.resultCode != "NOTPAY"))
                    {
                        break;
                    }
                    // times is 0 on the final attempt, so no 2-second wait follows the last query.
                    // With the default 45 there are at most 44 waits, 88 seconds plus request
                    // time.
                    if (times > 0)
                    {
                        System.Threading.Thread.Sleep(2000);
                    }
                }
                if (info.returnCode != "SUCCESS")
                {
                    doc = Error("远程错误", "查询失败：" + info.returnMsg);
                }
                else if (info.resultCode == "SUCCESS")
                {
                    // bankOrderNo is preferred as pay_nd; when empty the pay_nd passed in is kept.
                    Fill(doc, order_id, string.IsNullOrEmpty(info.bankOrderNo) ? pay_nd : info.bankOrderNo, info.totalFee, "查询", auth_type);
                }
                else if (info.resultCode == "USERPAYING" || info.resultCode == "NOTPAY")
                {
                    // Still pending after all attempts: the success skeleton carries return_code
                    // USER_PAYING instead of an error, so the caller can query again later.
                    XElement body = doc.Root.Element("BODY").Element("RETURN_DATA");
                    body.Add(new XElement("return_code", "USER_PAYING"));
                    body.Add(new XElement("MESSAGE", "需要查询"));
                    body.Add(new XElement("order_id", order_id));
                    // ?? "" keeps a null pay_nd from producing an empty element with no content.
                    body.Add(new XElement("pay_nd", pay_nd ?? ""));
                }
                else
                {
                    doc = Error("远程错误", "查询失败：" + info.resultMsg);
                }
            }
            catch (Exception ex)
            {
                doc = Error("查询内部错误", ex.Message + response);
            }
            return ToXml(doc);
        }

        /// <summary>
        /// Needs a Success() document: an Error document has an empty BODY with no RETURN_DATA, so
        /// body would be null and the first Add would throw.
        /// </summary>
        private void Fill(XDocument doc, string order_id, string pay_nd, string totalFee, string title, string auth_type)
        {
            XElement body = doc.Root.Element("BODY").Element("RETURN_DATA");
            body.Add(new XElement("return_code", "SUCCESS"));
            body.Add(new XElement("MESSAGE", ""));
            body.Add(new XElement("order_id", order_id));
            body.Add(new XElement("pay_nd", pay_nd));
            body.Add(new XElement("money_type", "CNY"));
            // totalFee is in fen and divided as decimal: "1234" becomes 12.34. Empty gives "", and
            // non-numeric text throws FormatException.
            body.Add(new XElement("money", string.IsNullOrEmpty(totalFee) ? "" : (Convert.ToDecimal(totalFee) / 100).ToString()));
            body.Add(new XElement("pay_info", "YApi_" + title));
            body.Add(new XElement("payment", GetPayType(auth_type)));
        }

        /// <summary>
        /// 补齐公共参数、签名、提交并验签，返回应答JSON
        /// </summary>
        private string Call(string path, Dictionary<string, string> data, string order_id, string title)
        {
            // mchId and nonceStr are added before signing so both are covered by the signature;
            // the indexer overwrites values left from an earlier call.
            data["mchId"] = mchId;
            data["nonceStr"] = Guid.NewGuid().ToString("N");
            // MakeSign skips empty values and the sign key, and the next line drops empty values
            // too, so the signed set and the sent set are the same fields.
            data["sign"] = MakeSign(data);
            string request = JsonConvert.SerializeObject(data.Where(p => !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value));
            NoPay.Submit.Log("YApi", order_id + "======" + title + "请求：" + request);
            string response = Common.HttpHelper.PostText(url + path, request, "application/json;charset=UTF-8");
            NoPay.Submit.Log("YApi", order_id + "======" + title + "响应：" + response);
            // Reply flattened to top-level name and string-value pairs; nested values become their
            // JToken.ToString() text before being signed over again.
            var res = JObject.Parse(response).Properties().ToDictionary(p => p.Name, p => p.Value.ToString());
            // The reply is checked only when it includes sign; a mismatch throws and surfaces as
            // an internal error in Pay or Inquire.
            if (res.ContainsKey("sign") && res["sign"] != MakeSign(res))
            {
                throw new Exception("应答验签失败");
            }
            // The raw text is returned, and callers deserialize it again into their own reply
            // types.
            return response;
        }

        private static XDocument Success()
        {
            // HEAD holds only namespace declarations; BODY/RETURN_DATA is what Fill and Inquire's
            // pending branch write into.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            doc.Root.Add(new XElement("BODY", new XElement("RETURN_DATA")));
            return doc;
        }

        /// <summary>
        /// Failure document: TYPE REMOTEACCESS and CODE 200 are fixed, and only TITLE and MESSAGE
        /// vary.
        /// </summary>
        private static XDocument Error(string title, string message)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE></TITLE><MESSAGE></MESSAGE></HEAD><BODY/></WU_ROOT>");
            // Setting Value stores plain text, so characters such as < or & in gateway messages
            // are escaped when the document is serialized.
            doc.Root.Element("HEAD").Element("TITLE").Value = title;
            doc.Root.Element("HEAD").Element("MESSAGE").Value = message ?? "";
            // Each failure document is logged as it is built.
            WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-YApi", doc.ToString());
            return doc;
        }

        private static XmlDocument ToXml(XDocument doc)
        {
            XmlDocument xd = new XmlDocument();
            // Converts the LINQ document to an XmlDocument by reparsing its string form.
            xd.LoadXml(doc.ToString());
            return xd;
        }

        private string MakeSign(IDictionary<string, string> data)
        {
            // Keys are sorted with the ordinal comparer, so uppercase letters precede lowercase.
            // Example: {totalFee:"100", body:"", authCode:"13"} becomes
            // "authCode=13&totalFee=100&key=" followed by the configured key, with body dropped
            // because it is empty.
            string str = string.Join("&", data.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value)).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + "&key=" + key;
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // Each hash byte is written as two uppercase hex digits, giving a 32-character
                // signature.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(str)).Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// 支付方式名称：isacronym 为 "1" 时显示简称，否则显示配置值
        /// </summary>
        private string GetPayType(string auth_type)
        {
            // Any value other than "1" decides the label alone: "0" gives "YApi", and anything
            // else is shown verbatim.
            if (isacronym != "1")
            {
                return isacronym == "0" ? "YApi" : isacronym;
            }
            if (string.IsNullOrEmpty(auth_type))
            {
                return "YApi";
            }
            // Only the last three digits matter: "42001" and "001" both give "YApi微信", "002"
            // endings give the Alipay label, and all others give "YApi".
            return auth_type.EndsWith("001") ? "YApi微信" : auth_type.EndsWith("002") ? "YApi支付宝" : "YApi";
        }
    }
}
