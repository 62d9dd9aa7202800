/*
 * Calls a signed JSON gateway API for barcode payment, order query, refund, refund query and order
 * close. Each public method rejects a null request and passes Post an operation label, a tracking
 * number used for logging, and a URL path. Post flattens the request into a dictionary and
 * serializes it. It signs the method, path, timestamp, nonce and body with the SM3-with-SM2 scheme
 * and sends the request through HttpLogHelper with signature headers. It then turns the response's
 * ret_code into a successful or failed ApiResult. The private key is converted to a 32-byte hex
 * scalar on the first signing and cached in sm2_private_key_hex.
 */
using Common;
using Common.Enums;
using Newtonsoft.Json;
using PayBLL._Base;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using PayBLL.JLPayV5;
using PayBLL.JLPayV5.Model;
using CmbPayBtoC;
using System.Globalization;

namespace NORVADEX.Pay.EvroLin.JLPayV5
{
    public class Api
    {
        /// <summary>
        /// Sent in the sign-alg header of every request, next to the signature it names.
        /// </summary>
        const string SignAlg = "SM3WithSM2WithDer";
        /// <summary>
        /// Channel label that HttpLogHelper receives for every request's log entry.
        /// </summary>
        static readonly string LogTag = Enum_ChannelType.SOLVEFEN.ToString();

        private readonly string api_url;
        private readonly string appid;
        private readonly string mch_id;
        private readonly string sm2_private_key;
        /// <summary>
        /// Filled on the first signing by GetPrivateKeyHex and reused afterwards. It is not
        /// readonly because it is set outside the constructor.
        /// </summary>
        private string sm2_private_key_hex;

