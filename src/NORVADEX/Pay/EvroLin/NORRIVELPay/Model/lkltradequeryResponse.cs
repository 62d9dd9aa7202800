namespace NORVADEX.Pay.EvroLin.NORRIVELPay.Model
{
    /// <summary>
    /// Order-query reply envelope; code and msg report the outcome, and resp_data holds a single
    /// tradequery object.
    /// </summary>
    public class lkltradequeryResponse
    {
        /// <summary>
        /// 响应状态码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 响应信息
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 响应时间
        /// </summary>
        public string resp_time { get; set; }
        /// <summary>
        /// 查询返回结果对象集合
        /// </summary>
        public tradequery resp_data { get; set; }

    }

    /// <summary>
    /// Order-query detail. Every amount is a string in yuan kept to two decimals, e.g. "12.30" for
    /// 12 yuan 30 fen; parse it as decimal, not double, so cents stay exact. trade_state and
    /// account_type are kept as the raw strings received.
    /// </summary>
    public class tradequery
    {
        /// <summary>
        /// 商户编号
        /// </summary>
        public string merchant_no { get; set; }
        /// <summary>
        /// 商户系统订单号
        /// </summary>
        public string out_trade_no { get; set; }
        /// <summary>
        /// 平台交易流水号
        /// </summary>
        public string trade_no { get; set; }
        /// <summary>
        /// 账户系统返回的唯一订单号
        /// </summary>
        public string acc_trade_no { get; set; }
        /// <summary>
        /// 账户类型
        /// </summary>
        public string account_type { get; set; }
        /// <summary>
        /// 交易状态
        /// </summary>
        public string trade_state { get; set; }
        /// <summary>
        /// 交易状态描述
        /// </summary>
        public string trade_state_desc { get; set; }
        /// <summary>
        /// 订单金额，单位为元，保留到分
        /// </summary>
        public string total_amount { get; set; }
        /// <summary>
        /// 支付金额，单位为元，保留到分
        /// </summary>
        public string payer_amount { get; set; }
        /// <summary>
        /// 结算金额，单位为元，保留到分
        /// </summary>
        public string acc_settle_amount { get; set; }
        /// <summary>
        /// 营销付款金额，单位为元，保留到分
        /// </summary>
        public string acc_mdiscount_amount { get; set; }
        /// <summary>
        /// 不优惠金额，单位为元，保留到分
        /// </summary>
        public string acc_discount_amount { get; set; }
        /// <summary>
        /// 其他优惠金额，单位为元，保留到分
        /// </summary>
        public string acc_other_discount_amount { get; set; }
        /// <summary>
        /// 交易时间
        /// </summary>
        public string trade_time { get; set; }
        /// <summary>
        /// 付款方账户
        /// </summary>
        public string bank_type { get; set; }
        /// <summary>
        /// 付款方卡类型 
        /// </summary>
        public string card_type { get; set; }
    }

    /// <summary>
    /// Cancellation reply envelope, with the same code, msg and resp_time shape as the query reply
    /// and a Mispay body.
    /// </summary>
    public class norrivelMispayResponse
    {
        /// <summary>
        /// 响应状态码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 响应信息
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 响应时间
        /// </summary>
        public string resp_time { get; set; }
        /// <summary>
        /// 撤销返回结果对象
        /// </summary>
        public Mispay resp_data { get; set; }

    }
    /// <summary>
    /// Cancellation detail. When need_query is "Y" the returned state is not final and the order
    /// has to be queried again before it is treated as settled. bank_type is itself a JSON
    /// key-value string and needs its own deserialization step. Amounts use the same yuan string
    /// format as tradequery.
    /// </summary>
    public class Mispay
    {
        /// <summary>
        /// 是否需要查询最终状态（Y/N）
        /// </summary>
        public string need_query { get; set; }
        /// <summary>
        /// 商户编号
        /// </summary>
        public string merchant_no { get; set; }
        /// <summary>
        /// 商户系统订单号
        /// </summary>
        public string out_trade_no { get; set; }
        /// <summary>
        /// 平台交易流水号
        /// </summary>
        public string trade_no { get; set; }
        /// <summary>
        /// 平台日志流水号
        /// </summary>
        public string log_no { get; set; }
        /// <summary>
        /// 账户系统返回的唯一订单号
        /// </summary>
        public string acc_trade_no { get; set; }
        /// <summary>
        /// 账户类型
        /// </summary>
        public string account_type { get; set; }
        /// <summary>
        /// 订单金额，单位为元，保留到分
        /// </summary>
        public string total_amount { get; set; }
        /// <summary>
        /// 支付金额，单位为元，保留到分
        /// </summary>
        public string payer_amount { get; set; }
        /// <summary>
        /// 结算金额，单位为元，保留到分
        /// </summary>
        public string acc_settle_amount { get; set; }
        /// <summary>
        /// 商家优惠金额，单位为元，保留到分
        /// </summary>
        public string acc_mdiscount_amount { get; set; }
        /// <summary>
        /// 平台优惠金额，单位为元，保留到分
        /// </summary>
        public string acc_discount_amount { get; set; }
        /// <summary>
        /// 其他优惠金额，单位为元，保留到分
        /// </summary>
        public string acc_other_discount_amount { get; set; }
        /// <summary>
        /// 交易时间，date-time
        /// </summary>
        public string trade_time { get; set; }
        /// <summary>
        /// 付款方详情，JSON的K-V格式
        /// </summary>
        public string bank_type { get; set; }
        /// <summary>
        /// 付款方卡类型 
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
    }

}
