/*
 * Plain property bags. CodeRelation links a code to terminal and merchant identifiers.
 * ResponseRoot models a reply with a return code and message, a validity date, a trace number and
 * a nested TransData holding merchant, terminal, trace, reference, type, key and amount strings.
 */
namespace NORVADEX.Pay.EvroLin.CCBCPAYMIS.Model
{
    public class CodeRelation
    {
        public string Code { get; set; }
        public string terminalNo { get; set; }
        public string merchantId { get; set; }
        public string terminalId { get; set; }
    }
    public class TransData
    {
        public string merchantCode { get; set; }
        public string termNo { get; set; }
        public string systemTraceNo { get; set; }
        public string statusCode { get; set; }
        public string refNo { get; set; }
        public string transType { get; set; }
        public string authKey { get; set; }
        public string amt { get; set; }
    }
    public class ResponseRoot
    {
        public string retCode { get; set; }
        public string retMsg { get; set; }
        public TransData transData { get; set; }
        public string validDate { get; set; }
        public string traceNo { get; set; }
    }
}
