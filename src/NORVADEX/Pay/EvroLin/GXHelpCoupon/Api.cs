/*
 * Wraps a remote card and coupon HTTP API. The constructor checks and trims the endpoint and
 * credentials. Each public business call checks its request, then goes through
 * ExecuteBusinessRequest. That method gets an access token from a process-wide cache, posts the
 * request as JSON with fresh tracing headers, and retries once with a new token when the reply
 * code is 1004 or 1005. ExecuteWithErrorBodyFallback wraps every HTTP call. When a WebException
 * carries a response body that parses into the expected type, it returns that parsed body instead
 * of the exception.
 */
using Common;
using Common.Enums;
using Newtonsoft.Json;
using PayBLL._Base;
using PayBLL.GXHelpCoupon.Model;
using System;
using System.Collections.Generic;
using System.Net;

namespace NORVADEX.Pay.EvroLin.GXHelpCoupon
{
    public class Api
    {
        /// <summary>
        /// AccessToken 提前 60 秒失效。
        /// </summary>
        private const int TokenSafetySeconds = 60;

        private static readonly string LogTag = Enum_ChannelType.TLPayTicketBalanceQuery.ToString();

        /// <summary>
        /// Static, so the lock and the cache are shared by every Api instance in the process.
        /// Instances with the same base URL and appId reuse one token, and all token reads and
        /// writes go through this lock.
        /// </summary>
        private static readonly object TokenLock = new object();
        private static readonly Dictionary<string, CachedToken> TokenCache = new Dictionary<string, CachedToken>();

        private readonly string api_url;
        private readonly string appId;
        private readonly string appSecret;

        /// <summary>
        /// Any blank argument throws ArgumentException. Values are trimmed so that URL building and
        /// the cache key never carry stray whitespace.
        /// </summary>
        public Api(string apiUrl, string appId, string appSecret)
        {
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                throw new ArgumentException("接口地址不能为空", nameof(apiUrl));
            }
            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new ArgumentException("appId不能为空", nameof(appId));
            }
            if (string.IsNullOrWhiteSpace(appSecret))
            {
                throw new ArgumentException("appSecret不能为空", nameof(appSecret));
            }

