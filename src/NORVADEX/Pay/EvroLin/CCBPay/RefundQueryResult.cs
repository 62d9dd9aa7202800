/*
 * Plain data holders for a refund query reply: overall status, code and message, paging counters
 * and a notice, plus one entry per refund record. They carry no logic. Every refund field, amounts
 * and dates included, is kept as text, so nothing here checks formats.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.CCBPay
{
    /// <summary>
    /// 退款查询结果(5W1003)
    /// </summary>
    public class RefundQueryResult
    {
        public bool Success { get; set; }
        public string ReturnCode { get; set; }
        public string ReturnMsg { get; set; }
        /// <summary>
        /// Both page counters default to 0 until set.
        /// </summary>
        public int TotalPage { get; set; }
        public int CurrentPage { get; set; }
        public string Notice { get; set; }
        /// <summary>
        /// Starts as an empty list, not null, so a reply with no refund records can be enumerated
        /// directly.
        /// </summary>
        public List<RefundQueryItem> RefundList { get; set; } = new List<RefundQueryItem>();
    }

    /// <summary>
    /// 退款流水明细
    /// </summary>
    public class RefundQueryItem
    {
        public string TranDate { get; set; }
        public string RefundDate { get; set; }
        public string OrderNumber { get; set; }
        public string RefundAccount { get; set; }
        public string PayAmount { get; set; }
        public string RefundAmount { get; set; }
        public string PosCode { get; set; }
        public string UserId { get; set; }
        public string Status { get; set; }
        public string RefundCode { get; set; }
        public string Remark1 { get; set; }
        public string Remark2 { get; set; }
        public string PayMode { get; set; }
        public string OrigAmount { get; set; }
        public string RefundSettleAmount { get; set; }
        public string RefundFee { get; set; }
        public string BankSerialNo { get; set; }
        public string MerchantSerialNo { get; set; }
        public string CardAttrBitmap { get; set; }
        public string IssueBankNo { get; set; }
    }
}
