/*
 * Talks to the YiPay gateway for barcode payment, order query, refund and device binding, and
 * turns each JSON reply into a WU_ROOT/HEAD/BODY/RETURN_DATA XML document for the caller. The
 * file-based constructor loads appid, version, secret, a per-store openid table and display
 * switches from an encrypted config keyed with the machine's MAC address. Every request then
 * builds a string dictionary, signs it with appsecret through PostData.GetSign and posts it. Pay
 * first runs device binding through devicelist and can attach item details. When the gateway
 * reports the order unpaid, Pay polls Inquire once a second until it gets a final answer or
 * reaches the retry limit, and results are also written into the ref record objects passed in.
 */
using Common;
using Common.Enums;
using Newtonsoft.Json;
using PayBLL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.YiPay.Model;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Configuration;

namespace NORVADEX.Pay.EvroLin.YiPay
{
    /// <summary>
    /// One instance holds a single merchant configuration; the parameterless constructor leaves
    /// appid, version and appsecret null, so requests built from such an instance carry null values
    /// for them.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Sent as appid, reused as deviceNum in pay, refund and device calls, used as the Redis
        /// key in devicelist, and stored in pr.PID.
        /// </summary>
        private string appid;
        private string version;
        /// <summary>
        /// Signing key passed to PostData.GetSign; it is never added to the posted fields
        /// themselves.
        /// </summary>
        private string appsecret;
        private string openId;

        /// <summary>
        /// Copy of the config's isupload value; "1" makes Pay send item details even when
        /// pr.IsUpGoods is false.
        /// </summary>
        private string _isupload { get; set; }

        /// <summary>
        /// Chooses how GetPayType labels the channel: "0" or empty adds the 电信 prefix, "1" gives
        /// the bare name, "2" gives 好码齐, and any other value is returned as the label itself.
        /// </summary>
        private string isacronym { get; set; }

        /// <summary>
        /// 0:传相应大类 1：传翼支付大类
        /// </summary>
        public string iszl { get; set; }

        /// <summary>
        /// POSID
        /// </summary>
        public string cpnid { get; set; }

        /// <summary>
        /// 上传设备地址（小票机）
        /// </summary>
        public string devicePutAddress { get; set; }

        /// <summary>
        /// Store-to-openid table from the config's openidkey JSON; when it has entries, Pay and
        /// Refund require rec_organ to match a Code with a non-empty OpenId.
        /// </summary>
        private List<OpenIDOrgID> openidlst = new List<OpenIDOrgID>();

        public Submit()
        {
        }

        /// <summary>
        /// Reads the config file decrypted with this machine's MAC address as key; a decryption
        /// exception is only logged before the elements are read.
        /// </summary>
        public Submit(string filename)
        {
            XElement root = null;
            try
            {
                root = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("YIPayException", ex.Message);
            }

            // appid, version, appsecret and openidkey must exist in the config; the elements after
            // them are optional and get defaults.
            appid = root.Element("appid").Value.Trim();
            version = root.Element("version").Value.Trim();
            appsecret = root.Element("appsecret").Value.Trim();


            openidlst = JsonConvert.DeserializeObject<List<OpenIDOrgID>>(root.Element("openidkey").Value.Trim());

            // Only a missing isupload defaults to "0"; a present but empty element yields an empty
            // string, which also leaves forced upload off. The three settings below treat an empty
            // value the same as a missing one.
            _isupload = root.Element("isupload") != null ? root.Element("isupload").Value.Trim() : "0";

            isacronym = (root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value)) ? "0" : root.Element("isacronym").Value.Trim();

            devicePutAddress = (root.Element("devicePutAddress") == null || string.IsNullOrEmpty(root.Element("devicePutAddress").Value)) ? "" : root.Element("devicePutAddress").Value.Trim();

