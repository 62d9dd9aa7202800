/*
 * Plain data shapes for the payment gateway's JSON messages. CodeRelation ties a store or till
 * code to its own merchant, terminal, auth code and GPS. JSONBody is the outer message, and its
 * encrypted data member carries a serialized Data that wraps one TransData. Requests fill only
 * some JSONBody members and are serialized with nulls ignored, while responses fill the ret*,
 * traceNo, key and validDate members.
 */
namespace NORVADEX.Pay.EvroLin.CCBQYFSDK.Model
{
    /// <summary>
    /// 门店/收银机与建行商户对应关系
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 门店号或收银机号
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Merchant, terminal, auth code and GPS below replace the top-level config values together
        /// once this entry is chosen.
        /// </summary>
        public string MchtNo { get; set; }
        public string TermNo { get; set; }
        public string AuthCode { get; set; }
        public string GPS { get; set; }
    }

    /// <summary>
    /// 报文（请求与应答共用，空值不序列化）
    /// </summary>
    public class JSONBody
    {
        /// <summary>
        /// 交易码
        /// </summary>
        public string txnCode { get; set; }
        public string apiVer { get; set; }
        public string mchtNo { get; set; }
        public string termNo { get; set; }
        /// <summary>
        /// 毫秒时间戳
        /// </summary>
        public long timeStamp { get; set; }
        /// <summary>
        /// 加密后的业务数据
        /// </summary>
        public string data { get; set; }
        /// <summary>
        /// Signature over the decimal timeStamp followed by the data cipher, made with the session
        /// key.
        /// </summary>
        public string sign { get; set; }
        public string authCode { get; set; }
        public string publicKey { get; set; }
        /// <summary>
        /// 应答：加密的工作密钥
        /// </summary>
        public string key { get; set; }
        /// <summary>
        /// 应答：密钥有效期
        /// </summary>
        public string validDate { get; set; }
        public string retCode { get; set; }
        public string retErrCode { get; set; }
        public string retErrMsg { get; set; }
        public string traceNo { get; set; }
    }

    /// <summary>
    /// 业务数据
    /// </summary>
    public class Data
    {
        public string gps { get; set; }
        public TransData transData { get; set; }
    }

    /// <summary>
    /// 交易数据
    /// </summary>
    public class TransData
    {
        /// <summary>
        /// Scanned payment code; only a charge sets it, so it is absent from the other payloads.
        /// </summary>
        public string qrCode { get; set; }
        public string orderNo { get; set; }
        /// <summary>
        /// 金额（元）
        /// </summary>
        public string amt { get; set; }
        /// <summary>
        /// 退款单号
        /// </summary>
        public string numberId { get; set; }
        /// <summary>
        /// Bank reference, used as pay_nd when traceNo is blank.
        /// </summary>
        public string refNo { get; set; }
        public string statusCode { get; set; }
        public string transType { get; set; }
    }
}
