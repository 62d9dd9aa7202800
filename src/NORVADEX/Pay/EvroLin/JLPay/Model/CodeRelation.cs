using System.Web;

namespace NORVADEX.Pay.EvroLin.JLPay.Model
{
    /// <summary>
    /// Links one WeChat or Alipay code to the org_code, mch_id and term_no it is paid through.
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 微信支付宝码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 机构号
        /// </summary>
        public string org_code { get; set; }
        /// <summary>
        /// 商户编号
        /// </summary>
        public string mch_id { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string term_no { get; set; }
    }
}
