/*
 * Sends typed requests to an HTTP JSON API. Each request is converted to a dictionary, serialized
 * to JSON, encrypted with AES-128-CBC and posted as the Base64 value of a single cipherData body
 * field. Each public method rejects a null request, then passes an operation label, a tracking
 * number taken from the request and an endpoint path to ExecuteBusinessRequest, which does the
 * shared work. Headers carry appId, a millisecond timestamp, a fresh nonce and an HMAC-SHA256 sign
 * computed over that same cipherData. An HTTP error whose body parses as the expected response
 * type is returned as a normal response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Common;
using Common.Enums;
using Newtonsoft.Json;
using PayBLL._Base;
using PayBLL.JiangSuTalent.Model;

namespace NORVADEX.Pay.EvroLin.JiangSuTalent
{
    /// <summary>
    /// 江苏人才渠道接口客户端
    /// </summary>
    public class Api
    {
        /// <summary>
        /// Channel name taken from the enum, used as the log tag on every request this client
        /// sends.
        /// </summary>
        private static readonly string LogTag = Enum_ChannelType.JiangSuTalent.ToString();

        private readonly string api_url;
        private readonly string appId;
        private readonly string appSecret;
        private readonly string aesKey;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="apiUrl">接口地址</param>
        /// <param name="appId">应用ID</param>
        /// <param name="appSecret">应用密钥</param>
        /// <param name="aesKey">AES密钥</param>
        public Api(string apiUrl, string appId, string appSecret, string aesKey)
        {
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                throw new ArgumentException("接口地址不能为空", "apiUrl");
            }
            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new ArgumentException("appId不能为空", "appId");
            }
            if (string.IsNullOrWhiteSpace(appSecret))
            {
                throw new ArgumentException("appSecret不能为空", "appSecret");
            }
            // Counts UTF-8 bytes of the trimmed key rather than characters, so 16 characters that
            // include a non-ASCII one are rejected; passing keys are exactly 128 bits.
            if (string.IsNullOrWhiteSpace(aesKey) || Encoding.UTF8.GetByteCount(aesKey.Trim()) != 16)
            {
                throw new ArgumentException("AES密钥必须为16位字符串", "aesKey");
            }

            // Values are stored trimmed, so encryption and signing use exactly the key and secret
            // that were validated.
            this.api_url = apiUrl.Trim();
            this.appId = appId.Trim();
            this.appSecret = appSecret.Trim();
            this.aesKey = aesKey.Trim();
        }

        /// <summary>
        /// 查询个人余额
        /// </summary>
        public BaseResponse<UserBalanceData> GetUserBalance(UserBalanceRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // The tracking number handed to the logging helper is userId here; the order methods
            // use orderNumber and the refund methods use refundNumber.
            return ExecuteBusinessRequest<UserBalanceRequest, UserBalanceData>(
                "查询用户余额",
                request.userId,
                "/tripartite/api/get-user-balance",
                request);
        }

        /// <summary>
        /// 同步支付订单
        /// </summary>
        public BaseResponse<bool?> SyncPayOrder(SyncPayOrderRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            return ExecuteBusinessRequest<SyncPayOrderRequest, bool?>(
                "支付",
                request.orderNumber,
                "/tripartite/api/sync-pay-order",
                request);
        }

        /// <summary>
        /// 查询订单支付详情
        /// </summary>
        public BaseResponse<OrderPayInfoData> GetOrderPayInfo(OrderPayInfoRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            return ExecuteBusinessRequest<OrderPayInfoRequest, OrderPayInfoData>(
                "查询",
                request.orderNumber,
                "/tripartite/api/get-order-pay-info",
                request);
        }

        /// <summary>
        /// 申请退款
        /// </summary>
        public BaseResponse<bool?> ApplyOrderRefund(RefundRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            return ExecuteBusinessRequest<RefundRequest, bool?>(
                "退款",
                request.refundNumber,
                "/tripartite/api/apply-order-refund",
                request);
        }

        /// <summary>
        /// 查询退款详情
        /// </summary>
        public BaseResponse<RefundInfoData> GetOrderRefundInfo(RefundInfoRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            return ExecuteBusinessRequest<RefundInfoRequest, RefundInfoData>(
                "查询退款",
                request.refundNumber,
                "/tripartite/api/get-order-refund-info",
                request);
        }

        private BaseResponse<TData> ExecuteBusinessRequest<TRequest, TData>(string operationName, string trackingNo, string path, TRequest request)
        {
            // The payload is encrypted once, before the call, and the same cipherData string goes
            // both into the body and into the signature.
            var requestDictionary = DictionaryHelper.GetDictionary(request, false, true);
            var rawData = JsonConvert.SerializeObject(requestDictionary);
            var cipherData = AesEncrypt(rawData);

            return ExecuteWithErrorBodyFallback(() =>
            {
                // Headers are built inside the delegate, so the timestamp and nonce are generated
                // when the request actually runs.
                return HttpLogHelper.ExecuteRequest<BaseResponse<TData>>(
                    LogTag,
                    operationName,
                    trackingNo,
                    BuildUrl(path),
                    new Dictionary<string, object>
                    {
                        { "cipherData", cipherData }
                    },
                    BuildSignedHeaders(cipherData),
                    null,
                    HttpMethodEnums.POST,
                    ContentType.Json);
            });
        }

        private Dictionary<string, string> BuildSignedHeaders(string cipherData)
        {
            // Invariant culture keeps the timestamp a plain digit string, so the signed text
            // matches the header value exactly.
            var timestamp = GetUnixTimestampMilliseconds().ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The "N" format yields 32 hex digits with no hyphens, giving a new nonce per request.
            var nonce = Guid.NewGuid().ToString("N");

            return new Dictionary<string, string>
            {
                { "appId", appId },
                { "timestamp", timestamp },
                { "nonce", nonce },
                { "sign", BuildSign(cipherData, timestamp, nonce) }
            };
        }

        private string BuildSign(string cipherData, string timestamp, string nonce)
        {
            // Ordinal sorting fixes the order appId, cipherData, nonce, timestamp regardless of
            // insertion order.
            var signParameters = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "appId", appId },
                { "cipherData", cipherData },
                { "nonce", nonce },
                { "timestamp", timestamp }
            };

            // Builds text such as appId=A&cipherData=C&nonce=N&timestamp=T with raw, unencoded
            // values.
            var signRawText = string.Join("&", signParameters.Select(kv => kv.Key + "=" + kv.Value));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(appSecret)))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(signRawText));
                // The 32-byte HMAC becomes a 64-character lowercase hex string.
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        private string AesEncrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentException("待加密报文不能为空", "plainText");
            }

            using (var aes = new RijndaelManaged())
            {
                // The constructor guarantees 16 UTF-8 bytes here, which selects AES-128.
                aes.Key = Encoding.UTF8.GetBytes(aesKey);
                // The IV string is 16 ASCII characters, so its UTF-8 bytes are the 16-byte block
                // size CBC needs; every message uses this same IV.
                aes.IV = Encoding.UTF8.GetBytes("9kS2pG7dA5zR8cN4");
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                var plainBytes = Encoding.UTF8.GetBytes(plainText);
                // PKCS7 pads up to the next 16-byte multiple. For example, 20 bytes of JSON become
                // 32 cipher bytes, which Base64 turns into 44 characters.
                var cipherBytes = aes.CreateEncryptor().TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                return Convert.ToBase64String(cipherBytes);
            }
        }

        private string BuildUrl(string path)
        {
            // Trimming both sides leaves exactly one slash between base and path, whether or not
            // either one already has a slash at the join.
            return api_url.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        private static long GetUnixTimestampMilliseconds()
        {
            // Subtraction ignores DateTime.Kind, so this yields milliseconds since the Unix epoch
            // in UTC; the cast drops any fractional part.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        /// <summary>
        /// 接口以 HTTP 错误状态返回业务错误体时，从响应体恢复业务错误结构；
        /// 无法恢复时保留原始 HTTP 异常。
        /// </summary>
        private static TResponse ExecuteWithErrorBodyFallback<TResponse>(Func<TResponse> requestAction)
        {
            try
            {
                return requestAction();
            }
            catch (WebException ex)
            {
                // Only a string stored under the ResponseBody key in the exception's Data is used;
                // any other value or a missing key leads to the rethrow.
                var responseBody = ex.Data.Contains("ResponseBody") ? ex.Data["ResponseBody"] as string : null;
                if (!string.IsNullOrWhiteSpace(responseBody))
                {
                    try
                    {
                        // A body of the literal JSON null deserializes to null and also falls
                        // through to the rethrow.
                        var response = JsonConvert.DeserializeObject<TResponse>(responseBody);
                        if (response != null)
                        {
                            return response;
                        }
                    }
                    catch (Exception)
                    {
                        // 非 JSON 响应体保留原始 HTTP 异常，避免吞掉真实错误
                    }
                }

                // A bare throw keeps the original WebException and its stack trace for callers.
                throw;
            }
        }
    }
}
