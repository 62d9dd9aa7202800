/*
 * Signs UTF-8 text with SHA-256 and PKCS#1 v1.5 RSA padding, using the private key in a
 * certificate file, and returns the signature as Base64. The path and password are static, so they
 * are shared by the whole process and must be set before Sign is called.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.HNNXPay.code
{
    /// <summary>
    /// SHA256withRSA 签名, 私钥取自商户证书(pfx); 证书路径与密码为进程内共用的静态设置
    /// </summary>
    public class SignUtil
    {
        public static string privateKeyPath { get; set; }

        public static string privateKeyPassword { get; set; }

        public static string Sign(string content)
        {
            // The certificate file is loaded again on every call.
            var cert = new X509Certificate2(privateKeyPath, privateKeyPassword, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet);
            using (RSA rsa = cert.GetRSAPrivateKey())
            {
                return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(content), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
        }
    }
}
