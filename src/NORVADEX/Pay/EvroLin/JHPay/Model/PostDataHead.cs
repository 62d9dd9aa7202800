using NORVADEX.Pay.EvroLin.JHPay.Util;
using System;

namespace NORVADEX.Pay.EvroLin.JHPay.Model
{
    public class PostDataHead : BaseData
    {
        [DataAttribute(Head = true, Body = false, Necessary = NecessaryEnum.ME)]
        public string Appid { get; set; }

        [DataAttribute(Head = true, Body = false, Necessary = NecessaryEnum.ME)]
        public string Function { get; set; }

        [DataAttribute(Head = true, Body = false, Necessary = NecessaryEnum.M)]
        public string ReqTime { get; set; }

        [DataAttribute(Head = true, Body = false, Necessary = NecessaryEnum.OE)]
        public string Reserve { get; set; }

        [DataAttribute(Head = true, Body = false, Necessary = NecessaryEnum.ME)]
        public string Version { get; set; } = "1.0.0";

        [DataAttribute(Head = true, Body = false, Necessary = NecessaryEnum.O)]
        public string ReqTimeZone { get; set; } = "UTC+8";

        [DataAttribute(Head = true, Body = false, Necessary = NecessaryEnum.ME)]
        public string ReqMsgId { get; set; } = Guid.NewGuid().ToString();

        [DataAttribute(Head = true, Body = false, Necessary = NecessaryEnum.ME)]
        public string InputCharset { get; set; } = "UTF-8";

        [DataAttribute(Head = true, Body = false, Necessary = NecessaryEnum.O)]
        public string SignType { get; set; } = "RSA";
    }
}
