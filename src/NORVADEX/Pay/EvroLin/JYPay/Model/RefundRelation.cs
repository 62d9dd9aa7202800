/*
 * Models a refund reply as an outer refundRelation with code and msg and a nested refunddata.
 * refunddata carries the refund's identifiers, amount, status, time and failure reason. Every
 * value is a string, and nothing is checked.
 */
namespace NORVADEX.Pay.EvroLin.JYPay.Model
{
    public class refundRelation
    {
        public string code
        {
            set;
            get;
        }
        public string msg
        {
            set;
            get;
        }
        /// <summary>
        /// Starts as null and is never created here, so readers must check it before reaching
        /// refundId or refundStatus.
        /// </summary>
        public refunddata data
        {
            set;
            get;
        }
    }
    public class refunddata
    {
        public string refundId
        {
            set;
            get;
        }
        public string transactionId
        {
            set;
            get;
        }
        public string transactionToken
        {
            set;
            get;
        }
        public string refundAmount
        {
            set;
            get;
        }
        public string refundStatus
        {
            set;
            get;
        }
        public string refundTime
        {
            set;
            get;
        }
        public string failureReason
        {
            set;
            get;
        }
        public string queryEndpoint
        {
            set;
            get;
        }
    }
}
