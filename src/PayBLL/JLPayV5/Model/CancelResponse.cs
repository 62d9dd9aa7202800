namespace PayBLL.JLPayV5.Model
{
    /// <summary>
    /// 撤销响应
    /// </summary>
    public class CancelResponse : IJlpayResponse
    {
        /// <summary>响应码，为"00"则表示关键必填字段返回正常</summary>
        public string ret_code { get; set; }

        /// <summary>响应描述</summary>
        public string ret_msg { get; set; }

        /// <summary>撤销交易状态，0: 成功 1：退款中 2：失败 3：退款异常，以此字段为准进入相应的处理流程</summary>
        public string status { get; set; }

        /// <summary>商户号</summary>
        public string mch_id { get; set; }

        /// <summary>交易流水号</summary>
        public string transaction_id { get; set; }

        /// <summary>商户订单号</summary>
        public string out_trade_no { get; set; }

        /// <summary>原商户订单号</summary>
        public string ori_out_trade_no { get; set; }

        /// <summary>原微信侧订单号</summary>
        public string ori_transaction_id { get; set; }

        /// <summary>原交易时间，格式：yyyyMMddHHmmss</summary>
        public string order_time { get; set; }

        /// <summary>交易类型</summary>
        public string pay_type { get; set; }

        /// <summary>撤销金额</summary>
        public string total_fee { get; set; }

        /// <summary>交易发生时间，格式：yyyyMMddHHmmss</summary>
        public string trans_time { get; set; }
    }
}
