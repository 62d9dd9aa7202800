/*
 * Defines the JSON shapes exchanged with the payment gateway: one outer envelope used by every
 * call, plus a request and response pair for each operation. PaymentClient serializes a request
 * model to JSON, encrypts it into ApiRequest.Ciphertext and posts it. The reply is parsed into
 * ApiResponse<T>, with the matching response model as Data. The JsonProperty attributes fix the
 * snake_case wire names, so renaming a C# property is harmless but editing an attribute string
 * changes the wire format. Request amounts are strings and response amounts are decimals, so
 * callers format outgoing prices themselves and receive parsed numbers back.
 */
using Newtonsoft.Json;

namespace LordaTor
{
    /// <summary>
    /// 统一请求格式
    /// </summary>
    public class ApiRequest
    {
        /// <summary>
        /// Sent in the clear beside the ciphertext; PaymentClient fills it from its constructor
        /// argument for every call.
        /// </summary>
        [JsonProperty("shop_channel")]
        public string ShopChannel { get; set; } = "";
        
        /// <summary>
        /// Base64 text of the AES-encrypted JSON of one of the request models below, as produced by
        /// CryptoHelper.AesEncrypt.
        /// </summary>
        [JsonProperty("ciphertext")]
        public string Ciphertext { get; set; } = "";
    }
    
    /// <summary>
    /// 统一响应格式
    /// </summary>
    public class ApiResponse<T>
    {
        /// <summary>
        /// Kept as a string, so any status code the gateway returns is compared as text; it stays
        /// empty when PostAsync returns its fallback instance.
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; } = "";
        
        [JsonProperty("message")]
        public string Message { get; set; } = "";
        
