// 替身: 工商银行开放平台 SDK (sdk_cop) 中本项目用到而仓库里没有的部分 — stand-in, not the vendor code
// 请求：公共参数（HttpRequestParamsUtils.apiParamNames）放在 URL 查询串，biz_content 放表单正文；
//   签名原文 = 接口路径 + "?" + 按键排序的 "k=v&..."（去空值），RSA2 为 SHA256withRSA，Base64。
// 响应：{"response_biz_content":{...},"sign":"..."}，sign 为对 response_biz_content 原始 JSON 文本的签名，用网关公钥验签。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn.Sdk;

namespace sdk_cop
{
    public static class IcbcConstants
    {
        public const string SIGN = "sign";
        public const string APP_ID = "app_id";
        public const string SIGN_TYPE = "sign_type";
        public const string CHARSET = "charset";
        public const string FORMAT = "format";
        public const string ENCRYPT_TYPE = "encrypt_type";
        public const string TIMESTAMP = "timestamp";
        public const string MSG_ID = "msg_id";
        public const string BIZ_CONTENT_KEY = "biz_content";
        public const string SIGN_TYPE_RSA2 = "RSA2";
    }

    /// <summary>业务参数标记：实现类用 [DataContract]/[DataMember] 标出要发送的字段。</summary>
    public interface BizContent
    {
    }

    public abstract class IcbcResponse
    {
        [JsonProperty("return_code")] public int return_code { get; set; }
        [JsonProperty("return_msg")] public string return_msg { get; set; }

        /// <summary>网关返回的 response_biz_content 原始 JSON 文本</summary>
        [JsonIgnore] public string respnosestr { get; set; }

        public int getReturnCode() { return return_code; }
        public string getReturnMsg() { return return_msg; }
    }

    public abstract class AbstractIcbcRequest<T> where T : IcbcResponse
    {
        private string serviceUrl;
        private BizContent bizContent;

        public abstract Type getResponseClass();
        public abstract bool isNeedEncrypt();
        public abstract string getMethod();
        public abstract Type getBizContentClass();

        public void setServiceUrl(string serviceUrl) { this.serviceUrl = serviceUrl; }
        public string getServiceUrl() { return serviceUrl; }
        public void setBizContent(BizContent bizContent) { this.bizContent = bizContent; }
        public BizContent getBizContent() { return bizContent; }
    }

    public class DefaultIcbcClient
    {
        private readonly string appId;
        private readonly string signType;
        private readonly string privateKey;
        private readonly string apigwPublicKey;

        public DefaultIcbcClient(string appId, string signType, string privateKey, string apigwPublicKey)
        {
            this.appId = appId;
            this.signType = signType;
            this.privateKey = privateKey;
            this.apigwPublicKey = apigwPublicKey;
        }

        public T execute<T>(AbstractIcbcRequest<T> request, string msgId) where T : IcbcResponse
        {
            // This stub has no way to encrypt biz_content and throws for any request that asks for
            // it, whereas the ICBC SDK client encrypts biz_content with the encryption key it is
            // built with.
            if (request.isNeedEncrypt())
            {
                throw new InvalidOperationException("该请求要求加密 biz_content，客户端未配置加密密钥");
            }
            var p = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { IcbcConstants.APP_ID, appId },
                { IcbcConstants.MSG_ID, msgId },
                { IcbcConstants.FORMAT, "json" },
                { IcbcConstants.CHARSET, "UTF-8" },
                { IcbcConstants.SIGN_TYPE, signType },
                { IcbcConstants.TIMESTAMP, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { IcbcConstants.BIZ_CONTENT_KEY, request.getBizContent() == null ? null : JsonConvert.SerializeObject(request.getBizContent()) }
            };
            string url = request.getServiceUrl();
            string signContent = new Uri(url).AbsolutePath + "?" + string.Join("&", p.Where(kv => !string.IsNullOrEmpty(kv.Value)).Select(kv => kv.Key + "=" + kv.Value));
            p[IcbcConstants.SIGN] = SdkCrypto.RsaSign(signContent, privateKey, signType, Encoding.UTF8);

            var inUrl = p.Where(kv => HttpRequestParamsUtils.apiParamNames.Contains(kv.Key));
            var inBody = p.Where(kv => !HttpRequestParamsUtils.apiParamNames.Contains(kv.Key));
            string text;
            if ("GET".Equals(request.getMethod(), StringComparison.OrdinalIgnoreCase))
            {
                text = SdkHttp.Send("GET", url, SdkHttp.Form(p, Encoding.UTF8), null, null, Encoding.UTF8);
            }
            else
            {
                text = SdkHttp.Send("POST", url + (url.Contains("?") ? "&" : "?") + SdkHttp.Form(inUrl, Encoding.UTF8),
                    SdkHttp.Form(inBody, Encoding.UTF8), "application/x-www-form-urlencoded;charset=UTF-8", null, Encoding.UTF8);
            }

            JObject root = JObject.Parse(text);
            JToken biz = root["response_biz_content"];
            if (biz == null)
            {
                throw new InvalidOperationException("工行网关返回报文缺少 response_biz_content：" + text);
            }
            string raw = biz.Type == JTokenType.String ? (string)biz : RawObject(text, "response_biz_content") ?? biz.ToString(Formatting.None);
            if (!string.IsNullOrEmpty(apigwPublicKey))
            {
                string sign = (string)root[IcbcConstants.SIGN];
                if (string.IsNullOrEmpty(sign) || !SdkCrypto.RsaVerify(raw, sign, apigwPublicKey, signType, Encoding.UTF8))
                {
                    throw new InvalidOperationException("工行网关返回报文验签失败");
                }
            }
            T rsp = JsonConvert.DeserializeObject<T>(raw);
            rsp.respnosestr = raw;
            return rsp;
        }

