/*
 * Converts Base64-encoded DER RSA keys, parsed with BouncyCastle, into the .NET RSAKeyValue XML
 * string. Both public methods decode the key, read its BigInteger parts and render each one
 * through B64, which can left-pad with zeros to a fixed width.
 */
using System;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace NORVADEX.Pay.EvroLin.UnicomPay
{
    /// <summary>
    /// RSA密钥格式转换：Java格式（Base64的PKCS8私钥 / X.509公钥）转为.NET的XML格式
    /// </summary>
    public class RSAKeyConvert
    {
        /// <summary>
        /// RSA私钥 Java->.NET
        /// </summary>
        public static string RSAPrivateKeyJava2DotNet(string privateKey)
        {
            // A key that does not parse to CRT parameters fails this cast with
            // InvalidCastException.
            RsaPrivateCrtKeyParameters k = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey));
            // n is the modulus length in bytes without a sign byte. For a 2048-bit key it is 256,
            // so the CRT parts are padded to 128 bytes and D to 256.
            int n = k.Modulus.ToByteArrayUnsigned().Length;
            // .NET 要求 P/Q/DP/DQ/InverseQ 为模长一半、D 为模长，不足前补0
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><P>{2}</P><Q>{3}</Q><DP>{4}</DP><DQ>{5}</DQ><InverseQ>{6}</InverseQ><D>{7}</D></RSAKeyValue>",
                B64(k.Modulus), B64(k.PublicExponent), B64(k.P, n / 2), B64(k.Q, n / 2), B64(k.DP, n / 2), B64(k.DQ, n / 2), B64(k.QInv, n / 2), B64(k.Exponent, n));
        }

        /// <summary>
        /// RSA公钥 Java->.NET
        /// </summary>
        public static string RSAPublicKeyJava2DotNet(string publicKey)
        {
            RsaKeyParameters k = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey));
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>", B64(k.Modulus), B64(k.Exponent));
        }

        private static string B64(BigInteger value, int length = 0)
        {
            byte[] bytes = value.ToByteArrayUnsigned();
            // Shorter values get leading zeros, so the big-endian number keeps its value. Longer
            // values, and the default length 0, leave the bytes as they are.
            if (bytes.Length < length)
            {
                byte[] padded = new byte[length];
                Array.Copy(bytes, 0, padded, length - bytes.Length, bytes.Length);
                bytes = padded;
            }
            return Convert.ToBase64String(bytes);
        }
    }
}
