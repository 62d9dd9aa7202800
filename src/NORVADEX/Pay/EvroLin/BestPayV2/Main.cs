/*
 * Sends three card-payment operations (pay, query and refund) to one configured endpoint and turns
 * each reply into a result string. Each public method follows the same path. It fills a
 * SortedDictionary with request fields and a fresh 32-character nonce, signs it with Helper.Sign
 * and config.appsecret, and then adds the signature. It posts the fields with Helper.PostMoths,
 * parses the JSON reply, and maps its code and trade_state onto a ResultInfo passed to
 * Helper.BuildResult. The only shared state is config, loaded once per instance by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVADEX.Pay.EvroLin.BestPayV2.Entities;
using NORVADEX.Pay.EvroLin.BestPayV2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORVADEX.Pay.EvroLin.BestPayV2
{
    public class Main
    {
        /// <summary>
        /// Read by every request for the endpoint, appid, version, openid and signing secret;
        /// replacing it changes where and how later calls are sent.
        /// </summary>
        public Config config { get; set; }

        public Main()
        {
            config = Helper.InitConfig();
        }


        /// <summary>
        /// 刷卡支付
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="money"></param>
        /// <param name="discountMoney"></param>
        /// <param name="discountCoupon"></param>
        /// <param name="subject"></param>
        /// <param name="goodsInfo"></param>
        /// <param name="authCode"></param>
        /// <returns></returns>
        public string Pay(string orderId, int money, int discountMoney, string discountCoupon, string subject,
                          string goodsInfo, string authCode)
        {
            // When config.IsBsetPay is set, a rejected prefix returns an ERROR result before any
            // request is built or posted. An authCode starting "13" stops here, while one starting
            // "51" continues.
            if (config.IsBsetPay)
            {
                var rejectedPrefixes = new string[] { "10", "11", "12", "13", "14", "15", "25", "26", "27", "28", "29", "30" };
                // Substring(0, 2) throws for a null authCode or one shorter than two characters,
                // so callers must pass at least two characters when the check is active.
                var Scantype = authCode.Substring(0, 2);
                if (rejectedPrefixes.ToList().Contains(Scantype))
                {
                    return Helper.BuildResult(new ResultInfo { company = "翼支付", order_id = orderId, payment = "翼支付", return_code = "ERROR", return_msg = "仅支持翼支付" });
                }
            }
            // SortedDictionary enumerates keys in sorted order, so the signing step sees the same
            // field order however the Add calls are arranged. Add throws on a repeated key.
            var dic = new SortedDictionary<string, string>();
            dic.Add("appid", config.Appid);
            dic.Add("total_amount", money.ToString());
            dic.Add("discountable_amount", discountMoney.ToString());
            dic.Add("discount_coupon", discountCoupon);
            dic.Add("body", subject);
            dic.Add("detail", goodsInfo);
            dic.Add("auth_code", authCode);
            // Empty fields are still added, so they take part in the signature and are posted.
            dic.Add("attach", "");
            dic.Add("pay_type", "");
            dic.Add("nonce_str", Helper.GenerateRandomNumber(32));
            dic.Add("out_trade_no", orderId);
            dic.Add("version", config.Version);
            dic.Add("note", "");
            dic.Add("openid", config.openid);
            var sign = Helper.Sign(dic, config.appsecret);

            // The signature is added only after signing, so it is posted but never covered by
            // itself.
            dic.Add("sign", sign);
            JObject reply = JObject.Parse(Helper.PostMoths(config.Url, dic));
            // Any code other than "0" yields ERROR with the text from Helper.CodeToMessage, and
            // trade_state is not read. A reply without a code field makes the indexer return null,
            // and the ToString call then throws.
            if (reply["code"].ToString() != "0")
            {
                return Helper.BuildResult(new ResultInfo { company = "翼支付", order_id = orderId, payment = "翼支付", return_code = "ERROR", return_msg = Helper.CodeToMessage(reply["code"].ToString()) });
            }
            else
            {
                // A trade_state of "1" maps to SUCCESS and "0" to USER_PAYING; any other value
                // falls through to FAIL. For example, code "0" with trade_state "0" returns
                // USER_PAYING with trade_id as pay_nd.
                if (reply["trade_state"].ToString() == "1")
                {
                    return Helper.BuildResult(new ResultInfo { company = "翼支付", order_id = orderId, payment = "翼支付", return_code = "SUCCESS", return_msg = "支付成功", pay_nd = reply["trade_id"].ToString() });
                }
                else if (reply["trade_state"].ToString() == "0")
                {
                    return Helper.BuildResult(new ResultInfo { company = "翼支付", order_id = orderId, payment = "翼支付", return_code = "USER_PAYING", return_msg = "等待支付", pay_nd = reply["trade_id"].ToString() });
                }
                else
                {
                    return Helper.BuildResult(new ResultInfo { company = "翼支付", order_id = orderId, payment = "翼支付", return_code = "FAIL", return_msg = Helper.TradeContent(reply["trade_state"].ToString()), pay_nd = reply["trade_id"].ToString() });
                }
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="payNd"></param>
        /// <returns></returns>
        public string Serch(string orderId, string payNd)
        {
            var dic = new SortedDictionary<string, string>();
            dic.Add("appid", config.Appid);
            dic.Add("out_trade_no", orderId);
            // Both the merchant order number and the returned trade_id are sent, so a caller can
            // pass the pay_nd from an earlier Pay result.
            dic.Add("trade_id", payNd);
            dic.Add("nonce_str", Helper.GenerateRandomNumber(32));
            dic.Add("version", config.Version);
            var sign = Helper.Sign(dic, config.appsecret);
            dic.Add("sign", sign);
            JObject reply = JObject.Parse(Helper.PostMoths(config.Url, dic));
            if (reply["code"].ToString() != "0")
            {
                return Helper.BuildResult(new ResultInfo { company = "翼支付", order_id = orderId, payment = "翼支付", return_code = "ERROR", return_msg = Helper.CodeToMessage(reply["code"].ToString()) });
            }
            else
            {
                if (reply["trade_state"].ToString() == "1")
                {
                    return Helper.BuildResult(new ResultInfo { company = "翼支付", order_id = orderId, payment = "翼支付", return_code = "SUCCESS", return_msg = "支付成功", pay_nd = reply["trade_id"].ToString() });
                }
                else if (reply["trade_state"].ToString() == "0")
                {
                    return Helper.BuildResult(new ResultInfo { company = "翼支付", order_id = orderId, payment = "翼支付", return_code = "USER_PAYING", return_msg = "等待支付", pay_nd = reply["trade_id"].ToString() });
                }
                else
                {
                    return Helper.BuildResult(new ResultInfo { company = "翼支付", order_id = orderId, payment = "翼支付", return_code = "FAIL", return_msg = Helper.TradeContent(reply["trade_state"].ToString()), pay_nd = reply["trade_id"].ToString() });
                }

            }
        }



        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refundId"></param>
        /// <param name="refundFee"></param>
        /// <param name="orderNo"></param>
        /// <param name="payNd"></param>
        /// <returns></returns>
        public string Refund(string refundId, string refundFee, string orderNo, string payNd)
        {

            // Refund amount arrives as a string and is signed and posted unchanged, unlike Pay,
            // which converts its integer amounts with ToString.
            var dic = new SortedDictionary<string, string>();
            dic.Add("appid", config.Appid);
            dic.Add("refund_fee", refundFee);
            dic.Add("out_trade_no", orderNo);
            dic.Add("trade_id", payNd);
            dic.Add("out_refund_no", refundId);
            dic.Add("nonce_str", Helper.GenerateRandomNumber(32));
            dic.Add("version", config.Version);
            dic.Add("openid", config.openid);
            var sign = Helper.Sign(dic, config.appsecret);
            dic.Add("sign", sign);
            JObject reply = JObject.Parse(Helper.PostMoths(config.Url, dic));
            if (reply["code"].ToString() != "0")
            {
                // Refund results carry no order_id; only pay_nd, taken from the reply's trade_id,
                // links them to the trade.
                return Helper.BuildResult(new ResultInfo { company = "翼支付", payment = "翼支付", return_code = "ERROR", return_msg = Helper.CodeToMessage(reply["code"].ToString()) });
            }
            else
            {
                if (reply["trade_state"].ToString() == "1")
                {
                    return Helper.BuildResult(new ResultInfo { company = "翼支付", payment = "翼支付", return_code = "SUCCESS", return_msg = "支付成功", pay_nd = reply["trade_id"].ToString() });
                }
                else if (reply["trade_state"].ToString() == "0")
                {
                    return Helper.BuildResult(new ResultInfo { company = "翼支付", payment = "翼支付", return_code = "USER_PAYING", return_msg = "等待支付", pay_nd = reply["trade_id"].ToString() });
                }
                else
                {
                    return Helper.BuildResult(new ResultInfo { company = "翼支付", payment = "翼支付", return_code = "FAIL", return_msg = Helper.TradeContent(reply["trade_state"].ToString()), pay_nd = reply["trade_id"].ToString() });
                }
            }
        }
    }
}
