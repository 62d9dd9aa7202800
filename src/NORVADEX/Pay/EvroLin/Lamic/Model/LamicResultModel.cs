/*
 * Data shapes for Lamic SDK JSON replies, filled by Newtonsoft.Json in Submit. LamicResultModel is
 * the outer envelope. On success its msg string is parsed again into createmsg, refundmsg or
 * querytemsg; on failure Pay tries to read sub_msg as errormodel. Amounts and times stay strings
 * and are converted by the caller.
 */
namespace NORVADEX.Pay.EvroLin.Lamic.Model
{
    public class LamicResultModel
    {
        public string code { get; set; }

        /// <summary>
        /// Holds nested JSON as text rather than an object, which is why Submit deserializes it a
        /// second time.
        /// </summary>
        public string msg { get; set; }

        public string sub_msg { get; set; }

       
    }

   public class createmsg
    {
        public bool make_invoice { get; set; }

        public string order_msg { get; set; }

        public string trade_no { get; set; }

        public trade_status trade_status { get; set; }


    }

    public class refundmsg
    {
        public bool make_invoice { get; set; }

        public string out_trade_no { get; set; }

        public string receipt_amount { get; set; }

        public string refund_amount { get; set; }

        public string refund_time { get; set; }

        public string total_amount { get; set; }

        public string trade_no { get; set; }

        public pay_type pay_type { get; set; }

        public string pay_type_description { get; set; }

    }
    public class closemsg
    {
        public string trade_no { get; set; }

        public string out_trade_no { get; set; }

        public string total_amount { get; set; }

        public string create_time { get; set; }

        public string close_time { get; set; }

    }

    public class querytemsg
    {

        public string trade_no { get; set; }

        public string out_trade_no { get; set; }

        public pay_type pay_type { get; set; }

        public trade_status trade_status { get; set; }

        public string total_amount { get; set; }

        public string user_pay_amount { get; set; }

        public string user_id { get; set; }

        public string sub_msg { get; set; }

        public string order_msg { get; set; }

        public string promotion_discount_amount { get; set; }

        public string pay_type_description { get; set; }
        /// <summary>
        /// Submit.Query sets this to '200' once the status leaves StayPay, and Inquire reads it to
        /// choose between the error path and the status check.
        /// </summary>
        public string code { get; set; }    



    }

    public class errormodel
    {
        public string order_msg { get; set; }

        public string pay_type_description { get; set; }


    }
}
