/*
 * Reply to a revoke call, with the revoke details carried in resp_data.
 */
namespace NORVADEX.Pay.EvroLin.NORRIVELPay.Model
{
    /// <summary>
    /// Revoke reply envelope, the same code, msg and resp_time shape as norrivelRefundResponse.
    /// </summary>
    public class norrivelRevokedResponse
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string resp_time { get; set; }
        public Revoked resp_data { get; set; }
    }

    /// <summary>
    /// Unlike Refund, it has no refund_amount or payer_amount. Instead it adds origin_out_trade_no
    /// and origin_trade_no next to the reply's own out_trade_no and trade_no.
    /// </summary>
    public class Revoked
    {
        public string merchant_no { get; set; }
        public string out_trade_no { get; set; }
        public string trade_no { get; set; }
        public string log_no { get; set; }
        public string acc_trade_no { get; set; }
        public string account_type { get; set; }
        public string total_amount { get; set; }
        public string origin_out_trade_no { get; set; }
        public string origin_trade_no { get; set; }
        public string trade_time { get; set; }
    }
}
