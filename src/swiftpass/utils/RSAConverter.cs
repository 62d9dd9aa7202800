/*
 * Reads a Base64 PKCS#8 RSA private key with BouncyCastle and writes each parameter into the
 * RSAKeyValue XML, Base64-encoded and zero-padded to fixed byte lengths.
 */
using System;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace swiftpass.utils
{
    /// <summary>
    /// RSA 密钥格式转换：Java 的 Base64 PKCS8 私钥转为 RSAHelper 使用的 .NET XML 私钥。
    /// </summary>
    public class RSAConverter
    {
        public static string RSAPrivateKeyJava2DotNet(string privateKey)
        {
            // The cast throws InvalidCastException unless the key is an RSA key that carries CRT
            // parameters.
            var k = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey));
            // .NET 要求 D 与模数等长、CRT 各分量为其一半长，不足时左补零
            int n = k.Modulus.ToByteArrayUnsigned().Length, h = (n + 1) / 2;
            return "<RSAKeyValue><Modulus>" + B64(k.Modulus, n) + "</Modulus><Exponent>" + B64(k.PublicExponent, 0)
                + "</Exponent><P>" + B64(k.P, h) + "</P><Q>" + B64(k.Q, h) + "</Q><DP>" + B64(k.DP, h) + "</DP><DQ>" + B64(k.DQ, h)
                + "</DQ><InverseQ>" + B64(k.QInv, h) + "</InverseQ><D>" + B64(k.Exponent, n) + "</D></RSAKeyValue>";
        }

        private static string B64(Org.BouncyCastle.Math.BigInteger value, int length)
        {
            byte[] b = value.ToByteArrayUnsigned();
            // Shorter values are left-padded with zeros; for a 256-byte modulus, a 127-byte P
            // becomes 128 bytes. A length of 0 leaves the public exponent unpadded.
            if (b.Length < length)
            {
                byte[] padded = new byte[length];
                Array.Copy(b, 0, padded, length - b.Length, b.Length);
                b = padded;
            }
            return Convert.ToBase64String(b);
        }
    }
}
