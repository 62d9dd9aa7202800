namespace NORVADEX.Pay.EvroLin.PolymerizationPay.Model
{
    /// <summary>
    /// Holds the result of a QR-code payment. Every field, amounts included, is a string, so
    /// callers must parse the amounts before doing arithmetic.
    /// </summary>
    public class scanQrPay
    {
        /// <summary>
        /// 聚合商户号
        /// </summary>
        public string merCode { get; set; }

        /// <summary>
        /// 机构号
        /// </summary>
        public string braCode { get; set; }

        /// <summary>
        /// 终端号
        /// </summary>
        public string terminalCode { get; set; }

        /// <summary>
        /// 平台订单号
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 渠道交易单号 
        /// </summary>
        public string chnlTrxId { get; set; }

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string merOrderNo { get; set; }

        /// <summary>
        /// 第3方渠道订单
        /// </summary>
        public string fourthOrderNo { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string orderStatus { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        public string orderType { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string errMsg { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string payTypeCode { get; set; }

        /// <summary>
        /// 支付类型 
        /// </summary>
        public string payTypeName { get; set; }

        /// <summary>
        /// 支付时间
        /// </summary>
        public string payTime { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string randomStr { get; set; }

        /// <summary>
        /// 支付金额
        /// </summary>
        public string amount { get; set; }

        /// <summary>
        /// 折扣金额
        /// </summary>
        public string discountAmount { get; set; }

        /// <summary>
        /// 实收金额 
        /// </summary>
        public string actualAmount { get; set; }

        /// <summary>
        /// 商户优惠金额
        /// </summary>
        public string merDiscountAmount { get; set; }

        /// <summary>
        /// 支付手续费
        /// </summary>
        public string fee { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }

}
