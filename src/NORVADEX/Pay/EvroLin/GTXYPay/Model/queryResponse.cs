/*
 * Uses the same code, msg and data envelope as payResponse, with a string-only payload.
 */
namespace NORVADEX.Pay.EvroLin.GTXYPay.Model
{
    public class queryResponse
    {
        public string code { get; set; }

        public string msg { get; set; }

        public queryResponseData data { get; set; }
    }

    /// <summary>
    /// Compared with payResponseData, this payload adds payWay, payChannel and limitFee and lacks
    /// subOpenId and oldFee, so it cannot be swapped in for the pay payload. Every amount,
    /// including actualPayAmt, is text that callers must parse, and any unset field is null.
    /// </summary>
    public class queryResponseData
    {
        public string netrAmt { get; set; }

        public string txamt { get; set; }

        public string custFee { get; set; }

        public string discountFlag { get; set; }

        public string discountFee { get; set; }

        public string custAmt { get; set; }

        public string wxAgetSubsidy { get; set; }

        public string otherAmt { get; set; }

        public string orderNo { get; set; }

        public string threeOrderNo { get; set; }

        public string torderNo { get; set; }

        public string payNo { get; set; }

        public string orderTime { get; set; }

        public string payWay { get; set; }

        public string cardType { get; set; }

        public string agetId { get; set; }

        public string openId { get; set; }

        public string tradingIp { get; set; }

        public string limitFee { get; set; }

        public string payChannel { get; set; }

        public string serverThreeOrderNo { get; set; }

        public string bankCode { get; set; }

        public string bankName { get; set; }

        public string promotionDetail { get; set; }

        public string acqAddnData { get; set; }

        public string actualPayAmt { get; set; }
    }
}
