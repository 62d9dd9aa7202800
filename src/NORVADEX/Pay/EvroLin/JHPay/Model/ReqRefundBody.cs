namespace NORVADEX.Pay.EvroLin.JHPay.Model
{
    public class ReqRefundBody : BaseData
    {
        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.ME)]
        public string OutTradeNo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string MerchantId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string IsvOrgId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string OutRefundNo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public int RefundAmount { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string RefundReason { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string OperatorId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string DeviceId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string DeviceCreateIp { get; set; }
    }
}
