/*
 * Wraps a gift-card payment HTTP service: the order, query, refund and balance calls sign their
 * request with the app secret and send it with a token header. The token comes from
 * GetTokenInternal, which reads it from a Redis-backed cache under one fixed key. When that key is
 * empty or stale, it logs in with the configured account and password, may refresh the token, and
 * caches it for 200 seconds less than its reported lifetime. A business call that gets code 401
 * blanks the cached token and calls itself once more, which forces a fresh login on that retry.
 */
using Common;
using Common.Enums;
using PayBLL._Base;
using PayBLL.DORTATECGiftCard.Model;
using System;
using System.Collections.Generic;
using Utility.StackExchangeRedis;

namespace NORVADEX.Pay.EvroLin.DORTATECGiftCard
{
    /// <summary>
    /// Holds one set of credentials per instance, but the token cache key and the local expiry are
    /// shared by every instance.
    /// </summary>
    public class Api
    {
        #region 私有字段
        private string api_url { get; set; }
        private string appKey { get; set; }
        private string appSecrect { get; set; }
        private string account { get; set; }
        private string pwd { get; set; }
        #endregion
        #region Func
        /// <summary>
        /// Constant key, so all instances read and overwrite the same cached token whichever
        /// account they log in with.
        /// </summary>
        private readonly string tokenkey = "121_token";
        CsRedisHelper cache = new CsRedisHelper(13);
        #endregion
        #region 构造函数
        public Api(string _apiUrl, string _appKey, string _appSecrect, string _account, string _pwd)
        {
            api_url = _apiUrl;
            appKey = _appKey;
            appSecrect = _appSecrect;
            account = _account;
            pwd = _pwd;
        }
        #endregion

        #region 基本接口方法
        /// <summary>
        /// 获取token
        /// </summary>
        public GetTokenResponse GetToken(GetTokenRequest request)
        {
            string url = api_url + "/ge-ms-auth/auth/getToken";
            // Account and password go as a JSON body sent with HttpMethodEnums.GET;
            // GetTokenInternal reads data.token and data.expirationTime from the response.
            var body = new Dictionary<string, object> {
                {"account",request.account },
                {"password",request.password }
            };
            var header = new Dictionary<string, string>()
            {
                { "api-version", "1.0"},
            };
            return HttpLogHelper.ExecuteRequest<GetTokenResponse>("DORTATECGiftCard", "获取token", request.account, url, body, header, null, HttpMethodEnums.GET, ContentType.Json);
        }
        /// <summary>
        /// Process-wide local expiry of the cached token. It starts at type initialisation, so the
        /// first GetTokenInternal call always sees it as passed and takes the locked path.
        /// </summary>
        private static DateTime tokenDt = DateTime.Now;
        /// <summary>
        /// Serialises token fetches within the process so concurrent callers don't all log in at
        /// once.
        /// </summary>
        private static readonly object _tokenLock = new object();

        public GetTokenResponse RefreshToken(RefreshTokenRequest request, string oldToken)
        {
            // The same four parameters travel in the query string and inside the signature.
            string url = api_url + "/ge-ms-auth/auth/refreshToken?sysCode=" + request.sysCode + "&appKey=" + request.appKey + "&timeStamp=" + request.timeStamp + "&nonce=" + request.nonce;
            // Keys are listed in alphabetical order (appKey, nonce, sysCode, timeStamp), then
            // key=appSecrect is appended; the result is MD5-hashed and upper-cased.
            string str = "appKey=" + request.appKey + "&nonce=" + request.nonce + "&sysCode=" + request.sysCode + "&timeStamp=" + request.timeStamp + "&key=" + appSecrect;
            str = EncryptHelper.Md5(str).ToUpper();
            var header = new Dictionary<string, string>()
            {
                {"token", oldToken },
                { "sign", str},
                { "api-version", "1.0"},
            };
            return HttpLogHelper.ExecuteRequest<GetTokenResponse>("DORTATECGiftCard", "刷新token", "刷新token", url, null, header, null, HttpMethodEnums.GET, ContentType.Json);
        }
        #endregion


        #region 三个业务接口

