namespace NORVADEX.Pay.EvroLin.PAYCOOPLUS.Model
{
    /// <summary>
    /// 门店与商户号对应: Code 为门店号
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        public string MerchantNo { get; set; }
    }
}
