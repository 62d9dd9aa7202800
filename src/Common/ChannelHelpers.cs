/*
 * Shared helpers for payment channel integrations: request message shapes, the sorted key=value
 * source strings that channels sign, RSA, MD5 and SM2 signing or encryption, form posts, a call
 * through the sdk_cop client, and reflection-based loading of account configuration. Each signing
 * helper first builds a canonical source string and then hashes or signs its UTF-8 bytes.
 * PayConfigHelper turns the XElement returned by FileEncrypt.DecryptFile into a typed object by
 * matching element names to properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Common
{
    /// <summary>
    /// 订单查询类型
    /// </summary>
    public enum OrderQueryType
    {
        /// <summary>
        /// 支付订单
        /// </summary>
        Normal = 0,
        /// <summary>
        /// 退款订单
        /// </summary>
        Refund = 1
    }

    /// <summary>
    /// 撤销结果
    /// </summary>
    public class CancelEntity
    {
        public string errCode { get; set; }
        public string errInfo { get; set; }
    }

    /// <summary>
    /// 请求报文(待签名)
    /// </summary>
    public class DataMessage
    {
        public string orgId { get; set; }
        public string reqId { get; set; }
        public string version { get; set; }
        public long timestamp { get; set; }
        public string signType { get; set; }
        public Dictionary<string, string> reqData { get; set; }
    }

    /// <summary>
    /// 请求报文(含签名)
    /// </summary>
    public class DataMessageNew : DataMessage
    {
        public string sign { get; set; }
    }

    /// <summary>
    /// 参数签名(RSA)
    /// </summary>
    public static class AppUtil
    {
        /// <summary>
        /// 参数按键名排序，去掉 sign 与空值，拼成 key=value&amp;... 后做 SHA1withRSA 签名，结果 Base64
        /// </summary>
        public static string signParam(IDictionary<string, string> param, string privateKey)
        {
            // Entries named sign or with null or empty values are dropped, and the rest are sorted
            // by ordinal key order, so uppercase keys come first. For example, {b=2, A=1, sign=x,
            // c=""} gives A=1&b=2.
            var src = string.Join("&", param.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value)).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            return Convert.ToBase64String(RsaKeyHelper.Sign(Encoding.UTF8.GetBytes(src), privateKey, "SHA1withRSA"));
        }
    }

    /// <summary>
    /// 签名工具
    /// </summary>
    public static class SignToolHelper
    {
        /// <summary>
        /// SHA256withRSA 签名(UTF-8，Java 格式 PKCS8 私钥)，结果 Base64
        /// </summary>
        public static string RSA256Sign_JavaStyle(string data, string privateKey)
        {
            return Convert.ToBase64String(RsaKeyHelper.Sign(Encoding.UTF8.GetBytes(data ?? ""), privateKey, "SHA256withRSA"));
        }

        /// <summary>
        /// RSA 验签(Base64 签名，X.509 公钥)
        /// </summary>
        public static bool RSAVerify(string data, string sign, string publicKey, Common.Enums.HashAlgorithmType hashAlgorithm)
        {
            // A missing signature is reported as a failed check, not as an exception.
            if (string.IsNullOrEmpty(sign))
            {
                return false;
            }
            try
            {
                // Any hash type other than SHA1 is verified as SHA256withRSA.
                var algorithm = hashAlgorithm == Common.Enums.HashAlgorithmType.SHA1 ? "SHA1withRSA" : "SHA256withRSA";
                return RsaKeyHelper.Verify(Encoding.UTF8.GetBytes(data ?? ""), Convert.FromBase64String(sign), publicKey, algorithm);
            }
            catch (FormatException)
            {
                // Malformed Base64 in sign counts as a failed check. Other exceptions, such as
                // those from the key, are not caught here.
                return false;
            }
        }

        /// <summary>
        /// 签名原文：按键名排序(序数)，去掉 sign 与空值，拼成 key=value&amp;...；复杂值按 JSON，includeComplexTypes 为假时跳过
        /// </summary>
        public static string GetSignString(IDictionary<string, object> data, bool includeNull = false, bool includeComplexTypes = true)
        {
            var items = new List<string>();
            // The ordinal sort matches signParam, so the same data yields the same string whatever
            // the server culture.
            foreach (var p in data.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                if (p.Key == "sign")
                {
                    continue;
                }
                string value;
                if (p.Value == null)
                {
                    if (!includeNull) continue;
                    // With includeNull, a null value stays in the string as key= followed by
                    // nothing.
                    value = "";
                }
                else if (DictionaryHelper.IsSimple(p.Value.GetType()))
                {
                    // Simple values are formatted with the invariant culture, so 1.5 stays 1.5
                    // regardless of the server's locale.
                    value = Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (p.Value is Newtonsoft.Json.Linq.JValue jv)
                {
                    // A JValue is unwrapped and formatted like a simple value. Serializing it as
                    // JSON would wrap strings in quotes.
                    value = Convert.ToString(jv.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    if (!includeComplexTypes) continue;
                    // Other values become compact JSON; an int array {1,2} under key items gives
                    // items=[1,2].
                    value = JsonConvert.SerializeObject(p.Value);
                }
                // Empty strings, including values that format to empty, are dropped unless
                // includeNull is set.
                if (string.IsNullOrEmpty(value) && !includeNull)
                {
                    continue;
                }
                items.Add(p.Key + "=" + value);
            }
            return string.Join("&", items);
        }

        /// <summary>
        /// MD5 签名：对象字段按键名排序拼成 key=value&amp;...，末尾加 &amp;key=密钥，MD5 十六进制(大写)
        /// </summary>
        public static string GetSign_SortDic_MD5(object request, string secret)
        {
            // For example, fields b=2 and a=1 with secret S hash the UTF-8 text a=1&b=2&key=S once
            // and return 32 uppercase hex digits.
            var src = GetSignString(DictionaryHelper.GetDictionary(request, false, true)) + "&key=" + secret;
            return DESEncrypt.EncryptByMD5(src, true, 1);
        }
    }

    /// <summary>
    /// 国密 SM2(BouncyCastle，曲线 sm2p256v1)
    /// </summary>
    public static class GmUtil
    {
        /// <summary>
        /// The sm2p256v1 domain is built once per process and shared by signing and encryption.
        /// </summary>
        private static readonly ECDomainParameters Domain = BuildDomain();

        private static ECDomainParameters BuildDomain()
        {
            var x9 = GMNamedCurves.GetByName("SM2P256V1");
            return new ECDomainParameters(x9.Curve, x9.G, x9.N, x9.H);
        }

        /// <summary>
        /// SM3withSM2 签名(用户 ID 1234567812345678)，私钥十六进制，结果为 DER 签名的 Base64
        /// </summary>
        public static string generateSmSign(string content, string privateKeyHex)
        {
            // Surrounding whitespace is trimmed before the hex key is parsed as a base-16 integer.
            var key = new ECPrivateKeyParameters(new BigInteger(privateKeyHex.Trim(), 16), Domain);
            var signer = new SM2Signer();
            // The random source makes each signature differ even for the same content. The
            // verifier must use the same user ID bytes to reach the same digest.
            signer.Init(true, new ParametersWithID(new ParametersWithRandom(key, new SecureRandom()), Encoding.UTF8.GetBytes("1234567812345678")));
            var data = Encoding.UTF8.GetBytes(content ?? "");
            signer.BlockUpdate(data, 0, data.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        /// <summary>
        /// SM2 公钥加密(公钥十六进制，未压缩点 04 开头或 128 位 X||Y)，结果十六进制大写
        /// </summary>
        public static string generateSmSignPub(string content, string publicKeyHex)
        {
            var hex = publicKeyHex.Trim();
            // A bare 128-digit key holds X and Y of 32 bytes each, so 04 is prepended to form the
            // uncompressed point encoding that DecodePoint expects.
            if (hex.Length == 128)
            {
                hex = "04" + hex;
            }
            var point = Domain.Curve.DecodePoint(Org.BouncyCastle.Utilities.Encoders.Hex.Decode(hex));
            var engine = new SM2Engine();
            engine.Init(true, new ParametersWithRandom(new ECPublicKeyParameters(point, Domain), new SecureRandom()));
            var data = Encoding.UTF8.GetBytes(content ?? "");
            // The ciphertext uses SM2Engine's default component order, so the receiver has to
            // decrypt in that same order.
            return Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(engine.ProcessBlock(data, 0, data.Length)).ToUpper();
        }
    }

    /// <summary>
    /// 交通银行开放平台请求
    /// </summary>
    public static class WebUtilsBankComm
    {
        /// <summary>
        /// 签名原文：接口路径?参数按键名排序的 key=value&amp;...
        /// </summary>
        public static string buildOrderedSignStr(string path, IDictionary<string, string> param)
        {
            // Null values are dropped but empty strings stay, and values are not URL-encoded. Path
            // /api/pay with {b=2, a=""} gives /api/pay?a=&b=2.
            return path + "?" + string.Join("&", param.Where(p => p.Value != null).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }

        /// <summary>
        /// 表单提交，返回应答 JSON
        /// </summary>
        public static string GetResponseJson(string url, IDictionary<string, string> param, string charset)
        {
            // A null or empty charset means UTF-8. An unknown charset name throws from
            // Encoding.GetEncoding.
            var enc = Encoding.GetEncoding(string.IsNullOrEmpty(charset) ? "UTF-8" : charset);
            // Only values are URL-encoded in the chosen charset. Keys go out as given and in the
            // dictionary's own order, and a null value is sent as an empty string.
            var body = string.Join("&", param.Select(p => p.Key + "=" + System.Web.HttpUtility.UrlEncode(p.Value ?? "", enc)));
            return HttpHelper.Send("POST", url, body, "application/x-www-form-urlencoded", null, null, 0);
        }
    }

    /// <summary>
    /// 工行开放平台请求
    /// </summary>
    public static class ICBCHeleper
    {
        /// <summary>
        /// 以 RSA2 调用工行接口
        /// </summary>
        public static T ICBCPost<T>(string url, string appId, string privateKey, string apigwPublicKey, sdk_cop.AbstractIcbcRequest<T> request, sdk_cop.BizContent biz) where T : sdk_cop.IcbcResponse
        {
            // A new client is built on every call, and each call passes a fresh 32-hex-digit Guid
            // string to execute.
            var client = new sdk_cop.DefaultIcbcClient(appId, sdk_cop.IcbcConstants.SIGN_TYPE_RSA2, privateKey, apigwPublicKey);
            request.setServiceUrl(url);
            request.setBizContent(biz);
            return client.execute(request, Guid.NewGuid().ToString("N"));
        }
    }

    /// <summary>
    /// 渠道配置读取
    /// </summary>
    public static class PayConfigHelper
    {
        /// <summary>
        /// 读取账户配置(&lt;configuration&gt; 内容或文件)为 T：同名节点赋给同名属性，非字符串属性按 JSON 解析
        /// </summary>
        public static T GetConfig<T>(string filename) where T : class, new()
        {
            // A null root makes the whole result null rather than an empty object, so callers must
            // check before use.
            XElement root = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
            if (root == null)
            {
                return null;
            }
            var config = new T();
            foreach (var prop in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                // Only direct children of the root are matched, and names compare
                // case-insensitively, so the first <appid> fills AppId.
                var el = root.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, prop.Name, StringComparison.OrdinalIgnoreCase));
                if (el == null)
                {
                    continue;
                }
                // An element with child elements passes its inner markup as text, so
                // <Keys><k>1</k></Keys> gives <k>1</k>. Otherwise its trimmed text is used.
                var text = el.HasElements ? string.Concat(el.Nodes()) : el.Value.Trim();
                if (prop.PropertyType == typeof(string))
                {
                    // String properties take the text even when it is empty, which replaces any
                    // value the constructor set.
                    prop.SetValue(config, text);
                }
                else if (!string.IsNullOrEmpty(text))
                {
                    var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    // Non-enum simple types, including the underlying type of a nullable, go
                    // through Convert.ChangeType. Enums and complex types are parsed as JSON, so
                    // an enum must appear as a number or a quoted name. Empty text leaves a
                    // non-string property untouched.
                    prop.SetValue(config, DictionaryHelper.IsSimple(type) && !type.IsEnum ? Convert.ChangeType(text, type) : JsonConvert.DeserializeObject(text, prop.PropertyType));
                }
            }
            return config;
        }

        /// <summary>
        /// 把 source 中非 null 的属性值复制到 target 的同名同类型属性
        /// </summary>
        public static void CopyProperties(object source, object target)
        {
            if (source == null || target == null)
            {
                return;
            }
            foreach (var sp in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var tp = target.GetType().GetProperty(sp.Name, BindingFlags.Public | BindingFlags.Instance);
                // A target property is written when its type accepts the source type, so an int
                // source can fill an int? or object target.
                if (tp == null || !tp.CanWrite || !tp.PropertyType.IsAssignableFrom(sp.PropertyType))
                {
                    continue;
                }
                var value = sp.GetValue(source);
                // Null source values never overwrite, so target properties without a counterpart
                // value keep what they had.
                if (value != null)
                {
                    tp.SetValue(target, value);
                }
            }
        }
    }
}
