/*
 * Creates and checks detached CMS/PKCS#7 signatures over the UTF-8 bytes of a string. Sign loads a
 * certificate with its password from the cert folder under the application base directory, signs
 * with a SHA-1 digest and returns the encoded message as base64 text. Verify decodes that base64
 * form with DecodeSign, checks the signature against the message, and then requires every signer's
 * public key to match the key in cert\HHAPAY.cer.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Security.Cryptography.Pkcs;

namespace NORVADEX.Pay.EvroLin.HHAPAY
{
    public class SignHelper
    {
        public static string Sign(string signstr, string filname, string pwd)
        {
            try
            {
                byte[] content = Encoding.UTF8.GetBytes(signstr);
                //获取signer对象
                CmsSigner signer = new CmsSigner(new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + "cert\\" + filname, pwd));
                signer.DigestAlgorithm = new Oid("1.3.14.3.2.26", "sha1");
                // Only the signer's own certificate is embedded, which is what Verify later reads
                // from SignerInfo.Certificate.
                signer.IncludeOption = X509IncludeOption.EndCertOnly;
                //读取要签名的内容
                SignedCms cms = new SignedCms(new ContentInfo(content), true);
                //计算签名
                cms.ComputeSignature(signer);
                //编码消息
                byte[] signedBytes = cms.Encode();
                //将编码转为base64编码
                ToBase64Transform transform = new ToBase64Transform();
                byte[] inputArray = signedBytes;
                byte[] outputBlock = new byte[transform.OutputBlockSize];
                int num = 0;
                int inputBlockSize = transform.InputBlockSize;

                MemoryStream ms = new MemoryStream();
                // ToBase64Transform converts 3 input bytes to 4 characters. The loop runs while
                // more than 3 bytes remain, so the final call gets 1 to 3 bytes; for example, 10
                // bytes take three full blocks and then 1 padded byte, giving 16 characters.
                while (inputArray.Length - num > inputBlockSize)
                {
                    transform.TransformBlock(inputArray, num, inputBlockSize, outputBlock, 0);
                    num += transform.InputBlockSize;
                    ms.Write(outputBlock, 0, transform.OutputBlockSize);
                }
                outputBlock = transform.TransformFinalBlock(inputArray, num, inputArray.Length - num);
                ms.Write(outputBlock, 0, outputBlock.Length);
                ms.Position = 0;
                byte[] tempByte = new byte[ms.Length];
                ms.Read(tempByte, 0, (int)ms.Length);
                ms.Close();
                // Base64 output is plain ASCII, so decoding it as UTF-8 returns the same
                // characters.
                return Encoding.UTF8.GetString(tempByte);
            }
            catch (Exception ex)
            {
                // The log records the certificate path and the exception before rethrowing, so a
                // missing file or wrong password shows up there.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HHAPAY", AppDomain.CurrentDomain.BaseDirectory + string.Format("cert\\{0}，{1}", filname, ex));
                throw;
            }
        }


        /// <summary>
        /// 解码签名，去除无意义的信息
        /// </summary>
        /// <param name="inFileName"></param>
        public static byte[] DecodeSign(string inFileName)
        {
            // IgnoreWhiteSpaces lets the input contain line breaks or spaces between base64
            // characters.
            FromBase64Transform transform = new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces);
            byte[] outputBlock = new byte[transform.OutputBlockSize];
            byte[] bytes = Encoding.UTF8.GetBytes(inFileName);
            MemoryStream ms = new MemoryStream(bytes.Length);
            int inputOffset = 0;
            int inputCount = 4;
            // Feeds 4 characters at a time; when whitespace leaves a group incomplete, the
            // transform buffers it and returns 0 bytes written. A 16-character input loops at
            // offsets 0, 4 and 8, and the last 4 characters go to TransformFinalBlock.
            while (bytes.Length - inputOffset > inputCount)
            {
                int bytesWritten = transform.TransformBlock(bytes, inputOffset, inputCount, outputBlock, 0);
                inputOffset += inputCount;
                if (bytesWritten > 0)
                {
                    ms.Write(outputBlock, 0, bytesWritten);
                }
            }
            outputBlock = transform.TransformFinalBlock(bytes, inputOffset, bytes.Length - inputOffset);
            ms.Write(outputBlock, 0, outputBlock.Length);
            transform.Clear();
            ms.Position = 0;
            byte[] tempByte = new byte[ms.Length];
            ms.Read(tempByte, 0, (int)ms.Length);
            ms.Close();
            return tempByte;
        }

        /// <summary>
        /// 验签
        /// </summary>
        /// <param name="sig"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool Verify(string sig, string msg)
        {
            // Returns false on any exception: bad base64, a malformed CMS message, a signature
            // that does not match msg, or an unreadable cert\HHAPAY.cer.
            bool flag = true;
            try
            {
                SignedCms cms;
                byte[] inputArray = Encoding.UTF8.GetBytes(msg);
                byte[] signatureBytes = DecodeSign(sig);
                cms = new SignedCms(new ContentInfo(inputArray), true);
                cms.Decode(signatureBytes);
                // true checks only the cryptographic signature, not the signer certificate's chain
                // or validity, so trust comes solely from the key comparison below.
                cms.CheckSignature(true);
                X509Certificate2 remoteCert = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + "cert\\HHAPAY.cer");
                byte[] remoteKey = remoteCert.GetPublicKey();

                // A message with no signers fails, because otherwise the loop would not run and
                // flag would stay true.
                if (cms.SignerInfos.Count == 0)
                {
                    flag = false;
                }
                // Every signer must carry a certificate whose key algorithm and public key bytes
                // equal those of HHAPAY.cer; one mismatch makes the result false, and later
                // signers cannot reset it.
                foreach (SignerInfo signerInfo in cms.SignerInfos)
                {
                    X509Certificate2 signCert = signerInfo.Certificate;
                    if (signCert == null
                        || signCert.PublicKey.Oid.Value != remoteCert.PublicKey.Oid.Value
                        || !remoteKey.SequenceEqual(signCert.GetPublicKey()))
                    {
                        flag = false;
                    }
                }
            }
            catch (Exception)
            {
                flag = false;
            }

            return flag;
        }
    }
}