        /// <summary>
        /// All four values must be non-blank and are stored trimmed. The key's format is only
        /// checked when the first request is signed, so a malformed key throws from Post, not here.
        /// </summary>
        public Api(string apiUrl, string appId, string mchId, string sm2PrivateKey)
        {
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                throw new ArgumentException("接口地址不能为空", nameof(apiUrl));
            }
            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new ArgumentException("appid 不能为空", nameof(appId));
            }
            if (string.IsNullOrWhiteSpace(mchId))
            {
                throw new ArgumentException("mch_id 不能为空", nameof(mchId));
            }
            if (string.IsNullOrWhiteSpace(sm2PrivateKey))
            {
                throw new ArgumentException("SM2 商户私钥不能为空", nameof(sm2PrivateKey));
            }
            api_url = apiUrl.Trim();
            appid = appId.Trim();
            mch_id = mchId.Trim();
            sm2_private_key = sm2PrivateKey.Trim();
        }

        public string MchId
        {
            get { return mch_id; }
        }

        public ApiResult<OrderResponse> MicroPay(MicroPayRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            return Post<OrderResponse>("付款码下单", request.out_trade_no, "/open/trans/micropay", request);
        }

        public ApiResult<OrderResponse> OrderQuery(OrderQueryRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            // Uses the merchant order number if present, otherwise the gateway transaction id.
            // This only picks the tracking label for logging; the request is sent unchanged.
            var trackingNo = string.IsNullOrWhiteSpace(request.out_trade_no) ? request.transaction_id : request.out_trade_no;
            return Post<OrderResponse>("支付订单查询", trackingNo, "/open/trans/chnquery", request);
        }

        public ApiResult<RefundResponse> Refund(RefundRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            return Post<RefundResponse>("退款", request.out_trade_no, "/open/trans/refunds", request);
        }

        public ApiResult<RefundResponse> RefundQuery(RefundQueryRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            // Uses the same order-number-then-transaction-id fallback as OrderQuery to pick the
            // logging label.
            var trackingNo = string.IsNullOrWhiteSpace(request.out_trade_no) ? request.transaction_id : request.out_trade_no;
            return Post<RefundResponse>("退款结果查询", trackingNo, "/open/trans/refunds-query", request);
        }

        public ApiResult<CancelResponse> Cancel(CancelRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            return Post<CancelResponse>("订单关闭", request.out_trade_no, "/open/trans/cancel", request);
        }

        private ApiResult<TResponse> Post<TResponse>(string operationName, string trackingNo, string path, object request)
            where TResponse : class, IJlpayResponse
        {
            // The same dictionary is serialized here for signing and passed to HttpLogHelper for
            // sending. If the two serializations differed, the signature would not match the body
            // the gateway receives.
            var requestData = DictionaryHelper.GetDictionary(request, false, true);
            var body = JsonConvert.SerializeObject(requestData);
            var timestamp = GetUnixTimestampSeconds();
            // A new 32-character hex nonce for each call. It is signed together with the
            // timestamp, so each signature belongs to one request.
            var nonce = Guid.NewGuid().ToString("N");
            // The first call may also decode and cache the key here. A key that cannot be parsed
            // throws before anything is sent.
            var sign = GmUtil.generateSmSign(BuildSignSource(path, timestamp, nonce, body), GetPrivateKeyHex());
            // A blank signature is treated as a key configuration problem and stops the request.
            if (string.IsNullOrWhiteSpace(sign))
            {
                throw new Exception("SM2 签名失败，请检查商户私钥配置");
            }

            var headers = new Dictionary<string, string>
            {
                { "x-jlpay-appid", appid },
                { "x-jlpay-nonce", nonce },
                { "x-jlpay-timestamp", timestamp },
                { "x-jlpay-sign-alg", SignAlg },
                { "x-jlpay-sign", sign }
            };
            // The merchant-number header is added only if the flattened request has mch_id, or
            // else merch_no. When both exist, mch_id is used.
            if (requestData.TryGetValue("mch_id", out var requestMchId) ||
                requestData.TryGetValue("merch_no", out requestMchId))
            {
                headers["x-jlpay-merchno"] = Convert.ToString(requestMchId);
            }

            // An error-status reply whose body parses as TResponse comes back as a normal
            // response. Gateway error codes therefore reach the ret_code check instead of escaping
            // as a WebException.
            var response = ExecuteWithErrorBodyFallback(() => HttpLogHelper.ExecuteRequest<Dictionary<string, object>, TResponse>(
                LogTag,
                operationName,
                trackingNo,
                BuildUrl(path),
                requestData,
                headers));
            if (response == null)
            {
                throw new Exception("接口未返回数据");
            }
            // Failures reported by the gateway are returned as a failed ApiResult carrying its
            // code and message, not thrown.
            if (!RetCodes.IsSuccess(response.ret_code))
            {
                return ApiResult<TResponse>.Fail(response.ret_code, response.ret_msg);
            }
            return ApiResult<TResponse>.Ok(response);
        }

        /// <summary>
        /// On a WebException, looks for a non-blank string under Data["ResponseBody"] and tries to
        /// deserialize it. A non-null result is returned as if the call had succeeded. A missing
        /// body, a parse error or a null result rethrows the original exception with its stack
        /// trace intact.
        /// </summary>
        private static TResponse ExecuteWithErrorBodyFallback<TResponse>(Func<TResponse> requestAction)
        {
            try
            {
                return requestAction();
            }
            catch (WebException ex)
            {
                var body = ex.Data.Contains("ResponseBody") ? ex.Data["ResponseBody"] as string : null;
                if (!string.IsNullOrWhiteSpace(body))
                {
                    try
                    {
                        var result = JsonConvert.DeserializeObject<TResponse>(body);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    catch (Exception)
                    {
                        // ignore fallback parse error, rethrow original exception below.
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// A 64- or 66-character hex string is used as given. Anything else is treated as PEM or
        /// bare base64 and decoded as DER. The private scalar is extracted and padded or trimmed to
        /// 32 bytes, then written as 64 uppercase hex characters. If two threads make their first
        /// call at the same time, both may compute the value, and they store the same string.
        /// </summary>
        private string GetPrivateKeyHex()
        {
            if (!string.IsNullOrEmpty(sm2_private_key_hex))
            {
                return sm2_private_key_hex;
            }

            var normalized = sm2_private_key.Trim();
            if (IsHexPrivateKey(normalized))
            {
                return sm2_private_key_hex = normalized;
            }

            var keyBytes = DecodePemOrBase64(normalized);
            var rawD = ExtractPrivateKeyD(keyBytes);
            // An OCTET STRING of length zero is rejected here; ExtractPrivateKeyD throws on a
            // structurally broken key.
            if (rawD == null || rawD.Length == 0)
            {
                throw new Exception("商户私钥解析失败，请检查 privateKey 配置（支持 PEM、PKCS#8 base64 或 32 字节 hex）");
            }

            // For example, a 33-byte scalar starting with 0x00 keeps its last 32 bytes and becomes
            // a 64-character hex string.
            return sm2_private_key_hex = ByteToHexStr(NormalizeTo32(rawD), 0, 32);
        }

        /// <summary>
        /// Whitespace is ignored for this test. 64 characters is a 32-byte scalar; 66 allows one
        /// extra leading byte.
        /// </summary>
        private static bool IsHexPrivateKey(string value)
        {
            var normalized = System.Text.RegularExpressions.Regex.Replace(value, @"\s", string.Empty);
            if (normalized.Length != 64 && normalized.Length != 66)
            {
                return false;
            }
            return System.Text.RegularExpressions.Regex.IsMatch(normalized, "^[0-9a-fA-F]+$");
        }

        /// <summary>
        /// PEM input is recognized by "-----BEGIN". Blank lines and lines starting with "-----" are
        /// dropped and the rest is joined. Then all whitespace is removed, so line-wrapped bare
        /// base64 also decodes. A decoding error is rethrown with the original exception as its
        /// inner exception.
        /// </summary>
        private static byte[] DecodePemOrBase64(string value)
        {
            var base64 = value;
            if (base64.Contains("-----BEGIN"))
            {
                var sb = new StringBuilder();
                foreach (var line in base64.Split('\n'))
                {
                    var trimmed = line.Trim();
                    if (trimmed.Length == 0 || trimmed.StartsWith("-----"))
                    {
                        continue;
                    }
                    sb.Append(trimmed);
                }
                base64 = sb.ToString();
            }

            base64 = System.Text.RegularExpressions.Regex.Replace(base64, @"\s", string.Empty);
            try
            {
                return Convert.FromBase64String(base64);
            }
            catch (Exception ex)
            {
                throw new Exception("商户私钥 base64 解码失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads the outer SEQUENCE and the version INTEGER. If the next tag is another SEQUENCE,
        /// the input is PKCS#8: the AlgorithmIdentifier is skipped and the OCTET STRING content, an
        /// ECPrivateKey, is parsed recursively. Otherwise the next OCTET STRING holds the raw
        /// private scalar, and any fields after it are not read. Example: 30 81 87 | 02 01 00 | 30
        /// 13 … | 04 6D [30 6B 02 01 01 04 20 + 32 key bytes …] returns the 32 key bytes on the
        /// second pass.
        /// </summary>
        private static byte[] ExtractPrivateKeyD(byte[] der)
        {
            int offset = 0;
            int sequenceStart, sequenceLength;
            ReadTlv(der, ref offset, 0x30, out sequenceStart, out sequenceLength);
            int innerOffset = sequenceStart;

            int dummyStart, dummyLength;
            ReadTlv(der, ref innerOffset, 0x02, out dummyStart, out dummyLength);

            // Checks the bounds before looking at the next tag, so a DER without fields after the
            // version falls through to the OCTET STRING read, which throws.
            if (innerOffset < der.Length && der[innerOffset] == 0x30)
            {
                // PKCS#8: OCTET STRING 中嵌套了 ECPrivateKey，定位到 privateKey 内容继续解析。
                int algorithmStart, algorithmLength;
                ReadTlv(der, ref innerOffset, 0x30, out algorithmStart, out algorithmLength);
                int nestedStart, nestedLength;
                ReadTlv(der, ref innerOffset, 0x04, out nestedStart, out nestedLength);
                var nested = new byte[nestedLength];
                Array.Copy(der, nestedStart, nested, 0, nestedLength);
                return ExtractPrivateKeyD(nested);
            }

            int valueStart, valueLength;
            ReadTlv(der, ref innerOffset, 0x04, out valueStart, out valueLength);
            var result = new byte[valueLength];
            Array.Copy(der, valueStart, result, 0, valueLength);
            return result;
        }

        /// <summary>
        /// Reads one tag-length-value at offset, checks the tag and moves offset past the value. A
        /// length byte below 0x80 is the length itself. Otherwise its low seven bits give 1 to 4
        /// big-endian length bytes: 81 87 means 135, and 82 01 00 means 256. 0x80, the indefinite
        /// form, is rejected, and the value must fit inside data.
        /// </summary>
        private static void ReadTlv(byte[] data, ref int offset, byte expectedTag, out int valueStart, out int valueLength)
        {
            if (data == null || offset + 2 > data.Length)
            {
                throw new Exception("密钥 DER 数据不完整");
            }
            if (data[offset] != expectedTag)
            {
                throw new Exception(string.Format("密钥 DER 结构不匹配：期望标签 0x{0:X2}，实际 0x{1:X2}", expectedTag, data[offset]));
            }

            offset++;
            int lengthByte = data[offset++];
            if ((lengthByte & 0x80) != 0)
            {
                int lengthBytes = lengthByte & 0x7F;
                if (lengthBytes <= 0 || lengthBytes > 4 || offset + lengthBytes > data.Length)
                {
                    throw new Exception("密钥 DER 长度域不合法");
                }
                lengthByte = 0;
                for (int i = 0; i < lengthBytes; i++)
                {
                    lengthByte = (lengthByte << 8) | data[offset++];
                }
            }
            valueStart = offset;
            valueLength = lengthByte;
            if (valueStart + valueLength > data.Length)
            {
                throw new Exception("密钥 DER 长度越界");
            }
            offset = valueStart + valueLength;
        }

        /// <summary>
        /// Treats the bytes as a big-endian integer. Longer input keeps its rightmost 32 bytes, and
        /// shorter input is left-padded with zeros. A 31-byte value ends up at indexes 1–31 with
        /// result[0] = 0.
        /// </summary>
        private static byte[] NormalizeTo32(byte[] value)
        {
            if (value.Length == 32)
            {
                return value;
            }
            var result = new byte[32];
            if (value.Length > 32)
            {
                Array.Copy(value, value.Length - 32, result, 0, 32);
            }
            else
            {
                Array.Copy(value, 0, result, 32 - value.Length, value.Length);
            }
            return result;
        }

        /// <summary>
        /// Each of the five fields is followed by a newline, including the last, and null counts as
        /// empty. Example:
        /// "POST\n/open/trans/cancel\n&lt;seconds&gt;\n&lt;nonce&gt;\n&lt;json&gt;\n". Changing the
        /// order or the separators changes every signature.
        /// </summary>
        private static string BuildSignSource(string path, string timestamp, string nonce, string body)
        {
            return "POST\n" + path + "\n" + (timestamp ?? string.Empty) + "\n" + (nonce ?? string.Empty) + "\n" + (body ?? string.Empty) + "\n";
        }

        /// <summary>
        /// Joins with exactly one slash: base "X/" and path "/open/trans/refunds" give
        /// "X/open/trans/refunds".
        /// </summary>
        private string BuildUrl(string path)
        {
            return api_url.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC, with the fraction cut off. The invariant
        /// culture keeps the output to plain digits.
        /// </summary>
        private static string GetUnixTimestampSeconds()
        {
            var span = DateTime.UtcNow - new DateTime(1970, 1, 1);
            return ((long)span.TotalSeconds).ToString(CultureInfo.InvariantCulture);
        }
                
        /// <summary>
        /// Writes two uppercase hex characters per byte. The caller passes 0 and 32, which gives 64
        /// characters. offset + length must not exceed the array length.
        /// </summary>
        private static string ByteToHexStr(byte[] bytes, int offset, int length)
        {
            StringBuilder builder = new StringBuilder(length * 2);
            for (int i = offset; i < offset + length; i++)
            {
                builder.Append(bytes[i].ToString("X2"));
            }
            return builder.ToString();
        }
    }
}
