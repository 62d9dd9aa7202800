namespace NORVADEX.Pay.EvroLin.JHPay.Model
{
    public class ReqQueryBody : BaseData
    {
        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string IsvOrgId { get; set; }
        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string MerchantId { get; set; }
        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.ME)]
        public string OutTradeNo { get; set; }
    }
}
