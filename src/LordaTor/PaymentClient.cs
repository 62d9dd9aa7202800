/*
 * Exposes each gateway operation as an async method. Each method serializes its request model to
 * JSON, AES-encrypts it with the configured secret, puts the Base64 result in an ApiRequest with
 * the shop channel, and posts it to the base URL plus a fixed path. PostAsync is the single exit
 * point: it sends the envelope, prints the raw reply and deserializes it into ApiResponse<T>. The
 * request's Sign is sent exactly as the caller set it. Each instance creates one HttpClient, which
 * Dispose releases.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LordaTor
{
    /// <summary>
    /// 支付客户端
    /// </summary>
    public class PaymentClient
    {
        /// <summary>
        /// Created in the constructor and shared by every call on this instance until Dispose.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly string _shopChannel;
        private readonly string _aesSecret;
        private readonly string _md5Key;
        /// <summary>
        /// The constructor always assigns this field, so the initializer's value never survives
        /// construction.
        /// </summary>
        private readonly string _baseUrl = "https://shoptest.pay-gateway.example/extapi/pay";
        
        /// <summary>
        /// 初始化支付客户端
        /// </summary>
        /// <param name="shopChannel">渠道编号</param>
        /// <param name="aesSecret">AES加密密钥</param>
        /// <param name="md5Key">MD5加签密钥</param>
        /// <param name="baseUrl">服务基础地址</param>
        public PaymentClient(string shopChannel, string aesSecret, string md5Key, string baseUrl = "https://shoptest.pay-gateway.example/extapi/pay")
        {
            _httpClient = new HttpClient();
            _shopChannel = shopChannel;
            _aesSecret = aesSecret;
            _md5Key = md5Key;
            // Paths are appended by plain concatenation, so a base URL ending in a slash would
            // yield a double slash before the path.
            _baseUrl = baseUrl;
        }
        
        /// <summary>
        /// 扫码被扫支付
        /// </summary>
        public async Task<ApiResponse<ScanPayResponse>> ScanPayAsync(ScanPayRequest request)
        {
            string jsonRequest = JsonConvert.SerializeObject(request);
            // Encrypts the whole serialized request, sign included, so only the shop channel stays
            // readable on the wire.
            string ciphertext = CryptoHelper.AesEncrypt(jsonRequest, _aesSecret);
            
            var apiRequest = new ApiRequest
            {
                ShopChannel = _shopChannel,
                Ciphertext = ciphertext
            };
            
            // Exceptions from encryption, HTTP or JSON parsing are not caught here and reach the
            // caller.
            return await PostAsync<ScanPayResponse>("/scanPay", apiRequest);
        }
        
        /// <summary>
        /// 查询订单
        /// </summary>
        public async Task<ApiResponse<QueryOrderResponse>> QueryOrderAsync(QueryOrderRequest request)
        {
            string jsonRequest = JsonConvert.SerializeObject(request);
            string ciphertext = CryptoHelper.AesEncrypt(jsonRequest, _aesSecret);
            
            var apiRequest = new ApiRequest
            {
                ShopChannel = _shopChannel,
                Ciphertext = ciphertext
            };
            
            // Same encrypt-and-wrap sequence as ScanPayAsync; only the request type, path and Data
            // type differ.
            return await PostAsync<QueryOrderResponse>("/queryOrder", apiRequest);
        }
        
        /// <summary>
        /// 退订单
        /// </summary>
        public async Task<ApiResponse<RefundResponse>> RefundOrderAsync(RefundRequest request)
        {
            string jsonRequest = JsonConvert.SerializeObject(request);
            string ciphertext = CryptoHelper.AesEncrypt(jsonRequest, _aesSecret);
            
            var apiRequest = new ApiRequest
            {
                ShopChannel = _shopChannel,
                Ciphertext = ciphertext
            };
            
            // The refund reply parses into RefundResponse, including rdero_sum and refund_time
            // alongside the payment fields.
            return await PostAsync<RefundResponse>("/refundOrder", apiRequest);
        }
        
        /// <summary>
        /// 查询退款单
        /// </summary>
        public async Task<ApiResponse<QueryRefundResponse>> QueryRefundOrderAsync(QueryRefundRequest request)
        {
            string jsonRequest = JsonConvert.SerializeObject(request);
            string ciphertext = CryptoHelper.AesEncrypt(jsonRequest, _aesSecret);
            
            var apiRequest = new ApiRequest
            {
                ShopChannel = _shopChannel,
                Ciphertext = ciphertext
            };
            
            // Looks up a refund through the queryRefundOrder path, using the fields the caller
            // filled in QueryRefundRequest.
            return await PostAsync<QueryRefundResponse>("/queryRefundOrder", apiRequest);
        }
        
        /// <summary>
        /// 会员卡余额查询
        /// </summary>
        public async Task<ApiResponse<QueryCardBalanceResponse>> QueryCardBalanceAsync(QueryCardBalanceRequest request)
        {
            string jsonRequest = JsonConvert.SerializeObject(request);
            string ciphertext = CryptoHelper.AesEncrypt(jsonRequest, _aesSecret);
            
            var apiRequest = new ApiRequest
            {
                ShopChannel = _shopChannel,
                Ciphertext = ciphertext
            };
            
            // The card password sits inside the ciphertext built above, never in the envelope
            // posted here.
            return await PostAsync<QueryCardBalanceResponse>("/queryCardBalance", apiRequest);
        }
        
        /// <summary>
        /// 会员卡消费
        /// </summary>
        public async Task<ApiResponse<CardPayResponse>> CardPayAsync(CardPayRequest request)
        {
            string jsonRequest = JsonConvert.SerializeObject(request);
            string ciphertext = CryptoHelper.AesEncrypt(jsonRequest, _aesSecret);
            
            var apiRequest = new ApiRequest
            {
                ShopChannel = _shopChannel,
                Ciphertext = ciphertext
            };
            
            // Same sequence as ScanPayAsync, posted to the cardPay path.
            return await PostAsync<CardPayResponse>("/cardPay", apiRequest);
        }
        
        /// <summary>
        /// 发送POST请求
        /// </summary>
        private async Task<ApiResponse<T>> PostAsync<T>(string endpoint, ApiRequest request)
        {
            // The envelope goes out as UTF-8 JSON with just shop_channel and ciphertext.
            var content = new StringContent(
                JsonConvert.SerializeObject(request),
                Encoding.UTF8,
                "application/json");
            
            // The body is read and parsed for any HTTP status, so outcome information comes only
            // from the parsed fields, and a body that is not JSON makes DeserializeObject throw.
            var response = await _httpClient.PostAsync(_baseUrl + endpoint, content);
            var responseBody = await response.Content.ReadAsStringAsync();
            Console.WriteLine("接口返回:"+responseBody);
            // When the body deserializes to null, as an empty body does, a new ApiResponse with
            // empty Code and Message and default Data is returned, so callers never receive null.
            return JsonConvert.DeserializeObject<ApiResponse<T>>(responseBody) ?? new ApiResponse<T>();
        }
        
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Disposes the shared HttpClient, after which further requests on this instance throw
            // ObjectDisposedException.
            _httpClient?.Dispose();
        }
    }
}
