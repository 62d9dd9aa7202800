/*
 * Wraps BouncyCastle RSA: SHA-256 with RSA signing and verification over UTF-8 text, and PKCS#1
 * v1.5 public-key encryption that splits the plaintext into blocks sized for a 1024-bit key and
 * returns the ciphertext as uppercase hex through HexString. Keys arrive as encoded byte arrays
 * and are parsed again on each call, so no state is kept beyond the block-size constants.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace NORVADEX.Pay.EvroLin.UnionPayOCPay
{
    class RSAUtil
    {
        /// <summary>
        /// KEY_SIZE only feeds the block sizes below; the key actually passed to Encrypt is not
        /// checked against it.
        /// </summary>
        private static int KEY_SIZE = 1024;
        private static int MAX_DECRYPT_BLOCK = KEY_SIZE / 8;
        /// <summary>
        /// PKCS#1 v1.5 padding takes 11 bytes of each RSA block, so with a 1024-bit key at most 128
        /// - 11 = 117 plaintext bytes fit per encryption.
        /// </summary>
        private static int MAX_ENCRYPT_BLOCK = KEY_SIZE / 8 - 11;  

        public static string GenKeys()
        {
            var keyGeneratorParams = new KeyGenerationParameters(new SecureRandom(), 4096);
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(keyGeneratorParams);
            var keyParis = keyGenerator.GenerateKeyPair();
             var privateKey = keyParis.Private;
            var publicKey = keyParis.Public;
             return "";
        }

        /// <summary>
        /// The text is signed as UTF-8 with SHA-256 and the signature is returned as Base64; any
        /// failure, from key parsing to signing, returns null instead of throwing, so callers must
        /// check for null.
        /// </summary>
        public static string Sign(string str, byte[] privateKey)
        {
            try
            {
                var pk = PrivateKeyFactory.CreateKey(privateKey);
                var bytes = Encoding.UTF8.GetBytes(str);
                var signer = SignerUtilities.GetSigner("SHA-256withRSA");
                signer.Init(true, pk);
                signer.BlockUpdate(bytes, 0, bytes.Length);
                return Convert.ToBase64String(signer.GenerateSignature());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks the UTF-8 response against the Base64-decoded signature; there is no exception
        /// handling, so malformed Base64 or key bytes throw rather than return false.
        /// </summary>
        public static bool Verify(string response, string signature, byte[] publicKey)
        {
            var pk = PublicKeyFactory.CreateKey(publicKey);
            var bytes = Convert.FromBase64String(signature);
            var origin = Encoding.UTF8.GetBytes(response);
            var signer = SignerUtilities.GetSigner("SHA-256withRSA");
            signer.Init(false, pk);
            signer.BlockUpdate(origin, 0, origin.Length);
            return signer.VerifySignature(bytes);
        }

        public static string Encrypt(string src, byte[] publicKey)
        {
            var pk = PublicKeyFactory.CreateKey(publicKey);
            var bytes = Encoding.UTF8.GetBytes(src);
            var cipher = CipherUtilities.GetCipher("RSA/ECB/PKCS1Padding");
            cipher.Init(true, pk);

            //分段进行加密
            int inputLen = bytes.Length;
            MemoryStream out1 = new MemoryStream();
            int offSet = 0;
            byte[] cache;
            int i = 0;
            // 对数据分段加密
            while (inputLen - offSet > 0)
            {
                // Example: 300 UTF-8 bytes go through as 117, 117 and 66; each DoFinal gives one
                // full RSA block, 128 bytes for a 1024-bit key, so the result is 384 bytes, or 768
                // hex characters. Empty input skips the loop and yields an empty string.
                if (inputLen - offSet > MAX_ENCRYPT_BLOCK)
                {
                    cache = cipher.DoFinal(bytes, offSet, MAX_ENCRYPT_BLOCK);
                }
                else
                {
                    cache = cipher.DoFinal(bytes, offSet, inputLen - offSet);
                }
                out1.Write(cache, 0, cache.Length);
                i++;
                // The offset is recomputed from the block count, so it always lands on a multiple
                // of 117.
                offSet = i * MAX_ENCRYPT_BLOCK;
            }
            byte[] _encrypt = out1.ToArray();
            out1.Close();
            return HexString(_encrypt);
        }
          
        /// <summary>
        /// Each byte becomes two uppercase hex digits, high nibble first, so 0x3C gives "3C" and
        /// 0x0A gives "0A"; null input returns an empty string.
        /// </summary>
        public static string HexString(byte[] baSrc)
        {
            if (baSrc == null)
            {
                return "";
            }
            int nLength = baSrc.Length;
            StringBuilder sb = new StringBuilder(nLength * 2);
            for (int i = 0; i < nLength; i++)
            {
                char c;
                byte b = (byte)((baSrc[i] & 0xF0) >> 4);
                if (b < 10)
                {
                    c = (char)('0' + b);
                }
                else
                {
                    c = (char)('A' + (b - 10));
                }
                sb.Append(c);
                b = (byte)(baSrc[i] & 0x0F);
                if (b < 10)
                {
                    c = (char)('0' + b);
                }
                else
                {
                    c = (char)('A' + (b - 10));
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
