/*
 * Plain data classes that hold a gateway reply entirely as strings. CBCResponseRoot is the outer
 * envelope, with return and response codes, error texts, encoding, version and signature fields,
 * and the business payload kept as raw text. BIZRoot holds order fields such as merchant and bank
 * order ids, amounts, trade state and times. CodeRelation links a Code to a USER_ID and a termId.
 */
namespace NORVADEX.Pay.EvroLin.CmbPayBtoC.Model
{
    public class CBCResponseRoot
    {
        public string returnCode { get; set; }
        /// <summary>
        /// Typed as a string rather than a BIZRoot, so reaching the order fields needs a separate
        /// deserialization of this text.
        /// </summary>
        public string biz_content { get; set; }
        public string errDescription { get; set; }
        public string errCode { get; set; }
        public string respMsg { get; set; }
        public string encoding { get; set; }
        public string version { get; set; }
        public string respCode { get; set; }
        public string signMethod { get; set; }
        public string sign { get; set; }
    }
    public class BIZRoot
    {
        public string merId { get; set; }
        public string orderId { get; set; }
        public string cmbOrderId { get; set; }
        public string payType { get; set; }
        public string openId { get; set; }
        public string tradeState { get; set; }
        public string txnAmt { get; set; }
        public string dscAmt { get; set; }
        public string txnTime { get; set; }
        public string endDate { get; set; }
        public string endTime { get; set; }
        public string thirdOrderId { get; set; }
        public string payBank { get; set; }
        public string buyerLogonId { get; set; }
    }

    public class CodeRelation
    {
        public string Code { get; set; }
        public string USER_ID { get; set; }
        public string termId { get; set; }
    }
}
