/*
 * Produces the signAture value that Submit attaches to each gateway request. Submit calls Sign
 * while the dictionary has no signAture entry, and GetSignContent drops that key anyway, so the
 * signed string can be rebuilt from the final message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.HZPay.Model
{
    /// <summary>
    /// 报文签名: 参数按键名升序拼成 key=value&amp;key=value(空值不参与), 用商户证书(pfx)私钥做 SHA256withRSA, Base64 输出
    /// </summary>
    public class HZSign
    {
        public string Sign(string certPath, string certPassword, Dictionary<string, object> parameters)
        {
            var cert = new X509Certificate2(certPath, certPassword, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet);
            using (RSA rsa = cert.GetRSAPrivateKey())
            {
                byte[] data = Encoding.UTF8.GetBytes(GetSignContent(parameters));
                return Convert.ToBase64String(rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
        }

        /// <summary>
        /// 待签名字符串
        /// </summary>
        public static string GetSignContent(Dictionary<string, object> parameters)
        {
            // Ordinal order puts uppercase before lowercase, and values are joined raw, not
            // URL-encoded. Example: {merId:"M1", amt:"100", memo:"", signAture:"x"} gives
            // "amt=100&merId=M1".
            return string.Join("&", parameters.Where(x => x.Key != "signAture" && x.Value != null && x.Value.ToString() != "")
                .OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value));
        }
    }
}
