/*
 * Implements one payment channel's barcode pay, order query and refund calls over an HTTP JSON
 * API, and turns each reply into the caller's XML result format. The constructor reads an
 * encrypted config file and picks the merchant number, terminal number and signing key for the
 * given organisation; every public call depends on those fields. Pay, Inquire and Refund each
 * build a parameter dictionary, sign it with EncryptHelper, post it to apiurl plus a fixed path,
 * and map the reply onto a PayRecord, QueryRecord or RefundRecord status. Pay and Inquire share
 * the private Query poller, and they use PayDetial and GetPayment to fill discount and
 * payment-method fields. Every outcome is returned as an XmlDocument: a BODY/RETURN_DATA block on
 * success, or a HEAD block with TITLE and MESSAGE on failure.
 */
using Common;
using Common.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Utils;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.MeldeNo.code;
using EncryptHelper = NORVADEX.Pay.EvroLin.MeldeNo.code.EncryptHelper;
using NoPaySubmit = NORVADEX.Pay.EvroLin.NoPay.Submit;

namespace PayBLL.MeldeNo
{
    /// <summary>
    /// Each instance is tied to one organisation's merchant settings, so a new Submit is needed per
    /// organisation and config file.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Relative endpoint paths; each request posts to apiurl followed by one of these. The
        /// query-refund path is not used by any method in this class.
        /// </summary>
        string create_url = "/icbc_qrcodepay_v3/pay";
        string query_url = "/icbc_qrcodepay_v3/query";
        string refund_url = "/icbc_qrcodepay_v3/reject";
        string queryrefund_url = "/icbc_qrcodepay_v3/rejectquery";

        #region 实体定义
        /// <summary>
        /// Controls the payment name built by GetPayment: "0" or empty adds the "工行" prefix, and
        /// any other value leaves it out.
        /// </summary>
        private string isacronym;
        private string apiurl;
        private string merch_id;//商户号
        private string term_id;//终端号
        /// <summary>
        /// Signing key passed to EncryptHelper.GetParamSrc before MD5 hashing, so every outgoing
        /// request depends on it.
        /// </summary>
        private string pKey;
        /// <summary>
        /// Fixed default device id, replaced by the order-derived terminal number when isjiequ is
        /// "1".
        /// </summary>
        private string device_id;
        private string isUp;
        #endregion