            iszl = (root.Element("iszl") == null || string.IsNullOrEmpty(root.Element("iszl").Value)) ? "0" : root.Element("iszl").Value.Trim();

        }

        /// <summary>
        /// 订单查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <returns></returns>
        public XDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ, ref QueryRecord pr)
        {
            // Looks up an order by out_trade_no, trade_id or both, each sent only when non-empty,
            // and maps the gateway trade_state onto pr.Stt.
            PostData postData = new PostData();
            var dicPost = new Dictionary<string, string>();

            #region MyRegion

            dicPost.Add("appid", appid);
            if (!string.IsNullOrEmpty(order_id))
            {
                dicPost.Add("out_trade_no", order_id); //商户订单号
            }
            if (!string.IsNullOrEmpty(pay_nd))
            {
                dicPost.Add("trade_id", pay_nd); //翼支付订单号
            }
            dicPost.Add("nonce_str", Guid.NewGuid().ToString("N")); //32位随机字符串
            dicPost.Add("version", version);

            // The signature covers every field added so far, so sign has to be computed after all
            // other fields and appended last; a field added afterwards would not be signed.
            string sign = postData.GetSign(dicPost, appsecret);
            dicPost.Add("sign", sign);

            var result = postData.Post(PostData.Url_Refresh, dicPost);
            NoPay.Submit.Log("YIPay", order_id + "查询返回" + result);
            // A null record, as from an empty reply, and a non-"0" code both set pr.Stt to Fail
            // and return early, without touching the order log.
            ResultRefresh record = JsonConvert.DeserializeObject<ResultRefresh>(result);

            var ret = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");

            XElement body = new XElement("RETURN_DATA");
            ret.Root.Add(new XElement("BODY", body));
            if (record == null)
            {
                body.Add(new XElement("return_code", "SYSTEM_ERROR"));
                body.Add(new XElement("MESSAGE", "查询订单失败"));
                pr.Stt = Enum_PayStatuss.Fail;
                return ret;
            }
            if (record.code.Trim() != "0")
            {
                body.Add(new XElement("return_code", record.code));
                body.Add(new XElement("MESSAGE", record.GetCodeDescribe()));
                pr.Stt = Enum_PayStatuss.Fail;
                return ret;
            }
            // Gateway states map as "0" unpaid, "1" paying, "4" paid, "6" refunded, and "3" or "5"
            // cancelled, each also written to the order log through PayLogHelper; any other state
            // becomes Fail with no log update.
            switch (record.trade_state)
            {
                case "0":
                    pr.Stt = Enum_PayStatuss.UnPaid;
                    new PayLogHelper().UpdateOrderstate(order_id, Enum_PayStatuss.UnPaid);
                    break;
                case "1":
                    pr.Stt = Enum_PayStatuss.Paymenting;
                    new PayLogHelper().UpdateOrderstate(order_id, Enum_PayStatuss.Paymenting);
                    break;
                case "4":
                    pr.Stt = Enum_PayStatuss.Paied;
                    new PayLogHelper().UpdateOrderstate(order_id, Enum_PayStatuss.Paied);
                    break;
                case "6":
                    pr.Stt = Enum_PayStatuss.Refund;
                    new PayLogHelper().UpdateOrderstate(order_id, Enum_PayStatuss.Refund);
                    break;
                case "3":
                case "5":
                    pr.Stt = Enum_PayStatuss.Cancel;
                    new PayLogHelper().UpdateOrderstate(order_id, Enum_PayStatuss.Cancel);
                    break;
                default:
                    pr.Stt = Enum_PayStatuss.Fail;
                    break;
            }
            // Only the success state fills the full detail block, with money taken from the
            // gateway's total_amount. Otherwise return_code carries the raw trade_state, so an
            // unpaid order yields return_code "0", which is what keeps Pay's polling loop running.
            if (record.trade_state == TradeState.PaymentSuccess.GetHashCode().ToString())
            {
                string payment = GetPayType(record.pay_type);
                body.Add(new XElement("return_code", "SUCCESS"));
                body.Add(new XElement("MESSAGE", record.err_msg));
                body.Add(new XElement("order_id", order_id));
                body.Add(new XElement("pay_nd", record.trade_id));
                body.Add(new XElement("money_type", "CNY"));
                body.Add(new XElement("payment", payment));
                body.Add(new XElement("money", record.total_amount));
            }
            else
            {
                body.Add(new XElement("return_code", record.trade_state));
                body.Add(new XElement("MESSAGE", record.GetTradeStateDescribe()));
            }


            return ret;

            #endregion
        }

        //支付扣款
        public XDocument Pay(
            string order_id,
            string subject,
            int money,
            int discountableMoney,
            string auth_code,
            string rec_organ,
            string rec_device,
            string rec_man,
            string goods_info,
            ref PayRecord.PayRecord pr)
        {
            #region MyRegion

            // The recorded amount is the order total, not the discountable amount.
            pr.PID = appid;
            // PID and Amt are set before any request, so they are filled even when the call later
            // throws or fails.
            pr.Amt = money;

            //设置上传设备位置

            try
            {
                // Device binding problems never stop a payment: devicelist logs its own errors and
                // this catch swallows anything that still escapes.
                devicelist(order_id);
            }
            catch (Exception)
            {

            }

            PostData postData = new PostData();
            var dicPost = new Dictionary<string, string>();

            dicPost.Add("appid", appid);
            dicPost.Add("total_amount", money.ToString());// 订单总金额
            dicPost.Add("discountable_amount", discountableMoney.ToString());//可优惠金额
            dicPost.Add("body", subject);
            dicPost.Add("auth_code", auth_code);
            // deviceNum reuses appid, the same number that devicelist binds.
            dicPost.Add("deviceNum", appid);

            // Item details go out when the record asks for them or the config forces upload, and
            // only if goods_info is non-empty; GoodSHelper.Isup fills goodsList from goods_info
            // and pr.ActGoods.
            if (pr.IsUpGoods || _isupload == "1")
            {
                if (!string.IsNullOrEmpty(goods_info))
                {
                    List<PostGoods> goodsList = new List<PostGoods>();
                    string goodsid = pr.ActGoods;

                    new GoodSHelper().Isup(goods_info, goodsid, ref goodsList);


                    // iszl "0" formats details per channel, chosen from the auth code; any other
                    // value sends the YiPay item format for every code.
                    if (iszl == "0")
                    {
                        #region MyRegion
                        // Codes of exactly 18 characters starting with 10–15 get the WeChat-style
                        // detail. Appending "," to the prefix before searching makes only whole
                        // two-digit entries match, e.g. prefix "13" finds "13,".
                        if (auth_code.Length == 18 && "10,11,12,13,14,15,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)
                        {

                            List<WXGoodsInfo> goodinfos = new List<WXGoodsInfo>();
                            // Quantity is converted to an integer and price to hundredths, e.g.
                            // price 12.5 becomes 1250; a quantity that ends up as 0 is raised to
                            // 1.
                            goodsList.ToList().ForEach(x => { goodinfos.Add(new WXGoodsInfo() { goods_id = x.goods_id, goods_name = x.goods_name, quantity = Convert.ToInt32(x.quantity * 10000 / 10000), price = Convert.ToInt32(x.price * 100) }); });
                            goodinfos.ForEach(x => { if (x.quantity == 0) { x.quantity = 1; } });//数量不能小于1
                            var goodsdetail = new WxpayGoodsDetail();
                            goodsdetail.goods_detail = goodinfos;
                            string goods = JsonConvert.SerializeObject(goodsdetail);
                            dicPost.Add("detail", goods);
                            NoPay.Submit.Log("YIPay", "微信单品优惠：" + goods);
                        }
                        else if (auth_code.Length > 15 && auth_code.Length < 25 && "25,26,27,28,29,30,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)
                        {
                            List<AliPayGoodsInfo> goodinfos = new List<AliPayGoodsInfo>();
                            goodsList.ToList().ForEach(x => { goodinfos.Add(new AliPayGoodsInfo() { goods_id = x.goods_id, goods_name = x.goods_name, quantity = x.quantity, price = x.price }); });
                            string goods = JsonConvert.SerializeObject(goodinfos);
                            dicPost.Add("detail", goods);
                            NoPay.Submit.Log("YIPay", "支付宝单品优惠：" + goods);
                        }
                        #endregion
                    }
                    else
                    {
                        // The YiPay format uses id, name, quantity and unitPrice, with the same
                        // integer conversion and minimum quantity of 1 as the WeChat branch.
                        List<YiPayGoodsInfo> goodinfos = new List<YiPayGoodsInfo>();
                        goodsList.ToList().ForEach(x => { goodinfos.Add(new YiPayGoodsInfo() { id = x.goods_id, name = x.goods_name, quantity = Convert.ToInt32(x.quantity * 10000 / 10000), unitPrice = Convert.ToInt32(x.price * 100) }); });
                        goodinfos.ForEach(x => { if (x.quantity == 0) { x.quantity = 1; } });//数量不能小于1
                        string goods = JsonConvert.SerializeObject(goodinfos);
                        dicPost.Add("detail", goods);
                        NoPay.Submit.Log("YIPay", "单品优惠：" + goods);
                    }
                }
            }

            // attach joins store, device and operator with hyphens, e.g. "S01-D2-M7".
            dicPost.Add("attach", rec_organ + "-" + rec_device + "-" + rec_man);
            dicPost.Add("nonce_str", Guid.NewGuid().ToString("N")); //32位随机字符串
            dicPost.Add("out_trade_no", order_id);//商户订单号

            dicPost.Add("deviceType", "K0");//K0:台式商户;K1:手持商户:;K2语音播报设备;K3刷卡设备
            // modelNum and manufacturer are fixed values; manufacturer matches the one sent by
            // devicelist and Refund.
            dicPost.Add("modelNum", "XL01");
            dicPost.Add("manufacturer", "K01");

            dicPost.Add("version", version);//版本号

            //增加通道标识openid
            if (openidlst != null && openidlst.Count > 0)
            {
                // With a non-empty openid table, an unknown store or a blank OpenId throws before
                // anything is signed or sent; with an empty or missing table no openid field is
                // sent.
                var orgid = openidlst.FirstOrDefault(x => x.Code == rec_organ);
                if (orgid == null)
                {
                    throw new Exception(rec_organ + "当前门店未找到相关支付配置信息");

                }
                if (string.IsNullOrEmpty(orgid.OpenId))
                {
                    throw new Exception(rec_organ + "当前门店openid配置错误,请检查");
                }
                if (orgid != null && !string.IsNullOrEmpty(orgid.OpenId))
                {
                    dicPost.Add("openid", orgid.OpenId);
                }
            }

            // Signed after openid so that field is covered; the full dictionary including sign is
            // logged before posting.
            string sign = postData.GetSign(dicPost, appsecret);
            dicPost.Add("sign", sign);

            // Times only the micropay post; the elapsed milliseconds are logged together with the
            // raw reply.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            NoPay.Submit.Log("YIPay", order_id + " ====请求报文：" + JsonConvert.SerializeObject(dicPost));
            var result = postData.Post(PostData.Url_Micropay, dicPost);
            sw.Stop();
            NoPay.Submit.Log("YIPay", order_id + result + string.Format("响应时间：{0}", sw.ElapsedMilliseconds));
            ResultMicroPay record = JsonConvert.DeserializeObject<ResultMicroPay>(result);
            var ret = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");

            XElement body = new XElement("RETURN_DATA");
            ret.Root.Add(new XElement("BODY", body));
            // A null reply or a non-"0" code returns at once without polling. pr.Msg gets the text
            // with ASCII commas turned into full-width ones and newlines into spaces.
            if (record == null)
            {
                pr.Msg = "获得支付结果失败".Replace(',', '，').Replace('\n', ' ');
                body.Add(new XElement("return_code", "SYSTEM_ERROR"));
                body.Add(new XElement("MESSAGE", "获得支付结果失败"));
                return ret;
            }
            if (record.code.Trim() != "0")
            {
                pr.Msg = record.GetCodeDescribe().Replace(',', '，').Replace('\n', ' ');
                body.Add(new XElement("return_code", record.code));
                body.Add(new XElement("MESSAGE", record.err_msg));
                return ret;
            }
            // On immediate success pr.TransID gets the gateway trade_id, and money echoes the
            // requested amount rather than a gateway value.
            if (record.trade_state == TradeState.PaymentSuccess.GetHashCode().ToString())
            {
                pr.TransID = record.trade_id;

                string payment = GetPayType(record.pay_type);
                body.Add(new XElement("return_code", "SUCCESS"));
                body.Add(new XElement("MESSAGE", record.err_msg));
                body.Add(new XElement("order_id", order_id));
                body.Add(new XElement("pay_nd", record.trade_id));
                body.Add(new XElement("money_type", "CNY"));
                body.Add(new XElement("payment", payment));
                body.Add(new XElement("money", money));
            }
            else
            {
                #region MyRegion

                // An unpaid first reply is polled through Inquire. The limit comes from
                // LMPollingTimes and is 60 when unset, so with one-second sleeps the default waits
                // about a minute plus request time; a non-numeric setting makes Convert.ToInt32
                // throw.
                if (record.trade_state == TradeState.Unpaid.GetHashCode().ToString())
                {
                    QueryRecord queryRecord = new QueryRecord();
                    string times = ConfigurationManager.AppSettings["LMPollingTimes"];
                    int maxTimes = Convert.ToInt32(string.IsNullOrEmpty(times) ? "60" : times);
                    for (int i = 0; i < maxTimes; i++)
                    {
                        // Each query also updates queryRecord and the order log through Inquire's
                        // state mapping.
                        var queryDoc = Inquire(String.Empty, order_id, string.Empty, rec_organ, ref queryRecord);

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(queryDoc.ToString());

                        string return_code = GetXmlNode(xmlDoc.InnerXml, "return_code");
                        // The whole XML text is searched for "SUCCESS" first. Then any return_code
                        // other than "0" (another state, an error code or SYSTEM_ERROR) ends
                        // polling with the query document, so only a still-unpaid state keeps the
                        // loop going. pr.TransID takes trade_id from the first micropay reply, not
                        // from the query.
                        if (xmlDoc.InnerXml.IndexOf("SUCCESS") != -1)
                        {
                            pr.TransID = record.trade_id;
                            return queryDoc;
                        }
                        if (return_code != "0")
                        {
                            pr.TransID = record.trade_id;
                            return queryDoc;
                        }
                        System.Threading.Thread.Sleep(1000);//1秒查询1次
                    }
                }
                #endregion

                // Reached when the first state was neither success nor unpaid, or when polling ran
                // out; the reply carries the first micropay trade_state and err_msg.
                pr.Msg = record.err_msg;

                body.Add(new XElement("return_code", record.trade_state));
                body.Add(new XElement("MESSAGE", record.err_msg));
            }

            return ret;
            #endregion
        }

        //支付冲正撤销
        public XDocument Refund
       (
            string auth_type,
            string refund_id,
            string order_id,
            string pay_nd,
            int money,
            int refund_fee,
            string rec_organ,
            string rec_device,
            string rec_man,
            string reason,
            ref RefundRecord pr
       )
        {
            // pr.PayTyp is fixed to "97" and PID to appid before any request is made.
            var ret = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");

            pr.PayTyp = "97";
            pr.PID = appid;

            PostData postData = new PostData();
            var dicPost = new Dictionary<string, string>();

            #region MyRegion
            // The order is identified by out_trade_no and/or trade_id as in Inquire, while
            // refund_fee and out_refund_no are always sent.
            dicPost.Add("appid", appid);
            dicPost.Add("refund_fee", refund_fee.ToString());
            if (!string.IsNullOrEmpty(order_id))
            {
                dicPost.Add("out_trade_no", order_id); //商户订单号
            }
            if (!string.IsNullOrEmpty(pay_nd))
            {
                dicPost.Add("trade_id", pay_nd); //翼支付订单号
            }
            dicPost.Add("out_refund_no", refund_id);

            dicPost.Add("nonce_str", Guid.NewGuid().ToString("N")); //32位随机字符串

            dicPost.Add("deviceNum", appid);
            dicPost.Add("deviceType", "K0");//K0:台式商户;K1:手持商户:;K2语音播报设备;K3刷卡设备
            dicPost.Add("modelNum", "XL01");
            dicPost.Add("manufacturer", "K01");

            // Same store openid rule as Pay: this throws before the request when the table has
            // entries but none fits rec_organ.
            if (openidlst != null && openidlst.Count > 0)
            {
                var orgid = openidlst.FirstOrDefault(x => x.Code == rec_organ);
                if (orgid == null)
                {
                    throw new Exception(rec_organ + "当前门店未找到相关支付配置信息");

                }
                if (string.IsNullOrEmpty(orgid.OpenId))
                {
                    throw new Exception(rec_organ + "当前门店openid配置错误,请检查");
                }
                if (orgid != null && !string.IsNullOrEmpty(orgid.OpenId))
                {
                    dicPost.Add("openid", orgid.OpenId);
                }
            }

            dicPost.Add("version", version);//版本号

            string sign = postData.GetSign(dicPost, appsecret);
            dicPost.Add("sign", sign);
            NoPay.Submit.Log("YIPay", order_id + " ====退款请求报文：" + JsonConvert.SerializeObject(dicPost));
            var result = postData.Post(PostData.Url_Refund, dicPost);
            NoPay.Submit.Log("YIPay", order_id + " ====退款响应报文：" + result);

            ResultRefund record = JsonConvert.DeserializeObject<ResultRefund>(result);
            XElement body = new XElement("RETURN_DATA");
            ret.Root.Add(new XElement("BODY", body));
            // Errors fill pr.Msg with commas and newlines replaced. On code "0" the refund is
            // reported as SUCCESS, with haipay_refund_id as both pr.TransID and pay_nd and
            // refund_fee echoed from the argument.
            if (record == null)
            {
                pr.Msg = "获得支付结果失败".Replace(',', '，').Replace('\n', ' ');
                body.Add(new XElement("return_code", "SYSTEM_ERROR"));
                body.Add(new XElement("MESSAGE", "获得支付结果失败"));
                return ret;
            }
            if (record.code.Trim() != "0")
            {
                pr.Msg = record.GetCodeDescribe().Replace(',', '，').Replace('\n', ' ');
                body.Add(new XElement("return_code", record.code));
                body.Add(new XElement("MESSAGE", record.GetCodeDescribe()));
                return ret;
            }
            pr.TransID = record.haipay_refund_id;
            string payment = GetPayType(record.pay_type);

            body.Add(new XElement("return_code", "SUCCESS"));
            body.Add(new XElement("pay_nd", record.haipay_refund_id));
            body.Add(new XElement("money_type", "CNY"));
            body.Add(new XElement("payment", payment));
            body.Add(new XElement("refund_fee", refund_fee.ToString()));


            return ret;

            #endregion 
        }

        //设备绑定和上报信标信息
        public void devicelist(string ordrid)
        {
            // Binds this terminal (deviceNum = appid) with the gateway, using Redis database 13 as
            // a marker keyed by appid; once the marker exists, later calls make no network
            // request.
            try
            {
                #region "设备绑定和上报信标信息"

                PostData postData = new PostData();

                string deviceNum = this.appid;

                //判断是否需要绑定
                if (string.IsNullOrEmpty(new Utility.StackExchangeRedis.CsRedisHelper(13).StringGet(deviceNum)))
                {
                    // With no marker cached, the device list is queried first to decide whether
                    // binding is needed.
                    var dicPost = new Dictionary<string, string>();
                    dicPost.Add("appid", appid);
                    dicPost.Add("nonce_str", Guid.NewGuid().ToString("N")); //32位随机字符串
                    dicPost.Add("version", version);//版本号

                    dicPost.Add("manufacturer", "K01");
                    dicPost.Add("deviceNum", appid);

                    string sign = postData.GetSign(dicPost, appsecret);
                    dicPost.Add("sign", sign);
                    NoPay.Submit.Log("YIPayDevice", ordrid + "========设备查询报文：" + JsonConvert.SerializeObject(dicPost));
                    var result = postData.Post(PostData.device_list, dicPost);
                    NoPay.Submit.Log("YIPayDevice", ordrid + "========设备查询响应：" + result);

                    ResultMicroPay record = JsonConvert.DeserializeObject<ResultMicroPay>(result);

                    //如果查询没有数据(没有被绑定过) 去绑定
                    var billingDevice = record.deviceList?.FirstOrDefault(a => a.deviceNum == deviceNum);
                    // Binds when the query succeeds and the device is absent or has bindingStatus
                    // 2. No marker is written after binding, so the next call queries again and
                    // stores it once the device shows as bound; a query code other than "0" also
                    // takes the else branch and writes the marker.
                    if (record.code == "0" && (billingDevice == null || billingDevice.bindingStatus == 2))
                    {
                        postData = new PostData();

                        dicPost = new Dictionary<string, string>();
                        dicPost.Add("appid", appid);
                        dicPost.Add("nonce_str", Guid.NewGuid().ToString("N")); //32位随机字符串
                        dicPost.Add("version", version);//版本号

                        dicPost.Add("manufacturer", "K01");
                        dicPost.Add("deviceNum", appid);
                        // The binding call sends devicePutAddress from IPHelper.GetPidAddr, not
                        // from the configured devicePutAddress property.
                        dicPost.Add("devicePutAddress", Common.IPHelper.GetPidAddr());

                        NoPay.Submit.Log("YIPayDevice", "设备绑定签名之前：" + JsonConvert.SerializeObject(dicPost));
                        sign = postData.GetSign(dicPost, appsecret);
                        dicPost.Add("sign", sign);

                        NoPay.Submit.Log("YIPayDevice", "设备绑定：" + JsonConvert.SerializeObject(dicPost));
                        result = postData.Post(PostData.device_binding, dicPost);
                        NoPay.Submit.Log("YIPayDevice", "设备绑定：" + result);

                        // The outcome of the binding appears only in the log above.
                        ResultMicroPay recordpst = JsonConvert.DeserializeObject<ResultMicroPay>(result);
                    }
                    else
                    {
                        new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(deviceNum, deviceNum, null);
                        return;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Every error in these steps, including Redis or network failures, is logged here
                // and not rethrown.
                NoPay.Submit.Log("YIPayDevice", "设备绑定：" + ex.Message);
            }
        }

        /// <summary>
        /// Turns the gateway pay_type code into a display name, then styles it by isacronym: e.g.
        /// "1" gives 电信支付宝 with isacronym "0", 支付宝 with "1" and 好码齐 with "2". Code "8" keeps 数字货币
        /// under "0" and "2", and an unknown code under "0" yields just 电信.
        /// </summary>
        private string GetPayType(string pay_type)
        {
            string payType = "";
            switch (pay_type)
            {
                case "0":
                    payType = "微信";
                    break;
                case "1":
                    payType = "支付宝";
                    break;
                case "3":
                    payType = "翼支付";
                    break;
                case "5":
                    payType = "云闪付";
                    break;
                case "8":
                    payType = "数字货币";
                    break;
                default:
                    break;
            }
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                if (pay_type == "8")
                {
                    return "数字货币";
                }
                else
                {
                    return "电信" + payType;
                }
            }
            else if (isacronym == "1")
            {
                return payType;
            }
            else if (isacronym == "2")
            {
                if (pay_type == "8")
                {
                    return "数字货币";
                }
                else
                {
                    return "好码齐";
                }
            }
            else
            {
                return isacronym;
            }
        }

        /// <summary>
        /// Requests the bill list for the day three days before now, using literal appid, version
        /// "V1.0" and secret values instead of the instance settings; the reply is logged and
        /// parsed, and the method returns an empty string.
        /// </summary>
        public string Getbillorder()
        {
            var dicPost = new Dictionary<string, string>();
            dicPost.Add("appid", "YOUR_APP_ID");
            dicPost.Add("time", DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd"));
            dicPost.Add("nonce_str", Guid.NewGuid().ToString("N")); //32位随机字符串
            dicPost.Add("version", "V1.0");
            PostData postData = new PostData();
            string sign = postData.GetSign(dicPost, "YOUR_APP_SECRET");
            dicPost.Add("sign", sign);

            var result = postData.Post(PostData.Url_BillOrder, dicPost);
            NoPay.Submit.Log("YIPay", result);
            ResultRefresh record = JsonConvert.DeserializeObject<ResultRefresh>(result);

            return "";
        }

        /// <summary>
        /// Returns the text of WU_ROOT/BODY/RETURN_DATA/key from the envelope these methods build,
        /// or "" when that node is absent; Pay uses it to read return_code.
        /// </summary>
        private string GetXmlNode(string xmlresult, string key)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlresult);

            XmlNode node = xmlDoc.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/" + key);
            if (node == null)
                return "";

            return node.InnerText;
        }
    }
}