        /// <summary>
        /// Has no initializer, so for class types it is null when the reply has no data field or
        /// PostAsync falls back to a new instance.
        /// </summary>
        [JsonProperty("data")]
        public T Data { get; set; }
    }
    
    /// <summary>
    /// 扫码被扫支付请求
    /// </summary>
    public class ScanPayRequest
    {
        /// <summary>
        /// A string with no default, so it stays null unless set and is then serialized as a JSON
        /// null; the caller chooses the text format of the amount.
        /// </summary>
        [JsonProperty("order_price")]
        public string OrderPrice { get; set; }
        
        [JsonProperty("store_id")]
        public string StoreId { get; set; } = "";
        
        [JsonProperty("pos_id")]
        public string PosId { get; set; } = "";
        
        [JsonProperty("order_id")]
        public string OrderId { get; set; } = "";
        
        [JsonProperty("code")]
        public string Code { get; set; } = "";
        
        /// <summary>
        /// Nothing in the client sets or checks this value; the caller supplies it.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; } = "";
        
        [JsonProperty("describe")]
        public string Describe { get; set; } = "";
        
        /// <summary>
        /// Only this request defaults busi_type to "00"; QueryCardBalanceRequest and CardPayRequest
        /// default it to an empty string.
        /// </summary>
        [JsonProperty("busi_type")]
        public string BusiType { get; set; } = "00";
        
        /// <summary>
        /// Sent exactly as set, because PaymentClient never computes it, so it must be filled, for
        /// example with CryptoHelper.GenerateSign, before calling ScanPayAsync. GenerateSign skips
        /// a key named sign, so the value of this field never feeds its own digest.
        /// </summary>
        [JsonProperty("sign")]
        public string Sign { get; set; } = "";
    }
    
    /// <summary>
    /// 扫码被扫支付响应
    /// </summary>
    public class ScanPayResponse
    {
        /// <summary>
        /// Parsed as decimal, so a numeric JSON value or a numeric string both bind, while a
        /// non-numeric value makes deserialization throw.
        /// </summary>
        [JsonProperty("order_price")]
        public decimal OrderPrice { get; set; }
        
        [JsonProperty("order_id")]
        public string OrderId { get; set; } = "";
        
        /// <summary>
        /// The later request models carry out_order_id rather than order_id, so this value from the
        /// pay reply is the one they take.
        /// </summary>
        [JsonProperty("out_order_id")]
        public string OutOrderId { get; set; } = "";
        
        /// <summary>
        /// A raw integer; the client attaches no meaning to its values.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }
        
        [JsonProperty("payment_time")]
        public string PaymentTime { get; set; } = "";
    }
    
    /// <summary>
    /// 查询订单请求
    /// </summary>
    public class QueryOrderRequest
    {
        /// <summary>
        /// Unlike the pay and refund requests, this request carries no pos_id.
        /// </summary>
        [JsonProperty("store_id")]
        public string StoreId { get; set; } = "";
        
        [JsonProperty("out_order_id")]
        public string OutOrderId { get; set; } = "";
        
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; } = "";
        
        [JsonProperty("sign")]
        public string Sign { get; set; } = "";
    }
    
    /// <summary>
    /// 查询订单响应
    /// </summary>
    public class QueryOrderResponse
    {
        [JsonProperty("store_id")]
        public string StoreId { get; set; } = "";
        
        [JsonProperty("order_id")]
        public string OrderId { get; set; } = "";
        
        [JsonProperty("out_order_id")]
        public string OutOrderId { get; set; } = "";
        
        [JsonProperty("order_price")]
        public decimal OrderPrice { get; set; }
        
        [JsonProperty("status")]
        public int Status { get; set; }
        
        [JsonProperty("payment_time")]
        public string PaymentTime { get; set; } = "";
    }
    
    /// <summary>
    /// 退订单请求
    /// </summary>
    public class RefundRequest
    {
        [JsonProperty("store_id")]
        public string StoreId { get; set; } = "";
        
        [JsonProperty("pos_id")]
        public string PosId { get; set; } = "";
        
        [JsonProperty("out_order_id")]
        public string OutOrderId { get; set; } = "";
        
        /// <summary>
        /// Also present in QueryRefundRequest, where it names the refund being looked up.
        /// </summary>
        [JsonProperty("refund_order_id")]
        public string RefundOrderId { get; set; } = "";
        
        /// <summary>
        /// Like OrderPrice, a string with no default, so it serializes as null if left unset.
        /// </summary>
        [JsonProperty("refund_price")]
        public string RefundPrice { get; set; }
        
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; } = "";
        
        [JsonProperty("sign")]
        public string Sign { get; set; } = "";
    }
    
    /// <summary>
    /// 退订单响应
    /// </summary>
    public class RefundResponse
    {
        [JsonProperty("refund_order_id")]
        public string RefundOrderId { get; set; } = "";
        
        [JsonProperty("out_refund_order_id")]
        public string OutRefundOrderId { get; set; } = "";
        
        [JsonProperty("refund_price")]
        public decimal RefundPrice { get; set; }
        
        [JsonProperty("order_price")]
        public decimal OrderPrice { get; set; }
        
        /// <summary>
        /// The wire name rdero_sum is kept as it stands; the client only carries the parsed
        /// decimal.
        /// </summary>
        [JsonProperty("rdero_sum")]
        public decimal RderoSum { get; set; }
        
        [JsonProperty("status")]
        public int Status { get; set; }
        
        [JsonProperty("payment_time")]
        public string PaymentTime { get; set; } = "";
        
        [JsonProperty("refund_time")]
        public string RefundTime { get; set; } = "";
    }
    
    /// <summary>
    /// 查询退款单请求
    /// </summary>
    public class QueryRefundRequest
    {
        [JsonProperty("store_id")]
        public string StoreId { get; set; } = "";
        
        [JsonProperty("out_order_id")]
        public string OutOrderId { get; set; } = "";
        
        [JsonProperty("refund_order_id")]
        public string RefundOrderId { get; set; } = "";
        
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; } = "";
        
        [JsonProperty("sign")]
        public string Sign { get; set; } = "";
    }
    
    /// <summary>
    /// 查询退款单响应
    /// </summary>
    public class QueryRefundResponse
    {
        [JsonProperty("store_id")]
        public string StoreId { get; set; } = "";
        
        [JsonProperty("order_id")]
        public string OrderId { get; set; } = "";
        
        [JsonProperty("out_order_id")]
        public string OutOrderId { get; set; } = "";
        
        [JsonProperty("refund_order_id")]
        public string RefundOrderId { get; set; } = "";
        
        [JsonProperty("out_refund_order_id")]
        public string OutRefundOrderId { get; set; } = "";
        
        [JsonProperty("refund_price")]
        public decimal RefundPrice { get; set; }
        
        [JsonProperty("order_price")]
        public decimal OrderPrice { get; set; }
        
        [JsonProperty("rdero_sum")]
        public decimal RderoSum { get; set; }
        
        [JsonProperty("status")]
        public int Status { get; set; }
        
        [JsonProperty("payment_time")]
        public string PaymentTime { get; set; } = "";
        
        [JsonProperty("refund_time")]
        public string RefundTime { get; set; } = "";
    }
    
    /// <summary>
    /// 会员卡余额查询请求
    /// </summary>
    public class QueryCardBalanceRequest
    {
        [JsonProperty("store_id")]
        public string StoreId { get; set; } = "";
        
        [JsonProperty("pos_id")]
        public string PosId { get; set; } = "";
        
        [JsonProperty("card_no")]
        public string CardNo { get; set; } = "";
        
        /// <summary>
        /// The card password travels only inside the encrypted ciphertext, never in the outer
        /// envelope.
        /// </summary>
        [JsonProperty("card_pwd")]
        public string CardPwd { get; set; } = "";
        
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; } = "";
        
        /// <summary>
        /// Defaults to empty, so a caller that needs a value other than empty must set it
        /// explicitly.
        /// </summary>
        [JsonProperty("busi_type")]
        public string BusiType { get; set; } = "";
        
        [JsonProperty("sign")]
        public string Sign { get; set; } = "";
    }
    
    /// <summary>
    /// 会员卡余额查询响应
    /// </summary>
    public class QueryCardBalanceResponse
    {
        [JsonProperty("card_no")]
        public string CardNo { get; set; } = "";
        
        /// <summary>
        /// Decimal parsed from the reply; a missing field leaves it at 0.
        /// </summary>
        [JsonProperty("balance")]
        public decimal Balance { get; set; }
    }
    
    /// <summary>
    /// 会员卡消费请求
    /// </summary>
    public class CardPayRequest
    {
        /// <summary>
        /// Mirrors ScanPayRequest, except that card_no and card_pwd take the place of the scanned
        /// code.
        /// </summary>
        [JsonProperty("order_price")]
        public string OrderPrice { get; set; }
        
        [JsonProperty("store_id")]
        public string StoreId { get; set; } = "";
        
        [JsonProperty("pos_id")]
        public string PosId { get; set; } = "";
        
        [JsonProperty("order_id")]
        public string OrderId { get; set; } = "";
        
        [JsonProperty("card_no")]
        public string CardNo { get; set; } = "";
        
        [JsonProperty("card_pwd")]
        public string CardPwd { get; set; } = "";
        
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; } = "";
        
        [JsonProperty("describe")]
        public string Describe { get; set; } = "";
        
        [JsonProperty("busi_type")]
        public string BusiType { get; set; } = "";
        
        [JsonProperty("sign")]
        public string Sign { get; set; } = "";
    }
    
    /// <summary>
    /// 会员卡消费响应
    /// </summary>
    public class CardPayResponse
    {
        [JsonProperty("order_id")]
        public string OrderId { get; set; } = "";
        
        [JsonProperty("out_order_id")]
        public string OutOrderId { get; set; } = "";
        
        [JsonProperty("order_price")]
        public decimal OrderPrice { get; set; }
        
        [JsonProperty("card_no")]
        public string CardNo { get; set; } = "";
        
        /// <summary>
        /// Parsed as decimal like QueryCardBalanceResponse.Balance, so a card payment reply also
        /// reports the remaining balance.
        /// </summary>
        [JsonProperty("card_balance")]
        public decimal CardBalance { get; set; }
        
        [JsonProperty("status")]
        public int Status { get; set; }
        
        [JsonProperty("payment_time")]
        public string PaymentTime { get; set; } = "";
    }
}
