/*
 * Plain data classes whose properties are all strings, so amounts and times are stored as text
 * with no parsing or validation. CodeRelation maps a Code to an mch_id and sub_mchid pair and a
 * service_name. The other four classes form two pairs with identical property sets: payModel and
 * queryModel for trades, and refundModel and refundQueryModel for refunds.
 */
namespace NORVADEX.Pay.EvroLin.JDDPay.Model
{
    /// <summary>
    /// Holds one code together with the mch_id, sub_mchid and service_name linked to it.
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        public string mch_id { get; set; }
        public string sub_mchid { get; set; }
        public string service_name { get; set; }
    }

    /// <summary>
    /// Trade record with several identifiers, amounts, time, subject, extra data and status.
    /// </summary>
    public class payModel
    {
        public string mch_id { get; set; }
        public string sub_mchid { get; set; }
        public string pay_type { get; set; }
        public string trade_no { get; set; }
        public string out_trade_no { get; set; }
        public string channel_trade_no { get; set; }
        public string mch_trade_no { get; set; }
        /// <summary>
        /// Amounts are strings, so any numeric comparison or arithmetic must parse them first.
        /// </summary>
        public string total_amount { get; set; }
        public string receipt_amount { get; set; }
        public string pay_time { get; set; }
        public string subject { get; set; }
        public string goods_tag { get; set; }
        public string attach { get; set; }
        public string open_id { get; set; }
        public string trade_status { get; set; }
    }

    /// <summary>
    /// Has exactly the same properties as payModel, so a change to one does not carry over to the
    /// other.
    /// </summary>
    public class queryModel
    {
        public string mch_id { get; set; }
        public string sub_mchid { get; set; }
        public string pay_type { get; set; }
        public string trade_no { get; set; }
        public string out_trade_no { get; set; }
        public string channel_trade_no { get; set; }
        public string mch_trade_no { get; set; }
        public string total_amount { get; set; }
        public string receipt_amount { get; set; }
        public string pay_time { get; set; }
        public string subject { get; set; }
        public string goods_tag { get; set; }
        public string attach { get; set; }
        public string open_id { get; set; }
        public string trade_status { get; set; }
    }

    /// <summary>
    /// Refund record with the refund identifiers, amount, reason, time and status, alongside the
    /// trade identifiers.
    /// </summary>
    public class refundQueryModel
    {
        public string mch_id { get; set; }
        public string sub_mchid { get; set; }
        public string pay_type { get; set; }
        public string trade_no { get; set; }
        public string out_trade_no { get; set; }
        public string out_refund_no { get; set; }
        public string refund_no { get; set; }
        public string refund_amount { get; set; }
        public string refund_reason { get; set; }
        public string refund_time { get; set; }
        public string refund_status { get; set; }

    }

    /// <summary>
    /// Has exactly the same properties as refundQueryModel, so the two must be kept in step by
    /// hand.
    /// </summary>
    public class refundModel
    {
        public string mch_id { get; set; }
        public string sub_mchid { get; set; }
        public string pay_type { get; set; }
        public string trade_no { get; set; }
        public string out_trade_no { get; set; }
        public string out_refund_no { get; set; }
        public string refund_no { get; set; }
        public string refund_amount { get; set; }
        public string refund_reason { get; set; }
        public string refund_time { get; set; }
        public string refund_status { get; set; }
    }



}
