using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.NXPay.code
{
    /// <summary>
    /// 网关请求报文: header 为公共头(appId、requestId、fmKey、signData 等), body 为业务报文(加密前为 JSON, 加密后为密文)
    /// </summary>
    public class NXRequestModel
    {
        public Dictionary<string, object> header { get; set; }
        public string body { get; set; }
    }

    /// <summary>
    /// 机构号与商户号对应(配置 mchtNolst)
    /// </summary>
    public class ParamConfig
    {
        public string OrgID { get; set; }
        public string mchtNo { get; set; }
    }

    /// <summary>
    /// 交易查询应答(解密后的 body)
    /// </summary>
    public class QueryResult
    {
        /// <summary>
        /// 应答码, 0000000000 成功
        /// </summary>
        public string respCode { get; set; }
        public string respMsg { get; set; }
        /// <summary>
        /// 订单状态, 00 成功, 10/11/12/13 处理中
        /// </summary>
        public string orderState { get; set; }
        /// <summary>
        /// 交易金额(元)
        /// </summary>
        public string txnAmt { get; set; }
    }
}
