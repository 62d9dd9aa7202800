namespace NORVADEX.Pay.EvroLin.JLPay.ModelV2
{
    /// <summary>
    /// Compared with the Model version, org_code is dropped and braCode and PosID are added. Code
    /// and term_no keep their meaning.
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 微信支付宝码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 商户编号
        /// </summary>
        public string mch_id { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string term_no { get; set; }
        /// <summary>
        /// 医药机构编码
        /// </summary>
        public string braCode { get; set; }
        /// <summary>
        /// 支付宝码前四位
        /// </summary>
        public string PosID { get; set; }
    }
}
