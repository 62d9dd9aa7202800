/*
 * Talks to a Swiftpass-style payment gateway for barcode payment, order query, refund and cancel,
 * and reports each result as an XmlDocument with a WU_ROOT/HEAD/BODY layout. The constructor loads
 * the merchant settings from an encrypted file. Each public method builds a signed request with a
 * new RequestHandler, sends it through the shared PayHttpClient and reads the reply through a
 * ClientResponseHandler. It then either fills BODY/RETURN_DATA on success or swaps the whole
 * document for one whose HEAD carries a failure title and message. Payment and query both rely on
 * SelectPayCMD, which can poll the query service until the trade leaves a waiting state.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Collections;
using System.Threading;
using Common;
using System.Xml;
using Utils;
using NORVADEX.Pay.EvroLin.SwiftpassV2.V2;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using Newtonsoft.Json;

namespace NORVADEX.Pay.EvroLin.SwiftpassV2
{
    /// <summary>
    /// Calls on one instance share the reqHandler, resHandler and pay fields, and SelectPayCMD
    /// replaces reqHandler and resHandler while it runs, so one instance handles one request at a
    /// time.
    /// </summary>
    public class Submit
    {
        #region 初始化交易参数
        /// <summary>
        /// Built anew at the start of every request method and in every polling pass, so parameters
        /// from an earlier request never carry over.
        /// </summary>
        private V2.RequestHandler reqHandler;
        /// <summary>
        /// Reused by Pay, Refund and Cancel, and replaced with a new instance on each pass of
        /// SelectPayCMD.
        /// </summary>
        private V2.ClientResponseHandler resHandler = new V2.ClientResponseHandler();
        /// <summary>
        /// One HTTP client shared by all requests; setReqContent is called before each call().
        /// </summary>
        private V2.PayHttpClient pay = new V2.PayHttpClient();
        /// <summary>
        /// Picks the payment label style in GetPayType: "0" gives brand plus channel, "1" gives the
        /// channel only, "2" gives the brand only, and any other value is itself returned as the
        /// label.
        /// </summary>
        private string isacronym { set; get; }
        private string mch_id { set; get; }
        private string req_url { set; get; }
        private string notify_url { set; get; }
        private string version { set; get; }
        /// <summary>
        /// Set on both the request handler, for signing, and the response handler, for isTenpaySign
        /// checks.
        /// </summary>
        private string key { set; get; }
        #endregion
        /// <summary>
        /// Reads every setting from the encrypted file named by filename; any failure while
        /// decrypting or reading is replaced by a generic Exception with a fixed message.
        /// </summary>
        public Submit(string filename)
        {
            XElement Element = null;
            try
            {
                // The machine's MAC address is passed as the second argument, so the decryption
                // result depends on the host that runs it.
                Element= FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                // When decryption returns null, no exception is raised and every setting stays
                // null, so later requests go out with null URL, key and merchant id.
                if (Element != null)
                {
                    // The ?. guards only a missing element; a present element is trimmed, and a
                    // missing one leaves the field null.
                    mch_id = Element.Element("mch_id")?.Value.Trim();
                    key = Element.Element("key")?.Value.Trim();
                    req_url = Element.Element("req_url")?.Value.Trim();
                    notify_url = Element.Element("notify_url")?.Value.Trim();
                    version = Element.Element("version")?.Value.Trim();
                    // A missing isacronym element or an empty value defaults to "0". The emptiness
                    // test runs before Trim, so a whitespace-only value becomes "" and GetPayType
                    // would then return "" as the label.
                    isacronym = (Element.Element("isacronym") == null || string.IsNullOrEmpty(Element.Element("isacronym")?.Value)) ? "0" : Element.Element("isacronym")?.Value.Trim();
                }
            }
            catch
            {
                // The original exception is not kept as InnerException, so callers see only this
                // message.
                throw new Exception("加载配置出错");
            }
        }
        #region 付款条码支付
        /// <summary>
        /// Sends a unified.trade.micropay request for a scanned payment code. When the gateway
        /// accepts the call and the result code is 0, it polls the query service to confirm the
        /// payment. When the gateway asks for a query, it hands over to Inquire with polling on.
        /// Every path returns an XmlDocument: success adds fields under BODY/RETURN_DATA, and
        /// failure replaces the document with one whose HEAD holds TITLE and MESSAGE.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            //创建XML文件
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            // Body_Element is attached to this first document only, so fields added to it show up
            // in the result only while doc has not been reassigned.
            XElement Body_Element = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", Body_Element));
            string ex_res = "";
            try
            {
                // Passing null builds the handler without a context; the gateway URL and key are
                // set right after.
                reqHandler = new RequestHandler(null);
                reqHandler.setGateUrl(req_url);
                reqHandler.setKey(key);
                // auth_code is the code scanned from the payer's device.
                reqHandler.setParameter("auth_code", auth_code);//授权码
                reqHandler.setParameter("out_trade_no", order_id);//商户订单号
                reqHandler.setParameter("body", subject);//商品描述
                reqHandler.setParameter("attach", "");//商家数据包
                // The decimal is sent as its ToString form with no scaling, so 12.50m is sent as
                // "12.50" and 100m as "100".
                reqHandler.setParameter("total_fee", money.ToString());//总金额
                // The terminal IP is always sent as the loopback address, whatever machine makes
                // the call.
                reqHandler.setParameter("mch_create_ip", "127.0.0.1");//终端IP
                // time_start and time_expire are sent as empty strings.
                reqHandler.setParameter("time_start", "");//订单生成时间
                reqHandler.setParameter("time_expire", "");//订单失效时间，非必填
                reqHandler.setParameter("service", "unified.trade.micropay");//提交的服务
                reqHandler.setParameter("mch_id", mch_id);//商户号
                reqHandler.setParameter("version", version);//接口版本
                reqHandler.setParameter("notify_url", notify_url);//通知地址

                //处理单品优惠
                bool IsUpGoods = false;
                // ActGoods comes from the PayRecord, and only whether it is empty matters below.
                string ActGoods = pr.ActGoods;
                if (pr.IsUpGoods)
                {
                    IsUpGoods = true;
                }
                // Per-item discount data is sent only when the PayRecord flags it; goods_info must
                // then be a JSON array of YGoodsInfo, or deserializing throws and the catch builds
                // the internal-error reply.
                if (IsUpGoods) {
                    List<YGoodsInfo> goodsInfos = JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);
                    List<V2.GoodsInfo> goodinfos = new List<V2.GoodsInfo>();
                    // The ActGoods test does not depend on the item, so either every item is
                    // copied or, when ActGoods is empty, none are, and goods_detail is then sent
                    // with an empty list.
                    goodsInfos.ToList().ForEach(x => {
                        if (!string.IsNullOrEmpty(ActGoods)) {
                            // Price is multiplied by 100 and rounded by Convert.ToInt32, so 12.34
                            // becomes 1234. The quantity, scaled up and back down by 10000, is
                            // converted to a whole number the same way, so 3 stays 3.
                            goodinfos.Add(new V2.GoodsInfo
                            {
                                goods_id = x.goods_id,
                                goods_name = x.goods_name,
                                quantity = Convert.ToInt32( x.quantity * 10000/ 10000),
                                price = Convert.ToInt32(x.price * 100)
                            });
                        }
                    });
                    // The item list is wrapped in a GoodsDetail object before serializing, and the
                    // JSON string is sent as the value of one goods_detail parameter.
                    string GoodsInfo = JsonConvert.SerializeObject(new GoodsDetail { goods_detail = goodinfos });
                    reqHandler.setParameter("goods_detail", GoodsInfo);
                    NoPay.Submit.Log("SwiftpassV2", order_id + "==单品优惠" + GoodsInfo);
                }

                // An empty or null device number is replaced by "0001".
                reqHandler.setParameter("device_info", string.IsNullOrEmpty(rec_device) ? "0001" : rec_device);//终端设备号
                // attach was set to "" earlier and is set here again with rec_organ, the same
                // value sent as op_shop_id.
                reqHandler.setParameter("attach", rec_organ);//附加数据
                reqHandler.setParameter("op_user_id", rec_man);//操作员
                reqHandler.setParameter("op_shop_id", rec_organ);//商户门店号
                // Each request gets a new random nonce from SwiftpassV2Utils.random.
                reqHandler.setParameter("nonce_str", SwiftpassV2Utils.random());

                //生成签名
                reqHandler.createSign();
                // Signing happens after the last parameter is set and before the parameters are
                // turned into the XML body, so any parameter added after createSign would not be
                // in step with the signature.
                string data = SwiftpassV2Utils.toXml(reqHandler.getAllParameters());
                // The client takes the target URL and the XML body under the keys "url" and
                // "data".
                Dictionary<string, string> requestmgs = new Dictionary<string, string>();
                requestmgs.Add("url", reqHandler.getGateUrl());//待请求接口  
                requestmgs.Add("data", data);//提交参数
                NoPay.Submit.Log("SwiftpassV2", order_id + "支付请求：" + JsonConvert.SerializeObject(requestmgs));
                //发送请求
                pay.setReqContent(requestmgs);
                // When call() returns false, the reply carries the HTTP client's response code and
                // error text.
                if (pay.call())
                {
                    resHandler.setContent(pay.getResContent());
                    resHandler.setKey(key);
                    // The reply is read into a Hashtable; int.Parse on a missing status or
                    // result_code throws, and the catch turns that into the internal-error reply.
                    Hashtable ht = resHandler.getAllParameters();
                    string response = JsonConvert.SerializeObject(ht);
                    string ErrInfo = "";
                    NoPay.Submit.Log("SwiftpassV2", order_id + "支付响应：" + JsonConvert.SerializeObject(ht));
                    // When the signature check fails, no branch sets doc, so the method returns
                    // the first document with an empty HEAD and an empty RETURN_DATA.
                    if (resHandler.isTenpaySign())
                    {
                        // A non-zero status is a gateway-level failure. Whatever this block writes
                        // into doc is later replaced by the final else below, because that else
                        // also runs whenever status is not 0.
                        if (int.Parse(ht["status"].ToString()) != 0)
                        {
                            if (ht["message"] != null)
                            {
                                ErrInfo = ht["message"].ToString();
                            }
                            else if (ht["err_msg"] != null)
                            {
                                ErrInfo = ht["err_msg"].ToString();
                            }

                            // Only need_query "N" changes the message; any other non-null value
                            // leaves ErrInfo as found above.
                            if (ht["need_query"] != null)
                            {
                                if (ht["need_query"].ToString()== "N")
                                {
                                    ErrInfo = ht["err_msg"]?.ToString();
                                }
                            }
                            else
                            {
                                // ErrInfo is joined into the XML text without escaping; a message
                                // holding characters such as < or & makes Parse throw, and the
                                // catch then builds the internal-error reply.
                                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>下单成功</TITLE><MESSAGE>"+ ErrInfo + "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                            }
                            
                        }

                        // Status 0 with a non-zero result_code means the call went through but the
                        // trade did not finish.
                        if (int.Parse(ht["status"].ToString()) == 0 && int.Parse(ht["result_code"].ToString()) != 0)
                        {
                            if (ht["message"] != null)
                            {
                                ErrInfo = ht["message"].ToString();
                            }
                            else if (ht["err_msg"] != null)
                            {
                                ErrInfo = ht["err_msg"].ToString();
                            }
                            // With need_query "N" the message is taken from err_msg and the final
                            // else below reports failure. With any other non-null value the result
                            // is left to polling through Inquire. With no need_query, the document
                            // built here is replaced by the final else.
                            if (ht["need_query"] != null)
                            {
                                if (ht["need_query"].ToString() == "N")
                                {
                                    ErrInfo = ht["err_msg"]?.ToString();
                                }
                                else {
                                    // A new QueryRecord is made only to fill Inquire's ref
                                    // parameter.
                                    PayRecord.QueryRecord query = new PayRecord.QueryRecord();
                                    // isFor true makes SelectPayCMD poll up to the configured
                                    // number of times, so this return can wait for the payer to
                                    // confirm.
                                    return this.Inquire(order_id,"", "", rec_organ,ref query,true);
                                }
                            }
                            else
                            {
                                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                               "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>下单成功</TITLE><MESSAGE>" + response + "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                            }
                        }

                        // This else catches every case not settled earlier, including non-zero
                        // status, and its failure document replaces whatever doc held.
                        if (int.Parse(ht["status"].ToString()) == 0 && int.Parse(ht["result_code"].ToString()) == 0)
                        {
                            // Even after a success reply the trade is confirmed by querying, with
                            // polling on, and ht then holds the query result instead of the
                            // payment reply.
                            ht = SelectPayCMD(order_id,true);
                            // Only trade_state "SUCCESS" counts as paid; a trade still USERPAYING
                            // after the last poll takes the failure branch.
                            if (ht["trade_state"].ToString() == "SUCCESS")
                            {
                                Body_Element.Add(new XElement("return_code", "SUCCESS"));
                                Body_Element.Add(new XElement("MESSAGE", ""));
                                Body_Element.Add(new XElement("order_id", order_id));
                                // pay_nd is the gateway's transaction_id taken from the query
                                // result.
                                Body_Element.Add(new XElement("pay_nd", ht["transaction_id"]));
                                Body_Element.Add(new XElement("money_type", "RMB"));
                                // The amount reported is the money argument, not a value from the
                                // gateway.
                                Body_Element.Add(new XElement("money", money.ToString()));
                                Body_Element.Add(new XElement("pay_info", "威富通_支付"));

                                // trade_type from the query result picks the payment channel
                                // label; a missing trade_type throws and ends in the catch.
                                string payType = GetPayType(ht["trade_type"].ToString());
                                Body_Element.Add(new XElement("payment", payType));
                            }
                            else
                            {
                                // The message is the JSON of the original payment reply, not of
                                // the query result.
                                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                               "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + response + "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                            }
                        }
                        else
                        {
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + response + "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                        }
                    }
                }
                else
                {
                    // Transport failure: the message pairs the client's response code with its
                    // error text.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" +
                                string.Format("错误代码：{0},错误信息：{1}", pay.getResponseCode(), pay.getErrInfo()) +
                                "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // The exception text is escaped with SecurityElement.Escape before being placed in
                // the XML, so characters such as < and & cannot break Parse here.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex?.ToString() + ex.InnerException?.Message + ex_res) + "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                // The full error document is logged before it is returned.
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-TFBankPay", doc.ToString());
            }
            // The XDocument is turned into an XmlDocument by writing it to a string and loading
            // that string.
            XmlDocument ret = new XmlDocument();
            ret.LoadXml(doc.ToString());
            return ret;
        }
        #endregion
        #region 查询
        /// <summary>
        /// Reports a trade's state from unified.trade.query. With isFor false it sends one query;
        /// with isFor true, as when Pay hands over, it polls. A paid trade fills RETURN_DATA, and
        /// any other state gives a failure document with the state and its description.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ,ref PayRecord.QueryRecord pr, bool isFor= false)
        {
            //创建XML文件
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement Body_Element = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", Body_Element));
            string ex_res = "";
            try
            {
                // SelectPayCMD throws when the reply signature does not verify, so that case lands
                // in the catch below.
                Hashtable resul_tb = SelectPayCMD(order_id, isFor);
                // result_code must parse as 0 and trade_state must be "SUCCESS"; a missing key
                // throws and ends in the catch.
                if (int.Parse(resul_tb["result_code"].ToString()) == 0 && resul_tb["trade_state"].ToString() == "SUCCESS")
                {
                    Body_Element.Add(new XElement("return_code", "SUCCESS"));
                    Body_Element.Add(new XElement("MESSAGE", ""));
                    Body_Element.Add(new XElement("order_id", order_id));
                    Body_Element.Add(new XElement("pay_nd", resul_tb["transaction_id"]));
                    Body_Element.Add(new XElement("money_type", "RMB"));
                    // The amount is the gateway's total_fee parsed as an int, so a value such as
                    // "1250" is reported as 1250 with no conversion.
                    Body_Element.Add(new XElement("money", int.Parse(resul_tb["total_fee"].ToString())));
                    Body_Element.Add(new XElement("pay_info", "威富通_支付"));
                    string payType = GetPayType(resul_tb["trade_type"].ToString());
                    Body_Element.Add(new XElement("payment", payType));
                }
                else
                {
                    // The description and state are placed in the XML unescaped, as in Pay.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>" +
                                string.Format("{0},支付状态为:{1}", resul_tb["trade_state_desc"], resul_tb["trade_state"]) +
                                "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // Same escaped internal-error reply and log call as in Pay.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex?.ToString() + ex.InnerException?.Message + ex_res) + "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-TFBankPay", doc.ToString());
            }
            XmlDocument ret = new XmlDocument();
            ret.LoadXml(doc.ToString());
            return ret;
        }
        #endregion
        #region 退款
        /// <summary>
        /// Sends unified.trade.refund for the order and refund numbers. A reply is counted as
        /// success only when it carries a valid signature, status 0 and result_code 0. On success
        /// the refunded amount and the gateway transaction id are reported.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            //创建XML文件
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement Body_Element = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", Body_Element));

            string ex_res = "";
            try
            {
                // A new handler per call, so nothing from an earlier Pay or query is sent again.
                reqHandler = new RequestHandler(null);
                reqHandler.setGateUrl(req_url);
                reqHandler.setKey(key);
                reqHandler.setParameter("out_trade_no", order_id);//商户订单号
                reqHandler.setParameter("out_refund_no", refund_id);// 商户退款单号
                // money and refund_fee are ints and are sent as plain digits, for example 1250
                // becomes "1250".
                reqHandler.setParameter("total_fee", money.ToString());// 总金额
                reqHandler.setParameter("refund_fee", refund_fee.ToString());// 退款金额
                reqHandler.setParameter("service", "unified.trade.refund");// 提交的服务
                reqHandler.setParameter("mch_id", mch_id);// 商户号
                reqHandler.setParameter("version", version);//接口版本
                // The merchant id is also sent as the operator id; rec_man is not sent.
                reqHandler.setParameter("op_user_id", mch_id);// 操作员
                reqHandler.setParameter("nonce_str", SwiftpassV2Utils.random());
                //生成签名
                reqHandler.createSign();
                string data = SwiftpassV2Utils.toXml(reqHandler.getAllParameters());
                Dictionary<string, string> requestmgs = new Dictionary<string, string>();
                requestmgs.Add("url", reqHandler.getGateUrl());//待请求接口  
                requestmgs.Add("data", data);//提交参数
                //发送请求
                pay.setReqContent(requestmgs);
                // response stays "" when call() fails, so that failure message shows only the
                // response code.
                String response = "";
                string ErrInfo = "";
                // Every failure branch below uses the same message layout, which pairs the
                // client's response code with the JSON of the reply.
                if (pay.call())
                {
                    resHandler.setContent(pay.getResContent());
                    resHandler.setKey(key);

                    Hashtable ht = resHandler.getAllParameters();
                    response = JsonConvert.SerializeObject(ht);
                    NoPay.Submit.Log("SwiftpassV2", order_id + "退款响应：" + response);
                    if (resHandler.isTenpaySign())
                    {
                        // Both status and result_code must parse as 0; a missing key throws and
                        // ends in the catch.
                        if (int.Parse(ht["status"].ToString()) == 0 && int.Parse(ht["result_code"].ToString()) == 0)
                        {
                            Body_Element.Add(new XElement("return_code", "SUCCESS"));
                            Body_Element.Add(new XElement("MESSAGE", ""));
                            Body_Element.Add(new XElement("order_id", order_id));
                            // pay_nd here comes from out_transaction_id, not from transaction_id
                            // as in Pay and Inquire.
                            Body_Element.Add(new XElement("pay_nd", ht["out_transaction_id"]));
                            Body_Element.Add(new XElement("money_type", "RMB"));
                            // The amount reported is the refund_fee argument.
                            Body_Element.Add(new XElement("money", refund_fee.ToString()));
                            Body_Element.Add(new XElement("pay_info", "威富通_支付"));

                            // The ?. lets a reply with no trade_type through; GetPayType then
                            // falls to its default channel name.
                            string payType = GetPayType(ht["trade_type"]?.ToString());
                            Body_Element.Add(new XElement("payment", payType));
                        }
                        else
                        {
                            // Result failure: status or result_code was not 0.
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" +
                                string.Format("错误代码：{0},错误信息：{1}", pay.getResponseCode(), response) +
                                "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                        }
                    }
                    else
                    {
                        // Signature failure: the reply could not be verified with key.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" +
                                string.Format("错误代码：{0},错误信息：{1}", pay.getResponseCode(), response) +
                                "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    // Transport failure: call() returned false.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" +
                                string.Format("错误代码：{0},错误信息：{1}", pay.getResponseCode(), response) +
                                "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // Same escaped internal-error reply as the other methods.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex?.ToString() + ex.InnerException?.Message + ex_res) + "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-TFBankPay", doc.ToString());
            }
            XmlDocument ret = new XmlDocument();
            ret.LoadXml(doc.ToString());
            return ret;
        }
        #endregion
        #region 撤销
        /// <summary>
        /// Sends unified.micropay.reverse for the order number only. On success it reports the
        /// money argument and the gateway transaction id; failures carry the HTTP client's response
        /// code and error text.
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            //创建XML文件
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement Body_Element = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", Body_Element));

            string ex_res = "";
            try
            {
                // Only out_trade_no, service, mch_id, version and nonce_str are sent; the other
                // arguments are used only in the reply.
                reqHandler = new RequestHandler(null);
                reqHandler.setGateUrl(req_url);
                reqHandler.setKey(key);
                reqHandler.setParameter("out_trade_no", order_id);//商户订单号,微信订单号，二选一
                reqHandler.setParameter("service", "unified.micropay.reverse");//提交的服务
                reqHandler.setParameter("mch_id", mch_id);//商户号
                reqHandler.setParameter("version", version);//接口版本
                reqHandler.setParameter("nonce_str", SwiftpassV2Utils.random());

                //生成签名
                reqHandler.createSign();
                string data = SwiftpassV2Utils.toXml(reqHandler.getAllParameters());
                Dictionary<string, string> requestmgs = new Dictionary<string, string>();
                requestmgs.Add("url", reqHandler.getGateUrl());//待请求接口  
                requestmgs.Add("data", data);//提交参数
                //发送请求
                pay.setReqContent(requestmgs);
                // Transport, signature and result failures all build the same kind of failure
                // document.
                if (pay.call())
                {
                    resHandler.setContent(pay.getResContent());
                    resHandler.setKey(key);

                    Hashtable ht = resHandler.getAllParameters();
                    NoPay.Submit.Log("SwiftpassV2", order_id + "撤销响应：" + JsonConvert.SerializeObject(ht));
                    if (resHandler.isTenpaySign())
                    {
                        // A missing status or result_code throws and ends in the catch.
                        if (int.Parse(ht["status"].ToString()) == 0 && int.Parse(ht["result_code"].ToString()) == 0)
                        {
                            Body_Element.Add(new XElement("return_code", "SUCCESS"));
                            Body_Element.Add(new XElement("MESSAGE", ""));
                            Body_Element.Add(new XElement("order_id", order_id));
                            // As in Refund, pay_nd is read from out_transaction_id.
                            Body_Element.Add(new XElement("pay_nd", ht["out_transaction_id"]));
                            Body_Element.Add(new XElement("money_type", "RMB"));
                            // The amount reported comes from the money argument.
                            Body_Element.Add(new XElement("money", money.ToString()));
                            Body_Element.Add(new XElement("pay_info", "威富通_支付"));

                            // Unlike Refund, trade_type is read without ?., so a reply without it
                            // throws and ends in the catch.
                            string payType = GetPayType(ht["trade_type"].ToString());
                            Body_Element.Add(new XElement("payment", payType));
                        }
                        else
                        {
                            // These failure messages use the client's error text, not the reply
                            // body.
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销失败</TITLE><MESSAGE>" +
                                string.Format("错误代码：{0},错误信息：{1}", pay.getResponseCode(), pay.getErrInfo()) +
                                "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                        }
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销失败</TITLE><MESSAGE>" +
                                string.Format("错误代码：{0},错误信息：{1}", pay.getResponseCode(), pay.getErrInfo()) +
                                "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销失败</TITLE><MESSAGE>" +
                                string.Format("错误代码：{0},错误信息：{1}", pay.getResponseCode(), pay.getErrInfo()) +
                                "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // Same escaped internal-error reply as the other methods.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex?.ToString() + ex.InnerException?.Message + ex_res) + "</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-TFBankPay", doc.ToString());
            }
            XmlDocument ret = new XmlDocument();
            ret.LoadXml(doc.ToString());
            return ret;
        }
        #endregion
        #region
        /// <summary>
        /// Runs unified.trade.query for orderno and returns the last reply as a Hashtable. With
        /// isFor false it sends exactly one query. With isFor true it repeats every 2 seconds while
        /// the gateway asks for a query or the payer is still confirming, up to the configured
        /// count.
        /// </summary>
        private Hashtable SelectPayCMD(string orderno,bool isFor =false)
        {
           // The default of one pass means a plain Inquire never waits.
           int n = 1;
            if (isFor) {
                // The LMPollingTimes app setting sets how many passes to make; a non-numeric value
                // makes Convert.ToInt32 throw.
                string TimesValue = ConfigurationManager.AppSettings["LMPollingTimes"];
                // With the default of 45, a trade that stays USERPAYING costs 45 queries and 45
                // sleeps of 2 seconds, about 90 seconds plus request time.
                n = Convert.ToInt32(string.IsNullOrEmpty(TimesValue) ? "45" : TimesValue);
            }
            Hashtable resul_tb = null;
            // The test uses the value before decrementing, so n = 3 gives exactly 3 passes, and
            // setting n to -1 ends the loop at the next test.
            while (n-- > 0)
            {
                // New handlers each pass, and both are written back to the shared fields, so after
                // this method returns they hold the last query's state.
                resHandler = new ClientResponseHandler();
                reqHandler = new RequestHandler(null);
                reqHandler.setGateUrl(req_url);
                reqHandler.setKey(key);
                reqHandler.setParameter("out_trade_no", orderno);//商户订单号
                reqHandler.setParameter("service", "unified.trade.query");//提交的服务
                reqHandler.setParameter("mch_id", mch_id);//商户号
                reqHandler.setParameter("version", version);//接口版本
                reqHandler.setParameter("nonce_str", SwiftpassV2Utils.random());

                //生成签名
                reqHandler.createSign();
                string data = SwiftpassV2Utils.toXml(reqHandler.getAllParameters());
                Dictionary<string, string> requestmgs = new Dictionary<string, string>();
                requestmgs.Add("url", reqHandler.getGateUrl());//待请求接口  
                requestmgs.Add("data", data);//提交参数

                //发送请求                
                pay.setReqContent(requestmgs);
                // The result of call() is not checked; the reply content is read either way.
                pay.call();


                // The response handler takes its content from the client after every call.
                resHandler.setContent(pay.getResContent());
                resHandler.setKey(key);
                resul_tb = resHandler.getAllParameters();
                NoPay.Submit.Log("SwiftpassV2", orderno + "查询响应：" + JsonConvert.SerializeObject(resul_tb));
                // A reply whose signature does not verify ends polling by throwing, with err_msg
                // or else message as the text.
                if (!resHandler.isTenpaySign())
                {
                    // When both keys are missing, the Exception gets a null message and falls back
                    // to its default text.
                    throw new Exception(resul_tb["err_msg"]?.ToString() ?? resul_tb["message"]?.ToString());
                }
                try
                {
                    // need_query "Y" or trade_state "USERPAYING" means the outcome is not final
                    // yet; any other reply, including a failure, stops the loop.
                    if (resul_tb["need_query"]?.ToString() == "Y"|| resul_tb["trade_state"]?.ToString() == "USERPAYING")
                    {
                        // The sleep also runs on the last allowed pass, so the final wait happens
                        // even though no query follows it.
                        System.Threading.Thread.Sleep(2000);
                    }
                    else
                    {
                        // Forces the loop to end after this pass.
                        n = -1;
                    }
                }
                catch (Exception)
                {
                    throw new Exception(resul_tb["err_msg"]?.ToString());
                }
            }
            // The reply is returned as it stands, so the caller may receive a trade that is still
            // USERPAYING or one that asks for a further query.
            return resul_tb;
        }
        #endregion
        //区分渠道
        private string GetPayType(string payType)
        {
            
            // Turns a gateway trade_type into a payment label, shaped by isacronym. For example
            // "pay.alipay.micropay" with isacronym "0" gives "威富通支付宝", with "1" gives "支付宝", and
            // with "2" gives "威富通".
            string payTypeName = "";
            // switch on a null string matches no case, so a null trade_type takes the default
            // branch.
            switch (payType)
            {
                case "pay.wechat.micropay":
                    payTypeName = "微信";
                    break;
                case "pay.alipay.micropay":
                    payTypeName = "支付宝";
                    break;
                case "pay.jdpay.micropay":
                    payTypeName = "京东";
                    break;
                case "pay.qq.micropay":
                    payTypeName = "QQ钱包";
                    break;
                case "pay.unionpay.micropay":
                    payTypeName = "银联";
                    break;
                case "pay.bestpay.micropay":
                    payTypeName = "翼支付";
                    break;
                case "pay.shiming.micropay":
                    payTypeName = "会员卡";
                    break;
                // Any trade_type not listed, null included, is named "其他".
                default:
                    payTypeName = "其他";
                    break;
            }
            // isacronym is "0" whenever the setting was missing or empty in the config file.
            if (isacronym == "0")
            {
                return "威富通" + payTypeName;
            }
            else if (isacronym == "1")
            {
                return payTypeName;
            }
            else if (isacronym == "2")
            {
                return "威富通";
            }
            else
            {
                // Any other configured value is used as the label itself, whatever the channel.
                return isacronym;
            }
        }
    }
}
