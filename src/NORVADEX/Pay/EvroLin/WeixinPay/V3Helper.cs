/*
 * Sends signed XML requests for card payment, order query, refund, reversal and face-payment
 * credentials, and turns each reply into an XmlDocument for the caller. Each public operation
 * fills a SortedDictionary with its own fields and passes it to Remote. Remote adds the account
 * fields from config, a nonce and an MD5 signature, posts the XML and returns the raw reply text.
 * Result then parses and checks that reply, and either builds a REMOTEACCESS error document or
 * lets the operation's lambda write mapped fields into BODY/RETURN_DATA. The only instance state
 * is the config loaded at construction, but Remote also overwrites process-wide
 * ServicePointManager settings on every call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.WeixinPay
{
    /*
     * 微信支付（按账户配置文件，WxPayConfig）
     * 被扫支付 pay/micropay、查询 pay/orderquery、退款 secapi/pay/refund、撤销 secapi/pay/reverse，
     * 主机由 WxHelper.Doublelive 选择；刷脸凭证 face/get_wxpayface_authinfo，主机为 WxHelper.facename。
     * 签名：参数按名排序 key=value&...&key=ssl_key 取MD5大写。
     */
    public sealed class V3Helper
    {
        /// <summary>
        /// Account settings read by every request: APPID, MCHID, the optional sub ids, the signing
        /// KEY, the IP and the client certificate path and password.
        /// </summary>
        private readonly WxPayConfig config;

        /// <summary>
        /// The settings are loaded once, from filename. An instance therefore always signs and
        /// sends for that one account.
        /// </summary>
        public V3Helper(string filename)
        {
            config = new WxPayConfig(filename);
        }

        /// <summary>
        /// 刷卡支付
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Only the trade fields are set here, because Remote adds appid, mch_id, the sub ids,
            // nonce_str and sign. money is an int, so ToXml writes total_fee as plain text rather
            // than CDATA. An empty config.IP is sent as 127.0.0.1.
            var data = new SortedDictionary<string, object>
            {
                { "device_info", rec_device },
                { "body", subject },
                { "out_trade_no", order_id },
                { "total_fee", money },
                { "fee_type", "CNY" },
                { "spbill_create_ip", string.IsNullOrEmpty(config.IP) ? "127.0.0.1" : config.IP },
                { "auth_code", auth_code }
            };
            // Result calls this lambda only when the reply parsed, its return_code is SUCCESS and
            // any sign it carries matched. From there, result_code alone separates a paid order
            // from a failed one.
            return Result(Remote(Host(WxHelper.Doublelive(config)), "pay/micropay", data), (ele, body) =>
            {
                if (ele.Element("result_code")?.Value == "SUCCESS")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", ele.Element("transaction_id")?.Value));
                    body.Add(new XElement("money_type", "CNY"));
                    // The amount echoed is the total_fee string from the reply, not the money
                    // argument.
                    body.Add(new XElement("money", ele.Element("total_fee")?.Value));
                    body.Add(new XElement("pay_info", "微信支付"));
                }
                else
                {
                    string err = ele.Element("err_code")?.Value;
                    // 支付结果未知（用户支付中、系统错误）时由收银端继续查询
                    body.Add(new XElement("return_code", err == "SYSTEMERROR" || err == "BANKERROR" ? "USER_PAYING" : ErrCode(err)));
                    body.Add(new XElement("MESSAGE", ele.Element("err_code_des")?.Value));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", ""));
                }
            });
        }

        /// <summary>
        /// 查询订单
        /// </summary>
        public XmlDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_man, ref PayRecord.QueryRecord pr)
        {
            var data = new SortedDictionary<string, object>();
            // Exactly one key is sent. transaction_id is used when pay_nd is non-empty; otherwise,
            // including when pay_nd is null, out_trade_no is used.
            if (!string.IsNullOrEmpty(pay_nd))
            {
                data.Add("transaction_id", pay_nd);
            }
            else
            {
                data.Add("out_trade_no", order_id);
            }
            return Result(Remote(Host(WxHelper.Doublelive(config)), "pay/orderquery", data), (ele, body) =>
            {
                string state = ele.Element("trade_state")?.Value;
                // result_code is tested before trade_state, so a failed query maps to
                // ORDER_NOTEXIST or SYSTEM_ERROR whatever trade_state says. Traced: NOTPAY gives
                // USER_PAYING, REVOKED gives ORDER_REVERSED, PAYERROR gives ORDER_CLOSED, and a
                // missing or unlisted state gives SYSTEM_ERROR.
                if (ele.Element("result_code")?.Value != "SUCCESS")
                {
                    body.Add(new XElement("return_code", ele.Element("err_code")?.Value == "ORDERNOTEXIST" ? "ORDER_NOTEXIST" : "SYSTEM_ERROR"));
                }
                else if (state == "SUCCESS")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                }
                else if (state == "USERPAYING" || state == "NOTPAY")
                {
                    body.Add(new XElement("return_code", "USER_PAYING"));
                }
                else if (state == "REFUND" || state == "REVOKED")
                {
                    body.Add(new XElement("return_code", "ORDER_REVERSED"));
                }
                else if (state == "CLOSED" || state == "PAYERROR")
                {
                    body.Add(new XElement("return_code", "ORDER_CLOSED"));
                }
                else
                {
                    body.Add(new XElement("return_code", "SYSTEM_ERROR"));
                }
                // MESSAGE takes the first element present: err_code_des, then trade_state_desc,
                // then an empty string.
                body.Add(new XElement("MESSAGE", ele.Element("err_code_des")?.Value ?? ele.Element("trade_state_desc")?.Value ?? ""));
                body.Add(new XElement("order_id", order_id));
                // When the reply has no transaction_id, the caller's own pay_nd is echoed back,
                // and that may be empty.
                body.Add(new XElement("pay_nd", ele.Element("transaction_id")?.Value ?? pay_nd));
                // The amount fields are written only for a paid order, so callers must not expect
                // money on other return codes.
                if (state == "SUCCESS")
                {
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", ele.Element("total_fee")?.Value));
                    body.Add(new XElement("pay_info", "微信支付"));
                }
            });
        }

        /// <summary>
        /// 申请退款（需证书）
        /// </summary>
        public XmlDocument Refund(string auth_type, string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man, string reason, ref PayRecord.RefundRecord pr)
        {
            // op_user_id falls back to the merchant id when rec_man is empty, and a null reason is
            // sent as an empty string. The secapi/ path makes Remote attach the client
            // certificate.
            var data = new SortedDictionary<string, object>
            {
                { "out_refund_no", refund_id },
                { "total_fee", money },
                { "refund_fee", refund_fee },
                { "refund_fee_type", "CNY" },
                { "op_user_id", string.IsNullOrEmpty(rec_man) ? config.MCHID : rec_man },
                { "refund_desc", reason ?? "" }
            };
            if (!string.IsNullOrEmpty(pay_nd))
            {
                data.Add("transaction_id", pay_nd);
            }
            else
            {
                data.Add("out_trade_no", order_id);
            }
            return Result(Remote(Host(WxHelper.Doublelive(config)), "secapi/pay/refund", data), (ele, body) =>
            {
                if (ele.Element("result_code")?.Value == "SUCCESS")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", "退款成功"));
                    // pay_nd carries the refund_id from the reply, or the caller's refund_id when
                    // the reply has none.
                    body.Add(new XElement("pay_nd", ele.Element("refund_id")?.Value ?? refund_id));
                    body.Add(new XElement("money_type", "CNY"));
                    // money echoes the total passed in, while refund_fee is taken from the reply.
                    body.Add(new XElement("money", money));
                    body.Add(new XElement("refund_fee", ele.Element("refund_fee")?.Value));
                    body.Add(new XElement("refund_info", ""));
                }
                else
                {
                    body.Add(new XElement("return_code", ErrCode(ele.Element("err_code")?.Value)));
                    body.Add(new XElement("MESSAGE", ele.Element("err_code_des")?.Value));
                }
            });
        }

        /// <summary>
        /// 撤销订单（需证书）；微信返回 recall=Y 时重试，最多三次
        /// </summary>
        public XmlDocument CancelOrder(string order_id, string rec_organ, string rec_device, string rec_man, int count)
        {
            var data = new SortedDictionary<string, object> { { "out_trade_no", order_id } };
            // Remote is called directly rather than through Result, so the raw reply can be
            // checked for recall before any output is built. Each attempt gets a new dictionary,
            // nonce and signature.
            string result = Remote(Host(WxHelper.Doublelive(config)), "secapi/pay/reverse", data);
            XElement resp = Parse(result);
            // A retry needs a reachable reply with return_code SUCCESS, a result_code other than
            // SUCCESS, recall=Y and count below 3. Traced from count 0: the attempts at counts 0,
            // 1 and 2 retry, so at most four requests are sent, and the attempt at count 3 is
            // reported whatever it says.
            if (resp != null && resp.Element("return_code")?.Value == "SUCCESS" && resp.Element("result_code")?.Value != "SUCCESS"
                && resp.Element("recall")?.Value == "Y" && count < 3)
            {
                // The retry follows at once, with no delay. The document built by the deepest call
                // is returned unchanged.
                return CancelOrder(order_id, rec_organ, rec_device, rec_man, count + 1);
            }
            // This is reached whenever no retry applies, for example when recall=Y comes at count
            // 3. Its error is then mapped through ErrCode.
            return Result(result, (ele, body) =>
            {
                if (ele.Element("result_code")?.Value == "SUCCESS")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", "撤销成功"));
                    body.Add(new XElement("order_id", order_id));
                }
                else
                {
                    body.Add(new XElement("return_code", ErrCode(ele.Element("err_code")?.Value)));
                    body.Add(new XElement("MESSAGE", ele.Element("err_code_des")?.Value));
                    body.Add(new XElement("order_id", order_id));
                }
            });
        }

        /// <summary>
        /// 获取刷脸支付SDK调用凭证
        /// </summary>
        public XmlDocument GetWxPayFaceAuthinfo(string store_id, string store_name, string device_id, string rawdata)
        {
            // "now" is the UTC time in whole seconds since 1970-01-01, truncated by the long cast;
            // for example, 90.7 elapsed seconds gives "90". sign_type is sent as an ordinary field
            // and is therefore covered by the signature too.
            var data = new SortedDictionary<string, object>
            {
                { "store_id", store_id },
                { "store_name", store_name },
                { "device_id", device_id },
                { "rawdata", rawdata },
                { "now", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString() },
                { "version", "1" },
                { "sign_type", "MD5" }
            };
            // This request uses a separate host. Its path has no secapi/ prefix, so no client
            // certificate is attached.
            return Result(Remote(Host(WxHelper.facename), "face/get_wxpayface_authinfo", data), (ele, body) =>
            {
                // SUCCESS is written whenever Result reaches this lambda; the reply's result_code
                // is not inspected. The config's account ids are added so the caller receives them
                // together with authinfo.
                body.Add(new XElement("return_code", "SUCCESS"));
                body.Add(new XElement("MESSAGE", ele.Element("return_msg")?.Value ?? ""));
                body.Add(new XElement("authinfo", ele.Element("authinfo")?.Value));
                body.Add(new XElement("expires_in", ele.Element("expires_in")?.Value));
                body.Add(new XElement("appid", config.APPID));
                body.Add(new XElement("mch_id", config.MCHID));
                body.Add(new XElement("sub_appid", config.SubAPPID));
                body.Add(new XElement("sub_mch_id", config.SubMCHID));
            });
        }

        /// <summary>
        /// 主机名前加 https://；配置中已带协议时原样使用
        /// </summary>
        private static string Host(string host)
        {
            return (host.Contains("://") ? host : "https://" + host).TrimEnd('/') + "/";
        }

        private static string ErrCode(string err_code)
        {
            // Several provider codes collapse into one caller code. LACK_PARAMS becomes
            // PARAM_ERROR, all three auth-code codes become AUTH_CODE_ERROR, and null or any
            // unlisted code becomes SYSTEM_ERROR.
            switch (err_code)
            {
                case "PARAM_ERROR":
                case "LACK_PARAMS": return "PARAM_ERROR";
                case "SIGNERROR": return "SIGN_ERROR";
                case "NOAUTH": return "NO_AUTH";
                case "ORDERPAID": return "ORDER_PAID";
                case "AUTHCODEEXPIRE":
                case "AUTH_CODE_ERROR":
                case "AUTH_CODE_INVALID": return "AUTH_CODE_ERROR";
                case "NOTENOUGH": return "INSUFFICIENT_BALANCE";
                case "ORDERCLOSED": return "ORDER_CLOSED";
                case "ORDERREVERSED": return "ORDER_REVERSED";
                case "ORDERNOTEXIST": return "ORDER_NOTEXIST";
                case "USERPAYING": return "USER_PAYING";
                default: return "SYSTEM_ERROR";
            }
        }

        private static XElement Parse(string xml)
        {
            // The text is loaded into SafeXmlDocument and then re-parsed from its OuterXml into an
            // XElement. Any exception, for malformed, empty or null text, gives null, which Result
            // reports as a format error and CancelOrder treats as no retry.
            try
            {
                var doc = new SafeXmlDocument();
                doc.LoadXml(xml);
                return XElement.Parse(doc.OuterXml);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 通信失败、验签失败时返回远程错误；否则由 fill 填写 RETURN_DATA
        /// </summary>
        private XmlDocument Result(string result, Action<XElement, XElement> fill)
        {
            XElement ele = Parse(result);
            XDocument doc;
            string error = null;
            // The checks run in order: parse failure, then return_code, then signature. Only the
            // first error found is reported.
            if (ele == null)
            {
                error = "应答格式错误";
            }
            else if (ele.Element("return_code")?.Value != "SUCCESS")
            {
                error = ele.Element("return_msg")?.Value;
            }
            else if (ele.Element("sign") != null && ele.Element("sign").Value != MakeSign(ele.Elements().ToDictionary(e => e.Name.LocalName, e => (object)e.Value)))
            {
                error = "应答签名验证失败";
            }
            if (error != null)
            {
                // The error document has a HEAD with TYPE REMOTEACCESS and CODE 200, and an empty
                // BODY. The raw reply is appended to the log entry so the cause can be traced.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE></MESSAGE></HEAD><BODY /></WU_ROOT>");
                doc.Root.Element("HEAD").Element("MESSAGE").Value = error;
                Log.Error2("MicroPay-WeixinPayV3", doc.ToString() + result);
            }
            else
            {
                // On success, HEAD stays empty and only BODY/RETURN_DATA carries data, filled by
                // the operation's lambda.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                XElement body = new XElement("RETURN_DATA");
                doc.Root.Add(new XElement("BODY", body));
                fill(ele, body);
            }
            // The XDocument is round-tripped through its string form because callers receive the
            // XmlDocument API.
            XmlDocument retDoc = new XmlDocument();
            retDoc.LoadXml(doc.ToString());
            return retDoc;
        }

        private string MakeSign(IDictionary<string, object> values)
        {
            // Entries named sign, null values and empty values are skipped, and the rest are
            // ordered with the ordinal comparer, whatever order the dictionary holds them in.
            // Traced: {b=2, a=1, c=""} gives "a=1&b=2&key=" followed by config.KEY.
            string str = string.Join("&", values.Where(p => p.Key != "sign" && p.Value != null && p.Value.ToString() != "")
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + "&key=" + config.KEY;
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // The MD5 runs over the UTF-8 bytes, and each byte becomes two uppercase hex
                // digits, giving 32 characters.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(str)).Select(b => b.ToString("X2")));
            }
        }

        private static string ToXml(SortedDictionary<string, object> values)
        {
            // Int values are written as text, and every other value is wrapped in CDATA so markup
            // characters need no escaping. A null value would throw at ToString, which is why
            // Remote replaces nulls before calling this.
            var xml = new XElement("xml");
            foreach (var pair in values)
            {
                xml.Add(pair.Value is int ? new XElement(pair.Key, pair.Value) : new XElement(pair.Key, new XCData(pair.Value.ToString())));
            }
            return xml.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// 补齐公共参数、签名并提交；通信失败时返回 return_code=FAIL 的应答
        /// </summary>
        private string Remote(string host, string address, SortedDictionary<string, object> data)
        {
            // These keys are written into the caller's dictionary and overwrite any values already
            // there. The sub ids are added only when they are configured.
            data["appid"] = config.APPID;
            data["mch_id"] = config.MCHID;
            if (!string.IsNullOrEmpty(config.SubAPPID))
            {
                data["sub_appid"] = config.SubAPPID;
            }
            if (!string.IsNullOrEmpty(config.SubMCHID))
            {
                data["sub_mch_id"] = config.SubMCHID;
            }
            // The nonce is a new Guid in "N" format, 32 hex digits, for every request.
            data["nonce_str"] = Guid.NewGuid().ToString("N");
            // The null keys are copied to a list first, because assigning while enumerating the
            // dictionary would throw. Replaced nulls are then left out of the signature but are
            // still sent as empty elements.
            foreach (var key in data.Where(p => p.Value == null).Select(p => p.Key).ToList())
            {
                data[key] = "";
            }
            // The signature must be computed after every other field is in place; a field added
            // later would not be covered by it.
            data["sign"] = MakeSign(data);
            string request = ToXml(data);
            Log.Info("WeixinPayV3", host + address + " request:" + request, config);
            try
            {
                // These are process-wide settings, reset on every call, so they also apply to
                // other HTTPS traffic in the process.
                ServicePointManager.DefaultConnectionLimit = 200;
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                HttpWebRequest http = (HttpWebRequest)WebRequest.Create(host + address);
                // TimeOut is read in seconds. When it is missing or not an integer, 10 is kept,
                // giving a 10000 ms timeout.
                int timeout = 10;
                try
                {
                    timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                http.Timeout = timeout * 1000;
                http.Method = "POST";
                http.ContentType = "text/xml";
                // Only the refund and reversal paths carry a client certificate. A relative path
                // is resolved against the application base directory. A missing file is logged and
                // the request is still sent, without a certificate.
                if (address.StartsWith("secapi/"))
                {
                    string cert = Path.IsPathRooted(config.SSLCERT_PATH) ? config.SSLCERT_PATH : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config.SSLCERT_PATH);
                    if (File.Exists(cert))
                    {
                        http.ClientCertificates.Add(Common.DataCache.GetCertificate(cert, config.SSLCERT_PASSWORD, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet));
                    }
                    else
                    {
                        Log.Error2("WeixinPayV3", "证书文件不存在：" + cert);
                    }
                }
                byte[] bytes = Encoding.UTF8.GetBytes(request);
                http.ContentLength = bytes.Length;
                using (Stream stream = http.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    // The reply is trimmed so that surrounding whitespace does not reach Parse.
                    string result = reader.ReadToEnd().Trim();
                    Log.Info("WeixinPayV3", host + address + " response:" + result, config);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Error2("WeixinPayV3", host + address + " 远程服务器无响应：" + ex.Message);
                // Every exception, including a WebException for a non-success HTTP status, becomes
                // a synthetic reply with return_code FAIL. Result then reports it as a
                // REMOTEACCESS error carrying this message.
                return new XElement("xml", new XElement("return_code", "FAIL"), new XElement("return_msg", "远程服务器无响应" + ex.Message)).ToString();
            }
        }

        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // The server certificate is accepted only when the TLS layer reports no policy errors
            // at all.
            return errors == SslPolicyErrors.None;
        }
    }
}
