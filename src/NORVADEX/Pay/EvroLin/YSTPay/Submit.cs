/*
 * Builds XML requests for the gateway reached through com.sprite.ystpay.YSTMain, sends them, and
 * rewrites the XML reply into a WU_ROOT/BODY/RETURN_DATA document. Pay, Inquire and Refund each
 * start from _init, which supplies the request type, the account and the password that the static
 * constructor loads once. Each then adds its own fields and hands the text to _remote together
 * with a type string and an auth type. _remote sets return_code from the reply's result and
 * status, then adds payment fields for successful non-refund calls or refund fields for successful
 * refunds. Pay and Inquire send unsupported auth types to NoPay.Submit instead of the gateway.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.YSTPay
{
    /// <summary>
    /// 银商支付系统
    /// </summary>
    public sealed class Submit
    {
        /// <summary>
        /// Shared by every instance; written only by the static constructor and read by _init for
        /// each request.
        /// </summary>
        private static string _password;

        /// <summary>
        /// Runs once before first use. If ystpay.config in the application base directory cannot be
        /// loaded or parsed, the catch returns and _password stays empty; otherwise a non-blank
        /// trimmed password element replaces it.
        /// </summary>
        static Submit()
        {
            _password = string.Empty;

            XElement doc = null;
            try
            {
                doc = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "ystpay.config").Root;
            }
            catch (Exception)
            {
                return;
            }

            if (doc.Element("password") != null && !string.IsNullOrEmpty(doc.Element("password").Value.Trim()))
                _password = doc.Element("password").Value.Trim();
        }
        /// <summary>
        /// A null or empty organ becomes an empty account element, so all three children are always
        /// present. Callers append their own fields to Root afterwards.
        /// </summary>
        private XDocument _init(string organ, string requestType)
        {
            return new XDocument(
                new XElement("data",
                    new XElement("request_type", requestType),
                    new XElement("account", string.IsNullOrEmpty(organ) ? string.Empty : organ),
                    new XElement("password", _password)
                    )
                );
        }
        /// <summary>
        /// type picks the payment block (any value but "refund", compared ignoring case) or the
        /// refund block; authtype only picks the payment label. Any exception, from the remote
        /// call, from parsing or from reading a reply element, is caught and becomes a RESPONSE
        /// document instead of WU_ROOT, so callers can get either root name.
        /// </summary>
        private XmlDocument _remote(string inData, string type, string authtype)
        {
            string xmlstring = string.Empty;
            try
            {
                com.sprite.ystpay.YSTMain yst = new com.sprite.ystpay.YSTMain();

                // The reply comes back as XML text through the out parameter. It is loaded into an
                // XmlDocument and then parsed again as XDocument so the code below can use LINQ to
                // XML.
                yst.YSTUnitivePay(inData, out xmlstring);

                XmlDocument outXml = new XmlDocument();
                outXml.LoadXml(xmlstring);

                XElement ystbody = XDocument.Parse(outXml.InnerXml).Root;

                // HEAD carries only namespace declarations; every returned field goes under
                // BODY/RETURN_DATA in the order it is added below.
                XDocument wudoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                XElement wubody = new XElement("RETURN_DATA");
                wudoc.Root.Add(new XElement("BODY", wubody));
                wubody.Add(new XElement("company", "思铂睿"));
                // Only 00002 and 00003 add a payment element; 00004 and the empty auth type that
                // Refund passes add none.
                if (authtype == "00002")
                    wubody.Add(new XElement("payment", "微信"));
                if (authtype == "00003")
                    wubody.Add(new XElement("payment", "QQ支付"));

                #region 返回码

                // Example: result "y" with status "s" gives SUCCESS because both comparisons
                // ignore case; status "W" with any result gives USER_PAYING plus an empty pay_nd;
                // result "N" with status "S" falls to SYSTEM_ERROR.
                if (ystbody.Element("result") != null || ystbody.Element("status") != null)
                {
                    if (ystbody.Element("result").Value.Equals("Y", StringComparison.CurrentCultureIgnoreCase) && ystbody.Element("status").Value.Equals("S", StringComparison.CurrentCultureIgnoreCase))
                        wubody.Add(new XElement("return_code", "SUCCESS"));
                    else if(ystbody.Element("status") != null && ystbody.Element("status").Value.Equals("W", StringComparison.CurrentCultureIgnoreCase))
                    {
                        wubody.Add(new XElement("return_code", "USER_PAYING"));
                        wubody.Add(new XElement("pay_nd", ""));
                    }
                    else
                        wubody.Add(new XElement("return_code", "SYSTEM_ERROR"));
                }
                else
                    wubody.Add(new XElement("return_code", "SYSTEM_ERROR"));

                #endregion

                #region 错误描述

                // The msg text is copied whatever the outcome, so success replies carry it too.
                wubody.Add(new XElement("MESSAGE", ystbody.Element("msg").Value));

                #endregion

                #region 付款成功

                if (ystbody.Element("result") != null || ystbody.Element("status") != null)
                {
                    // Taken for both pay and inquire calls, so a successful query returns the same
                    // order and amount fields as a successful payment.
                    if (ystbody.Element("result").Value.Equals("Y", StringComparison.CurrentCultureIgnoreCase) && ystbody.Element("status").Value.Equals("S", StringComparison.CurrentCultureIgnoreCase) && !type.Equals("refund", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // pay_nd is the gateway's trans_seq; Refund takes this value as pay_nd and
                        // sends it back as trans_seq.
                        wubody.Add(new XElement("order_id", ystbody.Element("req_seq").Value));
                        wubody.Add(new XElement("pay_nd", ystbody.Element("trans_seq").Value));
                        wubody.Add(new XElement("money_type", "CNY"));
                        wubody.Add(new XElement("money", ystbody.Element("total_fee").Value));
                        // A missing cash_fee is written as 0 but a missing coupon_fee as empty
                        // text, while the refund branch below writes 0 for both.
                        wubody.Add(new XElement("pay_info", "现金:" + (ystbody.Element("cash_fee") == null ? "0" : ystbody.Element("cash_fee").Value) + ",优惠:" + (ystbody.Element("coupon_fee") == null ? "" : ystbody.Element("coupon_fee").Value) + ""));

                        StringBuilder js_detail = new StringBuilder();
                        // pay_detail is a JSON object keyed by position: key "0" always holds the
                        // cash entry with type 1 and code "0". The cash value goes in as raw text,
                        // so it must already be numeric for the JSON to parse.
                        js_detail.Append("{ \"0\" : { \"type\" : 1, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + (ystbody.Element("cash_fee") == null ? "0" : ystbody.Element("cash_fee").Value) + " } ");


                        if (ystbody.Element("promotion_detail") != null)
                        {
                            // promotion_detail carries a JSON array whose objects are mapped onto
                            // YSTPayDetail.
                            List<YSTPayDetail> listdetail = Newtonsoft.Json.JsonConvert.DeserializeObject<List<YSTPayDetail>>(ystbody.Element("promotion_detail").Value);

                            // Starts at 1 because key 0 holds cash; two promotions give the keys
                            // 0, 1 and 2.
                            int k = 1;

                            foreach (var detail in listdetail)
                            {
                                // Promotion amounts arrive in yuan and are converted to fen with
                                // rounding, for example "1.50" becomes 150. Type "d" maps to 2
                                // and everything else to 3. id and name are inserted unescaped.
                                js_detail.Append(", \"" + k.ToString() + "\" : { \"type\" : " + (detail.type.ToLower().Equals("d") ? "2" : "3") + ", \"code\" : \"" + detail.id + "\", \"name\" : \"" + detail.name + "\", \"money\" : " + ((int)Math.Round(double.Parse(detail.amount) * 100)).ToString() + " } ");
                                k++;
                            }


                        }
                        // Closes the object opened with the cash entry; without promotion_detail
                        // only key 0 is present.
                        js_detail.Append("}");
                        wubody.Add(new XElement("pay_detail", js_detail.ToString()));
                    }
                }

                #endregion

                #region 退款成功

                if (ystbody.Element("result") != null || ystbody.Element("status") != null)
                {
                    // For refunds pay_nd holds refund_seq rather than a payment serial.
                    if (ystbody.Element("result").Value.Equals("Y", StringComparison.CurrentCultureIgnoreCase) && ystbody.Element("status").Value.Equals("S", StringComparison.CurrentCultureIgnoreCase) && type.Equals("refund", StringComparison.CurrentCultureIgnoreCase))
                    {
                        wubody.Add(new XElement("pay_nd", ystbody.Element("refund_seq").Value));
                        wubody.Add(new XElement("money_type", "CNY"));
                        wubody.Add(new XElement("money", ystbody.Element("total_fee").Value));
                        wubody.Add(new XElement("refund_fee", ystbody.Element("refund_fee").Value));

                        wubody.Add(new XElement("refund_info", "现金:" + (ystbody.Element("cash_fee") == null ? "0" : ystbody.Element("cash_fee").Value) + ",优惠:" + (ystbody.Element("coupon_fee") == null ? "0" : ystbody.Element("coupon_fee").Value) + ""));
                    }
                }

                #endregion

                XmlDocument xd = new XmlDocument();
                xd.LoadXml(wudoc.ToString());
                return xd;
            }
            catch (Exception ex)
            {
                XmlDocument xd = new XmlDocument();

                // Escape turns characters such as < and & in the exception text into entities, so
                // LoadXml accepts the concatenated string.
                string errxml = "<RESPONSE>";
                errxml = errxml + "<return_code>SYSTEM_ERROR</return_code>";
                errxml = errxml + "<MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE>";
                errxml = errxml + "</RESPONSE>";

                xd.LoadXml(errxml);
                return xd;

            }
        }

        /// <summary>
        /// money is written unchanged as total_fee. Auth types other than 00002, 00003 and 00004
        /// never reach the gateway and get NoPay's result instead.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, string auth_code, string rec_organ, string goods_info)
        {
            if (!auth_type.Equals("00002") && !auth_type.Equals("00003") && !auth_type.Equals("00004"))
            {
                return new NORVADEX.Pay.EvroLin.NoPay.Submit().NoPay(auth_type);
            }
            var doc = _init(rec_organ, "unitive_pay_request");
            doc.Root.Add(new XElement("channel", PayTypeCode(auth_type)));
            doc.Root.Add(new XElement("req_seq", order_id));
            doc.Root.Add(new XElement("total_fee", money));
            doc.Root.Add(new XElement("auth_code", auth_code));

            // Blank subject or goods_info leave out prod_info and prod_details entirely.
            if (!string.IsNullOrEmpty(subject))
                doc.Root.Add(new XElement("prod_info", subject));
            if (!string.IsNullOrEmpty(goods_info))
                doc.Root.Add(new XElement("prod_details", goods_info));

            return _remote(doc.ToString(), "pay", auth_type);
        }
        /// <summary>
        /// Queries by ori_seq, the original order id. The type passed is "inquire", so a successful
        /// reply is mapped with the payment fields.
        /// </summary>
        public XmlDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ)
        {
            if (!auth_type.Equals("00002") && !auth_type.Equals("00003") && !auth_type.Equals("00004"))
            {
                return new NORVADEX.Pay.EvroLin.NoPay.Submit().NoPay(auth_type);
            }
            var doc = _init(rec_organ, "unitive_query_pay_request");
            doc.Root.Add(new XElement("channel", PayTypeCode(auth_type)));
            doc.Root.Add(new XElement("ori_seq", order_id));
            return _remote(doc.ToString(), "inquire", auth_type);
        }
        /// <summary>
        /// Sends no channel and does no auth type check. It passes an empty auth type, so the reply
        /// never carries a payment element. req_seq is the new refund id and trans_seq the gateway
        /// serial from the payment.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string reason)
        {
            var doc = _init(rec_organ, "unitive_refund_request");
            doc.Root.Add(new XElement("req_seq", refund_id));
            doc.Root.Add(new XElement("trans_seq", pay_nd));
            doc.Root.Add(new XElement("refund_fee", refund_fee));
            doc.Root.Add(new XElement("reason", string.IsNullOrEmpty(reason) ? "无理由退款" : reason));

            return _remote(doc.ToString(), "refund", "");
        }

        /// <summary>
        /// Pay and Inquire filter their auth type first, so they only reach the three mapped cases;
        /// any other code yields an empty channel.
        /// </summary>
        private string PayTypeCode(string code)
        {
            string strcode = string.Empty;
            switch (code)
            {
                case "00002":
                    strcode = "W";
                    break;

                case "00003":
                    strcode = "Q";
                    break;
                case "00004":
                    strcode = "Y";
                    break;
                default:
                    strcode = "";
                    break;
            }
            return strcode;
        }
    }
    /// <summary>
    /// amount stays a string and is parsed with double.Parse under the current culture when
    /// pay_detail is built.
    /// </summary>
    public sealed class YSTPayDetail
    {
        public string id { get; set; }
        public string name { get; set; }
        public string amount { get; set; }
        public string type { get; set; }
    }
}
