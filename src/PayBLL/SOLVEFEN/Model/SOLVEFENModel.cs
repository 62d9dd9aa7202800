namespace PayBLL.SOLVEFEN.Model
{
    #region 基础响应类
        /// <summary>
    /// 基础响应类
    /// </summary>
    public class BaseResponse
    {
        /// <summary>
        /// 状态码
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string message { get; set; }
    }
    #endregion

    #region 关闭订单
    /// <summary>
    /// 关闭订单请求
    /// </summary>
    public class CloseOrderRequest
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 营销员号
        /// </summary>
        public string mch_emp_id { get; set; }

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string out_trade_no { get; set; }

        /// <summary>
        /// 智淘订单号
        /// </summary>
        public string transaction_id { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }

    /// <summary>
    /// 关闭订单响应
    /// </summary>
    public class CloseOrderResponse : BaseResponse
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }
    #endregion

    #region 微信付款码支付
    /// <summary>
    /// 微信付款码支付请求
    /// </summary>
    public class MicropayRequest
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 营销员号
        /// </summary>
        public string mch_emp_id { get; set; }

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string out_trade_no { get; set; }

        /// <summary>
        /// 总金额（以分为单位）
        /// </summary>
        public string total_fee { get; set; }

        /// <summary>
        /// 交易有效时间
        /// </summary>
        public string pay_active_time { get; set; }

        /// <summary>
        /// 商品描述
        /// </summary>
        public string body { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remarks { get; set; }

        /// <summary>
        /// 授权码
        /// </summary>
        public string auth_code { get; set; }

        /// <summary>
        /// 附加数据
        /// </summary>
        public string attach { get; set; }

        /// <summary>
        /// 证件类型（IDCARD/户口簿/护照/军官证/士兵证/港澳台居民身份证/港澳居民来往内地通行证/台湾同胞来往内地通行证/临时身份证/外国人居留证/警官证/香港身份证/其他证件）
        /// </summary>
        public string cert_type { get; set; }

        /// <summary>
        /// 证件号（对应证件类型）
        /// </summary>
        public string cert_no { get; set; }

        /// <summary>
        /// 证件持有人姓名
        /// </summary>
        public string cert_name { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 微信子商户公众账号ID
        /// </summary>
        public string sub_appid { get; set; }

        /// <summary>
        /// POS机入口（内容为POS机序列号后六位）
        /// </summary>
        public string pos_ga { get; set; }

        /// <summary>
        /// 终端设备号（门店编号，商户自定义）
        /// </summary>
        public string terminal_id { get; set; }

        /// <summary>
        /// 商品标记
        /// </summary>
        public string goods_tag { get; set; }

        /// <summary>
        /// 商品详细列表
        /// </summary>
        public string goods_detail { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }

    /// <summary>
    /// 商品详情
    /// </summary>
    public class GoodsDetail
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string goods_id { get; set; }

        /// <summary>
        /// 商家商品编号
        /// </summary>
        public string th_goods_id { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string goods_name { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public int quantity { get; set; }

        /// <summary>
        /// 商品单价
        /// </summary>
        public int price { get; set; }
    }

    /// <summary>
    /// 微信付款码支付响应
    /// </summary>
    public class MicropayResponse : BaseResponse
    {
        /// <summary>
        /// 交易状态
        /// </summary>
        public string trade_state { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 订单金额（以分为单位）
        /// </summary>
        public string total_fee { get; set; }

        /// <summary>
        /// 实际支付金额（以分为单位）
        /// </summary>
        public string pay_fee { get; set; }

        /// <summary>
        /// 交易结束时间
        /// </summary>
        public string time_end { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        public string trade_type { get; set; }

        /// <summary>
        /// 付款银行
        /// </summary>
        public string bank_type { get; set; }

        /// <summary>
        /// 用户标识
        /// </summary>
        public string user_id { get; set; }

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string out_trade_no { get; set; }

        /// <summary>
        /// 智淘订单号
        /// </summary>
        public string transaction_id { get; set; }

        /// <summary>
        /// 平台交易流水号
        /// </summary>
        public string trade_no { get; set; }

        /// <summary>
        /// 渠道订单号
        /// </summary>
        public string out_transaction_id { get; set; }

        /// <summary>
        /// 系统参考号
        /// </summary>
        public string rrn { get; set; }

        /// <summary>
        /// 结算金额（以分为单位）
        /// </summary>
        public string settlement_total_fee { get; set; }

        /// <summary>
        /// 优惠消费金额（以分为单位）
        /// </summary>
        public string coupon_fee { get; set; }

        /// <summary>
        /// 优惠明细
        /// </summary>
        public string promotion_detail { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 二级商户
        /// 微信使用，微信子商户公众账号下唯一用户标识
        /// </summary>
        public string sub_openid { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }
    #endregion

    #region 订单查询
    /// <summary>
    /// 订单查询请求
    /// </summary>
    public class OrderQueryRequest
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 营销员号
        /// </summary>
        public string mch_emp_id { get; set; }

        /// <summary>
        /// 商户订单号
        /// 智淘订单号、商户订单号二选一必填
        /// </summary>
        public string out_trade_no { get; set; }

        /// <summary>
        /// 智淘订单号
        /// </summary>
        public string trade_no { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }

    /// <summary>
    /// 订单查询响应
    /// </summary>
    public class OrderQueryResponse : BaseResponse
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 交易状态
        /// </summary>
        public string trade_state { get; set; }

        /// <summary>
        /// 订单总金额（以分为单位）
        /// </summary>
        public string total_fee { get; set; }

        /// <summary>
        /// 实际支付金额（以分为单位）
        /// </summary>
        public string pay_fee { get; set; }

        /// <summary>
        /// 交易结束时间
        /// </summary>
        public string time_end { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        public string trade_type { get; set; }

        /// <summary>
        /// 付款银行
        /// </summary>
        public string bank_type { get; set; }

        /// <summary>
        /// 用户标识
        /// </summary>
        public string user_id { get; set; }

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string out_trade_no { get; set; }

        /// <summary>
        /// 智淘订单号
        /// </summary>
        public string transaction_id { get; set; }

        /// <summary>
        /// 平台交易流水号
        /// </summary>
        public string trade_no { get; set; }

        /// <summary>
        /// 渠道订单号
        /// </summary>
        public string out_transaction_id { get; set; }

        /// <summary>
        /// 查询结果
        /// 0：交易成功且确定为最终结果
        /// 1：交易处理中或结果未知需继续查询
        /// 空值：没有该交易或商户余额不足时不存在完成消费的可能需重新发起
        /// </summary>
        public string is_need_query { get; set; }

        /// <summary>
        /// 查询间隔（单位：秒）
        /// 建议5~10秒后重新查询
        /// </summary>
        public string query_time { get; set; }

        /// <summary>
        /// 附加数据
        /// </summary>
        public string attach { get; set; }

        /// <summary>
        /// 系统参考号
        /// </summary>
        public string rrn { get; set; }

        /// <summary>
        /// 结算金额（以分为单位）
        /// </summary>
        public string settlement_total_fee { get; set; }

        /// <summary>
        /// 优惠消费金额（以分为单位）
        /// </summary>
        public string coupon_fee { get; set; }

        /// <summary>
        /// 优惠明细
        /// </summary>
        public string promotion_detail { get; set; }

        /// <summary>
        /// 二级商户
        /// 微信使用，微信子商户公众账号下唯一用户标识
        /// </summary>
        public string sub_openid { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }
    #endregion

    #region 退款查询
    /// <summary>
    /// 退款查询请求
    /// </summary>
    public class RefundQueryRequest
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 营销员号
        /// </summary>
        public string mch_emp_id { get; set; }

        /// <summary>
        /// 商户退款单号
        /// </summary>
        public string out_refund_no { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }

    /// <summary>
    /// 退款查询响应
    /// </summary>
    public class RefundQueryResponse : BaseResponse
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 退款状态
        /// </summary>
        public string trade_state { get; set; }

        /// <summary>
        /// 商户退款单号
        /// </summary>
        public string out_refund_no { get; set; }

        /// <summary>
        /// 智淘退款单号
        /// </summary>
        public string refund_id { get; set; }

        /// <summary>
        /// 渠道退款单号
        /// </summary>
        public string out_refund_id { get; set; }

        /// <summary>
        /// 退款金额（以分为单位）
        /// </summary>
        public string refund_fee { get; set; }

        /// <summary>
        /// 退款时间
        /// </summary>
        public string time_end { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        public string trade_type { get; set; }

        /// <summary>
        /// 系统参考号
        /// </summary>
        public string rrn { get; set; }

        /// <summary>
        /// 退款结算金额（以分为单位）
        /// </summary>
        public string settlement_refund_fee { get; set; }

        /// <summary>
        /// 退款代金券金额（以分为单位）
        /// </summary>
        public string coupon_refund_fee { get; set; }

        /// <summary>
        /// 现金退款金额（以分为单位）
        /// </summary>
        public string cash_refund_fee { get; set; }

        /// <summary>
        /// 退款优惠明细
        /// </summary>
        public string refund_detail { get; set; }

        /// <summary>
        /// 附加数据
        /// </summary>
        public string attach { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }
    #endregion

    #region 退款
    /// <summary>
    /// 退款请求
    /// </summary>
    public class RefundRequest
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 营销员号
        /// </summary>
        public string mch_emp_id { get; set; }

        /// <summary>
        /// 商户退款单号
        /// </summary>
        public string out_refund_no { get; set; }

        /// <summary>
        /// 商户订单号
        /// 智淘订单号、商户订单号二选一必填
        /// </summary>
        public string out_trade_no { get; set; }

        /// <summary>
        /// 智淘订单号
        /// </summary>
        public string transaction_id { get; set; }

        /// <summary>
        /// 退款金额（以分为单位）
        /// </summary>
        public string refund_fee { get; set; }

        /// <summary>
        /// 附加数据
        /// </summary>
        public string attach { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remarks { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }

    /// <summary>
    /// 退款响应
    /// </summary>
    public class RefundResponse : BaseResponse
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 商户退款单号
        /// </summary>
        public string out_refund_no { get; set; }

        /// <summary>
        /// 智淘退款单号
        /// </summary>
        public string refund_id { get; set; }

        /// <summary>
        /// 渠道退款单号
        /// </summary>
        public string out_refund_id { get; set; }

        /// <summary>
        /// 退款金额（以分为单位）
        /// </summary>
        public string refund_fee { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        public string trade_type { get; set; }

        /// <summary>
        /// 系统参考号
        /// </summary>
        public string rrn { get; set; }

        /// <summary>
        /// 退款结算金额（以分为单位）
        /// </summary>
        public string settlement_refund_fee { get; set; }

        /// <summary>
        /// 退款代金券金额（以分为单位）
        /// </summary>
        public string coupon_refund_fee { get; set; }

        /// <summary>
        /// 现金退款金额（以分为单位）
        /// </summary>
        public string cash_refund_fee { get; set; }

        /// <summary>
        /// 退款优惠明细
        /// </summary>
        public string refund_detail { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }
    #endregion

    #region 撤销订单
    /// <summary>
    /// 撤销订单请求
    /// </summary>
    public class ReverseRequest
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 营销员号
        /// </summary>
        public string mch_emp_id { get; set; }

        /// <summary>
        /// 智淘系统撤销单号
        /// </summary>
        public string out_reverse_no { get; set; }

        /// <summary>
        /// 商户退款单号
        /// </summary>
        public string out_trade_no { get; set; }

        /// <summary>
        /// 智淘订单号
        /// </summary>
        public string transaction_id { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }
    #endregion
}