        /// <summary>原样截取 "name": 后的 JSON 对象文本。</summary>
        private static string RawObject(string text, string name)
        {
            int i = text.IndexOf("\"" + name + "\"", StringComparison.Ordinal);
            if (i < 0) return null;
            i = text.IndexOf('{', text.IndexOf(':', i));
            int depth = 0;
            bool inString = false;
            for (int j = i; i >= 0 && j < text.Length; j++)
            {
                char c = text[j];
                if (inString)
                {
                    if (c == '\\') j++;
                    else if (c == '"') inString = false;
                }
                else if (c == '"') inString = true;
                else if (c == '{') depth++;
                else if (c == '}' && --depth == 0) return text.Substring(i, j - i + 1);
            }
            return null;
        }
    }

    /// <summary>二维码被扫支付 V2：支付、查询、退款、撤销共用此请求，接口地址由调用方设置。</summary>
    public class QrcodePayRequestV2 : AbstractIcbcRequest<BaseResponse>
    {
        public override Type getResponseClass() { return typeof(BaseResponse); }
        public override bool isNeedEncrypt() { return false; }
        public override string getMethod() { return "POST"; }
        public override Type getBizContentClass() { return typeof(QrcodePayRequestV2Biz); }

        [DataContract]
        public class QrcodePayRequestV2Biz : BizContent
        {
            [DataMember(EmitDefaultValue = false)] private string mer_id;
            [DataMember(EmitDefaultValue = false)] private string out_trade_no;
            [DataMember(EmitDefaultValue = false)] private string order_id;
            [DataMember(EmitDefaultValue = false)] private string device_info;
            [DataMember(EmitDefaultValue = false)] private string qr_code;
            [DataMember(EmitDefaultValue = false)] private string order_amt;
            [DataMember(EmitDefaultValue = false)] private string trade_date;
            [DataMember(EmitDefaultValue = false)] private string trade_time;
            [DataMember(EmitDefaultValue = false)] private string attach;
            [DataMember(EmitDefaultValue = false)] private Dictionary<string, object> terminal_info;
            [DataMember(EmitDefaultValue = false)] private string goods_tag;
            [DataMember(EmitDefaultValue = false)] private object goods_detail;
            [DataMember(EmitDefaultValue = false)] private string reject_no;
            [DataMember(EmitDefaultValue = false)] private string reject_amt;
            [DataMember(EmitDefaultValue = false)] private string oper_id;

            public void setMerId(string value) { mer_id = value; }
            public void setOutTradeNo(string value) { out_trade_no = value; }
            public void setOrder_id(string value) { order_id = value; }
            public void setdDevice_info(string value) { device_info = value; }
            public void setqr_code(string value) { qr_code = value; }
            public void setOrderAmt(string value) { order_amt = value; }
            public void setTradeDate(string value) { trade_date = value; }
            public void setTradeTime(string value) { trade_time = value; }
            public void setAttach(string value) { attach = value; }
            public void setTerminalInfo(Dictionary<string, object> value) { terminal_info = value; }
            public void setgoods_tag(string value) { goods_tag = value; }
            public void setgoods_detail(object value) { goods_detail = value; }
            public void setReject_no(string value) { reject_no = value; }
            public void setReject_amt(string value) { reject_amt = value; }
            public void setOper_id(string value) { oper_id = value; }
        }
    }

    /// <summary>支付/查询应答（response_biz_content），金额单位为分。</summary>
    public class QrcodePayResponseV2
    {
        public string return_code { get; set; }
        public string return_msg { get; set; }
        public string pay_status { get; set; }
        public string order_id { get; set; }
        public string total_amt { get; set; }
        public string payment_amt { get; set; }
        public string channel { get; set; }
        public string mer_disc_amt { get; set; }
        public string point_amt { get; set; }
        public string ecoupon_amt { get; set; }
        public string coupon_amt { get; set; }
        public string bank_disc_amt { get; set; }
    }

    /// <summary>退款/撤销应答（response_biz_content）。</summary>
    public class QrcodeRefundResponseV2
    {
        public string return_code { get; set; }
        public string return_msg { get; set; }
        public string real_reject_amt { get; set; }
        public string order_channel { get; set; }
    }
}
