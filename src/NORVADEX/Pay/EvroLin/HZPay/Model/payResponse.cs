namespace NORVADEX.Pay.EvroLin.HZPay.Model
{
    public class payResponse
    {
        /// <summary>
        /// 返回码
        /// </summary>
        public string respCode { get; set; }
        /// <summary>
        /// 返回码描述
        /// </summary>
        public string respMsg { get; set; }

        /// <summary>
        /// 杭行订单号 反查请求的订单号
        /// </summary>
        public string txnOrderId { get; set; }

        /// <summary>
        /// 杭行系统交易流水号
        /// </summary>
        public string respTxnSsn { get; set; }

        /// <summary>
        /// 杭行系统交易时间 交易成功后，可以使用本域+txnOrderId唯一标识一笔交易，也可以查询原交易结果
        /// </summary>
        public string respTxnTime { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string signAture { get; set; }
    }
}
