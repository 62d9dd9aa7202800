/*
 * Holds a code and msg pair with a payResponseData payload in data. data stays null until it is
 * assigned, so callers should check code and data before reading any payload field.
 */
namespace NORVADEX.Pay.EvroLin.GTXYPay.Model
{
    public class payResponse
    {
        public string code { get; set; }

        public string msg { get; set; }

        public payResponseData data { get; set; }
    }

    /// <summary>
    /// Every field, including amounts such as txamt, custFee and actualPayAmt, is a string. Callers
    /// parse numbers and times themselves, and an unset value is null rather than zero.
    /// </summary>
    public class payResponseData
    {
        public string agetId { get; set; }

        public string threeOrderNo { get; set; }

        public string netrAmt { get; set; }

        public string txamt { get; set; }

        public string custFee { get; set; }

        public string oldFee { get; set; }

        public string discountFee { get; set; }

        public string custAmt { get; set; }

        public string wxAgetSubsidy { get; set; }

        public string otherAmt { get; set; }

        public string orderNo { get; set; }

        public string torderNo { get; set; }

        public string openId { get; set; }

        public string subOpenId { get; set; }

        public string tradingIp { get; set; }

        public string orderTime { get; set; }

        public string cardType { get; set; }

        public string discountFlag { get; set; }

        public string serverThreeOrderNo { get; set; }

        public string bankCode { get; set; }

        public string bankName { get; set; }

        public string payNo { get; set; }

        public string promotionDetail { get; set; }

        public string acqAddnData { get; set; }

        public string actualPayAmt { get; set; }
    }
}
