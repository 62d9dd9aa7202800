/*
 * Takes payments, looks them up and refunds them through a JSON HTTP API, and returns each result
 * as an XmlDocument under WU_ROOT with HEAD and BODY/RETURN_DATA. The constructor decrypts the
 * configuration file with the machine's MAC address and fills api, mch_id, terminal_id, isRsa and
 * isacronym, which every later call reads. When isRsa is "true", Pay, Inquire and Refund hand the
 * whole call to BMPPayRSA.Submit, built from the same file. Otherwise each builds a key-sorted
 * parameter set, signs it with an MD5 digest, posts it and logs both sides. Pay falls back to
 * Inquire, which polls through Query, when a payment is still pending or the network fails.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Utils;
using NORVADEX.Pay.EvroLin.BMPPayRSA.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.BMPPay
{
    public class Submit
    {
        /// <summary>
        /// Controls the wording GetPayType returns: "0", "1" and "2" choose a fixed format, and any
        /// other value is returned as the label itself. The constructor sets it to "0" when the
        /// element is missing or empty.
        /// </summary>
        string isacronym { get; set; }
        string api { get; set; }
        string mch_id { get; set; }
        string terminal_id { get; set; }
        /// <summary>
        /// Only the exact string "true" routes calls to the RSA variant; "True" or "1" keep this
        /// class's MD5 path.
        /// </summary>
        string isRsa { get; set; }


        /// <summary>
        /// Kept so that each RSA hand-off can build BMPPayRSA.Submit from the same configuration
        /// file.
        /// </summary>
        string Filename { get; set; }

        /// <summary>
        /// Reads the encrypted configuration once. If DecryptFile returns null, every setting stays
        /// null, and later requests go to a null api with null merchant fields.
        /// </summary>
        public Submit(string filename)
        {
            Filename = filename;
            XElement xe = null;
            try
            {
                // The decryption key comes from the current machine's MAC address, so a file
                // prepared for one machine only opens on the machine whose MAC address it was made
                // with.
                xe = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xe != null)
                {
                    api = xe.Element("api")?.Value;
                    // Missing or empty values fall back to "0", the prefixed labelling in
                    // GetPayType. Other values are trimmed, so " 1 " acts as "1".
                    isacronym = xe.Element("isacronym") == null || String.IsNullOrEmpty(xe.Element("isacronym").Value) ? "0" : xe.Element("isacronym").Value.Trim();
                    mch_id = xe.Element("mch_id")?.Value;
                    terminal_id = xe.Element("terminal_id")?.Value;
                    isRsa = xe.Element("isRsa")?.Value;
                }
            }
            catch (Exception ex)
            {
                // Every load failure is rethrown as a plain Exception whose text joins the
                // original message and the inner message.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="order_id">订单号：商户系统的订单号</param>
        /// <param name="money">交易金额：人民的金额总数，以分为单位</param>
        /// <param name="auth_code">支付授权码</param>
        /// <param name="rec_organ">机构编号</param>
        /// <param name="rec_device">收银机编号</param>
        /// <param name="rec_man">收银员编号</param>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money,decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man,string goods_info, ref PayRecord.PayRecord pr)
        {
            // Skeleton of a successful reply: the success branch fills RETURN_DATA. Every failure
            // branch replaces doc with a new document whose HEAD carries TYPE, CODE 200, TITLE and
            // MESSAGE, and whose BODY is empty.
            XDocument doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/>" + "</WU_ROOT>");
            XElement bodyxe = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", bodyxe));
            string responseMessage = "";
            try
            {
                // The hand-off sits inside the try, so a WebException thrown by the RSA variant's
                // Pay also reaches the catch below and triggers a lookup.
                if (isRsa == "true")
                {
                    return new BMPPayRSA.Submit(Filename, rec_organ).Pay(auth_type, order_id, subject, money,discountableMoney, auth_code, rec_organ, rec_device, rec_man,goods_info, ref pr);
                }
                // The SortedDictionary keeps the keys in order, so the string
                // WebUtil.ParseDictionary builds for signing has a fixed order on both sides.
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("mch_id", mch_id);
                sParaTemp.Add("terminal_id", terminal_id);
                // device_info carries the same value as terminal_id.
                sParaTemp.Add("device_info", terminal_id);
                sParaTemp.Add("pos_no", rec_device);
                sParaTemp.Add("oper_no", rec_man);
                sParaTemp.Add("mer_no", rec_organ);
                sParaTemp.Add("out_trade_no", order_id);
                // The amount is sent in fen as given; for example, 1234 means 12.34 yuan.
                sParaTemp.Add("total_fee", money.ToString());
                sParaTemp.Add("auth_code", auth_code);
                sParaTemp.Add("attach", "");

                // The signature covers every parameter added so far plus the key suffix. sign is
                // added only afterwards, so it is not part of the signed text.
                string signStr = WebUtil.GetMD5uTF8(WebUtil.ParseDictionary(sParaTemp) + "&key=YOUR_SIGN_KEY", "UTF-8");
                sParaTemp.Add("sign", signStr);
                NoPay.Submit.Log("BMPPay", order_id + "====支付请求参数:" + JsonConvert.SerializeObject(sParaTemp));
                responseMessage = WebUtil.PostForEntity(api + "/micropay", JsonConvert.SerializeObject(sParaTemp));
                NoPay.Submit.Log("BMPPay", order_id + "====支付响应参数:" + responseMessage);
                var responseRoot = JsonConvert.DeserializeObject<BMPResponseRoot>(responseMessage);
                // Both SUCCESS and WAIT count as an accepted request; the real outcome is decided
                // by trade_state below.
                if (responseRoot.code == "SUCCESS" || responseRoot.code == "WAIT")
                {
                    if (responseRoot.trade_state == "SUCCESS")
                    {
                        bodyxe.Add(new XElement("return_code", "SUCCESS"));
                        bodyxe.Add(new XElement("MESSAGE", ""));
                        bodyxe.Add(new XElement("order_id", order_id));
                        bodyxe.Add(new XElement("pay_nd", responseRoot.transaction_id));
                        bodyxe.Add(new XElement("money_type", "CNY"));
                        // total_fee in the reply is in fen and is divided by 100 to give yuan; a
                        // reply of 1234 is shown as 12.34.
                        bodyxe.Add(new XElement("money", Convert.ToDecimal(responseRoot.total_fee) / 100));
                        bodyxe.Add(new XElement("pay_info", "农行_支付"));
                        bodyxe.Add(new XElement("payment", GetPayType(responseRoot.trade_type)));
                    }
                    else
                    {
                        // A payment still waiting for the payer is not reported as a failure.
                        // Inquire is called with isFor true, so Query polls up to the configured
                        // count before giving an answer.
                        if (responseRoot.trade_state == "PROCESSING" || responseRoot.trade_state=="WAIT")
                        {
                            return Inquire(responseRoot.out_trade_no, responseRoot.transaction_id, auth_type, rec_organ, true);
                        }
                        // The raw reply is placed inside MESSAGE. If that text is not valid XML
                        // content, Parse throws and the general catch rebuilds the document with
                        // the text escaped.
                        doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>下单失败</TITLE><MESSAGE>" + responseMessage + "</MESSAGE></HEAD>" + "<BODY/>" + "</WU_ROOT>");
                    }
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>下单失败</TITLE><MESSAGE>" + responseMessage + "</MESSAGE></HEAD>" + "<BODY/>" + "</WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // A network error leaves the payment outcome unknown, so after logging, the order
                // is looked up by order_id alone, with polling, instead of being reported as
                // failed.
                NoPay.Submit.Log("BMPPay", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                QueryRecord qr = new QueryRecord();
               
                  // pay_nd is empty here because no platform serial number is known yet; Query
                  // then sends an empty transaction_id.
                  return  Inquire(order_id, "", auth_type, "", true);

            }
            catch (Exception ex)
            {
                // SecurityElement.Escape turns characters such as < and & in the exception text
                // and the reply into entities, so the document can be parsed.
                doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseMessage) + "</MESSAGE></HEAD>" + "<BODY/>" + "</WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            // The reply is built as an XDocument and passed back to callers as an XmlDocument by
            // serialising and reloading it.
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

       

        
        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="order_id">订单号：商户系统的订单号</param>
        /// <param name="pay_nd">支付流水：支付平台的交易流水号（订单号和支付流水必输一个）</param>
        /// <param name="rec_organ">机构编号</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor=false)
        {
             // The RSA variant gets no isFor flag, so the choice to poll is not passed on to it.
             if (isRsa == "true")
            {
                return new BMPPayRSA.Submit(Filename, rec_organ).Inquire(order_id, pay_nd, auth_type, rec_organ);
            }
            XDocument doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/>" + "</WU_ROOT>");
            XElement bodyxe = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", bodyxe));
            try
            {
                // With isFor false, Query sends one request. With isFor true, it may keep posting
                // for up to about two seconds per pending reply.
                BMPResponseRoot responseRoot = Query(order_id, pay_nd, isFor);
                // Unlike Pay, only code SUCCESS is accepted here. A WAIT code goes to the failure
                // document with the state and message from the reply.
                if (responseRoot.code == "SUCCESS")
                {
                    if (responseRoot.trade_state == "SUCCESS")
                    {
                        bodyxe.Add(new XElement("return_code", "SUCCESS"));
                        bodyxe.Add(new XElement("MESSAGE", ""));
                        // order_id is echoed from the argument, not from the reply, so a lookup by
                        // pay_nd alone returns whatever order_id the caller passed.
                        bodyxe.Add(new XElement("order_id", order_id));
                        bodyxe.Add(new XElement("pay_nd", responseRoot.transaction_id));
                        bodyxe.Add(new XElement("money_type", "CNY"));
                        bodyxe.Add(new XElement("money", Convert.ToDecimal(responseRoot.total_fee) / 100));
                        bodyxe.Add(new XElement("pay_info", "农行_支付"));
                        bodyxe.Add(new XElement("payment", GetPayType(responseRoot.trade_type)));
                    }
                    else
                    { 
                        // This branch also covers a payment still PROCESSING or WAIT after polling
                        // ends; the MESSAGE then shows that state.
                        doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>支付状态："+ responseRoot.trade_state + ",错误信息："+ responseRoot.message+"</MESSAGE></HEAD>" + "<BODY/>" + "</WU_ROOT>");
                    }

                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>支付状态：" + responseRoot.trade_state + ",错误信息：" + responseRoot.message + "</MESSAGE></HEAD>" + "<BODY/>" + "</WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message  + "")+ "</MESSAGE></HEAD>" + "<BODY/>" + "</WU_ROOT>");
            }
            catch (Exception ex)
            {
                // Failures inside Query reach this method already wrapped by Query's catch as a
                // plain Exception. A null reply object also ends here, when reading code throws.
                doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + "")+ "</MESSAGE></HEAD>" + "<BODY/>" + "</WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }
        /// <summary>
        /// 退款申请交易
        /// </summary>
        /// <param name="refund_id">退款订单号：商户系统的退款订单号</param>
        /// <param name="order_id">订单号：商户系统的交易订单号</param>
        /// <param name="pay_nd"> 支付流水：支付平台的交易流水号（订单号和支付流水必输一个）</param>
        /// <param name="money">交易金额：总的交易金额，以分为单位</param>
        /// <param name="refund_fee">退款金额：退款的金额数，以分为单位（支持部分退款）</param>
        /// <param name="auth_type">退款类型：退款的类型（支持的类型如下：微信退款、支付宝退款）WX_C1|ALI_C1</param>
        /// <param name="rec_organ">机构编号</param>
        /// <param name="rec_device"> 收银机编号</param>
        /// <param name="rec_man">收银员编号</param>
        /// <param name="reason">退款原因</param>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // Refund sends no amount except refund_fee; the money argument is passed on only to
            // the RSA variant.
            if (isRsa == "true")
            {
                return new BMPPayRSA.Submit(Filename, rec_organ).Refund(refund_id, order_id, pay_nd, money, refund_fee,auth_type, rec_organ, rec_device, rec_man, reason);
            }
            XDocument doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/>" + "</WU_ROOT>");
            XElement bodyxe = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", bodyxe));
            string responseMessage = "";
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("mch_id", mch_id);
                sParaTemp.Add("terminal_id", terminal_id);
                sParaTemp.Add("pos_no", rec_device);
                sParaTemp.Add("oper_no", rec_man);
                sParaTemp.Add("mer_no", rec_organ);
                // The platform's out_trade_no field carries the merchant's refund number, and the
                // refund is linked to the payment through transaction_id = pay_nd.
                sParaTemp.Add("out_trade_no", refund_id);
                sParaTemp.Add("transaction_id", pay_nd);
                sParaTemp.Add("refund_fee", refund_fee.ToString());

                string signStr = WebUtil.GetMD5uTF8(WebUtil.ParseDictionary(sParaTemp) + "&key=YOUR_SIGN_KEY", "UTF-8");
                sParaTemp.Add("sign", signStr);
                // order_id is used only for logging and for the echoed order_id in the reply
                // document; it is not sent to the API.
                NoPay.Submit.Log("BMPPay", order_id + "====退款请求参数:" + JsonConvert.SerializeObject(sParaTemp));
                responseMessage = WebUtil.PostForEntity(api + "/refund", JsonConvert.SerializeObject(sParaTemp));
                NoPay.Submit.Log("BMPPay", order_id + "====退款响应参数:" + responseMessage);
                var responseRoot = JsonConvert.DeserializeObject<BMPResponseRoot>(responseMessage);
                if (responseRoot.code == "SUCCESS")
                {
                    if (responseRoot.trade_state == "SUCCESS")
                    {
                        bodyxe.Add(new XElement("return_code", "SUCCESS"));
                        bodyxe.Add(new XElement("MESSAGE", ""));
                        bodyxe.Add(new XElement("order_id", order_id));
                        bodyxe.Add(new XElement("pay_nd", responseRoot.transaction_id));
                        bodyxe.Add(new XElement("money_type", "CNY"));
                        // The amount shown is the requested refund_fee, not a figure from the
                        // reply; refund_fee 500 is shown as 5.00 yuan.
                        bodyxe.Add(new XElement("money", Convert.ToDecimal(refund_fee) / 100));
                        bodyxe.Add(new XElement("pay_info", "农行_支付"));
                        bodyxe.Add(new XElement("payment", GetPayType(responseRoot.trade_type)));
                    }
                    else
                    {
                        // A refund that is not SUCCESS, including a pending one, is reported as
                        // failed with no follow-up lookup.
                        doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>退款状态：" + responseRoot.trade_state + ",错误信息：" + responseRoot.message + "</MESSAGE></HEAD>" + "<BODY/>" + "</WU_ROOT>");
                    }
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + responseMessage + "</MESSAGE></HEAD>" + "<BODY/>" + "</WU_ROOT>");
                }

            }
            catch (WebException ex)
            {
                doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseMessage) + "</MESSAGE></HEAD>" + "<BODY/>" + "</WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseMessage) + "</MESSAGE></HEAD>" + "<BODY/>" + "</WU_ROOT>");
            }
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }
        
        /// <summary>
        /// Returns only the empty WU_ROOT skeleton built below.
        /// </summary>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man,string pay_nd,string cancel_Id, int money)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/>" + "</WU_ROOT>");
            XElement bodyxe = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", bodyxe));
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// 查询交易
        /// </summary>
        /// <param name="order_id">订单编号</param>
        /// <param name="orderNum">订单流水:不传查询商户单号,没有则查询平台单号</param>
        /// <returns></returns>
        BMPResponseRoot Query(string order_id, string orderNum = "", bool isFor = false)
        {
            // One request unless polling is asked for. LMPollingTimes in appSettings sets the
            // count, and a missing key falls back to 45. A value that is not an integer makes
            // Convert.ToInt32 throw before any request is sent.
            int times = 1;
            if (isFor)
            {
                string timesValue = ConfigurationManager.AppSettings["LMPollingTimes"];
                times = Convert.ToInt32(timesValue == null ? "45" : timesValue);

            }

           
            string responseStr = "";
            BMPResponseRoot responseRoot = new BMPResponseRoot();
            try
            {
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("mch_id", mch_id);
                sParaTemp.Add("terminal_id", terminal_id);
                sParaTemp.Add("out_trade_no", order_id);
                // orderNum defaults to an empty string, so a lookup by merchant order number sends
                // transaction_id as "".
                sParaTemp.Add("transaction_id", orderNum);

                // The signature is computed once, and the same JSON body is sent on every poll.
                string signStr = WebUtil.GetMD5uTF8(WebUtil.ParseDictionary(sParaTemp) + "&key=YOUR_SIGN_KEY", "UTF-8");
                sParaTemp.Add("sign", signStr);
                NoPay.Submit.Log("BMPPay", order_id + "====查询请求参数:" + JsonConvert.SerializeObject(sParaTemp));
                // The loop condition and the extra decrement in the pending branch each take one
                // count, so every pending reply uses two. Traced with 45: the checks pass at 45,
                // 43, … 1, giving at most 23 requests. With times 1, there is a single request.
                while (times-- > 0)
                { 
                    responseStr = WebUtil.PostForEntity(api + "/orderquery", JsonConvert.SerializeObject(sParaTemp));
                    NoPay.Submit.Log("BMPPay", order_id + "====查询响应参数:" + responseStr);
                    responseRoot = JsonConvert.DeserializeObject<BMPResponseRoot>(responseStr);
                    if (responseRoot.trade_state == "PROCESSING" || responseRoot.trade_state == "WAIT")
                    {
                        // Waits two seconds after every pending reply, the last one included, so a
                        // lookup that stays pending with the default count blocks the thread for
                        // about 46 seconds.
                        Thread.Sleep(2000);
                        --times;
                    }
                    else
                    {
                        // Setting -1 makes the next check fail, so the first final state ends the
                        // loop.
                        times = -1;
                    }

                }

                // If every poll came back pending, the last pending reply is returned and Inquire
                // reports it as a failed lookup.
                return responseRoot;
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("BMPPay", order_id+ "====查询异常" + ex.Message+ responseStr);
                // Network errors, JSON errors and HTTP errors alike are logged and rethrown as a
                // plain Exception carrying the last reply text.
                throw new Exception("查询异常" + ex.Message + responseStr);
            }
        }

        BMPResponseRoot QueryRfund(string out_refund_no)
        {
            string timesValue = ConfigurationManager.AppSettings["LMPollingTimes"];
            int times = Convert.ToInt32(string.IsNullOrEmpty(timesValue) ? "45" : timesValue);
            string responseStr = "";
            BMPResponseRoot responseRoot = new BMPResponseRoot();
            try
            {
                SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                sParaTemp.Add("mch_id", mch_id);
                sParaTemp.Add("terminal_id", terminal_id);
                sParaTemp.Add("out_refund_no", out_refund_no);
                sParaTemp.Add("nonce_str", Guid.NewGuid().ToString().Replace("-", "").Substring(0, 30));

                
                string signStr = WebUtil.GetMD5uTF8(WebUtil.ParseDictionary(sParaTemp) + "&key=YOUR_SIGN_KEY", "UTF-8");
                sParaTemp.Add("sign", signStr);
                NoPay.Submit.Log("BMPPay", out_refund_no + "====退款查询请求参数:" + JsonConvert.SerializeObject(sParaTemp));
                while (times-- > 0)
                {
                    responseStr = WebUtil.PostForEntity(api + "/refundquery", JsonConvert.SerializeObject(sParaTemp));
                    NoPay.Submit.Log("BMPPay", out_refund_no + "====退款查询响应参数:" + responseStr);
                    responseRoot = JsonConvert.DeserializeObject<BMPResponseRoot>(responseStr);
                    if (responseRoot.trade_state == "PROCESSING" || responseRoot.trade_state == "WAIT")
                    {
                        --times;
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        times = -1;
                    }
                }

                return responseRoot;
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("BMPPay", out_refund_no + "====退款查询异常" + ex.Message + responseStr);
                throw new Exception("退款查询异常" + ex.Message + responseStr);
            }
        }

        /// <summary>
        /// Builds a JSON-like text of payment parts by hand. Cash is pay_fee in fen divided by 100,
        /// and the platform subsidy is total_fee minus pay_fee. For example, total_fee 1000 and
        /// pay_fee 900 give cash 9 and platform subsidy 1.
        /// </summary>
        public string Getpaydetail(BMPResponseRoot bMPResponseRoot)
        {
            decimal cash_amount = Convert.ToDecimal(bMPResponseRoot.pay_fee) / 100;
            decimal cash_coupon_amount = 0;
            decimal platform_coupon_amount = (Convert.ToDecimal(bMPResponseRoot.total_fee) - Convert.ToDecimal(bMPResponseRoot.pay_fee)) / 100;
            string paydetail = "";
            //现金、平台补贴、商家补贴
            #region 现金
            paydetail = "{ \"0\" : { \"type\" : 0, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + cash_amount.ToString() + " }";
            #endregion
            #region 平台补贴
            paydetail += ",\"1\" : { \"type\" : 1, \"code\" : \"0\", \"name\" : \"平台补贴金额\", \"money\" : " + platform_coupon_amount.ToString() + " }";
            #endregion
            #region 商户补贴
            if (cash_coupon_amount > 0)
            {
                paydetail += ",\"2\" : { \"type\" : 2, \"code\" : \"0\", \"name\" : \"商户补贴金额\", \"money\" : " + cash_coupon_amount.ToString() + " }";
            }
            #endregion
            // The parts are keyed "0", "1" and "2", and the closing brace ends the object opened
            // with the cash entry.
            paydetail += "}";
            return paydetail;
        }

        /// <summary>
        /// Turns the reply's trade_type code into a display label: the code picks a base name, and
        /// isacronym decides the format.
        /// </summary>
        private string GetPayType(string payType)
        {
            var yhname = "";
            switch (payType)
            {
                case "wx":
                    yhname = "微信";
                    break;
                case "ali":
                    yhname = "支付宝";
                    break;
                case "mb_bdt":
                // "mb_bdt" and "union pay" share one label; any code not listed becomes 其他.
                case "union pay":
                    yhname = "云闪付";
                    break;
                case "mb_bdb":
                    yhname = "掌银";
                    break;
                case "dcep":
                    yhname = "数字货币";
                    break;
                default:
                    yhname = "其他";
                    break;
            }
            // With "0", "wx" gives 农行微信 and "ali" gives 农行支付宝, while "dcep" keeps its plain label
            // without the prefix.
            if (isacronym == "0")
            {
                if (payType == "dcep") return yhname;
                return "农行" + yhname;
            }
            else if (isacronym == "1")
            {
                // With "1", the base name is returned as is; for example, "wx" gives 微信.
                return yhname;
            }
            else if (isacronym == "2")
            {
                // With "2", every channel is shown by the same fixed label, whatever the code.
                return "农行支付";
            }
            else
            {
                // Any other setting is used as a literal label; for example, isacronym "ABC" makes
                // every payment show as ABC.
                return isacronym;
            }
        }
    }
}
