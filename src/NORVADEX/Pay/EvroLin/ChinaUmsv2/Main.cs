/*
 * Runs barcode payments against a remote payment gateway: a payment, a status query, a refund and
 * a cancel, each answered as a result string built by Tools.BuildResult. Pay, Serch and Refund
 * first choose a terminal code from the loaded config, build a JSON body, sign that exact body
 * text through GetToken into an authorization header, and post it with Tools.PostMoths. Pay keeps
 * the device under the order id in DataCache for one day, and Serch reads it back to reach the
 * same terminal. When the gateway answers with an HTTP error whose body has errCode "1000", each
 * operation clears Token and calls itself once more with count raised by one. Callers pass count 0
 * so that this single retry is still available. Cancel builds its body but sends nothing and
 * always reports FAIL.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.ChinaUmsv2
{
    using static NORVADEX.Pay.EvroLin.ChinaUmsv2.Entity;
    /// <summary>
    /// Holds one loaded configuration and signs each request it sends with that configuration's
    /// AppId and Key.
    /// </summary>
    public class Main
    {
        /// <summary>
        /// Read once in the constructor and set before any call. Terminal codes, the store and
        /// device maps, payment-name overrides and the signing key all come from here.
        /// </summary>
        public Config config { get; set; }
        /// <summary>
        /// Cleared before each errCode "1000" retry.
        /// </summary>
        public string Token { get; set; }
        public Main(string filename)
        {
            // Tools.Init turns the file name into the Config that every operation reads.
            this.config = Tools.Init(filename);
        }

        /// <summary>
        /// 刷卡支付
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="subject"></param>
        /// <param name="authCode"></param>
        /// <param name="money"></param>
        /// <param name="opuser"></param>
        /// <param name="organ"></param>
        /// <param name="device"></param>
        /// <param name="count"></param>
        /// <param name="detail"></param>
        /// <param name="authType"></param>
        /// <exception cref="Exception"></exception>
        public string Pay(string orderid, string subject, string authCode, long money, string opuser,
            string organ, string device, int count, string detail, string authType)
        {

            // With codetype "1", a code is rejected only when its length is not 19 and its first
            // two characters are neither 62 nor 63. For example, an 18-character code starting 28
            // throws, while 18 characters starting 62, or 19 characters starting 28, pass. A code
            // shorter than two characters makes Substring throw.
            if (this.config.codetype == "1" && authCode.Length != 19 && "62,63,".IndexOf(authCode.Substring(0, 2) + ",") == -1)
            {
                throw new Exception("当前支付只限用银联云闪付,请出示银联付款码");
            }

            // Declared outside the try so the catch block can reuse it for the error body.
            PayResult json = null;
            List<object> goodsl = new List<object>();
            // Terminal resolution starts from the config default and is replaced by the mers match
            // (by organ for type "0", otherwise by device). For authType "24002" it is replaced
            // again by the child-merchant match, so the last match wins.
            string terminalCode = this.config.terminalCode;
            if (this.config.type == "0")
            {
                mer tmpmer = this.config.mers.Where(p => p.organ == organ).FirstOrDefault<mer>();
                if (tmpmer != null)
                    terminalCode = tmpmer.terminalCode;
            }
            else
            {
                mer dmer = this.config.mers.Where(p => p.organ == device).FirstOrDefault();
                if (dmer != null)
                    terminalCode = dmer.terminalCode;
            }

            // The child-merchant lookup is keyed by organ whatever the type is.
            if (authType == "24002")
            {
                var tmpChildMer = config.UMers.Where(p => p.UOrgan == organ).FirstOrDefault<UnionPayChildMer>();
                if (tmpChildMer != null)
                    terminalCode = tmpChildMer.UTerminalCode;
            }

            // detail is a JSON array of goods. When it is null or empty, both parses are skipped
            // and goodsl stays empty.
            if (!string.IsNullOrEmpty(detail))
            {
                var postGoods = JsonConvert.DeserializeObject<List<MiYa.PostGood>>(detail);
                string t = config.ChimsGds;
                if (!string.IsNullOrEmpty(t) && postGoods != null && postGoods.Count > 0)
                {
                    string[] details = t.Split(',');
                    if (details != null && details.Length > 0)
                    {
                        List<string> chims = new List<string>(details);
                        foreach (var item in chims)
                        {
                            if (postGoods.Exists(i => i.goods_id == item))
                            {
                                break;
                            }
                        }
                    }
                }
                // Each price is multiplied by 100 and converted to int, so 12.5 becomes 1250.
                // Category and remark are sent blank, with goodsAttrType 0.
                JsonConvert.DeserializeObject<List<GoodsDetailInfo>>(detail).ForEach(
                    p =>
                    {
                        // 商品编号, 商品名称, 购买数量, 商品单价, 商品类别，商品描述
                        goodsl.Add(new { goodsId = p.goods_Id, goodsName = p.goods_Name, goodsQuantity = p.quantity, goodsPrice = Convert.ToInt32(p.price * 100), goodsCategory = string.Empty, goodsRemark = string.Empty, goodsAttrType = 0 });
                    });
            }

            // Remembers for one day which device placed this order; Serch uses it when type is not
            // "0".
            DataCache.SetCache(orderid, device, TimeSpan.FromDays(1));

            // money goes into transactionAmount as given, without scaling. 156 is the ISO 4217
            // numeric currency code for the Chinese yuan.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("appId", this.config.AppId);
            dic.Add("termId", terminalCode);
            dic.Add("transactionAmount", money);
            dic.Add("transactionCurrencyCode", "156");
            dic.Add("merchantOrderId", orderid);
            dic.Add("merchantRemark", subject);
            dic.Add("payMode", this.config.payMode);
            dic.Add("payCode", authCode);
            dic.Add("deviceType", "11");
            dic.Add("srcReserved", string.Empty);
            dic.Add("storeId", organ);


            try
            {
                Submit.Log("ChinaUmsv2", "支付请求报文：" + JsonConvert.SerializeObject(dic));
                // The dictionary is serialized once for the body and once for the signature. Both
                // give the same text, and the signature covers that text, so the dictionary must
                // not change in between.
                string result = Tools.PostMoths(this.config.url + "/accountGoods",
                    JsonConvert.SerializeObject(dic), this.GetToken(JsonConvert.SerializeObject(dic)));
                Submit.Log("ChinaUmsv2", "支付响应报文：" + result);


                // A reply that cannot be parsed throws into the catch below, which rethrows
                // anything that is not a WebException.
                json = JsonConvert.DeserializeObject<PayResult>(result);
                string payment = string.Empty;
                // The payment name is derived only for "00" and "FF". 钱包 and 二维码 are stripped from
                // thirdPartyName, and a name still containing 银联 becomes 云闪付.
                if (json.errCode == "00" || json.errCode == "FF")
                {
                    // 转换支付方式
                    payment = json.thirdPartyName.Replace("钱包", "").Replace("二维码", "").Contains("银联") ? "云闪付" : json.thirdPartyName.Replace("钱包", "").Replace("二维码", "");
                    // A PayMent entry whose AuthType equals authType replaces the derived name
                    // outright. GetPayType then applies the IsPy rule last.
                    if (this.config.PayMent != null && this.config.PayMent.Count > 0)
                    {
                        var payMentEntry = this.config.PayMent.Where(x => x.AuthType == authType).FirstOrDefault();
                        if (payMentEntry != null)
                        {
                            payment = payMentEntry.PayName;
                        }
                    }

                    payment = GetPayType(payment);
                }

                // Only a successful payment gets the discount breakdown. pay_detail and
                // pay_goods_detail are JSON text assembled by string concatenation.
                if (json.errCode == "00") //支付成功
                {
                    //优惠计算
                    string pay_detail = string.Empty;
                    string pay_goods_detail = string.Empty;

                    // Without promotionList, both detail strings stay empty and are returned
                    // empty.
                    if (json.promotionList != null)
                    {
                        List<PromotionList> promotionLists = json.promotionList;
                        double platformAllowance = 0;
                        // detailtyp "1" folds platform discounts into the cash line and drops the
                        // platform line. Example: amount "1000" with platform discounts 150 and 50
                        // gives cash 1200 alone under detailtyp "1", otherwise cash 1000 plus a
                        // platform entry of 200.
                        if (this.config.detailtyp == "1")
                        {
                            platformAllowance = 0;
                            // The cast on the parsed decimal truncates, so an amount of "1000.9"
                            // counts as 1000.
                            pay_detail += "{ \"0\" : { \"type\" : 0, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + ((int)decimal.Parse(json.amount) + promotionLists.Sum(x => x.platformDiscountAmount)).ToString("F0") + " }";
                        }
                        else
                        {
                            platformAllowance = promotionLists.Sum(x => x.platformDiscountAmount);
                            pay_detail += "{ \"0\" : { \"type\" : 0, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + ((int)decimal.Parse(json.amount)).ToString("F0") + " }";
                        }
                        // Merchant discounts from every promotion, plus the reply's own
                        // merchantAllowance, make up entry "2".
                        var merchantAllowance = promotionLists.Sum(x => x.merchantDiscountAmount) + json.merchantAllowance;

                        // Entries "1" and "2" are written only when their totals are positive, so
                        // a zero subsidy leaves no line.
                        if (platformAllowance > 0)
                        {
                            // 平台优惠补贴
                            pay_detail += ",\"1\" : { \"type\" : 1, \"code\" : \"0\", \"name\" : \"平台补贴金额\", \"money\" : " + ((int)platformAllowance).ToString("F0") + " }";
                        }
                        if (merchantAllowance > 0)
                        {

                            // 商户优惠补贴
                            pay_detail += ",\"2\" : { \"type\" : 2, \"code\" : \"0\", \"name\" : \"商户补贴金额\", \"money\" : " + merchantAllowance.ToString("F0") + " }";
                        }
                        // Goods entries are numbered from 1 across all promotions, not per
                        // promotion. Two promotions with one good each give keys "1" and "2".
                        int r = 1;
                        promotionLists.ForEach(x =>
                        {
                            List<GoodsList> goods;
                            // A null goodsList, or a getter that throws, counts as no goods
                            // instead of aborting the result.
                            try
                            {
                                goods = x.goodsList;
                                if (goods == null)
                                {
                                    goods = new List<GoodsList>();
                                }
                            }
                            catch (Exception)
                            {
                                goods = new List<GoodsList>();
                            }
                            foreach (var item in goods)
                            {
                                pay_goods_detail += "\"" + r.ToString() + "\" : {\"code\" : \"" + item.goodsId + "\", \"name\" : \"" + item.goodsRemark + "\", \"discountAmount\" :" + item.discountAmount + " }, ";
                                ++r;
                            }

                        });
                        // Trims the trailing ", " after the last entry and wraps the entries in
                        // braces, giving {"1" : {...}, "2" : {...}}.
                        if (string.Empty != pay_goods_detail)
                        {
                            pay_goods_detail = "{" + pay_goods_detail.TrimEnd(' ', ',') + "}";
                        }

                    }
                    // Closes the object opened by the cash entry; skipped when no promotions came
                    // back.
                    if (string.Empty != pay_detail)
                    {
                        pay_detail = pay_detail + "}";
                    }

                    // pay_nd carries the gateway's orderId from the reply.
                    return Tools.BuildResult(new ResultInfo() { order_id = orderid, pay_nd = json.orderId, return_code = "SUCCESS", payment = payment, pay_detail = pay_detail, pay_goods_detail = pay_goods_detail });
                }
                else if (json.errCode == "FF")
                {

                    // errCode "FF" is reported as USER_PAYING with the gateway orderId and the
                    // derived payment name, but without discount details.
                    return Tools.BuildResult(new ResultInfo() { order_id = orderid, pay_nd = json.orderId, return_code = "USER_PAYING", payment = payment });
                }
                else
                {
                    // Any other errCode becomes FAIL carrying errInfo.
                    return Tools.BuildResult(new ResultInfo() { order_id = orderid, return_msg = json.errInfo, return_code = "FAIL", payment = "" });
                }
            }
            catch (Exception exp)
            {
                // Only an HTTP error that came with a response is interpreted. Other exceptions,
                // and WebExceptions without a response, are rethrown.
                if (exp is WebException)
                {
                    HttpWebResponse data = (exp as WebException).Response as HttpWebResponse;
                    string result = string.Empty;
                    if (data != null)
                    {
                        HttpStatusCode cd = data.StatusCode;
                        using (var stream = new System.IO.StreamReader(data.GetResponseStream()))
                        {
                            result = stream.ReadToEnd();

                            Submit.Log("ChinaUmsv2", "支付异常响应报文：" + result);


                            // The error body is parsed like a normal reply. On the first attempt
                            // (count 0), errCode "1000" repeats the whole payment once with count
                            // 1. A second "1000", or any other code, becomes EXCEPTION.
                            json = JsonConvert.DeserializeObject<PayResult>(result);

                            if (json.errCode == "1000" && count < 1)
                            {
                                this.Token = string.Empty;
                                // The retry resends the same merchantOrderId, is signed again with
                                // a fresh nonce and timestamp, and rewrites the device cache
                                // entry.
                                return this.Pay(orderid, subject, authCode, money, opuser, organ,
                                    device, count + 1, detail, authType);
                            }
                            else
                            {
                                return Tools.BuildResult(new ResultInfo() { order_id = orderid, return_msg = json.errInfo, return_code = "EXCEPTION", payment = "" });
                            }


                        }
                    }
                }

                throw exp;
            }




        }

        /// <summary>
        /// 支付查询
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="paynd"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public string Serch(string orderid, string paynd, string organ, int count, string authType)
        {
            SerchEntity json = null;

            // Terminal resolution follows Pay, except that for a type other than "0" the device
            // comes from the order id instead of a parameter.
            string terminalCode = this.config.terminalCode;
            string merchantCode = this.config.merchantCode;
            if (this.config.type == "0")
            {
                mer tmpmer = this.config.mers.Where(p => p.organ == organ).FirstOrDefault<mer>();
                if (tmpmer != null)
                    terminalCode = tmpmer.terminalCode;
            }
            else
            {
                // The last character of orderid says how many leading characters form the device
                // id: for "T071234562" the final 2 yields "T0". A non-digit last character throws
                // FormatException, and a count longer than orderid throws too; both happen before
                // the try.
                string device = orderid.Substring(0, Convert.ToInt32(orderid.Substring(orderid.Length - 1, 1)));
                // The device cached by Pay takes precedence; the parsed value is used only when no
                // cache entry is found.
                device = DataCache.GetCache(orderid)?.ToString() ?? device;
                mer dmer = this.config.mers.Where(p => p.organ == device).FirstOrDefault();
                if (dmer != null)
                    terminalCode = dmer.terminalCode;
            }

            if (authType == "24002")
            {
                var tmpChildMer = config.UMers.Where(p => p.UOrgan == organ).FirstOrDefault<UnionPayChildMer>();
                if (tmpChildMer != null)
                    terminalCode = tmpChildMer.UTerminalCode;
            }

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("appId", this.config.AppId);
            dic.Add("termId", terminalCode);
            dic.Add("merchantOrderId", orderid);
            // originalOrderId is sent only when paynd is given; otherwise the query rests on
            // merchantOrderId alone.
            if (!string.IsNullOrEmpty(paynd))
                dic.Add("originalOrderId", paynd);

            try
            {
                string payment = "";
                Submit.Log("ChinaUmsv2", "查询请求报文：" + JsonConvert.SerializeObject(dic));
                string result = Tools.PostMoths(this.config.url + "/accountQuery",
                    JsonConvert.SerializeObject(dic), this.GetToken(JsonConvert.SerializeObject(dic)));
                Submit.Log("ChinaUmsv2", "查询响应报文：" + result);

                json = JsonConvert.DeserializeObject<SerchEntity>(result);

                // errCode says whether the query itself worked. queryResCode gives the order
                // state: "00" maps to SUCCESS, "FF" to USER_PAYING and anything else to FAIL.
                if (json.errCode == "00")
                {
                    if (json.queryResCode == "00")
                    {
                        payment = json.thirdPartyName.Replace("钱包", "").Replace("二维码", "").Contains("银联") ? "云闪付" : json.thirdPartyName.Replace("钱包", "").Replace("二维码", "");
                        if (this.config.PayMent != null && this.config.PayMent.Count > 0)
                        {
                            var payMentEntry = this.config.PayMent.Where(x => x.AuthType == authType).FirstOrDefault();
                            if (payMentEntry != null)
                            {
                                payment = payMentEntry.PayName;
                            }
                        }
                        payment = GetPayType(payment);

                        string pay_detail = string.Empty;
                        string pay_goods_detail = string.Empty;
                        // Here promotionList arrives as a JSON string and is parsed separately.
                        // There is no detailtyp switch, so the cash line is the amount alone and
                        // platform discounts always get their own entry "1".
                        if (!string.IsNullOrEmpty(json.promotionList))
                        {
                            List<PromotionList> promotionLists = JsonConvert.DeserializeObject<List<PromotionList>>(json.promotionList);

                            pay_detail += "{ \"0\" : { \"type\" : 0, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + ((int)decimal.Parse(json.amount)).ToString("F0") + " }";
                            var platformAllowance = promotionLists.Sum(x => x.platformDiscountAmount);
                            var merchantAllowance = promotionLists.Sum(x => x.merchantDiscountAmount) + json.merchantAllowance;
                            if (platformAllowance > 0)
                            {
                                // 平台优惠补贴
                                pay_detail += ",\"1\" : { \"type\" : 1, \"code\" : \"0\", \"name\" : \"平台补贴金额\", \"money\" : " + ((int)platformAllowance).ToString("F0") + " }";
                            }
                            if (merchantAllowance > 0)
                            {

                                // 商户优惠补贴
                                pay_detail += ",\"2\" : { \"type\" : 2, \"code\" : \"0\", \"name\" : \"商户补贴金额\", \"money\" : " + merchantAllowance.ToString("F0") + " }";
                            }
                            int r = 1;
                            promotionLists.ForEach(x =>
                            {
                                List<GoodsList> goods;
                                try
                                {
                                    goods = x.goodsList;
                                    if (goods == null)
                                    {
                                        goods = new List<GoodsList>();
                                    }
                                }
                                catch (Exception)
                                {
                                    goods = new List<GoodsList>();
                                }
                                foreach (var item in goods)
                                {
                                    pay_goods_detail += "\"" + r.ToString() + "\" : {\"code\" : \"" + item.goodsId + "\", \"name\" : \"" + item.goodsRemark + "\", \"discountAmount\" :" + item.discountAmount + " }, ";
                                    ++r;
                                }

                            });
                            if (string.Empty != pay_goods_detail)
                            {
                                pay_goods_detail = "{" + pay_goods_detail.TrimEnd(' ', ',') + "}";
                            }
                        }
                        if (string.Empty != pay_detail)
                        {
                            pay_detail = pay_detail + "}";
                        }


                        // pay_nd echoes the paynd argument, not a value from the reply, so it is
                        // empty when the caller passed none.
                        return Tools.BuildResult(new ResultInfo() { order_id = orderid, pay_nd = paynd, return_code = "SUCCESS", payment = payment, return_msg = json.queryResDesc, pay_detail = pay_detail, pay_goods_detail = pay_goods_detail });
                    }
                    else if (json.queryResCode == "FF")
                    {

                        // payment is still empty here, because it is only derived for a paid
                        // order.
                        return Tools.BuildResult(new ResultInfo() { order_id = orderid, pay_nd = paynd, return_code = "USER_PAYING", payment = payment, return_msg = json.queryResDesc });
                    }
                    else
                    {
                        return Tools.BuildResult(new ResultInfo() { order_id = orderid, return_msg = json.queryResDesc, return_code = "FAIL", payment = "" });
                    }
                }
                else
                {
                    // A failed query reports queryResDesc, not errInfo.
                    return Tools.BuildResult(new ResultInfo() { order_id = orderid, return_msg = json.queryResDesc, return_code = "FAIL", payment = "" });
                }

            }
            catch (Exception exp)
            {
                if (exp is WebException)
                {
                    HttpWebResponse data = (exp as WebException).Response as HttpWebResponse;
                    string result = string.Empty;
                    if (data != null)
                    {
                        HttpStatusCode cd = data.StatusCode;
                        using (var stream = new System.IO.StreamReader(data.GetResponseStream()))
                        {
                            json = JsonConvert.DeserializeObject<SerchEntity>(stream.ReadToEnd());

                            // Same single retry on errCode "1000" as Pay, with count keeping it to
                            // one extra attempt.
                            if (json.errCode == "1000" && count < 1)
                            {
                                this.Token = string.Empty;
                                return this.Serch(orderid, paynd, organ, count + 1, authType);
                            }
                            else
                            {
                                return Tools.BuildResult(new ResultInfo() { order_id = orderid, return_msg = json.errInfo, return_code = "EXCEPTION", payment = "" });
                            }

                        }
                    }
                }

                throw exp;
            }




        }

        /// <summary>
        /// 支付退款
        /// </summary>
        /// <param name="refundId"></param>
        /// <param name="orderid"></param>
        /// <param name="paynd"></param>
        /// <param name="money"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public string Refund(string refundId, string orderid, string paynd, long money, string organ, string device, int count, string authType)
        {
            RefundEntity json = null;
            // Terminal selection matches Pay. The child-merchant branch also sets merchantCode
            // from UMerchantCode.
            string terminalCode = this.config.terminalCode;
            string merchantCode = this.config.merchantCode;
            if (this.config.type == "0")
            {
                mer tmpmer = this.config.mers.Where(p => p.organ == organ).FirstOrDefault<mer>();
                if (tmpmer != null)
                    terminalCode = tmpmer.terminalCode;
            }
            else
            {
                mer dmer = this.config.mers.Where(p => p.organ == device).FirstOrDefault();
                if (dmer != null)
                    terminalCode = dmer.terminalCode;
            }

            if (authType == "24002")
            {
                var tmpChildMer = config.UMers.Where(p => p.UOrgan == organ).FirstOrDefault<UnionPayChildMer>();
                if (tmpChildMer != null)
                {
                    terminalCode = tmpChildMer.UTerminalCode;
                    merchantCode = tmpChildMer.UMerchantCode;
                }
            }

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("appId", this.config.AppId);
            dic.Add("termId", terminalCode);
            // orderid goes out as originalMerchantOrderId and refundId as merchantOrderId. The
            // refund amount is sent as text.
            dic.Add("originalMerchantOrderId", orderid);
            dic.Add("merchantOrderId", refundId);
            dic.Add("transactionAmount", money.ToString());

            try
            {
                Submit.Log("ChinaUmsv2", "退款请求报文：" + JsonConvert.SerializeObject(dic));
                // The refund reply is only logged. The outcome comes from the refund query posted
                // right after with the same body, signed again with a new nonce and timestamp.
                string result = Tools.PostMoths(this.config.url + "/accountRefund",
                    JsonConvert.SerializeObject(dic), this.GetToken(JsonConvert.SerializeObject(dic)));

                Submit.Log("ChinaUmsv2", "退款响应报文：" + result);

                Submit.Log("ChinaUmsv2", "退款查询请求报文：" + JsonConvert.SerializeObject(dic));
                result = Tools.PostMoths(this.config.url + "/accountRefundQuery",
                  JsonConvert.SerializeObject(dic), this.GetToken(JsonConvert.SerializeObject(dic)));

                Submit.Log("ChinaUmsv2", "退款查询响应报文：" + result);
                SerchEntity se = JsonConvert.DeserializeObject<SerchEntity>(result);


                // Success needs both errCode and queryResCode to be "00". Any other combination is
                // reported as FAIL with errInfo.
                if (se.errCode == "00" && se.queryResCode == "00")
                {
                    return Tools.BuildResult(new ResultInfo() { order_id = orderid, pay_nd = paynd, return_code = "SUCCESS", payment = "" });
                }
                else
                {
                    return Tools.BuildResult(new ResultInfo() { order_id = orderid, return_msg = se.errInfo, return_code = "FAIL", payment = "" });
                }
            }
            catch (Exception exp)
            {
                if (exp is WebException)
                {
                    HttpWebResponse data = (exp as WebException).Response as HttpWebResponse;
                    string result = string.Empty;
                    if (data != null)
                    {
                        HttpStatusCode cd = data.StatusCode;
                        using (var stream = new System.IO.StreamReader(data.GetResponseStream()))
                        {
                            json = JsonConvert.DeserializeObject<RefundEntity>(stream.ReadToEnd());

                            // An HTTP error from either the refund or the refund query lands here.
                            // errCode "1000" on the first attempt repeats both requests once.
                            if (json.errCode == "1000" && count < 1)
                            {
                                this.Token = string.Empty;
                                return this.Refund(refundId, orderid, paynd, money, organ, device, count + 1, authType);
                            }
                            else
                            {
                                return Tools.BuildResult(new ResultInfo() { order_id = orderid, return_msg = json.errInfo, return_code = "EXCEPTION", payment = "" });
                            }


                        }
                    }
                }

                throw exp;
            }

        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="paynd"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public string Cancel(string paynd, string organ, string device, int count, string authType)
        {
            // Resolves the terminal and builds a body the same way as the other operations, but
            // posts nothing.
            CancelEntity json = null;
            string terminalCode = this.config.terminalCode;
            string merchantCode = this.config.merchantCode;
            if (this.config.type == "0")
            {
                mer tmpmer = this.config.mers.Where(p => p.organ == organ).FirstOrDefault<mer>();
                if (tmpmer != null)
                    terminalCode = tmpmer.terminalCode;
            }
            else
            {
                mer dmer = this.config.mers.Where(p => p.organ == device).FirstOrDefault();
                if (dmer != null)
                    terminalCode = dmer.terminalCode;
            }

            if (authType == "24002")
            {
                var tmpChildMer = config.UMers.Where(p => p.UOrgan == organ).FirstOrDefault<UnionPayChildMer>();
                if (tmpChildMer != null)
                {
                    terminalCode = tmpChildMer.UTerminalCode;
                    merchantCode = tmpChildMer.UMerchantCode;
                }
            }

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("appId", this.config.AppId);
            dic.Add("termId", terminalCode);
            dic.Add("originalOrderId", paynd);

            try
            {
                // Always answers FAIL. The explanatory text travels in the payment field, and
                // return_msg is null because json is still null.
                return Tools.BuildResult(new ResultInfo() { order_id = "", return_msg = json?.errInfo, return_code = "FAIL", payment = "当前接口不支持撤销" });


            }
            catch (Exception exp)
            {
                // Same error-handling shape as the other operations, with an empty order_id in the
                // result.
                if (exp is WebException)
                {
                    HttpWebResponse data = (exp as WebException).Response as HttpWebResponse;
                    string result = string.Empty;
                    if (data != null)
                    {
                        HttpStatusCode cd = data.StatusCode;
                        using (var stream = new System.IO.StreamReader(data.GetResponseStream()))
                        {
                            json = JsonConvert.DeserializeObject<CancelEntity>(stream.ReadToEnd());

                            if (json.errCode == "1000" && count < 1)
                            {
                                this.Token = string.Empty;
                                return this.Cancel(paynd, organ, device, count + 1, authType);
                            }
                            else
                            {
                                return Tools.BuildResult(new ResultInfo() { order_id = "", return_msg = json.errInfo, return_code = "EXCEPTION", payment = "" });
                            }


                        }
                    }
                }

                throw exp;
            }

        }



        /// <summary>
        /// Builds the authorization value for one request body. It uses a fresh nonce and
        /// timestamp, the lowercased SHA256Encrypt output of req, and an HMAC-SHA256 over AppId,
        /// timestamp, nonce and that hash, keyed with config.Key.
        /// </summary>
        public string GetToken(string req)
        {
            // 请求nonce值，32位UUID字符串，请保证其唯一性
            string NONCE = Guid.NewGuid().ToString().Replace("-", string.Empty);

            // 请求时间戳，格式YYYYMMDDHHMMSS
            string TIMESTAMP = DateTime.Now.ToString("yyyyMMddHHmmss");

            TokenModel model = new TokenModel() { appId = config.AppId, timestamp = TIMESTAMP, nonce = NONCE };


            // 签名明文
            String reqs = Tools.SHA256Encrypt(req).ToLower();

            // The four parts are joined in this order without separators. The body hash ties the
            // signature to the exact string passed in, so req must be the same text that is
            // posted.
            String signatureSource = config.AppId + TIMESTAMP + NONCE + reqs;
            // 计算签名

            String signature = Tools.HmacSHA256(System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(signatureSource)), this.config.Key);
            model.signature = signature;

            // The header carries AppId, Timestamp, Nonce and Signature under the UMSFJ-BODY-SIG
            // scheme; the body hash itself is not included.
            return "UMSFJ-BODY-SIG AppId=\"" + config.AppId + "\", Timestamp=\"" + TIMESTAMP
 + "\", Nonce=\"" + NONCE + "\", Signature=\"" + signature + "\"";
        }

        // 支付方式名称：2 银联支付；1 或未配置 原名称；其余加银联
        private string GetPayType(string payment)
        {
            // Example with payment 云闪付: IsPy "2" gives 银联支付, IsPy "1" or empty keeps 云闪付, and any
            // other value gives 银联云闪付.
            string payType = "";
            if ("2".Equals(this.config.IsPy))
            {
                payType = "银联支付";
            }
            else if ("1".Equals(this.config.IsPy) || string.IsNullOrEmpty(this.config.IsPy))
            {
                payType = payment;
            }
            else
            {
                payType = "银联" + payment;
            }

            return payType;
        }



    }
}
