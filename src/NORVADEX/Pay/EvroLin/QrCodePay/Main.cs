/*
 * Runs barcode payment, order query, full refund and cancellation against one gateway whose URL
 * and default merchant come from an encrypted settings file. Each public method builds a parameter
 * dictionary and hands it to Send, which adds the shared fields, signs, posts XML, checks the
 * reply's signature with the same merchant key and returns the reply fields as a Hashtable. GetMer
 * picks the merchant per cash register from MerList, falling back to the configured merid and key.
 * Every public method catches exceptions and reports them as return_code EXCEPTION inside the
 * WU_ROOT/BODY/RETURN_DATA text built by BuildResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.Comm.goods;

namespace NORVADEX.Pay.EvroLin.QrCodePay
{
    /// <summary>
    /// 二维码支付（威富通网关，MD5密钥签名）主程序，返回WU_ROOT报文文本
    /// </summary>
    public class Main
    {
        /// <summary>
        /// Set once in the constructor; GetMer and Send read it on every call.
        /// </summary>
        private Entities.Config config { get; set; }

        /// <param name="filename">加密配置：url、merid、key、password、MerList（按收银机区分商户的JSON数组）</param>
        public Main(string filename)
        {
            // The file is decrypted with this machine's MAC address as the key. Unlike the public
            // methods, the constructor catches nothing, so a decryption error or the check below
            // reaches the caller.
            XElement xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            // A missing element gives null through ?. and fails IsNullOrEmpty just like a blank
            // one. Only url, merid and key are required; password and MerList may be absent.
            if (xe == null || string.IsNullOrEmpty(xe.Element("url")?.Value.Trim()) || string.IsNullOrEmpty(xe.Element("merid")?.Value.Trim())
                || string.IsNullOrEmpty(xe.Element("key")?.Value.Trim()))
            {
                throw new Exception("当前配置文件参数不齐全！");
            }
            // A blank or missing MerList gives an empty list, so every device falls back to the
            // default merchant; malformed JSON throws from DeserializeObject.
            string merList = xe.Element("MerList")?.Value.Trim();
            config = new Entities.Config
            {
                url = xe.Element("url").Value.Trim(),
                merid = xe.Element("merid").Value.Trim(),
                key = xe.Element("key").Value.Trim(),
                password = xe.Element("password")?.Value.Trim(),
                MerList = string.IsNullOrEmpty(merList) ? new List<Entities.MerInfo>() : JsonConvert.DeserializeObject<List<Entities.MerInfo>>(merList)
            };
        }

        /// <summary>
        /// 付款码支付
        /// </summary>
        /// <param name="money">金额（分）</param>
        /// <param name="ip">终端IP，空时取127.0.0.1</param>
        /// <param name="deviceId">收银机号，MerList中有对应商户时使用该商户</param>
        public string Pay(string orderId, string authType, string subject, int money, string authCode, string ip, string deviceId)
        {
            try
            {
                // The same merchant is reused for the polling queries and the reversal below, so
                // they are signed with the key used for the payment.
                Entities.MerInfo mer = GetMer(deviceId);
                Hashtable t = Send(mer, new Dictionary<string, string>
                {
                    { "service", "unified.trade.micropay" },
                    { "out_trade_no", orderId },
                    { "body", subject },
                    { "total_fee", money.ToString() },
                    { "mch_create_ip", string.IsNullOrEmpty(ip) ? "127.0.0.1" : ip },
                    { "auth_code", authCode },
                    { "device_info", deviceId }
                }, orderId);
                // status is the communication level and result_code the business level; both "0"
                // means the payment completed at once.
                if (t["status"]?.ToString() == "0" && t["result_code"]?.ToString() == "0")
                {
                    return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "SUCCESS", return_msg = "", order_id = orderId, pay_nd = t["transaction_id"]?.ToString(), payment = GetPayment(t["trade_type"]?.ToString(), authType) });
                }
                // Pending case. Example: status "0", result_code "1" and no need_query gives
                // polling, as does need_query "Y" at any status; status "1" without need_query
                // falls through to the failure below.
                if (t["need_query"]?.ToString() == "Y" || (t["status"]?.ToString() == "0" && t["need_query"] == null))
                {
                    //用户支付中，轮询查询
                    string times = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                    // A blank LMPollingTimes gives 30. A non-numeric value throws here, reaching
                    // the catch and returning EXCEPTION without any reversal.
                    int n = Convert.ToInt32(string.IsNullOrEmpty(times) ? "30" : times);
                    // The pause comes before each query, so the first query runs 2 s after the pay
                    // reply; 30 rounds wait about 60 s plus request time. A count of 0 goes
                    // straight to the reversal.
                    while (n-- > 0)
                    {
                        System.Threading.Thread.Sleep(2000);
                        Hashtable q = Query(mer, orderId);
                        // A missing trade_state gives null, which is neither USERPAYING nor NOTPAY
                        // and so ends polling as a failure.
                        string state = q["trade_state"]?.ToString();
                        if (state == "SUCCESS")
                            return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "SUCCESS", return_msg = "", order_id = orderId, pay_nd = q["transaction_id"]?.ToString(), payment = GetPayment(q["trade_type"]?.ToString(), authType) });
                        if (state != "USERPAYING" && state != "NOTPAY")
                            return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "FAIL", return_msg = ErrMsg(q), order_id = orderId });
                    }
                    //超时未支付，撤销订单
                    Reverse(mer, orderId);
                    // The reversal's reply is not inspected; this text is returned whatever it
                    // says, while an exception from Reverse goes to the catch instead.
                    return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "FAIL", return_msg = "用户支付超时，订单已撤销", order_id = orderId });
                }
                return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "FAIL", return_msg = ErrMsg(t), order_id = orderId });
            }
            catch (Exception ex)
            {
                // Covers communication errors, failed signature checks and config parsing, with
                // the exception text as MESSAGE.
                return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "EXCEPTION", return_msg = ex.Message, order_id = orderId });
            }
        }

        /// <summary>
        /// 订单查询
        /// </summary>
        public string Serch(string orderId, string payNd, ref PayRecord.QueryRecord pr)
        {
            try
            {
                // GetMer(null) skips MerList, so the query is always signed as the default
                // merchant.
                Hashtable t = Query(GetMer(null), orderId);
                if (t["trade_state"]?.ToString() == "SUCCESS")
                {
                    string transId = t["transaction_id"]?.ToString();
                    // pr may be null; only TransID is written, and only on success.
                    if (pr != null)
                        pr.TransID = transId;
                    return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "SUCCESS", return_msg = "", order_id = orderId, pay_nd = transId, payment = GetPayment(t["trade_type"]?.ToString(), "") });
                }
                // Reported as USER_PAYING, not the gateway's USERPAYING spelling.
                if (t["trade_state"]?.ToString() == "USERPAYING")
                    return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "USER_PAYING", return_msg = "用户支付中", order_id = orderId });
                return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "FAIL", return_msg = ErrMsg(t), order_id = orderId });
            }
            catch (Exception ex)
            {
                return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "EXCEPTION", return_msg = ex.Message, order_id = orderId });
            }
        }

        /// <summary>
        /// 全额退款
        /// </summary>
        /// <param name="money">原支付金额（分）</param>
        public string Refund(string refundId, string orderId, string payNd, int money, string deviceId)
        {
            try
            {
                Entities.MerInfo mer = GetMer(deviceId);
                // Full refund: refund_fee equals total_fee, e.g. money 1250 sends "1250" for both.
                // The merchant id doubles as operator id.
                var dic = new Dictionary<string, string>
                {
                    { "service", "unified.trade.refund" },
                    { "out_trade_no", orderId },
                    { "transaction_id", payNd },
                    { "out_refund_no", refundId },
                    { "total_fee", money.ToString() },
                    { "refund_fee", money.ToString() },
                    { "op_user_id", mer.MerId }
                };
                Hashtable t = Send(mer, dic, orderId);
                // pay_nd holds the gateway refund_id, or the caller's payNd when the reply has
                // none.
                if (t["status"]?.ToString() == "0" && t["result_code"]?.ToString() == "0")
                    return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "SUCCESS", return_msg = "退款成功", order_id = orderId, pay_nd = t["refund_id"]?.ToString() ?? payNd });
                return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "FAIL", return_msg = ErrMsg(t), order_id = orderId });
            }
            catch (Exception ex)
            {
                return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "EXCEPTION", return_msg = ex.Message, order_id = orderId });
            }
        }

        /// <summary>
        /// 撤销
        /// </summary>
        public string Cancel(string orderId, string payNd, string deviceId)
        {
            try
            {
                // Success echoes the caller's payNd, since the reversal reply is not read for an
                // id.
                Hashtable t = Reverse(GetMer(deviceId), orderId);
                if (t["status"]?.ToString() == "0" && t["result_code"]?.ToString() == "0")
                    return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "SUCCESS", return_msg = "撤销成功", order_id = orderId, pay_nd = payNd });
                return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "FAIL", return_msg = ErrMsg(t), order_id = orderId });
            }
            catch (Exception ex)
            {
                return BuildResult(new Entities.ResultInfo { company = "二维码支付", return_code = "EXCEPTION", return_msg = ex.Message, order_id = orderId });
            }
        }

        /// <summary>
        /// Query and Reverse send only the service name and order number; Send adds the merchant,
        /// version and nonce.
        /// </summary>
        private Hashtable Query(Entities.MerInfo mer, string orderId)
        {
            return Send(mer, new Dictionary<string, string> { { "service", "unified.trade.query" }, { "out_trade_no", orderId } }, orderId);
        }

        private Hashtable Reverse(Entities.MerInfo mer, string orderId)
        {
            return Send(mer, new Dictionary<string, string> { { "service", "unified.micropay.reverse" }, { "out_trade_no", orderId } }, orderId);
        }

        /// <summary>
        /// 收银机对应的商户，没有时用配置的商户
        /// </summary>
        private Entities.MerInfo GetMer(string deviceId)
        {
            // The first MerList entry with the same DeviceId wins; a blank deviceId never matches.
            var mer = string.IsNullOrEmpty(deviceId) ? null : config.MerList?.FirstOrDefault(x => x.DeviceId == deviceId);
            // The fallback keeps the given DeviceId but takes merid, key and password from the
            // config.
            return mer ?? new Entities.MerInfo { DeviceId = deviceId, MerId = config.merid, Key = config.key, PassWord = config.password };
        }

        /// <summary>
        /// 签名、发送、验签；通讯失败或验签失败时抛出异常
        /// </summary>
        private Hashtable Send(Entities.MerInfo mer, Dictionary<string, string> param, string orderId)
        {
            // Order matters: createSign runs only after every parameter, including the shared
            // mch_id, version and nonce_str, has been set.
            RequestHandler req = new RequestHandler(null);
            req.setGateUrl(config.url);
            req.setKey(mer.Key);
            foreach (var p in param)
                req.setParameter(p.Key, p.Value);
            req.setParameter("mch_id", mer.MerId);
            req.setParameter("version", "2.0");
            // A fresh nonce per request, so polling queries with identical fields still differ.
            req.setParameter("nonce_str", SwiftPass.Utils.random());
            req.createSign();
            string data = SwiftPass.Utils.toXml(req.getAllParameters());
            // Request and reply are logged with the order number in front.
            NoPay.Submit.Log("QrCodePay", orderId + "======请求报文：" + data);
            PayHttpClient http = new PayHttpClient();
            http.setReqContent(new Dictionary<string, string> { { "url", req.getGateUrl() }, { "data", data } });
            // A failed call throws with the HTTP code and error text; the public methods turn it
            // into EXCEPTION.
            if (!http.call())
            {
                throw new Exception("错误代码：" + http.getResponseCode() + ",错误信息：" + http.getErrInfo());
            }
            NoPay.Submit.Log("QrCodePay", orderId + "======响应报文：" + http.getResContent());
            ClientResponseHandler res = new ClientResponseHandler();
            res.setContent(http.getResContent());
            res.setKey(mer.Key);
            // The reply is checked with the same merchant key as the request; on failure the
            // gateway's message or err_msg goes into the exception.
            if (!res.isTenpaySign())
            {
                throw new Exception("验签失败：" + (res.getAllParameters()["message"] ?? res.getAllParameters()["err_msg"]));
            }
            // Callers index by field name; Hashtable returns null for a missing key, which the ?.
            // calls rely on.
            return res.getAllParameters();
        }

        private static string ErrMsg(Hashtable t)
        {
            // First non-null of err_msg, message, trade_state_desc, trade_state; null when none
            // exist, which BuildResult writes as an empty MESSAGE.
            return (t["err_msg"] ?? t["message"] ?? t["trade_state_desc"] ?? t["trade_state"])?.ToString();
        }

        private static string GetPayment(string tradeType, string authType)
        {
            // Matching is by substring in this order, so the first match wins. Without a match,
            // authType "001" or "002" decides, otherwise the payment is empty.
            tradeType = tradeType ?? "";
            if (tradeType.Contains("weixin")) return "微信";
            if (tradeType.Contains("alipay")) return "支付宝";
            if (tradeType.Contains("unionpay")) return "银联";
            if (tradeType.Contains("jdpay")) return "京东";
            if (tradeType.Contains("qq")) return "QQ钱包";
            return authType == "001" ? "微信" : authType == "002" ? "支付宝" : "";
        }

        /// <summary>
        /// 组装返回值
        /// </summary>
        private static string BuildResult(Entities.ResultInfo result)
        {
            // All six RETURN_DATA elements are written even when empty, since null fields become
            // "". XElement escapes the text.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"></HEAD></WU_ROOT>");
            doc.Root.Add(new XElement("BODY", new XElement("RETURN_DATA",
                new XElement("company", result.company ?? ""),
                new XElement("payment", result.payment ?? ""),
                new XElement("pay_nd", result.pay_nd ?? ""),
                new XElement("return_code", result.return_code ?? ""),
                new XElement("MESSAGE", result.return_msg ?? ""),
                new XElement("order_id", result.order_id ?? ""))));
            // Returned as one line with no indentation.
            return doc.ToString(SaveOptions.DisableFormatting);
        }
    }
}
