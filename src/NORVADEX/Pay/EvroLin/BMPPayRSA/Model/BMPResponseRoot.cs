/*
 * Holds a payment response as flat string properties with no logic, so every value, amounts and
 * times included, stays as text, and reading or checking them is left to callers.
 */
namespace NORVADEX.Pay.EvroLin.BMPPayRSA.Model
{
    public class BMPResponseRoot
    {
        /// <summary>
        /// trade_state为SUCCESS时不为空
        /// </summary>
        public string transaction_id { get; set; }
        /// <summary>
        /// SUCCESS/FAIL 此字段仅表示请求是否成功，并不表示支付流水成功，支付状态以trade_state为准
        /// </summary>
        public string code { get; set; }
        public string device_info { get; set; }
        public string out_trade_no { get; set; }
        /// <summary>
        /// 交易状态（SUCCESS:支付成功 PROCESSING:支付处理中FAIL:支付失败 CLOSED:交易订单不存在）
        /// code 为success时不为空
        /// </summary>
        public string trade_state { get; set; }
        public string total_fee { get; set; }
        /// <summary>
        /// Carried as text only; nothing in this class verifies it.
        /// </summary>
        public string sign { get; set; }
        public string pay_fee { get; set; }
        public string time_end { get; set; }
        public string mch_id { get; set; }
        public string message { get; set; }
        public string trade_type { get; set; }
    }
}
