/*
 * Sends payment-code payments, trade queries, refunds and revocations to a card-acquiring gateway,
 * and turns each JSON reply into the XML result document that the public methods return. The
 * constructor loads the URL, keys, merchant number and terminal number from an encrypted config
 * file, and a CodeRelation entry can replace them for one store. Each public method builds a
 * req_data dictionary and hands it to Post, which wraps, signs, sends and logs it. The reply is
 * then mapped through Success or Error. Pay moves on to Inquire with polling when the gateway says
 * the trade still needs a query. The public methods return failures as error documents instead of
 * throwing; only the constructor throws.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using NORVADEX.Pay.EvroLin.NORRIVELPay.Model;

namespace NORVADEX.Pay.EvroLin.NORRIVELPay
{
    /// <summary>
    /// 开放平台 v3 收单(付款码支付、交易查询、退款、撤销)。请求体 {"req_time","version":"3.0","req_data":{…}},
    /// 请求头 Authorization: LKLAPI-SHA256withRSA appid,serial_no,timestamp,nonce_str,signature,
    /// signature = Base64(SHA256withRSA(appid\nserial_no\ntimestamp\nnonce_str\n请求体\n)), 私钥为配置 privateKey(PKCS#8 Base64)。
    /// 应答 code 为 BBS00000 时成功。金额单位为分。
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Base address with trailing slashes trimmed, so Post can append paths that begin with
        /// '/'.
        /// </summary>
        private string url { get; set; }
        /// <summary>
        /// Used in both the signed text and the Authorization header; a store's CodeRelation entry
        /// may replace it.
        /// </summary>
        private string appId { get; set; }
        /// <summary>
        /// Sent next to appId in the signed text and in the Authorization header.
        /// </summary>
        private string serial_no { get; set; }
        /// <summary>
        /// Base64 private key text, decoded and parsed again on every Post call.
        /// </summary>
        private string privateKey { get; set; }
        /// <summary>
        /// Sent in every req_data; a matching CodeRelation entry replaces it even when that entry
        /// leaves it empty.
        /// </summary>
        private string merchant_no { get; set; }
        private string term_no { get; set; }

        /// <summary>
        /// rec_organ selects the store entry in CodeRelation, and filename is the encrypted config.
        /// Any failure, including an unknown store, is rethrown as one exception that joins the
        /// messages.
        /// </summary>
        public Submit(string rec_organ, string filename)
        {
            try
            {
                // The decryption key is this machine's MAC address. If DecryptFile returns null,
                // every field stays null and no error is raised here.
                XElement config = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (config != null)
                {
                    // TrimEnd('/') turns "host/" into "host", so url + "/api/v3/..." has exactly
                    // one slash.
                    url = config.Element("url")?.Value.Trim().TrimEnd('/');
                    appId = config.Element("appId")?.Value.Trim();
                    serial_no = config.Element("serial_no")?.Value.Trim();
                    privateKey = config.Element("privateKey")?.Value.Trim();
                    merchant_no = config.Element("merchant_no")?.Value.Trim();
                    term_no = config.Element("term_no")?.Value.Trim();
                    // CodeRelation is a JSON array of store entries; without it the top-level
                    // merchant, terminal and appId values are used.
                    string relation = config.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(relation))
                    {
                        // FirstOrDefault takes the first match, so duplicate Codes resolve to the
                        // earliest entry.
                        var tm = JsonConvert.DeserializeObject<List<CodeRelation>>(relation).FirstOrDefault(x => x.Code == rec_organ);
                        if (tm == null)
                        {
                            throw new Exception("前置机未找到当前门店" + rec_organ + "配置信息");
                        }
                        merchant_no = tm.merchant_no;
                        term_no = tm.term_no;
                        // appId is replaced only when the entry has a non-empty one, unlike
                        // merchant_no and term_no above.
                        appId = string.IsNullOrEmpty(tm.appId) ? appId : tm.appId;
                    }
                }
            }
            catch (Exception e)
            {
                // Only the messages of the caught exception and its inner exception are carried
                // into the new one.
                throw new Exception("加载配置出错,请检查" + e.Message + e.InnerException?.Message);
            }
        }

        /// <summary>
        /// 付款码支付; need_query 为 1(支付中)时轮询交易查询
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code,
            string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Declared outside the try so the catch can append the raw reply, which shows what
            // failed to parse.
            string res = "";
            try
            {
                // total_amount is money in fen as text, e.g. 1250 for 12.50 yuan; location_info
                // carries the public IP from IPHelper.
                var data = new Dictionary<string, object>
                {
                    { "merchant_no", merchant_no },
                    { "term_no", term_no },
                    { "out_trade_no", order_id },
                    { "auth_code", auth_code },
                    { "total_amount", money.ToString() },
                    { "subject", subject },
                    { "location_info", new Dictionary<string, string> { { "request_ip", Common.IPHelper.getIPAddrPubic() } } }
                };
                res = Post("/api/v3/labs/trans/micropay", data, order_id, "支付");
                var rsp = JsonConvert.DeserializeObject<norrivelMispayResponse>(res);
                // A success code is final unless need_query is "1". If resp_data is missing,
                // need_query is null, so this still succeeds with an empty pay_nd.
                if (rsp?.code == "BBS00000" && rsp.resp_data?.need_query != "1")
                {
                    return Success(order_id, rsp.resp_data?.trade_no, money.ToString(), "支付", GetPayment(rsp.resp_data?.account_type));
                }
                // need_query "1", or either of the two listed codes, hands over to Inquire with
                // polling. The empty pay_nd makes Inquire omit trade_no, so that query is keyed by
                // order_id alone.
                if (rsp?.resp_data?.need_query == "1" || rsp?.code == "BBS11112" || rsp?.code == "BBS11105")
                {
                    return Inquire(order_id, "", auth_type, rec_organ, true);
                }
                // Any other reply ends here, with msg and code joined by '_'. A body that
                // deserializes to null gives "支付失败,_".
                return Error("远程错误", "支付失败," + rsp?.msg + "_" + rsp?.code);
            }
            catch (Exception ex)
            {
                // Failures from Post (network, key parsing) and JSON parse errors become an error
                // document. It carries res, which is still empty if the request itself threw.
                return Error("支付方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// 交易查询; isFor 时按 LMPollingTimes 每 2 秒查一次, 直到交易不再处理中
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string pay_typ, string rec_organ, bool isFor)
        {
            string res = "";
            try
            {
                // The default is one query. With isFor, the LMPollingTimes setting sets the limit,
                // or 45 when it is missing; 45 queries sleep 44 times, 88 seconds in all. A
                // non-numeric setting throws and becomes an error document.
                int times = 1;
                if (isFor)
                {
                    string text = ConfigurationManager.AppSettings["LMPollingTimes"];
                    times = Convert.ToInt32(string.IsNullOrEmpty(text) ? "45" : text);
                }
                // Each pass rebuilds and re-signs the request, so req_time, timestamp and nonce
                // differ on every query.
                while (true)
                {
                    // A null trade_no is dropped by Post, so an empty pay_nd sends only
                    // out_trade_no.
                    var data = new Dictionary<string, object>
                    {
                        { "merchant_no", merchant_no },
                        { "term_no", term_no },
                        { "out_trade_no", order_id },
                        { "trade_no", string.IsNullOrEmpty(pay_nd) ? null : pay_nd }
                    };
                    res = Post("/api/v3/labs/query/tradequery", data, order_id, "查询");
                    var rsp = JsonConvert.DeserializeObject<lkltradequeryResponse>(res);
                    // A failed reply code stops polling at once, even after earlier passes saw the
                    // trade in progress.
                    if (rsp?.code != "BBS00000")
                    {
                        return Error("远程错误", "查询失败," + rsp?.msg + "_" + rsp?.code);
                    }
                    string state = rsp.resp_data?.trade_state;
                    if (state == "SUCCESS")
                    {
                        // The reported amount and trade_no come from the query reply, not from the
                        // caller.
                        return Success(order_id, rsp.resp_data.trade_no, rsp.resp_data.total_amount, "支付", GetPayment(rsp.resp_data.account_type));
                    }
                    // DEAL and INIT keep polling, and any other state (null included) fails at
                    // once. Because of the pre-decrement, with times 1 (isFor false) the first
                    // in-progress reply returns without sleeping.
                    if ((state != "DEAL" && state != "INIT") || --times <= 0)
                    {
                        return Error("远程错误", "查询失败,交易状态:" + state + rsp.resp_data?.trade_state_desc);
                    }
                    // Blocks the calling thread between queries for the whole poll.
                    Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                return Error("查询方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// 退款; money、refund_fee 单位为分
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, decimal money, decimal refund_fee, string pay_typ,
            string rec_organ, string rec_device, string rec_man, string reason)
        {
            string res = "";
            try
            {
                // The new refund_id goes in out_trade_no and the paid order in
                // origin_out_trade_no. refund_fee is in fen, and Convert.ToInt32 rounds half to
                // even: 100.5 becomes 100 and 101.5 becomes 102.
                var data = new Dictionary<string, object>
                {
                    { "merchant_no", merchant_no },
                    { "term_no", term_no },
                    { "out_trade_no", refund_id },
                    { "refund_amount", Convert.ToInt32(refund_fee).ToString() },
                    { "refund_reason", reason },
                    { "origin_out_trade_no", order_id },
                    { "origin_trade_no", string.IsNullOrEmpty(pay_nd) ? null : pay_nd },
                    { "location_info", new Dictionary<string, string> { { "request_ip", Common.IPHelper.getIPAddrPubic() } } }
                };
                // Logged under order_id rather than refund_id, so refund log lines sit with the
                // original payment's.
                res = Post("/api/v3/labs/relation/refund", data, order_id, "退款");
                var rsp = JsonConvert.DeserializeObject<norrivelRefundResponse>(res);
                if (rsp?.code != "BBS00000")
                {
                    return Error("远程错误", "退款失败," + rsp?.msg + "_" + rsp?.code);
                }
                // pay_nd is the refund reply's trade_no; when the reply omits refund_amount, the
                // requested amount is reported instead.
                return Success(order_id, rsp.resp_data?.trade_no, rsp.resp_data?.refund_amount ?? Convert.ToInt32(refund_fee).ToString(), "退款", GetPayment(rsp.resp_data?.account_type));
            }
            catch (Exception ex)
            {
                return Error("退款方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// 撤销(当日交易)
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_id, decimal money)
        {
            string res = "";
            try
            {
                // cancel_id is the new revocation order number; the original order goes in
                // origin_out_trade_no, and origin_trade_no is sent only when pay_nd is set.
                var data = new Dictionary<string, object>
                {
                    { "merchant_no", merchant_no },
                    { "term_no", term_no },
                    { "out_trade_no", cancel_id },
                    { "origin_out_trade_no", order_id },
                    { "origin_trade_no", string.IsNullOrEmpty(pay_nd) ? null : pay_nd },
                    { "location_info", new Dictionary<string, string> { { "request_ip", Common.IPHelper.getIPAddrPubic() } } }
                };
                res = Post("/api/v3/labs/relation/revoked", data, order_id, "撤销");
                var rsp = JsonConvert.DeserializeObject<norrivelRevokedResponse>(res);
                if (rsp?.code != "BBS00000")
                {
                    return Error("远程错误", "撤销失败," + rsp?.msg + "_" + rsp?.code);
                }
                // Falls back to the caller's pay_nd when the reply has no trade_no. The reported
                // amount is money rounded by Convert.ToInt32.
                return Success(order_id, rsp.resp_data?.trade_no ?? pay_nd, Convert.ToInt32(money).ToString(), "撤销", GetPayment(rsp.resp_data?.account_type));
            }
            catch (Exception ex)
            {
                return Error("撤销方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// Wraps reqData in the version 3.0 envelope, signs it, posts it and returns the raw reply
        /// text. Entries with null values are removed first, so optional fields disappear from the
        /// JSON.
        /// </summary>
        private string Post(string path, Dictionary<string, object> reqData, string order_id, string title)
        {
            // The exact serialized string is both signed and sent; any change to it after signing
            // would no longer match the signature.
            string body = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "req_time", DateTime.Now.ToString("yyyyMMddHHmmss") },
                { "version", "3.0" },
                { "req_data", reqData.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value) }
            });
            // Unix seconds, while req_time above uses local time in yyyyMMddHHmmss form.
            string timestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString();
            // The first 12 of the 32 hex characters that a GUID gives in "N" format.
            string nonce = Guid.NewGuid().ToString("N").Substring(0, 12);
            // Each of the five parts ends with "\n", including the body, so the trailing newline
            // is part of the signed text.
            string src = appId + "\n" + serial_no + "\n" + timestamp + "\n" + nonce + "\n" + body + "\n";
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey)));
            byte[] srcBytes = Encoding.UTF8.GetBytes(src);
            signer.BlockUpdate(srcBytes, 0, srcBytes.Length);
            string signature = Convert.ToBase64String(signer.GenerateSignature());
            // The body is logged before sending, so a failed POST still leaves its request in the
            // log.
            NoPay.Submit.Log("NORRIVELPay", order_id + "======" + title + "请求报文：" + body);
            // The header repeats appId, serial_no, timestamp and nonce exactly as they appear in
            // src, followed by the signature.
            string authorization = string.Format("LKLAPI-SHA256withRSA appid=\"{0}\",serial_no=\"{1}\",timestamp=\"{2}\",nonce_str=\"{3}\",signature=\"{4}\"",
                appId, serial_no, timestamp, nonce, signature);
            // Network errors propagate to the calling method's catch; the reply's own signature is
            // not checked here.
            string res = Common.HttpHelper.PostText(url + path, body, "application/json; charset=UTF-8", new Dictionary<string, string> { { "Authorization", authorization } });
            NoPay.Submit.Log("NORRIVELPay", order_id + "======" + title + "响应报文：" + res);
            return res;
        }

        /// <summary>
        /// Maps account_type to a display name; null or any unlisted value gives 其他.
        /// </summary>
        private static string GetPayment(string account_type)
        {
            switch (account_type)
            {
                case "WECHAT": return "微信";
                case "ALIPAY": return "支付宝";
                case "UQRCODEPAY": return "银联";
                case "DCPAY": return "数字人民币";
                default: return "其他";
            }
        }

        /// <summary>
        /// A null pay_nd becomes empty and a null money becomes "0". The XDocument is reloaded as
        /// an XmlDocument because the public methods return that type.
        /// </summary>
        private static XmlDocument Success(string order_id, string pay_nd, string money, string action, string payment)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            doc.Root.Add(new XElement("BODY", new XElement("RETURN_DATA",
                new XElement("return_code", "SUCCESS"),
                new XElement("MESSAGE", ""),
                new XElement("order_id", order_id),
                new XElement("pay_nd", pay_nd ?? ""),
                new XElement("money_type", "CNY"),
                new XElement("money", money ?? "0"),
                new XElement("pay_info", "拉卡拉_" + action),
                new XElement("payment", payment))));
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }

        /// <summary>
        /// Error results carry TITLE and MESSAGE in HEAD with an empty BODY, while Success puts its
        /// fields in BODY/RETURN_DATA. Values are set through XElement, so raw reply text
        /// containing '&lt;' or '&amp;' is escaped.
        /// </summary>
        private static XmlDocument Error(string title, string message)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE/><MESSAGE/></HEAD><BODY/></WU_ROOT>");
            doc.Root.Element("HEAD").Element("TITLE").Value = title;
            doc.Root.Element("HEAD").Element("MESSAGE").Value = message;
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
    }
}
