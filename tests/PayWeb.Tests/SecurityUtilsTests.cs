/*
 * Builds a throwaway SM2 key pair and self-signed certificate with BouncyCastle and writes them in
 * the ASN.1 file layout SecurityUtils reads. It then signs a map through SecurityUtils and checks
 * that Verify accepts the signature over the key=value text and rejects it once one value changes.
 * The private key is encrypted under a key and IV derived from the password by SM3, so Sign must
 * get the same password the file was written with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using PayLantavanSign4_6_1;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>PayLantavanSign4_6_1.SecurityUtils：SM2 签名（PKCS#7 包装）与验签</summary>
    public class SecurityUtilsTests
    {
        /// <summary>按 SecurityUtils 读取的布局写一个 .sm2 文件：私钥 d 以口令派生的 SM4-CBC 加密，另附证书。</summary>
        static string WriteSm2File(string password)
        {
            // The named curve's parameters define the domain for both key generation and the
            // certificate's public key.
            var x9 = ECNamedCurveTable.GetByName("sm2p256v1");
            var dom = new ECDomainParameters(x9.Curve, x9.G, x9.N, x9.H, x9.GetSeed());
            var gen = new ECKeyPairGenerator();
            gen.Init(new ECKeyGenerationParameters(dom, new SecureRandom()));
            AsymmetricCipherKeyPair kp = gen.GenerateKeyPair();
            var cg = new X509V3CertificateGenerator();
            cg.SetSerialNumber(BigInteger.One);
            cg.SetIssuerDN(new X509Name("CN=PayWeb Test"));
            cg.SetSubjectDN(new X509Name("CN=PayWeb Test"));
            // The validity window runs a day either side of now, so the certificate is valid
            // whenever the test runs.
            cg.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            cg.SetNotAfter(DateTime.UtcNow.AddDays(1));
            cg.SetPublicKey(kp.Public);
            var cert = cg.Generate(new Asn1SignatureFactory("1.2.156.10197.1.501", kp.Private));

            // Derivation: SM3 over the password bytes followed by the 32-bit counter 1. The
            // 32-byte hash splits into the IV (first 16 bytes) and the SM4 key (last 16).
            var z = Encoding.UTF8.GetBytes(password);
            var sm3 = new SM3Digest();
            sm3.BlockUpdate(z, 0, z.Length);
            sm3.BlockUpdate(new byte[] { 0, 0, 0, 1 }, 0, 4);
            var h = new byte[32];
            sm3.DoFinal(h, 0);
            var first = new byte[16]; var second = new byte[16];
            Array.Copy(h, 0, first, 0, 16); Array.Copy(h, 16, second, 0, 16);
            var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new SM4Engine()), new Pkcs7Padding());
            cipher.Init(true, new ParametersWithIV(new KeyParameter(second), first));
            // D as unsigned big-endian bytes, at most 32 for this curve. A 32-byte D encrypts to
            // 48 bytes, because PKCS#7 adds a full block when the length is already a multiple of
            // 16.
            var d = ((ECPrivateKeyParameters)kp.Private).D.ToByteArrayUnsigned();
            var enc = cipher.DoFinal(d);

            // Version 1, then the encrypted private key with its identifiers, then the DER
            // certificate; the file stores this sequence as Base64 text.
            var file = new DerSequence(new DerInteger(1),
                new DerSequence(new DerObjectIdentifier("1.2.156.10197.6.1.4.2.1"), new DerObjectIdentifier("1.2.156.10197.1.104"), new DerOctetString(enc)),
                new DerSequence(new DerObjectIdentifier("1.2.156.10197.6.1.4.2.1"), new DerOctetString(cert.GetEncoded())));
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Convert.ToBase64String(file.GetEncoded()));
            return path;
        }

        [Fact]
        public void SignedMapVerifiesAndTamperedDataFails()
        {
            string sm2 = WriteSm2File("123456");
            var map = new Dictionary<string, object> { { "orderId", "A1" }, { "amount", 100 }, { "merNo", "M01" } };
            string sign = SecurityUtils.Sign(sm2, "123456", map);

            // The signed text is the entries sorted by key and joined as key=value with &.
            Assert.True(SecurityUtils.Verify(Encoding.UTF8.GetBytes("amount=100&merNo=M01&orderId=A1"), sign));
            map["amount"] = 101;
            // With amount now 101 the prepared data differs, so the old signature must fail.
            Assert.False(SecurityUtils.Verify(SecurityUtils.PrepareSignData(map), sign));
        }
    }
}
