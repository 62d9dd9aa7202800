namespace NORVADEX.Pay.EvroLin.Platform
{
    /// <summary>
    /// Payment reply. It has the same fields as QueryRetInfo minus the original-trace fields,
    /// state, flag, Alipay and WeChat payer info and remarks.
    /// </summary>
    public class PayInfo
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
        /// 金额
        /// </summary>
        public decimal txnAMT
        {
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
        /// 银联支付人信息，户号，加密传输
        /// </summary>
        public string payerInfoCUPS
        {
            // Described as encrypted in transfer. The value is stored as received, and nothing
            // here decrypts it.
            get;
            set;
        }
    }
}
