/*
 * Holds a code together with the term_no, merchant_no and appId values linked to it.
 */
namespace NORVADEX.Pay.EvroLin.NORRIVELPay.Model
{
    public class CodeRelation
    {
        /// <summary>
        /// 条码编号
        /// </summary>
        public string Code { get; set; }
        public string term_no { get; set; }
        public string merchant_no { get; set; }
        public string appId { get; set; }
    } 
}
