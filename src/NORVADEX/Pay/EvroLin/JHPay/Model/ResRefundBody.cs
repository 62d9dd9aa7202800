namespace NORVADEX.Pay.EvroLin.JHPay.Model
{
    public class ResRefundBody
    {
        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public PespInfos RespInfo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string IsvOrgId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string MerchantId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.ME)]
        public string OutTradeNo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.ME)]
        public string OutRefundNo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.C)]
        public string RefundOrderNo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.CE)]
        public int RefundAmount { get; set; }
    }
}
