namespace NORVADEX.Pay.EvroLin.BankComm
{
    /// <summary>
    /// Top-level response. sign sits beside rsp_biz_content, not inside it.
    /// </summary>
    public class BankReponse
    {

        /// <summary>
        /// 业务响应内容
        /// </summary>
        public Rsp_biz_content rsp_biz_content { get; set; }

        /// <summary>
        /// 报文签名值
        /// </summary>
        public string sign { get; set; }


    }
}
