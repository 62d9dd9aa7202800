using System;

namespace NORVADEX.Pay.EvroLin.JHPay.Model
{
    public class ResPayBody
    {
        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.M)]
        public PespInfos RespInfo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.ME)]
        public string OutTradeNo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.C)]
        public string OrderNo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.C)]
        public string ChannelType { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.C)]
        public int TotalAmount { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.C)]
        public string MerchantId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.C)]
        public string IsvOrgId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string Attach { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.C)]
        public DateTime GmtPayment { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.C)]
        public string BankType { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.C)]
        public string PayChannelOrderNo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.C)]
        public string MerchantOrderNo { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string SubAppId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public decimal CouponFee { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string IsSubscribe { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string OpenId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string SubOpenId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string BuyerLogonId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string BuyerUserId { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public string Credit { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public int ReceiptAmount { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public decimal BuyerPayAmount { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.O)]
        public decimal InvoiceAmount { get; set; }

        [DataAttribute(Head = false, Body = true, Necessary = NecessaryEnum.C)]
        public string Currency { get; set; } = "CNY";
    }
}
