/*
 * Response models for the CQPay operations: CQPayResponse holds the result fields shared by every
 * reply, and each subclass adds the fields of one operation, with the refund and cancel replies
 * adding none. Every property is a plain string.
 */
namespace NORVADEX.Pay.EvroLin.CQPay.Model
{
    /// <summary>
    /// 解密后业务应答公共部分（ResultCode 0 成功）
    /// </summary>
    public class CQPayResponse
    {
        /// <summary>
        /// Being strings, status codes keep their text form, so a ResultCode of zero is held as
        /// "0".
        /// </summary>
        public string Code { get; set; }
        public string message { get; set; }
        public string ResultCode { get; set; }
        public string ErrorCode { get; set; }
        public string ErrMsg { get; set; }
    }

    /// <summary>
    /// 付款码支付应答
    /// </summary>
    public class payResponse : CQPayResponse
    {
        /// <summary>
        /// 0 支付成功
        /// </summary>
        public string PayResult { get; set; }
        /// <summary>
        /// Y 需查询
        /// </summary>
        public string NeedQuery { get; set; }
        public string TransactionId { get; set; }
        public string TotalAmt { get; set; }
        public string TranType { get; set; }
    }

    /// <summary>
    /// 支付查询应答
    /// </summary>
    public class queryResponse : CQPayResponse
    {
        /// <summary>
        /// These repeat TransactionId, TotalAmt and TranType from payResponse, because
        /// queryResponse derives only from CQPayResponse.
        /// </summary>
        public string TranStatus { get; set; }
        public string TransactionId { get; set; }
        public string TotalAmt { get; set; }
        public string TranType { get; set; }
    }

    /// <summary>
    /// 退款应答
    /// </summary>
    public class refundRelation : CQPayResponse
    {
    }

    /// <summary>
    /// 退款查询应答
    /// </summary>
    public class refundInquireRelation : CQPayResponse
    {
        /// <summary>
        /// RefundAmt, like TotalAmt, is stored as text, with no unit or format enforced here.
        /// </summary>
        public string RefundAmt { get; set; }
        public string RefundSourceId { get; set; }
        public string TranType { get; set; }
    }

    /// <summary>
    /// 撤销应答
    /// </summary>
    public class cancelRelation : CQPayResponse
    {
    }
}
