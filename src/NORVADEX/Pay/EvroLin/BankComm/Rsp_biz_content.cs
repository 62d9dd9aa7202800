namespace NORVADEX.Pay.EvroLin.BankComm
{
    /// <summary>
    /// biz_state codes are two-character strings, so "00" and "0" differ. rsp_head and rsp_body
    /// stay null until set.
    /// </summary>
    public class Rsp_biz_content
    {
        /// <summary>
        /// 业务状态 
        /// 00- 处理中 
        /// 11- 正常 
        /// 22- 退款 
        /// 33- 交易不存在 
        /// 44- 交易异常 
        /// </summary>
        public string biz_state { get; set; }
        /// <summary>
        /// 响应码
        /// </summary>
        public string rsp_code { get; set; }
        /// <summary>
        /// 响应结果描述
        /// </summary>
        public string rsp_msg { get; set; }
        /// <summary>
        /// 业务响应头
        /// </summary>
        public Rsp_head rsp_head { get; set; }
        /// <summary>
        /// 业务响应体
        /// </summary>
        public Rsp_body rsp_body { get; set; }



    }
}
