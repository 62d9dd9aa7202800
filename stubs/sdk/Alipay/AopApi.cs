// 替身: 支付宝开放平台 SDK (Aop.Api) 的本项目用到的成员 — stand-in, not the vendor code
// 请求以表单 POST 到配置的网关地址（uri_v2），RSA/RSA2 签名；响应 JSON 的 "<方法名>_response" 节点映射到响应类，
// 报文带 sign 且配置了支付宝公钥时验签。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aop.Api.Domain;
using Aop.Api.Parser;
using Aop.Api.Request;
using Aop.Api.Response;
using Aop.Api.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn.Sdk;

namespace Aop.Api.Request
{
    public interface IAopRequest<T> where T : AopResponse
    {
        /// <summary>接口方法名，如 alipay.trade.cancel</summary>
        string GetApiName();
        /// <summary>业务参数（biz_content 等）</summary>
        IDictionary<string, string> GetParameters();
    }

    public class AlipayDataDataserviceBillDownloadurlQueryRequest : IAopRequest<AlipayDataDataserviceBillDownloadurlQueryResponse>
    {
        public string BizContent { get; set; }
        public string GetApiName() { return "alipay.data.dataservice.bill.downloadurl.query"; }
        public IDictionary<string, string> GetParameters() { return new Dictionary<string, string> { { "biz_content", BizContent } }; }
    }

    public class AlipayTradeCancelRequest : IAopRequest<AlipayTradeCancelResponse>
    {
        public string BizContent { get; set; }
        public string GetApiName() { return "alipay.trade.cancel"; }
        public IDictionary<string, string> GetParameters() { return new Dictionary<string, string> { { "biz_content", BizContent } }; }
    }
}

namespace Aop.Api.Response
{
    public abstract class AopResponse
    {
        [JsonProperty("code")] public string Code { get; set; }
        [JsonProperty("msg")] public string Msg { get; set; }
        [JsonProperty("sub_code")] public string SubCode { get; set; }
        [JsonProperty("sub_msg")] public string SubMsg { get; set; }
        /// <summary>原始响应报文</summary>
        [JsonIgnore] public string Body { get; set; }
    }

    public class AlipayTradePayResponse : AopResponse
    {
        [JsonProperty("trade_no")] public string TradeNo { get; set; }
        [JsonProperty("out_trade_no")] public string OutTradeNo { get; set; }
        [JsonProperty("buyer_logon_id")] public string BuyerLogonId { get; set; }
        [JsonProperty("buyer_user_id")] public string BuyerUserId { get; set; }
        [JsonProperty("total_amount")] public string TotalAmount { get; set; }
        [JsonProperty("buyer_pay_amount")] public string BuyerPayAmount { get; set; }
        [JsonProperty("fund_bill_list")] public List<TradeFundBill> FundBillList { get; set; } = new List<TradeFundBill>();
        [JsonProperty("voucher_detail_list")] public List<VoucherDetail> VoucherDetailList { get; set; } = new List<VoucherDetail>();
        [JsonProperty("discount_goods_detail")] public string DiscountGoodsDetail { get; set; }
    }

    public class AlipayTradeQueryResponse : AlipayTradePayResponse
    {
        [JsonProperty("trade_status")] public string TradeStatus { get; set; }
    }

    public class AlipayTradeRefundResponse : AopResponse
    {
        [JsonProperty("trade_no")] public string TradeNo { get; set; }
        [JsonProperty("buyer_logon_id")] public string BuyerLogonId { get; set; }
        [JsonProperty("refund_fee")] public string RefundFee { get; set; }
        [JsonProperty("refund_detail_item_list")] public List<TradeFundBill> RefundDetailItemList { get; set; } = new List<TradeFundBill>();
    }

    public class AlipayTradeCancelResponse : AopResponse
    {
        [JsonProperty("trade_no")] public string TradeNo { get; set; }
        [JsonProperty("out_trade_no")] public string OutTradeNo { get; set; }
        [JsonProperty("retry_flag")] public string RetryFlag { get; set; }
    }

