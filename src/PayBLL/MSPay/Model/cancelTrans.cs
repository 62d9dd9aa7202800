/*
 * Cancel-transaction result: merchant name and sequence, amount, order info, voucher and bank
 * trade numbers, trade status and remark, all as strings.
 */
namespace PayBLL.MSPay.Model
{
   public class cancelTrans
    {
        public string merchantName { get; set; }
        public string merchantSeq { get; set; }
        public string amount { get; set; }
        public string orderInfo { get; set; }
        public string voucherNo { get; set; }
        public string bankTradeNo { get; set; }
        public string tradeStatus { get; set; }
        public string remark { get; set; }
    }
}
