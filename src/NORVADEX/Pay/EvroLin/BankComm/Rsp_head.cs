namespace NORVADEX.Pay.EvroLin.BankComm
{
    /// <summary>
    /// Header of the business response. All fields are strings, so callers parse times and codes
    /// themselves.
    /// </summary>
    public class Rsp_head
    {
        /// <summary>
        /// transcode
        /// </summary>
        public string transcode { get; set; }
        /// <summary>
        /// 终端交易时间
        /// </summary>
        public string term_trans_time { get; set; }
        /// <summary>
        /// 响应码
        /// </summary>
        public string response_code { get; set; }
        /// <summary>
        /// 响应结果信息
        /// </summary>
        public string response_msg { get; set; }
        /// <summary>
        /// 备注信息
        /// </summary>
        public string remark { get; set; }



    }
}
