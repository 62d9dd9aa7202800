namespace NORVADEX.Pay.EvroLin.BankComm
{
    /// <summary>
    /// Every field is a string, so callers must parse the amounts and compare states as text, e.g.
    /// trans_state "2" for success. coupon_fee and extend_info hold structured text that needs its
    /// own parsing.
    /// </summary>
    public class Rsp_body
    {
        /// <summary>
        /// 订单状态 
        /// </summary>
        public string txn_state { get; set; }
        /// <summary>
        /// 交易状态 
        ///  0-初始状态 
        ///  1-处理中 
        ///  2-成功 
        ///  3-失败 
        ///  4-可疑状态 
        ///  5- 待确认 
        ///  6-已取消 
        ///  7-身份验证中 
        ///  10-失败可疑 
        /// </summary>
        public string trans_state { get; set; }
        /// <summary>
        /// 交易金额(分)
        /// </summary>
        public string trans_amount { get; set; }
        /// <summary>
        /// 系统订单号
        /// </summary>
        public string sys_order_no { get; set; }
        /// <summary>
        /// 货币类型 
        /// 156 人名币
        /// </summary>
        public string amount_type { get; set; }
        /// <summary>
        /// 系统时间
        /// </summary>
        public string sys_trace_time { get; set; }
        /// <summary>
        /// 系统跟踪号
        /// </summary>
        public string sys_trace_no { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public string total_amount { get; set; }
        /// <summary>
        /// 完成退款金额
        /// </summary>
        public string done_refund_amount { get; set; }
        /// <summary>
        /// 应结算金额
        /// </summary>
        public string settle_amount { get; set; }
        /// <summary>
        /// 优惠金额 
        /// 字符串数组形式 
        /// [{"coupon_type":”,"coupon_name":”,"coupon_amount":’}]
        /// </summary>
        public string coupon_fee { get; set; }
        /// <summary>
        /// 扩展信息 
        /// 1)	 微信返回银行类型，参加 微信 微信分配的银行编码 
        ///    demo3:{'bank_type':'CMB'} 
        /// 2)	 微信 预下单地址 
        ///    demo4:{'wx_url':'weixin://wxpay/……'}
        /// </summary>
        public string extend_info { get; set; }


    }
}
