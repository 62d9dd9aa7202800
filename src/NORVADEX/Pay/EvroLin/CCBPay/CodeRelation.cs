namespace NORVADEX.Pay.EvroLin.CCBPay
{
    /// <summary>
    /// Per-branch merchant settings, matched by branch code.
    /// </summary>
    public class CodeRelation
    {
        public CodeRelation() { }
        /// <summary>
        /// 机构号
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        public string POSID { get; set; }

        /// <summary>
        /// 商户公钥
        /// </summary>
        public string KEY { get; set; }

        /// <summary>
        /// 商户私钥
        /// </summary>
        public string SBKEY { get; set; }
    }
}
