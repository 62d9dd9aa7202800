namespace PayBLL.SOLVEFEN.Model
{
    /// <summary>
    /// 冲正响应参数
    /// </summary>
    public class ReverseResponse : BaseResponse
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 商户冲正流水号
        /// </summary>
        public string out_reverse_no { get; set; }

        /// <summary>
        /// 实际冲正金额（目前等额冲正）
        /// </summary>
        public string reverse_fee { get; set; }

        /// <summary>
        /// 交易类型
        /// 10-扫码支付收款
        /// 11-扫码支付撤销
        /// 12-扫码支付退款
        /// 20-小额免密收款
        /// 30-批量付款交易
        /// </summary>
        public string trade_type { get; set; }

        /// <summary>
        /// 系统参考号
        /// </summary>
        public string rrn { get; set; }

        /// <summary>
        /// 调单标志
        /// 1.可再次发起冲正。
        /// 2.该交易可发起撤销交易，该参数只表示具备发起撤销可能，请勿作为判断冲正成功的依据，冲正是否成功由返回码决定。
        /// 3.商户发起冲正，如果是未知交易需要人工去做主机检查。 
        /// </summary>
        public string recall { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }
}
