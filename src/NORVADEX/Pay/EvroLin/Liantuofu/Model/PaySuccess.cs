namespace NORVADEX.Pay.EvroLin.Liantuofu.Model
{
    /// <summary>
    /// Every amount here is a string, while QueryPay holds the same amounts as decimal; code
    /// copying values between them must parse the strings.
    /// </summary>
    public class PaySuccess
    {
        /// <summary>
        /// outTradeNo String 是  商户系统订单号 由商户生成的商户系统唯一订单号,该订单号在商户系统此次支付的订单中，待支付成功后通知返回
        /// </summary>
        public string outTradeNo { get; set; }
        /// <summary>
        /// transactionId   String  是   联拓支付交易号    联拓支付生成的订单号，由联拓富返回
        /// </summary>
        public string transactionId { get; set; }
        /// <summary>
        /// outTransactionId   String  是   第三方支付订单号   第三方支付每次支付产生的订单号，交易成功后回传
        /// </summary>
        public string outTransactionId { get; set; }
        /// <summary>
        /// buyerId String  否   买家ID
        /// </summary>
        public string buyerId { get; set; }
        /// <summary>
        /// 支付类型 WX微信  ALIPAY支付宝  (必选)
        /// </summary>
        public string payType { get; set; }
        /// <summary>
        /// 订单状态SUCCESS成功  FAIL失败  PAYING支付中(必选)
        /// </summary>
        public string orderStatus { get; set; }
        /// <summary>
        /// totalAmount String  是   总金额                      单位分，为订单中的总金额
        /// </summary>
        public string totalAmount { get; set; }
        /// <summary>
        /// receiptAmount String  是   实收金额                    单位分,实收金额
        /// </summary>
        public string receiptAmount { get; set; }
        /// <summary>
        /// discountAmount    String  是  折扣金额               不计入实收金额的折扣金额，可为空
        /// </summary>
        public string discountAmount { get; set; }
        /// <summary>
        /// feeAnount  String  是  手续费		                 单位分，手续费金额
        /// </summary>
        public string feeAmount { get; set; }
        /// <summary>
        /// settleAmount  String  是 结算金额	             单位分，结算金额
        /// </summary>
        public string settleAmount { get; set; }
        /// <summary>
        /// payTime String  是    支付完成时间                    格式：yyyyMMddHHmmss
        /// </summary>
        public string payTime { get; set; }
        /// <summary>
        /// orderRemark String  否    订单备注
        /// </summary>
        public string orderRemark { get; set; }
        /// <summary>
        /// merchantName String  是   联拓支付的商户名称         联拓支付的商户名称     
        /// </summary>
        public string merchantName { get; set; }
        /// <summary>
        /// code    String  是               返回码                    详见【新接口文档-付款码支付-返回码定义】(必填)
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// msg  String  是   返回码描述    返回码的描述信息         详见【新接口文档-付款码支付-返回码定义】(必填)
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// random    String  是    随机数         RSA公钥加密后的随机数字符串
        /// </summary>
        public string random { get; set; }
        /// <summary>
        /// RSA公钥加密后的第三方商户密钥signKey，格式：encryptKey=${sgin(signKey+“#”+time)}&time=${time}
        /// </summary>
        public string sign { get; set; }
    }
}