        /// <summary>
        /// 接口下单
        /// </summary>
        public OrderResponse CreateOrder(OrderRequest request, bool canReq = true)
        {
            string url = api_url + "/ge-ms-pay/api/unified/order";
            // Sign is built by SignToolHelper from the request fields and app secret, lower-cased,
            // and stored on the request object before the token is fetched; the retry recomputes
            // it on the same object.
            request.sign = SignToolHelper.GetSign_SortDic_MD5(request, appSecrect).ToLower();

            string token = GetTokenInternal();

            var header = new Dictionary<string, string>()
            {
                { "token", token}
            };
            var res = HttpLogHelper.ExecuteRequest<OrderRequest, OrderResponse>("DORTATECGiftCard", "下单", request.mchGlideNo, url, request, header, null, HttpMethodEnums.POST, ContentType.Json);
            // On 401 the cached token is blanked so GetTokenInternal's empty check forces a new
            // login; passing false prevents a further retry, so at most two requests go out.
            if (res.code == 401 & canReq)
            {
                cache.StringSet(tokenkey, "");
                return CreateOrder(request, false);
            }
            return res;
        }
        /// <summary>
        /// 查询订单
        /// </summary>
        public QueryResponse QueryOrder(QueryRequest request, bool canReq = true)
        {
            string url = api_url + "/ge-ms-pay/api/unified/query";
            request.sign = SignToolHelper.GetSign_SortDic_MD5(request, appSecrect).ToLower();

            string token = GetTokenInternal();

            var header = new Dictionary<string, string>()
            {
                { "token", token}
            };
            var res = HttpLogHelper.ExecuteRequest<QueryRequest, QueryResponse>("DORTATECGiftCard", "查询", request.mchGlideNo, url, request, header, null, HttpMethodEnums.POST, ContentType.Json);
            // Same single-retry rule as CreateOrder.
            if (res.code == 401 & canReq)
            {
                cache.StringSet(tokenkey, "");
                return QueryOrder(request, false);
            }
            return res;
        }
        /// <summary>
        /// 整单接口退款
        /// </summary>
        public RefundResponse RefundOrder(RefundRequest request, bool canReq = true)
        {
            string url = api_url + "/ge-ms-pay/api/unified/refund";
            request.sign = SignToolHelper.GetSign_SortDic_MD5(request, appSecrect).ToLower();

            string token = GetTokenInternal();

            var header = new Dictionary<string, string>()
            {
                { "token", token}
            };
            var res = HttpLogHelper.ExecuteRequest<RefundRequest, RefundResponse>("DORTATECGiftCard", "退款", request.mchGlideNo, url, request, header, null, HttpMethodEnums.POST, ContentType.Json);
            if (res.code == 401 & canReq)
            {
                cache.StringSet(tokenkey, "");
                return RefundOrder(request, false);
            }
            return res;
        }
        /// <summary>
        /// 查询余额
        /// </summary>
        public QueryBalanceResponse QueryBalance(QueryBalanceRequest request, bool canReq = true)
        {
            string url = api_url + "/ge-ms-pay/api/mcp/getCouponAccount";
            request.sign = SignToolHelper.GetSign_SortDic_MD5(request, appSecrect).ToLower();

            string token = GetTokenInternal();

            var header = new Dictionary<string, string>()
            {
                { "token", token}
            };
            // Logged against request.payCode, as this request has no mchGlideNo.
            var res = HttpLogHelper.ExecuteRequest<QueryBalanceRequest, QueryBalanceResponse>("DORTATECGiftCard", "余额查询", request.payCode, url, request, header, null, HttpMethodEnums.POST, ContentType.Json);
            if (res.code == 401 & canReq)
            {
                cache.StringSet(tokenkey, "");
                return QueryBalance(request, false);
            }
            return res;
        }

        #endregion
        #region internal method
        /// <summary>
        /// Double-checked pattern: the unlocked test skips locking while a non-empty token is
        /// cached and tokenDt is ahead; the test inside the lock returns a token another thread has
        /// just stored.
        /// </summary>
        private string GetTokenInternal()
        {
            string token = cache.StringGet(tokenkey);
            if (tokenkey == null || string.IsNullOrEmpty(token) || tokenDt <= DateTime.Now)
            {
                lock (_tokenLock)
                {
                    token = cache.StringGet(tokenkey);
                    if (tokenkey != null && !string.IsNullOrEmpty(token) && tokenDt > DateTime.Now)
                    {
                        return token;
                    }

                    var gettoken = GetToken(new GetTokenRequest() { account = account, password = pwd });
                    // A non-200 login throws, and the business methods don't catch it, so their
                    // caller gets the exception.
                    if (gettoken.code != 200)
                    {
                        throw new Exception("获取token接口调用有误[" + (gettoken?.msg ?? "未知错误") + "]");
                    }
                    token = gettoken.data.token;
                    //想办法刷新token
                    try
                    {
                        // Keeps a 200-second margin: expirationTime 7200 gives exr 7000, so the
                        // token is cached for 7000 s and tokenDt is set 7000 s ahead.
                        long exr = gettoken.data.expirationTime - 200;
                        // A lifetime of 200 or less leaves no usable window, so a refresh is
                        // attempted with the new token; if the refresh fails, the login token is
                        // still used.
                        if (exr <= 0)
                        {
                            var rtrequest = new RefreshTokenRequest()
                            {
                                appKey = this.appKey,
                                nonce = RandomHelper.GetRandomNumber(16),
                                sysCode = "pay",
                                timeStamp = ((long)(System.DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString()//时间戳（毫秒）
                            };
                            gettoken = RefreshToken(rtrequest, token);
                            //刷新失败使用原token
                            if (gettoken != null && gettoken.code == 200)
                            {
                                exr = gettoken.data.expirationTime - 200;
                                token = gettoken.data.token;
                            }
                        }
                        // TimeSpan's seconds argument is an int, so exr is clamped before the
                        // cast.
                        if (exr > int.MaxValue)
                        {
                            exr = int.MaxValue;
                        }
                        // If exr is still not positive, nothing is cached and tokenDt stays in the
                        // past, so the next call logs in again.
                        if (exr > 0)
                        {
                            cache.StringSet(tokenkey, token, new TimeSpan(0, 0, (int)exr));
                            tokenDt = DateTime.Now.AddSeconds(exr);
                        }
                    }
                    catch (Exception e)
                    {
                        // Refresh or caching errors are only logged; the token obtained so far is
                        // still returned.
                        LoggerHelper.PayLog("DORTATECGiftCard", "GetTokenInternal刷新token异常：" + e.Message + e.InnerException?.Message);
                    }
                }
            }
            return token;
        }
        #endregion
    }
}
