namespace NORVADEX.Pay.EvroLin.HZPay.Model
{
    public class queryResponse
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


        /// <summary>
        /// 原交易杭行系统流水号
        /// </summary>
        public string origRespTxnSsn { get; set; }

        /// <summary>
        /// 原交易时间
        /// </summary>
        public string origRespTxnTime { get; set; }

        /// <summary>
        /// 原交易清算时间
        /// </summary>
        public string origSettleTime { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string orderStat { get; set; }

        /// <summary>
        /// 交易类型 1006-微信 1007-支付宝 1027-云闪付
        /// </summary>
        public string txnType { get; set; }

        /// <summary>
        /// 原交易清算金额，无清算则为0
        /// </summary>
        public string origSettleAmt { get; set; }

        /// <summary>
        /// 原交易时间
        /// </summary>
        public string txnOrderTime { get; set; }

        /// <summary>
        /// 原交易清算币种
        /// </summary>
        public string origSettleCcyType { get; set; }

        /// <summary>
        /// 原交易清算日期
        /// </summary>
        public string origSettleDate { get; set; }

        /// <summary>
        /// 原交易订单号
        /// </summary>
        public string origTxnOrderId { get; set; }

        /// <summary>
        /// 原交易应答码描述
        /// </summary>
        public string origRespMsg { get; set; }

        /// <summary>
        /// 原交易时间
        /// </summary>
        public string origTxnOrderTime { get; set; }

        /// <summary>
        /// 业务数据 json
        /// </summary>
        public string respData { get; set; }

        /// <summary>
        /// 原交易应答码
        /// </summary>
        public string origRespCode { get; set; }

        /// <summary>
        /// 原交易金额
        /// </summary>
        public string origTxnAmt { get; set; }

    }
}