            this.api_url = apiUrl.Trim();
            this.appId = appId.Trim();
            this.appSecret = appSecret.Trim();
        }

        /// <summary>
        /// 获取应用认证令牌 AccessToken。
        /// </summary>
        public BaseResponse<AccessTokenData> GetAccessToken()
        {
            AccessTokenRequest request = new AccessTokenRequest
            {
                appId = appId,
                appSecret = appSecret
            };

            return ExecuteWithErrorBodyFallback(() => HttpLogHelper.ExecuteRequest<AccessTokenRequest, BaseResponse<AccessTokenData>>(
                LogTag,
                "获取accessToken",
                appId,
                BuildUrl("/auth/token"),
                request,
                BuildCommonHeaders(),
                null,
                HttpMethodEnums.POST,
                ContentType.JSON));
        }

        /// <summary>
        /// 查询会员卡券可消费总额。
        /// </summary>
        public BaseResponse<CardBalanceData> QueryCardBalance(CardBalanceQueryRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            // Comparing the two blank flags enforces exactly one value. Both blank or both filled
            // gives true and throws. A mobile with a blank ciphertext gives false vs true and
            // passes.
            if (string.IsNullOrWhiteSpace(request.mobile) == string.IsNullOrWhiteSpace(request.payCodeCiphertext))
            {
                throw new ArgumentException("mobile 与 payCodeCiphertext 必须且只能填写一个");
            }

            // When mobile is null, the literal "pay-code" becomes the tracking value passed to the
            // logging helper.
            return ExecuteBusinessRequest<CardBalanceQueryRequest, CardBalanceData>("查询会员卡券可消费总额", request.mobile ?? "pay-code", "/accounts/card-balance/query", request);
        }

        /// <summary>
        /// 亮码支付。
        /// </summary>
        public BaseResponse<CodePayData> CodePay(CodePayRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return ExecuteBusinessRequest<CodePayRequest, CodePayData>("亮码支付", request.externalOrderNo, "/orders/code-pay", request);
        }

        /// <summary>
        /// 取消订单。
        /// </summary>
        public BaseResponse<CancelOrderData> CancelOrder(CancelOrderRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return ExecuteBusinessRequest<CancelOrderRequest, CancelOrderData>("取消订单", request.externalOrderNo, "/orders/cancel", request);
        }

        /// <summary>
        /// 查询订单或退款订单详情。
        /// </summary>
        public BaseResponse<OrderDetailData> QueryOrderDetail(OrderQueryDetailRequest request, OrderQueryType queryType)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // queryType only changes the operation name for logging; the endpoint and body are the
            // same for both kinds.
            string operationName = queryType == OrderQueryType.Refund ? "查询退款订单" : "查询订单";
            return ExecuteBusinessRequest<OrderQueryDetailRequest, OrderDetailData>(operationName, request.externalOrderNo, "/orders/query-detail", request);
        }

        /// <summary>
        /// Token fetch failures throw out of here before any request is sent. The request object is
        /// flattened into a dictionary by DictionaryHelper before posting. canRetry limits the
        /// token refresh to one extra attempt.
        /// </summary>
        private BaseResponse<TData> ExecuteBusinessRequest<TRequest, TData>(string operationName, string trackingNo, string path, TRequest request, bool canRetry = true)
        {
            string token = GetAccessTokenInternal();
            Dictionary<string, object> requestData = DictionaryHelper.GetDictionary(request, false, true);
            BaseResponse<TData> response = ExecuteWithErrorBodyFallback(() => HttpLogHelper.ExecuteRequest<BaseResponse<TData>>(
                LogTag,
                operationName,
                trackingNo,
                BuildUrl(path),
                requestData,
                BuildCommonHeaders(),
                token,
                HttpMethodEnums.POST,
                ContentType.JSON));

            // On code 1004 or 1005 the cached token is dropped and the call repeated once with
            // canRetry false. A second 1004 or 1005 is returned to the caller as is. Headers are
            // rebuilt for the retry.
            if (canRetry && response != null && (response.code == 1004 || response.code == 1005))
            {
                InvalidateAccessToken();
                return ExecuteBusinessRequest<TRequest, TData>(operationName, trackingNo, path, request, false);
            }

            return response;
        }

        /// <summary>
        /// The whole check-and-fetch runs under the lock, so concurrent callers with an expired
        /// token wait for one fetch instead of each fetching. A null reply, success false, a
        /// non-zero code or a blank token throws a plain Exception.
        /// </summary>
        private string GetAccessTokenInternal()
        {
            lock (TokenLock)
            {
                CachedToken cachedToken;
                string cacheKey = GetTokenCacheKey();
                if (TokenCache.TryGetValue(cacheKey, out cachedToken) && cachedToken.ExpiresAtUtc > DateTime.UtcNow)
                {
                    return cachedToken.Value;
                }

                BaseResponse<AccessTokenData> response = GetAccessToken();
                if (response == null)
                {
                    throw new Exception("获取accessToken失败：接口未返回数据");
                }
                if (!response.success || response.code != 0 || response.data == null || string.IsNullOrWhiteSpace(response.data.accessToken))
                {
                    throw new Exception(string.Format("获取accessToken失败，code:{0}，message:{1}", response.code, response.message));
                }

                // Example: expiresIn 7200 caches for 7140 seconds. expiresIn 30 would give -30,
                // which Math.Max raises to 1 second.
                int cacheSeconds = Math.Max(1, response.data.expiresIn - TokenSafetySeconds);
                cachedToken = new CachedToken
                {
                    Value = response.data.accessToken,
                    ExpiresAtUtc = DateTime.UtcNow.AddSeconds(cacheSeconds)
                };
                TokenCache[cacheKey] = cachedToken;
                return cachedToken.Value;
            }
        }

        private void InvalidateAccessToken()
        {
            lock (TokenLock)
            {
                TokenCache.Remove(GetTokenCacheKey());
            }
        }

        /// <summary>
        /// Built again on every HTTP attempt, so each request, including a retry, gets its own
        /// request id, millisecond timestamp and nonce.
        /// </summary>
        private Dictionary<string, string> BuildCommonHeaders()
        {
            return new Dictionary<string, string>
            {
                { "X-Request-Id", Guid.NewGuid().ToString() },
                { "X-Timestamp", GetUnixTimestampMilliseconds().ToString() },
                { "X-Nonce", Guid.NewGuid().ToString("N") }
            };
        }

        /// <summary>
        /// Adds the /openapi/v1 prefix only when the configured base lacks it, case-insensitively.
        /// Example: "host/" becomes "host/openapi/v1/auth/token", and "host/openapi/v1" stays as it
        /// is before the path is appended.
        /// </summary>
        private string BuildUrl(string path)
        {
            string baseUrl = api_url.TrimEnd('/');
            if (!baseUrl.EndsWith("/openapi/v1", StringComparison.OrdinalIgnoreCase))
            {
                baseUrl += "/openapi/v1";
            }
            return baseUrl + "/" + path.TrimStart('/');
        }

        /// <summary>
        /// The URL part is lowercased and the trailing slash trimmed, but appId keeps its case. The
        /// /openapi/v1 suffix is not normalised, so "host" and "host/openapi/v1" give separate
        /// cache entries.
        /// </summary>
        private string GetTokenCacheKey()
        {
            return api_url.TrimEnd('/').ToLowerInvariant() + "|" + appId;
        }

        private static long GetUnixTimestampMilliseconds()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        /// <summary>
        /// Only a WebException is handled. A body stored under Data["ResponseBody"] that
        /// deserializes to a non-null TResponse is returned as a normal reply, so an error status
        /// with a JSON body can still reach the 1004/1005 retry check. Otherwise the original
        /// exception is rethrown with its stack intact.
        /// </summary>
        private static TResponse ExecuteWithErrorBodyFallback<TResponse>(Func<TResponse> requestAction)
        {
            try
            {
                return requestAction();
            }
            catch (WebException ex)
            {
                string responseBody = ex.Data.Contains("ResponseBody") ? ex.Data["ResponseBody"] as string : null;
                if (!string.IsNullOrWhiteSpace(responseBody))
                {
                    try
                    {
                        TResponse response = JsonConvert.DeserializeObject<TResponse>(responseBody);
                        if (response != null)
                        {
                            return response;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// One token value with its local expiry, already shortened by TokenSafetySeconds.
        /// </summary>
        private class CachedToken
        {
            public string Value { get; set; }
            public DateTime ExpiresAtUtc { get; set; }
        }
    }
}
