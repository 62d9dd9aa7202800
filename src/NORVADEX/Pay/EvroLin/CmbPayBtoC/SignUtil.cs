using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Utilities.Encoders;

namespace NORVADEX.Pay.EvroLin.CmbPayBtoC
{
    /// <summary>
    /// 招行聚合收款签名工具：参数按名称升序以 key=value&amp; 拼接，SM3withSM2 签名
    /// </summary>
    public class SignUtil
    {
        /// <summary>
        /// 待签名串：除 sign 外的非空参数按名称升序，以 key=value 用 &amp; 连接
        /// </summary>
        public static string GetSignContent(Dictionary<string, string> sortedParams)
        {
            return string.Join("&", sortedParams
                .Where(x => x.Key != "sign" && !string.IsNullOrEmpty(x.Value))
                .OrderBy(x => x.Key, StringComparer.Ordinal)
                .Select(x => x.Key + "=" + x.Value));
        }

        /// <summary>
        /// 以商户国密私钥（十六进制）做 SM3withSM2 签名，返回 Base64 的 DER 签名
        /// </summary>
        public static string GetSign(Dictionary<string, string> sortedParams, string privateKey)
        {
            string derHex = ZalsaRio.sm2.Sm2Util.Sign(privateKey, Encoding.UTF8.GetBytes(GetSignContent(sortedParams)));
            return Convert.ToBase64String(Hex.Decode(derHex));
        }
    }
}