    public class AlipayDataDataserviceBillDownloadurlQueryResponse : AopResponse
    {
        [JsonProperty("bill_download_url")] public string BillDownloadUrl { get; set; }
    }

    public class ZolozAuthenticationSmilepayInitializeResponse : AopResponse
    {
        public string zim_id { get; set; }
        public string zim_init_client_data { get; set; }
        public string ret_code_sub { get; set; }
    }

    public class ZolozAuthenticationCustomerFtokenQueryResponse : AopResponse
    {
        public string uid { get; set; }
        public string open_id { get; set; }
        public List<object> uid_tel_pair_list { get; set; }
        public string age_check_result { get; set; }
        public string cert_no { get; set; }
        public string cert_name { get; set; }
        public string face_id { get; set; }
    }
}

namespace Aop.Api.Domain
{
    public class TradeFundBill
    {
        [JsonProperty("fund_channel")] public string FundChannel { get; set; }
        [JsonProperty("amount")] public string Amount { get; set; }
    }

    public class VoucherDetail
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("merchant_contribute")] public string MerchantContribute { get; set; }
        [JsonProperty("other_contribute")] public string OtherContribute { get; set; }
    }
}

namespace Aop.Api.Util
{
    /// <summary>响应中被签名的原文与签名值。</summary>
    public class SignItem
    {
        public string SignSourceData { get; set; }
        public string Sign { get; set; }
    }
}

namespace Aop.Api.Parser
{
    /// <summary>JSON 响应解析：取 "<方法名>_response"（或 error_response）节点。</summary>
    public class AopJsonParser<T> : IAopParser<T> where T : AopResponse
    {
        public T Parse(string body, string charset)
        {
            JObject root = JObject.Parse(body);
            JProperty node = root.Properties().FirstOrDefault(p => p.Name.EndsWith("_response") && p.Name != "error_response")
                ?? root.Property("error_response");
            T rsp = node != null && node.Value.Type == JTokenType.Object
                ? node.Value.ToObject<T>()
                : (T)Activator.CreateInstance(typeof(T));
            rsp.Body = body;
            return rsp;
        }

        public SignItem GetSignItem(IAopRequest<T> request, string responseBody)
        {
            string nodeName = request.GetApiName().Replace('.', '_') + "_response";
            string source = RawValue(responseBody, nodeName) ?? RawValue(responseBody, "error_response");
            JToken sign = JObject.Parse(responseBody)["sign"];
            return new SignItem { SignSourceData = source, Sign = sign == null ? null : sign.ToString() };
        }

        /// <summary>
        /// This always throws in this stub, whereas the SDK parser handles encrypted (AES) response
        /// content.
        /// </summary>
        public string EncryptSourceData(IAopRequest<T> request, string body, string encryptType, string encryptKey, string charset) => throw new NotSupportedException();

        /// <summary>原样截取 "name": 后的 JSON 对象文本（验签要求与报文逐字一致）。</summary>
        private static string RawValue(string body, string name)
        {
            int i = body.IndexOf("\"" + name + "\"", StringComparison.Ordinal);
            if (i < 0) return null;
            i = body.IndexOf('{', body.IndexOf(':', i));
            if (i < 0) return null;
            int depth = 0;
            bool inString = false;
            for (int j = i; j < body.Length; j++)
            {
                char c = body[j];
                if (inString)
                {
                    if (c == '\\') j++;
                    else if (c == '"') inString = false;
                }
                else if (c == '"') inString = true;
                else if (c == '{') depth++;
                else if (c == '}' && --depth == 0) return body.Substring(i, j - i + 1);
            }
            return null;
        }
    }
}

namespace Aop.Api
{
    public class DefaultAopClient : IAopClient
    {
        private readonly string serverUrl;
        private readonly string appId;
        private readonly string privateKey;
        private readonly string format;
        private readonly string version;
        private readonly string signType;
        private readonly string alipayPublicKey;
        private readonly string charset;

