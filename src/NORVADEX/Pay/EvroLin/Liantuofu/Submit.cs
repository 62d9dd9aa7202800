/*
 * Acts as the client for one payment gateway's barcode-payment API and turns each result into the
 * caller's WU_ROOT XML reply. The constructor reads an encrypted config file once. Each public
 * operation (Pay, Inquire, Refund, Cancel) then resolves the merchant code for the store or till
 * with GetmerchantCode, builds a parameter dictionary with a fresh random nonce, and sends it
 * through LiantuofuHelper.Doing. Pay and Refund use the private Query and RefundQuery to poll
 * while a payment or refund is still pending. Pay caches the order's device for one day so a later
 * Query can recover it when no device is passed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Configuration;
using System.Security.Cryptography;

namespace NORVADEX.Pay.EvroLin.Liantuofu
{
    /// <summary>
    /// Config fields are set only by the constructor, but merchantCode is overwritten on every
    /// operation by GetmerchantCode and read afterwards, including by RefundQuery, which never sets
    /// it itself.
    /// </summary>
    public class Submit
    {

        #region 属性

        /// <summary>
        /// 服务地址
        /// </summary>
        private string Api_url { get; set; }

        /// <summary>
        /// appid
        /// </summary>
        private string appId { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        private string merchantCode { get; set; }

        /// <summary>
        /// 秘钥
        /// </summary>
        private string key { get; set; }

        /// <summary>
        /// 是否同步商品信息
        /// </summary>
        private string isSend { get; set; }

        /// <summary>
        /// 是否缩写
        /// </summary>
        private string isacronym { get; set; }

        /// <summary>
        /// 商户号方式  0机构  1机器
        /// </summary>
        private string type { get; set; }

        /// <summary>
        /// 商家配置
        /// </summary>
        private List<Model.CodeRelation> codeRelations { get; set; }

        #endregion

        #region 请求地址

        /// <summary>
        /// 下单
        /// </summary>
        string _pay = "/open/pay";

        /// <summary>
        /// 查询
        /// </summary>
        string _query = "/open/pay/query";

        /// <summary>
        /// 退款
        /// </summary>
        string _refund = "/open/refund";

        /// <summary>
        /// 退款查询
        /// </summary>
        string _refundquery = "/open/refund/query";

        /// <summary>
        /// 撤销
        /// </summary>
        string _cancel = "/open/cancel";

        #endregion

        public string random = "123";

        /// <summary>
        /// Reads the encrypted config. If DecryptFile returns null, every field stays null. Any
        /// exception, including a missing CodeRelation element, is replaced by one generic message,
        /// so the inner cause is not passed on.
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            XElement xelem = null;
            try
            {
                //读取文件解密文件流
                xelem = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xelem != null)
                {
                    Api_url = xelem.Element("Api_url")?.Value.Trim();
                    appId = xelem.Element("appId")?.Value.Trim();
                    key = xelem.Element("key")?.Value.Trim();
                    // A missing or empty isacronym becomes "1", which makes GetPayType return the
                    // bare wallet label with no prefix.
                    isacronym = (xelem.Element("isacronym") == null || string.IsNullOrEmpty(xelem.Element("isacronym").Value)) ? "1" : (xelem.Element("isacronym").Value.Trim());
                    // CodeRelation has no null check, so this is the one element the file must
                    // contain; it holds the JSON list GetmerchantCode searches.
                    codeRelations = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Model.CodeRelation>>(xelem.Element("CodeRelation").Value.Trim());
                    // type is "0" only when the element is absent. An element that is present but
                    // empty keeps the empty string, and GetmerchantCode then takes the device
                    // branch.
                    type = (xelem.Element("type") == null) ? "0" : xelem.Element("type").Value;
                    // isSend defaults to "0" when missing or empty, and "0" makes Pay send every
                    // positive-quantity item in goodsDetail.
                    isSend = (xelem.Element("isSend") == null || xelem.Element("isSend").Value == "") ? "0" : xelem.Element("isSend").Value.Trim();
                }

            }
            catch
            {
                // The caught exception is dropped here, so only this fixed text reaches the
                // caller.
                throw new Exception("读取配置文件异常,请检查");
            }

        }



        /// <summary>
        /// money and discountableMoney are in hundredths of the currency unit; they are divided by
        /// 100 before sending. The reply has an empty HEAD and a filled BODY/RETURN_DATA on
        /// success, or a HEAD with TYPE, CODE, TITLE and MESSAGE and an empty BODY on any failure.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            // Starts as the success skeleton; failure branches replace doc entirely, so anything
            // already added to body is discarded.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            // Doing can overwrite msg by ref, and the catch block appends it to the error text, so
            // a transport message still shows up when a later step throws.
            string msg = "支付异常";
            try
            {
                // This must run before the dictionary below is built, because merchantCode is read
                // from the field it sets; an unknown store or till throws and ends in the catch
                // block.
                GetmerchantCode(rec_organ, rec_device);
                // totalAmount is money / 100 computed in decimal, for example 1234 becomes "12.34"
                // and 100 becomes "1".
                Dictionary<string, string> dir = new Dictionary<string, string>
                {
                    {"appId",appId},
                    {"random",NewNonce()},
                    {"merchantCode",merchantCode},
                    {"outTradeNo",order_id},
                    { "totalAmount", (Convert.ToDecimal(money) / 100).ToString()},
                    { "authCode", auth_code},
                    {"deviceInfo",rec_device}
                };
                // Common.GoodSHelper().Isup fills this list by ref. Because Isup is the left
                // operand of the || below, it always runs before isSend is checked, so lst is
                // filled in both cases.
                List<Common.PostGoods> lst = new List<Common.PostGoods>();

                // goodsDetail is filled only when Isup returns true or isSend is "0"; otherwise an
                // empty string is sent so the key is always present.
                string ActGoods = pr.ActGoods;  //是否参与优惠
                //当商品信息中有优惠金额不为0并且是参加优惠才同步优惠商品信息
                if (new Common.GoodSHelper().Isup(goods_info, ActGoods, ref lst) || isSend == "0")
                {
                    // A null result from deserializing goods_info leaves goodinfos empty, which
                    // serializes as "[]".
                    var goodsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Model.YGoodsInfo>>(goods_info);

                    List<Model.GoodsDetail> goodinfos = new List<Model.GoodsDetail>();
                    if (goodsList == null) { }
                    else
                    {
                        goodsList.ToList().ForEach(x =>
                        {
                            // Items with zero or negative quantity are never sent. Among the rest,
                            // an item goes in if its goods_id is in lst, or if isSend is "0", in
                            // which case every item goes in.
                            if (x.quantity > 0)
                            {
                                if (lst.Exists(a => a.goods_id == x.goods_id))
                                {
                                    goodinfos.Add(new Model.GoodsDetail(x.goods_id, x.goods_name, x.price, x.quantity));
                                }
                                else
                                {
                                    //全部同步闯入商品信息
                                    if (isSend == "0")
                                    {
                                        goodinfos.Add(new Model.GoodsDetail(x.goods_id, x.goods_name, x.price, x.quantity));
                                    }
                                }
                            }
                        });
                    }
                    // This JSON array is both logged and sent, so the log shows exactly the goods
                    // detail the gateway received.
                    var goodsDetail = Newtonsoft.Json.JsonConvert.SerializeObject(goodinfos);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Liantuofu", "单品优惠：" + goodsDetail);
                    dir.Add("goodsDetail", goodsDetail);
                }
                else
                {
                    // This branch runs only when isSend is not "0" and Isup returned false.
                    dir.Add("goodsDetail", "");
                }

                // The operator id rides in orderRemark; nothing else in the request carries
                // rec_man.
                dir.Add("orderRemark", rec_man);
                dir.Add("subject", subject);

                // discountAmount is the part of money that is not discountable: money 1000 with
                // discountableMoney 300 sends "7". When discountableMoney is 0 or less, the key is
                // left out.
                if (discountableMoney > 0)
                {
                    dir.Add("discountAmount", (Convert.ToDecimal(money - discountableMoney) / 100).ToString());
                }
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // Doing fills these ref variables. An empty responseMsg afterwards is treated as a
                // timeout.
                string httpStatusCode = "0";
                string responseMsg = "";
                Dictionary<string, object> headers = new Dictionary<string, object>();
                // Before the request is sent, the order id is stored against rec_device for one
                // day. Query relies on this entry when type is "1" and it is called without a
                // device.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LiantuofuPay", order_id + "支付请求：" + Newtonsoft.Json.JsonConvert.SerializeObject(dir));

                //保存1天过期时间
                Common.DataCache.SetCache(order_id, rec_device, TimeSpan.FromDays(1));
                //支付15秒超时
                LiantuofuHelper.Doing(Api_url + _pay, dir, key, ref httpStatusCode, ref headers, ref msg, ref responseMsg, 15000);
                // Each Doing call is given 15000 ms as its last argument.
                stopWatch.Stop();
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LiantuofuPay", string.Format("{0}支付响应：{1},响应时间：{2}", order_id, responseMsg, stopWatch.ElapsedMilliseconds));
                
                //第一次超时
                if (string.IsNullOrEmpty(responseMsg))
                {
                    //继续等待第二次
                    dir["random"] = NewNonce();
                    // The stopwatch is restarted without Reset, so the second log line shows the
                    // total time of both attempts.
                    stopWatch.Start();
                    // The retry reuses the same outTradeNo and only changes the random value. The
                    // gateway therefore sees the same order again rather than a new one, and Pay
                    // makes at most two order requests.
                    LiantuofuHelper.Doing(Api_url + _pay, dir, key, ref httpStatusCode, ref headers, ref msg, ref responseMsg, 15000);
                    stopWatch.Stop();
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LiantuofuPay", string.Format("{0}支付响应：{1},响应时间：{2}", order_id, responseMsg, stopWatch.ElapsedMilliseconds));
                }
                // Once responseMsg has text, its top-level code and subCode decide among three
                // outcomes: paid, still waiting for the customer, or failed.
                Model.PayResponse pay = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.PayResponse>(responseMsg);
                // SUCCESS is final only when subCode is not USER_PAYING; a pending payment has
                // code SUCCESS too and goes to the polling branch below.
                if (pay.code == "SUCCESS" && pay.subCode != "USER_PAYING")
                {
                    Model.PaySuccess paySuccess = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.PaySuccess>(responseMsg);

                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", ""));
                    body.Add(new XElement("order_id", order_id));
                    // UNIONPAY replies put the reference in outTransactionId, and every other pay
                    // type puts it in transactionId. The same rule is used in each success branch
                    // of this class.
                    if (paySuccess.payType== "UNIONPAY")
                    {
                        body.Add(new XElement("pay_nd", paySuccess.outTransactionId));
                    }
                    else
                    {
                        body.Add(new XElement("pay_nd", paySuccess.transactionId));
                    }
                    
                    body.Add(new XElement("money_type", "RMB"));
                    // On direct success the amount echoed back is the caller's own money, not a
                    // value read from the response.
                    body.Add(new XElement("money", money));
                    body.Add(new XElement("pay_info", "联拓富_支付"));
                    // GetPayType turns the gateway's payType code into the display label chosen by
                    // isacronym.
                    body.Add(new XElement("payment", GetPayType(paySuccess.payType)));
                }
                else if (pay.subCode== "USER_PAYING")
                {
                    // The pending reply is parsed for transactionId. Query is then called with
                    // isFor true, which polls every two seconds until the order leaves USER_PAYING
                    // or the LMPollingTimes attempts run out.
                    Model.PaySuccess paySuccess = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.PaySuccess>(responseMsg);

                    //用户支付中 需要查询支付结果
                    var payquery = Query(order_id,paySuccess.transactionId, rec_organ, rec_device , true);
                    // Query puts the full raw JSON of its last settled reply into subMsg, which is
                    // why the order details are deserialized from subMsg and not from the
                    // top-level fields.
                    if (payquery.code == "SUCCESS")
                    {
                        // orderStatus and the amounts come from the query reply. The choice of
                        // pay_nd field below still uses payType from the original pending reply.
                        Model.QueryPay queryPay = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.QueryPay>(payquery.subMsg);
                        if (queryPay.orderStatus == "SUCCESS")
                        {
                            body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("MESSAGE", ""));
                            body.Add(new XElement("order_id", order_id));
                            if (paySuccess.payType == "UNIONPAY")
                            {
                                body.Add(new XElement("pay_nd", queryPay.outTransactionId));
                            }
                            else
                            {
                                body.Add(new XElement("pay_nd", queryPay.transactionId));
                            }

                            body.Add(new XElement("money_type", "RMB"));
                            // The queried totalAmount is in whole units and is scaled back to
                            // hundredths, for example 12.34 becomes 1234. Unlike the
                            // direct-success branch, this branch reports the gateway's amount.
                            body.Add(new XElement("money", Convert.ToInt32(queryPay.totalAmount * 100)));
                            body.Add(new XElement("pay_info", "联拓富_支付"));
                            body.Add(new XElement("payment", GetPayType(queryPay.payType)));

                        }
                        else
                        {
                            // The query succeeded, but the order settled in a state other than
                            // SUCCESS; that state is shown as the failure message.
                            doc = XDocument.Parse(
                    "<WU_ROOT>" +
                    "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                        "<TYPE>REMOTEACCESS</TYPE>" +
                        "<CODE>200</CODE>" +
                        "<TITLE>支付失败</TITLE>" +
                        $"<MESSAGE>订单状态：{queryPay.orderStatus}</MESSAGE>" +
                    "</HEAD>" +
                    "<BODY/>" +
                    "</WU_ROOT>");
                        }
                    }
                    else
                    {
                        // The query itself did not return SUCCESS, so the gateway's msg is
                        // reported.
                        doc = XDocument.Parse(
                      "<WU_ROOT>" +
                      "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                          "<TYPE>REMOTEACCESS</TYPE>" +
                          "<CODE>200</CODE>" +
                          "<TITLE>支付失败</TITLE>" +
                          $"<MESSAGE>{payquery.msg}</MESSAGE>" +
                      "</HEAD>" +
                      "<BODY/>" +
                      "</WU_ROOT>");
                    }

                }
                else
                {
                   

                    // Covers any response whose code is not SUCCESS and whose subCode is not
                    // USER_PAYING; msg and subMsg are joined with no separator.
                    doc = XDocument.Parse(
                        "<WU_ROOT>" +
                        "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                            "<TYPE>REMOTEACCESS</TYPE>" +
                            "<CODE>200</CODE>" +
                            "<TITLE>支付失败</TITLE>" +
                            $"<MESSAGE>下单失败,{pay.msg}{pay.subMsg}</MESSAGE>" +
                        "</HEAD>" +
                        "<BODY/>" +
                        "</WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape keeps characters such as < and & in exception text from
                // breaking XDocument.Parse inside the handler itself.
                doc = XDocument.Parse(
                         "<WU_ROOT>" +
                         "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                             "<TYPE>REMOTEACCESS</TYPE>" +
                             "<CODE>200</CODE>" +
                             "<TITLE>Pay方法内部错误</TITLE>" +
                             "<MESSAGE>" + System.Security.SecurityElement.Escape(ex.InnerException?.Message + ex.Message + msg) + "</MESSAGE>" +
                         "</HEAD>" +
                         "<BODY/>" +
                         "</WU_ROOT>");
            }

            XmlDocument doc1 = new XmlDocument();
            // The LINQ document is turned into text and loaded back, because callers receive a
            // System.Xml XmlDocument.
            doc1.LoadXml(doc.ToString());
            return doc1;
        }


        /// <summary>
        /// A single status query: Query is called with isFor false, so there is exactly one request
        /// and no polling. The result is mapped to the same XML shape as Pay, with a different
        /// pay_info.
        /// </summary>
        public XmlDocument Inquire(string out_trade_no,string transactionId, string rec_orgn, string rec_decive,ref NORVADEX.Pay.EvroLin.PayRecord.QueryRecord pr)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            try
            {
                // When type is "1" and rec_decive is empty, Query looks up the device Pay cached
                // for this order and throws once that one-day entry has expired; the catch below
                // turns that into an error document.
                Model.PayResponse payResponse = Query(out_trade_no,transactionId, rec_orgn, rec_decive);

                if (payResponse.code == "SUCCESS")
                {
                    // subMsg holds the raw reply only when Query saw a response whose subCode was
                    // not USER_PAYING. A pending order returns on the first attempt, and subMsg
                    // then holds whatever the gateway sent.
                    Model.QueryPay queryPay = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.QueryPay>(payResponse.subMsg);

                    if (queryPay.orderStatus == "SUCCESS")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", out_trade_no));
                        if (queryPay.payType== "UNIONPAY")
                        {
                            body.Add(new XElement("pay_nd", queryPay.outTransactionId));
                        }
                        else
                        {
                            body.Add(new XElement("pay_nd", queryPay.transactionId));
                        }

                        body.Add(new XElement("money_type", "RMB"));
                        // The amount comes from the gateway in whole units and is multiplied by
                        // 100, so 0.01 becomes 1.
                        body.Add(new XElement("money", Convert.ToInt32(queryPay.totalAmount * 100)));
                        body.Add(new XElement("pay_info", "联拓富支付_查询"));

                        body.Add(new XElement("payment", GetPayType(queryPay.payType)));
                    }
                    else
                    {
                        // The query worked but the order is not paid; its orderStatus text becomes
                        // the message.
                        doc = XDocument.Parse(
                        "<WU_ROOT>" +
                        "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                            "<TYPE>REMOTEACCESS</TYPE>" +
                            "<CODE>200</CODE>" +
                            "<TITLE>查询失败</TITLE>" +
                            "<MESSAGE>订单状态：" + queryPay.orderStatus + "</MESSAGE>" +
                        "</HEAD>" +
                        "<BODY/>" +
                        "</WU_ROOT>");
                    }
                }
                else
                {
                    // The query call itself was rejected, so the gateway's msg is shown.
                    doc = XDocument.Parse(
                        "<WU_ROOT>" +
                        "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                            "<TYPE>REMOTEACCESS</TYPE>" +
                            "<CODE>200</CODE>" +
                            "<TITLE>查询失败</TITLE>" +
                            $"<MESSAGE>{payResponse.msg}</MESSAGE>" +
                        "</HEAD>" +
                        "<BODY/>" +
                        "</WU_ROOT>");
                }

            }
            catch (Exception ex)
            {
                // Exceptions from Query, including the expired-cache one, arrive here with their
                // text escaped for XML.
                doc = XDocument.Parse(
                         "<WU_ROOT>" +
                         "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                             "<TYPE>REMOTEACCESS</TYPE>" +
                             "<CODE>200</CODE>" +
                             "<TITLE>Inquire方法内部错误</TITLE>" +
                             "<MESSAGE>" + System.Security.SecurityElement.Escape(ex.InnerException?.Message + ex.Message) + "</MESSAGE>" +
                         "</HEAD>" +
                         "<BODY/>" +
                         "</WU_ROOT>");
            }

            XmlDocument doc1 = new XmlDocument();
            doc1.LoadXml(doc.ToString());
            return doc1;
        }


        /// <summary>
        /// refund_fee and money are in hundredths. refund_id is sent as refundNo and also keys the
        /// cached-refund check, so a repeat call with the same id only polls the status and does
        /// not send a second refund. Every path ends in a refund status query or a payment query
        /// before reporting success.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            string msg = "";
            try
            {

                #region     //是否已经退款

                // A true result from the cache check means this refund has been seen before, so no
                // new refund request is sent and the result comes from polling the refund status.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id,pay_nd))
                {
                    // RefundQuery never looks up a merchant code itself, so this call must come
                    // before it to set the merchantCode field it sends.
                    GetmerchantCode(rec_organ, rec_device);
                    //已经退款   查询退款
                    XmlDocument doc1 = new XmlDocument();
                    // Polls until subCode is not REFUNDING, or until the RFDLMPollingTimes
                    // attempts (45 by default) are used up.
                    var rec = RefundQuery(refund_id);
                    if (rec.code == "SUCCESS")
                    {

                        // This payment query is only used to get payType for the payment label; an
                        // empty transactionId leaves the lookup to outTradeNo.
                        var payquery = Query(order_id, "", rec_organ, rec_device, true);

                        //退款到账

                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));

                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", pay_nd));
                        // Refund and cancel replies use CNY as money_type, while Pay and Inquire
                        // use RMB.
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", money));
                        body.Add(new XElement("refund_money", refund_fee));
                        body.Add(new XElement("pay_info", "联拓富支付_退款"));


                        body.Add(new XElement("payment", GetPayType(payquery.payType)));

                    }
                    else
                    {
                        // The text is built from rec_organ, msg (still empty on this path) and the
                        // refund query's subMsg, which holds raw JSON only when polling settled.
                        doc = XDocument.Parse(
                       "<WU_ROOT>" +
                       "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                           "<TYPE>REMOTEACCESS</TYPE>" +
                           "<CODE>200</CODE>" +
                           "<TITLE>退款失败</TITLE>" +
                           "<MESSAGE>远程返回," + "退款返回" + rec_organ + msg + ",退款查询返回" + rec.subMsg + "</MESSAGE>" +
                       "</HEAD>" +
                       "<BODY/>" +
                       "</WU_ROOT>");
                    }
                    // Returns from inside the try, so the new-refund code below never runs when
                    // the cache check was true.
                    doc1.LoadXml(doc.ToString());
                    return doc1;
                    
                }

                #endregion


                // Sets merchantCode again for the new refund request and for any RefundQuery that
                // follows.
                GetmerchantCode(rec_organ, rec_device);
                // refundAmount is refund_fee / 100 in decimal, for example 500 becomes "5".
                // returnRefundType "1" asks for a refund to the original payment route, as the
                // inline comment says.
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    { "appId", appId},
                    { "merchantCode", merchantCode},
                    {"outTradeNo",order_id},
                    {"random",NewNonce()},
                    {"refundNo",refund_id},
                    {"refundAmount",(Convert.ToDecimal(refund_fee) / 100).ToString()},
                    { "outTransactionId", pay_nd},
                     //退款方式
                    {"refundReason",reason},
                    {"returnRefundType","1"}  //1原路退款 2退回余额

                };
                Dictionary<string, object> headers = new Dictionary<string, object>();
                string httpStatusCode = "0";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LiantuofuPay", refund_id + "退款请求：" + Newtonsoft.Json.JsonConvert.SerializeObject(dic));
                string responseMsg = "";
                // The refund request is sent once with a 15000 ms limit; Doing may write a
                // transport message into msg, which is appended to the log line and to some
                // failure messages.
                LiantuofuHelper.Doing(Api_url + _refund, dic, key, ref httpStatusCode, ref headers, ref msg, ref responseMsg, 15000);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LiantuofuPay", refund_id + "退款响应：" + responseMsg + "," + msg);

                //当超时
                if (string.IsNullOrEmpty(responseMsg))
                {
                    // Inside this branch responseMsg is empty, so pay is null and the next test
                    // sends control to the refund status poll.
                    Model.PayResponse pay = string.IsNullOrEmpty(responseMsg) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<Model.PayResponse>(responseMsg);

                    // With no reply the outcome of the refund is unknown, so its status is polled
                    // rather than the refund being reported as failed.
                    if (pay == null || pay.code == "SUCCESS")
                    {

                        // The result of this poll alone decides success or failure for a timed-out
                        // refund request.
                        var rec = RefundQuery(refund_id);
                        if (rec.code == "SUCCESS")
                        {
                            // Reached only when the polled refund status is SUCCESS; the payment
                            // query supplies payType for the label.
                            var payquery = Query(order_id, "", rec_organ, rec_device, true);

                            //退款到账
                            body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("MESSAGE", ""));

                            body.Add(new XElement("order_id", order_id));
                            body.Add(new XElement("pay_nd", pay_nd));
                            body.Add(new XElement("money_type", "CNY"));
                            body.Add(new XElement("money", money));
                            body.Add(new XElement("refund_money", refund_fee));
                            body.Add(new XElement("pay_info", "联拓富支付_退款"));


                            body.Add(new XElement("payment", GetPayType(payquery.payType)));
                        }
                        else
                        {
                            doc = XDocument.Parse(
                          "<WU_ROOT>" +
                          "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                              "<TYPE>REMOTEACCESS</TYPE>" +
                              "<CODE>200</CODE>" +
                              "<TITLE>退款失败</TITLE>" +
                              "<MESSAGE>远程返回," + "退款返回" + responseMsg + msg + ",退款查询返回" + rec.subMsg + "</MESSAGE>" +
                          "</HEAD>" +
                          "<BODY/>" +
                          "</WU_ROOT>");
                        }
                    }
                    else
                    {
                        doc = XDocument.Parse(
                      "<WU_ROOT>" +
                      "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                          "<TYPE>REMOTEACCESS</TYPE>" +
                          "<CODE>200</CODE>" +
                          "<TITLE>退款失败</TITLE>" +
                          "<MESSAGE>远程返回," + "退款返回," + "退款返回" + pay.subMsg + "</MESSAGE>" +
                      "</HEAD>" +
                      "<BODY/>" +
                      "</WU_ROOT>");
                    }
                }
                else
                {
                    // A non-empty reply is parsed once; its code decides whether to trust it
                    // directly or to fall back to polling.
                    Model.PayResponse pay = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.PayResponse>(responseMsg);

                    // Success is taken from the refund reply itself with no status poll; Query
                    // runs only to get payType.
                    if (pay.code == "SUCCESS")
                    {
                        //退款直接成功
                        var payquery = Query(order_id, "", rec_organ, rec_device, true);

                        //退款到账
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));

                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", pay_nd));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", money));
                        body.Add(new XElement("refund_money", refund_fee));
                        body.Add(new XElement("pay_info", "联拓富支付_退款"));

                        body.Add(new XElement("payment", GetPayType(payquery.payType)));
                    }
                    else
                    {
                        // Even a non-SUCCESS refund reply is followed by a status poll, and a
                        // SUCCESS from the poll overrides the rejected reply.
                        var rec = RefundQuery(refund_id);

                        if (rec.code == "SUCCESS")
                        {
                            var payquery = Query(order_id, "", rec_organ, rec_device, true);

                            //退款到账

                            body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("MESSAGE", ""));

                            body.Add(new XElement("order_id", order_id));
                            body.Add(new XElement("pay_nd", pay_nd));
                            body.Add(new XElement("money_type", "CNY"));
                            body.Add(new XElement("money", money));
                            body.Add(new XElement("refund_money", refund_fee));
                            body.Add(new XElement("pay_info", "联拓富支付_退款"));

                            body.Add(new XElement("payment", GetPayType(payquery.payType)));
                        }
                        else
                        {
                            // Both the refund reply's subMsg and the poll's subMsg are shown, so
                            // the operator can see each side.
                            doc = XDocument.Parse(
                          "<WU_ROOT>" +
                          "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                              "<TYPE>REMOTEACCESS</TYPE>" +
                              "<CODE>200</CODE>" +
                              "<TITLE>退款失败</TITLE>" +
                              "<MESSAGE>远程返回,退款返回" + pay.subMsg + ",退款查询返回" + rec.subMsg + "</MESSAGE>" +
                          "</HEAD>" +
                          "<BODY/>" +
                          "</WU_ROOT>");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers errors from GetmerchantCode, Query, RefundQuery and parsing. Any msg
                // Doing produced is appended before escaping.
                doc = XDocument.Parse(
                         "<WU_ROOT>" +
                         "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                             "<TYPE>REMOTEACCESS</TYPE>" +
                             "<CODE>200</CODE>" +
                             "<TITLE>Refund方法内部错误</TITLE>" +
                             "<MESSAGE>" + System.Security.SecurityElement.Escape(ex.InnerException?.Message + ex.Message + msg) + "</MESSAGE>" +
                         "</HEAD>" +
                         "<BODY/>" +
                         "</WU_ROOT>");
            }

            // Converted through text into an XmlDocument, the same way as the other public
            // operations.
            XmlDocument doc2 = new XmlDocument();
            doc2.LoadXml(doc.ToString());
            return doc2;
        }

        /// <summary>
        /// Sends a single cancel request for order_id, with no retry or polling, and reports
        /// success only when the reply's code is SUCCESS. pay_nd and money are only echoed back;
        /// they are not sent.
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            try
            {


                // Must run before the dictionary is built so merchantCode holds the account for
                // this store or till.
                GetmerchantCode(rec_organ, rec_device);
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    { "appId", appId},
                    { "merchantCode", merchantCode},
                    {"outTradeNo",order_id},
                       {"random",NewNonce()} 
                };
                Dictionary<string, object> headers = new Dictionary<string, object>();
                string httpStatusCode = "0";
                string msg = "支付异常";
                string responseMsg = "";
                // The cancel request uses the same 15000 ms limit as the other calls.
                LiantuofuHelper.Doing(Api_url + _cancel, dic, key, ref httpStatusCode, ref headers, ref msg, ref responseMsg, 15000);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LiantuofuPay", order_id + "撤销响应：" + responseMsg);
                // An empty reply after a timeout is not retried; the code goes straight on to read
                // the reply's code.
                Model.PayResponse pay = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.PayResponse>(responseMsg);
                if (pay.code == "SUCCESS")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", ""));

                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", pay_nd));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", money));
                    body.Add(new XElement("pay_info", "联拓富支付_撤销"));
                    // Cancel makes no payment query, so the payment label is left empty.
                    body.Add(new XElement("payment", ""));
                }
                else
                {
                    // The gateway's msg and subMsg are joined with no separator.
                    doc = XDocument.Parse(      //失败
                    "<WU_ROOT>" +
                    "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                        "<TYPE>REMOTEACCESS</TYPE>" +
                        "<CODE>200</CODE>" +
                        "<TITLE>撤销失败</TITLE>" +
                        "<MESSAGE>" + pay.msg + pay.subMsg + "</MESSAGE>" +
                    "</HEAD>" +
                    "<BODY/>" +
                    "</WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse(      //失败
                "<WU_ROOT>" +
                "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                    "<TYPE>REMOTEACCESS</TYPE>" +
                    "<CODE>200</CODE>" +
                    "<TITLE>Cancel方法内部错误</TITLE>" +
                    "<MESSAGE>" + System.Security.SecurityElement.Escape(ex.InnerException?.Message + ex.Message) + "</MESSAGE>" +
                "</HEAD>" +
                "<BODY/>" +
                "</WU_ROOT>");
            }

            XmlDocument docM = new XmlDocument();
            docM.LoadXml(doc.ToString());
            return docM;
        }


        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="out_trade_no">订单号</param>
        /// <param name="transactionId">微信支付宝平台交易单号</param>
        /// <param name="rec_organ">门店号</param>
        /// <param name="rec_device">收银机号</param>
        /// <param name="isFor">是否循环第一次查询  刷卡支付时需要先确定支付结果</param>
        /// <returns></returns>
        private Model.PayResponse Query(string out_trade_no, string transactionId, string rec_organ, string rec_device, bool isFor = false)
        {
            // One attempt by default. isFor switches to polling with the LMPollingTimes app
            // setting, or 45 when it is missing or empty. With 45 attempts of up to 15 s each plus
            // a 2 s pause, a poll can block for minutes.
            int attemptsLeft = 1;
            if (isFor)
            {
                string times = ConfigurationManager.AppSettings["LMPollingTimes"];
                attemptsLeft = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);  //无密状态查询次数
            }

            Model.PayResponse pay = new Model.PayResponse();
            string msg = "查询异常";
            try
            {
                // When accounts are chosen per device and no device is given, the device is
                // recovered from the one-day cache Pay wrote for this order id. An empty cache
                // result throws, which the catch below wraps.
                if(type== "1" && string.IsNullOrEmpty(rec_device))
                {
                    rec_device = Common.DataCache.GetCache(out_trade_no)?.ToString();
                    if (string.IsNullOrEmpty(rec_device))
                    {
                        throw new Exception(out_trade_no + "当前订单已过期,请前往三方支付后台查询");
                    }
                }

                // Runs once before the loop, so every attempt uses the same merchantCode.
                GetmerchantCode(rec_organ, rec_device);
                Dictionary<string, string> dir = new Dictionary<string, string>
                {
                    {"appId",appId},
                    {"random",NewNonce()},
                    {"merchantCode",merchantCode},
                    {"outTradeNo",out_trade_no},
                    { "outTransactionId", transactionId},
                };

                // The loop ends when attemptsLeft runs out or when a reply is not USER_PAYING; the
                // second case sets attemptsLeft to -1 so the post-decrement test fails at once.
                while (attemptsLeft-- > 0)
                {
                    Dictionary<string, object> headers = new Dictionary<string, object>();
                    string httpStatusCode = "0";
                    string responseMsg = "";

                    // Every attempt gets a new random value, so no two sends in this loop share
                    // one.
                    dir["random"] = NewNonce();

                    //msg 超时    15秒超时
                    LiantuofuHelper.Doing(Api_url + _query, dir, key, ref httpStatusCode, ref headers, ref msg, ref responseMsg, 15000);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LiantuofuPay", out_trade_no + "查询响应：" + responseMsg);
                    pay = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.PayResponse>(responseMsg);

                    // Only USER_PAYING is polled again; any other subCode, including errors, ends
                    // the loop on that reply.
                    if (pay.subCode == "USER_PAYING")
                    {
                        // A fixed 2000 ms pause between polls; the thread is blocked meanwhile.
                        System.Threading.Thread.Sleep(2000);
                        continue;
                    }
                    //查询成功
                    attemptsLeft = -1;
                    // Replaces subMsg with the whole raw JSON so callers can deserialize
                    // Model.QueryPay from it. If attempts run out while still USER_PAYING, this
                    // line never runs and subMsg stays as the gateway sent it.
                    pay.subMsg = responseMsg;
                }
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LiantuofuPay", "查询异常");
                // The wrapping exception joins the inner message, the outer message and msg, which
                // may hold Doing's transport text, into one string.
                throw new Exception(ex.InnerException?.Message + ex.Message + msg);
            }
            // Returns the last parsed reply. It is a fresh empty PayResponse only if the loop
            // never ran, which happens when attemptsLeft is zero or negative.
            return pay;
        }



        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="out_trade_no">退款单号</param>
        /// <returns></returns>
        private Model.PayResponse RefundQuery(string out_trade_no)
        {
            // Unlike Query, this always polls, and only a null setting falls back to 45; the value
            // is parsed with Convert.ToInt32.
            string times = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
            int attemptsLeft =Convert.ToInt32(times == null ? "45" : times);  //无密状态查询次数
            Model.PayResponse pay = new Model.PayResponse();
            string msg = "退款查询异常";
            try
            {
                // refundNo is the caller's refund id. merchantCode is read from the field, so
                // GetmerchantCode must have run earlier in the same operation.
                Dictionary<string, string> dir = new Dictionary<string, string>
                {
                    {"appId",appId},
                    {"random",NewNonce()},
                    {"merchantCode",merchantCode},
                    {"refundNo",out_trade_no},
                    {"returnRefundType","1"} 
                };

                // The same countdown rule as Query: running out of attempts or setting -1 after a
                // settled reply ends the loop.
                while (attemptsLeft-- > 0)
                {
                    Dictionary<string, object> headers = new Dictionary<string, object>();
                    string httpStatusCode = "0";
                    string responseMsg = "";

                    dir["random"] = NewNonce();

                    //msg 超时    15秒超时
                    LiantuofuHelper.Doing(Api_url + _refundquery, dir, key, ref httpStatusCode, ref headers, ref msg, ref responseMsg, 15000);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LiantuofuPay", out_trade_no + "退款查询响应：" + responseMsg);
                    pay = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.PayResponse>(responseMsg);

                    // REFUNDING is the only state that is polled again, with a 2000 ms pause; any
                    // other subCode ends the loop.
                    if (pay.subCode == "REFUNDING")
                    {
                        System.Threading.Thread.Sleep(2000);
                        continue;
                    }
                    //查询成功
                    attemptsLeft = -1;
                    // As in Query, subMsg becomes the raw JSON only for a settled reply; Refund
                    // puts subMsg into its failure messages.
                    pay.subMsg = responseMsg;
                }
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LiantuofuPay", "退款查询异常");
                throw new Exception(ex.InnerException?.Message + ex.Message + msg);
            }
            return pay;
        }


        /// <summary>
        /// Produces the random request value from 16 bytes of cryptographic randomness.
        /// </summary>
        private static string NewNonce()
        {
            byte[] bytes = new byte[16];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            // BitConverter gives pairs like "0A-1F-..."; removing dashes and lowercasing yields 32
            // lowercase hex characters.
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }


        /// <summary>
        /// The gateway's payType code is mapped to a wallet label, with "其他" for anything unknown,
        /// and isacronym then decides the final text.
        /// </summary>
        private string GetPayType(string payType)
        {
            string paytype = "";
            switch (payType)
            {
                case "WXPAY":
                    paytype = "微信";
                    break;

                case "ALIPAY":
                    paytype = "支付宝";
                    break;
                case "UNIONPAY":
                    paytype = "云闪付";
                    break;
                default:
                    paytype = "其他";
                    break;
            }

            // "0" or empty prefixes the fixed gateway name, "1" gives the label alone, and "2"
            // gives the gateway name alone. For example ALIPAY with "1" returns "支付宝".
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "联拓富" + paytype;
            }
            else if (isacronym == "1")
            {
                return paytype;
            }
            else if (isacronym == "2")
            {
                return "联拓富";
            }
            // Any other isacronym value is returned verbatim as the payment text, whatever the
            // payType.
            return isacronym;
        }


        /// <summary>
        /// Sets the shared merchantCode field from codeRelations. type "0" matches entries by store
        /// number, and any other type matches them by till number. It throws when there is no
        /// match, and every request depends on the value it sets.
        /// </summary>
        public void GetmerchantCode(string organ, string device)
        {
            // type comes from config, and a present but empty type element also takes the device
            // branch below.
            if (type == "0")
            {
                // The key is trimmed before matching, while the Code values in config are compared
                // as stored; a null organ throws NullReferenceException here.
                organ = organ.Trim();
                var d = codeRelations.Where(p => p.Code == organ).FirstOrDefault();
                if (d != null)
                {
                    merchantCode = d.MerchantCode;
                }
                else
                {
                    throw new Exception("未找到当前门店号" + organ + "相关账户配置,请联系支付配置人员");
                }
            }
            else
            {
                // In device mode a null device throws at Trim. Query avoids passing an empty
                // device by reading the cached value first when type is "1".
                device = device.Trim();
                var d = codeRelations.Where(p => p.Code == device).FirstOrDefault();
                if (d != null)
                {
                    merchantCode = d.MerchantCode;
                }
                else
                {
                    throw new Exception("未找到当前收银机号" + device + "相关账户配置,请联系支付配置人员");
                }
            }
        }
    }
}
