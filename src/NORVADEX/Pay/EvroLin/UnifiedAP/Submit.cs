/*
 * Builds request fields for payment, query and refund on top of XFPay.Submit, which does the
 * actual sending through Call and base.Refund. The constructor passes fixed channel names to the
 * base and keeps the receiving organ in the inherited organ field. Inquire can keep polling the
 * query endpoint for as long as the reply's return_code stays USER_PAYING.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace NORVADEX.Pay.EvroLin.UnifiedAP
{
    /// <summary>
    /// 银联聚合支付（刷卡支付、查询、退款）：与讯飞支付同一接口协议，另上送不可优惠金额，查询、退款带门店号
    /// </summary>
    public class Submit : XFPay.Submit
    {
        public Submit(string rec_organ, string filename) : base(filename, "UnifiedAP", "银联聚合支付", "银联聚合", "银联聚合", "聚合微信", "聚合支付宝")
        {
            organ = rec_organ;
        }

        /// <summary>
        /// 刷卡支付（money单位：分）
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            var data = new SortedDictionary<string, string>
            {
                { "out_trade_no", order_id },
                { "total_fee", money.ToString() },
                { "body", subject },
                { "auth_code", auth_code },
                { "undiscountable_amount", (money - (int)discountableMoney).ToString() },
                { "store_id", rec_organ },
                { "terminal_id", rec_device },
                { "operator_id", rec_man },
                { "goods_detail", goods_info }
            };
            return Call("/pay/micropay", data, order_id, auth_type, "支付");
        }

        /// <summary>
        /// 查询；isFor 为 true 时在处理中状态下按 LMPollingTimes 轮询（每2秒）
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_device, bool isFor)
        {
            var data = new SortedDictionary<string, string>
            {
                { "out_trade_no", order_id },
                { "transaction_id", pay_nd }
            };
            // times counts query calls. Without isFor it stays 1, so --times reaches 0 at once and
            // only one query runs. With the default of 45, up to 45 queries run, with 44 pauses of
            // 2 seconds between them.
            int times = 1;
            if (isFor)
            {
                string config = ConfigurationManager.AppSettings["LMPollingTimes"];
                // If LMPollingTimes is unset or empty, the default of 45 is used; a non-numeric
                // value makes Convert.ToInt32 throw.
                times = Convert.ToInt32(string.IsNullOrEmpty(config) ? "45" : config);
            }
            // Each call gets a fresh copy of data, so every query starts from the same two fields,
            // whatever an earlier call did with its dictionary.
            XmlDocument result = Call("/pay/query", new SortedDictionary<string, string>(data), order_id, auth_type, "查询");
            // Polling stops when the count runs out or when return_code is anything but
            // USER_PAYING. A missing node counts as anything else, because ?. yields null there.
            while (--times > 0 && result.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_code")?.InnerText == "USER_PAYING")
            {
                System.Threading.Thread.Sleep(2000);
                result = Call("/pay/query", new SortedDictionary<string, string>(data), order_id, auth_type, "查询");
            }
            return result;
        }

        /// <summary>
        /// 退款（金额单位：分）
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // Reorders the arguments into the base Refund's order, with auth_type moved to the
            // front.
            return base.Refund(auth_type, refund_id, order_id, pay_nd, money, refund_fee, rec_organ, rec_device, rec_man, reason);
        }
    }
}
