/*
 * Checks that SmHelper and BouncyCastle accept each other's output. The SM2 test makes a fresh key
 * pair on the sm2p256v1 curve. It signs with one library and verifies with the other, in both
 * directions, and then checks that a changed message fails. The SM4 test encrypts with
 * BouncyCastle's CBC cipher with PKCS7 padding and compares the result with SmHelper.Encrypt. It
 * then round-trips the result through Decrypt and checks one SM3 digest against a fixed hex value.
 */
using System.Text;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Xunit;
using ZalsaRio.common.util;

namespace PayWeb.Tests
{
    /// <summary>ZalsaRio 客户端的国密（SmHelper）：SM2 签名/验签（默认用户 ID）、SM4-CBC、SM3，须与标准实现（BouncyCastle）互通</summary>
    public class ZalsaRioClientTests
    {
        [Fact]
        public void Sm2SignatureInteroperatesBothWays()
        {
            var x9 = ECNamedCurveTable.GetByName("sm2p256v1");
            var gen = new ECKeyPairGenerator();
            gen.Init(new ECKeyGenerationParameters(new ECDomainParameters(x9.Curve, x9.G, x9.N, x9.H), new SecureRandom()));
            var kp = gen.GenerateKeyPair();
            var pri = (ECPrivateKeyParameters)kp.Private;
            var pub = (ECPublicKeyParameters)kp.Public;
            string data = "{\"mchtNo\":\"M01\",\"amount\":\"1.00\"}";
            byte[] bytes = Encoding.UTF8.GetBytes(data);

            var verifier = new SM2Signer();
            verifier.Init(false, pub);
            verifier.BlockUpdate(bytes, 0, bytes.Length);
            // SmHelper.Sign takes the private scalar as hex from BigInteger.ToString(16), which
            // drops leading zeros. It returns a hex signature that SM2Signer must accept.
            Assert.True(verifier.VerifySignature(Hex.Decode(SmHelper.Sign(data, pri.D.ToString(16)))));

            var signer = new SM2Signer();
            signer.Init(true, new ParametersWithRandom(pri, new SecureRandom()));
            signer.BlockUpdate(bytes, 0, bytes.Length);
            // The public key goes to Verify as the uncompressed point encoding in lowercase hex.
            string sign = Hex.ToHexString(signer.GenerateSignature()), pubHex = Hex.ToHexString(pub.Q.GetEncoded(false));
            Assert.True(SmHelper.Verify(data, sign, pubHex));
            // Changing the amount must make verification fail, so a Verify that always returns
            // true cannot pass.
            Assert.False(SmHelper.Verify(data.Replace("1.00", "2.00"), sign, pubHex));
        }

        [Fact]
        public void Sm4CbcAndSm3MatchTheStandard()
        {
            // Key and IV are each 32 hex characters, which decode to the 16 bytes SM4 requires.
            string key = "0123456789ABCDEFFEDCBA9876543210", iv = "00112233445566778899AABBCCDDEEFF", text = "{\"orderNo\":\"A1\",\"amt\":\"12.50\"}";
            var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new SM4Engine()), new Pkcs7Padding());
            cipher.Init(true, new ParametersWithIV(new KeyParameter(Hex.Decode(key)), Hex.Decode(iv)));
            string enc = SmHelper.Encrypt(text, key, iv);
            // SmHelper returns uppercase hex, so the lowercase BouncyCastle hex is uppercased
            // before the comparison.
            Assert.Equal(Hex.ToHexString(cipher.DoFinal(Encoding.UTF8.GetBytes(text))).ToUpper(), enc);
            Assert.Equal(text, SmHelper.Decrypt(enc, key, iv));
            Assert.Equal("66C7F0F462EEEDD9D1F2D46BDC10E4E24167C4875CF2F7A2297DA02B8F4BA8E0", SmHelper.Digest("abc"));
        }
    }
}
