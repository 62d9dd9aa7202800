/*
 * Uses the same envelope as refundQueryResponse, but its data carries threeOrderNo where that one
 * carries orderNo, and it has no remark field. Every field is a string.
 */
namespace NORVADEX.Pay.EvroLin.GTXYPay.Model
{
    public class refundRelation
    {
        public string code { get; set; }

        public string msg { get; set; }

        public refundRelationData data { get; set; }
    }

    public class refundRelationData
    {
        public string agetId { get; set; }

        public string custId { get; set; }

        public string orderFlowNo { get; set; }

        public string threeOrderNo { get; set; }

        public string refundAmt { get; set; }

        public string orderStatus { get; set; }

        public string orderTime { get; set; }
    }
}
