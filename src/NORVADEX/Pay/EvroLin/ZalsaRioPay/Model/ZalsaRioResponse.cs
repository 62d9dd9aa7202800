/*
 * Shapes for deserializing the bank's JSON replies. All four reply types share one envelope: Data,
 * holding RetCode, RetMsg and an order payload. Submit reads orderStatus only after RetCode is
 * "00000000".
 */
namespace NORVADEX.Pay.EvroLin.ZalsaRioPay.Model
{
    /// <summary>
    /// 统一下单应答：{"Data":{"RetCode":"00000000","RetMsg":"","bizContent":{"orderNo":"","orderStatus":"PAYED"}}}
    /// </summary>
    public class ZalsaRioUnifiedResponse
    {
        public ZalsaRioResponseData<ZalsaRioOrderContent> Data { get; set; }
    }

    /// <summary>
    /// 订单查询应答
    /// </summary>
    public class ZalsaRioQueryResponse
    {
        public ZalsaRioResponseData<ZalsaRioOrderContent> Data { get; set; }
    }

    /// <summary>
    /// 退款应答
    /// </summary>
    public class ZalsaRioRefundResponse
    {
        public ZalsaRioResponseData<ZalsaRioOrderContent> Data { get; set; }
    }

    /// <summary>
    /// 退款查询应答（oOrderNo 为原订单号）
    /// </summary>
    public class ZalsaRioRefundQueryResponse
    {
        public ZalsaRioResponseData<ZalsaRioOrderContent> Data { get; set; }
    }

    public class ZalsaRioResponseData<T>
    {
        public string RetCode { get; set; }
        public string RetMsg { get; set; }
        public T bizContent { get; set; }
    }

    public class ZalsaRioOrderContent
    {
        public string orderNo { get; set; }
        public string oOrderNo { get; set; }
        /// <summary>
        /// Pay treats PAYED as paid and UNPAY as pending; the queries stop on PAYED, SUCCESS or
        /// FAIL and poll again on anything else.
        /// </summary>
        public string orderStatus { get; set; }
        /// <summary>
        /// Kept as a string, which Inquire copies into money unchanged.
        /// </summary>
        public string amount { get; set; }
    }
}
