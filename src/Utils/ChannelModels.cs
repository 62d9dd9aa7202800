/*
 * Holds the data shapes and signing helpers that payment-channel adapters share. SecureMessage
 * builds an encrypted, MD5-signed envelope: the content is AES-encrypted with a fresh key, that
 * key is wrapped with an RSA public key that RsaExtends builds from DER bytes, and the signature
 * is computed over the result. RsaUtil and XYSQBClient each build a sorted key=value string and
 * pass it to Common.SignToolHelper for an RSA signature. XYSQBClient posts JSON to the gateway,
 * and XYSQBResponse turns its nested reply into flat flags and a status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Utils
{
    /// <summary>
    /// 多门店配置项(门店对应的 appId)
    /// </summary>
    public class MultiOrgConfig
    {
        /// <summary>
        /// 门店(机构)
        /// </summary>
        public string organ { get; set; }
        public string appId { get; set; }
    }

    /// <summary>
    /// 客户支付方式
    /// </summary>
    public enum ClientPayWayConstant
    {
        Unknown = 0,
        WeChatPay = 1,
        Alipay = 2,
        YunShanFu = 3,
        /// <summary>
        /// 数字货币
        /// </summary>
        CBPay = 4
    }

    /// <summary>
    /// 交易应答数据
    /// </summary>
    public class PayMentBackData
    {
        /// <summary>
        /// 1 成功，0 处理中，其它失败
        /// </summary>
        public int State { get; set; }
        /// <summary>
        /// 渠道交易号
        /// </summary>
        public string ChannelTradeId { get; set; }
        /// <summary>
        /// 金额(分)
        /// </summary>
        public int Amount { get; set; }
        /// <summary>
        /// 支付方式(ClientPayWayConstant)
        /// </summary>
        public int Payway { get; set; }
        /// <summary>
        /// 信息
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// 安全消息：内容 AES/ECB/PKCS7 加密，AES 密钥用平台 RSA 公钥加密，MD5 签名
    /// </summary>
    public class SecureMessage
    {
        /// <summary>
        /// Neither method below sets EncAlg or HashAlg, so whatever the caller assigned, or nothing
        /// if they are null, goes into the signed text.
        /// </summary>
        public const string EncAlgAesECBPKCS7Padding = "AES/ECB/PKCS7Padding";
        public const string HashAlgMD5 = "MD5";

        public string Guid { get; set; }
        public string Sender { get; set; }
        public string Version { get; set; }
        public long Timestamp { get; set; }
        public string Subject { get; set; }
        public string EncAlg { get; set; }
        public string HashAlg { get; set; }
        /// <summary>
        /// RSA 加密的 AES 密钥(Base64)
        /// </summary>
        public string EncKey { get; set; }
        /// <summary>
        /// 内容(加密后为 Base64 密文)
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        [JsonProperty("Sign")]
        public string Signature { get; set; }

        /// <summary>
        /// 用随机 AES 密钥加密 Content，密钥以平台公钥 RSA(PKCS1) 加密放入 EncKey
        /// </summary>
        public void EncryptContentByAes(RSACryptoServiceProvider rsa)
        {
            // Must run before Sign, because the signature covers EncKey and the encrypted Content;
            // signing first would give a signature over the plaintext.
            using (var aes = Aes.Create())
            {
                aes.KeySize = 128;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                aes.GenerateKey();
                // A null Content is encrypted as an empty string, which PKCS7 pads to one 16-byte
                // block, or 24 Base64 characters.
                var data = Encoding.UTF8.GetBytes(Content ?? "");
                using (var enc = aes.CreateEncryptor())
                {
                    Content = Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
                }
                // Passing false selects PKCS#1 v1.5 padding rather than OAEP. The AES key is
                // discarded when aes is disposed, so only this wrapped copy remains.
                EncKey = Convert.ToBase64String(rsa.Encrypt(aes.Key, false));
            }
        }

        /// <summary>
        /// 签名：MD5(Guid+Sender+Version+Timestamp+Subject+EncAlg+HashAlg+EncKey+Content+key)，大写十六进制
        /// </summary>
        public void Sign(string key)
        {
            // Null fields add nothing to the concatenation, and Timestamp is written as decimal
            // digits, for example 12345.
            var src = Guid + Sender + Version + Timestamp + Subject + EncAlg + HashAlg + EncKey + Content + key;
            using (var md5 = MD5.Create())
            {
                // Each of the 16 hash bytes becomes two uppercase hex digits, which gives a
                // 32-character signature.
                Signature = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(src)).Select(b => b.ToString("X2")));
            }
        }
    }

    /// <summary>
    /// RSA 公钥读取
    /// </summary>
    public static class RsaExtends
    {
        /// <summary>
        /// 由公钥 DER(X.509 SubjectPublicKeyInfo 或 PKCS1 RSAPublicKey)得到 RSA 对象
        /// </summary>
        public static RSACryptoServiceProvider FromPKCS1RSAPublicKey(byte[] der)
        {
            RsaKeyParameters key;
            try
            {
                // Handles a SubjectPublicKeyInfo. A non-RSA key fails the cast here and also lands
                // in the fallback.
                key = (RsaKeyParameters)PublicKeyFactory.CreateKey(der);
            }
            catch (Exception)
            {
                // Fallback for a bare PKCS#1 RSAPublicKey sequence of modulus and public exponent.
                // If this also fails, its exception reaches the caller.
                var s = Org.BouncyCastle.Asn1.X509.RsaPublicKeyStructure.GetInstance(Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(der));
                key = new RsaKeyParameters(false, s.Modulus, s.PublicExponent);
            }
            // The returned provider is disposable and belongs to the caller.
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters(key));
            return rsa;
        }
    }

    /// <summary>
    /// 参数签名(SHA256withRSA)
    /// </summary>
    public static class RsaUtil
    {
        /// <summary>
        /// 参数按键名排序，去掉 signature/sign 与空值，拼成 key=value&amp;... 后签名，结果 Base64
        /// </summary>
        public static string GetSign(IDictionary<string, string> param, string privateKey)
        {
            // Entries with an empty or null value are dropped, as are the keys signature and sign.
            // Keys are then sorted ordinally, so uppercase comes before lowercase: {b=2, A=1,
            // sign=x} gives A=1&b=2.
            var src = string.Join("&", param.Where(p => p.Key != "signature" && p.Key != "sign" && !string.IsNullOrEmpty(p.Value)).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            return Common.SignToolHelper.RSA256Sign_JavaStyle(src, privateKey);
        }
    }

    /// <summary>
    /// 收单网关请求(JSON，SHA256WithRSA 签名)
    /// </summary>
    public static class XYSQBClient
    {
        /// <summary>
        /// 签名原文：除 sign、sign_type 外的字段按键名排序拼成 key=value&amp;...(对象值为紧凑 JSON)，SHA256withRSA，Base64
        /// </summary>
        public static string Sign(JObject request, string privateKey)
        {
            // Unlike RsaUtil, empty strings are kept and only JSON nulls are skipped. Nested
            // objects and arrays are written as compact JSON, so {"b":"2","a":{"x":1}} signs
            // a={"x":1}&b=2.
            var src = string.Join("&", request.Properties()
                .Where(p => p.Name != "sign" && p.Name != "sign_type" && p.Value.Type != JTokenType.Null)
                .OrderBy(p => p.Name, StringComparer.Ordinal)
                .Select(p => p.Name + "=" + (p.Value.Type == JTokenType.Object || p.Value.Type == JTokenType.Array ? p.Value.ToString(Formatting.None) : p.Value.ToString())));
            return Common.SignToolHelper.RSA256Sign_JavaStyle(src, privateKey);
        }

        /// <summary>
        /// 提交 JSON 请求，返回应答 JSON
        /// </summary>
        public static JObject Post(string url, JObject request)
        {
            var body = Common.HttpHelper.Send("POST", url, request.ToString(Formatting.None), "application/json", null, null, 0);
            // Parse throws JsonReaderException when the body is not JSON, so a non-JSON reply
            // never becomes a response object.
            return JObject.Parse(body);
        }
    }

    /// <summary>
    /// 收单网关应答：
    /// {"result_code":"200","error_message":"",
    ///  "biz_response":{"result_code":"PAY_SUCCESS","error_message":"","data":{"sn":"","order_status":"PAID","total_amount":"100","net_amount":"100","reason":""}}}
    /// </summary>
    public class XYSQBResponse
    {
        /// <summary>
        /// 通讯成功(result_code 为 200)
        /// </summary>
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// 业务结果码
        /// </summary>
        public string ResultCode { get; set; }
        /// <summary>
        /// 订单状态码
        /// </summary>
        public string OrderStatus { get; set; }
        /// <summary>
        /// 状态说明(中文)
        /// </summary>
        public string Status { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// 网关交易号
        /// </summary>
        public string TradeId { get; set; }
        /// <summary>
        /// 实付金额(分)
        /// </summary>
        public long PayAmount { get; set; }
        /// <summary>
        /// 订单金额(分)
        /// </summary>
        public long TotalAmount { get; set; }
        public bool IsPaid { get; set; }
        public bool IsPending { get; set; }
        public bool IsRefunded { get; set; }

        public static XYSQBResponse FromJson(JObject json)
        {
            var r = new XYSQBResponse();
            // A missing reply yields an object with every flag false.
            if (json == null)
            {
                r.ErrorMessage = "无应答";
                r.Status = "未知";
                return r;
            }
            var biz = json["biz_response"] as JObject;
            var data = biz?["data"] as JObject;
            // Communication success is judged only from the top-level result_code; the business
            // outcome comes from the code chosen below.
            r.IsSuccess = (string)json["result_code"] == "200";
            r.ResultCode = (string)biz?["result_code"] ?? "";
            r.OrderStatus = (string)data?["order_status"] ?? "";
            // Takes the first non-empty value in this order. When there is no error text at all,
            // the business result code itself, for example PAY_SUCCESS, ends up here.
            r.ErrorMessage = FirstText((string)json["error_message"], (string)biz?["error_message"], (string)json["error_code"], r.ResultCode);
            r.Reason = FirstText((string)data?["reason"], (string)biz?["error_message"]);
            r.TradeId = (string)data?["sn"];
            long amount;
            r.TotalAmount = long.TryParse((string)data?["total_amount"], out amount) ? amount : 0;
            // A missing or unparsable net_amount falls back to the total; for example,
            // total_amount "100" on its own gives 100 for both amounts.
            r.PayAmount = long.TryParse((string)data?["net_amount"], out amount) ? amount : r.TotalAmount;
            // The order status takes precedence over the business result code. A reply whose data
            // lacks order_status is classified by result_code instead.
            var code = r.OrderStatus.Length > 0 ? r.OrderStatus : r.ResultCode;
            r.IsPaid = code == "PAID" || code == "PAY_SUCCESS" || code == "SUCCESS";
            r.IsRefunded = code == "REFUNDED" || code == "PARTIAL_REFUNDED" || code == "REFUND_SUCCESS";
            // Any code ending in IN_PROGRESS counts as pending, so REFUND_IN_PROGRESS matches here
            // as well as the explicit REFUND_INPROGRESS.
            r.IsPending = code == "CREATED" || code.EndsWith("IN_PROGRESS") || code == "REFUND_INPROGRESS";
            r.Status = Describe(code);
            return r;
        }

        private static string Describe(string code)
        {
            switch (code)
            {
                case "PAID":
                case "PAY_SUCCESS":
                case "SUCCESS":
                    return "支付成功";
                case "CREATED":
                case "PAY_IN_PROGRESS":
                    return "支付处理中";
                case "PAY_CANCELED":
                case "PAY_FAIL":
                case "PAY_ERROR":
                    return "支付失败(" + code + ")";
                case "REFUNDED":
                case "PARTIAL_REFUNDED":
                case "REFUND_SUCCESS":
                    return "退款成功";
                case "REFUND_INPROGRESS":
                case "REFUND_IN_PROGRESS":
                    return "退款处理中";
                case "REFUND_ERROR":
                case "REFUND_FAIL":
                    return "退款失败(" + code + ")";
                default:
                    // Unlisted codes are shown as they are; only an empty code becomes the unknown
                    // text.
                    return string.IsNullOrEmpty(code) ? "未知" : code;
            }
        }

        private static string FirstText(params string[] values)
        {
            // Returns an empty string rather than null when every value is null or empty.
            return values.FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? "";
        }
    }
}
