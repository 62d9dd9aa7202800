namespace NORVADEX.Pay.EvroLin.SXXHPay.Model
{
    /// <summary>
    /// 支付响应明文体
    /// </summary>
    public class payResponseData
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public string versionNo { get; set; }
        /// <summary>
        /// 响应码
        /// </summary>
        public string retCode { get; set; }
        /// <summary>
        /// 响应描述
        /// </summary>
        public string retMsg { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderId { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary>
        public string orderStat { get; set; }
        public string userId { get; set; }
    }
    public class Response
    {
        /// <summary>
        /// 交易报文
        /// </summary>
        public string transData { get; set; }
        /// <summary>
        /// 交易签名
        /// </summary>
        public string signMsg { get; set; }
    }
    /// <summary>
    /// 交易查询响应明文体
    /// </summary>
    public class queryResponseData
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public string versionNo { get; set; }
        /// <summary>
        /// 响应码
        /// </summary>
        public string retCode { get; set; }
        /// <summary>
        /// 响应描述
        /// </summary>
        public string retMsg { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string merchOrderId { get; set; }
        /// <summary>
        /// 订单状态 01-交易待支付 02-交易成功 03-交易失败 04-转入退款 05-交易关闭 06-待确认交易成功 07-待确认交易失败
        /// </summary>
        public string txnStat { get; set; }//退款订单，订单状态 06-退款中 07-退款成功 08-退款失败 09-退款关闭
        /// <summary>
        /// 交易时间
        /// </summary>
        public string txnDate { get; set; }
        /// <summary>
        /// 信合单号
        /// </summary>
        public string txnSeq { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public string txnAmt { get; set; }
        /// <summary>
        /// 交易失败信息，当交易状态为交易失败和待确认交易失败时显示如“交易失败-支付宝平台余额不足”
        /// </summary>
        public string txnFailMsg { get; set; }
        /// <summary>
        /// 商户请求保留域
        /// </summary>
        public string reqReserved { get; set; }
    }
    /// <summary>
    /// 退款查询响应明文体
    /// </summary>
    public class refundQueryResponse
    {
        /// <summary>
        /// 响应码 成功“000000”
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 相应信息
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 响应数据对象
        /// </summary>
        public refundQueryResponseData data { get; set; }
    }
    public class refundQueryResponseData
    {
        /// <summary>
        /// 竞争式 运营商id 
        /// </summary>
        public string agetId { get; set; }
        /// <summary>
        /// 商户客户号
        /// </summary>
        public string custId { get; set; }
        /// <summary>
        /// 被退款单信合交易流水号
        /// </summary>
        public string orderFlowNo { get; set; }
        /// <summary>
        /// 退款商户交易流水号
        /// </summary>
        public string orderNo { get; set; }
        /// <summary>
        /// 退款金额，以元为单位
        /// </summary>
        public string refundAmt { get; set; }
        /// <summary>
        /// 退款单状态 
        /// </summary>
        public string orderStatus { get; set; }
        /// <summary>
        /// 订单时间
        /// </summary>
        public string orderTime { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
    }
}
