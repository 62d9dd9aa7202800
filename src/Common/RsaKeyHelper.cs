/*
 * Loads RSA keys from text and uses them through BouncyCastle to sign, verify, encrypt and
 * decrypt. PrivateKey and PublicKey accept .NET XML key strings, or PEM/Base64 DER that Der turns
 * into bytes. They try the standard wrapped form (PKCS#8 or X.509 SubjectPublicKeyInfo) before the
 * bare PKCS#1 RSA structure. Sign and Verify pass the algorithm name to SignerUtilities. Encrypt
 * and Decrypt apply PKCS#1 v1.5 padding to the data in key-sized chunks through Blocks.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Common
{
    /// <summary>
    /// RSA 密钥读取与签名(BouncyCastle)：私钥支持 Base64/PEM 的 PKCS8、PKCS1 与 .NET XML；公钥支持 Base64/PEM 的 X.509 与 XML
    /// </summary>
    internal static class RsaKeyHelper
    {
        private static byte[] Der(string key)
        {
            var text = key.Trim();
            // PEM armour lines starting with ----- are dropped and the other lines joined. Spaces
            // and line breaks are then removed before Base64 decoding, so plain Base64 split over
            // lines also works.
            if (text.StartsWith("-----"))
            {
                var sb = new StringBuilder();
                foreach (var line in text.Split('\n'))
                {
                    var l = line.Trim();
                    if (l.Length > 0 && !l.StartsWith("-----"))
                    {
                        sb.Append(l);
                    }
                }
                text = sb.ToString();
            }
            return Convert.FromBase64String(text.Replace("\r", "").Replace("\n", "").Replace(" ", ""));
        }

        public static AsymmetricKeyParameter PrivateKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("RSA 私钥为空");
            }
            // XML key text is recognised by a leading < and converted through
            // RSACryptoServiceProvider; the provider is disposed once the BouncyCastle parameters
            // are taken from it.
            if (key.TrimStart().StartsWith("<"))
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(key);
                    return DotNetUtilities.GetRsaKeyPair(rsa).Private;
                }
            }
            var der = Der(key);
            try
            {
                // PrivateKeyFactory expects PKCS#8. On any failure the same bytes are read as a
                // PKCS#1 RSAPrivateKey sequence, and if that fails too, its exception reaches the
                // caller.
                return PrivateKeyFactory.CreateKey(der);
            }
            catch (Exception)
            {
                var s = RsaPrivateKeyStructure.GetInstance(Asn1Sequence.GetInstance(der));
                return new RsaPrivateCrtKeyParameters(s.Modulus, s.PublicExponent, s.PrivateExponent, s.Prime1, s.Prime2, s.Exponent1, s.Exponent2, s.Coefficient);
            }
        }

        public static AsymmetricKeyParameter PublicKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("RSA 公钥为空");
            }
            if (key.TrimStart().StartsWith("<"))
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(key);
                    return DotNetUtilities.GetRsaPublicKey(rsa);
                }
            }
            var der = Der(key);
            try
            {
                // First tries X.509 SubjectPublicKeyInfo, then a bare PKCS#1 RSAPublicKey holding
                // only the modulus and exponent.
                return PublicKeyFactory.CreateKey(der);
            }
            catch (Exception)
            {
                var s = RsaPublicKeyStructure.GetInstance(Asn1Sequence.GetInstance(der));
                return new RsaKeyParameters(false, s.Modulus, s.PublicExponent);
            }
        }

        /// <summary>
        /// 签名，algorithm 如 SHA256withRSA
        /// </summary>
        public static byte[] Sign(byte[] data, string privateKey, string algorithm)
        {
            // The algorithm is looked up by name, e.g. SHA256withRSA or SHA1withRSA; an unknown
            // name throws.
            var signer = SignerUtilities.GetSigner(algorithm);
            signer.Init(true, PrivateKey(privateKey));
            signer.BlockUpdate(data, 0, data.Length);
            return signer.GenerateSignature();
        }

        /// <summary>
        /// 验签
        /// </summary>
        public static bool Verify(byte[] data, byte[] sign, string publicKey, string algorithm)
        {
            var signer = SignerUtilities.GetSigner(algorithm);
            signer.Init(false, PublicKey(publicKey));
            signer.BlockUpdate(data, 0, data.Length);
            // A signature that does not match returns false rather than throwing.
            return signer.VerifySignature(sign);
        }

        /// <summary>
        /// 公钥分段加密(PKCS1 填充)
        /// </summary>
        public static byte[] Encrypt(byte[] data, string publicKey)
        {
            var engine = new Pkcs1Encoding(new RsaEngine());
            engine.Init(true, PublicKey(publicKey));
            return Blocks(engine, data);
        }

        /// <summary>
        /// 私钥分段解密(PKCS1 填充)
        /// </summary>
        public static byte[] Decrypt(byte[] data, string privateKey)
        {
            var engine = new Pkcs1Encoding(new RsaEngine());
            engine.Init(false, PrivateKey(privateKey));
            return Blocks(engine, data);
        }

        private static byte[] Blocks(IAsymmetricBlockCipher engine, byte[] data)
        {
            // The block size comes from the padded engine. With a 2048-bit key it is 255-10=245
            // bytes for encryption and the full 256 for decryption, so ciphertext must consist of
            // whole 256-byte blocks. E.g. 500 bytes encrypt as 245+245+10, giving three 256-byte
            // blocks; empty data gives an empty array.
            var size = engine.GetInputBlockSize();
            using (var ms = new System.IO.MemoryStream())
            {
                for (int i = 0; i < data.Length; i += size)
                {
                    var block = engine.ProcessBlock(data, i, Math.Min(size, data.Length - i));
                    ms.Write(block, 0, block.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
