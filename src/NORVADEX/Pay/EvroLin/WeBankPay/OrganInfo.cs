/*
 * Holds two string values, Organ and subMer, with no behaviour.
 */
namespace NORVADEX.Pay.EvroLin.WeBankPay
{
    /// <summary>
    /// 机构对应的子商户
    /// </summary>
    public class OrganInfo
    {
        public string Organ { get; set; }
        public string subMer { get; set; }
    }
}
