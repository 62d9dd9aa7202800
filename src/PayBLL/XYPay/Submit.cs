/*
 * Wraps a member-payment and coupon JSON service in methods that each hand back an XML reply. The
 * constructor decrypts a settings file once and keeps the endpoint, the key and the isacronym flag
 * in fields that the later calls read. Each public method builds a request from a function name,
 * the key and a dictionary of operation fields, posts it, logs the raw reply and deserializes it
 * into a code, a message and data. A "200" code fills BODY/RETURN_DATA, while any other code or
 * any exception swaps in a HEAD-only error document. The int amount parameters are taken as cents
 * and sent in yuan.
 */
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PayBLL.XYPay.code;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.XYPay.code;

namespace PayBLL.XYPay
{
    /// <summary>
    /// Each public method posts one JSON request to the single apiurl endpoint. The request's
    /// function field picks the operation, and the call always returns an XmlDocument with a
    /// WU_ROOT/HEAD/BODY layout instead of throwing.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Read only by GetPayment, and set once by the constructor.
        /// </summary>
        private String isacronym;
        /// <summary>
        /// Every operation posts to this one address, so pointing the settings file elsewhere moves
        /// all operations together.
        /// </summary>
        private String apiurl;
        /// <summary>
        /// Copied into the key field of every request, and taken from the xykey element of the
        /// settings file.
        /// </summary>
        private String key;
        /// <summary>
        /// These values are operation names, not addresses. Each one is put into the request's
        /// function field and sent to apiurl, so changing a value changes which remote operation
        /// its method calls.
        /// </summary>
        private String create_url = "member/pay/code";
        private String query_url = "member/pay/check";
        private String refund_url = "member/pay/refund";
        private String balancequery_url = "balance/query";
        private String couponcheck_url = "coupon/code-check";
        private String couponverify_url = "coupon/code-use";
        private String couponrollback_url = "coupon/code-rollback";
        private String goodsCouponCalc_url = "market/goodsCouponCalc";

