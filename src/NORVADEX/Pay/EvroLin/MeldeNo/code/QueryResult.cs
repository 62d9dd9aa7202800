namespace NORVADEX.Pay.EvroLin.MeldeNo.code
{
    /// <summary>
    /// Amounts and dates are kept as the strings the channel returns.
    /// </summary>
    public class QueryResult
    {
        /// <summary>
        /// 响应码
        /// </summary>
        public string rsp_code { get; set; }
        /// <summary>
        /// 响应消息
        /// </summary>
        public string rsp_msg { get; set; }
        /// <summary>
        /// 交易类型
        /// </summary>
        public string pay_type { get; set; }
        /// <summary>
        /// 智慧食堂单号
        /// </summary>
        public string mech_order_no { get; set; }
        /// <summary>
        /// 订单流水号
        /// </summary>
        public string sys_order_no { get; set; }
        /// <summary>
        /// 商户编号
        /// </summary>
        public string merch_id { get; set; }
        /// <summary>
        /// 门店编号
        /// </summary>
        public string store_id { get; set; }
        /// <summary>
        /// 终端编号
        /// </summary>
        public string term_id { get; set; }
        /// <summary>
        /// 设备号
        /// </summary>
        public string device_id { get; set; }
        /// <summary>
        /// 交易日期
        /// </summary>
        public string trade_date { get; set; }
        /// <summary>
        /// 交易时间
        /// </summary>
        public string trade_time { get; set; }
        /// <summary>
        /// 客户号
        /// </summary>
        public string cust_id { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 订单金额
        /// </summary>
        public string order_amt { get; set; }
        /// <summary>
        /// 总优惠金额
        /// </summary>
        public string total_disc_amt { get; set; }
        /// <summary>
        /// 实付金额
        /// </summary>
        public string payment_amt { get; set; }
        /// <summary>
        /// 积分抵扣金额
        /// </summary>
        public string point_amt { get; set; }
        /// <summary>
        /// 电子券金额
        /// </summary>
        public string ecoupon_amt { get; set; }
        /// <summary>
        /// 商户优惠金额
        /// </summary>
        public string mer_disc_amt { get; set; }
        /// <summary>
        /// 卡券金额
        /// </summary>
        public string coupon_amt { get; set; }
        /// <summary>
        /// 银行优惠金额
        /// </summary>
        public string bank_disc_amt { get; set; }




    }
}
