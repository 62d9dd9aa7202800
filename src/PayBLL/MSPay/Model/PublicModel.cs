namespace PayBLL.MSPay.Model
{
    /// <summary>
    /// 银商通用返回
    /// </summary>
    public class ResponseModel
    {
        /// <summary>
        /// request中的merchantSeq
        /// </summary>
        public string merchantSeq { get; set; }
        /// <summary>
        /// request中的transCode
        /// </summary>
        public string transCode { get; set; }
        /// <summary>
        /// 客户必须保存gateSeq信息
        /// </summary>
        public string gateSeq { get; set; }
        /// <summary>
        /// 客户必须保存gateTransDate信息
        /// </summary>
        public string gateTransDate { get; set; }
        /// <summary>
        /// 客户必须保存gateTransTime信息
        /// </summary>
        public string gateTransTime { get; set; }
        /// <summary>
        /// C001:系统繁忙 C002:交易成功 C003：交易失败，请重试 C004：订单发重 W001：验签失败 W003：请求接文件系统繁忙 W004：流水不存在 W005：商户不存在>
        /// </summary>
        public string gateReturnType { get; set; }
        /// <summary>
        /// 返回值的对应的转义信息类似：C002:交易成功
        /// </summary>
        public string gateReturnMessage { get; set; }
        /// <summary>
        /// 用于保存原来的交易参数
        /// </summary>
        public string businessContext { get; set; }
    }


    /// <summary>
    /// Payment result reply; tradeStatus codes match paymentResultSelectNew.
    /// </summary>
    public class lcbpPayModel
    {
        /// <summary>
        /// 0 : 处理中
        /// 1: 交易成功
        /// 2: 交易失败
        /// 3: 交易取消
        /// 4: 已退货
        /// </summary>
        public string tradeStatus { get; set; }
        /// <summary>
        /// 支付方式
        /// wx商标码
        /// AlipayJSAPI支付宝扫码
        /// ss支付宝/微信反扫，支付宝
        /// wx微信反扫
        /// other 银联
        /// SMZF 银联闪秒支付
        /// UnionQRPAY 云闪付
        /// 备注：S开头均为反扫，G开头均为本行支付   具体扫码方式需要和客户根据扫码的唯—性去做确认
        /// </summary>
        public string payInfo { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string merchantName { get; set; }
        /// <summary>
        /// 客户交易流水号
        /// </summary>
        public string merchantSeq { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public string amount { get; set; }
        /// <summary>
        /// 交易状态信息说明
        /// </summary>
        public string orderInfo { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 优惠信息
        /// </summary>
        public string redInfo { get; set; }
        /// <summary>
        /// 实际支付金额
        /// </summary>
        public string actualPayAmt { get; set; }
        /// <summary>
        /// 银行交易流水号
        /// </summary>
        public string bankTradeNo { get; set; }
        /// <summary>
        /// 银行订单号
        /// </summary>
        public string bankOrderNo { get; set; }
        /// <summary>
        /// 银联中心流水号
        /// </summary>
        public string centerSeqId { get; set; }
        /// <summary>
        /// 银行方流水号
        /// </summary>
        public string refNo { get; set; }
        /// <summary>
        /// 交易日期
        /// </summary>
        public string tranDate { get; set; }
        /// <summary>
        /// 交易时间
        /// </summary>
        public string tranTime { get; set; }
    }
}
