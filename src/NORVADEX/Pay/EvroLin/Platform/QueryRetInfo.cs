namespace NORVADEX.Pay.EvroLin.Platform
{
    /// <summary>
    /// Order query reply, covering the original request trace, transaction state and payer details
    /// split by channel.
    /// </summary>
    public class QueryRetInfo
    {
        /// <summary>
        /// 响应码
        /// </summary>
        public string respCd
        {
            get;
            set;
        }

        /// <summary>
        /// 响应说明
        /// </summary>
        public string respDesc
        {
            get;
            set;
        }

        /// <summary>
        /// 商户代码
        /// </summary>
        public string mchtNo
        {
            get;
            set;
        }

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string orderNo
        {
            get;
            set;
        }

        /// <summary>
        /// 订单创建时间
        /// </summary>
        public string orderTime
        {
            get;
            set;
        }

        /// <summary>
        /// 原交易请求流水号
        /// </summary>
        public string orgReqTraceID
        {
            get;
            set;
        }

        /// <summary>
        /// 原交易请求日期
        /// </summary>
        public string orgReqDate
        {
            get;
            set;
        }

        /// <summary>
        /// 交易状态
        /// </summary>
        public string txnSta
        {
            get;
            set;
        }

        /// <summary>
        /// 标志位  （1:现金支付   2:退货     3:返销）
        /// </summary>
        public string txnFlag
        {
            // String codes: "1" cash payment, "2" return, "3" reversal.
            get;
            set;
        }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal txnAMT
        {
            // Held as decimal, while RtnCommParam keeps its amount as a string.
            get;
            set;
        }

        /// <summary>
        /// 货币代码
        /// </summary>
        public string currencyCode
        {
            get;
            set;
        }

        /// <summary>
        /// 清算日期
        /// </summary>
        public string settDate
        {
            // A string here, unlike the decimal settDate in ReturnInfo.
            get;
            set;
        }

        /// <summary>
        /// 返回数据
        /// </summary>
        public string rspOrderData
        {
            get;
            set;
        }

        /// <summary>
        /// 外部支付类型
        /// </summary>
        public string extPayType
        {
            get;
            set;
        }

        /// <summary>
        /// 银联支付人信息
        /// </summary>
        public string payerInfoCUPS
        {
            // Payer details are kept per channel: UnionPay, Alipay and WeChat each have their own
            // field.
            get;
            set;
        }

        /// <summary>
        /// 支付宝支付人信息
        /// </summary>
        public string payerInfoAlipay
        {
            get;
            set;
        }

        /// <summary>
        /// 微信支付人信息
        /// </summary>
        public string payerInfoWechat
        {
            get;
            set;
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string remarks
        {
            get;
            set;
        }
    }
}
