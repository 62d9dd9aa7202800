/*
 * Signs and checks request data with SM2 over SM3, and posts JSON requests over HTTP. Sign
 * flattens a dictionary into sorted key=value text and reads a base64 key file. It takes the
 * private key from that file by SM4-CBC decryption, using an IV and key from one SM3 hash of the
 * password. It wraps the signature and the file's certificate in a SignedData ContentInfo, encoded
 * as base64. Verify unpacks that structure and checks it with the first certificate's public key.
 * Both sides must use the same user ID bytes and the same flattened data.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;
using Org.BouncyCastle.Utilities;

namespace PayLantavanSign4_6_1
{
    public class SecurityUtils
    {
        /// <summary>
        /// SM2 ID bytes mixed into the signed digest; Verify builds the same bytes itself, and a
        /// mismatch makes every check fail.
        /// </summary>
        private static readonly byte[] userId = Strings.ToByteArray("1234567812345678");

        private static readonly X9ECParameters x9 = ECNamedCurveTable.GetByName("sm2p256v1");
        /// <summary>
        /// Built once from the named curve; only GetPrivateKeyFromSM2 uses it, to bind the
        /// decrypted scalar to the curve.
        /// </summary>
        private static readonly ECDomainParameters domainParams = new ECDomainParameters(x9.Curve, x9.G, x9.N, x9.H, x9.GetSeed());
        /// <summary>
        /// Serializes data to JSON, POSTs it and blocks on the result. Any non-success status
        /// throws. The reply is cast to a dictionary, which throws unless its top level is a JSON
        /// object. Both bodies are echoed to the console, and null is returned when there is no
        /// content.
        /// </summary>
        public static Dictionary<string, object> Send(string url, object data)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            string s = js.Serialize(data);
            Console.WriteLine("SEND:\r\n" + s);
            HttpClient httpClient = new HttpClient();
            var req = new HttpRequestMessage(HttpMethod.Post, url);
            req.Content = new StringContent(s);
            var res = httpClient.SendAsync(req).Result;
            res.EnsureSuccessStatusCode();
            var content = res.Content;
            if (content != null)
            {
                var task = content.ReadAsStringAsync();
                task.Wait();
                s = task.Result;
                Console.WriteLine("RECV:\r\n" + s);
                return (Dictionary<string, object>)js.DeserializeObject(s);
            }
            return null;
        }

        /// <summary>
        /// Keys are sorted, so {b:2, a:1} becomes "a=1&amp;b=2" whatever the insertion order.
        /// Values go through Append(object), so a null value yields "key=". An empty dictionary
        /// gives an empty array.
        /// </summary>
        public static byte[] PrepareSignData(Dictionary<string, object> data)
        {
            List<String> keys = data.Keys.ToList();
            keys.Sort();
            StringBuilder sb = new StringBuilder();
            foreach (String key in keys)
            {
                Object o = data[key];
                sb.Append(key).Append('=').Append(o).Append('&');
            }
            if (sb.Length > 1 && sb[sb.Length - 1] == '&')
            {
                sb.Remove(sb.Length - 1, 1);
            }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }
        /// <summary>
        /// The sm2 argument is a path to a file holding base64 text, which decodes to the ASN.1
        /// structure parsed by the two helpers below.
        /// </summary>
        public static String Sign(String sm2, String password, Dictionary<String, Object> map)
        {
            byte[] data = PrepareSignData(map);

            byte[] sm2Data = Convert.FromBase64String(Encoding.UTF8.GetString(ReadFile(sm2)));

            ECPrivateKeyParameters privateKey = GetPrivateKeyFromSM2(sm2Data, password);

            SM2Signer signer = new SM2Signer(new SM3Digest());
            signer.Init(true, new ParametersWithID(privateKey, userId));
            signer.BlockUpdate(data, 0, data.Length);
            byte[] signature = signer.GenerateSignature();

            var certificate = GetCertFromSM2(sm2Data);

            byte[] r = new byte[32];
            byte[] s = new byte[32];
            Array.Copy(signature, 0, r, 0, 32);
            Array.Copy(signature, 32, s, 0, 32);
            var R = new DerInteger(new BigInteger(1, r));
            var S = new DerInteger(new BigInteger(1, s));
            var serialNumber = certificate.SerialNumber;
            var issuer = certificate.IssuerDN;
            // Names the signer by the certificate's issuer and serial number, the same certificate
            // later embedded in the set.
            IssuerAndSerialNumber ias = new IssuerAndSerialNumber(issuer, serialNumber);
            AlgorithmIdentifier digestAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier("1.2.156.10197.1.301.1"), DerNull.Instance);
            AlgorithmIdentifier digstEncAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier("1.2.156.10197.1.401"), DerNull.Instance);

            // The signer's output goes in unchanged as the encrypted digest, with no signed
            // attributes. Verify hands exactly these octets back to the SM2 signer.
            SignerInfo signerInfo = new SignerInfo(new DerInteger(1), ias, digstEncAlgorithm, null, digestAlgorithm, new DerOctetString(signature), null);
            // The content is left empty, so the signed bytes are not carried along. A verifier
            // must rebuild them with PrepareSignData from the same map.
            ContentInfo contentType = new ContentInfo(new DerObjectIdentifier("1.2.156.10197.6.1.4.2.1"), null);

            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(digstEncAlgorithm);
            Asn1Set digestAlgorithms = new DerSet(v);
            v = new Asn1EncodableVector();
            v.Add(signerInfo);
            Asn1Set signerInfos = new DerSet(v);
            v = new Asn1EncodableVector();
            // Re-parsed into an ASN.1 object so it can sit in the set; Verify reads it back as
            // element 0.
            v.Add(Asn1Object.FromByteArray(certificate.GetEncoded()));
            Asn1Set certificates = new BerSet(v);
            SignedData signedData = new SignedData(new DerInteger(1), digestAlgorithms, contentType, certificates, null, signerInfos);
            ContentInfo s7 = new ContentInfo(new DerObjectIdentifier("1.2.156.10197.6.1.4.2.2"), signedData);
            return Convert.ToBase64String(s7.GetEncoded());
        }

        /// <summary>
        /// Uses only the first certificate and the first SignerInfo, and does not compare the
        /// SignerInfo's issuer and serial with that certificate. Returns false on a bad signature;
        /// malformed base64 or ASN.1 throws instead.
        /// </summary>
        public static bool Verify(byte[] data, string sign)
        {
            Asn1Sequence sequence = Asn1Sequence.GetInstance(Convert.FromBase64String(sign));
            ContentInfo info = ContentInfo.GetInstance(sequence);
            SignedData signedData = SignedData.GetInstance(info.Content);
            X509Certificate certificate = new X509Certificate(signedData.Certificates[0].GetEncoded());
            AsymmetricKeyParameter publicKey = certificate.GetPublicKey();
            Asn1Sequence signerInfos = (Asn1Sequence)signedData.SignerInfos[0];
            SignerInfo signerInfo = SignerInfo.GetInstance(signerInfos);
            IDigest digest = new SM3Digest();
            byte[] userId = Strings.ToByteArray("1234567812345678");
            SM2Signer signer = new SM2Signer(digest);
            signer.Init(false, new ParametersWithID(publicKey, userId));
            signer.BlockUpdate(data, 0, data.Length);

            return signer.VerifySignature(signerInfo.EncryptedDigest.GetOctets());
        }

        /// <summary>
        /// Expects an outer sequence whose second element is a sequence, whose third element is an
        /// octet string holding the encrypted key.
        /// </summary>
        public static ECPrivateKeyParameters GetPrivateKeyFromSM2(byte[] sm2, String password)
        {

            Asn1Sequence sequence = Asn1Sequence.GetInstance(sm2);
            Asn1Sequence s1 = (Asn1Sequence)sequence[1];
            Asn1OctetString s2 = (Asn1OctetString)s1[2];
            byte[] d1 = s2.GetOctets();

            // The 32 derived bytes are split in two: bytes 0 to 15 become the IV and bytes 16 to
            // 31 the SM4 key.
            byte[] derivedBytes = KDF(Encoding.UTF8.GetBytes(password));
            byte[] iv = new byte[16], key = new byte[16];
            Array.Copy(derivedBytes, 0, iv, 0, 16);
            Array.Copy(derivedBytes, 16, key, 0, 16);


            // 创建cbc类型的SM4。
            PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new SM4Engine()), new Pkcs7Padding());

            var keyParam = new KeyParameter(key);
            // 指定加密时使用的iv和key。
            ParametersWithIV ivAndKey = new ParametersWithIV(keyParam, iv);


            // 指定为解密
            cipher.Init(false, ivAndKey);
            // GetOutputSize is an upper bound. DoFinal strips the PKCS7 padding, so length can be
            // smaller. For example, 48 encrypted bytes give an output size of 48 but a length of
            // 32.
            var outputSize = cipher.GetOutputSize(d1.Length);
            var tempBytes = new byte[outputSize];
            var processLength = cipher.ProcessBytes(d1, 0, d1.Length, tempBytes, 0);
            var final = cipher.DoFinal(tempBytes, processLength);
            var length = processLength + final;

            byte[] privateKeyBytes;
            // BigInteger(byte[]) reads signed two's complement. A zero byte is put in front when
            // the top bit is set, so the scalar stays positive: a first byte of 0x9A gives 33
            // bytes for 32 bytes of key. When length is below the buffer size, only the real
            // plaintext is copied, not the unused tail.
            if (length < outputSize)
            {
                int prefix = 0;
                if (tempBytes[0] >= 128)
                {
                    prefix = 1;
                }
                privateKeyBytes = new byte[prefix + length];
                Array.Copy(tempBytes, 0, privateKeyBytes, prefix, length);
            }
            else if (tempBytes[0] >= 128)
            {
                // The buffer is fully used here, so the whole of it gets the sign-guard byte.
                privateKeyBytes = new byte[tempBytes.Length + 1];
                Array.Copy(tempBytes, 0, privateKeyBytes, 1, tempBytes.Length);
            }
            else
            {
                privateKeyBytes = tempBytes;
            }

            return new ECPrivateKeyParameters(new BigInteger(privateKeyBytes), domainParams);
        }

        /// <summary>
        /// Takes the third element of the outer sequence, then the octet string at its second
        /// element, and parses it as a DER certificate.
        /// </summary>
        public static X509Certificate GetCertFromSM2(byte[] sm2)
        {
            Asn1Sequence sequence = Asn1Sequence.GetInstance(sm2);
            Asn1Sequence s1 = (Asn1Sequence)sequence[2];
            Asn1OctetString s2 = (Asn1OctetString)s1[1];
            return new X509Certificate(s2.GetOctets());
        }

        /// <summary>
        /// SM4 的KDF
        /// </summary>
        private static byte[] KDF(byte[] z)
        {
            // This is one SM3 hash of the input followed by a 32-bit big-endian counter of 1,
            // which yields exactly 32 bytes.
            byte[] ct = new byte[] { 0, 0, 0, 1 };
            SM3Digest digest = new SM3Digest();
            digest.BlockUpdate(z, 0, z.Length);
            digest.BlockUpdate(ct, 0, ct.Length);
            byte[] bytes = new byte[32];
            digest.DoFinal(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// Reads the whole file with a single Read call. FileMode.Open throws if the file is
        /// missing, and the int cast limits the size it can handle.
        /// </summary>
        public static byte[] ReadFile(string filePath)
        {
            //Open the stream and read it back.
            FileStream fs = new FileStream(filePath, System.IO.FileMode.Open);

            int byteLength = (int)fs.Length;
            byte[] fileContent = new byte[byteLength];
            fs.Read(fileContent, 0, fileContent.Length);
            fs.Close();
            return fileContent;
        }

    }
}
