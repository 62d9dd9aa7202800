/*
 * Holds one store's merchant settings; the payment client deserializes a JSON list of these and
 * uses the entry whose Code matches the store.
 */
namespace NORVADEX.Pay.EvroLin.PINGAN
{
    /// <summary>
    /// 存储单个门店号下的平安银行商户配置数据
    /// </summary>
    public class PNCodeRelation
    {
        public string Code { get; set; }
        //商户号
        public string merchantId { get; set; }
        //终端号
        public string terminalId { get; set; }
        //私钥
        public string priKey { get; set; }
        //公钥
        public string pubKey { get; set; }
        //cert_id
        public string certId { get; set; }
    }
}