        /// <summary>keyFromFile 为 true 时，两个密钥参数是密钥文件路径。</summary>
        public DefaultAopClient(string serverUrl, string appId, string privateKeyPem, string format, string version,
            string signType, string alipayPublicKey, string charset, bool keyFromFile)
        {
            this.serverUrl = serverUrl;
            this.appId = appId;
            this.privateKey = keyFromFile ? File.ReadAllText(privateKeyPem) : privateKeyPem;
            this.format = string.IsNullOrEmpty(format) ? "json" : format;
            this.version = string.IsNullOrEmpty(version) ? "1.0" : version;
            this.signType = string.IsNullOrEmpty(signType) ? "RSA2" : signType;
            this.alipayPublicKey = keyFromFile && !string.IsNullOrEmpty(alipayPublicKey) ? File.ReadAllText(alipayPublicKey) : alipayPublicKey;
            this.charset = string.IsNullOrEmpty(charset) ? "utf-8" : charset;
        }

        private Encoding Enc { get { return Encoding.GetEncoding(charset); } }

        public T Execute<T>(IAopRequest<T> request) where T : AopResponse
        {
            return Execute(request, null, null);
        }

        /// <summary>
        /// This overload always throws in this stub, whereas the SDK sends the request with the
        /// given session as the auth token, as the three-argument overload does.
        /// </summary>
        public T Execute<T>(IAopRequest<T> request, string session) where T : AopResponse => throw new NotSupportedException();

        public T Execute<T>(IAopRequest<T> request, string session, string appAuthToken) where T : AopResponse
        {
            var fields = SignedFields(request, session, appAuthToken);
            string body = SdkHttp.Send("POST", serverUrl, SdkHttp.Form(fields, Enc),
                "application/x-www-form-urlencoded;charset=" + charset, null, Enc);
            var parser = new AopJsonParser<T>();
            T rsp = parser.Parse(body, charset);
            SignItem item = parser.GetSignItem(request, body);
            if (!string.IsNullOrEmpty(alipayPublicKey) && !string.IsNullOrEmpty(item.Sign) && item.SignSourceData != null
                && !SdkCrypto.RsaVerify(item.SignSourceData, item.Sign, alipayPublicKey, signType, Enc))
            {
                // A failed signature check throws InvalidOperationException in this stub, where
                // the SDK throws its own AopException.
                throw new InvalidOperationException("支付宝响应验签失败：" + body);
            }
            return rsp;
        }

        /// <summary>
        /// Both pageExecute overloads always throw in this stub. In the SDK they build the signed
        /// request as an HTML form or a GET URL and return it in the response Body without calling
        /// the gateway.
        /// </summary>
        public T pageExecute<T>(IAopRequest<T> request) where T : AopResponse => throw new NotSupportedException();

        public T pageExecute<T>(IAopRequest<T> request, string session, string reqMethod) where T : AopResponse => throw new NotSupportedException();

        /// <summary>
        /// This always throws in this stub, whereas the SDK returns the signed parameter string in
        /// the response Body for an app client to submit, without calling the gateway.
        /// </summary>
        public T SdkExecute<T>(IAopRequest<T> request) where T : AopResponse => throw new NotSupportedException();

        /// <summary>公共参数 + 业务参数，按键排序拼 "k=v&..."（去空值）后签名，sign 放最后。</summary>
        private List<KeyValuePair<string, string>> SignedFields<T>(IAopRequest<T> request, string session, string appAuthToken) where T : AopResponse
        {
            var p = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "app_id", appId },
                { "method", request.GetApiName() },
                { "format", format },
                { "charset", charset },
                { "sign_type", signType },
                { "timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { "version", version }
            };
            if (!string.IsNullOrEmpty(session)) p["auth_token"] = session;
            if (!string.IsNullOrEmpty(appAuthToken)) p["app_auth_token"] = appAuthToken;
            foreach (var kv in request.GetParameters())
            {
                if (!string.IsNullOrEmpty(kv.Value)) p[kv.Key] = kv.Value;
            }
            var fields = p.Where(kv => !string.IsNullOrEmpty(kv.Value)).ToList();
            string content = string.Join("&", fields.Select(kv => kv.Key + "=" + kv.Value));
            fields.Add(new KeyValuePair<string, string>("sign", SdkCrypto.RsaSign(content, privateKey, signType, Enc)));
            return fields;
        }
    }
}
