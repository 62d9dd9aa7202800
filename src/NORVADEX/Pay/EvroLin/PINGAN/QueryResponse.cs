namespace NORVADEX.Pay.EvroLin.PINGAN
{
    /// <summary>
    /// 查询响应
    /// </summary>
    public class QueryResponse:BaseResponse
    {
        /// <summary>
        /// 交易金额 原消费交易金额,单位为分
        /// </summary>
        public string sAmtTrans { get; set; }
        /// <summary>
        /// 原交易状态 支付平台查询返回状态
        ///AL：交易成功
        ///TX 交易失败
        ///YE 交易处理中
        /// </summary>
        public string sOrgTransState { get; set; }
        /// <summary>
        /// 原交易状态描述，应答码描述 支付平台查询返回描述
        /// </summary>
        public string sOrgTransStateMsg { get; set; }
        /// <summary>
        /// 原检索参考号 支付平台返回，微信交易状态中文描述
        /// </summary>
        public string sOrgRetrivlRefNum { get; set; }
        /// <summary>
        /// 交易媒介 支付平台返回 微信返回02
        /// </summary>
        public string sTransMedia { get; set; }
        /// <summary>
        /// 原渠道订单号 支付平台返回 微信支付单号
        /// </summary>
        public string sOrigChnOrderNo { get; set; }
    }
}
