/*
 * Wraps GET, POST, PUT and DELETE calls so that each request carries an x-aob-signature header and
 * each response's bizContent is decrypted into the caller's type. The signature covers chosen
 * headers plus either the query parameters or the encrypted body. Request bodies are turned into
 * JSON, encrypted with SmHelper using the configured key and IV, and wrapped in a BizContent. When
 * a verify key was given, the signed-response HttpUtil calls are used, and the digest of the
 * returned BizContent is checked before decryption. Each public method runs in this order: encrypt
 * the body, sign (which may add x-aob-appID), send, optionally verify, then decrypt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaRio.common.http;
using ZalsaRio.common.util;

namespace ZalsaRio.common
{
    /// <summary>
    /// Signs request headers and parameters, encrypts bodies, and when a verify key is set checks
    /// response signatures before decrypting.
    /// </summary>
    public class SdkRestClient
    {
        private string baseUrl;
        private string signKey;
        /// <summary>
        /// A null value turns off every response signature check; a non-null value picks the
        /// signed-response HttpUtil calls.
        /// </summary>
        private string verifySignKey;
        /// <summary>
        /// The same key and IV encrypt request bodies and decrypt responses.
        /// </summary>
        private string encryptKey;
        private string encryptIV;
        /// <summary>
        /// Sent as x-aob-appID only when the caller's headers lack that key.
        /// </summary>
        private string appId;

        /// <summary>
        /// Only these headers, in this order, go into the request signature; all other headers are
        /// unsigned.
        /// </summary>
        private static List<string> signHeader = new List<string> { "Authorization", "x-aob-appID", "x-aob-bankID", "x-aob-customer-last-logger-time", "x-aob-customer-ip-address", "x-aob-interaction-id", "x-aob-access-token", "x-customer-user-agent", "x-idempotency-key" };

        /// <summary>
        /// Arguments are stored without checks, so a null only fails later, at the call that uses
        /// it.
        /// </summary>
        public SdkRestClient(string baseUrl, string signKey, string verifySignKey, string encryptKey, string encryptIV, string appId)
        {
            this.baseUrl = baseUrl;
            this.signKey = signKey;
            this.verifySignKey = verifySignKey;
            this.encryptKey = encryptKey;
            this.encryptIV = encryptIV;
            this.appId = appId;
        }

        public T Get<T>(string path, IDictionary<string, string> headers, IDictionary<string, string> requestParams)
        {
            // Signs the same params dictionary that is then sent, so the query parameters and the
            // signature cannot drift apart.
            headers = RebuildHeaders(headers, requestParams);

            BizContent data;
            // With no verify key, the response is decrypted without any signature check.
            if (verifySignKey != null)
            {
                var signedBizContent = HttpUtil.GetWithSignature(baseUrl + "/" + path, headers, requestParams);
                // The check runs over the BizContent as received, still encrypted, before anything
                // is decrypted.
                data = signedBizContent.BizContent;

                if (!VerifySign(data, signedBizContent.Signature))
                    throw new Org.BouncyCastle.Security.SignatureException();
            }
            else
            {
                data = HttpUtil.Get<BizContent>(baseUrl + "/" + path, headers, requestParams);
            }

            // data.bizContent is the encrypted string; failures other than IOException come back
            // as EncryptionException.
            return DecryptData<T>(data.bizContent);
        }

        public T Post<T>(string path, IDictionary<string, string> headers, object body)
        {
            // A null body is sent without bizContent and is signed from headers alone.
            BizContent bizContent = body == null ? null : EncryptDataAsBizContent(body);
            // Signs the encrypted bizContent through its dictionary form, not the plaintext body.
            headers = RebuildHeaders(headers, bizContent);

            BizContent data;
            if (verifySignKey != null)
            {
                var signedBizContent = HttpUtil.PostWithSignature(baseUrl + "/" + path, headers, bizContent);
                data = signedBizContent.BizContent;

                if (!VerifySign(data, signedBizContent.Signature))
                    throw new Org.BouncyCastle.Security.SignatureException();
            }
            else
            {
                data = HttpUtil.Post<BizContent>(baseUrl + "/" + path, headers, bizContent);
            }

            return DecryptData<T>(data.bizContent);
        }

        public T Put<T>(string path, IDictionary<string, string> headers, object body)
        {
            // Same flow as Post, including a null body giving a headers-only signature.
            BizContent bizContent = body == null ? null : EncryptDataAsBizContent(body);
            headers = RebuildHeaders(headers, bizContent);

            BizContent data;
            if (verifySignKey != null)
            {
                var signedBizContent = HttpUtil.PutWithSignature(baseUrl + "/" + path, headers, bizContent);
                data = signedBizContent.BizContent;

                if (!VerifySign(data, signedBizContent.Signature))
                    throw new Org.BouncyCastle.Security.SignatureException();
            }
            else
            {
                data = HttpUtil.Put<BizContent>(baseUrl + "/" + path, headers, bizContent);
            }

            return DecryptData<T>(data.bizContent);
        }

        public T Delete<T>(string path, IDictionary<string, string> headers, IDictionary<string, string> requestParams)
        {
            // Same flow as Get, with params signed and then sent.
            headers = RebuildHeaders(headers, requestParams);

            BizContent data;
            if (verifySignKey != null)
            {
                var signedBizContent = HttpUtil.DeleteWithSignature(baseUrl + "/" + path, headers, requestParams);
                data = signedBizContent.BizContent;

                if (!VerifySign(data, signedBizContent.Signature))
                    throw new Org.BouncyCastle.Security.SignatureException();
            }
            else
            {
                data = HttpUtil.Delete<BizContent>(baseUrl + "/" + path, headers, requestParams);
            }

            return DecryptData<T>(data.bizContent);
        }

        private BizContent EncryptDataAsBizContent(object o)
        {
            var encryptedData = EncryptData(o);
            return new BizContent { bizContent = encryptedData };
        }

        private string EncryptData(object o)
        {
            try
            {
                // The object goes to JSON first; DecryptJsonObject reverses both steps on the way
                // back.
                return SmHelper.Encrypt(JsonUtil.ToJson(o), this.encryptKey, this.encryptIV);
            }
            catch (System.IO.IOException)
            {
                // IOException passes through unchanged so callers can tell I/O failures apart from
                // crypto failures.
                throw;
            }
            catch (Exception e)
            {
                // Only the message is carried into EncryptionException; the caught exception is
                // not attached.
                throw new Org.BouncyCastle.Security.EncryptionException(e.Message);
            }
        }

        private T DecryptData<T>(string encryptedData)
        {
            try
            {
                return SmHelper.DecryptJsonObject<T>(encryptedData, this.encryptKey, this.encryptIV);
            }
            catch (System.IO.IOException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new Org.BouncyCastle.Security.EncryptionException(e.Message);
            }
        }

        /// <summary>
        /// The caller's headers dictionary is changed in place: x-aob-appID may be added and
        /// x-aob-signature is set.
        /// </summary>
        private IDictionary<string, string> RebuildHeaders(IDictionary<string, string> headers, IDictionary<string, string> requestParams)
        {
            // A null is replaced with a new insertion-ordered map; callers must use the returned
            // dictionary, not their own reference.
            if (headers == null) headers = new LinkedHashMap<string, string>();
            var signature = Sign(headers, requestParams);
            // The indexer overwrites any x-aob-signature already present, where Add would throw.
            headers["x-aob-signature"] = signature;
            return headers;
        }

        private IDictionary<string, string> RebuildHeaders(IDictionary<string, string> headers, BizContent bizContent)
        {
            if (headers == null) headers = new LinkedHashMap<string, string>();
            // A null bizContent yields null params, so only headers are signed.
            var signature = Sign(headers, bizContent?.ToDictionary());
            headers["x-aob-signature"] = signature;
            return headers;
        }

        /// <summary>
        /// The signature covers a JSON object of the signed headers in list order, followed by the
        /// request params in their enumeration order; the server must build the same JSON.
        /// </summary>
        private string Sign(IDictionary<string, string> headers, IDictionary<string, string> requestParams)
        {
            // Added before signData is built, so the app ID is both signed and sent.
            if (!headers.ContainsKey("x-aob-appID"))
                headers.Add("x-aob-appID", appId);

            // Insertion order here fixes the key order in the JSON that is signed.
            IDictionary<string, string> signData = new LinkedHashMap<string, string>();

            // For example, headers holding only x-aob-interaction-id and Authorization still sign
            // as Authorization, x-aob-appID, x-aob-interaction-id, the list order.
            foreach (var signHeaderKey in signHeader.Where(headers.ContainsKey))
                signData.Add(signHeaderKey, headers[signHeaderKey]);

            // Add throws on a duplicate key, so a param whose name matches a signed header present
            // in headers fails here.
            if (requestParams != null)
                foreach (var requestParamPair in requestParams)
                    signData.Add(requestParamPair);

            return SmHelper.Sign(JsonUtil.ToJson(signData), signKey);
        }

        /// <summary>
        /// Reached only when verifySignKey is non-null; a false result makes the caller throw
        /// SignatureException.
        /// </summary>
        private bool VerifySign(BizContent bizContent, string signData)
            => SmHelper.Verify(Digest(bizContent), signData, verifySignKey);

        /// <summary>
        /// Digests the JSON of the whole BizContent object, so serialization must match the
        /// server's byte for byte.
        /// </summary>
        private static string Digest(object o)
            => SmHelper.Digest(JsonUtil.ToJson(o));
    }
}
