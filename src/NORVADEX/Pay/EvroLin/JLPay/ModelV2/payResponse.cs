namespace NORVADEX.Pay.EvroLin.JLPay.ModelV2
{
   /// <summary>
   /// Payment reply in the new API form. code and msg describe the call, and the order itself is
   /// inside data, which must be checked for null before use.
   /// </summary>
   public class payResponse
    {
        /// <summary>
        /// 业务码
        /// </summary>
        public string code
        {
            get;
            set;
        }

        /// <summary>
        /// 返回描述
        /// </summary>
        public string msg
        {
            get;
            set;
        }

        /// <summary>
        /// 返回的订单数据
        /// </summary>
        public payResponseModel data
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Amounts stay strings. amount, amountPaid and discountAmount are separate fields, and none is
    /// computed from the others here.
    /// </summary>
    public class payResponseModel
    {

        /// <summary>
        /// 商户编码
        /// </summary>
        public string mchCode
        {
            get;
            set;
        }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string stoCode
        {
            get;
            set;
        }

        /// <summary>
        /// 系统订单号
        /// </summary>
        public string orderNo
        {
            get;
            set;
        }

     
        /// <summary>
        /// HIS订单号
        /// </summary>
        public string hisOrderNo { get; set; }
        /// <summary>
        /// 支付方式 1:扫描,2:刷卡
        /// </summary>
        public string payType
        {
            get;
            set;
        }

        /// <summary>
        /// 支付:0
        /// 退款:3
        /// </summary>
        public string orderType
        {
            get;
            set;
        }
        /// <summary>
        /// 卡号加密
        /// </summary>
        public string card { get; set; }
        /// <summary>
        /// 实付金额
        /// </summary>
        public string amountPaid { get; set; }
        /// <summary>
        /// 消费金额 
        /// </summary>
        public string amount
        {
            get;
            set;
        }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public string discountAmount { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string equipmentCode
        {
            // The times use a space between date and time ("yyyy-MM-dd HH:mm:ss"), unlike the
            // hyphen in the Model types.
            get;
            set;
        }
        /// <summary>
        /// 开始时间
        /// yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string transStTime
        {
            get;
            set;
        }

        /// <summary>
        /// 结束时间
        /// yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string transEnTime
        {
            get;
            set;
        }

        /// <summary>
        /// 收款业务类型1001:微信扫码,微信条码2001:支付宝扫码,支付宝条码
        /// </summary>
        public string tradeType
        {
            // Trade codes here are "1001" and "2001", not the "1000" and "2000" pay_type codes of
            // the Model types.
            get;
            set;
        }


        /// <summary>
        /// SUCCESS: 成功,FAIL: 失败, REVOKED: 已经撤销,  USERPAYING:用户输入密码验证中,ACCEPT:已接收订单, PAY_CANCEL：取消支付
        /// </summary>
        public string status
        {
            // These status words differ from the Model types: FAIL instead of FAILED and REVOKED
            // instead of CANCELED, so status checks cannot be shared between the two forms.
            get;
            set;
        }
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// 第三方平台单号
        /// </summary>
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 交易渠道单号
        /// </summary>
        public string chnTransactionId
        {
            get;
            set;
        }
    }
}
