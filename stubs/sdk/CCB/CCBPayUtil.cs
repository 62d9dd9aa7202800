// 替身: 建设银行 B2C 支付工具 (CCB_B2CPay_Util) 的本项目用到的成员 — stand-in, not the vendor code
// ccbParam = URL 编码的 Base64(3DES/ECB/PKCS7(参数串 + "&MAC=" + MD5(参数串 + 公钥)))，3DES 密钥为 MD5(公钥) 的 16 字节。
using System;
using System.Security.Cryptography;
using System.Text;
using StandIn.Sdk;

namespace CCB_B2CPay_Util
{
    public class CCBPayUtil
    {
        /// <summary>对 "KEY=VALUE&..." 参数串加签并加密，结果可直接拼进表单 ccbParam=。</summary>
        public string makeCCBParam(string param, string pubKey)
        {
            string mac = SdkCrypto.HexLower(SdkCrypto.Digest("MD5", Encoding.UTF8.GetBytes(param + pubKey)));
            byte[] plain = Encoding.UTF8.GetBytes(param + "&MAC=" + mac);
            using (var des = TripleDES.Create())
            {
                des.Key = SdkCrypto.Digest("MD5", Encoding.UTF8.GetBytes(pubKey ?? string.Empty));
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                using (var enc = des.CreateEncryptor())
                {
                    return Uri.EscapeDataString(Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length)));
                }
            }
        }
    }
}
