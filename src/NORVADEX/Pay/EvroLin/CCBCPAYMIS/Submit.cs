/*
 * Sends payment, query and refund requests as GBK-encoded JSON over TCP to a local bank MIS
 * client, and maps each reply to a success or failure XML document. The constructor loads the
 * terminal settings once from the file through FileEncrypt.DecryptFile, keyed by this machine's
 * MAC address. Pay and Refund each build a data dictionary and pass it to Send, which asks
 * GetWorkKey for a key before sending. GetWorkKey may sign in over the same socket first. A
 * pending or interrupted payment falls through to Inquire, which can poll until the order settles.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.CCBCPAYMIS.Model;
using PayBLL.CCBCPAYMIS;
using static NORVADEX.Pay.EvroLin.PayXml;

namespace NORVADEX.Pay.EvroLin.CCBCPAYMIS
{
    /// <summary>
    /// 建行 MIS 收单：经本机建行 MIS 客户端（ip:port，TCP，GBK）收发 JSON 报文。
    /// 交易码 AU011 签到取工作密钥、PY001 支付、QR001 查询、RF001 退款；报文带商户号、终端号、工作密钥与 data。
    /// 工作密钥与有效期（key_yyyyMMdd）由 KEYHelper 按终端号存于 logs/&lt;终端号&gt;key.txt，过期或缺失时重新签到。
    /// 应答 ResponseRoot：retCode 00 成功、02 处理中；transData.statusCode 00 成功、02 处理中。
    /// </summary>
    public class Submit
    {
        private string ip { get; set; }
        private string port { get; set; }
        private string merchantId { get; set; }
        private string terminalId { get; set; }
        private string terminalNo { get; set; }
        /// <summary>
        /// This default of "1" survives only when DecryptFile returns null; a loaded file without a
        /// non-empty isacronym element sets it to "0" instead.
        /// </summary>
        private string isacronym { get; set; } = "1";

        public Submit(string rec_organ, string filename)
        {
            try
            {
                XElement xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                // When no XML comes back, every connection and terminal field stays null.
                if (xe != null)
                {
                    isacronym = string.IsNullOrEmpty(xe.Element("isacronym")?.Value) ? "0" : xe.Element("isacronym").Value.Trim();
                    ip = xe.Element("ip")?.Value.Trim();
                    port = xe.Element("port")?.Value.Trim();
                    merchantId = xe.Element("merchantId")?.Value.Trim();
                    terminalId = xe.Element("terminalId")?.Value.Trim();
                    terminalNo = xe.Element("terminalNo")?.Value.Trim();
                    string share = xe.Element("CodeRelation")?.Value.Trim();
                    // A non-empty CodeRelation list replaces all three terminal ids with the first
                    // entry whose Code equals rec_organ. No match, or a list that deserializes to
                    // null, throws here.
                    if (!string.IsNullOrEmpty(share))
                    {
                        CodeRelation item = JsonConvert.DeserializeObject<List<CodeRelation>>(share)?.FirstOrDefault(x => x.Code == rec_organ);
                        if (item == null)
                        {
                            throw new Exception($"前置机未找到当前门店 {rec_organ} 的商户配置信息,请检查支付配置");
                        }
                        merchantId = item.merchantId;
                        terminalId = item.terminalId;
                        terminalNo = item.terminalNo;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every load error, including the missing-store one, is rethrown with this prefix,
                // so a failed load never yields an instance.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 付款码支付（金额单位分）
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            try
            {
                // money is in fen, and amt is sent in yuan with two invariant decimals, so 1234
                // becomes "12.34" and 5 becomes "0.05".
                var data = new Dictionary<string, string>
                {
                    { "qrCode", auth_code },
                    { "orderNo", order_id },
                    { "amt", (money / 100).ToString("0.00", CultureInfo.InvariantCulture) }
                };
                ResponseRoot rsp = Send("PY001", data, order_id, "支付");
                // A reply counts as paid when retCode is "00" and transData is absent or its
                // statusCode is "00" or empty. A null reply fails at the last return.
                if (rsp?.retCode == "00" && (rsp.transData == null || rsp.transData.statusCode == "00" || string.IsNullOrEmpty(rsp.transData.statusCode)))
                {
                    // The reported amount is money truncated to fen, so 1234.9 becomes "1234".
                    return Success(order_id, PayNd(rsp), ((int)money).ToString(), GetPayType(rsp.transData?.transType), "建行MIS_支付");
                }
                if (rsp?.retCode == "02" || rsp?.transData?.statusCode == "02")
                {
                    // A pending reply is not final, so the order is polled with isFor set.
                    return Inquire(order_id, PayNd(rsp), rec_organ, rec_device, true);
                }
                return Fail("支付交易", "付款失败:" + rsp?.retCode + "；" + rsp?.retMsg);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // A socket failure, including one during sign-in, leaves the outcome unknown, so
                // the order is polled with an empty pay_nd instead of failing outright.
                NoPay.Submit.Log("CCBCPAYMIS", order_id + "======支付通讯异常：" + ex.Message);
                return Inquire(order_id, "", rec_organ, rec_device, true);
            }
            catch (Exception ex)
            {
                return Fail("支付交易", "付款失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 查询；isFor 为 true 时按 LMPollingTimes 轮询处理中的订单
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string rec_organ, string rec_device, bool isFor)
        {
            // Without isFor, one query is made. With isFor, LMPollingTimes is read, and a missing,
            // non-numeric, zero or negative value becomes 10. Ten rounds wait up to 27 seconds
            // between requests.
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
                    var data = new Dictionary<string, string> { { "orderNo", order_id } };
                    ResponseRoot rsp = Send("QR001", data, order_id, "查询");
                    // Unlike Pay, success here needs an explicit statusCode of "00".
                    if (rsp?.retCode == "00" && rsp.transData?.statusCode == "00")
                    {
                        // transData.amt arrives in yuan and is turned into fen. The pay number
                        // from the reply wins, and the caller's pay_nd is used only when the reply
                        // has none.
                        return Success(order_id, string.IsNullOrEmpty(PayNd(rsp)) ? pay_nd : PayNd(rsp), ToFen(rsp.transData.amt), GetPayType(rsp.transData.transType), "建行MIS_查询");
                    }
                    message = rsp?.retCode + "；" + rsp?.retMsg + (rsp?.transData?.statusCode == null ? "" : "；" + rsp.transData.statusCode);
                    // Only a "02" reply keeps polling. Any other reply, including none, stops the
                    // loop and fails with the last message.
                    if (!(rsp?.retCode == "02" || rsp?.transData?.statusCode == "02"))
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
        /// 退款（refund_fee 单位分）
        /// </summary>
        public XmlDocument Refund(string order_id, string pay_nd, string refund_id, int money, decimal refund_fee, string rec_organ, string rec_device)
        {
            try
            {
                // The refund carries its own id as numberId and the original payment's reference
                // as refNo.
                var data = new Dictionary<string, string>
                {
                    { "orderNo", order_id },
                    { "numberId", refund_id },
                    { "refNo", pay_nd },
                    { "amt", (refund_fee / 100).ToString("0.00", CultureInfo.InvariantCulture) }
                };
                ResponseRoot rsp = Send("RF001", data, order_id, "退款");
                if (rsp?.retCode == "00" && (rsp.transData == null || rsp.transData.statusCode == "00" || string.IsNullOrEmpty(rsp.transData.statusCode)))
                {
                    // The result is keyed by refund_id, not by the order id.
                    return Success(refund_id, string.IsNullOrEmpty(PayNd(rsp)) ? pay_nd : PayNd(rsp), ((int)refund_fee).ToString(), GetPayType(rsp.transData?.transType), "建行MIS_退款");
                }
                return Fail("退款交易", "退款失败:" + rsp?.retCode + "；" + rsp?.retMsg);
            }
            catch (Exception ex)
            {
                return Fail("退款交易", "退款失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 组报文经 MIS 客户端收发
        /// </summary>
        private ResponseRoot Send(string txnCode, Dictionary<string, string> data, string order_id, string title)
        {
            // GetWorkKey runs while this dictionary is built, so a sign-in round trip can happen
            // before the request itself.
            var body = new Dictionary<string, object>
            {
                { "txnCode", txnCode },
                { "mchtNo", merchantId },
                { "termNo", terminalId },
                { "terminalNo", terminalNo },
                { "timeStamp", DateTime.Now.ToString("yyyyMMddHHmmss") },
                { "authKey", GetWorkKey() },
                { "data", data }
            };
            string req = JsonConvert.SerializeObject(body);
            // Only data is logged, so authKey stays out of the log.
            NoPay.Submit.Log("CCBCPAYMIS", order_id + "======" + title + "请求报文：" + JsonConvert.SerializeObject(data));
            string rsp = new SocketClass(ip, port).SocketSend(Encoding.GetEncoding("GBK").GetBytes(req));
            NoPay.Submit.Log("CCBCPAYMIS", order_id + "======" + title + "响应报文：" + rsp);
            // A blank reply becomes null, and callers treat null as a failed or stopping reply.
            return string.IsNullOrWhiteSpace(rsp) ? null : JsonConvert.DeserializeObject<ResponseRoot>(rsp);
        }

        /// <summary>
        /// 取终端工作密钥：本地未过期则用之，否则 AU011 签到并保存
        /// </summary>
        private string GetWorkKey()
        {
            // The saved value is "key_yyyyMMdd". It is reused through its expiry day inclusive, so
            // a key dated today is accepted and one dated yesterday forces sign-in. A key
            // containing "_" splits into more than two parts and also forces sign-in.
            string saved = KEYHelper.Getkey(terminalNo);
            if (!string.IsNullOrEmpty(saved))
            {
                string[] parts = saved.Split('_');
                if (parts.Length == 2 && DateTime.TryParseExact(parts[1], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime valid) && valid >= DateTime.Today)
                {
                    return parts[0];
                }
            }
            // The sign-in message carries neither authKey nor data.
            var body = new Dictionary<string, object>
            {
                { "txnCode", "AU011" },
                { "mchtNo", merchantId },
                { "termNo", terminalId },
                { "terminalNo", terminalNo },
                { "timeStamp", DateTime.Now.ToString("yyyyMMddHHmmss") }
            };
            string text = new SocketClass(ip, port).SocketSend(Encoding.GetEncoding("GBK").GetBytes(JsonConvert.SerializeObject(body)));
            NoPay.Submit.Log("CCBCPAYMIS", terminalNo + "======签到响应报文：" + text);
            ResponseRoot rsp = string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<ResponseRoot>(text);
            // A failed sign-in throws. Pay and Refund turn that into a failure result, and Inquire
            // turns it into a failed query.
            if (rsp?.retCode != "00" || string.IsNullOrEmpty(rsp.transData?.authKey))
            {
                throw new Exception("终端签到失败:" + rsp?.retCode + "；" + rsp?.retMsg);
            }
            // The expiry comes from the top-level validDate, not from transData. A later read
            // reuses the key only if that value parses as yyyyMMdd.
            KEYHelper.Sendkey(terminalNo, rsp.transData.authKey + "_" + rsp.validDate);
            return rsp.transData.authKey;
        }

        private static string PayNd(ResponseRoot rsp)
        {
            // traceNo is preferred, and transData.refNo is the fallback when traceNo is blank.
            return !string.IsNullOrWhiteSpace(rsp?.traceNo) ? rsp.traceNo : rsp?.transData?.refNo;
        }

        private static string ToFen(string yuan)
        {
            // Converts yuan to fen with truncation, so "12.34" becomes 1234 and "12.345" also
            // becomes 1234. Text that does not parse is returned unchanged.
            return decimal.TryParse(yuan, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal v) ? ((int)(v * 100)).ToString() : yuan;
        }

        /// <summary>
        /// transType 2支付宝 3微信 4龙支付 5银联 6数字人民币；isacronym "0" 建行+类型，"1" 类型，"2" 建行支付，其他原样
        /// </summary>
        private string GetPayType(string payType)
        {
            string name;
            // Any unlisted or null transType is named "其他" before the isacronym rule is applied.
            switch (payType)
            {
                case "2":
                    name = "支付宝";
                    break;
                case "3":
                    name = "微信";
                    break;
                case "4":
                    name = "龙支付二维码";
                    break;
                case "5":
                    name = "银联二维码";
                    break;
                case "6":
                    name = "数字人民币";
                    break;
                default:
                    name = "其他";
                    break;
            }
            if (isacronym == "0")
                return "建行" + name;
            if (isacronym == "1")
                return name;
            if (isacronym == "2")
                return "建行支付";
            return isacronym;
        }
    }
}
