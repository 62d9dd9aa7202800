/*
 * Flat transaction reply: pay mode, transaction type and name, channel and terminal serial
 * numbers, response code and result, merchant and terminal codes, date and time, trace, batch and
 * voucher numbers, rrn, order id, amount, pay amount and macdata, all as strings.
 */
namespace PayBLL.RALVAREN.Model
{
    public class ApiRoot
    {
        public string paymode { get; set; }
        public string transtype { get; set; }
        public string channelno { get; set; }
        public string terminal_serialno { get; set; }
        public string respcode { get; set; }
        public string result { get; set; }
        public string transname { get; set; }
        public string merchant_code { get; set; }
        public string terminal_code { get; set; }
        public string transdate { get; set; }
        public string transtime { get; set; }
        public string abctraceno { get; set; }
        public string abcbatchno { get; set; }
        public string abcvoucherno { get; set; }
        public string rrn { get; set; }
        public string orderid { get; set; }
        public string amount { get; set; }
        public string payamount { get; set; }
        public string macdata { get; set; }
    }



}