        /// <summary>
        /// filename names an encrypted settings file whose root element holds apiurl and xykey and
        /// may also hold isacronym.
        /// </summary>
        public Submit(String filename)
        {
            XElement xl = null;
            try
            {
                // The settings file is decrypted with this machine's MAC address as the key, so a
                // file prepared on one machine can only be read on that same machine.
                xl = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception err)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPayException", err.Message);
            }
            // Unlike isacronym, apiurl and xykey have no fallback. If either element is absent,
            // reading its Value throws and no instance is created. Both values are trimmed, so
            // whitespace around them in the file does not matter.
            apiurl = xl.Element("apiurl").Value.Trim();
            key = xl.Element("xykey").Value.Trim();
            // A missing or empty isacronym element becomes "0". GetPayment treats "0" as the case
            // that adds the prefix.
            isacronym = (xl.Element("isacronym") == null || string.IsNullOrEmpty(xl.Element("isacronym").Value)) ? "0" : xl.Element("isacronym").Value.Trim();
        }
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="money"></param>
        /// <param name="auth_code"></param>
        /// <returns></returns>
        public XmlDocument Pay(String order_id, int money, String auth_code)
        {
            XDocument doc;
            XElement body;
            // This is the success layout: an empty HEAD, with the fields in BODY/RETURN_DATA. The
            // failure layouts below replace doc as a whole, so body is then detached and anything
            // added to it afterwards is not returned.
            doc = XDocument.Parse("<WU_ROOT>"
                + "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>"
                + "</WU_ROOT>");
            body = new XElement("RETURN_DATA");
            // body has no parent yet, so Add attaches this same instance instead of a copy. That
            // is why the fields added to body later in the success branch appear inside doc.
            doc.Root.Add(new XElement("BODY", body));
            string response = string.Empty;
            try
            {
                // The request is one JSON object made of function, key and the body dictionary.
                // Only the dictionary differs between operations.
                XYRequestModel xrm = new XYRequestModel();
                xrm.function = create_url;
                xrm.key = key;
                Dictionary<string, object> body_pay = new Dictionary<string, object>();
                // Json.NET writes dictionary keys out as JSON field names, so each key's spelling
                // must match what the service expects.
                body_pay.Add("orderId", order_id);
                body_pay.Add("payCode", auth_code);
                // Amounts arrive in cents and are sent in yuan. The conversion to decimal first
                // keeps the fraction, so 1234 becomes 12.34 instead of 12.
                body_pay.Add("amount", Convert.ToDecimal(money) / 100);
                xrm.body = body_pay;
                HttpUtil http = new HttpUtil();
                // The reply text is logged and parsed as it is. If HttpPost throws, the catch
                // below builds the system-error reply.
                response = http.HttpPost(apiurl, JsonConvert.SerializeObject(xrm));
                // The raw reply is logged before it is parsed, so the log still holds it when
                // deserialization or a missing field throws below.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", order_id + "支付响应：" + response);
                // An empty reply string deserializes to null, so reading rm.code then throws and
                // the call ends in the system-error layout instead of the remote-error one.
                RetrunModel rm = JsonConvert.DeserializeObject<RetrunModel>(response);
                // Only code "200" counts as success. Any other code, including a null code, takes
                // the remote-error layout.
                if (rm.code == "200")
                {
                    // data is read through its string form so its fields can be indexed by name. A
                    // null data makes ToString throw, and text that is not a JSON object makes
                    // Parse throw. Both end in the catch.
                    JObject jdata = JObject.Parse(rm.data.ToString());
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", rm.message));
                    body.Add(new XElement("order_id", order_id));
                    // A missing field in data makes the indexer return null, and ToString then
                    // throws. That ends in the system-error layout, not a partial success.
                    body.Add(new XElement("pay_nd", (jdata["transactionId"]).ToString()));
                    body.Add(new XElement("money_type", "CNY"));
                    // XElement writes a decimal through XmlConvert, so 1234 cents always appears
                    // as 12.34 with a dot, whatever the current culture.
                    body.Add(new XElement("money", (Convert.ToDecimal(money) / 100)));
                    body.Add(new XElement("pay_info", "西亚会员支付_支付"));
                    body.Add(new XElement("payment", "西亚会员"));
                    // mobile and balance are copied as the service's own text, with no unit
                    // conversion, and both must be present in data.
                    body.Add(new XElement("mobile", (jdata["mobile"]).ToString()));
                    body.Add(new XElement("balance", (jdata["balance"]).ToString()));
                }
                else
                {
                    // HEAD/CODE is 200 on failure too. Callers tell failure apart by the filled
                    // HEAD with TITLE and MESSAGE and an empty BODY, not by CODE.
                    doc = XDocument.Parse(
                    "<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
                "<CODE>200</CODE>" +
                "<TITLE>西亚远程错误</TITLE>" +
                "<MESSAGE>" + rm.message + "</MESSAGE>" +
                 "</HEAD>" +
                "<BODY/>" +
                "</WU_ROOT>");
                    // rm.message is put into the XML text without escaping. A message containing <
                    // or & makes Parse throw before this log line, and the caller then gets the
                    // system-error layout instead.
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "支付异常:" + doc.ToString());
                }
            }
            catch (Exception err)
            {
                // Any exception from the request, parsing or field access ends here. The message
                // carries both err.Message and the full exception text.
                doc = XDocument.Parse(
                  "<WU_ROOT>" +
              "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
              "<CODE>200</CODE>" +
              "<TITLE>系统错误</TITLE>" +
              "<MESSAGE>" + System.Security.SecurityElement.Escape(err.Message + err?.ToString()) + "</MESSAGE>" +
               "</HEAD>" +
              "<BODY/>" +
              "</WU_ROOT>");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "下单异常:" + doc.ToString());
            }
            // The XDocument is turned into an XmlDocument by serializing it to a string and
            // loading that string again.
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="mobile"></param>
        /// <param name="logMonth"></param>
        /// <param name="balanceType"></param>
        /// <returns></returns>
        public XmlDocument Inquire(String orderId, String mobile, String logMonth, String balanceType)
        {
            // Uses the same reply layout and error handling as Pay. Only the request fields, the
            // success fields and the failure title differ.
            XDocument doc;
            XElement body;
            doc = XDocument.Parse("<WU_ROOT>"
                + "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>"
                + "</WU_ROOT>");
            body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));

            try
            {
                XYRequestModel xrm = new XYRequestModel();
                xrm.function = query_url;
                xrm.key = key;
                Dictionary<string, object> body_pay = new Dictionary<string, object>();
                // All four arguments are sent as given, with no checking, and a null argument goes
                // out as a JSON null value.
                body_pay.Add("orderId", orderId);
                body_pay.Add("mobile", mobile);
                body_pay.Add("logMonth", logMonth);
                body_pay.Add("balanceType", balanceType);
                xrm.body = body_pay;
                HttpUtil http = new HttpUtil();
                var response = http.HttpPost(apiurl, JsonConvert.SerializeObject(xrm));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", orderId + "查询响应：" + response);
                RetrunModel rm = JsonConvert.DeserializeObject<RetrunModel>(response);
                if (rm.code == "200")
                {
                    // Success here needs data to carry transactionId and changeAmount. Unlike Pay,
                    // mobile and balance are not read.
                    JObject jdata = JObject.Parse(rm.data.ToString());
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", rm.message));
                    body.Add(new XElement("order_id", orderId));
                    body.Add(new XElement("pay_nd", (jdata["transactionId"]).ToString()));
                    body.Add(new XElement("money_type", "CNY"));
                    // Unlike Pay, money here is the changeAmount value exactly as the service
                    // returns it, with no cents conversion.
                    body.Add(new XElement("money", (jdata["changeAmount"]).ToString()));
                    body.Add(new XElement("pay_info", "西亚支付_查询"));
                    body.Add(new XElement("payment", "西亚会员"));
                }
                else
                {
                    // The failure message puts rm.message first and rm.code second. Refund builds
                    // its message in the opposite order.
                    doc = XDocument.Parse(
                    "<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
                "<CODE>200</CODE>" +
        "<TITLE>查询失败</TITLE>" +
        "<MESSAGE>" + rm.message + ",支付状态：" + rm.code + "</MESSAGE>" +
         "</HEAD>" +
        "<BODY/>" +
        "</WU_ROOT>");
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "查询：" + doc.ToString());
                }
            }
            catch (Exception err)
            {
                doc = XDocument.Parse(
             "<WU_ROOT>" +
         "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
         "<CODE>200</CODE>" +
         "<TITLE>系统错误</TITLE>" +
         "<MESSAGE>" + System.Security.SecurityElement.Escape(err.Message + err?.ToString()) + "</MESSAGE>" +
          "</HEAD>" +
         "<BODY/>" +
         "</WU_ROOT>");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "查询异常：" + doc.ToString());
            }
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="amount"></param>
        /// <param name="mobile"></param>
        /// <param name="sourceId"></param>
        /// <returns></returns>
        public XmlDocument Refund(String orderId, int amount, String mobile, String sourceId)
        {
            XDocument doc;
            XElement body;
            doc = XDocument.Parse("<WU_ROOT>"
                + "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>"
                + "</WU_ROOT>");
            body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            try
            {
                XYRequestModel xrm = new XYRequestModel();
                xrm.function = refund_url;
                xrm.key = key;
                Dictionary<string, object> body_refund = new Dictionary<string, object>();
                body_refund.Add("orderId", orderId);
                body_refund.Add("mobile", mobile);
                // Converted in the same way as Pay's amount, so 1999 goes out as 19.99. The sign
                // and size of amount are not checked.
                body_refund.Add("amount", Convert.ToDecimal(amount) / 100);
                body_refund.Add("sourceId", sourceId);
                xrm.body = body_refund;
                HttpUtil http = new HttpUtil();
                var response = http.HttpPost(apiurl, JsonConvert.SerializeObject(xrm));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", orderId + "退款响应：" + response);
                RetrunModel rm = JsonConvert.DeserializeObject<RetrunModel>(response);
                // Success reads nothing from rm.data, so a 200 reply counts as a completed refund
                // even when data is missing or null.
                if (rm.code == "200")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", rm.message));
                    // In a refund reply, order_id holds sourceId and pay_nd holds orderId, the
                    // reverse of how Pay fills them. Callers read the fields in this order.
                    body.Add(new XElement("order_id", sourceId));
                    body.Add(new XElement("pay_nd", orderId));
                    body.Add(new XElement("money_type", "CNY"));
                    // For example, a refund amount of 500 cents is reported as 5.
                    body.Add(new XElement("money", (Convert.ToDecimal(amount) / 100).ToString()));
                    body.Add(new XElement("pay_info", "西亚支付_退款"));
                    body.Add(new XElement("payment", "西亚会员"));
                }
                else
                {
                    // Here the code comes before the message, the reverse of Inquire and
                    // BalanceQuery.
                    doc = XDocument.Parse(
                    "<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
                "<CODE>200</CODE>" +
        "<TITLE>退款失败</TITLE>" +
        "<MESSAGE>" + rm.code + ",支付状态：" + rm.message + "</MESSAGE>" +
         "</HEAD>" +
        "<BODY/>" +
        "</WU_ROOT>");
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "退款失败：" + doc.ToString());
                }
            }
            catch (Exception err)
            {
                doc = XDocument.Parse(
              "<WU_ROOT>" +
          "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
          "<CODE>200</CODE>" +
          "<TITLE>系统错误</TITLE>" +
          "<MESSAGE>" + System.Security.SecurityElement.Escape(err.Message + err?.ToString()) + "</MESSAGE>" +
           "</HEAD>" +
          "<BODY/>" +
          "</WU_ROOT>");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "退款异常:" + doc.ToString());
            }
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
        /// <summary>
        /// 余额查询
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public XmlDocument BalanceQuery(String mobile)
        {
            XDocument doc;
            XElement body;
            doc = XDocument.Parse("<WU_ROOT>"
                + "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>"
                + "</WU_ROOT>");
            body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            try
            {
                XYRequestModel xrm = new XYRequestModel();
                xrm.function = balancequery_url;
                xrm.key = key;
                Dictionary<string, object> body_query = new Dictionary<string, object>();
                // Only mobile is sent, so the request carries no order number or amount.
                body_query.Add("mobile", mobile);
                xrm.body = body_query;
                HttpUtil http = new HttpUtil();
                var response = http.HttpPost(apiurl, JsonConvert.SerializeObject(xrm));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", mobile + "余额查询响应：" + response);
                RetrunModel rm = JsonConvert.DeserializeObject<RetrunModel>(response);
                if (rm.code == "200")
                {
                    // data must carry availableAmount and memberId, or the success layout is
                    // abandoned for the system-error one.
                    JObject jdata = JObject.Parse(rm.data.ToString());
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", rm.message));
                    // A balance query has no order, so the common fields are present but empty.
                    // This keeps the same RETURN_DATA layout as the other operations.
                    body.Add(new XElement("order_id", ""));
                    body.Add(new XElement("pay_nd", ""));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", ""));
                    body.Add(new XElement("pay_info", "西亚支付_余额查询"));
                    body.Add(new XElement("payment", "西亚会员"));
                    // availableAmount is placed as the service's text, with no cents conversion,
                    // unlike the amounts this class sends.
                    body.Add(new XElement("availableAmount", (jdata["availableAmount"]).ToString()));
                    body.Add(new XElement("memberId", (jdata["memberId"]).ToString()));
                }
                else
                {
                    // This failure title and message order are the same as Inquire's, so HEAD
                    // alone does not show which of the two queries failed.
                    doc = XDocument.Parse(
                    "<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
                "<CODE>200</CODE>" +
        "<TITLE>查询失败</TITLE>" +
        "<MESSAGE>" + rm.message + ",支付状态：" + rm.code + "</MESSAGE>" +
         "</HEAD>" +
        "<BODY/>" +
        "</WU_ROOT>");
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "查询：" + doc.ToString());
                }
            }
            catch (Exception err)
            {
                doc = XDocument.Parse(
              "<WU_ROOT>" +
          "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
          "<CODE>200</CODE>" +
          "<TITLE>系统错误</TITLE>" +
          "<MESSAGE>" + System.Security.SecurityElement.Escape(err.Message + err?.ToString()) + "</MESSAGE>" +
           "</HEAD>" +
          "<BODY/>" +
          "</WU_ROOT>");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "查询异常：" + doc.ToString());
            }
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
        /// <summary>
        /// 优惠券核销
        /// </summary>
        /// <param name="code"></param>
        /// <param name="transaction_id"></param>
        /// <param name="use_discount"></param>
        /// <returns></returns>
        public XmlDocument CouponVerify(string code, string transaction_id, int use_discount, string operat, string organ)
        {
            XDocument doc;
            XElement body;
            doc = XDocument.Parse("<WU_ROOT>"
                + "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>"
                + "</WU_ROOT>");
            body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            try
            {
                XYRequestModel xrm = new XYRequestModel();
                xrm.function = couponverify_url;
                xrm.key = key;
                Dictionary<string, object> body_query = new Dictionary<string, object>();
                // code and transaction_id are sent unchanged. The keys follow the service's field
                // names, not the parameter names.
                body_query.Add("code", code);
                body_query.Add("transaction_id", transaction_id);
                // use_discount is in cents and is sent in yuan, so 250 goes out as 2.5.
                body_query.Add("use_discount", Convert.ToDecimal(use_discount) / 100);
                // Two parameters are renamed on the wire: operat goes out as operator, and organ
                // goes out as store_id.
                body_query.Add("operator", operat);
                body_query.Add("store_id", organ);
                xrm.body = body_query;
                HttpUtil http = new HttpUtil();
                var response = http.HttpPost(apiurl, JsonConvert.SerializeObject(xrm));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", code + "优惠券核销响应：" + response);
                RetrunModel rm = JsonConvert.DeserializeObject<RetrunModel>(response);
                if (rm.code == "200")
                {
                    // Only coupon_code_id is taken from data. transaction_id and organ in the
                    // reply are the caller's own inputs echoed back.
                    JObject jdata = JObject.Parse(rm.data.ToString());
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", rm.message));
                    // The order and money fields stay empty, as in the other operations that move
                    // no payment, so the reply keeps the common layout.
                    body.Add(new XElement("order_id", ""));
                    body.Add(new XElement("pay_nd", ""));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", ""));
                    body.Add(new XElement("pay_info", "西亚支付_优惠券核销"));
                    body.Add(new XElement("payment", "西亚会员"));
                    body.Add(new XElement("coupon_code_id", (jdata["coupon_code_id"]).ToString()));
                    body.Add(new XElement("transaction_id", transaction_id));
                    body.Add(new XElement("organ", organ));
                }
                else
                {
                    doc = XDocument.Parse(
                    "<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
                "<CODE>200</CODE>" +
        "<TITLE>优惠券核销失败</TITLE>" +
        "<MESSAGE>" + rm.message + ",支付状态：" + rm.code + "</MESSAGE>" +
         "</HEAD>" +
        "<BODY/>" +
        "</WU_ROOT>");
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "优惠券核销：" + doc.ToString());
                }
            }
            catch (Exception err)
            {
                doc = XDocument.Parse(
              "<WU_ROOT>" +
          "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
          "<CODE>200</CODE>" +
          "<TITLE>系统错误</TITLE>" +
          "<MESSAGE>" + System.Security.SecurityElement.Escape(err.Message + err?.ToString()) + "</MESSAGE>" +
           "</HEAD>" +
          "<BODY/>" +
          "</WU_ROOT>");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "优惠券核销异常：" + doc.ToString());
            }
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
        /// <summary>
        /// 优惠券校验
        /// </summary>
        /// <param name="code"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        public XmlDocument CouponCheck(string code, int channel, string organ)
        {
            XDocument doc;
            XElement body;
            doc = XDocument.Parse("<WU_ROOT>"
                + "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>"
                + "</WU_ROOT>");
            body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            try
            {
                XYRequestModel xrm = new XYRequestModel();
                xrm.function = couponcheck_url;
                xrm.key = key;
                Dictionary<string, object> body_query = new Dictionary<string, object>();
                // organ is not sent to the service. It is used only for the local store check
                // after the reply arrives.
                body_query.Add("code", code);
                // channel is an int and is serialized as a JSON number, while XYgoodsCouponCalc
                // sends its channel as the string "3".
                body_query.Add("channel", channel);
                xrm.body = body_query;
                // The request parameters are logged before the call as well, so a failed check can
                // be traced with its inputs.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay-优惠券校验-参数", String.Format("code：{0}，channel：{1}", code, channel));
                HttpUtil http = new HttpUtil();
                var response = http.HttpPost(apiurl, JsonConvert.SerializeObject(xrm));

                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", code + "优惠券校验响应：" + response);
                RetrunModel rm = JsonConvert.DeserializeObject<RetrunModel>(response);
                if (rm.code == "200")
                {
                    // data is read three times: logged here, deserialized into dataclas for the
                    // store list, and parsed again as a JObject for checkdata.
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", code + "优惠券校验响应data：" + rm.data.ToString());
                    dataclas pa = JsonConvert.DeserializeObject<dataclas>(rm.data.ToString());



                    // A null or empty store_list is treated as valid for every store and falls
                    // through to the unconditional success branch below.
                    if (pa!=null&&pa.store_list!=null&&pa.store_list.Count>0)
                    {
                        // The store match is an exact, case-sensitive string comparison against
                        // organ.
                        if(pa.store_list.FirstOrDefault(a=>a==organ)!=null)
                        {
                            // For example, with store_list ["S01","S02"], an organ of "S02"
                            // reaches this line. An organ of "s02" takes the throw below. A null
                            // organ also throws, because FirstOrDefault returns null whether or
                            // not the list holds a null entry.
                            body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("MESSAGE", rm.message));
                            body.Add(new XElement("order_id", ""));
                            body.Add(new XElement("pay_nd", ""));
                            body.Add(new XElement("money_type", "CNY"));
                            body.Add(new XElement("money", ""));
                            body.Add(new XElement("pay_info", "西亚支付_优惠券校验"));
                            body.Add(new XElement("payment", "西亚会员"));
                            // checkdata holds the service's data object re-serialized as compact
                            // JSON, so callers parse it themselves.
                            body.Add(new XElement("checkdata", JsonConvert.SerializeObject(JObject.Parse(rm.data.ToString()))));
                        }
                        else
                        {
                            // A store mismatch is raised as an exception, so it reaches the caller
                            // through the system-error layout carrying this text, not through the
                            // remote-error layout.
                            throw new Exception("此优惠券无法在当前门店"+organ + "使用,请检查数据" + rm.data.ToString());
                        }
                    }
                    else
                    {
                        // Both success branches build the same fields, so the reply does not show
                        // whether the coupon had a store list.
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", rm.message));
                        body.Add(new XElement("order_id", ""));
                        body.Add(new XElement("pay_nd", ""));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", ""));
                        body.Add(new XElement("pay_info", "西亚支付_优惠券校验"));
                        body.Add(new XElement("payment", "西亚会员"));
                        body.Add(new XElement("checkdata", JsonConvert.SerializeObject(JObject.Parse(rm.data.ToString()))));
                    }


                }
                else
                {
                    doc = XDocument.Parse(
                    "<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
                "<CODE>200</CODE>" +
        "<TITLE>优惠券校验失败</TITLE>" +
        "<MESSAGE>" + rm.message + ",支付状态：" + rm.code + "</MESSAGE>" +
         "</HEAD>" +
        "<BODY/>" +
        "</WU_ROOT>");
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "优惠券校验：" + doc.ToString());
                }
            }
            catch (Exception err)
            {
                // The store-mismatch exception also lands here. Its text, including the data JSON,
                // is escaped into MESSAGE under the system-error title.
                doc = XDocument.Parse(
              "<WU_ROOT>" +
          "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
          "<CODE>200</CODE>" +
          "<TITLE>系统错误</TITLE>" +
          "<MESSAGE>" + System.Security.SecurityElement.Escape(err.Message + err?.ToString()) + "</MESSAGE>" +
           "</HEAD>" +
          "<BODY/>" +
          "</WU_ROOT>");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "优惠券校验异常：" + doc.ToString());
            }
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
        /// <summary>
        /// 优惠券退回
        /// </summary>
        /// <param name="code"></param>
        /// <param name="operat"></param>
        /// <returns></returns>
        public XmlDocument CouponRollback(string code, string operat)
        {
            XDocument doc;
            XElement body;
            doc = XDocument.Parse("<WU_ROOT>"
                + "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>"
                + "</WU_ROOT>");
            body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            try
            {
                XYRequestModel xrm = new XYRequestModel();
                xrm.function = couponrollback_url;
                xrm.key = key;
                Dictionary<string, object> body_query = new Dictionary<string, object>();
                // Only the coupon code and the operator are sent, with no store or order field.
                body_query.Add("code", code);
                body_query.Add("operator", operat);
                xrm.body = body_query;
                HttpUtil http = new HttpUtil();
                var response = http.HttpPost(apiurl, JsonConvert.SerializeObject(xrm));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", code + "优惠券退回响应：" + response);
                RetrunModel rm = JsonConvert.DeserializeObject<RetrunModel>(response);
                // Success reads no field from rm.data, so a 200 reply is accepted whatever data
                // holds.
                if (rm.code == "200")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", rm.message));
                    body.Add(new XElement("order_id", ""));
                    body.Add(new XElement("pay_nd", ""));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", ""));
                    // couponCalc holds the whole raw reply text, not just its data part.
                    body.Add(new XElement("couponCalc", (response)));
                    body.Add(new XElement("pay_info", "西亚支付_优惠券退回"));
                    body.Add(new XElement("payment", "西亚会员"));
                }
                else
                {
                    doc = XDocument.Parse(
                    "<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
                "<CODE>200</CODE>" +
        "<TITLE>优惠券退回失败</TITLE>" +
        "<MESSAGE>" + rm.message + ",支付状态：" + rm.code + "</MESSAGE>" +
         "</HEAD>" +
        "<BODY/>" +
        "</WU_ROOT>");
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "优惠券核销：" + doc.ToString());
                }
            }
            catch (Exception err)
            {
                doc = XDocument.Parse(
              "<WU_ROOT>" +
          "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
          "<CODE>200</CODE>" +
          "<TITLE>系统错误</TITLE>" +
          "<MESSAGE>" + System.Security.SecurityElement.Escape(err.Message + err?.ToString()) + "</MESSAGE>" +
           "</HEAD>" +
          "<BODY/>" +
          "</WU_ROOT>");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "优惠券退回异常：" + doc.ToString());
            }
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }
        /// <summary>
        /// 优惠券计算
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="mobile"></param>
        /// <param name="verifyCode"></param>
        /// <param name="goods"></param>
        /// <returns></returns>
        public XmlDocument XYgoodsCouponCalc(string storeId, string mobile, string verifyCode, string goods)
        {
            XDocument doc;
            XElement body;
            doc = XDocument.Parse("<WU_ROOT>"
                + "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>"
                + "</WU_ROOT>");
            body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            try
            {
                // goods is a JSON array of PostGoods. If it deserializes to null, an empty list is
                // sent and the JSON goes out as "[]". Malformed JSON throws into the system-error
                // layout.
                var postGoods = JsonConvert.DeserializeObject<List<PostGoods>>(goods);
                
                List<XYgoods> xyGoodsList = new List<XYgoods>();
                if (postGoods != null)
                {
                    // Each PostGoods is mapped field by field: goods_id to code, quantity to qty,
                    // and price to price. price is copied as it is, without the cents conversion
                    // that the int amounts in this class get. List order is kept.
                    postGoods.ToList().ForEach(x =>
                    {
                        xyGoodsList.Add(new XYgoods()
                        {
                            code = x.goods_id,
                            qty = x.quantity,
                            price = x.price
                        });
                    });
                }
               var goodsJson = JsonConvert.SerializeObject(xyGoodsList);
                XYRequestModel xrm = new XYRequestModel();
                xrm.function = goodsCouponCalc_url;
                xrm.key = key;
                Dictionary<string, object> body_query = new Dictionary<string, object>();
                // storeId, mobile and verifyCode are passed through unchanged, with no checking.
                body_query.Add("storeId", storeId);
                body_query.Add("mobile", mobile);
                body_query.Add("verifyCode", verifyCode);
                // The goods list is added as a JSON string, so it ends up as a string value nested
                // inside the request JSON, not as an array.
                body_query.Add("goods", goodsJson);
                // The channel is fixed at "3" for every price calculation.
                body_query.Add("channel", "3");
                xrm.body = body_query;
                HttpUtil http = new HttpUtil();
                var response = http.HttpPost(apiurl, JsonConvert.SerializeObject(xrm));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "优惠券计算响应：" + response);
                RetrunModel rm = JsonConvert.DeserializeObject<RetrunModel>(response);
                // As in CouponRollback, success reads nothing from data. The calculated result
                // reaches the caller only through couponCalc.
                if (rm.code == "200")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", rm.message));
                    // The elements here are in a different order from the other replies, with
                    // pay_nd before order_id and couponCalc before money_type. Callers that read
                    // by element name are not affected.
                    body.Add(new XElement("pay_nd", ""));
                    body.Add(new XElement("order_id", ""));
                    // couponCalc carries the whole raw reply, so callers read the calculated
                    // prices from it.
                    body.Add(new XElement("couponCalc", (response)));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", ""));
                    body.Add(new XElement("pay_info", "西亚支付_优惠券计算"));
                    body.Add(new XElement("payment", "西亚会员"));
                }
                else
                {
                    doc = XDocument.Parse(
                    "<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
                "<CODE>200</CODE>" +
        "<TITLE>优惠券退回失败</TITLE>" +
        "<MESSAGE>" + rm.message + ",支付状态：" + rm.code + "</MESSAGE>" +
         "</HEAD>" +
        "<BODY/>" +
        "</WU_ROOT>");
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "优惠券核销：" + doc.ToString());
                }
            }
            catch (Exception err)
            {
                doc = XDocument.Parse(
              "<WU_ROOT>" +
          "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + "<TYPE>REMOTEACCESS</TYPE>" +
          "<CODE>200</CODE>" +
          "<TITLE>系统错误</TITLE>" +
          "<MESSAGE>" + System.Security.SecurityElement.Escape(err.Message + err?.ToString()) + "</MESSAGE>" +
           "</HEAD>" +
          "<BODY/>" +
          "</WU_ROOT>");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYPay", "优惠券计算异常：" + doc.ToString());
            }
            // As in every public method, an XmlDocument is returned whether the call succeeded,
            // failed remotely or threw.
            XmlDocument result = new XmlDocument();
            result.LoadXml(doc.ToString());
            return result;
        }

        /// <summary>
        /// 获取二维码支付属性
        /// </summary>
        /// <param name="pay_Type"></param>
        /// <returns></returns>
        private string GetPayment(String pay_Type)
        {
            // payment starts empty, so without the prefix the result is just the name chosen by
            // the switch.
            String payment = "";
            // The prefix is added only when isacronym is "0" or empty. Any other value leaves the
            // plain name.
            if (isacronym == "0" || String.IsNullOrEmpty(isacronym))
            {
                payment = "gardatro";
            }
            // pay_Type is compared as an exact string, so "01" matches, but "1" or " 01" falls to
            // default and the result is "其他".
            switch (pay_Type)
            {
                case "02":
                    payment += "支付宝";
                    break;
                case "01":
                    payment += "微信";
                    break;
                case "03":
                    payment += "京东";
                    break;
                case "04":
                    payment += "融e联";
                    break;
                case "05":
                    payment += "云闪付";
                    break;
                case "06":
                    payment += "工银二维码";
                    break;
                // An unknown pay_Type replaces the whole string, so "其他" never carries the prefix.
                default:
                    payment = "其他";
                    break;
            }
            return payment;
        }
    }
}
