// 替身: 招商银行 B2C 国密工具 (CmbPayBtoC 的 Sm4Crypto、WebUtil、MD5Util) 本项目用到的成员 — stand-in, not the vendor code
using System.Collections.Generic;
using System.Text;
using StandIn.Sdk;

namespace CmbPayBtoC
{
    /// <summary>
    /// SM4/CBC/PKCS7 加密，结果 Base64。单参构造用缺省密钥 "1234567890123456"（调用方把这同一个密钥
    /// 用 SM2 公钥加密后作为 encryptKey 一起上送），向量与密钥相同。
    /// </summary>
    public class Sm4Crypto
    {
        private readonly string data;

        public Sm4Crypto(string data)
        {
            this.data = data;
        }

        public static string EncryptCBC(Sm4Crypto crypto)
        {
            byte[] key = Encoding.UTF8.GetBytes("1234567890123456");
            return System.Convert.ToBase64String(SdkCrypto.Sm4(true, key, key, Encoding.UTF8.GetBytes(crypto.data ?? string.Empty)));
        }
    }

    public static class WebUtil
    {
        /// <summary>以 JSON 正文 POST，附加请求头，返回响应文本。</summary>
        public static string PostForEntity(string url, string json, Dictionary<string, string> headers)
        {
            return SdkHttp.Send("POST", url, json, "application/json;charset=UTF-8", headers, Encoding.UTF8);
        }
    }

    public static class MD5Util
    {
        /// <summary>按 charset 编码取 MD5，小写十六进制。</summary>
        public static string GetMD5(string content, string charset)
        {
            return SdkCrypto.HexLower(SdkCrypto.Digest("MD5", Encoding.GetEncoding(charset).GetBytes(content)));
        }
    }
}
