/*
 * Talks to a payment gateway over signed JSON. The constructor loads decrypted settings and picks
 * the merchant number for the store. Pay, Inquire, Refund and Cancel each build a parameter table
 * and send it through Post. Post signs the sorted key=value string, logs and posts the body,
 * checks the reply's signature when a platform public key is set, and throws on a non-0000 code,
 * so every public method turns exceptions into a failure document. Pay polls Query while the
 * status stays PAYING, and all results come back as WU_ROOT XmlDocuments built by NewResult with
 * AddSuccess, or by Fail, then converted by ToXml.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using NORVADEX.Pay.EvroLin.PayRecord;
using PayBLL.TQPay.code;
using NoPaySubmit = NORVADEX.Pay.EvroLin.NoPay.Submit;

namespace PayBLL.TQPay
{
    /// <summary>
    /// 天阙聚合支付（机构号orgId + 商户号mno，RSA签名的JSON报文）
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Controls the label GetPayment writes: "0" or empty adds the brand prefix to the channel
        /// name, "1" gives the channel name only, "2" gives a fixed label, and any other value is
        /// returned as it is.
        /// </summary>
        private string isacronym;
        /// <summary>
        /// Base address; Post trims any trailing slash before appending one of the path fields
        /// below.
        /// </summary>
        private string apiurl;
        private string orgId;
        private string mno;
        /// <summary>
        /// Base64 key decoded by PrivateKeyFactory in RsaSign; the constructor throws if it is
        /// empty.
        /// </summary>
        private string privateKey;
        /// <summary>
        /// Optional; when empty, Post skips the response signature check entirely.
        /// </summary>
        private string publicKey;

        //付款码支付
        private string pay_url = "/order/reverseScan";

        //交易查询
        private string query_url = "/query/tradeQuery";

        //退款
        private string refund_url = "/order/refund";

        //撤销
        private string cancel_url = "/order/cancel";

        /// <summary>
        /// 加载配置：apiurl、orgId、mno、privateKey（机构私钥）、publicKey（平台公钥），
        /// mnolst为门店对应商户号的JSON数组[{"OrgID":"","mno":""}]
        /// </summary>
        public Submit(string filename, string orgid)
        {
            // Decrypted with this machine's MAC address as the key input; a null result is treated
            // as a load failure.
            XElement config = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            if (config == null)
            {
                throw new Exception("加载配置文件出错");
            }
            // The ?. operator leaves a missing element as null, which the check at the end of the
            // constructor rejects for the four required values.
            apiurl = config.Element("apiurl")?.Value.Trim();
            orgId = config.Element("orgId")?.Value.Trim();
            mno = config.Element("mno")?.Value.Trim();
            privateKey = config.Element("privateKey")?.Value.Trim();
            publicKey = config.Element("publicKey")?.Value.Trim();
            string mnolst = config.Element("mnolst")?.Value.Trim();
            if (!string.IsNullOrEmpty(mnolst))
            {
                // Takes the first entry whose OrgID equals the orgid argument; e.g. orgid "A1"
                // with [{"OrgID":"A1","mno":"M9"}] sets mno to M9, while no match or an empty mno
                // keeps the default from the config.
                string orgMno = JsonConvert.DeserializeObject<List<JObject>>(mnolst).FirstOrDefault(x => x["OrgID"]?.ToString() == orgid)?["mno"]?.ToString();
                if (!string.IsNullOrEmpty(orgMno))
                {
                    mno = orgMno;
                }
            }
            // Missing or empty isacronym defaults to "0", the branded label.
            isacronym = (config.Element("isacronym") == null || string.IsNullOrEmpty(config.Element("isacronym").Value)) ? "0" : config.Element("isacronym").Value.Trim();
            // Runs after the store override, so an empty default mno is accepted when the store
            // list supplies one.
            if (string.IsNullOrEmpty(apiurl) || string.IsNullOrEmpty(orgId) || string.IsNullOrEmpty(mno) || string.IsNullOrEmpty(privateKey))
            {
                throw new Exception("加载配置文件出错：apiurl、orgId、mno、privateKey不能为空");
            }
        }

        /// <summary>
        /// 付款码支付
        /// </summary>
        /// <param name="money">支付金额（元）</param>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string auth_type, ref PayRecord pr)
        {
            XElement re;
            // re is the RETURN_DATA element inside the new document; success paths fill it, while
            // failure paths replace the whole document through Fail.
            XDocument return_xml = NewResult(out re);
            try
            {
                Hashtable hashtable = new Hashtable();
                hashtable.Add("orgId", orgId);
                // A fresh request id on every call, written as 32 hex digits without hyphens.
                hashtable.Add("reqId", Guid.NewGuid().ToString("N"));
                hashtable.Add("mno", mno);
                hashtable.Add("ordNo", order_id);
                hashtable.Add("authCode", auth_code);
                // Amount in yuan with two decimals, e.g. 12.5 is sent as "12.50".
                hashtable.Add("amt", money.ToString("0.00"));
                // The channel is inferred from the auth code; WECHAT is used when Tools.GetPayType
                // returns null.
                hashtable.Add("payType", Tools.GetPayType(auth_code) ?? "WECHAT");
                hashtable.Add("subject", string.IsNullOrEmpty(subject) ? "商品" : subject);
                hashtable.Add("tradeSource", "01");
                hashtable.Add("trmIp", Tools.GetClientLocalIPv4Address());
                JObject respData = Post(pay_url, hashtable, order_id, "支付");
                string tranSts = respData["tranSts"]?.ToString();
                // PAYING means the payment is still pending, so Query polls until the status
                // changes or its attempts run out.
                if (tranSts == "PAYING")
                {
                    respData = Query(order_id, true);
                    tranSts = respData["tranSts"]?.ToString();
                }
                if (tranSts == "SUCCESS")
                {
                    if (pr != null)
                    {
                        pr.TransID = respData["uuid"]?.ToString();
                    }
                    // Prefers the channel the gateway reports, falling back to the one derived
                    // from the auth code.
                    AddSuccess(re, order_id, respData["uuid"]?.ToString(), money, "天阙支付_支付", respData["payType"]?.ToString() ?? Tools.GetPayType(auth_code));
                }
                else
                {
                    // bizMsg is preferred as the message; without it the raw tranSts is shown.
                    return_xml = Fail("支付失败", (respData["bizMsg"] ?? respData["tranSts"])?.ToString());
                }
            }
            catch (Exception ex)
            {
                // Post throws on transport, signature and code errors, so they all end here as a
                // failure document with the inner message appended.
                return_xml = Fail("支付方法内部错误", ex.Message + ex.InnerException?.Message);
            }
            return ToXml(return_xml);
        }

        /// <summary>
        /// 订单查询
        /// </summary>
        public XmlDocument Inquire(string order_id, ref QueryRecord pr)
        {
            XElement re;
            XDocument return_xml = NewResult(out re);
            try
            {
                // A single attempt with no polling.
                JObject respData = Query(order_id, false);
                if (respData["tranSts"]?.ToString() == "SUCCESS")
                {
                    if (pr != null)
                    {
                        pr.TransID = respData["uuid"]?.ToString();
                    }
                    // Amount comes from oriTranAmt, else amt, else 0, in yuan; AddSuccess converts
                    // it to cents.
                    AddSuccess(re, order_id, respData["uuid"]?.ToString(), (decimal?)(respData["oriTranAmt"] ?? respData["amt"]) ?? 0m, "天阙支付_查询", respData["payType"]?.ToString());
                }
                else
                {
                    return_xml = Fail("查询失败", (respData["bizMsg"] ?? respData["tranSts"])?.ToString());
                }
            }
            catch (Exception ex)
            {
                return_xml = Fail("查询方法内部错误", ex.Message + ex.InnerException?.Message);
            }
            return ToXml(return_xml);
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_fee">退款金额（元）</param>
        public XmlDocument Refund(string refund_id, string order_id, decimal refund_fee, ref RefundRecord pr)
        {
            XElement re;
            XDocument return_xml = NewResult(out re);
            try
            {
                Hashtable hashtable = new Hashtable();
                hashtable.Add("orgId", orgId);
                hashtable.Add("reqId", Guid.NewGuid().ToString("N"));
                hashtable.Add("mno", mno);
                // refund_id is sent as the new order number and order_id as the original order;
                // the log tag still uses order_id.
                hashtable.Add("ordNo", refund_id);
                hashtable.Add("origOrderNo", order_id);
                hashtable.Add("amt", refund_fee.ToString("0.00"));
                JObject respData = Post(refund_url, hashtable, order_id, "退款");
                string tranSts = respData["tranSts"]?.ToString();
                // REFUNDING is accepted too, so a refund that is still pending reports SUCCESS to
                // the caller.
                if (tranSts == "SUCCESS" || tranSts == "REFUNDING")
                {
                    if (pr != null)
                    {
                        pr.TransID = respData["uuid"]?.ToString();
                    }
                    // The refund id, not the original order id, is written as order_id in the
                    // result.
                    AddSuccess(re, refund_id, respData["uuid"]?.ToString(), refund_fee, "天阙支付_退款", respData["payType"]?.ToString());
                }
                else
                {
                    return_xml = Fail("退款失败", (respData["bizMsg"] ?? respData["tranSts"])?.ToString());
                }
            }
            catch (Exception ex)
            {
                return_xml = Fail("退款方法内部错误", ex.Message + ex.InnerException?.Message);
            }
            return ToXml(return_xml);
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="money">订单金额（分）</param>
        public XmlDocument Cancel(string order_id, int money)
        {
            XElement re;
            XDocument return_xml = NewResult(out re);
            try
            {
                Hashtable hashtable = new Hashtable();
                hashtable.Add("orgId", orgId);
                hashtable.Add("reqId", Guid.NewGuid().ToString("N"));
                hashtable.Add("mno", mno);
                // The cancel gets its own fresh GUID as order number; the order being cancelled
                // goes in origOrderNo.
                hashtable.Add("ordNo", Guid.NewGuid().ToString("N"));
                hashtable.Add("origOrderNo", order_id);
                JObject respData = Post(cancel_url, hashtable, order_id, "撤销");
                // Reaching this line means Post did not throw, so the cancel is reported as a
                // success without reading tranSts; money is echoed in cents as passed.
                re.Add(new XElement("return_code", "SUCCESS"));
                re.Add(new XElement("MESSAGE", "撤销成功"));
                re.Add(new XElement("order_id", order_id));
                re.Add(new XElement("pay_nd", respData["uuid"]?.ToString() ?? ""));
                re.Add(new XElement("money_type", "CNY"));
                re.Add(new XElement("money", money));
                re.Add(new XElement("pay_info", "天阙支付_撤销"));
            }
            catch (Exception ex)
            {
                return_xml = Fail("撤销失败", ex.Message + ex.InnerException?.Message);
            }
            return ToXml(return_xml);
        }

        /// <summary>
        /// 查询订单；轮询时间隔2秒，次数取LMPollingTimes（默认45），直到不再是PAYING
        /// </summary>
        private JObject Query(string order_id, bool isFor)
        {
            // Without polling, exactly one request is made.
            int times = 1;
            if (isFor)
            {
                string t = ConfigurationManager.AppSettings["LMPollingTimes"];
                // With the default 45, polling makes up to 45 requests with 44 two-second pauses,
                // about 88 seconds plus request time; a non-numeric setting makes Convert.ToInt32
                // throw.
                times = Convert.ToInt32(string.IsNullOrEmpty(t) ? "45" : t);
            }
            JObject respData = null;
            // Post-decrement: times 3 runs the body three times, and the times > 0 check below
            // skips the sleep after the last attempt.
            while (times-- > 0)
            {
                Hashtable hashtable = new Hashtable();
                hashtable.Add("orgId", orgId);
                hashtable.Add("reqId", Guid.NewGuid().ToString("N"));
                hashtable.Add("mno", mno);
                hashtable.Add("ordNo", order_id);
                respData = Post(query_url, hashtable, order_id, "查询");
                // Any status other than PAYING ends the loop, including a missing one.
                if (respData["tranSts"]?.ToString() != "PAYING")
                {
                    break;
                }
                if (times > 0)
                {
                    System.Threading.Thread.Sleep(2000);
                }
            }
            return respData;
        }

        /// <summary>
        /// 组报文、签名、发送、验签，返回业务数据respData；通讯或业务失败时抛出异常
        /// </summary>
        private JObject Post(string path, Hashtable reqData, string order_id, string title)
        {
            // The message object built here is what gets signed and then wrapped with the
            // signature.
            var message = Tools.getJsonParam(reqData);
            string sign = RsaSign(SignString(JObject.FromObject(message)), privateKey);
            // Combines the signature and the message into the JSON body that is posted.
            string body = Tools.fillFullRequestMessage(sign, message);
            NoPaySubmit.Log("TQPay", order_id + "======" + title + "请求报文：" + body);
            string res = Common.HttpHelper.PostText(apiurl.TrimEnd('/') + path, body, "application/json;charset=UTF-8");
            NoPaySubmit.Log("TQPay", order_id + "======" + title + "响应报文：" + res);
            JObject response = JObject.Parse(res);
            // Verification applies the same SignString rules to the whole response, leaving out
            // its own sign field.
            if (!string.IsNullOrEmpty(publicKey) && !RsaVerify(SignString(response), response["sign"]?.ToString(), publicKey))
            {
                throw new Exception("返回数据验签失败");
            }
            // The outer code is the gateway-level result; anything but 0000 becomes an exception
            // with the code and msg.
            if (response["code"]?.ToString() != "0000")
            {
                throw new Exception(response["code"] + ":" + response["msg"]);
            }
            // A missing or non-object respData becomes an empty object, so callers read null
            // statuses instead of hitting a null reference.
            JObject respData = response["respData"] as JObject ?? new JObject();
            // A non-0000 bizCode throws only when no tranSts came back; when a status is present,
            // the caller decides from tranSts and bizMsg.
            if (respData["bizCode"] != null && respData["bizCode"].ToString() != "0000")
            {
                if (respData["tranSts"] == null)
                {
                    throw new Exception(respData["bizCode"] + ":" + respData["bizMsg"]);
                }
            }
            return respData;
        }

        /// <summary>
        /// 待签名串：除sign外的字段按名称排序，k=v以&amp;连接；对象值取其JSON文本
        /// </summary>
        private static string SignString(JObject obj)
        {
            // Empty and null values are dropped and names sorted ordinally, so uppercase comes
            // before lowercase; e.g. {"b":"2","a":"1","c":"","sign":"x"} gives "a=1&b=2".
            return string.Join("&", obj.Properties()
                .Where(p => p.Name != "sign" && p.Value.Type != JTokenType.Null && p.Value.ToString() != "")
                .OrderBy(p => p.Name, StringComparer.Ordinal)
                .Select(p => p.Name + "=" + (p.Value.Type == JTokenType.Object || p.Value.Type == JTokenType.Array ? p.Value.ToString(Newtonsoft.Json.Formatting.None) : p.Value.ToString())));
        }

        private static string RsaSign(string content, string key)
        {
            // The Base64 key is decoded as PKCS#8 private key info, the form PrivateKeyFactory
            // reads.
            AsymmetricKeyParameter priKey = PrivateKeyFactory.CreateKey(Convert.FromBase64String(key));
            // SHA-1 with RSA over the UTF-8 bytes of the string; the signature is returned as
            // Base64.
            ISigner signer = SignerUtilities.GetSigner("SHA1WithRSA");
            signer.Init(true, priKey);
            byte[] data = Encoding.UTF8.GetBytes(content);
            signer.BlockUpdate(data, 0, data.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        private static bool RsaVerify(string content, string sign, string key)
        {
            // A reply without a sign counts as failed verification.
            if (string.IsNullOrEmpty(sign))
                return false;
            // The platform key is decoded as Base64 public key info, the form PublicKeyFactory
            // reads.
            AsymmetricKeyParameter pubKey = PublicKeyFactory.CreateKey(Convert.FromBase64String(key));
            ISigner signer = SignerUtilities.GetSigner("SHA1WithRSA");
            signer.Init(false, pubKey);
            byte[] data = Encoding.UTF8.GetBytes(content);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(Convert.FromBase64String(sign));
        }

        private void AddSuccess(XElement re, string order_id, string pay_nd, decimal money, string pay_info, string payType)
        {
            re.Add(new XElement("return_code", "SUCCESS"));
            re.Add(new XElement("MESSAGE", ""));
            re.Add(new XElement("order_id", order_id));
            re.Add(new XElement("pay_nd", pay_nd ?? ""));
            re.Add(new XElement("money_type", "CNY"));
            // Yuan to cents, e.g. 12.50 becomes 1250; Convert.ToInt32 rounds any fraction of a
            // cent to the nearest even value, so 1234.5 becomes 1234.
            re.Add(new XElement("money", Convert.ToInt32(money * 100)));
            re.Add(new XElement("pay_info", pay_info));
            re.Add(new XElement("payment", GetPayment(payType)));
        }

        /// <summary>
        /// Maps gateway channel codes to display labels; an unknown or null code gives an empty
        /// channel name.
        /// </summary>
        private string GetPayment(string payType)
        {
            string payment;
            switch (payType)
            {
                case "WECHAT":
                    payment = "微信";
                    break;
                case "ALIPAY":
                    payment = "支付宝";
                    break;
                case "UNIONPAY":
                    payment = "银联";
                    break;
                default:
                    payment = "";
                    break;
            }
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "天阙" + payment;
            }
            else if (isacronym == "1")
            {
                return payment;
            }
            else if (isacronym == "2")
            {
                return "天阙支付";
            }
            // Any other setting is used word for word as the label.
            return isacronym;
        }

        private static XDocument NewResult(out XElement re)
        {
            // HEAD stays empty in success documents; Fail instead fills HEAD with TYPE, CODE,
            // TITLE and MESSAGE and leaves BODY empty.
            var return_xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            re = new XElement("RETURN_DATA");
            return_xml.Root.Add(new XElement("BODY", re));
            return return_xml;
        }

        private static XDocument Fail(string title, string message)
        {
            // Each failure is logged before the document is built.
            NoPaySubmit.Log("TQPay", title + "：" + message);
            return new XDocument(new XElement("WU_ROOT",
                new XElement("HEAD",
                    new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                    new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                    new XElement("TYPE", "REMOTEACCESS"),
                    new XElement("CODE", "200"),
                    new XElement("TITLE", title),
                    new XElement("MESSAGE", message)),
                new XElement("BODY")));
        }

        private static XmlDocument ToXml(XDocument xdoc)
        {
            XmlDocument doc = new XmlDocument();
            // Goes through text because XDocument and XmlDocument are separate XML APIs.
            doc.LoadXml(xdoc.ToString());
            return doc;
        }
    }
}
