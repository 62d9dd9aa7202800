namespace NORVADEX.Pay.EvroLin.CloudPos.Model
{
    /// <summary>
    /// 收银机/门店与云POS终端对应关系
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string posNo { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string mid { get; set; }
    }

    /// <summary>
    /// 应答公共部分（00成功 88处理中）
    /// </summary>
    public class CloudPosResponse
    {
        public string respCode { get; set; }
        public string respMsg { get; set; }
        /// <summary>
        /// 平台交易流水
        /// </summary>
        public string tradeNo { get; set; }
        public string payType { get; set; }
    }

    /// <summary>
    /// 支付应答
    /// </summary>
    public class PaymentResponse : CloudPosResponse
    {
    }

    /// <summary>
    /// 支付查询应答
    /// </summary>
    public class InquireResponse : CloudPosResponse
    {
    }

    /// <summary>
    /// 退款应答
    /// </summary>
    public class RefundResponse : CloudPosResponse
    {
    }

    /// <summary>
    /// 退款查询应答
    /// </summary>
    public class RefundInquireResponse : CloudPosResponse
    {
    }

    /// <summary>
    /// 撤销应答
    /// </summary>
    public class CancelResponse : CloudPosResponse
    {
    }

    /// <summary>
    /// 撤销查询应答
    /// </summary>
    public class CancelInquireResponse : CloudPosResponse
    {
    }
}
