/*
 * Holds a refund query reply as plain string properties: reply code, refund and external numbers,
 * and refund amounts split into settlement, coupon and cash. It also keeps free-text detail and
 * the sign pair. No parsing or checks happen here.
 */
namespace NORVADEX.Pay.EvroLin.JYPay.Model
{
    public class queryrefundResponse
    {
        public string code
        {
            //返回码
            set;
            get;
        }
        public string message
        {
            //返回信息
            set;
            get;
        }
        public string mch_id
        {
            //商户号
            set;
            get;
        }
        public string trade_state
        {
            //交易状态
            set;
            get;
        }
        /// <summary>
        /// out_refund_no, refund_id and out_refund_id are three independent identifiers; nothing
        /// here relates one to another.
        /// </summary>
        public string out_refund_no
        {
            //外部退款订单号
            set;
            get;
        }
        public string refund_id
        {
            //退款订单号
            set;
            get;
        }
        public string out_refund_id
        {
            //外部退款单号
            set;
            get;
        }
        public string trade_type
        {
            //类型
            set;
            get;
        }
        /// <summary>
        /// The refund amounts have no unit comment and are strings, so their unit and format depend
        /// on whatever fills them.
        /// </summary>
        public string refund_fee
        {
            set;
            get;
        }
        public string time_end
        {
            //支付时间
            set;
            get;
        }
        public string settlement_refund_fee
        {
            set;
            get;
        }
        public string coupon_refund_fee
        {
            set;
            get;
        }
        public string cash_refund_fee
        {
            set;
            get;
        }
        /// <summary>
        /// refund_detail and attach are single strings passed through unparsed.
        /// </summary>
        public string refund_detail
        {
            set;
            get;
        }
        public string attach
        {
            set;
            get;
        }
        public string rrn
        {
            //交易单据号
            set;
            get;
        }
        /// <summary>
        /// nonce_str and sign are only stored; this class makes no signature check.
        /// </summary>
        public string nonce_str
        {
            //随机校验码
            set;
            get;
        }
        public string sign
        {
            //签名
            set;
            get;
        }
    }
}
