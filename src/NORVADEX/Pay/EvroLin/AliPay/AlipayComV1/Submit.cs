/*
 * Queries and refunds Alipay acquiring trades over an MD5-signed form POST and converts each reply
 * into a fixed WU_ROOT/HEAD/BODY/RETURN_DATA XML result. The constructor loads url, partner, key
 * and the payment label from a file decrypted with the machine's MAC address, and records any
 * problem in _configError instead of throwing. Inquire and Refund check that field first, build
 * sorted parameters, and hand them to Request, which signs, posts, logs and verifies the reply.
 * NewResult creates the result shell, and Error clears and refills it for failures, so callers
 * always get a document rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.AliPay.AlipayComV1
{
    /// <summary>
    /// 支付宝当面付 V1（mapi 网关，partner + MD5 密钥）：查询 alipay.acquire.query，退款 alipay.acquire.refund。
    /// 配置文件名取 appSettings["AlipayComV1Config"]，文件以本机 MAC 解密，节点 url、partner、key、isacronym。
    /// </summary>
    public sealed class Submit
    {
        private readonly string _url;
        private readonly string _partner;
        private readonly string _key;
        private readonly string _isacronym = "0";
        /// <summary>
        /// Null means the configuration loaded fully; any other value makes Inquire and Refund
        /// return SYSTEM_ERROR with this text without contacting the gateway.
        /// </summary>
        private readonly string _configError;

        public Submit()
        {
            try
            {
                string filename = ConfigurationManager.AppSettings["AlipayComV1Config"];
                if (string.IsNullOrEmpty(filename))
                {
                    _configError = "未配置支付宝V1配置文件(AlipayComV1Config)";
                    // Returning here leaves _url, _partner and _key null and _isacronym at its
                    // initializer value of "0".
                    return;
                }
                XElement xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                _url = xe?.Element("url")?.Value.Trim();
                _partner = xe?.Element("partner")?.Value.Trim();
                _key = xe?.Element("key")?.Value.Trim();
                // An absent or empty isacronym node falls back to "0", which GetPayment shows as
                // the default label.
                _isacronym = string.IsNullOrEmpty(xe?.Element("isacronym")?.Value) ? "0" : xe.Element("isacronym").Value.Trim();
                if (string.IsNullOrEmpty(_url) || string.IsNullOrEmpty(_partner) || string.IsNullOrEmpty(_key))
                {
                    _configError = "支付宝V1配置不完整(url、partner、key)";
                }
            }
            catch (Exception ex)
            {
                _configError = "加载配置出错,请检查" + ex.Message + ex.InnerException?.Message;
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public XDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ)
        {
            XDocument result = NewResult(out XElement data);
            if (_configError != null)
            {
                return Error(result, data, "SYSTEM_ERROR", _configError, order_id);
            }
            try
            {
                // Ordinal sorting puts keys in the order the signature string needs;
                // "_input_charset" sorts first because '_' (0x5F) comes before any lowercase
                // letter.
                var parms = new SortedDictionary<string, string>(StringComparer.Ordinal)
                {
                    { "service", "alipay.acquire.query" },
                    { "partner", _partner },
                    { "_input_charset", "utf-8" },
                    { "out_trade_no", order_id },
                    { "trade_no", pay_nd }
                };
                XElement rsp = Request(parms, order_id, "查询");
                string resultCode = rsp?.Element("result_code")?.Value;
                string tradeStatus = rsp?.Element("trade_status")?.Value;
                // Only a SUCCESS result with a paid or finished trade produces SUCCESS; the wait
                // and closed states map to USER_PAYING and ORDER_CLOSED, and everything else to
                // FAIL.
                if (resultCode == "SUCCESS" && (tradeStatus == "TRADE_SUCCESS" || tradeStatus == "TRADE_FINISHED"))
                {
                    data.Add(new XElement("return_code", "SUCCESS"));
                    data.Add(new XElement("MESSAGE", ""));
                    data.Add(new XElement("order_id", rsp.Element("out_trade_no")?.Value ?? order_id));
                    data.Add(new XElement("pay_nd", rsp.Element("trade_no")?.Value));
                    data.Add(new XElement("money_type", "CNY"));
                    // total_fee arrives in yuan and is returned in fen, so "12.34" becomes 1234.
                    data.Add(new XElement("money", ToFen(rsp.Element("total_fee")?.Value)));
                    data.Add(new XElement("payment", GetPayment()));
                }
                else if (resultCode == "SUCCESS" && tradeStatus == "WAIT_BUYER_PAY")
                {
                    data.Add(new XElement("return_code", "USER_PAYING"));
                    data.Add(new XElement("MESSAGE", "等待买家付款"));
                    data.Add(new XElement("pay_nd", ""));
                }
                else if (resultCode == "SUCCESS" && tradeStatus == "TRADE_CLOSED")
                {
                    data.Add(new XElement("return_code", "ORDER_CLOSED"));
                    data.Add(new XElement("MESSAGE", "交易关闭"));
                }
                else
                {
                    data.Add(new XElement("return_code", "FAIL"));
                    // The failure text prefers the readable error description, then the error
                    // code, then the raw result_code.
                    data.Add(new XElement("MESSAGE", "查询失败:" + (rsp?.Element("detail_error_des")?.Value ?? rsp?.Element("detail_error_code")?.Value ?? resultCode)));
                }
            }
            catch (WebException ex)
            {
                return Error(result, data, "TIME_OUT", "网络异常,请检查服务器网络:" + ex.Message, order_id);
            }
            catch (Exception ex)
            {
                return Error(result, data, "SYSTEM_ERROR", ex.Message, order_id);
            }
            return result;
        }

        /// <summary>
        /// 退款（金额单位分）
        /// </summary>
        public XDocument Refund(string auth_type, string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument result = NewResult(out XElement data);
            if (_configError != null)
            {
                return Error(result, data, "SYSTEM_ERROR", _configError, order_id);
            }
            try
            {
                var parms = new SortedDictionary<string, string>(StringComparer.Ordinal)
                {
                    { "service", "alipay.acquire.refund" },
                    { "partner", _partner },
                    { "_input_charset", "utf-8" },
                    { "out_trade_no", order_id },
                    { "trade_no", pay_nd },
                    { "refund_amount", (refund_fee / 100m).ToString("0.00") },
                    { "out_request_no", refund_id },
                    { "operator_id", rec_man },
                    { "refund_reason", reason }
                };
                XElement rsp = Request(parms, order_id, "退款");
                if (rsp?.Element("result_code")?.Value == "SUCCESS")
                {
                    data.Add(new XElement("return_code", "SUCCESS"));
                    data.Add(new XElement("MESSAGE", ""));
                    data.Add(new XElement("order_id", order_id));
                    data.Add(new XElement("refund_id", refund_id));
                    data.Add(new XElement("pay_nd", rsp.Element("trade_no")?.Value ?? pay_nd));
                    data.Add(new XElement("money_type", "CNY"));
                    // The reported amount is the requested refund_fee, not a value read from the
                    // gateway reply.
                    data.Add(new XElement("money", refund_fee));
                    data.Add(new XElement("payment", GetPayment()));
                }
                else
                {
                    data.Add(new XElement("return_code", "FAIL"));
                    data.Add(new XElement("MESSAGE", "退款失败:" + (rsp?.Element("detail_error_des")?.Value ?? rsp?.Element("detail_error_code")?.Value ?? rsp?.Element("result_code")?.Value)));
                }
            }
            catch (WebException ex)
            {
                return Error(result, data, "TIME_OUT", "网络异常,请检查服务器网络:" + ex.Message, order_id);
            }
            catch (Exception ex)
            {
                return Error(result, data, "SYSTEM_ERROR", ex.Message, order_id);
            }
            return result;
        }

        /// <summary>
        /// 签名后提交网关，校验应答签名，返回 response/alipay 节点
        /// </summary>
        private XElement Request(SortedDictionary<string, string> parms, string order_id, string title)
        {
            // The signed string joins raw, unencoded key=value pairs in sorted order and drops
            // empty values, so an empty pay_nd removes trade_no from both the signature and the
            // body.
            string content = string.Join("&", parms.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => x.Key + "=" + x.Value));
            // The body carries the same pairs URL-encoded as UTF-8, then appends sign (MD5 of the
            // raw string followed by the key) and sign_type, which are left out of the signed
            // content.
            string body = string.Join("&", parms.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value, Encoding.UTF8)))
                + "&sign=" + Md5(content + _key) + "&sign_type=MD5";
            NoPay.Submit.Log("AlipayComV1", order_id + "======" + title + "请求报文：" + content);
            string text = Common.HttpHelper.PostText(_url, body, "application/x-www-form-urlencoded;charset=utf-8");
            NoPay.Submit.Log("AlipayComV1", order_id + "======" + title + "响应报文：" + text);
            // A reply that is not well-formed XML throws XmlException here, which the callers
            // report as SYSTEM_ERROR.
            XElement root = XElement.Parse(text);
            // is_success must be exactly "T"; otherwise the gateway's error node becomes the
            // exception message.
            if (root.Element("is_success")?.Value != "T")
            {
                throw new Exception(title + "失败:" + root.Element("error")?.Value);
            }
            XElement rsp = root.Element("response")?.Element("alipay");
            string sign = root.Element("sign")?.Value;
            // Verification runs only when both the alipay node and a sign are present; otherwise
            // rsp is returned unchecked and may be null, which the callers treat as a failed
            // result.
            if (rsp != null && !string.IsNullOrEmpty(sign))
            {
                // The reply's signed string is rebuilt like the request's: non-empty child
                // elements sorted ordinally by local name and joined as name=value with '&'.
                string rspContent = string.Join("&", rsp.Elements().Where(x => !string.IsNullOrEmpty(x.Value))
                    .OrderBy(x => x.Name.LocalName, StringComparer.Ordinal).Select(x => x.Name.LocalName + "=" + x.Value));
                // Md5 produces lowercase hex, so the comparison ignores case to accept a gateway
                // signature in either case.
                if (!string.Equals(Md5(rspContent + _key), sign, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(title + "应答验签失败");
                }
            }
            return rsp;
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Each hash byte becomes two lowercase hex digits, giving a 32-character string.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// 元转分
        /// </summary>
        private static int ToFen(string yuan)
        {
            // Unparseable or null input yields 0; Convert.ToInt32 rounds half to even, so "0.125"
            // becomes 12 fen.
            return decimal.TryParse(yuan, out decimal v) ? Convert.ToInt32(v * 100) : 0;
        }

        private string GetPayment()
        {
            // "0" and "1" both select the default Alipay label; any other configured value is used
            // as the label itself.
            return _isacronym == "0" || _isacronym == "1" ? "支付宝" : _isacronym;
        }

        private static XDocument NewResult(out XElement data)
        {
            // HEAD stays an empty element carrying only the two namespace declarations; all
            // content goes under BODY/RETURN_DATA.
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            data = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", data));
            return result;
        }

        private static XDocument Error(XDocument result, XElement data, string code, string message, string order_id)
        {
            // Clearing first drops any elements added before a failure, so the error result never
            // mixes success and error fields.
            data.RemoveNodes();
            data.Add(new XElement("return_code", code));
            data.Add(new XElement("MESSAGE", message));
            data.Add(new XElement("order_id", order_id));
            data.Add(new XElement("pay_nd", ""));
            return result;
        }
    }
}
