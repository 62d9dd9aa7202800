/*
 * Holds code and msg strings plus a data object of string fields such as refundAmt, orderStatus
 * and remark. Amounts and statuses arrive unparsed, and any unset field is null.
 */
namespace NORVADEX.Pay.EvroLin.GTXYPay.Model
{
    public class refundQueryResponse
    {
        public string code { get; set; }

        public string msg { get; set; }

        public refundQueryResponseData data { get; set; }
    }

    public class refundQueryResponseData
    {
        public string agetId { get; set; }

        public string custId { get; set; }

        public string orderFlowNo { get; set; }

        public string orderNo { get; set; }

        public string refundAmt { get; set; }

        public string orderStatus { get; set; }

        public string orderTime { get; set; }

        public string remark { get; set; }
    }
}
