/*
 * Sends card-present payments, status queries and refunds to a bank aggregation service and turns
 * each JSON reply into a WU_ROOT XmlDocument for the caller. The constructor decrypts a
 * machine-bound config file and fills the shared fields (api, mch_id, terminal_id, prk, pos_ga,
 * isacronym), so every later call depends on it having loaded. Each request follows the same path:
 * a SortedDictionary of parameters goes to WebUtil.ParseDictionary, that string is RSA-signed by
 * WebUtil.createSign, "sign" is added, and the whole dictionary is posted as JSON to api plus an
 * endpoint name. Pay hands off to Inquire, which polls through Query, and Refund confirms through
 * QueryRfund's polling.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.BMPPayRSA.Model;
using Utils;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.BMPPayRSA
{
    /// <summary>
    /// 银行聚合接口
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Selects how GetPayType labels the payment method: "0", "1", "2", or any other text
        /// returned as the label itself; it is "0" when the config omits it or leaves it empty.
        /// </summary>
        string isacronym { get; set; }
        /// <summary>
        /// Base URL; endpoint names such as "micropay" or "refund" are appended with no separator
        /// added, so the configured value must already end where the endpoint name begins.
        /// </summary>
        string api { get; set; }
        /// <summary>
        /// Merchant number, taken from the config root and replaced by the matching CodeRelation
        /// entry when one is configured.
        /// </summary>
        string mch_id { get; set; }
        /// <summary>
        /// Terminal number, filled and overridden the same way as mch_id.
        /// </summary>
        string terminal_id { get; set; }
        /// <summary>
        /// 私钥
        /// </summary>
        string prk { get; set; }
        /// <summary>  
        /// 公钥  
        /// </summary>  
        string puk { get; set; }
        /// <summary>
        /// 用于门店扫码模式
        /// </summary>
        string pos_ga { get; set; }

        #region 配置加载
        /// <summary>
        /// 配置加载
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="rec_organ">分店代码</param>
        public Submit(string filename, string rec_organ)
        {

            // Stays null if decryption yields nothing, in which case no field is set and the
            // constructor returns without error.
            XElement el = null;
            try
            {
                // The decryption key is the machine's MAC address, so a config file only opens on
                // the host it was prepared for.
                el = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (el != null)
                {
                    api = el.Element("api")?.Value;
                    // Empty or missing isacronym becomes "0", the labelling mode that puts a
                    // prefix before most payment names.
                    isacronym = (el.Element("isacronym") == null || string.IsNullOrEmpty(el.Element("isacronym").Value)) ? "0" : el.Element("isacronym").Value.Trim();
                    mch_id = el.Element("mch_id")?.Value;
                    terminal_id = el.Element("terminal_id")?.Value;
                    // The ?. short-circuits the whole chain, so a missing CodeRelation element
                    // yields null rather than calling Trim on null.
                    var codeRelationStr = el.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(codeRelationStr))
                    {
                        // CodeRelation holds a JSON array of per-store entries; the first whose
                        // Code equals rec_organ supplies this store's merchant and terminal
                        // numbers.
                        var model = JsonConvert.DeserializeObject<List<CodeRelation>>(codeRelationStr).FirstOrDefault(x => x.Code == rec_organ);
                        if (model == null)
                        {
                            // Once a relation list is configured, a store missing from it is an
                            // error, not a fallback to the root mch_id; the catch below wraps this
                            // message.
                            throw new Exception($"前置机未找到当前门店{rec_organ}配置信息,请检查");
                        }
                        mch_id = model.mch_id;
                        terminal_id = model.terminal_id;
                    }

                    // Private key text in Java format, converted to a .NET key inside
                    // WebUtil.createSign on every signing call.
                    prk = el.Element("prk")?.Value;
                    puk = el.Element("puk")?.Value;
                    // Sent with each payment; when absent its null value is left out of the signed
                    // string by ParseDictionary but still appears in the JSON body.
                    pos_ga = el.Element("pos_ga")?.Value;
                }
            }
            catch (Exception ex)
            {
                // Every load failure, including the missing-store case, surfaces as one exception
                // whose text joins the inner message and its own inner message.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }



        #endregion
        #region 支付
        /// <summary>
        ///扫码支付
        /// </summary>
        /// <param name="auth_type">模式：自律或是直连</param>
        /// <param name="order_id">业务订单号</param>
        /// <param name="subject">商品交易信息</param>
        /// <param name="money">交易金额，单位为分</param>
        ///  <param name="discountableMoney">可折扣金额，单位为分</param>
        /// <param name="auth_code">授权码</param>
        /// <param name="rec_organ">银企门店代码</param>
        /// <param name="rec_device">银企门店设备号</param>
        /// <param name="rec_man">操作员号</param>
        /// <param name="goods_info">商品详情列表</param>
        /// <returns></returns>
        /// 
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Success skeleton: RETURN_DATA is filled only when the payment succeeds, and every
            // failure branch replaces the whole document instead.
            XDocument xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xmlresponse.Root.Add(new XElement("BODY", body));
            // Holds the raw response text so the error branches can echo it.
            string result = "";
            try
            {
                // The sorted dictionary fixes the key order of the string that gets signed, so the
                // server can rebuild the same string from the same fields.
                SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
               
                dic.Add("mch_id", mch_id);
                dic.Add("out_trade_no", order_id);
                // Amount stays in cents as an integer string, e.g. 1234 for 12.34.
                dic.Add("total_fee", money.ToString());
                dic.Add("body", subject);
                dic.Add("auth_code", auth_code);
                // Joins operator and store with an underscore, e.g. rec_man "007" and rec_organ
                // "S01" give "007_S01".
                dic.Add("attach", rec_man + "_" + rec_organ);
                dic.Add("pos_ga", pos_ga);//门店扫码用
                dic.Add("terminal_id", terminal_id);
                string message = WebUtil.ParseDictionary(dic);
                // The signature is computed before "sign" is added, so it covers every non-empty
                // parameter except itself.
                string signMsg = WebUtil.createSign(prk, message);
                // Adding the sign after ParseDictionary keeps it out of the signed text; moving
                // this line up would change the signature.
                dic.Add("sign", signMsg);

                NoPay.Submit.Log("BMPPayRSA_Echase", order_id + "====支付请求参数:" + JsonConvert.SerializeObject(dic));
                // Posts to the micropay endpoint; PostForEntity rethrows any transport or HTTP
                // error as a plain Exception.
                result = WebUtil.PostForEntity($"{api}micropay", JsonConvert.SerializeObject(dic));
                NoPay.Submit.Log("BMPPayRSA_Echase", order_id + "====支付响应参数:" + result);
                var resp = JsonConvert.DeserializeObject<BMPResponseRoot>(result);
                // Payment counts as done only when both the call-level code and trade_state are
                // "SUCCESS".
                if (resp.code == "SUCCESS")
                {
                    if (resp.trade_state == "SUCCESS")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", resp.transaction_id));
                        body.Add(new XElement("money_type", "CNY"));
                        // total_fee from the server is in cents, so "1234" becomes 12.34.
                        body.Add(new XElement("money", Convert.ToDecimal(resp.total_fee) / 100));
                        body.Add(new XElement("pay_info", "邮储_支付"));
                        body.Add(new XElement("payment", GetPayType(resp.trade_type)));
                    }
                    else if (resp.trade_state == "PROCESSING")
                    {
                        // Waits three seconds before the first status check, then polls through
                        // Inquire with isFor true.
                        Thread.Sleep(3000);
                        // Returns Inquire's document directly, so its query result (success, query
                        // failure or error) is what the caller sees for this payment.
                        return Inquire(resp.out_trade_no, resp.transaction_id, auth_type, rec_organ, true);
                    }
                    else
                    {
                        // The raw response is placed in MESSAGE unescaped; if it contains markup
                        // that breaks the XML, Parse throws and the general catch below builds the
                        // internal-error document with escaped text instead.
                        xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                       "<CODE>200</CODE><TITLE>下单失败</TITLE>" +
                       "<MESSAGE>" + result + "</MESSAGE></HEAD><BODY/>" +
                       "</WU_ROOT>");
                    }
                }
                else
                {
                    xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                      "<CODE>200</CODE><TITLE>下单失败</TITLE>" +
                      "<MESSAGE>" + result + "</MESSAGE></HEAD><BODY/>" +
                      "</WU_ROOT>");
                }
            }
            catch (System.Net.WebException ex)
            {
                NoPay.Submit.Log("BMPPayRSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                new PayRecord.QueryRecord();
                // Queries once without polling by the business order number alone, with empty
                // pay_nd and rec_organ.
                return Inquire(order_id, "", auth_type, "", false);
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape keeps the message valid inside the XML literal whatever
                // the exception text contains.
                xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                    "<CODE>200</CODE><TITLE>支付内部错误</TITLE>" +
                    "<MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/>" +
                    "</WU_ROOT>");
            }
            // Round-trips through a string to hand back an XmlDocument built from the XDocument.
            var doc = new XmlDocument();
            doc.LoadXml(xmlresponse.ToString());
            return doc;
        }
        #endregion

        #region 查询
        /// <summary>
        /// 支付状态查询
        /// </summary>
        /// <param name="order_id">业务订单号</param>
        /// <param name="pay_nd">平台订单号</param>
        /// <param name="isFor">是否轮询</param>
        /// <param name="auth_type">模式：自律或是直连</param>
        /// <param name="rec_organ">银企门店代码</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            //根据外部订单号查询平台订单
            XDocument xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            // Same success skeleton as Pay; only a SUCCESS state fills RETURN_DATA.
            XElement body = new XElement("RETURN_DATA");
            xmlresponse.Root.Add(new XElement("BODY", body));
            string result = "";
            try
            {
                // Polls only when isFor is true; otherwise Query makes a single request.
                BMPResponseRoot resp = Query(order_id, pay_nd, isFor);
                // When polling runs out while still "PROCESSING", that last reply arrives here and
                // lands in the query-failure branch with state PROCESSING.
                if (resp.code == "SUCCESS")
                {
                    if (resp.trade_state == "SUCCESS")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", resp.transaction_id));
                        body.Add(new XElement("money_type", "CNY"));
                        // Cents to yuan, e.g. total_fee "500" becomes 5.
                        body.Add(new XElement("money", Convert.ToDecimal(resp.total_fee) / 100));
                        body.Add(new XElement("pay_info", "农行_支付"));
                        body.Add(new XElement("payment", GetPayType(resp.trade_type)));

                    }
                    else
                    {
                        // Reports the state and message the server gave, e.g. a closed or failed
                        // trade, under the query-failure title.
                        xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                       "<CODE>200</CODE><TITLE>查询失败</TITLE>" +
                       "<MESSAGE>支付状态：" + resp.trade_state + ",错误信息：" + resp.message + "</MESSAGE></HEAD><BODY/>" +
                       "</WU_ROOT>");
                    }
                }
                else
                {
                    xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                      "<CODE>200</CODE><TITLE>查询失败</TITLE>" +
                      "<MESSAGE>支付状态：" + resp.trade_state + ",错误信息：" + resp.message + "</MESSAGE></HEAD><BODY/>" +
                      "</WU_ROOT>");
                }
            }
            catch (System.Net.WebException ex)
            {
                xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                                "<CODE>200</CODE><TITLE>客户端网络异常</TITLE>" +
                                "<MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/>" +
                                "</WU_ROOT>");
            }
            catch (Exception ex)
            {
                // Query logs and rethrows every failure with the response text appended, so that
                // message ends up here, escaped.
                xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                    "<CODE>200</CODE><TITLE>查询内部错误</TITLE>" +
                    "<MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/>" +
                    "</WU_ROOT>");
            }
            var doc = new XmlDocument();
            doc.LoadXml(xmlresponse.ToString());
            return doc;
        }

        #endregion

        #region 退款
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">业务退款单号</param>
        /// <param name="order_id">业务订单号</param>
        /// <param name="pay_nd">交易号</param>
        /// <param name="money">交易金额</param>
        /// <param name="refund_fee">本次退款金额，单位为分</param>
        /// <param name="auth_type">收款模式</param>
        /// <param name="rec_organ">门店代码</param>
        /// <param name="rec_device">收款设备代码</param>
        /// <param name="rec_man">退款操作员号</param>
        /// <param name="reason">退款原因（可选）</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // Success skeleton; filled only after the refund is confirmed by the refund query.
            XDocument xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xmlresponse.Root.Add(new XElement("BODY", body));
            string result = "";
            try
            {
                SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
                dic.Add("mch_id", mch_id);
                dic.Add("terminal_id", terminal_id);
                dic.Add("out_refund_no", refund_id);
                dic.Add("out_trade_no", order_id);
                dic.Add("refund_fee", refund_fee.ToString());
                // The refund reason travels as attach; a null or empty reason is left out of the
                // signed string.
                dic.Add("attach", reason);
                // 21 hex characters taken from a dashless GUID (32 characters), so each signed
                // refund request differs.
                dic.Add("nonce_str", Guid.NewGuid().ToString().Replace("-", "").Substring(0, 21));
                string message = WebUtil.ParseDictionary(dic);
                string signMsg = WebUtil.createSign(prk, message);
                dic.Add("sign", signMsg);
                NoPay.Submit.Log("BMPPayRSA_Echase", order_id + "====退款请求参数:" + JsonConvert.SerializeObject(dic));
                // Posts to the refund endpoint; a SUCCESS code here only means the request was
                // accepted, not that money has moved.
                result = WebUtil.PostForEntity($"{api}refund", JsonConvert.SerializeObject(dic));
                NoPay.Submit.Log("BMPPayRSA_Echase", order_id + "====退款响应参数:" + result);
                var resp = JsonConvert.DeserializeObject<BMPResponseRoot>(result);
                if (resp.code == "SUCCESS")
                {
                    // Polls the refund by out_refund_no until it leaves PROCESSING or the
                    // RFDLMPollingTimes attempts run out.
                    var refundQuery = QueryRfund(refund_id);
                    if (refundQuery.trade_state == "SUCCESS")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", refundQuery.transaction_id));
                        body.Add(new XElement("money_type", "CNY"));
                        // Reports the requested refund amount, not a server figure: refund_fee 250
                        // gives 2.5.
                        body.Add(new XElement("money", Convert.ToDecimal(refund_fee) / 100));
                        body.Add(new XElement("pay_info", "农行_支付"));
                        // Payment type and transaction id come from the refund query reply, not
                        // from the initial refund reply.
                        body.Add(new XElement("payment", GetPayType(refundQuery.trade_type)));
                    }
                    else
                    {
                        xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                       "<CODE>200</CODE><TITLE>退款失败</TITLE>" +
                       "<MESSAGE>退款状态：" + resp.trade_state + ",错误信息：" + resp.message + "</MESSAGE></HEAD><BODY/>" +
                       "</WU_ROOT>");
                    }
                }
                else
                {
                    xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                      "<CODE>200</CODE><TITLE>退款失败</TITLE>" +
                      "<MESSAGE>" + result + "</MESSAGE></HEAD><BODY/>" +
                      "</WU_ROOT>");
                }
            }
            catch (System.Net.WebException ex)
            {
                xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                                "<CODE>200</CODE><TITLE>客户端网络异常</TITLE>" +
                                "<MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/>" +
                                "</WU_ROOT>");
            }
            catch (Exception ex)
            {
                xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                    "<CODE>200</CODE><TITLE>退款内部错误</TITLE>" +
                    "<MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/>" +
                    "</WU_ROOT>");
            }
            var doc = new XmlDocument();
            doc.LoadXml(xmlresponse.ToString());
            return doc;
        }

        /// <summary>
        /// Builds only the empty success skeleton; no request is sent and no parameter is read.
        /// </summary>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument xmlresponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xmlresponse.Root.Add(new XElement("BODY", body));
            var doc = new XmlDocument();
            doc.LoadXml(xmlresponse.ToString());
            return doc;
        }
        #endregion
        #region 请求封装
        /// <summary>
        /// 查询封装
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="orderNum"></param>
        /// <param name="isFor"></param>
        /// <returns></returns>
        private BMPResponseRoot Query(string order_id, string orderNum = "", bool isFor = false)
        {
            // One attempt by default; polling mode raises it to LMPollingTimes.
            int loopTimes = 1;
            if (isFor)
            {
                var pollingtimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                // Falls back to 45 only when the key is absent; a present value must parse as an
                // integer or Convert.ToInt32 throws into the catch below.
                loopTimes = Convert.ToInt32(pollingtimes == null ? "45" : pollingtimes);

            }
            string result = "";
            var resp = new BMPResponseRoot();

            try
            {
                SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
                dic.Add("mch_id", mch_id);
                dic.Add("out_trade_no", order_id);
                // orderNum is empty in a single lookup from Pay's exception path, and
                // ParseDictionary then leaves it out of the signed string.
                dic.Add("trade", orderNum);
                string message = WebUtil.ParseDictionary(dic);
                string signMsg = WebUtil.createSign(prk, message);
                // The signed body is built once and the same JSON is reposted on every poll.
                dic.Add("sign", signMsg);
                NoPay.Submit.Log("BMPPayRSA_Echase", order_id + "====查询请求参数:" + JsonConvert.SerializeObject(dic));
                // Worst case is loopTimes requests with 2 seconds of sleep after each PROCESSING
                // reply, e.g. 45 attempts sleep 90 seconds in total plus each request's own
                // timeout.
                while (loopTimes > 0)
                {
                    result = WebUtil.PostForEntity($"{api}orderquery", JsonConvert.SerializeObject(dic));
                    NoPay.Submit.Log("BMPPayRSA_Echase", order_id + "====查询响应参数:" + result);
                    resp = JsonConvert.DeserializeObject<BMPResponseRoot>(result);
                    // A non-SUCCESS code ends polling at once and returns that reply unchanged.
                    if (resp.code == "SUCCESS")
                    {
                        if (resp.trade_state == "PROCESSING")
                        {
                            Thread.Sleep(2000);//间隔2s查一次
                            loopTimes--;
                        }
                        else
                        {
                            // Setting -1 instead of 0 simply forces the loop to exit; any value at
                            // or below zero would do.
                            loopTimes = -1;
                        }
                    }
                    else
                    {
                        loopTimes = -1;
                    }
                }
                // Returns the last reply, which can still be PROCESSING once the attempts are used
                // up.
                return resp;
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("BMPPayRSA_Echase", order_id + "====查询异常" + ex.Message + result);
                // All failures, including deserialisation and signing errors, become one Exception
                // carrying the message and the last raw response.
                throw new Exception("查询异常" + ex.Message + result);
            }
        }
        /// <summary>
        /// 查询退款单
        /// </summary>
        /// <param name="out_refund_no"></param>
        /// <returns></returns>
        private BMPResponseRoot QueryRfund(string out_refund_no)
        {
            // Read on every call, so refunds always poll; the count falls back to 45 when the key
            // is absent or empty.
            var pollingtimes = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
            int loopTimes = Convert.ToInt32(string.IsNullOrEmpty(pollingtimes) ? "45" : pollingtimes);
            string result = "";
            var resp = new BMPResponseRoot();
            try
            {
                SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
                dic.Add("mch_id", mch_id);
                dic.Add("terminal_id", terminal_id);
                dic.Add("out_refund_no", out_refund_no);//原退款订单
                // A 30-character nonce from a dashless GUID, built the same way as in Refund but
                // longer.
                dic.Add("nonce_str", Guid.NewGuid().ToString().Replace("-", "").Substring(0, 30));
                string message = WebUtil.ParseDictionary(dic);
                string signMsg = WebUtil.createSign(prk, message);
                dic.Add("sign", signMsg);
                NoPay.Submit.Log("BMPPayRSA_Echase", out_refund_no + "====退款查询请求参数:" + JsonConvert.SerializeObject(dic));
                while (loopTimes > 0)
                {
                    result = WebUtil.PostForEntity($"{api}refundquery", JsonConvert.SerializeObject(dic));
                    NoPay.Submit.Log("BMPPayRSA_Echase", out_refund_no + "====退款查询响应参数:" + result);
                    resp = JsonConvert.DeserializeObject<BMPResponseRoot>(result);
                    // Unlike Query, the call-level code is not checked; any trade_state other than
                    // PROCESSING ends the loop.
                    if (resp.trade_state == "PROCESSING")
                    {
                        Thread.Sleep(2000);
                        loopTimes--;
                    }
                    else
                    {
                        loopTimes = -1;
                    }
                }
                return resp;
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("BMPPayRSA_Echase", out_refund_no + "====退款查询异常" + ex.Message + result);
                // The response text is appended, so Refund's catch shows what the server last
                // returned.
                throw new Exception("退款查询异常" + ex.Message + result);
            }

        }
        #endregion
        /// <summary>
        /// 转换支付方式
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            // Unknown or null codes fall to the default label.
            string bankType = "";
            switch (payType)
            {
                case "wx":
                    bankType = "微信";
                    break;
                case "ali":
                    bankType = "支付宝";
                    break;
                // Both mobile-banking codes come from bank QR scanning, yet map to different
                // labels.
                case "mb_bdt"://手机银行 银联二维码扫描处理
                    bankType = "云闪付";
                    break;
                case "mb_bdb"://手机银行 银联二维码扫描处理 
                    bankType = "掌银";
                    break;
                case "dcep":
                    bankType = "数字货币";
                    break;
                default:
                    bankType = "其他";
                    break;
            }
            // Mode "0" adds a fixed prefix to every label except the digital-currency one, e.g.
            // "wx" gets the prefixed label while "dcep" is returned bare.
            if (isacronym == "0")
            {
                if (payType == "dcep") return bankType;
                // Mode "1" returns the bare label, "2" a fixed combined label for every method,
                // and any other isacronym text is itself returned as the label.
                return "邮储" + bankType;
            }

            else if (isacronym == "1") return bankType;
            else if (isacronym == "2") return "邮储支付";
            else return isacronym;
        }
    }
}
