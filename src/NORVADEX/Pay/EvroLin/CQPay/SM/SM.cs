using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Utilities.Encoders;

namespace NORVADEX.Pay.EvroLin.CQPay.SM
{
    /// <summary>
    /// 门店与商户号、操作员对应关系
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        public string MerchantNo { get; set; }
        public string OperNo { get; set; }
    }

    /// <summary>
    /// 网关应答外层，payload 为 SM4 加密的业务应答
    /// </summary>
    public class Root
    {
        public string code { get; set; }
        public string message { get; set; }
        public string payload { get; set; }
    }

    /// <summary>
    /// SM4 加解密方式
    /// </summary>
    public enum Sm4CryptoEnum
    {
        ENCRYPT = 1,
        DECRYPT = 0
    }

    /// <summary>
    /// SM4 ECB(PKCS7) 加解密。isHexString 为 true 时密钥与密文为十六进制串，否则密钥取 UTF-8 字节、密文为 Base64
    /// </summary>
    public class Sm4Sign
    {
        public string key { get; set; }
        public Sm4CryptoEnum mode { get; set; }
        public bool isHexString { get; set; }
        public string data { get; set; }

        public Sm4Sign(string key, Sm4CryptoEnum mode, bool isHexString, string data)
        {
            this.key = key;
            this.mode = mode;
            this.isHexString = isHexString;
            this.data = data;
        }

        private byte[] KeyBytes => isHexString ? Hex.Decode(key) : Encoding.UTF8.GetBytes(key);

        /// <summary>
        /// 加密(ECB)
        /// </summary>
        public static string EncryptECB(Sm4Sign s)
        {
            byte[] result = ZalsaRio.sm4.Sm4Util.EncryptEcbPadding(s.KeyBytes, Encoding.UTF8.GetBytes(s.data));
            return s.isHexString ? Hex.ToHexString(result).ToUpper() : Convert.ToBase64String(result);
        }

        /// <summary>
        /// 解密(ECB)
        /// </summary>
        public static string DecryptECB(Sm4Sign s)
        {
            byte[] input = s.isHexString ? Hex.Decode(s.data) : Convert.FromBase64String(s.data);
            return Encoding.UTF8.GetString(ZalsaRio.sm4.Sm4Util.DecryptEcbPadding(s.KeyBytes, input));
        }
    }

    /// <summary>
    /// 重庆银行报文签名：参数按名称排序拼接后以 SM2(SM3) 签名，业务报文以 SM4 加密
    /// </summary>
    public class CQPaySign
    {
        /// <summary>
        /// 待签名串：全部参数按名称升序，非空值以 key=value&amp; 连接；sortedParams 为排序后的全部参数（作为 payload）
        /// </summary>
        public static string getParamSrc(Dictionary<string, string> paramsMap, out Dictionary<string, string> sortedParams)
        {
            sortedParams = paramsMap.OrderBy(x => x.Key, StringComparer.Ordinal).ToDictionary(x => x.Key, x => x.Value);
            return string.Join("&", sortedParams.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => x.Key + "=" + x.Value));
        }

        /// <summary>
        /// SM3withSM2 签名（十六进制私钥，默认用户ID），返回 Base64 的 DER 签名
        /// </summary>
        /// <param name="src">待签名串</param>
        /// <param name="sm2key">SM2 私钥（十六进制）</param>
        /// <param name="sm4key">报文 SM4 密钥（签名不使用）</param>
        public static string Getsignature(string src, string sm2key, string sm4key)
        {
            string derHex = ZalsaRio.sm2.Sm2Util.Sign(sm2key, Encoding.UTF8.GetBytes(src));
            return Convert.ToBase64String(Hex.Decode(derHex));
        }

        /// <summary>
        /// 业务报文 SM4 加密，Base64
        /// </summary>
        public static string Sign(string payload, string sm4key)
        {
            return Sm4Sign.EncryptECB(new Sm4Sign(sm4key, Sm4CryptoEnum.ENCRYPT, false, payload));
        }
    }
}
