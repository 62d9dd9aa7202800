/*
 * Holds a transaction query reply as plain string properties: status and amounts, several order
 * numbers from different systems, timing hints and the sign pair. Nothing is parsed, so even
 * is_need_query and the fee fields stay text.
 */
namespace NORVADEX.Pay.EvroLin.JYPay.Model
{
    public class queryResponse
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
        /// <summary>
        /// Plain text; the class defines no set of allowed states.
        /// </summary>
        public string trade_state
        {
            //交易状态
            set;
            get;
        }
        /// <summary>
        /// Amounts are strings and, per the comments, total_fee and pay_fee are in fen, so 12.50
        /// yuan arrives as "1250".
        /// </summary>
        public string total_fee
        {
            //交易金额单位分
            set;
            get;
        }
        public string pay_fee
        {
            //支付金额单位分
            set;
            get;
        }
        public string time_end
        {
            //支付完成时间
            set;
            get;
        }
        public string trade_type
        {
            //类型
            set;
            get;
        }
        public string bank_type
        {
            //卡类型
            set;
            get;
        }
        public string user_id
        {
            //授权码
            set;
            get;
        }
        /// <summary>
        /// Four separate order numbers are kept and none is derived from another, so a lookup must
        /// use the matching field.
        /// </summary>
        public string out_trade_no
        {
            //外部单号
            set;
            get;
        }
        public string transaction_id
        {
            //系统订单号
            set;
            get;
        }
        public string trade_no
        {
            //交易系统单号
            set;
            get;
        }
        public string out_transaction_id
        {
            //外部交易系统单号
            set;
            get;
        }
        /// <summary>
        /// A string rather than a bool, so callers compare its text; query_time beside it is also
        /// raw text.
        /// </summary>
        public string is_need_query
        {
            //是否需要查询
            set;
            get;
        }
        public string query_time
        {
            //建议查询时间
            set;
            get;
        }
        public string attach
        {
            //保留信息
            set;
            get;
        }
        public string rrn
        {
            //交易单据号
            set;
            get;
        }
        public string settlement_total_fee
        {
            //订单结算金额
            set;
            get;
        }
        public string coupon_fee
        {
            //代金券金额
            set;
            get;
        }
        /// <summary>
        /// Arrives as one string; any structure inside it must be parsed by the reader.
        /// </summary>
        public string promotion_detail
        {
            set;
            get;
        }

        public string sub_openid
        {
            set;
            get;
        }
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
