/*
 * Holds twenty string properties and has no behavior, so every value is stored as text, amounts
 * and payTime included, and nothing here parses or checks them.
 */
namespace NORVADEX.Pay.EvroLin.PolymerizationMisPay.Model
{
    public class scanQrPay
    {
        public string merCode { get; set; }
        public string braCode { get; set; }
        public string terminalCode { get; set; }
        public string orderNo { get; set; }
        public string chnlTrxId { get; set; }
        public string merOrderNo { get; set; }
        public string fourthOrderNo { get; set; }
        public string orderStatus { get; set; }
        public string orderType { get; set; }
        public string errMsg { get; set; }
        public string payTypeCode { get; set; }
        public string payTypeName { get; set; }
        public string payTime { get; set; }
        public string randomStr { get; set; }
        /// <summary>
        /// The four amount strings are set separately, and nothing in this class computes or
        /// enforces any relation between them.
        /// </summary>
        public string amount { get; set; }
        public string discountAmount { get; set; }
        public string actualAmount { get; set; }
        public string merDiscountAmount { get; set; }
        public string fee { get; set; }
        /// <summary>
        /// sign is kept as an ordinary string, and this class holds no logic that builds or checks
        /// it.
        /// </summary>
        public string sign { get; set; }
    }
}
