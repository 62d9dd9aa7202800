/*
 * Plain response shapes for a payment API's order, payment-query, refund and refund-query replies,
 * with every field held as a string except the refund amount. The property names use lower camel
 * case, so any mapping by name depends on these exact spellings.
 */
namespace NORVADEX.Pay.EvroLin.YApi
{
    public class YApiOrderRetunInfo
    {
        public string returnCode { get; set; }  // 返回编码|是否成功
        public string returnMsg { get; set; }  // 返回信息
        public string sign { get; set; } // 签名
        public string resultMsg { get; set; }  // 处理结果描述
        public string resultCode { get; set; }  // 业务结果
        public string orderNo { get; set; }  // 订单支付平台后台唯一订单号
        public string outOrderNo { get; set; }    // 商户系统内部的订单号
        public string channel { get; set; } // 渠道类型
        public string bankOrderNo { get; set; }  // 银行交易流水号
        /// <summary>
        /// This is kept as a string, so callers must parse it before doing arithmetic; a fractional
        /// value such as 1.8 would fail an integer parse.
        /// </summary>
        public string totalFee { get; set; }  // 订单金额 金额为分的整形（比如：1分为 1 ，1.8分为 1.8 ）
    }

    public class YApiQueryRetunInfo
    {
        public string returnCode { get; set; }  // 返回编码
        public string returnMsg { get; set; }  // 返回信息
        public string sign { get; set; }  // 签名
        public string channel { get; set; }  // 渠道类型
        public string resultMsg { get; set; }  // 处理结果描述
        public string totalFee { get; set; }  // 订单金额 金额为分的整形（比如：1分为 1 ，1.8分为 1.8 ）
        public string outOrderNo { get; set; }  // 商户系统内部的订单号
        public string bankOrderNo { get; set; }  // 银行交易流水号
        public string timePaid { get; set; }  // 交易时间
        public string resultCode { get; set; }  // 支付结果
        public string bankType { get; set; }  // 渠道类型
    }

    public class YApiRefundRetunInfo
    {
        public string resultMsg { get; set; }  // 处理结果描述
        public string sign { get; set; }  // 签名
        public string resultCode { get; set; }  // 业务结果
        public string returnCode { get; set; }  // 返回编码
        public string returnMsg { get; set; }  // 返回信息
        public string outOrderNo { get; set; }  // 商户系统内部的订单号
        public string refundNo { get; set; }  // 交易支付后台唯一退款编号
        public string bankRefundId { get; set; }  // 银行退款的编号
    }

    /// <summary>
    /// This carries every refund reply field through inheritance and adds the refunded amount.
    /// </summary>
    public class YApiQueryRefundRetunInfo : YApiRefundRetunInfo
    {
        /// <summary>
        /// Unlike the fee fields, this is typed decimal, so it needs no parsing but cannot hold a
        /// non-numeric value.
        /// </summary>
        public decimal refundAmt { get; set; }  // 退款金额
    }
}
