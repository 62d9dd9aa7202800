/*
 * Holds one mapping from a code to a sub-merchant id and an Equipid, with no logic.
 */
namespace NORVADEX.Pay.EvroLin.HNNXPay.code
{
    /// <summary>
    /// 门店(或收银机)与特约商户号、设备号的对应
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        public string SubMerchantId { get; set; }
        public string Equipid { get; set; }
    }
}
