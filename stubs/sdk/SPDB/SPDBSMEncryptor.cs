// 替身: 浦发银行国密加解密 SDK (SPDBSMEncryptor) 的本项目用到的成员 — stand-in, not the vendor code
// 请求：NewBodyData = Base64(SM4/ECB/PKCS7(业务 JSON))，SM4 密钥为 SM3(secret) 的前 16 字节；
//   头 X-SPDB-Client-ID = clientId，X-SPDB-SIGNATURE = Base64(DER 的 SM3withSM2(业务 JSON, 商户私钥))；
//   post 时 NewBodyData 为正文，get 时作为查询参数 encryptBody。
// 响应：正文为同一 SM4 密钥加密的 Base64（以 { 开头时视为明文），
//   响应头 X-SPDB-SIGNATURE 存在时用浦发公钥对解密后的正文验签。
using System;
using System.Collections.Generic;
using System.Text;
using StandIn.Sdk;

namespace SPDBSMEncryptor
{
    public class SMInfoModel
    {
        /// <summary>实际发送的加密报文</summary>
        public string NewBodyData { get; set; }
        /// <summary>解密后的响应报文</summary>
        public string ResDecryBody { get; set; }
    }

    public class SPDBSMEncryptorHelper
    {
        private string clientId;
        private string secret;
        private string privateKey;
        private string spdbPublicKey;
        private string url;
        private string bodyData;
        private string httpMethod;

        /// <summary>私钥、公钥为 SM2 十六进制；httpMethod 为 post 或 get。</summary>
        public void initParams(string clientId, string secret, string privateKey, string spdbPublicKey, string url, string bodyData, string httpMethod)
        {
            this.clientId = clientId;
            this.secret = secret;
            this.privateKey = privateKey;
            this.spdbPublicKey = spdbPublicKey;
            this.url = url;
            this.bodyData = bodyData ?? string.Empty;
            this.httpMethod = httpMethod;
        }

        public SMInfoModel Info()
        {
            byte[] key = new byte[16];
            Array.Copy(SdkCrypto.Sm3(Encoding.UTF8.GetBytes(secret ?? string.Empty)), key, 16);
            byte[] plain = Encoding.UTF8.GetBytes(bodyData);
            var info = new SMInfoModel { NewBodyData = Convert.ToBase64String(SdkCrypto.Sm4(true, key, null, plain)) };
            var headers = new Dictionary<string, string>
            {
                { "X-SPDB-Client-ID", clientId },
                { "X-SPDB-SIGNATURE", Convert.ToBase64String(SdkCrypto.Sm2Sign(plain, privateKey)) }
            };
            var responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string text = "get".Equals(httpMethod, StringComparison.OrdinalIgnoreCase)
                ? SdkHttp.Send("GET", url, "encryptBody=" + Uri.EscapeDataString(info.NewBodyData), null, headers, Encoding.UTF8, responseHeaders)
                : SdkHttp.Send("POST", url, info.NewBodyData, "text/plain;charset=UTF-8", headers, Encoding.UTF8, responseHeaders);
            text = text.Trim();
            if (text.StartsWith("{"))
            {
                info.ResDecryBody = text;
                return info;
            }
            byte[] decrypted = SdkCrypto.Sm4(false, key, null, Convert.FromBase64String(text));
            string signature;
            if (responseHeaders.TryGetValue("X-SPDB-SIGNATURE", out signature) && !string.IsNullOrEmpty(signature)
                && !SdkCrypto.Sm2Verify(decrypted, Convert.FromBase64String(signature), spdbPublicKey))
            {
                throw new InvalidOperationException("浦发响应验签失败");
            }
            info.ResDecryBody = Encoding.UTF8.GetString(decrypted);
            return info;
        }
    }
}
