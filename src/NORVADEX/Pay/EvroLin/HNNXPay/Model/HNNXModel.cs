using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.HNNXPay.Model
{
    /// <summary>
    /// 网关请求报文: header 为公共头(含签名 sign), body 为业务参数 JSON
    /// </summary>
    public class NXRequestModel
    {
        public Dictionary<string, string> header { get; set; }
        public string body { get; set; }
    }

    /// <summary>
    /// 网关应答: code 为 000000 时受理成功, payload 为业务结果 JSON 串
    /// </summary>
    public class PayResponse
    {
        public string code { get; set; }
        public string message { get; set; }
        public string payload { get; set; }
    }
}
