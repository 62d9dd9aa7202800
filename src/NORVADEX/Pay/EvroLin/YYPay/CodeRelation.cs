/*
 * One entry of the JSON CodeRelation list; the entry whose Code matches the store supplies its
 * merchant settings.
 */
namespace NORVADEX.Pay.EvroLin.YYPay
{
    /// <summary>
    /// 多门店关系：门店编码对应的商户号与登录账号
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Replaces the configured custId, and CustLogin replaces custLogin, when Code equals the
        /// store code exactly.
        /// </summary>
        public string CustId { get; set; }
        public string CustLogin { get; set; }
    }
}
