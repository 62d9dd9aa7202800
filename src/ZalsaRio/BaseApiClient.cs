/*
 * Wraps one SdkRestClient, built from the base URL, keys, IV and app id given to the constructor,
 * and exposes Get, Post, Put and Delete that return the response as T. Each verb has a short
 * overload that passes null extra headers. The full overload runs GenerateHeaders and hands the
 * path, the headers and either query parameters or a body to the matching SdkRestClient method.
 * The only shared state is that client, created once and reused by every call.
 */
namespace ZalsaRio
{
    using System.Collections.Generic;
    using ZalsaRio.common;
    using ZalsaRio.common.util;

    public class BaseApiClient
    {
        /// <summary>
        /// Created once in the constructor, so the signing, encryption and app settings it holds
        /// apply to every request made through this instance.
        /// </summary>
        private SdkRestClient _sdkRestClient;

        public BaseApiClient(string baseUrl, string signKey, string verifySignKey, string encryptKey,
                             string encryptIV, string appId)
        {
            _sdkRestClient =
                    new SdkRestClient(baseUrl, signKey, verifySignKey, encryptKey, encryptIV, appId);
        }

        public T Get<T>(string path, string accessToken, IDictionary<string, string> requestParams)
        {
            return Get<T>(path, accessToken, requestParams, null);
        }

        public T Get<T>(string path, string accessToken, IDictionary<string, string> requestParams,
                           IDictionary<string, string> extraHeaders)
        {
            IDictionary<string, string> headers = GenerateHeaders(accessToken, extraHeaders);

            return _sdkRestClient.Get<T>(path, headers, requestParams);
        }

        public T Post<T>(string path, string accessToken, object body)
        {
            return Post<T>(path, accessToken, body, null);
        }

        public T Post<T>(string path, string accessToken, object body,
                         IDictionary<string, string> extraHeaders)
        {
            IDictionary<string, string> headers = GenerateHeaders(accessToken, extraHeaders);

            return _sdkRestClient.Post<T>(path, headers, body);
        }

        public T Put<T>(string path, string accessToken, object body)
        {
            return Put<T>(path, accessToken, body, null);
        }

        public T Put<T>(string path, string accessToken, object body, IDictionary<string, string> extraHeaders)
        {
            IDictionary<string, string> headers = GenerateHeaders(accessToken, extraHeaders);

            return _sdkRestClient.Put<T>(path, headers, body);
        }

        public T Delete<T>(string path, string accessToken, IDictionary<string, string> requestParams)
        {
            return Delete<T>(path, accessToken, requestParams, null);
        }

        public T Delete<T>(string path, string accessToken, IDictionary<string, string> requestParams,
                           IDictionary<string, string> extraHeaders)
        {
            IDictionary<string, string> headers = GenerateHeaders(accessToken, extraHeaders);

            return _sdkRestClient.Delete<T>(path, headers, requestParams);
        }

        private static IDictionary<string, string> GenerateHeaders(string accessToken,
                                                                   IDictionary<string, string> extraHeaders)
        {
            // The caller's dictionary is written into directly, so the token and bank headers
            // added below stay in it after the call; when null, a fresh LinkedHashMap is used
            // instead.
            IDictionary<string, string> headers = extraHeaders ?? new LinkedHashMap<string, string>();

            // A non-null token overwrites any x-aob-access-token already in the extra headers; a
            // null token leaves the headers as they are.
            if (accessToken != null)
            {
                headers["x-aob-access-token"] = accessToken;
            }

            // A caller-supplied x-aob-bankID wins; BCS is filled in only when the key is absent.
            if (!headers.ContainsKey("x-aob-bankID"))
            {
                headers["x-aob-bankID"] = "BCS";
            }

            return headers;
        }
    }
}
