/*
 * Plain data classes for the bank integration. CodeRelation entries come from the settings file's
 * CodeRelation JSON and are matched by Code against the store number. The other classes receive
 * the bank's JSON replies to pay, order query, refund query, refund and reverse calls. Every field
 * is a string, so Submit compares codes and states as text.
 */
namespace NORVADEX.Pay.EvroLin.AgricultureBank.Model
{
    /// <summary>
    /// 门店与商户对应关系
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// 消费扣款返回
    /// </summary>
    public class payResponse
    {
        public string code { get; set; }
        public string message { get; set; }
        /// <summary>
        /// Submit treats a payment as done when this and code are both "SUCCESS". "PROCESSING"
        /// sends the order to Inquire polling.
        /// </summary>
        public string trade_state { get; set; }
        public string transaction_id { get; set; }
        public string trade_type { get; set; }
    }

    /// <summary>
    /// 支付查询返回
    /// </summary>
    public class queryResponse
    {
        public string code { get; set; }
        public string message { get; set; }
        /// <summary>
        /// Polling continues only while this is "Y" and trade_state is "PROCESSING".
        /// </summary>
        public string is_need_query { get; set; }
        public string trade_state { get; set; }
        public string transaction_id { get; set; }
        /// <summary>
        /// Inquire copies this text unchanged into the reply's money element.
        /// </summary>
        public string total_fee { get; set; }
        public string trade_type { get; set; }
    }

    /// <summary>
    /// 退款查询返回
    /// </summary>
    public class queryrefundResponse
    {
        public string code { get; set; }
        public string message { get; set; }
        public string trade_state { get; set; }
        public string refund_id { get; set; }
        public string refund_fee { get; set; }
        public string trade_type { get; set; }
    }

    /// <summary>
    /// 退款返回
    /// </summary>
    public class refundRelation
    {
        public string code { get; set; }
        public string message { get; set; }
        public string refund_id { get; set; }
        public string trade_type { get; set; }
    }

    /// <summary>
    /// 撤销返回
    /// </summary>
    public class cancelRelation
    {
        public string code { get; set; }
        public string message { get; set; }
        public string recall { get; set; }
        public string reverse_fee { get; set; }
        public string trade_type { get; set; }
    }
}
