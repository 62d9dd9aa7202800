/*
 * Carries the answer to a payment-code order or an order query; every field, status and total_fee
 * included, is a string, so amounts need parsing before arithmetic.
 */
namespace PayBLL.JLPayV5.Model
{
    /// <summary>
    /// 付款码下单 / 支付订单查询应答。status：1 支付中，2 支付成功，其余为失败或关闭
    /// </summary>
    public class OrderResponse : IJlpayResponse
    {
        public string ret_code { get; set; }

        public string ret_msg { get; set; }

        public string status { get; set; }

        public string transaction_id { get; set; }

        public string total_fee { get; set; }
    }
}
