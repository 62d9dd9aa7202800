/*
 * Sends pay, refund and reversal requests to a configured endpoint and turns each signed reply
 * into a WU_ROOT/BODY/RETURN_DATA XmlDocument. The constructor reads MerNo, key and url from an
 * encrypted config file. Pay, Refund and Cz each fill a field dictionary and pass it to Call,
 * which signs the head and body, posts the request, logs both messages, checks the reply signature
 * and maps the status. Failures inside Call's try are logged and become a FAIL result instead of
 * being thrown, so callers read return_code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.UnicomPay
{
    /// <summary>
    /// 联通无感支付（凭证接口）：支付、退款、冲正。
    /// 报文为 &lt;ROOT&gt;&lt;HEAD/&gt;&lt;BODY/&gt;&lt;/ROOT&gt;（UnicomPayTools.BuildXML），HEAD.Sign 为
    /// UnicomPayTools.GetSign(HEAD, BODY, key)；应答同样结构，HEAD.RspCode 为 "000000" 时成功。
    /// </summary>
    public class UnicomCertificate
    {
        string MerNo;
        string key;
        string url;

        public UnicomCertificate(string filename)
        {
            XElement xeConfig = null;
            // Decryption takes the GetMacAddress result as its second argument. If it throws, the
            // error is logged and the fields stay null, and Call later reports that as a
            // configuration failure.
            try
            { xeConfig = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress()); }
            catch (Exception ex)
            {
                Submit.Log("UnicomCertificate", "配置读取失败：" + ex.Message);
                return;
            }
            if (xeConfig != null)
            {
                // A missing element leaves its field null through the null-conditional access. An
                // empty one becomes an empty string. Both fail the check in Call.
                key = xeConfig.Element("key")?.Value.Trim();
                url = xeConfig.Element("url")?.Value.Trim();
                MerNo = xeConfig.Element("MerNo")?.Value.Trim();
            }
        }

        /// <summary>
        /// 支付（money单位：分）
        /// </summary>
        public XmlDocument Pay(string orderid, string authcode, string money, string goodsinfo, string organ, string device, string subject)
        {
            // Values may be null. Call writes them as empty text in the XML but signs this
            // original dictionary.
            var body = new Dictionary<string, string>
            {
                { "OrderId", orderid },
                { "AuthCode", authcode },
                { "Amount", money },
                { "Subject", subject },
                { "StoreId", organ },
                { "TermId", device },
                { "GoodsInfo", goodsinfo }
            };
            return Call("PAY", orderid, body, "支付成功", "联通无感支付");
        }

        /// <summary>
        /// 退款（money单位：分）
        /// </summary>
        public XmlDocument Refund(string refundid, string orderid, string money, string reason, string paytyp)
        {
            var body = new Dictionary<string, string>
            {
                { "RefundId", refundid },
                { "OrderId", orderid },
                { "RefundAmount", money },
                { "Reason", reason },
                { "PayTyp", paytyp }
            };
            return Call("REFUND", orderid, body, "退款成功", "联通无感支付退款");
        }

        /// <summary>
        /// 冲正：成功返回true
        /// </summary>
        public bool Cz(string orderid, string money)
        {
            var body = new Dictionary<string, string>
            {
                { "OrderId", orderid },
                { "Amount", money }
            };
            XmlDocument xd = Call("REVERSAL", orderid, body, "冲正成功", "联通无感支付冲正");
            // USER_PAYING and FAIL both give false here. Only a SUCCESS status with RspCode 000000
            // returns true.
            return xd.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_code")?.InnerText == "SUCCESS";
        }

        private XmlDocument Call(string transCode, string orderid, Dictionary<string, string> body, string okMessage, string payInfo)
        {
            // The result skeleton is built before the try, so the catch can always fill
            // RETURN_DATA and a document is still returned.
            XDocument rootXml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement responseXEl = new XElement("RETURN_DATA");
            rootXml.Root.Add(new XElement("BODY", responseXEl));
            try
            {
                if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(MerNo) || string.IsNullOrEmpty(key))
                {
                    throw new Exception("配置初始化失败");
                }
                var head = new Dictionary<string, string>
                {
                    { "MerNo", MerNo },
                    { "TransCode", transCode },
                    { "ReqTime", DateTime.Now.ToString("yyyyMMddHHmmss") }
                };
                // Escaping applies only to the text placed into the XML. The signature on the next
                // line is computed over the unescaped values, and ReqTime is already in head, so
                // the signature covers it.
                var escaped = body.ToDictionary(p => p.Key, p => SecurityElement.Escape(p.Value ?? string.Empty));
                head.Add("Sign", UnicomPayTools.GetSign(head, body, key));
                string request = "<ROOT>" + UnicomPayTools.BuildXML(head, escaped) + "</ROOT>";
                Submit.Log("UnicomCertificate", "request--" + orderid + "----" + request);
                string response = UnicomPayTools.PostMoths(url, request);
                Submit.Log("UnicomCertificate", "response--" + orderid + "----" + response);

                XElement root = XElement.Parse(response);
                XElement rspHead = root.Element("HEAD");
                XElement rspBody = root.Element("BODY");
                // The reply is verified by recomputing the signature over every HEAD child except
                // Sign and every BODY child, keyed by local name. A missing HEAD or a repeated
                // element name throws, and the result is FAIL.
                var rh = rspHead.Elements().Where(e => e.Name.LocalName != "Sign").ToDictionary(e => e.Name.LocalName, e => e.Value);
                var rb = rspBody == null ? new Dictionary<string, string>() : rspBody.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
                if (rspHead.Element("Sign")?.Value != UnicomPayTools.GetSign(rh, rb, key))
                {
                    throw new Exception("应答验签失败");
                }
                // RspCode 000000 alone is not enough, because Status must also be SUCCESS. PAYING
                // maps to USER_PAYING, telling the caller to query later.
                if (rspHead.Element("RspCode")?.Value == "000000" && rb.ContainsKey("Status") && rb["Status"] == "SUCCESS")
                {
                    responseXEl.Add(new XElement("return_code", "SUCCESS"));
                    responseXEl.Add(new XElement("MESSAGE", okMessage));
                }
                else if (rspHead.Element("RspCode")?.Value == "000000" && rb.ContainsKey("Status") && rb["Status"] == "PAYING")
                {
                    responseXEl.Add(new XElement("return_code", "USER_PAYING"));
                    responseXEl.Add(new XElement("MESSAGE", "需要查询"));
                }
                else
                {
                    responseXEl.Add(new XElement("return_code", "FAIL"));
                    responseXEl.Add(new XElement("MESSAGE", rspHead.Element("RspMsg")?.Value));
                }
                // These fields are added for every verified reply, successful or not. pay_nd is
                // empty when the body has no TradeNo.
                responseXEl.Add(new XElement("order_id", orderid));
                responseXEl.Add(new XElement("pay_nd", rb.ContainsKey("TradeNo") ? rb["TradeNo"] : string.Empty));
                responseXEl.Add(new XElement("money_type", "CNY"));
                responseXEl.Add(new XElement("pay_info", payInfo));
            }
            catch (Exception ex)
            {
                Submit.Log("UnicomCertificate", "error--" + orderid + "----" + ex.Message);
                // Clears any fields added before the failure, so the error result holds only
                // return_code and MESSAGE.
                responseXEl.RemoveNodes();
                responseXEl.Add(new XElement("return_code", "FAIL"));
                responseXEl.Add(new XElement("MESSAGE", "系统异常：" + ex.Message));
            }
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(rootXml.ToString());
            return xd;
        }
    }
}
