/*
 * Sends pay, order-query and refund requests to a bank gateway and turns each reply into an XML
 * result. CmbcMain loads ten settings from an encrypted configuration file, fills merchant fields
 * into a request entity and passes its JSON to CmbcPayTools. GetPostData signs that JSON with
 * SM2/SM3 using the personal PFX certificate, then seals signature and body in an SM4 CMS envelope
 * for the public certificate. PostMoths posts the result, and GetReturnData decrypts the reply's
 * businessContext with the personal certificate. Every CmbcMain method returns WU_ROOT/HEAD plus
 * BODY/RETURN_DATA with return_code SUCCESS or FAIL and a MESSAGE.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Text;
using System.Net;
using System.Xml;
using NORVADEX.Pay.EvroLin.PayRecord;
using System.Configuration;
using Common;
using System.Xml.Linq;
using PayBLL;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Common.Enums;
using NORVADEX.Pay.EvroLin.NoPay;
using PayModel;
using Utils;

namespace NORVADEX.Pay.EvroLin.CmbcPay
{
    /// <summary>
    /// 民生银行接口总类
    /// </summary>
    public class CmbcMain
    {
        /// <summary>
        /// 个人证书路径
        /// </summary>
        string PersonalCertificateUrl;
        /// <summary>
        /// 公共证书路径
        /// </summary>
        string PublicCertificateUrl;
        /// <summary>
        /// 个人证书base64编码
        /// </summary>
        string PersonalCertificateHeard;
        /// <summary>
        /// 公钥证书base64编码
        /// </summary>
        string PublicCertificateHeard;
        /// <summary>
        /// 支付Url
        /// </summary>
        string PayUrl;
        /// <summary>
        /// 平台商Id
        /// </summary>
        string PlatformId;
        /// <summary>
        /// 商户编号
        /// </summary>
        string MerchantNo;
        /// <summary>
        /// 通知url
        /// </summary>
        string NotifyUrl;
        /// <summary>
        /// 个人证书秘钥
        /// </summary>
        string PersonalCertificateCode;
        /// <summary>
        /// 公钥证书秘钥
        /// </summary>
        string PublicCertificateCode;

        /// <summary>
        /// 构造方法，获取配置文件所有参数
        /// </summary>
        public CmbcMain(string filename)
        {
            // The key for decrypting the configuration file comes from this machine's MAC address.
            // If decryption throws, the constructor returns and every setting field stays null,
            // yet the object is still created.
            XElement xe = null;
            try
            {
                xe = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
            }
            catch (Exception)
            {
                return;
            }
            // All ten elements must exist and be non-blank after trimming. If any one fails, the
            // constructor returns before assigning anything, so the settings are either all loaded
            // or none are.
            if (xe.Element("PersonalCertificateUrl") == null || string.IsNullOrEmpty(xe.Element("PersonalCertificateUrl").Value.Trim())
                || xe.Element("PublicCertificateUrl") == null || string.IsNullOrEmpty(xe.Element("PublicCertificateUrl").Value.Trim())
                || xe.Element("PersonalCertificateHeard") == null || string.IsNullOrEmpty(xe.Element("PersonalCertificateHeard").Value.Trim())
                || xe.Element("PublicCertificateHeard") == null || string.IsNullOrEmpty(xe.Element("PublicCertificateHeard").Value.Trim())
                || xe.Element("PayUrl") == null || string.IsNullOrEmpty(xe.Element("PayUrl").Value.Trim())
                || xe.Element("PlatformId") == null || string.IsNullOrEmpty(xe.Element("PlatformId").Value.Trim())
                || xe.Element("MerchantNo") == null || string.IsNullOrEmpty(xe.Element("MerchantNo").Value.Trim())
                || xe.Element("NotifyUrl") == null || string.IsNullOrEmpty(xe.Element("NotifyUrl").Value.Trim())
                || xe.Element("PersonalCertificateCode") == null || string.IsNullOrEmpty(xe.Element("PersonalCertificateCode").Value.Trim())
                || xe.Element("PublicCertificateCode") == null || string.IsNullOrEmpty(xe.Element("PublicCertificateCode").Value.Trim())
                )
            {
                return;
            }
            // Values are stored trimmed, so whitespace around them in the file never reaches the
            // gateway URL or the certificate calls.
            PersonalCertificateUrl = xe.Element("PersonalCertificateUrl").Value.Trim();
            PublicCertificateUrl = xe.Element("PublicCertificateUrl").Value.Trim();
            PersonalCertificateHeard = xe.Element("PersonalCertificateHeard").Value.Trim();
            PublicCertificateHeard = xe.Element("PublicCertificateHeard").Value.Trim();
            PayUrl = xe.Element("PayUrl").Value.Trim();
            PlatformId = xe.Element("PlatformId").Value.Trim();
            MerchantNo = xe.Element("MerchantNo").Value.Trim();
            NotifyUrl = xe.Element("NotifyUrl").Value.Trim();
            PersonalCertificateCode = xe.Element("PersonalCertificateCode").Value.Trim();
            PublicCertificateCode = xe.Element("PublicCertificateCode").Value.Trim();
        }
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="cpe"></param>
        /// <returns></returns>
        public XmlDocument PayOrder(CmbcPayEntity cpe)
        {
            XDocument xdoc = null;
            // This response skeleton is shared by every exit path. itemChild is attached under
            // BODY before anything is added to it, so serializing xdoc at any later point includes
            // whatever has been appended.
            xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement itemChild = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", itemChild));
            // Both stamps overwrite whatever the caller set. They come from two separate
            // DateTime.Now reads: transDate uses the yyyyMMdd form and transTime the
            // yyyyMMddHHmmss form.
            cpe.transDate = DateTime.Now.ToString("yyyyMMdd");
            cpe.transTime = DateTime.Now.ToString("yyyyMMddHHmmss");
            cpe.merchantNo = MerchantNo;
            cpe.platformId = PlatformId;
            // remark is sent as Base64 of its bytes in the system default code page. This line
            // runs before the try, so remark must be non-null: a null value throws out of PayOrder
            // instead of producing a FAIL document.
            cpe.remark = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(cpe.remark));
            cpe.notifyUrl = NotifyUrl;
            // The caller supplies a channel code here, and GetType replaces it with a gateway
            // trade type. An unrecognised code becomes an empty string and is still sent.
            cpe.selectTradeType = GetType(cpe.selectTradeType);
            try
            {
                // Serialization happens after all the overwrites above, so the signed JSON carries
                // the configured merchant, platform and notify values, keyed by CmbcPayEntity's
                // property names.
                string jsonstr = JsonConvert.SerializeObject(cpe);
                // The plain JSON is logged here before encryption. The encrypted request and the
                // raw reply are logged below under a second tag.
                Submit.Log("CMBCPAY", JsonConvert.SerializeObject(new { Method = "Pay", Step = "REQUEST", Content = jsonstr }));
                jsonstr = CmbcPayTools.GetPostData(jsonstr, PersonalCertificateUrl, PersonalCertificateHeard, PublicCertificateHeard, PersonalCertificateCode);
                // GetPostData returns either the encrypted request JSON or a short error text. A
                // leading '{' is the only test that tells them apart, and the error text is placed
                // into the SIGN_ERROR message.
                if (!jsonstr.StartsWith("{"))
                {
                    itemChild.Add(new XElement("return_code", "FAIL"));
                    itemChild.Add(new XElement("MESSAGE", String.Format(" 错误代码：SIGN_ERROR,错误信息：{0}", jsonstr)));
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(xdoc.ToString());
                    return xd;
                }
                Submit.Log("CmbcPay-request", cpe.merchantNo + "----" + JsonConvert.SerializeObject(jsonstr));
                // PayUrl is joined directly to the endpoint name with no separator added, so the
                // configured value must already end where the endpoint path begins, for example
                // with '/'.
                string result = CmbcPayTools.PostMoths(PayUrl + "lcbpPay.do", jsonstr);
                Submit.Log("CmbcPay-request", cpe.merchantNo + "----" + JsonConvert.SerializeObject(result));
                JObject jo = JObject.Parse(result);
                // An empty businessContext is reported as a gateway rejection, using
                // gateReturnCode and gateReturnMessage. If the key is missing altogether, the
                // JObject indexer yields null, ToString throws, and the catch produces a
                // system-error FAIL instead.
                if (string.IsNullOrEmpty(jo["businessContext"].ToString()))
                {
                    itemChild.Add(new XElement("return_code", "FAIL"));
                    itemChild.Add(new XElement("MESSAGE", String.Format(" 错误代码：{0},错误信息：{1}", jo["gateReturnCode"].ToString(), jo["gateReturnMessage"].ToString())));
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(xdoc.ToString());
                    return xd;
                }
                else
                {
                    // The decrypted text is JSON whose body property is itself a JSON string,
                    // which is why it is parsed twice. If GetReturnData returns its error text
                    // instead, JObject.Parse throws and the catch reports it.
                    JObject jop = JObject.Parse(CmbcPayTools.GetReturnData(jo["businessContext"].ToString(), PersonalCertificateUrl, PersonalCertificateCode));
                    JObject joc = JObject.Parse(jop["body"].ToString());
                    itemChild.Add(new XElement("return_code", "SUCCESS"));
                    itemChild.Add(new XElement("MESSAGE", "支付成功"));
                    // merchantSeq read from the decrypted body is returned as pay_nd. If that key
                    // is absent, ToString on null throws into the catch.
                    itemChild.Add(new XElement("pay_nd", joc["merchantSeq"].ToString()));
                    XmlDocument xdr = new XmlDocument();
                    xdr.LoadXml(xdoc.ToString());
                    return xdr;
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the try, whether from HTTP, native crypto, JSON parsing or
                // a missing key, is logged in full but returned with only ex.Message.
                Submit.Log("CMBCPAY", JsonConvert.SerializeObject(new { Method = "Pay", Step = "Exception", Content = ex.ToString() }));
                itemChild.Add(new XElement("return_code", "FAIL"));
                itemChild.Add(new XElement("MESSAGE", String.Format("系统异常：{0}", ex.Message)));
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(xdoc.ToString());
                return xd;
            }
        }
        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="cse"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument SerchOrder(CmbcSerchEntity cse, ref QueryRecord pr)
        {
            XDocument xdoc = null;
            xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement itemChild = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", itemChild));
            cse.merchantNo = MerchantNo;
            cse.platformId = PlatformId;
            // reserve is overwritten with fixed text on every query, whatever the caller put
            // there.
            cse.reserve = "查询支付或查询退款";
            try
            {
                string jsonstr = JsonConvert.SerializeObject(cse);
                Submit.Log("CMBCPAY", JsonConvert.SerializeObject(new { Method = "Serch", Step = "REQUEST", Content = jsonstr }));
                jsonstr = CmbcPayTools.GetPostData(jsonstr, PersonalCertificateUrl, PersonalCertificateHeard, PublicCertificateHeard, PersonalCertificateCode);
                if (!jsonstr.StartsWith("{"))
                {
                    itemChild.Add(new XElement("return_code", "FAIL"));
                    itemChild.Add(new XElement("MESSAGE", String.Format(" 错误代码：SIGN_ERROR,错误信息：{0}", jsonstr)));
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(xdoc.ToString());
                    return xd;
                }
                // The query runs the same sign, encrypt, post and decrypt sequence as PayOrder,
                // but against the result-select endpoint and without logging the encrypted request
                // or the raw reply.
                string result = CmbcPayTools.PostMoths(PayUrl + "paymentResultSelect.do", jsonstr);
                JObject jo = JObject.Parse(result);
                if (string.IsNullOrEmpty(jo["businessContext"].ToString()))
                {
                    itemChild.Add(new XElement("return_code", "FAIL"));
                    itemChild.Add(new XElement("MESSAGE", String.Format(" 错误代码：{0},错误信息：{1}", jo["gateReturnCode"].ToString(), jo["gateReturnMessage"].ToString())));
                    XmlDocument xd = new XmlDocument();
                    // On a gateway rejection, the record passed by ref is marked as failed. The
                    // cast needs pr to be a PayRecordHelp at runtime; otherwise
                    // InvalidCastException goes to the catch and pr keeps its previous status.
                    xd.LoadXml(xdoc.ToString());
                    ((PayRecordHelp)pr).Stt = Enum_PayStatuss.支付失败;
                    return xd;
                }
                else
                {
                    JObject jop = JObject.Parse(CmbcPayTools.GetReturnData(jo["businessContext"].ToString(), PersonalCertificateUrl, PersonalCertificateCode));
                    JObject joc = JObject.Parse(jop["body"].ToString());
                    itemChild.Add(new XElement("return_code", "SUCCESS"));
                    itemChild.Add(new XElement("MESSAGE", "查询成功"));
                    itemChild.Add(new XElement("pay_nd", joc["merchantSeq"].ToString()));
                    XmlDocument xdr = new XmlDocument();
                    // pr is marked paid, and the stored order state for cse.merchantSeq is
                    // updated, whenever the reply decrypts and parses and contains merchantSeq. No
                    // other field of the body is read to decide this status.
                    xdr.LoadXml(xdoc.ToString());
                    ((PayRecordHelp)pr).Stt = Enum_PayStatuss.支付成功;
                    new PayLogHelper().UpdateOrderstate(cse.merchantSeq, Enum_PayStatuss.支付成功);
                    return xdr;
                }
            }
            catch (Exception ex)
            {
                Submit.Log("CMBCPAY", JsonConvert.SerializeObject(new { Method = "Serch", Step = "Exception", Content = ex.ToString() }));
                itemChild.Add(new XElement("return_code", "FAIL"));
                itemChild.Add(new XElement("MESSAGE", String.Format("系统异常：{0}", ex.Message)));
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(xdoc.ToString());
                return xd;
            }
        }
        /// <summary>
        /// 退款
        /// </summary>
        /// <returns></returns>
        public XmlDocument RefundOrder(CmbcRefundEntity cre, string refund_id, string orderid, string pay_nd)
        {
            XDocument xdoc = null;
            xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement itemChild = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", itemChild));
            // Only merchantNo and platformId are filled here, so merchantSeq, orderAmount,
            // orderNote and reserve go out exactly as the caller set them.
            cre.merchantNo = MerchantNo;
            cre.platformId = PlatformId;
            try
            {
                string jsonstr = JsonConvert.SerializeObject(cre);
                Submit.Log("CMBCPAY", JsonConvert.SerializeObject(new { Method = "Refund", Step = "REQUEST", Content = jsonstr }));
                jsonstr = CmbcPayTools.GetPostData(jsonstr, PersonalCertificateUrl, PersonalCertificateHeard, PublicCertificateHeard, PersonalCertificateCode);
                if (!jsonstr.StartsWith("{"))
                {
                    itemChild.Add(new XElement("return_code", "FAIL"));
                    itemChild.Add(new XElement("MESSAGE", String.Format(" 错误代码：SIGN_ERROR,错误信息：{0}", jsonstr)));
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(xdoc.ToString());
                    return xd;
                }
                // The refund uses the cancelTrans.do endpoint with the same envelope handling as
                // the other calls.
                string result = CmbcPayTools.PostMoths(PayUrl + "cancelTrans.do", jsonstr);
                JObject jo = JObject.Parse(result);
                if (string.IsNullOrEmpty(jo["businessContext"].ToString()))
                {
                    itemChild.Add(new XElement("return_code", "FAIL"));
                    itemChild.Add(new XElement("MESSAGE", String.Format(" 错误代码：{0},错误信息：{1}", jo["gateReturnCode"].ToString(), jo["gateReturnMessage"].ToString())));
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(xdoc.ToString());
                    return xd;
                }
                else
                {
                    // The body is parsed but none of its values are copied. A malformed reply
                    // therefore still fails through the catch, and a successful document carries
                    // no pay_nd.
                    JObject jop = JObject.Parse(CmbcPayTools.GetReturnData(jo["businessContext"].ToString(), PersonalCertificateUrl, PersonalCertificateCode));
                    JObject joc = JObject.Parse(jop["body"].ToString());
                    itemChild.Add(new XElement("return_code", "SUCCESS"));
                    itemChild.Add(new XElement("MESSAGE", "退款成功"));
                    XmlDocument xdr = new XmlDocument();
                    xdr.LoadXml(xdoc.ToString());
                    return xdr;
                }
            }
            catch (Exception ex)
            {
                // Logged under Method Refund. The returned FAIL document carries only the
                // exception message.
                Submit.Log("CMBCPAY", JsonConvert.SerializeObject(new { Method = "Refund", Step = "Exception", Content = ex.ToString() }));
                itemChild.Add(new XElement("return_code", "FAIL"));
                itemChild.Add(new XElement("MESSAGE", String.Format("系统异常：{0}", ex.Message)));
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(xdoc.ToString());
                return xd;
            }
        }

        /// <summary>
        /// Maps the three channel codes to gateway trade types; for example, 07002 gives
        /// API_WXSCAN. Every other value, including null, falls to default and gives an empty
        /// string.
        /// </summary>
        private string GetType(string type)
        {
            switch (type)
            {
                case "07001": //支付宝
                    return "API_ZFBSCAN";
                case "07002": //微信
                    return "API_WXSCAN";
                case "07003": //QQ
                    return "API_QQSCAN";
                default:
                    return String.Empty;
            }
        }
    }
    /// <summary>
    /// Json.NET writes these properties as JSON keys in declaration order, and that exact text is
    /// what gets signed. Every value is a string, so amount formatting is left to the caller.
    /// </summary>
    public class CmbcPayEntity
    {
        public string amount { get; set; }
        public string merchantNo { get; set; }
        public string merchantSeq { get; set; }
        public string notifyUrl { get; set; }
        public string orderInfo { get; set; }
        public string platformId { get; set; }
        public string remark { get; set; }
        public string selectTradeType { get; set; }
        public string transDate { get; set; }
        public string transTime { get; set; }


    }
    /// <summary>
    /// Query request serialized the same way. merchantNo, platformId and reserve are always
    /// overwritten by SerchOrder.
    /// </summary>
    public class CmbcSerchEntity
    {
        public string merchantNo { get; set; }
        public string merchantSeq { get; set; }
        public string orgvoucherNo { get; set; }
        public string platformId { get; set; }
        public string reserve { get; set; }
        public string tradeType { get; set; }

    }

    /// <summary>
    /// Refund request serialized the same way. Only merchantNo and platformId are set by
    /// RefundOrder.
    /// </summary>
    public class CmbcRefundEntity
    {
        public string merchantNo { get; set; }
        public string merchantSeq { get; set; }
        public string orderAmount { get; set; }
        public string orderNote { get; set; }
        public string platformId { get; set; }
        public string reserve { get; set; }

    }

    /// <summary>
    /// Static helpers for HTTP posting and for signing, encrypting and decrypting through a native
    /// 64-bit library. The library must be loadable at runtime, and callers treat any nonzero
    /// result from it as failure.
    /// </summary>
    public class CmbcPayTools
    {
        [System.Runtime.InteropServices.DllImport("SADK.CMBC.x64.dll")]
        private static extern int Initialize();
        [System.Runtime.InteropServices.DllImport("SADK.CMBC.x64.dll")]
        private static extern int Uninitialize();
        [System.Runtime.InteropServices.DllImport("SADK.CMBC.x64.dll", EntryPoint = "SignData_PKCS1")]
        private static extern int SignData_PKCS1(string pszAlgorithm, byte[] pbySourceData, int nSourceSize, string pszPFXFilePath, string pszPFXPassword, string pszHashAlg, ref IntPtr ppszBase64PKCS1Signature);
        [System.Runtime.InteropServices.DllImport("SADK.CMBC.x64.dll", EntryPoint = "VerifyDataSignature_PKCS1")]
        private static extern int VerifyDataSignature_PKCS1(string pszAlgorithm, byte[] pbySourceData, int nSourceSize, string pszBase64CertContent, string pszHashAlg, string pszBase64PKCS1Signature);
        [System.Runtime.InteropServices.DllImport("SADK.CMBC.x64.dll", EntryPoint = "SetZvalueFlag")]
        private static extern int SetZvalueFlag(int IsWithZValue);
        [System.Runtime.InteropServices.DllImport("SADK.CMBC.x64.dll", EntryPoint = "EncryptDataToCMSEnvelope")]
        private static extern int EncryptDataToCMSEnvelope(string pszAlgorithm, byte[] pbyPlainData, int nPlainDataSize, string pszBase64CertContent, string pszSymEncAlg, ref IntPtr ppszBase64CMSEnvelope);
        [System.Runtime.InteropServices.DllImport("SADK.CMBC.x64.dll", EntryPoint = "DecryptDataFromCMSEnvelope")]
        private static extern int DecryptDataFromCMSEnvelope(string pszAlgorithm, string pszBase64CMSEnvelope, string pszPFXFilePath, string pszPFXPassword, ref IntPtr ppbyPlainData, ref int pnPlainDataSize);
        /// <summary>
        /// Releases buffers that the library returned through its out-pointers. The finally blocks
        /// below call it only for pointers that are still non-zero.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("SADK.CMBC.x64.dll", EntryPoint = "FreeMemory")]
        private static extern void FreeMemory(IntPtr ptrBuf);
        /// <summary>  
        /// 把HTTP POST过去的输入流数据转为String.  
        /// </summary>  
        /// <param name="url"></param>  
        /// <param name="param"></param>  
        /// <returns>POST过去的输入流数据的String</returns>  
        public static string PostMoths(string url, string param)
        {
            string jsonstr = "";
            try
            {
                HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create(url);
                // The timeout is in seconds and defaults to 20. A missing or non-numeric TimeOut
                // app setting is swallowed by the empty catch, while a setting of 30 gives 30000
                // ms.
                int TimeOut = 20;
                try
                {
                    TimeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));

                }
                catch
                {
                }
                myReq.Timeout = TimeOut * 1000;
                // ContentLength is the UTF-8 byte count, not the string length; for example, two
                // Chinese characters count as six bytes.
                byte[] bytesToPost = Encoding.UTF8.GetBytes(param);
                myReq.Method = "POST";
                myReq.ContentType = "application/json";
                myReq.ContentLength = bytesToPost.Length;
                myReq.KeepAlive = false;
                // Together with KeepAlive off, this opens a fresh HTTP/1.0 connection for every
                // call.
                myReq.ProtocolVersion = HttpVersion.Version10;
                using (Stream outStream = myReq.GetRequestStream())
                {
                    outStream.Write(bytesToPost, 0, bytesToPost.Length);
                }
                // A non-success HTTP status makes GetResponse throw WebException, which is
                // rethrown to the caller's catch.
                HttpWebResponse HttpWResp = (HttpWebResponse)myReq.GetResponse();
                Stream myStream = HttpWResp.GetResponseStream();

                // The whole reply is read as text. StreamReader defaults to UTF-8 and honours a
                // byte-order mark if one is present.
                StreamReader sr = new StreamReader(myStream);
                jsonstr = sr.ReadToEnd();



            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return jsonstr;
        }
        /// <summary>
        /// 获取需要post的数据字符串
        /// </summary>
        /// <param name="jsonData">json字符串</param>
        /// <param name="PersonalCertificateUrl">个人证书路径</param>
        /// <param name="PersonalCertificateHeard">个人证书base64编码</param>
        /// <param name="PublicCertificateHeard">个公钥证书base64编码</param>
        /// <param name="certificateCode">证书密钥</param>
        /// <returns></returns>
        public static string GetPostData(string jsonData, string PersonalCertificateUrl, string PersonalCertificateHeard, string PublicCertificateHeard, string certificateCode)
        {
            // Both pointers start at zero so that the finally block frees only buffers the library
            // actually returned.
            IntPtr ppszBase64PKCS1Signature = IntPtr.Zero;
            IntPtr ppszBase64CMSEnvelope = IntPtr.Zero;
            byte[] requestByte = Encoding.UTF8.GetBytes(jsonData);
            int nSourceSize = requestByte.Length;
            string text = "";
            byte[] myByte = null;
            int plainDataSize = 0;
            string encrpytionData = "";
            try
            {
                // Each failure returns a plain Chinese text with no leading '{', which callers
                // detect. The finally block still runs Uninitialize on these early returns, even
                // when Initialize itself failed.
                int result = Initialize();
                if (result != 0)
                {
                    return "初始化失败";
                }
                // The flag is set before signing. The signature is SM2 with an SM3 hash over the
                // UTF-8 bytes of the request JSON, using the PFX file at the given path and its
                // password.
                SetZvalueFlag(1);
                int flag = SignData_PKCS1("SM2", requestByte, nSourceSize, PersonalCertificateUrl, certificateCode, "SM3", ref ppszBase64PKCS1Signature);
                if (flag != 0)
                {
                    return "获取签名失败";
                }
                // The signature, read as ANSI Base64 text, is paired with the unchanged request
                // JSON as {sen, requestContext}, and this whole object is what gets encrypted.
                text = JsonConvert.SerializeObject(new { sen = Marshal.PtrToStringAnsi(ppszBase64PKCS1Signature), requestContext = jsonData });
                myByte = Encoding.UTF8.GetBytes(text);
                plainDataSize = myByte.Length;
                // Encrypts to the public certificate, which is passed as Base64 content rather
                // than a path, with SM4 as the symmetric cipher.
                int encryptResult = EncryptDataToCMSEnvelope("SM2", myByte, plainDataSize, PublicCertificateHeard, "SM4", ref ppszBase64CMSEnvelope);
                if (encryptResult != 0)
                {
                    return "加密报文失败";
                }
                encrpytionData = Marshal.PtrToStringAnsi(ppszBase64CMSEnvelope);
                // The Base64 envelope contains no quotes or backslashes, so plain concatenation
                // keeps the JSON valid. Every other field in the wrapper is sent as an empty
                // string.
                return "{\"businessContext\":\"" + encrpytionData + "\",\"merchantNo\":\"\",\"merchantSeq\":\"\",\"reserve1\":\"\",\"reserve2\":\"\",\"reserve3\":\"\",\"reserve4\":\"\",\"reserve5\":\"\",\"reserveJson\":\"\",\"securityType\":\"\",\"sessionId\":\"\",\"source\":\"\",\"transCode\":\"\",\"transDate\":\"\",\"transTime\":\"\",\"version\":\"\"}";
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                if (IntPtr.Zero != ppszBase64PKCS1Signature)
                {
                    FreeMemory(ppszBase64PKCS1Signature);
                }
                if (IntPtr.Zero != ppszBase64CMSEnvelope)
                {
                    FreeMemory(ppszBase64CMSEnvelope);
                }
                Uninitialize();
            }
        }
        /// <summary>
        /// 把返回参数转成网银可识别的字符串
        /// </summary>
        /// <param name="encrpytionData"></param>
        /// <param name="PublicCertificateUrl"></param>
        /// <param name="certificateCode"></param>
        /// <returns></returns>
        public static string GetReturnData(string encrpytionData, string PublicCertificateUrl, string certificateCode)
        {
            // The library fills a native buffer pointer and a byte length. Starting from zero lets
            // the finally block skip the free when nothing was returned.
            IntPtr ppbyPlainData = IntPtr.Zero;
            int pnPlainDataSize = 0;

            try
            {
                int result = Initialize();
                if (result != 0)
                {
                    // Callers parse this return value as JSON, so any of these error texts
                    // surfaces as a parse exception in their catch.
                    return "初始化失败";
                }

                // Decrypts using the PFX at the given path and its password. CmbcMain passes its
                // personal certificate path and password here.
                int decryptResult = DecryptDataFromCMSEnvelope("SM2", encrpytionData, PublicCertificateUrl, certificateCode, ref ppbyPlainData, ref pnPlainDataSize);
                if (decryptResult != 0)
                {
                    return "解密失败";
                }
                // The bytes are copied out by the reported length before finally frees the native
                // buffer, then decoded as UTF-8.
                byte[] myByte = new byte[pnPlainDataSize];
                Marshal.Copy(ppbyPlainData, myByte, 0, pnPlainDataSize);
                return Encoding.UTF8.GetString(myByte);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                if (ppbyPlainData != IntPtr.Zero)
                {
                    FreeMemory(ppbyPlainData);
                }
                Uninitialize();
            }
        }
        /// <summary>
        /// Reads a file into an array sized by the stream length. The stream is closed in finally
        /// whether the read succeeds or throws.
        /// </summary>
        private static byte[] FileContent(string fileName)
        {
            FileStream pFileStream = null;
            try
            {
                pFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                byte[] pReadByte = new byte[pFileStream.Length];
                pFileStream.Read(pReadByte, 0, (int)pFileStream.Length);
                return pReadByte;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                if (pFileStream != null)
                    pFileStream.Close();
            }
        }
    }
}
