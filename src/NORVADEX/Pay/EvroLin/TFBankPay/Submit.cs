/*
 * Sends barcode payment, query, refund and cancel requests to a bank payment gateway and turns
 * each JSON reply into a WU_ROOT XML document for the caller. The constructor reads a decrypted
 * XML config into private fields, and every public operation then reads those fields. Each
 * operation starts from a fresh BaseParams dictionary and adds its own fields. It signs the
 * dictionary with the configured key, posts it as JSON to req_url plus an endpoint path, and
 * deserializes the response model. Pay and Cancel call Query in polling mode, while Inquire
 * queries once. A success fills BODY/RETURN_DATA; a failure or a caught exception replaces the
 * whole document with a HEAD that carries TYPE, CODE, TITLE and MESSAGE.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.TFBankPay.Model;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.TFBankPay
{
    /// <summary>
    /// Instances hold the merchant settings loaded for one config file and one rec_organ, so one
    /// instance serves every call made for that organ.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// partner, subpartner, req_url, notify_url, goods_tag and the underscore-prefixed device
        /// fields come straight from same-named config elements and are null when the element is
        /// absent.
        /// </summary>
        private string partner { get; set; }
        private string subpartner { get; set; }
        private string req_url { get; set; }
        private string notify_url { get; set; }
        /// <summary>
        /// Secret passed to SignHelper.Getsign for every request; it is never added to the posted
        /// dictionary itself.
        /// </summary>
        private string key { get; set; }
        private string goods_tag { get; set; }
        private string _location { get; set; }
        private string _device_id { get; set; }
        private string _device_ip { get; set; }
        private string _store_id { get; set; }
        /// <summary>
        /// 是否缩写
        /// </summary>
        private string isacronym { get; set; }

        /// <summary>
        /// Endpoint paths are joined to req_url by plain string concatenation, so a req_url ending
        /// in "/" produces a doubled slash.
        /// </summary>
        private string create_url = "/tianfupay/pay/frontPayV2";
        private string query_url = "/tianfupay/query/queryOrder";
        private string refund_url = "/tianfupay/pay/frontRefund";
        private string cancel_url = "/tianfupay/pay/cancelOrder";
        /// <summary>
        /// Decrypts the config file, passing the MAC address from GetSystemInfo as the second
        /// argument. If decryption returns null, no field is set and no error is raised. Any
        /// exception is rethrown as a new Exception that carries only the original message.
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            XElement notify = null;
            try
            {
                notify = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (notify != null)
                {
                    // A missing element yields null through ?. instead of throwing; a present
                    // element is trimmed.
                    partner = notify.Element("partner")?.Value.Trim();
                    key = notify.Element("key")?.Value.Trim();
                    req_url = notify.Element("req_url")?.Value.Trim();
                    notify_url = notify.Element("notify_url")?.Value.Trim();
                    goods_tag = notify.Element("goods_tag")?.Value.Trim();
                    subpartner = notify.Element("subpartner")?.Value.Trim();
                    _device_id = notify.Element("device_id")?.Value.Trim();
                    _location = notify.Element("location")?.Value.Trim();
                    _device_ip = notify.Element("device_ip")?.Value.Trim();
                    // When isacronym is missing or empty it defaults to "1", so GetPayType returns
                    // the bare channel label. For example, "<isacronym/>" gives "1" and
                    // "<isacronym> 2 </isacronym>" gives "2".
                    isacronym = string.IsNullOrEmpty(notify.Element("isacronym")?.Value) ? "1" : notify.Element("isacronym")?.Value.Trim();

                    // CodeRelation holds a JSON array. The first entry whose code equals rec_organ
                    // overrides subpartner and sets _store_id. With no match, subpartner keeps its
                    // config value and _store_id stays null, so Pay sends no store_id.
                    var list = notify.Element("CodeRelation") == null ? null : JsonConvert.DeserializeObject<List<CodeRelation>>(notify.Element("CodeRelation").Value.Trim());
                    var code = list?.FirstOrDefault(x => x.code == rec_organ);
                    if (code != null)
                    {
                        subpartner = code.subpartner;
                        _store_id = code.store_id;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("TFBankPay-加载配置出错:" + ex.Message);
            }
        }
        /// <summary>
        /// money is divided by 100 for total_fee, so 1234 becomes "12.34", but the undivided money
        /// is echoed back in the success body. auth_code decides the channel and the shape of the
        /// "map" field. Pending results are polled before the method answers.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Skeleton used only by the success path. Every failure branch replaces doc with a
            // freshly parsed error document, so nothing added to bodyData survives a failure.
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var bodyData = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", bodyData));
            var money_info = "";
            try
            {
                // Keys are added with Dictionary.Add, so adding a key twice throws
                // ArgumentException. That exception is caught below and becomes an internal-error
                // document.
                var dic = BaseParams();
                dic.Add("service", "pay_service");
                dic.Add("partner", partner);
                dic.Add("subpartner", subpartner);
                dic.Add("out_trade_no", order_id);
                dic.Add("subject", subject);
                dic.Add("show_url", "127.0.0.1");
                dic.Add("body", subject);
                dic.Add("total_fee", (money / 100).ToString());
                dic.Add("fee_type", "1");
                dic.Add("spbill_create_ip", "127.0.0.1");
                dic.Add("notify_url", notify_url);
                dic.Add("return_url", "127.0.0.1");
                dic.Add("trade_mode", "0002");

                //商品
                var len = auth_code.Length;
                string json = "";
                var lst = new List<PostGoods>();
                var actGoods = pr.ActGoods;
                // GoodSHelper.Isup fills lst from goods_info and pr.ActGoods. Only goods whose
                // goods_id appears in lst are copied into the goods detail below.
                new GoodSHelper().Isup(goods_info, actGoods, ref lst);
                if (len != 0)
                {
                    // Codes of exactly 18 characters whose first two characters are 10 through 15
                    // go to wx_qr_a. For example, "134567890123456789" gives prefix "13", and
                    // "13," is found in the list. The length test runs first, which keeps
                    // Substring from being called on codes shorter than two characters.
                    if (len == 18 && "10,11,12,13,14,15,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)//微信
                    {
                        dic.Add("trans_channel", "wx_qr_a");
                        //商品详情
                        List<GoodsInfo> goodinfos = new List<GoodsInfo>();
                        // In this branch price is converted to an integer hundredth unit through
                        // Convert.ToInt32, which rounds halves to even. For example, price 12.5
                        // gives 1250 and 12.345 gives 1234.
                        JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info)
                            .ToList()
                            .ForEach(x =>
                            {
                                if (lst.Exists(a => a.goods_id == x.goods_id))
                                {
                                    goodinfos.Add(new GoodsInfo
                                    {
                                        goods_id = x.goods_id,
                                        goods_name = x.goods_name,
                                        quantity = Convert.ToInt32((x.quantity * 10000) / 10000),
                                        price = Convert.ToInt32(x.price * 100)
                                    });
                                }
                            });
                        var gd = new GoodsDetail { goods_detail = goodinfos };
                        // The anonymous object is serialized to a string and stored as "map". The
                        // outer JSON body therefore carries it as an escaped JSON string, not as a
                        // nested object. In this branch mch_id is the fixed "11" and location
                        // comes from config.
                        var map = new { auth_code, sdk_version = "1.0", goods_detail = gd, goods_tag, store_info = new { location = _location, mch_id = "11", device_id = _device_id, device_ip = _device_ip } };
                        json = JsonConvert.SerializeObject(map);
                        dic.Add("map", json);
                    }
                    else if (len > 15 && len < 25 && "25,26,27,28,29,30,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)//支付宝
                    {
                        // Codes longer than 15 and shorter than 25 characters with prefix 25
                        // through 30 go to alipay_qr_a. An 18-character code with such a prefix
                        // lands here because it fails the first test.
                        dic.Add("trans_channel", "alipay_qr_a");
                        //商品详情
                        List<ALIGoodsInfo> goodinfos = new List<ALIGoodsInfo>();
                        JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info)
                            .ToList()
                            .ForEach(x =>
                            {
                                if (lst.Exists(a => a.goods_id == x.goods_id))
                                {
                                    // Unlike the wx_qr_a branch, price is copied unchanged, not
                                    // multiplied by 100.
                                    goodinfos.Add(new ALIGoodsInfo
                                    {
                                        goods_id = x.goods_id,
                                        goods_name = x.goods_name,
                                        quantity = Convert.ToInt32((x.quantity * 10000) / 10000),
                                        price = x.price
                                    });
                                }
                            });
                        var gd = new ALIGoodsDetail();
                        gd.goods_detail = goodinfos;

                        // goods_detail is sent as the filtered list itself. In this branch mch_id
                        // is rec_organ, and location is the fixed "11", not the configured
                        // _location.
                        var map = new { auth_code, goods_detail = goodinfos, sdk_version = "1.0", mch_id = rec_organ, store_info = new { location = "11", device_id = _device_id } };
                        json = JsonConvert.SerializeObject(map);
                        dic.Add("map", json);
                    }
                    else
                    {
                        // Every other non-empty code goes to unionpay_qr_a without goods detail,
                        // including 18-character codes whose prefix is in neither list.
                        dic.Add("trans_channel", "unionpay_qr_a");
                        var map = new { auth_code, sdk_version = "1.0", mch_id = rec_organ, store_info = new { location = "11", device_id = _device_id } };
                        json = JsonConvert.SerializeObject(map);
                        dic.Add("map", json);
                    }
                }

                //门店
                if (!string.IsNullOrEmpty(_store_id))
                {
                    dic.Add("store_id", _store_id);
                }
                
                // Logged before the sign is added, so this line shows exactly the fields that are
                // signed.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TFBankPay", order_id + "请求报文(未加密)：" + JsonConvert.SerializeObject(dic));
                // The signature covers every field added so far. The sign entry goes in
                // afterwards, so it is not part of its own input, and any field added after this
                // point would go out unsigned.
                string sign = SignHelper.Getsign(dic, key);
                dic.Add("sign", sign);
                Stopwatch watch = new Stopwatch();
                watch.Start();
                var rData = HttpUtil.HttpPost(req_url + create_url, JsonConvert.SerializeObject(dic), order_id);
                watch.Stop();
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TFBankPay", string.Format("Pay--{0}-------(Pay)请求报文(已加密)：{1},响应报文：{2},响应时间：{3}", order_id, JsonConvert.SerializeObject(dic), rData, watch.ElapsedMilliseconds));
                var model = JsonConvert.DeserializeObject<ResposeModel>(rData);

                // retCode "0000" means the gateway accepted the request. trade_state then decides
                // the outcome: "0" means paid, "3" means pending and is resolved by polling, and
                // any other state is reported as a failure with retMsg.
                if (model.retCode == "0000")
                {
                    if (model.trade_state == "0")
                    {
                        bodyData.Add(new XElement("return_code", "SUCCESS"));
                        bodyData.Add(new XElement("MESSAGE", ""));
                        bodyData.Add(new XElement("order_id", order_id));
                        bodyData.Add(new XElement("pay_nd", model.transaction_id));
                        bodyData.Add(new XElement("money_type", "RMB"));
                        // This reports the caller's undivided money. The pending branch below
                        // reports the gateway's total_fee instead.
                        bodyData.Add(new XElement("money", money.ToString()));
                        bodyData.Add(new XElement("pay_info", "天府银行_支付"));
                        //请求成功并且支付成功
                        string paytype = GetPayType(model.trans_channel);
                        bodyData.Add(new XElement("payment", paytype));
                    }
                    else if (model.trade_state == "3")
                    {
                        // Polls with isFor true, so the call can take up to LMPollingTimes rounds
                        // with a 2 s sleep after each pending reply. With the default of 45 that
                        // is about 90 s of sleeping alone. A state still "3" after the last round
                        // falls into the failure branch.
                        var quResult = Query(order_id, model.transaction_id, true);
                        if (quResult.trade_state == "0")
                        {
                            bodyData.Add(new XElement("return_code", "SUCCESS"));
                            bodyData.Add(new XElement("MESSAGE", ""));
                            bodyData.Add(new XElement("order_id", order_id));
                            bodyData.Add(new XElement("pay_nd", quResult.transaction_id));
                            bodyData.Add(new XElement("money_type", "RMB"));
                            bodyData.Add(new XElement("money", quResult.total_fee));
                            bodyData.Add(new XElement("pay_info", "天府银行_支付"));
                            //请求成功并且支付成功
                            string paytype = GetPayType(quResult.trans_channel);
                            bodyData.Add(new XElement("payment", paytype));
                        }
                        else
                        {
                            // Values from the gateway are passed through XmlText before being
                            // interpolated into XML source. An unescaped "&" or "<" would make
                            // XDocument.Parse throw and turn the reply into an internal error.
                            doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>下单失败</TITLE><MESSAGE>错误代码：{XmlText(quResult.retCode)},错误信息：{XmlText(quResult.pay_info)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                    else
                    {
                        doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>下单失败</TITLE><MESSAGE>错误代码：{XmlText(model.retCode)},错误信息：{XmlText(model.retMsg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    // A rejected request shows both returnMsg and retMsg, joined by "-".
                    doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>下单失败</TITLE><MESSAGE>错误代码：{XmlText(model.retCode)},错误信息：{XmlText(model.returnMsg)}-{XmlText(model.retMsg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (Exception e)
            {
                // Only exceptions are logged through Log.Error2. Gateway refusals are recorded
                // only by the request and response log lines above.
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>{XmlText(e.Message + e.InnerException?.Message + money_info)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-TFBankPay", doc.ToString());
            }
            // The XDocument is round-tripped through its string form to produce the XmlDocument
            // that callers receive.
            var xdoc = new XmlDocument();
            xdoc.LoadXml(doc.ToString());
            return xdoc;
        }
        /// <summary>
        /// Queries exactly once (isFor false), so an order still pending ("3") is reported as a
        /// query failure, not waited on.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, ref QueryRecord pr)
        {
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var bodyData = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", bodyData));

            var money_info = "";
            try
            {
                var quResult = Query(order_id, pay_nd);
                if (quResult.trade_state == "0")
                {
                    bodyData.Add(new XElement("return_code", "SUCCESS"));
                    bodyData.Add(new XElement("MESSAGE", ""));
                    bodyData.Add(new XElement("order_id", order_id));
                    bodyData.Add(new XElement("pay_nd", quResult.transaction_id));
                    bodyData.Add(new XElement("money_type", "RMB"));
                    bodyData.Add(new XElement("money", quResult.total_fee));
                    bodyData.Add(new XElement("pay_info", "天府银行_支付"));
                    string paytype = GetPayType(quResult.trans_channel);
                    bodyData.Add(new XElement("payment", paytype));
                }
                else
                {
                    doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>错误代码：{XmlText(quResult.retCode)},错误信息：{XmlText(quResult.pay_info)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (Exception e)
            {
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>{XmlText(e.Message + e.InnerException?.Message + money_info)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-TFBankPay", doc.ToString());
            }
            var xdoc = new XmlDocument();
            xdoc.LoadXml(doc.ToString());
            return xdoc;
        }
        /// <summary>
        /// money and refund_fee are integer hundredths. Converting them to decimal before dividing
        /// keeps fractions, so 250 becomes "2.5" rather than the integer result 2. In this request
        /// store_id is rec_organ, not the configured _store_id.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var bodyData = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", bodyData));

            var money_info = "";
            try
            {
                var dic = BaseParams();
                dic.Add("service", "refund_service");
                dic.Add("partner", partner);
                dic.Add("subpartner", subpartner);
                dic.Add("out_trade_no", order_id);
                dic.Add("transaction_id", pay_nd);
                dic.Add("out_refund_no", refund_id);
                dic.Add("total_fee", (Convert.ToDecimal(money) / 100).ToString());
                dic.Add("refund_fee", (Convert.ToDecimal(refund_fee) / 100).ToString());
                dic.Add("refund_reason", reason);
                dic.Add("remark", reason);
                dic.Add("store_id", rec_organ);
                dic.Add("operator_id", rec_man);
                string sign = SignHelper.Getsign(dic, key);
                // Refund and Cancel send the signature in lower case; Pay and Query send it as
                // Getsign returns it.
                dic.Add("sign", sign.ToLower());
                var rData = HttpUtil.HttpPost(req_url + refund_url, JsonConvert.SerializeObject(dic), order_id);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TFBankPay", "Refund" + order_id + "-------响应报文：" + rData);
                var model = JsonConvert.DeserializeObject<ResponseModelRefund>(rData);
                // Success needs refund_status 0 and a non-empty transaction_id; status 0 without
                // an id is treated as a failure.
                if (model.refund_status == 0 && !string.IsNullOrEmpty(model.transaction_id))
                {
                    bodyData.Add(new XElement("return_code", "SUCCESS"));
                    bodyData.Add(new XElement("MESSAGE", ""));
                    bodyData.Add(new XElement("order_id", order_id));
                    bodyData.Add(new XElement("pay_nd", model.transaction_id));
                    bodyData.Add(new XElement("money_type", "RMB"));
                    bodyData.Add(new XElement("money", model.refund_fee));
                    bodyData.Add(new XElement("pay_info", "天府银行_退款"));
                    // The channel is found by searching the raw response text, checked in the
                    // order wx_qr_a, alipay_qr_a, unionpay_qr_a. If none occurs, the caller's
                    // auth_type is passed to GetPayType.
                    if (rData.Contains("wx_qr_a"))
                        auth_type = "wx_qr_a";
                    else if (rData.Contains("alipay_qr_a"))
                        auth_type = "alipay_qr_a";
                    else if (rData.Contains("unionpay_qr_a"))
                        auth_type = "unionpay_qr_a";
                    string paytype = GetPayType(auth_type);
                    bodyData.Add(new XElement("payment", paytype));
                }
                else
                {
                    // The failure message carries only the numeric refund_status.
                    doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + $"<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>错误代码：{model.refund_status}</MESSAGE>" + "</HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (Exception e)
            {
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>{XmlText(e.Message + e.InnerException?.Message + money_info)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-TFBankPay", doc.ToString());
            }
            var xdoc = new XmlDocument();
            xdoc.LoadXml(doc.ToString());
            return xdoc;
        }
        /// <summary>
        /// Looks up the order's trans_channel through a polling Query before cancelling. If the
        /// order is still pending, the cancel request is sent only after polling ends.
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var bodyData = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", bodyData));
            var money_info = "";
            try
            {
                var quResult = Query(order_id, pay_nd, true);
                var dic = BaseParams();
                dic.Add("service", "cancel_order");
                dic.Add("partner", partner);
                dic.Add("subpartner", subpartner);
                dic.Add("out_trade_no", order_id);
                dic.Add("transaction_id", pay_nd);
                dic.Add("total_fee", (Convert.ToDecimal(money) / 100).ToString());
                dic.Add("fee_type", "1");
                // If the query returned null, trans_channel is added with a null value and is
                // still signed and sent.
                dic.Add("trans_channel", quResult?.trans_channel);
                string sign = SignHelper.Getsign(dic, key);
                dic.Add("sign", sign.ToLower());
                var rData = HttpUtil.HttpPost(req_url + cancel_url, JsonConvert.SerializeObject(dic), order_id);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TFBankPay", "Refund" + order_id + "-------响应报文：" + rData);
                var model = JsonConvert.DeserializeObject<ResponseModelCancel>(rData);
                // trade_state here is numeric, and 7 together with a non-empty transaction_id
                // counts as cancelled.
                if (model.trade_state == 7 && !string.IsNullOrEmpty(model.transaction_id))
                {
                    bodyData.Add(new XElement("return_code", "SUCCESS"));
                    bodyData.Add(new XElement("MESSAGE", ""));
                    bodyData.Add(new XElement("order_id", order_id));
                    bodyData.Add(new XElement("pay_nd", model.transaction_id));
                    bodyData.Add(new XElement("money_type", "RMB"));
                    bodyData.Add(new XElement("money", model.total_fee));
                    bodyData.Add(new XElement("pay_info", "天府银行_撤销"));
                    string paytype = GetPayType(model.trans_channel);
                    bodyData.Add(new XElement("payment", paytype));
                }
                else
                {
                    // retry "Y" produces a fixed message asking for the cancel to be sent again;
                    // any other value shows error_info.
                    if (model.retry == "Y")
                    {
                        doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销失败</TITLE><MESSAGE>请重新发起撤销</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    {
                        doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销失败</TITLE><MESSAGE>错误信息：{XmlText(model.error_info)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }

                }
            }
            catch (Exception e)
            {
                doc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>{XmlText(e.Message + e.InnerException?.Message + money_info)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-TFBankPay", doc.ToString());
            }
            var xdoc = new XmlDocument();
            xdoc.LoadXml(doc.ToString());
            return xdoc;
        }


        /// <summary>
        /// Returns the last deserialized query model. pollingTimes is 1 unless isFor is set, in
        /// which case it is read from LMPollingTimes and defaults to 45 when empty. A non-numeric
        /// setting throws FormatException into the caller's catch. A value of 0 or less skips the
        /// loop and returns null.
        /// </summary>
        private ResposeModelQuery Query(string out_trade_no, string transaction_id, bool isFor = false)
        {
            int pollingTimes = 1;
            if (isFor)
            {
                //轮询次数
                string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                pollingTimes = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
            }
            var dic = BaseParams();
            dic.Add("service", "query_order_service");
            dic.Add("partner", partner);
            dic.Add("subpartner", subpartner);
            dic.Add("out_trade_no", out_trade_no);
            dic.Add("transaction_id", transaction_id);
            // The request is signed once here and the same signature is reused for every polling
            // round.
            string sign = SignHelper.Getsign(dic, key);
            dic.Add("sign", sign);
            ResposeModelQuery model = null;
            // The body and sign are built once before the loop and resent unchanged on every
            // round. Setting pollingTimes to -1 ends the loop on the first state other than "3". If
            // every round still returns "3", that last pending model is returned to the caller.
            while (pollingTimes-- > 0)
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TFBankPay", "Query--" + out_trade_no + "-------(Query)请求报文(已加密)：" + JsonConvert.SerializeObject(dic));
                var rData = HttpUtil.HttpPost(req_url + query_url, JsonConvert.SerializeObject(dic), out_trade_no);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TFBankPay", string.Format("Query--{0}-------,响应报文：{1},响应时间：{2}", out_trade_no, rData, watch.ElapsedMilliseconds));
                watch.Stop();
                model = JsonConvert.DeserializeObject<ResposeModelQuery>(rData);
                // The 2 s sleep also runs after the final pending reply, just before the loop
                // condition ends polling.
                if (model.trade_state == "3")
                {
                    System.Threading.Thread.Sleep(2000);
                    continue;
                }
                pollingTimes = -1;
            }
            return model;
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with entities. A null value
        /// stays null and interpolates as empty text.
        /// </summary>
        private static string XmlText(object value)
        {
            return SecurityElement.Escape(value?.ToString());
        }

        /// <summary>
        /// Each call returns a new dictionary, so fields added for one request never leak into
        /// another. These three keys are always present and always signed.
        /// </summary>
        private Dictionary<string, object> BaseParams()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("sign_type", "MD5");
            dic.Add("input_charset", "UTF-8");
            dic.Add("service_version", "2.0");
            return dic;
        }
        /// <summary>
        /// 是否缩写 1:缩写，0：全写
        /// </summary>
        private string GetPayType(string payType)
        {
            // Numeric codes and channel codes map to the same labels; any unknown code maps to the
            // "other" label. isacronym then shapes the result: "0", empty or null prefixes the
            // label, "1" returns the bare label, and "2" returns the fixed bank-name string. Any
            // other value is returned verbatim, so isacronym "X" yields "X" for every channel.
            string info = "";
            switch (payType)
            {
                case "alipay_qr_a":
                case "002":
                    info = "支付宝";
                    break;
                case "001":
                case "wx_qr_a":
                    info = "微信";
                    break;
                case "045":
                case "005":
                case "unionpay_qr_a":
                    info = "云闪付";
                    break;
                default:
                    info = "其他";
                    break;
            }

            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "天府" + info;
            }
            if (isacronym == "1")
            {
                return info;
            }
            if (isacronym == "2")
            {
                return "天府银行";
            }
            return isacronym;
        }



    }
}
