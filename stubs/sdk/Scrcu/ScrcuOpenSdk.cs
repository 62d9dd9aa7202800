// 替身: 四川农信开放平台 SDK (com.scrcu.opensdk) 的本项目用到的成员 — stand-in, not the vendor code
// 报文（JSON，POST 到 域名+接口路径）：
//   请求 {appId, requestId, timestamp, version, secretSign, encryptKey, body, sign}
//     secretSign = SM3(appId+appSecret+timestamp) 十六进制；随机 16 字节 SM4 密钥用开放平台加密公钥 SM2 加密后十六进制为 encryptKey；
//     body = Base64(SM4/ECB/PKCS7(业务参数 JSON))；sign = 十六进制 DER 的 SM3withSM2(业务参数 JSON, 应用签名私钥)。
//   响应 {header:{errorCode, errorMsg, requestId…}, encryptKey, body, sign}
//     encryptKey 用应用加密私钥解出 SM4 密钥，body 解密得业务 JSON，sign 用开放平台签名公钥验签；
//     没有 encryptKey 时 body 为明文 JSON。
using System;
using System.Text;
using java.util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Utilities.Encoders;
using StandIn.Sdk;

namespace com.scrcu.opensdk
{
    public class ScrcuSdk
    {
        private readonly string appId;
        private readonly string appSecret;
        private readonly string openEPubKey;
        private readonly string appEPriKey;
        private readonly string openSPubKey;
        private readonly string appSPriKey;
        private string domainName;

        private ScrcuSdk(string appId, string appSecret, string openEPubKey, string appEPriKey, string openSPubKey, string appSPriKey)
        {
            this.appId = appId;
            this.appSecret = appSecret;
            this.openEPubKey = openEPubKey;
            this.appEPriKey = appEPriKey;
            this.openSPubKey = openSPubKey;
            this.appSPriKey = appSPriKey;
        }

        /// <summary>参数顺序：应用ID、应用Secret、开放平台加密公钥、应用加密私钥、开放平台签名公钥、应用签名私钥（SM2 十六进制）。</summary>
        public static ScrcuSdk getInstance(string appId, string appSecret, string openEPubKey, string appEPriKey, string openSPubKey, string appSPriKey)
        {
            return new ScrcuSdk(appId, appSecret, openEPubKey, appEPriKey, openSPubKey, appSPriKey);
        }

        public void setDomainName(string domainName)
        {
            this.domainName = domainName;
        }

        public ScrcuResponse call(string path, ScrcuRequest request, string version)
        {
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            string bizJson = JsonConvert.SerializeObject(request.Params);
            byte[] biz = Encoding.UTF8.GetBytes(bizJson);
            byte[] sm4Key = SdkCrypto.RandomBytes(16);
            var message = new JObject
            {
                ["appId"] = appId,
                ["requestId"] = Guid.NewGuid().ToString("N"),
                ["timestamp"] = timestamp,
                ["version"] = version,
                ["secretSign"] = SdkCrypto.HexLower(SdkCrypto.Sm3(Encoding.UTF8.GetBytes(appId + appSecret + timestamp))),
                ["encryptKey"] = SdkCrypto.HexLower(SdkCrypto.Sm2Encrypt(sm4Key, openEPubKey)),
                ["body"] = Convert.ToBase64String(SdkCrypto.Sm4(true, sm4Key, null, biz)),
                ["sign"] = SdkCrypto.HexLower(SdkCrypto.Sm2Sign(biz, appSPriKey))
            };
            string text = SdkHttp.Send("POST", SdkHttp.Join(domainName, path), message.ToString(Formatting.None),
                "application/json;charset=UTF-8", null, Encoding.UTF8);
            return ScrcuResponse.Open(JObject.Parse(text), appEPriKey, openSPubKey);
        }
    }

    public class ScrcuRequest
    {
        internal HashMap Params { get; }

        public ScrcuRequest(HashMap requestParams)
        {
            Params = requestParams ?? new HashMap();
        }

        /// <summary>向请求追加一个业务参数。</summary>
        public void setRequestParam(ScrcuRequest request, string key, string value)
        {
            request.Params.put(key, value);
        }
    }

    public class ScrcuResponse
    {
        private string headerString;
        private string bodyString;

        internal static ScrcuResponse Open(JObject message, string appEPriKey, string openSPubKey)
        {
            var rsp = new ScrcuResponse();
            JToken header = message["header"];
            rsp.headerString = header == null ? "{}" : header.ToString(Formatting.None);
            JToken body = message["body"];
            string encryptKey = (string)message["encryptKey"];
            if (body == null || body.Type == JTokenType.Null)
            {
                rsp.bodyString = "{}";
            }
            else if (string.IsNullOrEmpty(encryptKey))
            {
                rsp.bodyString = body.Type == JTokenType.String ? (string)body : body.ToString(Formatting.None);
            }
            else
            {
                byte[] sm4Key = SdkCrypto.Sm2Decrypt(Hex.Decode(encryptKey), appEPriKey);
                byte[] plain = SdkCrypto.Sm4(false, sm4Key, null, Convert.FromBase64String((string)body));
                string sign = (string)message["sign"];
                if (string.IsNullOrEmpty(sign) || !SdkCrypto.Sm2Verify(plain, Hex.Decode(sign), openSPubKey))
                {
                    throw new InvalidOperationException("四川农信响应验签失败");
                }
                rsp.bodyString = Encoding.UTF8.GetString(plain);
            }
            return rsp;
        }

        public string getHeaderString()
        {
            return headerString;
        }

        public string getBodyString()
        {
            return bodyString;
        }
    }
}
