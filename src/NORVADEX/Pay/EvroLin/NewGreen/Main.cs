/*
 * Sends barcode payments and refunds to a payment gateway and returns XML result strings. The
 * constructor reads url, mch_id and key from an encrypted config file, passing the machine's MAC
 * address to the decryptor. Pay and Refund build only their business fields. Post adds the shared
 * fields, signs the request, sends it as JSON and parses the reply. Success and Error turn
 * outcomes into the WU_ROOT shape.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORVADEX.Pay.EvroLin.NewGreen
{
    /// <summary>
    /// 新绿网(00069)条码支付与退款。请求为 JSON(mch_id、store_id、nonce_str、timestamp 及业务字段),
    /// sign = MD5(非空参数按键名升序 k=v&amp;k=v + "&amp;key=" + 密钥) 大写;
    /// 应答 return_code 为 SUCCESS 时受理成功, result_code 为 SUCCESS 成功、USERPAYING 支付中、其余失败。
    /// 金额单位为分。返回 WU_ROOT 报文串, 不抛异常(构造除外)。
    /// </summary>
    public class Main
    {
        private string url { get; set; }
        private string mch_id { get; set; }
        private string key { get; set; }

        public Main(string filename)
        {
            try
            {
                // The config is decrypted with the MAC address of this machine.
                XElement config = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                // If decryption yields null, the three settings stay null and the failure only
                // surfaces at the first Post.
                if (config != null)
                {
                    // The trailing slash is trimmed so that appending a path such as /pay/micropay
                    // does not produce a double slash.
                    url = config.Element("url")?.Value.Trim().TrimEnd('/');
                    mch_id = config.Element("mch_id")?.Value.Trim();
                    key = config.Element("key")?.Value.Trim();
                }
            }
            catch (Exception e)
            {
                throw new Exception("加载配置出错,请检查" + e.Message + e.InnerException?.Message);
            }
        }

        /// <summary>
        /// 条码支付, 支付中时按 LMPollingTimes 每 2 秒查询一次
        /// </summary>
        public string Pay(string orderId, string authCode, int money, string recOrgan, string recDevice, string goodsInfo)
        {
            string res = "";
            try
            {
                // The ordinal comparer sorts by character code, so the signed order does not
                // depend on the current culture.
                var param = new SortedDictionary<string, string>(StringComparer.Ordinal)
                {
                    { "out_trade_no", orderId },
                    { "auth_code", authCode },
                    { "total_fee", money.ToString() },
                    { "store_id", recOrgan },
                    { "device_info", recDevice },
                    { "goods_detail", goodsInfo }
                };
                // res is filled with the raw reply so the catch can include it.
                JObject rsp = Post("/pay/micropay", param, orderId, "支付", out res);
                if (rsp["return_code"]?.ToString() != "SUCCESS")
                {
                    return Error("远程错误", "支付失败," + rsp["return_msg"]);
                }
                string result = rsp["result_code"]?.ToString();
                if (result == "USERPAYING")
                {
                    string text = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // With no setting, there are 45 polls two seconds apart, about 90 seconds in
                    // all. A value that is not a number throws, and Pay then returns the
                    // internal-error XML.
                    int times = Convert.ToInt32(string.IsNullOrEmpty(text) ? "45" : text);
                    // The post-decrement means times=45 allows exactly 45 queries.
                    while (result == "USERPAYING" && times-- > 0)
                    {
                        Thread.Sleep(2000);
                        rsp = Post("/pay/query", new SortedDictionary<string, string>(StringComparer.Ordinal) { { "out_trade_no", orderId } }, orderId, "查询", out res);
                        // The query reports state in trade_state; a query whose return_code is not
                        // SUCCESS ends the loop as FAIL.
                        result = rsp["return_code"]?.ToString() == "SUCCESS" ? rsp["trade_state"]?.ToString() : "FAIL";
                    }
                }
                if (result != "SUCCESS")
                {
                    return Error("远程错误", "支付失败," + (rsp["err_code_des"] ?? rsp["return_msg"]) + "," + result);
                }
                // After polling, rsp is the last query reply; if it has no total_fee, the
                // requested amount is reported.
                return Success(orderId, rsp["transaction_id"]?.ToString(), rsp["total_fee"]?.ToString() ?? money.ToString(), "支付");
            }
            catch (Exception ex)
            {
                return Error("支付方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        /// <summary>
        /// 退款
        /// </summary>
        public string Refund(string refundId, string orderId, int refundFee, string reason)
        {
            string res = "";
            try
            {
                var param = new SortedDictionary<string, string>(StringComparer.Ordinal)
                {
                    { "out_trade_no", orderId },
                    { "out_refund_no", refundId },
                    { "refund_fee", refundFee.ToString() },
                    { "refund_desc", reason }
                };
                JObject rsp = Post("/pay/refund", param, orderId, "退款", out res);
                // A refund counts only when both the call and the business result say SUCCESS.
                if (rsp["return_code"]?.ToString() != "SUCCESS" || rsp["result_code"]?.ToString() != "SUCCESS")
                {
                    return Error("远程错误", "退款失败," + (rsp["err_code_des"] ?? rsp["return_msg"]));
                }
                return Success(orderId, rsp["refund_id"]?.ToString(), refundFee.ToString(), "退款");
            }
            catch (Exception ex)
            {
                return Error("退款方法内部错误", ex.Message + ex.InnerException?.Message + res);
            }
        }

        private JObject Post(string path, SortedDictionary<string, string> param, string orderId, string title, out string res)
        {
            // Writes the shared fields into the caller's dictionary, so the dictionary also holds
            // mch_id, nonce_str, timestamp and sign afterwards.
            param["mch_id"] = mch_id;
            param["nonce_str"] = Guid.NewGuid().ToString("N");
            param["timestamp"] = DateTimeOffset.Now.ToUnixTimeSeconds().ToString();
            // The key is appended only to the signing text and never enters the body.
            string src = string.Join("&", param.Where(x => x.Key != "sign" && !string.IsNullOrEmpty(x.Value)).Select(x => x.Key + "=" + x.Value)) + "&key=" + key;
            using (var md5 = MD5.Create())
            {
                param["sign"] = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(src)).Select(b => b.ToString("X2")));
            }
            // Empty values are dropped from the body as they were from the signing text, so the
            // two hold the same fields.
            string body = JsonConvert.SerializeObject(param.Where(x => !string.IsNullOrEmpty(x.Value)).ToDictionary(x => x.Key, x => x.Value));
            NoPay.Submit.Log("NewGreen", orderId + "======" + title + "请求报文：" + body);
            res = Common.HttpHelper.PostText(url + path, body, "application/json; charset=UTF-8");
            NoPay.Submit.Log("NewGreen", orderId + "======" + title + "响应报文：" + res);
            // A reply that is not JSON throws here, and the calling method's catch handles it.
            return JObject.Parse(res);
        }

        private static string Success(string orderId, string payNd, string money, string action)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            doc.Root.Add(new XElement("BODY", new XElement("RETURN_DATA",
                new XElement("return_code", "SUCCESS"),
                new XElement("MESSAGE", ""),
                new XElement("order_id", orderId),
                new XElement("pay_nd", payNd ?? ""),
                new XElement("money_type", "CNY"),
                new XElement("money", money),
                new XElement("pay_info", "新绿网_" + action),
                new XElement("payment", "新绿网"))));
            return doc.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Setting Value escapes the title and message text, so any characters in them come out as
        /// valid XML.
        /// </summary>
        private static string Error(string title, string message)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE/><MESSAGE/></HEAD><BODY/></WU_ROOT>");
            doc.Root.Element("HEAD").Element("TITLE").Value = title;
            doc.Root.Element("HEAD").Element("MESSAGE").Value = message;
            return doc.ToString(SaveOptions.DisableFormatting);
        }
    }
}
