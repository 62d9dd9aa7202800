namespace NORVADEX.Pay.EvroLin.BestPayYF.Model
{
    /// <summary>
    /// 门店信息收集
    /// </summary>
    public class CollectInformation
    {
        /// <summary>
        /// 请求是否成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 请求失败的错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 请求失败的错误信息
        /// </summary>
        public string errorMsg { get; set; }
        /// <summary>
        /// result
        /// </summary>
       public CollectInformationResult result { get; set; }

    }
    /// <summary>
    /// Payload of a store registration response. Read it only when the outer success flag is true,
    /// because the envelope may carry errorCode and errorMsg instead. result here is a separate
    /// status string (SUCCESS, FAIL or UN_KNOWN), not the outer bool.
    /// </summary>
    public class CollectInformationResult
    {

        /// <summary>
        /// 响应结果：SUCCESS-响应成功，FAIL-响应失败，UN_KNOWN-未知
        /// </summary>
        public string result { get; set; }
        /// <summary>
        /// 商户终端号
        /// </summary>
        public string merchantTerminalCode { get; set; }
        /// <summary>
        /// 渠道响应结果，如999999
        /// </summary>
        public string bankResultCode { get; set; }
        /// <summary>
        /// 机构终端号
        /// </summary>
        public string orgTerminalCode { get; set; }
    }

    /// <summary>
    /// 门店信息查询
    /// </summary>
    public class QueryTerminalBankReportResult
    {
        /// <summary>
        /// 请求是否成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 请求失败的错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 请求失败的错误信息
        /// </summary>
        public string errorMsg { get; set; }
        /// <summary>
        /// result
        /// </summary>
        public QueryTerminalBankReportResultResult result { get; set; }
    }
    /// <summary>
    /// result
    /// </summary>
    public class QueryTerminalBankReportResultResult
    {
        /// <summary>
        /// 渠道报备描述
        /// </summary>
        public string bankResultDesc { get; set; }
        /// <summary>
        /// 商户终端号
        /// </summary>
        public string merchantTerminalCode { get; set; }
        /// <summary>
        /// 渠道响应结果，如999999
        /// </summary>
        public string bankResultCode { get; set; }
        /// <summary>
        /// 机构终端号
        /// </summary>
        public string orgTerminalCode { get; set; }
    }
    /// <summary>
    /// Envelope of a cancel response, with the same success, errorCode, errorMsg and result layout
    /// as the other response types in this file. Newtonsoft.Json fills it by matching the
    /// lower-case property names, so renaming a property stops that field from being read.
    /// </summary>
    public class Cancel
    {
        /// <summary>
        /// 请求是否成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 请求失败的错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 请求失败的错误信息
        /// </summary>
        public string errorMsg { get; set; }
        /// <summary>
        /// result
        /// </summary>
        public CancelResult result { get; set; }
    }
    /// <summary>
    /// Payload of a cancel. A cancel made by the merchant returns neither payChannel nor
    /// outTradeNo, so both can stay null even when the cancel succeeded. The amount is kept as
    /// text, not as a number.
    /// </summary>
    public class CancelResult {

        /// <summary>
        /// 交易号
        /// </summary>
        public string tradeNo { get; set; }
        /// <summary>
        /// 交易状态
        /// </summary>
        public string tradeStatus { get; set; }
        /// <summary>
        /// 交易成功时间
        /// </summary>
        public string tradeFinishedDate { get; set; }
        /// <summary>
        /// 交易结果码。
        /// </summary>
        public string tradeResultCode { get; set; }

        /// <summary>
        /// 交易结果描述。
        /// </summary>
        public string tradeResultDesc { get; set; }
        /// <summary>
        /// 付款渠道: "BESTPAY-翼支付,
        /// ALIPAY-支付宝；WXPAY-微信；BANK-银联；
        /// JD-京东钱包；BFB-百度钱包；LKLWXPAY-拉卡拉微信；商户撤销成功无此参数
        /// </summary>
        public string payChannel { get; set; }
        /// <summary>
        /// 被撤销订单的金额
        /// </summary>
        public string originTradeAmt { get; set; }

        /// <summary>
        /// 上送订单号，商户撤销成功时无该参数
        /// </summary>
        public string outTradeNo { get; set; }
    }

    /// <summary>
    /// 退款条码接口
    /// </summary>
    public class Refund
    {
        /// <summary>
        /// 请求是否成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 请求失败的错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 请求失败的错误信息
        /// </summary>
        public string errorMsg { get; set; }
        /// <summary>
        /// result
        /// </summary>
        public RefundResult result { get; set; }
    }
    /// <summary>
    /// Payload of a refund. Most fields are returned only when the request succeeds, so after a
    /// failure, expect nulls rather than empty strings. refundFeeAmt is "0" when no fee is
    /// calculated.
    /// </summary>
    public class RefundResult {

        /// <summary>
        /// 交易流水号
        /// </summary>
        public string tradeNo { get; set; }
        /// <summary>
        /// 退款金额，退款成功返回
        /// </summary>
        public string refundAmt { get; set; }
        /// <summary>
        /// 交易状态，请求成功时返回
        /// </summary>
        public string tradeStatus { get; set; }
        /// <summary>
        /// 商户交易号，请求成功时返回
        /// </summary>
        public string outTradeNo { get; set; }
        /// <summary>
        /// 产品类型，请求成功时返回
        /// </summary>
        public string tradeprodNo { get; set; }
        /// <summary>
        /// 商户退款请求号，请求成功时返回
        /// </summary>
        public string outRequestNo { get; set; }
        /// <summary>
        /// 退款时间，请求成功时返回
        /// </summary>
        public string refundDate { get; set; }
        /// <summary>
        /// 门店编号，请求成功时返回
        /// </summary>
        public string storeCode { get; set; }
        /// <summary>
        /// 门店名称，请求成功时返回
        /// </summary>
        public string storeName { get; set; }
        /// <summary>
        /// 交易结果码，。
        /// </summary>
        public string tradeResultCode { get; set; }
        /// <summary>
        /// 交易结果描述。
        /// </summary>
        public string tradeResultDesc { get; set; }
        /// <summary>
        /// 渠道优惠信息，商户优惠款扣款成功的返回
        /// </summary>
        public string channelDiscountInfo { get; set; }
        /// <summary>
        /// 商户号，请求成功时返回
        /// </summary>
        public string merchantNo { get; set; }
        /// <summary>
        /// 退款确认码，请求成功时返回
        /// </summary>
        public string confirmRequestNO { get; set; }
        /// <summary>
        /// 翼支付退款流水号，请求成功时返回
        /// </summary>
        public string refundNo { get; set; }
        /// <summary>
        /// 退款完成时间，请求成功时返回
        /// </summary>
        public string tradeFinishedDate { get; set; }
        /// <summary>
        /// 渠道退款请求号
        /// </summary>
        public string bankRequestNo { get; set; }
        /// <summary>
        /// 交易类型:ALIPAY：支付宝,
        /// WXPAY：微信,
        /// BESTPAY：翼支付
        /// </summary>
        public string tradeType { get; set; }
        /// <summary>
        /// 手续费，不计算返回0
        /// </summary>
        public string refundFeeAmt { get; set; }

      
    }

    /// <summary>
    /// 退款撤销
    /// </summary>
    public class CancelQuery {

        /// <summary>
        /// 请求是否成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 请求失败的错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 请求失败的错误信息
        /// </summary>
        public string errorMsg { get; set; }
        /// <summary>
        /// result
        /// </summary>
        public CancelQueryResult result { get; set; }
    }
    /// <summary>
    /// Payload of a refund cancel. Per tradeStatus, confirm with the refund query that the refund
    /// succeeded before cancelling it. CANCELING is an interim state, not a final result.
    /// </summary>
    public class CancelQueryResult {
        /// <summary>
        /// 交易流水号 HAIPAYA33SH
        /// </summary>
        public string tradeNo { get; set; }
        /// <summary>
        /// 交易成功时间
        /// </summary>
        public string tradeFinishedDate { get; set; }
        /// <summary>
        /// Result code of the cancel, kept as text.
        /// </summary>
        public string tradeResultCode { get; set; }
        /// <summary>
        /// Text that goes with tradeResultCode.
        /// </summary>
        public string tradeResultDesc { get; set; }
        /// <summary>
        ///  交易状态:（退款撤销前请先调用退款查询接口确认退款是否已经成功）CANCELING-退款撤销中，CANCEL_FAIL-退款撤销失败，CANCEL_SUCCESS-退款撤销成功
        /// </summary>
        public string tradeStatus { get; set; }
    }

    /// <summary>
    /// 退款查询
    /// </summary>
    public class RefundQuery {
        /// <summary>
        /// 请求是否成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 请求失败的错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 请求失败的错误信息
        /// </summary>
        public string errorMsg { get; set; }
        /// <summary>
        /// result
        /// </summary>
        public RefundQueryResult result { get; set; }
    }
    /// <summary>
    /// Payload of a refund query. Amounts are strings in yuan with two decimals, for example
    /// "0.08", and should be parsed as decimal, not as floating point, to keep the cents exact.
    /// REFUNDING means the result is not final yet.
    /// </summary>
    public class RefundQueryResult {
        /// <summary>
        /// 商户交易号 7202018041217394738
        /// </summary>
        public string outTradeNo { get; set; }
        /// <summary>
        /// 交易流水号
        /// </summary>
        public string tradeNo { get; set; }
        /// <summary>
        /// 商户退款请求号 18453e0c8c341527499044379
        /// </summary>
        public string outRequestNo { get; set; }
        /// <summary>
        /// 退款原因
        /// </summary>
        public string refundCause { get; set; }
        /// <summary>
        /// 退款成功的金额，精确到小数点后2位，单位为元
        /// </summary>
        public string refundAmt { get; set; }
        /// <summary>
        /// 被退款订单的金额，精确到小数点后2位，单位为元 0.08
        /// </summary>
        public string tradeAmt { get; set; }
        /// <summary>
        /// 退款状态 REFUND_SUCCESS: 退款成功 REFUND_FAIL: 退款失败 REFUNDING: 退款中
        /// </summary>
        public string tradeStatus { get; set; }
        /// <summary>
        /// 退款申请日期
        /// </summary>
        public string refundRequestDate { get; set; }
        /// <summary>
        /// Result code of the query, kept as text.
        /// </summary>
        public string tradeResultCode { get; set; }
        /// <summary>
        /// Text that goes with tradeResultCode.
        /// </summary>
        public string tradeResultDesc { get; set; }
        /// <summary>
        /// 渠道优惠信息
        /// 如果退款扣款使用了商户优惠金额，则返回扣款成功的信息，json格式：{"total_amt":1.01}
        /// </summary>
        public string channelDiscountInfo { get; set; }
        /// <summary>
        /// 退款完成日期
        /// </summary>
        public string tradeFinishedDate { get; set; }
        /// <summary>
        /// 渠道退款请求单号
        /// </summary>
        public string bankRequestNo { get; set; }
        /// <summary>
        /// 退款商户的退款对应交易类型
        /// ALIPAY-支付宝；
        /// WXPAY-微信；
        /// BESTPAY-翼支付
        /// </summary>
        public string tradeType { get; set; }
        /// <summary>
        /// 手续费金额
        /// </summary>
        public string refundFeeAmt { get; set; }
        /// <summary>
        /// 退款分账明细列表
        /// </summary>
        public string splitDelayMerchantList { get; set; }
        /// <summary>
        /// These three fields sit beside splitDelayMerchantList, which is itself only a string, so
        /// any split list must be parsed separately.
        /// </summary>
        public string merchantNo { get; set; }
        public string amount { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// 查询
    /// </summary>
    public class OrderQuery {
        /// <summary>
        /// 请求是否成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 请求失败的错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 请求失败的错误信息
        /// </summary>
        public string errorMsg { get; set; }
        /// <summary>
        /// result
        /// </summary>
        public OrderQueryResult result { get; set; }
    }
    /// <summary>
    /// Payload of an order query. tradeAmt includes the fee and payAmt does not, so they can differ
    /// for the same order. INIT means the trade may not exist yet, so it should not be read as
    /// unpaid.
    /// </summary>
    public class OrderQueryResult {
        /// <summary>
        /// HAIPAYA164T 交易流水号
        /// </summary>
        public string tradeNo { get; set; }
        /// <summary>
        /// 600482 商户交易号
        /// </summary>
        public string outTradeNo { get; set; }
        /// <summary>
        /// 被退款订单的金额，含手续费，精确到小数点后2位，单位为元
        /// 0.01
        /// </summary>
        public string tradeAmt { get; set; }
        /// <summary>
        /// 收款金额（指订单交易的支付金额，不含手续费）
        /// </summary>
        public string payAmt { get; set; }
        /// <summary>
        /// 交易成功时间
        /// </summary>
        public string tradeFinishedDate { get; set; }
        /// <summary>
        /// 交易状态:
        /// INIT: 未知—此时交易可能还未生成，需要查询具体错误信息
        /// WAIT_PAY:待付款
        /// TRADE_SUCCESS:交易成功
        /// TRADE_FINISHED:交易完结(订单金额已全额退款)
        /// PART_REFUND:部分退款
        /// TOTAL_REFUND:全额退款
        /// TRADE_FAIL:交易失败
        /// TRADE_CLOSED:交易关闭—进行退款之后交易关闭
        /// </summary>
        public string tradeStatus { get; set; }
        /// <summary>
        /// 商户编号
        /// </summary>
        public string merchantNo { get; set; }
        /// <summary>
        /// 商户名称
        /// </summary>
        public string merchantName { get; set; }
        /// <summary>
        /// 买家登录账号
        /// </summary>
        public string buyerLoginNo { get; set; }
        /// <summary>
        /// 退款标记 Y 退款标记 -Y 可退款 -N 不可退款
        /// </summary>
        public string refundFlag { get; set; }
        /// <summary>
        /// 关单标记 N 关单标记 Y/N
        /// </summary>
        public string closeFlag { get; set; }
        /// <summary>
        /// 支付完成时间
        /// </summary>
        public string payFinishedDate { get; set; }
        /// <summary>
        /// Fields without a description are still bound by name during deserialisation, so their
        /// spelling has to match the response exactly.
        /// </summary>
        public string subject { get; set; }
        public string discountAmt { get; set; }
        public string tradeResultCode { get; set; }
        public string tradeResultDesc { get; set; }
        public string bankRequestNo { get; set; }
        /// <summary>
        /// 渠道优惠信息
        /// 如果付款使用了商户优惠金额，则返回扣款成功的信息，json格式：{"total_amt":1.01}
        /// </summary>
        public string channelDiscountInfo { get; set; }
        /// <summary>
        /// 支付账户号
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// This differs from openid: per the create response, subOpenId identifies the buyer under
        /// the official account.
        /// </summary>
        public string subOpenId { get; set; }
        public string bankResponseNo { get; set; }
        /// <summary>
        ///交易类型:
        /// ALIPAY-支付宝；
        /// WXPAY-微信；
        /// BESTPAY-翼支付
        /// </summary>
        public string tradeType { get; set; }
    }

    /// <summary>
    /// Envelope of a trade creation response, in the same layout as the other envelopes.
    /// </summary>
    public class TradeCreate {

        /// <summary>
        /// 请求是否成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 请求失败的错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 请求失败的错误信息
        /// </summary>
        public string errorMsg { get; set; }
        /// <summary>
        /// result
        /// </summary>
       public TradeCreateResult result { get; set; }
    }
    /// <summary>
    /// Payload of trade creation. The discount property is spelled disCountAmt, while
    /// OrderQueryResult uses discountAmt. Newtonsoft.Json matches names case-insensitively by
    /// default, so both forms bind to the same response key.
    /// </summary>
    public class TradeCreateResult {
        /// <summary>
        /// 翼支付订单号
        /// </summary>
        public string tradeNo { get; set; }
        /// <summary>
        /// 产品类型
        /// </summary>
        public string tradeprodNo { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string merchantNo { get; set; }
        /// <summary>
        /// -订单状态(输入支付密码)
        /// </summary>
        public string tradeStatus { get; set; }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string outTradeNo { get; set; }
        /// <summary>
        /// 交易金额。(下单金额。单位为元。)
        /// </summary>
        public string tradeAmt { get; set; }
        /// <summary>
        /// 收款金额(实收金额)
        /// </summary>
        public string payAmt { get; set; }
        /// <summary>
        /// 优惠金额(商户优惠金额。coupnInfo为空是该字段废除)
        /// </summary>
        public string disCountAmt { get; set; }
        /// <summary>
        /// 曾经用过该字段 老结构
        /// HAIPAYYBQR18042717281340000660
        /// </summary>
        public string bankRequestNo { get; set; }
        /// <summary>
        /// 商户订单备注
        /// </summary>
        public string merchantOrderNo { get; set; }
        /// <summary>
        /// 交易类型：
        /// ALIPAY-支付宝，
        /// WXPAY-微信，
        /// BESTPAY-翼支付
        /// </summary>
        public string tradeType { get; set; }
        /// <summary>
        /// 支付页面url:HAIPAYYBQR18042717284214239946
        /// </summary>
        public string paymentUrl { get; set; }
        /// <summary>
        ///交易结果码。
        ///如村在返回报文中为鉴权确认码
        /// </summary>
        public string tradeResultCode { get; set; }
        /// <summary>
        /// 交易结果描述。
        /// </summary>
        public string tradeResultDesc { get; set; }
        /// <summary>
        /// 买家付款协议
        /// </summary>
        public string buyerContractNo { get; set; }
        /// <summary>
        /// 渠道优惠信息
        /// </summary>
        public string channelDiscountInfo { get; set; }
        /// <summary>
        /// 支付账号对应的openID
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 买家在公众号下的身份识别码
        /// </summary>
        public string subOpenId { get; set; }
        /// <summary>
        /// 交易完成时间时间延迟期N天后，或通知分账请求成功后返回
        /// </summary>
        public string tradeFinishedDate { get; set; }
        /// <summary>
        /// 实际使用的计费方式
        /// </summary>
        public string respBillingInfo { get; set; }
        /// <summary>
        ///支付算法:slow-慢支付，normal-快支付
        /// </summary>
        public string async_payment_mode { get; set; }
        /// <summary>
        /// 类型：18042768353997095像此类串码一般为微信订单号
        ///翼支付流水号
        /// </summary>
        public string bankResponseNo { get; set; }
        /// <summary>
        ///手续费，不支持的场景仅限于QR
        /// </summary>
        public string feeAmt { get; set; }
    }

    /// <summary>
    /// Per-merchant setting that links a code to a merchant number and its signing key material. It
    /// is not a response type.
    /// </summary>
    public class CodeRelation {

        /// <summary>
        /// 错误码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string merchantNo { get; set; }
        /// <summary>
        /// 私钥证书
        /// </summary>
        public string privateKeyPath { get; set; }
        /// <summary>
        /// 商户密钥
        /// </summary>
        public string p12Key { get; set; }
    }
}
