using System;

namespace NORVADEX.Pay.EvroLin.Liantuofu.Model
{
    /// <summary>
    /// Amounts are decimal, so a missing or empty amount in the source cannot stay empty; it takes
    /// the default 0 or fails to convert, and an empty discountAmount reads as 0.
    /// </summary>
    public class QueryPay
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
        /// 支付类型 WxPay wx联拓pos    AliPay 联拓支付宝  (必选)
        /// </summary>
        public string payType { get; set; }
        /// <summary>
        /// 订单状态SUCCESS成功  FAIL失败  PAYING支付中(必选)
        /// </summary>
        public string orderStatus { get; set; }
        /// <summary>
        /// totalAmount String  是   总金额                      单位分，为订单中的总金额
        /// </summary>
        public decimal totalAmount { get; set; }
        /// <summary>
        /// receiptAmount String  是   实收金额                    单位分,实收金额
        /// </summary>
        public decimal receiptAmount { get; set; }
        /// <summary>
        /// discountAmount    String  是  折扣金额               不计入实收金额的折扣金额，可为空
        /// </summary>
        public decimal discountAmount { get; set; }
        /// <summary>
        /// unDiscountableAmount  不可打折金额
        /// </summary>
        public decimal unDiscountableAmount { get; set; }
        /// <summary>
        /// feeAnount  String  是  手续费		                 单位分，手续费金额
        /// </summary>
        public decimal feeAmount { get; set; }
        /// <summary>
        /// settleAmount  String  是 结算金额	             单位分，结算金额
        /// </summary>
        public decimal settleAmount { get; set; }
        /// <summary>
        /// payTime String  是    支付完成时间                    格式：yyyyMMddHHmmss
        /// </summary>
        public string payTime { get; set; }
        /// <summary>
        /// orderRemark String  否    订单备注
        /// </summary>
        public string orderRemark { get; set; }

        /// <summary>
        /// Unlike PaySuccess, this result also carries merchantCode.
        /// </summary>
        public string merchantCode { get; set; }

        public string merchantName { get; set; }

        /// <summary>
        /// code and msg report the call's outcome; orderStatus above reports the order's state, so
        /// check both.
        /// </summary>
        public string code { get; set; }

        public string msg { get; set; }

        public string random { get; set; }

        /// <summary>
        /// sign and random are kept as received; nothing in this class checks them.
        /// </summary>
        public string sign { get; set; }



    }
}
