/*
 * Plain data classes that Newtonsoft.Json fills from the payment gateway's JSON replies and from
 * the CodeRelation array in the encrypted configuration. Each reply type pairs a code and msg with
 * a data object. Submit treats code "0" as an accepted call and then branches on data.orderStatus.
 * Every value, amounts included, is a string, so no numeric parsing happens during
 * deserialization, and fields absent from the JSON stay null.
 */
namespace NORVADEX.Pay.EvroLin.PolymerizationPay.Model
{
    /// <summary>
    /// One entry of the CodeRelation JSON array in the configuration. Submit's constructor picks
    /// the entry whose Code equals the register number or the store id, depending on ConfigType. It
    /// then copies that entry's merCode and terminalCode over the file-level values; braCode here
    /// is not copied.
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// Code 配置编码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 商户编码
        /// </summary>
        public string merCode { get; set; }

        /// <summary>
        /// 终端编码
        /// </summary>
        public string terminalCode { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string braCode { get; set; }
    }

    /// <summary>
    /// Reply envelope for a cancel call: code and msg describe the call itself, and data describes
    /// the order.
    /// </summary>
    public class orderCancelResponse
    {
        public string code { get; set; }
        public string msg { get; set; }
        public orderCancel data { get; set; }
    }

    public class orderCancel
    {
        public string merCode { get; set; }
        public string braCode { get; set; }
        public string orderNo { get; set; }
        public string chnlTrxId { get; set; }
        public string merOrderNo { get; set; }
        public string orderStatus { get; set; }
        public string orderType { get; set; }
        public string errMsg { get; set; }
        public string payTypeCode { get; set; }
        public string payTypeName { get; set; }
        public string payTime { get; set; }
        public string randomStr { get; set; }
        public string sign { get; set; }

    }

    public class orderRefundResponse
    {
        public string code { get; set; }
        public string msg { get; set; }
        public orderRefund data { get; set; }
    }

    public class orderRefund
    {
        public string merCode { get; set; }
        public string orderNo { get; set; }
        public string chnlTrxId { get; set; }
        public string merOrderNo { get; set; }
        public string fourthOrderNo { get; set; }
        public string orderStatus { get; set; }
        public string orderType { get; set; }
        public string errMsg { get; set; }
        public string payTypeCode { get; set; }
        public string payTypeName { get; set; }
        public string payTime { get; set; }
        public string randomStr { get; set; }
        public string discountAmount { get; set; }
        public string actualAmount { get; set; }
        public string merDiscountAmount { get; set; }
        public string fee { get; set; }
        public string sign { get; set; }
    }

    /// <summary>
    /// Envelope read by Submit.Inquire: only code "0" together with data.orderStatus "1" ends
    /// polling as a success, and data.actualAmount then becomes the reported money.
    /// </summary>
    public class orderQueryResponse
    {
        public string code { get; set; }
        public string msg { get; set; }
        public orderQuery data { get; set; }
    }

    public class orderQuery
    {
        public string merCode { get; set; }
        public string braCode { get; set; }
        public string orderNo { get; set; }
        public string chnlTrxId { get; set; }
        public string merOrderNo { get; set; }
        public string fourthOrderNo { get; set; }
        public string orderStatus { get; set; }
        public string orderType { get; set; }
        public string errMsg { get; set; }
        public string payTypeCode { get; set; }
        public string payTypeName { get; set; }
        public string payTime { get; set; }
        public string randomStr { get; set; }
        public string amount { get; set; }
        public string discountAmount { get; set; }
        public string actualAmount { get; set; }
        public string merDiscountAmount { get; set; }
        public string fee { get; set; }
        public string chnlData { get; set; }
        public string sign { get; set; }
    }

    /// <summary>
    /// Envelope that Pay, Refund and Cancel all deserialize into; only data.orderNo, orderStatus,
    /// payTypeCode and errMsg are read from it.
    /// </summary>
    public class scanQrPayResponse
    {
        public string code { get; set; }
        public string msg { get; set; }
        public scanQrPay data { get; set; }
    }
}
