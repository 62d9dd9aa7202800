/*
 * Calls a native library through P/Invoke to sign with SM2/SM3, seal data into a Base64 CMS
 * envelope with SM4, and open such envelopes with a PFX private key. The nested RSAFromPkcs8 class
 * offers two entry points. Sign signs the text, wraps signature and text as JSON and encrypts that
 * to a public certificate. DecryptData opens an envelope and returns its UTF-8 text. Both run
 * Initialize, SetZvalueFlag(1), the native operation, FreeMemory on native buffers and
 * Uninitialize in that order. Both log failures and return "" instead of throwing.
 */
using LitJson;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PayModel;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using NORVADEX.Pay.EvroLin.BOCPay.Model;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.MSPay
{
    internal class RSAClass
    {
        #region 相关Dll函数声明
        /// <summary>
        /// Every import below loads from this fixed absolute path. If the DLL is absent, the first
        /// call throws DllNotFoundException, which the methods below catch and log. Functions that
        /// return through ref IntPtr hand back memory allocated natively, which must be released
        /// with FreeMemory.
        /// </summary>
        public const string dllPath = @"C:\Program Files\MSPay\SADK.CMBC.x86.dll";
        /// <summary>
        /// 初始化环境. 需要最先调用此函数.
        /// </summary>
        /// <returns> 成功返回0.否则返回错误码.</returns>
        [DllImport(dllPath)]
        public static extern int Initialize();

        /// <summary>
        /// 卸载环境. 需要最后调用此函数.
        /// </summary>
        /// <returns></returns>
        [DllImport(dllPath)]
        public static extern int Uninitialize();

        /// <summary>
        /// PCKC1格式数字信封的签名部分
        /// 使用国密算法
        /// </summary>
        /// <param name="pbySourceData">--In--为原文数据</param>
        /// <param name="nSourceSize">--In--为原文数据的长度</param>
        /// <param name="pszPFXFilePath">私钥文件地址</param>
        /// <param name="pszPFXPassword">私钥加密密码</param>
        /// <param name="pszHashAlg">选择摘要算法</param>
        /// <returns></returns>
        [DllImport(dllPath)]
        public static extern int SignData_PKCS1(string pszAlgorithm, byte[] pbySourceData, int nSourceSize, string pszPFXFilePath, string pszPFXPassword, string pszHashAlg, ref IntPtr ppszBase64PKCS1Signature);


        /// <summary>
        /// PCKC1格式数字信封的验证签名部分
        /// </summary>
        /// <param name="pbySourceData">--In--为原文数据</param>
        /// <param name="nSourceSize">--In--为原文数据的长度</param>
        /// <param name="pszBase64CertContent">公钥证书内容</param>
        /// <param name="pszHashAlg">选择摘要算法</param>
        /// <param name="pszBase64PKCS1Signature">--In--为签名数据(Base64编码)</param>
        /// <returns></returns>
        [DllImport(dllPath)]
        public static extern int VerifyDataSignature_PKCS1(string pszAlgorithm, byte[] pbySourceData, int nSourceSize, string pszBase64CertContent, string pszHashAlg, string pszBase64PKCS1Signature);


        //在调用DecryptDataFromCMSEnvelope和SignData_PKCS1之前调用。
        [DllImport(dllPath)]
        public static extern int SetZvalueFlag(int IsWithZValue);


        /// <summary>
        /// 生成数字信封并加密
        /// </summary>
        /// <param name="pbyPlainData">--In--报文</param>
        /// <param name="nPlainDataSize">--In--报文长度</param>
        /// <param name="pszBase64CertContent">公钥证书内容</param>
        /// <param name="pszSymEncAlg">对称加密算法</param>
        /// <param name="ppszBase64CMSEnvelope">返回数字信封Base64编码.</param>
        /// <returns></returns>
        [DllImport(dllPath)]
        public static extern int EncryptDataToCMSEnvelope(string pszAlgorithm, byte[] pbyPlainData, int nPlainDataSize, string pszBase64CertContent, string pszSymEncAlg, ref IntPtr ppszBase64CMSEnvelope);

        /// <summary>
        /// 解密数字信封
        /// </summary>
        /// <param name="pszBase64CMSEnvelope">--In--数字信封(Base64编码)</param>
        /// <param name="pszPFXFilePath">--In--私钥文件地址</param> 
        /// <param name="pszPFXPassword">--In--私钥加密密码</param>
        /// <param name="ppbyPlainData">--Out--返回源文</param>
        /// <param name="pnPlainDataSize">--Out--返回源文长度</param>
        /// <returns></returns>
        [DllImport(dllPath)]
        public static extern int DecryptDataFromCMSEnvelope(string pszAlgorithm,string pszBase64CMSEnvelope, string pszPFXFilePath, string pszPFXPassword, ref IntPtr ppbyPlainData, ref int pnPlainDataSize);

        /// <summary>
        /// 释放内存
        /// </summary>
        /// <param name="ptrBuf"></param>
        [DllImport(dllPath)]
        public static extern void FreeMemory(IntPtr ptrBuf);

        #endregion

        #region 签名加解密
        /// <summary>
        /// Both methods pass "SM2" as the algorithm, and each call loads and unloads the native
        /// environment by itself, so no state survives between calls.
        /// </summary>
        public sealed class RSAFromPkcs8
        {
            /// <summary>
            /// 签名并加密为数字信封,失败返回空字符串
            /// </summary>
            /// <returns></returns>
            public static string Sign(string order_id, string data, string pszBase64CertEncryptContent, string pszPFXFilePath, string pszPFXPassword)
            {
                // strBase64CMSEnvelope stays "" unless initialise, sign and encrypt all return
                // code 0.
                int code = -1;
                string strBase64CMSEnvelope = "";

                try
                {
                    // The size passed to signing is the UTF-8 byte count, not the character count.
                    // For example, "元" is 1 char but 3 bytes, and re-encoding sourceData yields
                    // exactly these bytes, so the length matches.
                    byte[] plainBytes = Encoding.UTF8.GetBytes(data);
                    IntPtr ptrSig = IntPtr.Zero;
                    IntPtr ptrEnv = IntPtr.Zero;
                    IntPtr ppbyPlainData = IntPtr.Zero;

                    string signature = "";
                    // 初始化
                    code = RSAClass.Initialize();
                    if (code != 0)
                    {
                        NoPay.Submit.Log("MSPay", string.Format("{0}======加密初始化失败Error code{1}", order_id, code));
                    }
                    else
                    {
                        RSAClass.SetZvalueFlag(1);
                        char[] sourceData = data.ToCharArray();//签名源文

                        // The native call signs with the PFX key and an SM3 digest, then writes a
                        // pointer to a Base64 signature string into ptrSig.
                        code = RSAClass.SignData_PKCS1("SM2", Encoding.UTF8.GetBytes(sourceData), plainBytes.Length, pszPFXFilePath, pszPFXPassword, "SM3", ref ptrSig);//签名
                        if (code != 0)
                        {
                            NoPay.Submit.Log("MSPay", string.Format("{0}======签名SignData_PKCS1失败Error code{1}", order_id, code));
                        }
                        else
                        {
                            // PtrToStringAnsi copies the native string into managed memory, which
                            // is why ptrSig can be freed later without losing the signature.
                            signature = Marshal.PtrToStringAnsi(ptrSig);

                            // data is embedded as a JSON string value, so its quotes get escaped.
                            // For example, body {"a":1} is sent as "body":"{\"a\":1}".
                            var signAndBody = new Dictionary<string, string>()
                            {
                                {"sign",signature},
                                {"body",data }
                            };
                            string signdata = JsonConvert.SerializeObject(signAndBody);
                            plainBytes = Encoding.UTF8.GetBytes(signdata);
                            // plainBytes now holds the wrapper JSON, and that wrapper, not the raw
                            // data, is what gets encrypted to the certificate with SM4.
                            code = RSAClass.EncryptDataToCMSEnvelope("SM2", plainBytes, plainBytes.Length, pszBase64CertEncryptContent, "SM4", ref ptrEnv);//加密
                            if (code == 0)
                            {
                                strBase64CMSEnvelope = Marshal.PtrToStringAnsi(ptrEnv);

                            }
                            else
                            {
                                NoPay.Submit.Log("MSPay", string.Format("{0}======加密EncryptDataToCMSEnvelope失败Error code{1}", order_id, code));
                            }
                        }
                    }
                    // These frees run whether the steps succeeded or failed, and a pointer still
                    // at IntPtr.Zero is skipped because nothing was allocated for it.
                    if (IntPtr.Zero != ptrSig)
                    {
                        RSAClass.FreeMemory(ptrSig);
                    }
                    if (IntPtr.Zero != ptrEnv)
                    {
                        RSAClass.FreeMemory(ptrEnv);
                    }
                    if (IntPtr.Zero != ppbyPlainData)
                    {
                        RSAClass.FreeMemory(ppbyPlainData);
                    }
                    // 卸载资源
                    RSAClass.Uninitialize();
                }
                catch (Exception e)
                {
                    // The whole exception is serialized for the log. The return value is whatever
                    // was assigned before the throw, normally "".
                    NoPay.Submit.Log("MSPay", order_id + "======签名加密失败，异常：" + JsonConvert.SerializeObject(e));
                    return strBase64CMSEnvelope;
                }

                return strBase64CMSEnvelope;
            }
            /// <summary>
            /// 解密数字信封,失败返回空字符串
            /// </summary>
            /// <returns></returns>
            public static string DecryptData(string order_id, string data, string pszBase64CertEncryptContent, string pszPFXFilePath, string pszPFXPassword)
            {
                var code = -1;
                var pnPlainDataSize = 0;
                // plainText stays "" unless decryption returns code 0.
                var plainText = "";
                try
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(data);
                    IntPtr ptrSig = IntPtr.Zero;
                    IntPtr ptrEnv = IntPtr.Zero;
                    IntPtr ppbyPlainData = IntPtr.Zero;

                    // 初始化
                    code = RSAClass.Initialize();
                    if (code != 0)
                    {
                        NoPay.Submit.Log("MSPay", string.Format("{0}======解密初始化失败Error code{1}", order_id, code));
                    }
                    else
                    {
                        RSAClass.SetZvalueFlag(1);

                        // The Base64 envelope is passed as text. The native side allocates the
                        // plaintext buffer and reports its length through pnPlainDataSize.
                        code = RSAClass.DecryptDataFromCMSEnvelope("SM2",data, pszPFXFilePath, pszPFXPassword, ref ppbyPlainData, ref pnPlainDataSize);//解密
                        if (code == 0)
                        {
                            // Exactly pnPlainDataSize bytes are copied and decoded as UTF-8. The
                            // buffer is freed right after the copy and is not in the cleanup list
                            // below, so it is freed only once.
                            byte[] buf = new byte[pnPlainDataSize];//保存解密返回明文
                            Marshal.Copy(ppbyPlainData, buf, 0, pnPlainDataSize);
                            plainText = Encoding.UTF8.GetString(buf);
                            //释放解密返回空间
                            RSAClass.FreeMemory(ppbyPlainData);
                        }
                        else
                        {
                            NoPay.Submit.Log("MSPay", string.Format("{0}======解密DecryptDataFromCMSEnvelope失败Error code{1}", order_id, code));
                        }
                    }
                    if (IntPtr.Zero != ptrSig)
                    {
                        RSAClass.FreeMemory(ptrSig);
                    }
                    if (IntPtr.Zero != ptrEnv)
                    {
                        RSAClass.FreeMemory(ptrEnv);
                    }
                  
                    // 卸载资源
                    RSAClass.Uninitialize();
                }
                catch (Exception e)
                {
                    // As in Sign, the exception is logged whole, and the text returned is whatever
                    // was decoded before the throw, normally "".
                    NoPay.Submit.Log("MSPay", order_id + "======解密失败，异常：" + JsonConvert.SerializeObject(e));
                    return plainText;
                }
                return plainText;
            }
        }
        #endregion
    }
}
