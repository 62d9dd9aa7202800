using Newtonsoft.Json;
namespace NORVADEX.Pay.EvroLin.ShuLetterPay.Model
{
    /// <summary>
    /// 扫码付款部分字段
    /// </summary>
    public partial class RequestRoot
    {
        /// <summary>
        ///  商户订单号
        /// </summary>
        public string outOrderNo { get; set; }
        /// <summary>
        /// 平台系统订单流水号 
        /// 当orderState=00（关闭支付成功）返回此值，不能保证订单一定存在，必须以商户凭据为准
        /// </summary>
        public string respSsn { get; set; }
        /// <summary>
        /// 原响应流水号
        /// 返回当前交易记录唯一流水号，一般用于退款关联
        /// </summary>
        public string origRespSsn { get; set; }
        /// <summary>
        /// 平台生成的交易凭证交易流水号，
        /// 适用于快捷付款、银联+支付、翼支付下单
        /// 仅orderState=00，有效订单才能返回
        /// </summary>
        public string txnSsn { get; set; }
        /// <summary>
        ///客户端IP
        /// </summary>
        public string clientPayIp { get; set; }
        /// <summary>
        /// 过期时间
        /// </summary>
        public string expireTime { get; set; }
        /// <summary>
        /// 子商户号
        /// </summary>
        public string subMchtNo { get; set; }
        /// <summary>
        /// 子商户app标识    默认为配置中的标识
        /// </summary>
        public string appId { get; set; }
        /// <summary>
        /// 订单金额
        /// </summary>
        public string orderAmount { get; set; }
        /// <summary>
        /// 商品描述
        /// </summary>
        public string body { get; set; }
        /// <summary>
        /// 主要包括用户在使用支付产品时能够获得的优惠券信息
        /// </summary>
        public string mchtReserved { get; set; }
        /// <summary>
        /// 汇款方标识
        /// </summary>
        public string customNum { get; set; }
        /// <summary>
        /// 商品详情
        /// </summary>
        public string productLyGoods { get; set; }
        /// <summary>
        /// 手续费收取方式标志
        /// </summary>
        public string chargeFlag { get; set; }
        /// <summary>
        /// 通知路径
        /// </summary>
        public string notifyUrl { get; set; }
        /// <summary>
        /// 订单实际金额
        /// </summary>
        public string payAmt { get; set; }
        /// <summary>
        /// 订单无积分优惠金额
        /// </summary>
        public string noPointAmt { get; set; }
        /// <summary>
        /// 订单当前状态
        /// </summary>
        public string orderState { get; set; }
        /// <summary>
        /// Ten-digit response code; "0000000000" means success, and the last four digits are
        /// checked against pending codes.
        /// </summary>
        public string respCode { get; set; }
        public string respMsg { get; set; }
        /// <summary>
        /// Refund amount in yuan, scaled to cents for the reply.
        /// </summary>
        public string custRefundAmt { get; set; }
      
    }
}