        /// <summary>
        /// 工行接口初始化参数
        /// </summary>
        public Submit(string filename, string orgid, string orderid)
        {
            XElement iniList = null;

            try
            {
                // The config file is decrypted with the machine's MAC address as the key, so the
                // same file gives a different result on a different machine.
                iniList = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
            }
            catch (Exception err)
            {
                NoPaySubmit.Log("RenlaVanException", err.Message);
            }

            // Every element read below comes from the decrypted XML; apiurl is the base that all
            // endpoint paths are appended to.
            apiurl = iniList.Element("apiurl").Value.Trim();
            // A missing or empty isUp element defaults to "1".
            isUp = iniList.Element("isUp") == null || string.IsNullOrEmpty(iniList.Element("isUp").Value) ? "1" : iniList.Element("isUp").Value.Trim();
            // mchtNo holds a JSON array of per-organisation settings. When no entry matches orgid,
            // merch_id, term_id and pKey are all left null.
            var mchtNolist = JsonConvert.DeserializeObject<List<ParamConfig>>(iniList.Element("mchtNo").Value.Trim());
            var mchtdatail = mchtNolist.FirstOrDefault(x => x.orgid == orgid);

            merch_id = mchtdatail?.merch_id;
            term_id = mchtdatail?.term_id;
            device_id = "88888888";
            // With isjiequ set to "1", the first eight characters of the order id become both the
            // terminal and device id, so orderid must then be at least eight characters long.
            if (iniList.Element("isjiequ")?.Value == "1")
            {
                term_id = orderid.Substring(0, 8);
                device_id = term_id;
            }
            pKey = mchtdatail?.pKey;
            // A missing or empty isacronym defaults to "0", which means GetPayment adds the bank
            // prefix.
            isacronym = iniList.Element("isacronym") == null || string.IsNullOrEmpty(iniList.Element("isacronym").Value) ? "0" : iniList.Element("isacronym").Value.Trim();
        }
        #region echo实现
        /**
         * 提交被扫支付API
         * 收银员使用扫码设备读取微信用户刷卡授权码以后，二维码或条码信息传送至商户收银台，
         * 由商户收银台或者商户后台调用该接口发起支付。
        */
        public XmlDocument Pay(string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string pay_typ, ref PayRecord pr)
        {
            // Starts from an empty success skeleton; every failure path replaces doc completely
            // with a HEAD-only error document, so nothing written to body survives there.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));

            string json = string.Empty;

            try
            {
                Dictionary<string, object> posData = new Dictionary<string, object>();
                posData.Add("merch_id", merch_id);
                posData.Add("term_id", term_id);
                posData.Add("device_id", device_id);
                posData.Add("trade_date", DateTime.Now.ToString("yyyMMdd"));
                posData.Add("trade_time", DateTime.Now.ToString("HHmmss"));
                posData.Add("qr_auth_code", auth_code);
                posData.Add("mech_order_no", order_id);
                posData.Add("order_amt", money.ToString());
                List<PostGoods> goods = new List<PostGoods>();
                string actgoods = pr.ActGoods;
                NoPaySubmit.Log("RenlaVanGoods", order_id + "当前活动条码：" + actgoods);

                // Isup fills goods from goods_info and the record's active barcodes. Item details
                // are sent only when it returns true and at least one item results.
                if (new GoodSHelper().Isup(goods_info, actgoods, ref goods))
                {
                    List<MeldeNoGood> goodinfos = new List<MeldeNoGood>();
                    goods.ToList().ForEach(
                        x =>
                    goodinfos.Add(new MeldeNoGood
                    {
                        goods_id = x.goods_id,
                        goods_name = HttpUtility.UrlEncode(x.goods_name),
                        quantity = Convert.ToInt32((x.quantity * 10000) / (decimal)10000),
                        price = Convert.ToInt32((x.price * 100))
                    }));
                    if (goodinfos.Count > 0)
                    {
                        NoPaySubmit.Log("RenlaVan", order_id + "单品优惠：" + JsonConvert.SerializeObject(goodinfos));
                        posData.Add("goods_detail", goodinfos);
                    }
                }
                // The sign covers every field added so far, including goods_detail, so any field
                // added after this line would not be signed.
                string md5 = EncryptHelper.Md5(EncryptHelper.GetParamSrc(posData, pKey));

                posData.Add("sign", md5);
                NoPaySubmit.Log("RenlaVan", order_id + "支付请求：" + JsonConvert.SerializeObject(posData));
                // The same serialized dictionary, now carrying the sign, is the request body.
                json = new HttpUtil().HttpPost(apiurl + create_url, JsonConvert.SerializeObject(posData));

                NoPaySubmit.Log("RenlaVan", order_id + "支付响应：" + json);
                JObject result = JObject.Parse(json);
                // "00" means paid at once and "03" means the result is still pending; any other
                // code is treated as a remote error.
                if (result["rsp_code"].ToString() == "03" || result["rsp_code"].ToString() == "00")
                {
                    // On a direct success the payment method, order number and promotion data are
                    // read straight from the pay reply.
                    if (result["rsp_code"].ToString() == "00")
                    {
                        pr.Stt = Enum_PayStatuss.支付成功;
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", result["rsp_msg"].ToString()));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", result["sys_order_no"].ToString()));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", money));
                        body.Add(new XElement("pay_info", "示例工行e支付_支付"));
                        body.Add(new XElement("payment", GetPayment(result["pay_type"].ToString())));
                        string pay_goods_detail = string.Empty;
                        string paydetail = string.Empty;

                        PayDetial(ref paydetail, ref pay_goods_detail, result["promotion_detail"]?.ToString(), result["payment_amt"]?.ToString());

                        if (!string.IsNullOrEmpty(result["promotion_detail"]?.ToString()))
                        {
                            body.Add(new XElement("pay_detail", paydetail));
                            body.Add(new XElement("pay_goods_detail", pay_goods_detail));
                        }
                    }
                    else
                    {
                        // A pending pay is settled by polling the query endpoint with isFor set,
                        // which allows up to the configured number of attempts.
                        QueryResult qrs = Query(order_id, true);
                        if (qrs.rsp_code == "00")
                        {
                            pr.Stt = Enum_PayStatuss.支付成功;
                            body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("MESSAGE", qrs.rsp_msg));
                            body.Add(new XElement("order_id", order_id));
                            body.Add(new XElement("pay_nd", qrs.sys_order_no));
                            body.Add(new XElement("money_type", "CNY"));
                            body.Add(new XElement("money", money));
                            body.Add(new XElement("pay_info", "示例工行e支付_支付"));
                            body.Add(new XElement("payment", GetPayment(qrs.pay_type)));

                            // Query stores the raw reply text in rsp_msg, so it can be parsed
                            // again here to read promotion_detail and payment_amt.
                            result = JObject.Parse(qrs.rsp_msg);
                            string pay_goods_detail = string.Empty;
                            string paydetail = string.Empty;

                            PayDetial(ref paydetail, ref pay_goods_detail, result["promotion_detail"]?.ToString(), result["payment_amt"]?.ToString());

                            if (!string.IsNullOrEmpty(result["promotion_detail"]?.ToString()))
                            {
                                body.Add(new XElement("pay_detail", paydetail));
                                body.Add(new XElement("pay_goods_detail", pay_goods_detail));
                            }
                        }
                        else
                        {
                            pr.Stt = Enum_PayStatuss.支付失败;
                            // The query's message and final status code are both put into the
                            // error text; a code of "03" here means polling ran out while the
                            // order was still pending.
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + qrs.rsp_msg + ",支付状态：" + qrs.rsp_code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            NoPaySubmit.Log("RenlaVan", "支付失败:" + doc.ToString());
                        }
                    }
                }
                else
                {
                    pr.Stt = Enum_PayStatuss.支付失败;
                    // The remote message is placed into the error XML as it arrived, with no
                    // escaping.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>示例工行远程错误</TITLE><MESSAGE>" + result["rsp_msg"].ToString() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NoPaySubmit.Log("RenlaVan", "支付异常:" + doc.ToString());
                }
            }
            catch (Exception ex)
            {
                    pr.Stt = Enum_PayStatuss.支付失败;
                    // Exceptions report the raw reply text, escaped for XML; json stays empty if
                    // the failure came before any reply arrived.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>Micropay API interface call failure, return_msg :" + System.Security.SecurityElement.Escape(json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NoPaySubmit.Log("RenlaVan", "下单异常:" + doc.ToString() + ex.Message + ex.InnerException?.Message);
            }
            // The XDocument is converted to the XmlDocument return type by serializing it and
            // loading the text again.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(doc.ToString());
            return xmldoc;
        }
        #endregion

        #region 查询

        //查询应该分两种
        //支付时的查询 单纯用于支付过程

        public XmlDocument Inquire(string out_trade_no, ref QueryRecord pr)
        {
            // Same skeleton as Pay; the failure branches replace doc completely with an error
            // document.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            try
            {
                // A single query attempt with no polling, because isFor keeps its default of
                // false.
                QueryResult qrs = Query(out_trade_no);
                if (qrs.rsp_code == "00")
                {
                    pr.Stt = Enum_PayStatuss.支付成功;
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", ""));
                    body.Add(new XElement("order_id", out_trade_no));
                    body.Add(new XElement("pay_nd", qrs.sys_order_no));
                    body.Add(new XElement("money_type", "CNY"));
                    // The amount comes from the query reply, not from the caller, since Inquire is
                    // not given one.
                    body.Add(new XElement("money", qrs.order_amt.ToString()));
                    body.Add(new XElement("pay_info", "示例工行e支付_查询"));
                    body.Add(new XElement("payment", GetPayment(qrs.pay_type)));

                    // rsp_msg holds the raw reply JSON set by Query, which is why it can be parsed
                    // to get the promotion data.
                    JObject result = JObject.Parse(qrs.rsp_msg);
                    string pay_goods_detail = string.Empty;
                    string paydetail = string.Empty;

                    PayDetial(ref paydetail, ref pay_goods_detail, result["promotion_detail"]?.ToString(), result["payment_amt"]?.ToString());

                    if (!string.IsNullOrEmpty(result["promotion_detail"]?.ToString()))
                    {
                        body.Add(new XElement("pay_detail", paydetail));
                        body.Add(new XElement("pay_goods_detail", pay_goods_detail));
                    }
                }
                else
                {
                    pr.Stt = Enum_PayStatuss.支付失败;
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>" + qrs.rsp_msg + ",支付状态：" + qrs.rsp_code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NoPaySubmit.Log("RenlaVan", "查询：" + doc.ToString());
                }
            }
            catch (Exception ex)
            {
                pr.Stt = Enum_PayStatuss.支付失败;
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                NoPaySubmit.Log("RenlaVan", "查询异常：" + doc.ToString());
            }

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(doc.ToString());
            return xmldoc;
        }
        #endregion

        #region 退款

        /// <summary>
        /// Requests a refund of refund_amount against origOrderNo and sets pr.Stt from the reply;
        /// refund_id does not appear in the request.
        /// </summary>
        public XmlDocument Refund(string refund_id, string origOrderNo, int refund_amount, ref RefundRecord pr)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            try
            {
                Dictionary<string, object> posData = new Dictionary<string, object>();
                posData.Add("merch_id", merch_id);
                posData.Add("term_id", term_id);
                posData.Add("device_id", device_id);
                // Unlike Pay, the refund takes only the amount and the original order number in
                // addition to the merchant, terminal and time fields.
                posData.Add("trade_date", DateTime.Now.ToString("yyyyMMdd"));
                posData.Add("trade_time", DateTime.Now.ToString("HHmmss"));
                posData.Add("reject_amt", refund_amount.ToString());
                posData.Add("mech_order_no", origOrderNo);
                // The sign is computed over the fields above and then added, in the same way as in
                // Pay.
                string md5 = EncryptHelper.Md5(EncryptHelper.GetParamSrc(posData, pKey));
                posData.Add("sign", md5);
                NoPaySubmit.Log("RenlaVan", origOrderNo + "退款报文：" + JsonConvert.SerializeObject(posData));
                string result = new HttpUtil().HttpPost(apiurl + refund_url, JsonConvert.SerializeObject(posData));
                NoPaySubmit.Log("RenlaVan", origOrderNo + "退款响应：" + result);
                JObject jo = JObject.Parse(result);

                // Only "00" counts as a successful refund; any other code, including "03", marks
                // the record as failed.
                if (jo["rsp_code"].ToString() == "00")
                {
                    pr.Stt = Enum_PayStatuss.支付成功;
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", jo["rsp_msg"].ToString()));
                    body.Add(new XElement("order_id", origOrderNo));
                    body.Add(new XElement("pay_nd", jo["sys_order_no"].ToString()));
                    body.Add(new XElement("money_type", "CNY"));
                    // The reported amount is the refunded amount in the reply (reject_real_amt),
                    // which may differ from what was requested.
                    body.Add(new XElement("money", jo["reject_real_amt"].ToString()));
                    body.Add(new XElement("pay_info", "示例工行支付_退款"));
                    body.Add(new XElement("payment", GetPayment(jo["pay_type"].ToString())));
                }
                else
                {
                    pr.Stt = Enum_PayStatuss.支付失败;
                    // Both the reply message and code go into the error text so the caller can see
                    // why the refund was rejected.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + jo["rsp_msg"].ToString() + ",支付状态：" + jo["rsp_code"].ToString() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NoPaySubmit.Log("RenlaVan", "退款失败：" + doc.ToString());
                }
            }
            catch (Exception ex)
            {
                pr.Stt = Enum_PayStatuss.支付失败;
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                NoPaySubmit.Log("RenlaVan", "退款异常:" + doc.ToString());
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(doc.ToString());
            return xmldoc;
        }


        #endregion

        #region 方法
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="out_trade_no">原订单号</param>
        /// <returns></returns>
        private QueryResult Query(string out_trade_no, bool isFor = false)
        {
            // One attempt by default. When isFor is set, the count comes from the LMPollingTimes
            // app setting, or 45 if it is missing; Convert.ToInt32 throws on a non-numeric
            // setting.
            int pollingTimes = 1;
            if (isFor)
            {
                var lp = ConfigurationManager.AppSettings["LMPollingTimes"];
                pollingTimes = Convert.ToInt32(string.IsNullOrEmpty(lp) ? "45" : lp);
            }

            QueryResult pResult = new QueryResult();
            string json = "";
            try
            {
                Dictionary<string, object> posData = new Dictionary<string, object>();
                posData.Add("merch_id", merch_id);
                posData.Add("term_id", term_id);
                posData.Add("device_id", device_id);
                posData.Add("trade_date", DateTime.Now.ToString("yyyyMMdd"));
                posData.Add("trade_time", DateTime.Now.ToString("HHmmss"));
                posData.Add("mech_order_no", out_trade_no);
                // The sign and the trade time are computed once, so every polling attempt posts
                // the same signed body.
                string md5 = EncryptHelper.Md5(EncryptHelper.GetParamSrc(posData, pKey));
                posData.Add("sign", md5);

                // Post-decrement: a count of 45 runs the loop body 45 times. At 2000 ms per
                // pending reply, that is roughly 90 seconds of waiting at most.
                while (pollingTimes-- > 0)
                {
                    NoPaySubmit.Log("RenlaVan", out_trade_no + "查询报文：" + JsonConvert.SerializeObject(posData));
                    json = new HttpUtil().HttpPost(apiurl + query_url, JsonConvert.SerializeObject(posData));
                    NoPaySubmit.Log("RenlaVan", out_trade_no + "查询响应：" + json);
                    pResult = JsonConvert.DeserializeObject<QueryResult>(json);
                    // A reply that deserializes to null is returned at once with code "-1" and the
                    // raw text as its message.
                    if (pResult == null)
                    {
                        return new QueryResult { rsp_code = "-1", rsp_msg = json };
                    }
                    // Any code other than "03" is final, and setting the counter to -1 ends the
                    // loop. If every attempt returns "03", the last pending result is returned.
                    if (pResult.rsp_code != "03")
                    {
                        pollingTimes = -1;
                    }
                    else
                    {
                        // Waits two seconds between pending replies before asking again.
                        Thread.Sleep(2000);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into a code "-1" result instead of being thrown to
                // the caller.
                NoPaySubmit.Log("RenlaVan", "查询异常：" + JsonConvert.SerializeObject(ex));
                pResult = new QueryResult { rsp_code = "-1", rsp_msg = ex.Message };
            }
            // rsp_msg always ends up as the raw text of the last reply, or empty if no reply came
            // back; Pay and Inquire parse it as JSON.
            pResult.rsp_msg = json;
            return pResult;
        }

        /// <summary>
        /// Builds two JSON-like strings from the promotion list: a payment split (cash plus subsidy
        /// totals) and a numbered per-goods discount list. Both come back empty when
        /// promotion_detail is empty.
        /// </summary>
        public void PayDetial(ref string paydetails, ref string pay_goods_details, string promotion_detail, string payment_amt)
        {
            string pay_detail = string.Empty;
            string pay_goods_detail = string.Empty;

            if (!string.IsNullOrEmpty(promotion_detail))
            {
                // promotion_detail must be a JSON array of Promotion_detail objects, or
                // deserialization throws to the caller.
                List<Promotion_detail> promotiondatietails = JsonConvert.DeserializeObject<List<Promotion_detail>>(promotion_detail);


                // Entry "0" is cash, taken from payment_amt truncated to an integer, so "950.7"
                // gives 950. This object is closed later by the check on pay_detail.
                pay_detail += "{ \"0\" : { \"type\" : 0, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + ((int)decimal.Parse(payment_amt)).ToString("F0") + " }";

                //补贴合计
                int wxpay_contribute = promotiondatietails.Sum(x => x.wxpay_contribute);
                int merchant_contribute = promotiondatietails.Sum(x => x.merchant_contribute);
                int other_contribute = promotiondatietails.Sum(x => x.other_contribute);

                // Each subsidy total gets a fixed key ("1" platform, "2" merchant, "3" other) and
                // appears only when it is positive. For example, totals of 30, 0 and 20 give keys
                // 0, 1 and 3.
                if (wxpay_contribute > 0)
                {
                    pay_detail += ",\"1\" : { \"type\" : 1, \"code\" : \"0\", \"name\" : \"平台补贴金额\", \"money\" : " + wxpay_contribute.ToString("F0") + " }";
                }
                if (merchant_contribute > 0)
                {
                    pay_detail += ",\"2\" : { \"type\" : 2, \"code\" : \"0\", \"name\" : \"商户补贴金额\", \"money\" : " + merchant_contribute.ToString("F0") + " }";
                }
                if (other_contribute > 0)
                {
                    pay_detail += ",\"3\" : { \"type\" : 3, \"code\" : \"0\", \"name\" : \"其他补贴金额\", \"money\" : " + other_contribute.ToString("F0") + " }";
                }
                // dindex is shared across all promotion entries, so goods keys are unique across
                // the whole promotion list.
                int dindex = 1;
                promotiondatietails.ForEach(x =>
                {

                    List<Goods_detailItem> goodsdetils = x.goods_detail;
                    try
                    {
                        // A promotion entry with no goods list is treated as an empty one, so it
                        // adds no items.
                        if (goodsdetils == null)
                        {
                            goodsdetils = new List<Goods_detailItem>();
                        }
                    }
                    catch (Exception err)
                    {
                        goodsdetils = new List<Goods_detailItem>();
                    }

                    // Numbering starts at 1 and continues across promotion entries.
                    foreach (Goods_detailItem godetail in goodsdetils)
                    {
                        pay_goods_detail += "\"" + dindex.ToString() + "\" : {\"code\" : \"" + godetail.goods_id + "\", \"name\" : \"" + godetail.goods_remark + "\", \"discountAmount\" :" + godetail.discount_amount.ToString() + " }, ";
                        dindex++;
                    }
                });
                // Wraps the items in braces and removes the trailing ", ". For two items this
                // gives {"1" : {...}, "2" : {...}}.
                if (string.Empty != pay_goods_detail)
                {
                    pay_goods_detail = "{" + pay_goods_detail.TrimEnd(' ', ',') + "}";
                }
            }
            // pay_detail is non-empty only when the promotion branch ran, and that branch leaves
            // its opening brace unclosed, so this adds the closing one.
            if (string.Empty != pay_detail)
            {
                pay_detail += "}";
            }
            // The results are passed back through the ref parameters; callers add them to the XML
            // only when promotion_detail is non-empty.
            paydetails = pay_detail;
            pay_goods_details = pay_goods_detail;
        }
        /// <summary>
        /// 支付方式名称 01微信 02支付宝 03京东 04融e联 05云闪付 06工银二维码
        /// </summary>
        /// <param name="pay_Type"></param>
        /// <returns></returns>
        private string GetPayment(string pay_Type)
        {
            string payment = "";

            // With isacronym "0" or empty, "工行" is put in front; for example, type "01" gives
            // "工行微信", and with any other isacronym it gives "微信".
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                payment = "工行";
            }
            switch (pay_Type)
            {
                case "02": payment += "支付宝"; break;
                case "01": payment += "微信"; break;
                case "03": payment += "京东"; break;
                case "04": payment += "融e联"; break;
                case "05": payment += "云闪付"; break;
                case "06": payment += "工银二维码"; break;
                // An unknown type replaces the whole string with "其他", including any prefix
                // already added.
                default: payment = "其他"; break;
            }
            return payment;
        }

        #endregion
    }
}
