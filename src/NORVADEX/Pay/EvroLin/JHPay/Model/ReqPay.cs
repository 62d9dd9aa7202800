namespace NORVADEX.Pay.EvroLin.JHPay.Model
{
    public class ReqPayBody : BaseData
    {
        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string AuthCode { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.ME)]
        public string OutTradeNo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string Body { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string GoodsTag { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string GoodsDetail { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public int TotalAmount { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string MerchantId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string IsvOrgId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string ChannelType { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string OperatorId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string StoreId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string DeviceId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string DeviceCreateIp { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string ExpireExpress { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string SettleType { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string Attach { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string PayLimit { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public int DiscountableAmount { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public int UndiscountableAmount { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string AlipayStoreId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string SysServiceProviderId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string CheckLaterNm { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string SubAppId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string SpecifySubMerchId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string ChannelId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string SubMerchId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public string Currency { get; set; } = "CNY";
    }

    public class ReqPay
    {
        public PostDataHead Head { get; set; }
        public ReqPayBody Body { get; set; }

    }
}
