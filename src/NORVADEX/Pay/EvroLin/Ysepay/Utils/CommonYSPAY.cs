/*
 * Signs a UTF-8 string with the RSA private key of a PFX certificate and returns the Base64
 * signature. The certificate file is opened again on every call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.Ysepay.Utils
{
    /// <summary>
    /// 银盛签名：用商户私钥证书（pfx，相对路径按站点根目录）做 SHA1withRSA，结果Base64
    /// </summary>
    public class CommonYSPAY
    {
        public static string SignEncrypt(string data, string certpath, string certpwd)
        {
            // Rooted paths are used unchanged; a relative path such as "certs/m.pfx" is joined
            // onto the application base directory.
            string path = Path.IsPathRooted(certpath) ? certpath : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, certpath);
            X509Certificate2 cert = new X509Certificate2(path, certpwd, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet);
            using (RSA rsa = cert.GetRSAPrivateKey())
            {
                return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            }
        }
    }
}
