/*
 * Plain shapes that the payment code deserializes gateway JSON replies into: one for consume and
 * refund replies, one for status queries, and one for the discount breakdown that arrives as a
 * JSON string inside the query reply. Every field is a string, so Submit parses each amount
 * itself.
 */
namespace NORVADEX.Pay.EvroLin.UnionPayOCPay.Model
{
    /// <summary>
    /// 消费/退款应答
    /// </summary>
    public class consumeResponse
    {
        public string respCode { get; set; }
        public string respDesc { get; set; }
    }

    /// <summary>
    /// 查询应答；orderStatus 0 成功，1 失败
    /// </summary>
    public class queryResponse
    {
        public string respCode { get; set; }
        public string respDesc { get; set; }
        public string orderStatus { get; set; }
        public string transOrderId { get; set; }
        /// <summary>
        /// 金额（分）
        /// </summary>
        public string amount { get; set; }
        /// <summary>
        /// 优惠明细（JSON串）
        /// </summary>
        public string promotionDetail { get; set; }
    }

    /// <summary>
    /// 优惠明细
    /// </summary>
    public class querypromotionResponse
    {
        public string upDiscountAmt { get; set; }
        public string merDiscountAmt { get; set; }
    }
}
