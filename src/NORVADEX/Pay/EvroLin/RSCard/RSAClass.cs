using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace NORVADEX.Pay.EvroLin.RSCard
{
    /// <summary>
    /// RSA签名（SHA256WithRSA，PKCS8私钥，Base64输出）
    /// </summary>
    public class RSAClass
    {
        /// <summary>
        /// 用商户私钥对待签名串签名
        /// </summary>
        /// <param name="content">待签名串</param>
        /// <param name="privateKey">PKCS8格式私钥（Base64，可带PEM头尾）</param>
        /// <returns>Base64签名</returns>
        public static string sign(string content, string privateKey)
        {
            string key = privateKey.Replace("-----BEGIN PRIVATE KEY-----", "").Replace("-----END PRIVATE KEY-----", "")
                .Replace("\r", "").Replace("\n", "").Replace(" ", "");
            AsymmetricKeyParameter priKey = PrivateKeyFactory.CreateKey(Convert.FromBase64String(key));
            ISigner signer = SignerUtilities.GetSigner("SHA256WithRSA");
            signer.Init(true, priKey);
            byte[] data = Encoding.UTF8.GetBytes(content);
            signer.BlockUpdate(data, 0, data.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }
    }
}
