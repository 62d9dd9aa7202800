namespace NORVADEX.Pay.EvroLin.JXNSH.Model
{
    /// <summary>
    /// errcode 0 means data holds AES ciphertext for a DataRoot, decrypted with open_key. For any
    /// other errcode only msg is read. 8002 is retried while polling.
    /// </summary>
    public class PayResponse
    {
        public int errcode { get; set; }
        public string msg { get; set; }
        public string data { get; set; }
    }
    /// <summary>
    /// Every field is kept as a string, and trade_amount is copied unparsed into the XML. status is
    /// "1" for success and "2"/"9" for pending. Other values count as failure.
    /// </summary>
    public class DataRoot
    {
        /// <summary>
        /// 交易号
        /// </summary>
        public string original_ord_no { get; set; }
        /// <summary>
        /// 收银订单号
        /// </summary>
        public string ord_no { get; set; }
        /// <summary>
        /// 订单类型
        /// </summary>
        public string ord_type { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string ord_mct_id { get; set; }
        /// <summary>
        /// 门店号
        /// </summary>
        public string ord_shop_id { get; set; }
        /// <summary>
        /// 币种
        /// </summary>
        public string ord_currency { get; set; }
        /// <summary>
        /// 分类
        /// </summary>
        public string currency_sign { get; set; }
        /// <summary>
        /// 标识
        /// </summary>
        public string pmt_tag { get; set; }
        /// <summary>
        /// 标识名称
        /// </summary>
        public string pmt_name { get; set; }
        /// <summary>
        /// 对账类型
        /// </summary>
        public string trade_type { get; set; }
        /// <summary>
        /// 账户流水号
        /// </summary>
        public string trade_no { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public string trade_amount { get; set; }
        /// <summary>
        /// 二维码串
        /// </summary>
        public string trade_qrcode { get; set; }
        /// <summary>
        /// 交易账户
        /// </summary>
        public string trade_account { get; set; }
        /// <summary>
        /// 响应数据
        /// </summary>
        public string trade_result { get; set; }
        /// <summary>
        /// 交易时间
        /// </summary>
        public string trade_pay_time { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public string trade_discout_amount { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 外部订单号
        /// </summary>
        public string out_no { get; set; }
    }

    public class Data
    {
        public string orderNum { get; set; }
        public string refundRequestNum { get; set; }
        public string bankRequestNum { get; set; }
        public string refundAmount { get; set; }
        public string errorCode { get; set; }
        public string errorMsg { get; set; }
    }
}
