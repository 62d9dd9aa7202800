/*
 * Turns request models into the string dictionary that Submit signs and posts, and maps the JSON
 * reply. The base class seeds the protocol constants and shared merchant fields. Each subclass
 * sets its busicd in its constructor and adds its own keys in Fill, and ToDictionary then drops
 * null or empty values so they are neither signed nor sent. PayResponse reads the reply and
 * classifies it by respcd.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NORVADEX.Pay.EvroLin.JPY
{
    /// <summary>
    /// 请求公共字段; ToDictionary 给出参与签名和发送的参数(空值不发送)
    /// </summary>
    public abstract class JPYRequest
    {
        public string Busicd { get; set; }
        public string Inscd { get; set; }
        public string Mchntid { get; set; }
        public string Terminalid { get; set; }

        /// <summary>
        /// Fill runs after the common entries are in place, so assigning a key that already exists
        /// would overwrite it.
        /// </summary>
        protected abstract void Fill(Dictionary<string, string> dict);

        public Dictionary<string, string> ToDictionary()
        {
            // version, signType, charset and txndir are the same for every request type; only
            // busicd and the fields added by Fill differ.
            var dict = new Dictionary<string, string>
            {
                { "version", "2.3" },
                { "signType", "SHA256" },
                { "charset", "utf-8" },
                { "txndir", "Q" },
                { "busicd", Busicd },
                { "inscd", Inscd },
                { "mchntid", Mchntid },
                { "terminalid", Terminalid }
            };
            Fill(dict);
            // The values are copied into a new dictionary instead of being removed while dict is
            // enumerated. Example: a PayRequest with Subject null produces no subject key, and
            // Sign never sees it either.
            var result = new Dictionary<string, string>();
            foreach (var kv in dict)
            {
                if (!string.IsNullOrEmpty(kv.Value))
                {
                    result[kv.Key] = kv.Value;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// 付款码支付(PURC)
    /// </summary>
    public class PayRequest : JPYRequest
    {
        /// <summary>
        /// An object initializer runs after this constructor, so a caller that sets Busicd there
        /// replaces "PURC".
        /// </summary>
        public PayRequest() { Busicd = "PURC"; }
        public string Storeid { get; set; }
        public string OrderNum { get; set; }
        /// <summary>
        /// Expected in the twelve-digit form produced by JPYClient.FormatAmount.
        /// </summary>
        public string Txamt { get; set; }
        public string ScanCodeId { get; set; }
        public string Subject { get; set; }

        protected override void Fill(Dictionary<string, string> dict)
        {
            dict["storeid"] = Storeid;
            dict["orderNum"] = OrderNum;
            dict["txamt"] = Txamt;
            dict["scanCodeId"] = ScanCodeId;
            dict["subject"] = Subject;
        }
    }

    /// <summary>
    /// 退款(REFD)
    /// </summary>
    public class RefundRequest : JPYRequest
    {
        public RefundRequest() { Busicd = "REFD"; }
        public string Storeid { get; set; }
        public string OrderNum { get; set; }
        /// <summary>
        /// OrderNum is the refund's own number; OrigOrderNum points at the payment being refunded.
        /// </summary>
        public string OrigOrderNum { get; set; }
        public string Txamt { get; set; }

        protected override void Fill(Dictionary<string, string> dict)
        {
            dict["storeid"] = Storeid;
            dict["orderNum"] = OrderNum;
            dict["origOrderNum"] = OrigOrderNum;
            dict["txamt"] = Txamt;
        }
    }

    /// <summary>
    /// 撤销(VOID)
    /// </summary>
    public class CancelRequest : JPYRequest
    {
        public CancelRequest() { Busicd = "VOID"; }
        public string OrderNum { get; set; }
        /// <summary>
        /// The cancel needs its own OrderNum as well as the OrigOrderNum of the transaction it
        /// cancels.
        /// </summary>
        public string OrigOrderNum { get; set; }

        protected override void Fill(Dictionary<string, string> dict)
        {
            dict["orderNum"] = OrderNum;
            dict["origOrderNum"] = OrigOrderNum;
        }
    }

    /// <summary>
    /// 查询(INQY), 按原订单号查支付或退款结果
    /// </summary>
    public class QueryRequest : JPYRequest
    {
        public QueryRequest() { Busicd = "INQY"; }
        /// <summary>
        /// Besides the common fields, a query sends only origOrderNum.
        /// </summary>
        public string OrigOrderNum { get; set; }

        protected override void Fill(Dictionary<string, string> dict)
        {
            dict["origOrderNum"] = OrigOrderNum;
        }
    }

    /// <summary>
    /// 网关应答: respcd 00 成功, 09 处理中, 其余失败
    /// </summary>
    public class PayResponse
    {
        [JsonProperty("respcd")]
        public string Respcd { get; set; }

        [JsonProperty("errorDetail")]
        public string ErrorDetail { get; set; }

        [JsonProperty("channelOrderNum")]
        public string ChannelOrderNum { get; set; }

        [JsonProperty("txamt")]
        public string Txamt { get; set; }

        [JsonProperty("chcd")]
        public string Chcd { get; set; }

        /// <summary>
        /// A null or empty Respcd makes both IsSuccess and IsPending false, so callers treat it as
        /// a failure.
        /// </summary>
        public bool IsSuccess { get { return Respcd == "00"; } }

        public bool IsPending { get { return Respcd == "09"; } }

        /// <summary>
        /// 解析应答; 空应答视为失败
        /// </summary>
        public static PayResponse FromJson(string json)
        {
            // Whitespace-only input and the JSON literal null both lead to the fallback below.
            // Malformed JSON makes DeserializeObject throw, and the exception reaches the caller.
            var resp = string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<PayResponse>(json);
            return resp ?? new PayResponse { Respcd = "", ErrorDetail = "网关无应答" };
        }
    }
}
