/*
 * Reply to a refund call: a code, msg and resp_time envelope with the refund details in resp_data.
 */
namespace NORVADEX.Pay.EvroLin.NORRIVELPay.Model
{
    public class norrivelRefundResponse
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string resp_time { get; set; }
        public Refund resp_data { get; set; }
    }

    public class Refund
    {
        public string merchant_no { get; set; }
        public string out_trade_no { get; set; }
        public string trade_no { get; set; }
        public string log_no { get; set; }
        public string acc_trade_no { get; set; }
        public string account_type { get; set; }
        /// <summary>
        /// All amounts arrive as strings, so a caller must parse them before doing arithmetic.
        /// </summary>
        public string total_amount { get; set; }
        public string refund_amount { get; set; }
        public string payer_amount { get; set; }
        public string trade_time { get; set; }
    }
}
