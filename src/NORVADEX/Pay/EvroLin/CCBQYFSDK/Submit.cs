/*
 * Runs scan-to-pay charges, order queries, refunds and refund queries against a JSON-over-HTTP
 * payment gateway, and turns each reply into a WU_ROOT XmlDocument. The constructor loads
 * merchant, terminal, auth code, GPS and endpoint from an encrypted config file. Every business
 * call then gets a session key from GetSecretKey, encrypts and signs a Data payload through Sign,
 * posts it with httpSendAndRecv and decrypts the reply with GetRspDataStr. Session keys are kept
 * as "key_yyyyMMdd" both in Redis and in a text file. AU011 fetches the first key, and UpSecretKey
 * renews it through AU012 then AU013 from three days before its date. Pending outcomes in Pay and
 * Refund fall through to the polling loops in Inquire and RefundInquire.
 */
namespace NORVADEX.Pay.EvroLin.CCBQYFSDK
{
    using NORVADEX.Pay.EvroLin.PayRecord;
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Net;
    using System.Xml;
    using System.Linq;
    using System.Text;
    using System.Configuration;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using NORVADEX.Pay.EvroLin.NoPay;
    using System.Globalization;
    using System.Xml.Linq;
    using Utils;
    using NORVADEX.Pay.EvroLin.CCBQYFSDK.Model;
    /// <summary>
    /// One instance serves one merchant and terminal, fixed by the constructor, and every public
    /// call reads those fields. Pay, Inquire, Refund and RefundInquire report failures as documents
    /// rather than exceptions. A failure document has a HEAD holding TYPE, CODE, TITLE and MESSAGE
    /// and an empty BODY. A success document puts return_code SUCCESS under BODY/RETURN_DATA.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Each DllImport below loads the native SDK from this fixed absolute path with the StdCall
        /// convention. Each SDK function writes into a buffer the caller allocates with the stated
        /// capacity, and callers treat any non-zero return as failure.
        /// </summary>
        public const string dllPath = @"C:\Program Files\CCBMisSdk\CCBMisSdk.dll";

        /// <summary>
        /// 16.1.获取公私钥对
        /// int CCBMisSdk_PPKeyGen(unsigned char *pOutput1, int iOutCapacity1, unsigned char *pOutput2, int iOutCapacity2);
        /// </summary>
        /// <param name="pOutput1"></param>
        /// <param name="iOutCapacity1"></param>
        /// <param name="pOutput2"></param>
        /// <param name="iOutCapacity2"></param>
        /// <returns></returns>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CCBMisSdk_PPKeyGen")]
        public extern static int CCBMisSdk_PPKeyGen(System.IntPtr pOutput1, int iOutCapacity1, System.IntPtr pOutput2, int iOutCapacity2);

        /// <summary>
        /// 16.2.解密对称密钥密文
        /// int CCBMisSdk_KeyDecrypt(unsigned char *pCipherKey, unsigned char *pPrivKey, unsigned char *pOutput, int iOutCapacity);
        /// </summary>
        /// <param name="pCipherKey"></param>
        /// <param name="pPrivKey"></param>
        /// <param name="pOutput"></param>
        /// <param name="iOutCapacity"></param>
        /// <returns></returns>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CCBMisSdk_KeyDecrypt")]
        public extern static int CCBMisSdk_KeyDecrypt(string pCipherKey, string pPrivKey, System.IntPtr pOutput, int iOutCapacity);

        /// <summary>
        /// 16.3.对称密钥签名
        /// int CCBMisSdk_KeySign(unsigned char *pKey, unsigned char *pPrivKey, unsigned char *pOutput, int iOutCapacity)
        /// </summary>
        /// <param name="pKey"></param>
        /// <param name="pPrivKey"></param>
        /// <param name="pOutput"></param>
        /// <param name="iOutCapacity"></param>
        /// <returns></returns>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CCBMisSdk_KeySign")]
        public extern static int CCBMisSdk_KeySign(string pKey, string pPrivKey, System.IntPtr pOutput, int iOutCapacity);

        /// <summary>
        /// 16.4.数据加密
        /// int CCBMisSdk_DataEncrypt(unsigned char *pData, unsigned char *pKey, unsigned char *pOutput, int iOutCapacity);
        /// </summary>
        /// <param name="pData"></param>
        /// <param name="pKey"></param>
        /// <param name="pOutput"></param>
        /// <param name="iOutCapacity"></param>
        /// <returns></returns>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CCBMisSdk_DataEncrypt")]
        public extern static int CCBMisSdk_DataEncrypt(string pData, string pKey, System.IntPtr pOutput, int iOutCapacity);

        /// <summary>
        /// 16.5.数据解密
        /// int CCBMisSdk_DataDecrypt(unsigned char *pCipherData, unsigned char *pKey, unsigned char *pOutput, int iOutCapacity);
        /// </summary>
        /// <param name="pCipherData"></param>
        /// <param name="pKey"></param>
        /// <param name="pOutput"></param>
        /// <param name="iOutCapacity"></param>
        /// <returns></returns>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CCBMisSdk_DataDecrypt")]
        public extern static int CCBMisSdk_DataDecrypt(string pCipherData, string pKey, System.IntPtr pOutput, int iOutCapacity);

        /// <summary>
        /// 16.6.对称密钥签名
        /// int CCBMisSdk_DataSign(unsigned char *pData, unsigned char *pKey, unsigned char *pOutput, int iOutCapacity);
        /// </summary>
        /// <param name="pData"></param>
        /// <param name="pKey"></param>
        /// <param name="pOutput"></param>
        /// <param name="iOutCapacity"></param>
        /// <returns></returns>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall, EntryPoint = "CCBMisSdk_DataSign")]
        public extern static int CCBMisSdk_DataSign(string pData, string pKey, System.IntPtr pOutput, int iOutCapacity);

        /// <summary>
        /// Merchant number sent as mchtNo in every request and joined with TermNo to name the
        /// cached session key. It comes from the config file or from the matching CodeRelation
        /// entry.
        /// </summary>
        private string MchtNo { get; set; }
        /// <summary>
        /// Terminal number, taken from the same source as MchtNo. Changing either value changes the
        /// cache key, so that pair gets a separate session key and file.
        /// </summary>
        private string TermNo { get; set; }
        /// <summary>
        /// Auth code given to AU011 only when no session key exists yet in Redis or in the file.
        /// AU011 returns null when it is null, and GetSecretKey then throws.
        /// </summary>
        private string AuthCode { get; set; }
        /// <summary>
        /// Sent as the gps member of every encrypted Data payload.
        /// </summary>
        private string GPS { get; set; }
        /// <summary>
        /// Gateway endpoint that httpSendAndRecv posts every request to, including the AU011, AU012
        /// and AU013 key exchanges.
        /// </summary>
        private string url { get; set; }

        private string ConfigType { get; set; }
        /// <summary>
        /// Display mode for GetPayType, read from the config's isacronym element.
        /// </summary>
        private string isacronym { get; set; } = "1";
        /// <summary>
        /// Guards KeyTxtAdd's file writes. It is an instance field, so it serializes only the
        /// writes made through the same Submit object.
        /// </summary>
        private object fileLock = new object();
        /// <summary>
        /// Loads the encrypted config file, keyed by this machine's MAC address. When a
        /// CodeRelation JSON list is present, the entry whose Code equals the device is used, or
        /// else the one matching the store. Its merchant, terminal, auth code and GPS replace the
        /// top-level values. When neither matches, an exception is thrown. Every failure is
        /// rethrown with the message "加载配置出错".
        /// </summary>
        public Submit(string recorgan,string device, string filename)
        {

            XElement config = null;
            try
            {
                // When DecryptFile returns null, none of the fields below is set and no exception
                // is raised here.
                config = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (config != null)
                {
                    // A missing or empty isacronym means "0". The field initializer "1" applies
                    // only when the file cannot be decrypted and config comes back null.
                    isacronym = config.Element("isacronym") == null || string.IsNullOrEmpty(config.Element("isacronym").Value) ? "0" : config.Element("isacronym").Value.Trim();
                    // The top-level elements act as defaults, and a missing element leaves its
                    // field null.
                    this.MchtNo = config.Element("MchtNo")?.Value;
                    this.TermNo = config.Element("TermNo")?.Value;
                    this.AuthCode = config.Element("AuthCode")?.Value;
                    this.GPS = config.Element("GPS")?.Value;
                    this.url = config.Element("url")?.Value;
                    this.ConfigType = config.Element("ConfigType")?.Value;
                    // A missing CodeRelation element gives null through ?. and skips the mapping,
                    // so the top-level values stay.
                    string coderelation = config.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(coderelation))
                    {
                        List<CodeRelation> MchtCodelist = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeRelation>>(coderelation);
                        CodeRelation model = new CodeRelation();
                        // The device code is checked before the store code, and when codes repeat
                        // the first entry in the list wins. Example: with entries for store S1 and
                        // till P7, an instance built with device P7 uses the P7 entry even when
                        // recorgan is S1.
                        model = MchtCodelist.FirstOrDefault(x => x.Code == device);
                        if (model == null)
                        {
                            model = MchtCodelist.FirstOrDefault(x => x.Code == recorgan);
                            if (model == null)
                            {
                                throw new Exception("前置机未找到当前收银机" + device + "或门店" + recorgan + "的商户配置信息,请检查支付配置");
                            }
                        }
                        // All four values are overwritten together, nulls from the entry included,
                        // so a partial entry does not fall back to the top-level values. url,
                        // ConfigType and isacronym are never taken from the entry.
                        this.MchtNo = model.MchtNo;
                        this.TermNo = model.TermNo;
                        this.AuthCode = model.AuthCode;
                        this.GPS = model.GPS;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the messages are kept. The original exception type does not reach the
                // caller, so every config problem arrives as a plain Exception.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }

        }

        /// <summary>
        /// Charges a scanned code with PY001. The money argument is in fen and is sent as yuan:
        /// 1234 becomes "12.34". The result is a WU_ROOT XML document whose BODY/RETURN_DATA holds
        /// return_code SUCCESS when retCode is "00", and whose HEAD/MESSAGE holds the reason
        /// otherwise. The pay is treated as pending, and the order is polled through Inquire, both
        /// on retCode "02" and when a network error leaves the outcome unknown.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code,
            string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord pr)
        {
            // Starting document. Every path below either replaces it or returns another method's
            // result.
            XDocument xmlBody = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
            XElement element = new XElement("RETURN_DATA");
            xmlBody.Root.Add(new XElement("BODY", element));
            string r = "";
            try
            {
                // Getting the session key can call the gateway itself, through AU011, or AU012 and
                // AU013 near expiry, before the charge goes out. A WebException raised there keeps
                // its type through GetSecretKey's rethrow. It therefore lands in the WebException
                // catch and starts polling, not in the internal-error branch.
                string SecretKey = GetSecretKey(this.MchtNo, this.TermNo, this.AuthCode);
                // The same millisecond value goes into the signed text and into the timeStamp
                // member, so both must come from this one reading.
                long timeStamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds();

                Data data = new Data();
                data.gps = this.GPS;
                data.transData = new TransData();
                data.transData.qrCode = auth_code;
                data.transData.orderNo = order_id;
                // Decimal division keeps only the digits it needs. 150 fen is sent as "1.5" and
                // 100 fen as "1".
                data.transData.amt = (Convert.ToDecimal(money) / 100).ToString();
                string cipher1 = "";
                // Sign encrypts data into cipher1 and returns the signature, and both go into the
                // outer body.
                string sign1 = this.Sign(timeStamp, SecretKey, data, out cipher1);
                JSONBody body = new JSONBody
                {
                    txnCode = "PY001",
                    apiVer = "1.2.0",
                    mchtNo = this.MchtNo,
                    termNo = this.TermNo,
                    timeStamp = timeStamp,
                    data = cipher1,
                    sign = sign1
                };
                // Members left null, such as authCode, publicKey and the response fields, are left
                // out of the JSON.
                string reqBodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                NoPay.Submit.Log("CCBQYFSDK", order_id + "======支付请求报文：" + reqBodyStr + "," + Newtonsoft.Json.JsonConvert.SerializeObject(data));
               
                // A timeout or a non-success HTTP status comes out of GetResponse as a
                // WebException. The catch below handles it by polling Inquire.
                r = this.httpSendAndRecv(reqBodyStr);
                NoPay.Submit.Log("CCBQYFSDK", order_id + "======支付响应报文：" + r);
                // An empty response deserializes to null. The null-conditional checks then send it
                // to the failure branch with an empty code and message.
                JSONBody rspBody = Newtonsoft.Json.JsonConvert.DeserializeObject<JSONBody>(r);
                if (rspBody?.retCode == "00")
                {
                    // A decryption failure throws here and ends in the internal-error document,
                    // even though retCode reported success.
                    string dataStr = this.GetRspDataStr(rspBody.data, SecretKey);
                    NoPay.Submit.Log("CCBQYFSDK", order_id + "======支付响应报文-data：" + dataStr);
                    Data rspData = Newtonsoft.Json.JsonConvert.DeserializeObject<Data>(dataStr);
                   

                    // traceNo from the outer body is preferred, and refNo inside the decrypted
                    // data is the fallback.
                    string pay_nd = !string.IsNullOrWhiteSpace(rspBody.traceNo) ? rspBody.traceNo : rspData?.transData?.refNo;
                    // A fresh document replaces the starting one, so no element from before can
                    // remain.
                    xmlBody = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
                    element = new XElement("RETURN_DATA");
                    xmlBody.Root.Add(new XElement("BODY", element));
                    element.Add(new XElement("return_code", "SUCCESS"));
                    element.Add(new XElement("return_msg", ""));
                    element.Add(new XElement("order_id", order_id));
                    element.Add(new XElement("pay_nd", pay_nd));
                    element.Add(new XElement("money_type", "CNY"));
                    // The amount is echoed in fen from the request, whereas Inquire returns the
                    // bank's amt as sent back.
                    element.Add(new XElement("money", money));
                    element.Add(new XElement("pay_info", "建行轻易付_支付"));
                    // GetPayType turns transType into a payment name, shaped by isacronym.
                    element.Add(new XElement("payment", GetPayType(rspData?.transData?.transType)));
                }
                else if (rspBody?.retCode == "02")
                {
                    // Code 02 means the outcome is not final. isFor true makes Inquire poll up to
                    // LMPollingTimes times instead of querying once.
                    return this.Inquire(order_id, "", auth_type, "", true);
                }
                else
                {
                    // The failure HEAD still carries CODE 200, so callers tell failure from
                    // success by the missing return_code under BODY. The bank's error code and
                    // message are placed into the XML text as received.
                    xmlBody = XDocument.Parse(
                        "<WU_ROOT>" +
                        "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                         "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + rspBody?.retErrCode + "；" + rspBody?.retErrMsg + "</MESSAGE></HEAD>" +
                        "<BODY />" +
                        "</WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                NoPay.Submit.Log("CCBQYFPayRSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                new QueryRecord();
                // A WebException may come after the charge reached the bank, so the order is
                // polled rather than reported as failed.
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                // The whole exception, inner exceptions included, is serialized to JSON for the
                // log.
                var error = Newtonsoft.Json.JsonConvert.SerializeObject(ex);
                NoPay.Submit.Log("CCBQYFPayRSA_Exception", error ?? "");
                xmlBody = XDocument.Parse(
                            "<WU_ROOT>" +
                            "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                           "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + r) + "</MESSAGE></HEAD>" +
                            "<BODY />" +
                            "</WU_ROOT>");
            }

            XmlDocument xmlDoc = new XmlDocument();
            // The LINQ document is serialized and reparsed into the XmlDocument that callers
            // receive.
            xmlDoc.LoadXml(xmlBody.ToString());

            return xmlDoc;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            // When LMPollingTimes is 0 or below, the loop never runs. This starting document, with
            // an empty RETURN_DATA and no return_code, is then returned.
            XDocument xmlBody = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
            XElement element = new XElement("RETURN_DATA");
            xmlBody.Root.Add(new XElement("BODY", element));
            string r = "";
            try
            {
                // The key is fetched once and reused in every round of the loop.
                string SecretKey = GetSecretKey(this.MchtNo, this.TermNo, this.AuthCode);
                // Counts the rounds that remain. A final answer sets it to -1 to leave the loop,
                // and without isFor there is a single round.
                int flag = 1;
                if (isFor)
                {
                    string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // A non-numeric LMPollingTimes throws here, and the general catch reports it
                    // as an internal error.
                    flag = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }
                // Example with LMPollingTimes at 45: while the bank answers statusCode 02, each
                // round waits 2 s. Polling can then last about 90 s plus request time before the
                // last closed message is returned.
                while (flag > 0)
                {
                    // A fresh timestamp, cipher and signature are built each round, so every
                    // request carries its own time.
                    long timeStamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds();

                    Data data = new Data();
                    data.gps = this.GPS;
                    data.transData = new TransData();
                    // The query is keyed by the order number alone, and the pay_nd argument plays
                    // no part in the request.
                    data.transData.orderNo = order_id;
                    string cipher2 = "";
                    string sign2 = this.Sign(timeStamp, SecretKey, data, out cipher2);
                    JSONBody body = new JSONBody
                    {
                        txnCode = "QR001",
                        apiVer = "1.2.0",
                        mchtNo = this.MchtNo,
                        termNo = this.TermNo,
                        timeStamp = timeStamp,
                        data = cipher2,
                        sign = sign2
                    };
                    string reqBodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    NoPay.Submit.Log("CCBQYFSDK", order_id + "======查询请求报文：" + reqBodyStr);
                    r = this.httpSendAndRecv(reqBodyStr);
                    NoPay.Submit.Log("CCBQYFSDK", order_id + "======查询响应报文：" + r);
                    JSONBody rspBody = Newtonsoft.Json.JsonConvert.DeserializeObject<JSONBody>(r);
                    // Only retCode 00 carries encrypted data worth decrypting. The other codes are
                    // judged from the outer body alone.
                    if (rspBody?.retCode == "00")
                    {
                        string dataStr = this.GetRspDataStr(rspBody.data, SecretKey);
                        NoPay.Submit.Log("CCBQYFSDK", order_id + "======查询响应报文-data：" + dataStr);
                        Data rspData = Newtonsoft.Json.JsonConvert.DeserializeObject<Data>(dataStr);
                       

                        // Overwrites the pay_nd argument with the bank's transaction number,
                        // preferring traceNo over refNo.
                        pay_nd = !string.IsNullOrWhiteSpace(rspBody.traceNo) ? rspBody.traceNo : rspData?.transData?.refNo;
                        // statusCode inside the decrypted data decides the branch. 00 ends with
                        // success, 02 uses up a round and retries after a pause, and any other
                        // value ends with a failure document.
                        if (rspData?.transData?.statusCode == "00")
                        {
                            xmlBody = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
                            element = new XElement("RETURN_DATA");
                            xmlBody.Root.Add(new XElement("BODY", element));
                            element.Add(new XElement("return_code", "SUCCESS"));
                            element.Add(new XElement("return_msg", ""));
                            element.Add(new XElement("order_id", order_id));
                            element.Add(new XElement("pay_nd", pay_nd));
                            element.Add(new XElement("money_type", "CNY"));
                            // Unlike Pay, money here is the bank's amt string in yuan, such as
                            // "12.34", and not an amount in fen.
                            element.Add(new XElement("money", rspData?.transData?.amt));
                            element.Add(new XElement("pay_info", "建行轻易付_查询"));
                            element.Add(new XElement("payment", GetPayType(rspData?.transData?.transType)));
                            // -1 rather than 0 leaves the loop without relying on the counter.
                            flag = -1;
                        }
                        else if (rspData?.transData?.statusCode == "02")
                        {
                            // Each 02 uses up one round. When the rounds run out, this closed
                            // message is what the caller gets.
                            flag--;
                            xmlBody = XDocument.Parse(
                            "<WU_ROOT>" +
                            "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                       "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + rspBody?.retErrMsg + "；" + rspBody?.retErrCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD>" +
                            "<BODY />" +
                            "</WU_ROOT>");
                            // The 2 s pause applies only to statusCode 02. A retCode of 02 below
                            // retries without waiting.
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            xmlBody = XDocument.Parse(
                            "<WU_ROOT>" +
                            "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                       "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + rspBody?.retErrMsg + "；" + rspBody?.retErrCode + "</MESSAGE></HEAD>" +
                            "<BODY />" +
                            "</WU_ROOT>");
                            // Any status other than 00 or 02 is final and ends polling at once.
                            flag = -1;

                        }
                    }
                    else if (rspBody?.retCode == "02")
                    {
                        // A retCode of 02 also uses up a round but has no pause, so rounds can
                        // pass as fast as the gateway answers.
                        flag--;
                        xmlBody = XDocument.Parse(
                            "<WU_ROOT>" +
                            "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                       "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + rspBody?.retErrMsg + "；" + rspBody?.retErrCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD>" +
                            "<BODY />" +
                            "</WU_ROOT>");
                    }
                    else
                    {
                        xmlBody = XDocument.Parse(
                            "<WU_ROOT>" +
                            "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                     "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + rspBody?.retErrMsg + "；" + rspBody?.retErrCode + "</MESSAGE></HEAD>" +
                            "<BODY />" +
                            "</WU_ROOT>");
                        // Any other retCode, a null body included, ends polling with the bank's
                        // message.
                        flag = -1;
                    }
                }
            }
            catch (WebException ex)
            {
                // A network error ends polling at once, and no further rounds are tried. r holds
                // the last raw response, if any.
                xmlBody = XDocument.Parse(
                    "<WU_ROOT>" +
                    "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + r) + "</MESSAGE></HEAD>" +
                    "<BODY />" +
                    "</WU_ROOT>");
            }
            catch (Exception ex)
            {
                // Catches decryption and signing failures and a non-numeric LMPollingTimes, with
                // the last raw response appended.
                xmlBody = XDocument.Parse(
                    "<WU_ROOT>" +
                    "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + r) + "</MESSAGE></HEAD>" +
                    "<BODY />" +
                    "</WU_ROOT>");
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlBody.ToString());

            return xmlDoc;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="refund_fee"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public XmlDocument
            Refund(string refund_id, string order_id, string pay_nd,
                int money, int refund_fee,
                string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument xmlBody = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
            XElement element = new XElement("RETURN_DATA");
            xmlBody.Root.Add(new XElement("BODY", element));
            string r = "";
            try
            {
                // When the refund cache check returns true for this refund, order and pay_nd, no
                // RF001 is sent and the result comes from RefundInquire.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    return RefundInquire(refund_id, order_id, auth_type, "");
                }
                // As in Pay, fetching the key can call the gateway before the refund is sent.
                string SecretKey = GetSecretKey(this.MchtNo, this.TermNo, this.AuthCode);
                long timeStamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds();

                Data data = new Data();
                data.gps = this.GPS;
                data.transData = new TransData();
                data.transData.orderNo = order_id;
                // numberId carries refund_id. RefundInquire later queries with the same order and
                // refund pair.
                data.transData.numberId = refund_id;
                // refund_fee in fen becomes yuan here, so 250 is sent as "2.5". The money argument
                // is not sent.
                data.transData.amt = (Convert.ToDecimal(refund_fee) / 100).ToString();
                string cipher1 = "";
                string sign1 = this.Sign(timeStamp, SecretKey, data, out cipher1);
                JSONBody body = new JSONBody
                {
                    txnCode = "RF001",
                    apiVer = "1.2.0",
                    mchtNo = this.MchtNo,
                    termNo = this.TermNo,
                    timeStamp = timeStamp,
                    data = cipher1,
                    sign = sign1
                };
                string reqBodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                // The first log line shows the body with its null members, and the second shows
                // the JSON actually sent.
                NoPay.Submit.Log("CCBQYFSDK", order_id + "======退款请求报文原始：" + Newtonsoft.Json.JsonConvert.SerializeObject(body));
                NoPay.Submit.Log("CCBQYFSDK", order_id + "======退款请求报文：" + reqBodyStr);
                r = this.httpSendAndRecv(reqBodyStr);
                NoPay.Submit.Log("CCBQYFSDK", order_id + "======退款响应报文：" + r);
                JSONBody rspBody = Newtonsoft.Json.JsonConvert.DeserializeObject<JSONBody>(r);
                if (rspBody?.retCode == "00")
                {
                    string dataStr = this.GetRspDataStr(rspBody.data, SecretKey);
                    NoPay.Submit.Log("CCBQYFSDK", order_id + "======退款响应报文-data：" + dataStr);
                    Data rspData = Newtonsoft.Json.JsonConvert.DeserializeObject<Data>(dataStr);
                   

                    // pay_nd is rebuilt from the response, preferring traceNo over refNo.
                    pay_nd = !string.IsNullOrWhiteSpace(rspBody.traceNo) ? rspBody.traceNo : rspData?.transData?.refNo;
                    xmlBody = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
                    element = new XElement("RETURN_DATA");
                    xmlBody.Root.Add(new XElement("BODY", element));
                    element.Add(new XElement("return_code", "SUCCESS"));
                    element.Add(new XElement("return_msg", ""));
                    element.Add(new XElement("order_id", order_id));
                    element.Add(new XElement("pay_nd", pay_nd));
                    element.Add(new XElement("money_type", "CNY"));
                    // The money echoed back is the original order amount passed in, not
                    // refund_fee.
                    element.Add(new XElement("money", money));
                    element.Add(new XElement("pay_info", "建行轻易付_退款"));
                    element.Add(new XElement("payment", GetPayType(rspData?.transData?.transType)));
                }
                else if (rspBody?.retCode == "02")
                {
                    // Code 02 leaves the refund unsettled, so RefundInquire polls with its own
                    // round count.
                    return this.RefundInquire(refund_id, order_id, auth_type, "");
                }
                else
                {
                    xmlBody = XDocument.Parse(
                          "<WU_ROOT>" +
                          "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                     "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + rspBody?.retErrCode + "；" + rspBody?.retErrMsg + "</MESSAGE></HEAD>" +
                          "<BODY />" +
                          "</WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // Unlike Pay, a WebException here returns a network-error document without
                // querying the refund.
                xmlBody = XDocument.Parse(
                    "<WU_ROOT>" +
                    "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + r) + "</MESSAGE></HEAD>" +
                    "<BODY />" +
                    "</WU_ROOT>");
            }
            catch (Exception ex)
            {
                xmlBody = XDocument.Parse(
                    "<WU_ROOT>" +
                    "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + r) + "</MESSAGE></HEAD>" +
                    "<BODY />" +
                    "</WU_ROOT>");
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlBody.ToString());

            return xmlDoc;
        }

        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument RefundInquire(string refund_id, string orderNo, string auth_type, string rec_organ)
        {
            // When LMPollingTimes is 0 or below, the loop is skipped and this empty starting
            // document is returned.
            XDocument xmlBody = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
            XElement element = new XElement("RETURN_DATA");
            xmlBody.Root.Add(new XElement("BODY", element));
            string r = "";
            try
            {
                string SecretKey = GetSecretKey(this.MchtNo, this.TermNo, this.AuthCode);

                // Unlike Inquire, the round count from LMPollingTimes, 45 by default, always
                // applies. A non-numeric value throws and ends in the internal-error document.
                string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                int flag = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                while (flag > 0)
                {
                    // Every round waits 1 s before its request, the first round included. With 45
                    // rounds and a refund that stays pending, that is at least 45 s.
                    System.Threading.Thread.Sleep(1000);
                    long timeStamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds();

                    Data data = new Data();
                    data.gps = this.GPS;
                    data.transData = new TransData();
                    data.transData.orderNo = orderNo;
                    // The query names both the order and the refund number that RF001 sent.
                    data.transData.numberId = refund_id;
                    string cipher2 = "";
                    string sign2 = this.Sign(timeStamp, SecretKey, data, out cipher2);
                    JSONBody body = new JSONBody
                    {
                        txnCode = "QR003",
                        apiVer = "1.2.0",
                        mchtNo = this.MchtNo,
                        termNo = this.TermNo,
                        timeStamp = timeStamp,
                        data = cipher2,
                        sign = sign2
                    };
                    string reqBodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    NoPay.Submit.Log("CCBQYFSDK", orderNo + "======退款查询请求报文：" + reqBodyStr);
                    r = this.httpSendAndRecv(reqBodyStr);
                    NoPay.Submit.Log("CCBQYFSDK", orderNo + "======退款查询响应报文：" + r);
                    JSONBody rspBody = Newtonsoft.Json.JsonConvert.DeserializeObject<JSONBody>(r);
                    if (rspBody?.retCode == "00")
                    {
                        string dataStr = this.GetRspDataStr(rspBody.data, SecretKey);
                        NoPay.Submit.Log("CCBQYFSDK", orderNo + "======退款查询响应报文-data：" + dataStr);
                        Data rspData = Newtonsoft.Json.JsonConvert.DeserializeObject<Data>(dataStr);
                        

                        string pay_nd = !string.IsNullOrWhiteSpace(rspBody.traceNo) ? rspBody.traceNo : rspData?.transData?.refNo;
                        // statusCode 00 ends with success, and 02 uses up a round and retries. Any
                        // other value ends with a failure document.
                        if (rspData?.transData?.statusCode == "00")
                        {
                            xmlBody = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
                            element = new XElement("RETURN_DATA");
                            xmlBody.Root.Add(new XElement("BODY", element));
                            element.Add(new XElement("return_code", "SUCCESS"));
                            element.Add(new XElement("return_msg", ""));
                            element.Add(new XElement("order_id", orderNo));
                            // pay_nd here is the bank's refNo. The traceNo-preferring value
                            // computed above is not used.
                            element.Add(new XElement("pay_nd", rspData?.transData.refNo));
                            element.Add(new XElement("money_type", "CNY"));
                            // money is the bank's amt in yuan as returned, not the refund_fee in
                            // fen that Refund received.
                            element.Add(new XElement("money", rspData?.transData?.amt));
                            element.Add(new XElement("pay_info", "建行轻易付_查询"));
                            element.Add(new XElement("payment", GetPayType(rspData?.transData?.transType)));
                            flag = -1;
                        }
                        else if (rspData?.transData?.statusCode == "02")
                        {
                            // When the rounds run out on 02, this message is returned.
                            flag--;
                            xmlBody = XDocument.Parse(
                            "<WU_ROOT>" +
                            "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                       "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>查询失败:" + rspBody?.retErrMsg + "；" + rspBody?.retErrCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD>" +
                            "<BODY />" +
                            "</WU_ROOT>");
                        }
                        else
                        {
                            xmlBody = XDocument.Parse(
                            "<WU_ROOT>" +
                            "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                       "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>查询失败:" + rspBody?.retErrMsg + "；" + rspBody?.retErrCode + "</MESSAGE></HEAD>" +
                            "<BODY />" +
                            "</WU_ROOT>");
                            flag = -1;

                        }
                    }
                    else if (rspBody?.retCode == "02")
                    {
                        // retCode 02 also uses up a round, and the 1 s pause at the top of the
                        // loop still applies before the next try.
                        flag--;
                        xmlBody = XDocument.Parse(
                            "<WU_ROOT>" +
                            "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                       "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + rspBody?.retErrMsg + "；" + rspBody?.retErrCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD>" +
                            "<BODY />" +
                            "</WU_ROOT>");
                    }
                    else
                    {
                        xmlBody = XDocument.Parse(
                            "<WU_ROOT>" +
                            "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                      "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + rspBody?.retErrMsg + "；" + rspBody?.retErrCode + "</MESSAGE></HEAD>" +
                            "<BODY />" +
                            "</WU_ROOT>");
                        flag = -1;

                    }
                }
            }
            catch (WebException ex)
            {
                // A network error ends polling immediately.
                xmlBody = XDocument.Parse(
                    "<WU_ROOT>" +
                    "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + r) + "</MESSAGE></HEAD>" +
                    "<BODY />" +
                    "</WU_ROOT>");
            }
            catch (Exception ex)
            {
                xmlBody = XDocument.Parse(
                    "<WU_ROOT>" +
                    "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + r) + "</MESSAGE></HEAD>" +
                    "<BODY />" +
                    "</WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlBody.ToString());

            return xmlDoc;
        }
        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="pay_nd"></param>
        /// <param name="cancel_Id"></param>
        /// <param name="money"></param>
        /// <returns></returns>
        public XmlDocument
            Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument xmlBody = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
            XElement element = new XElement("RETURN_DATA");
            xmlBody.Root.Add(new XElement("BODY", element));
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlBody.ToString());
            return xmlDoc;
        }


        /// <summary>
        /// 建行物理密钥AU011
        /// </summary>
        /// <param name="mchtNo"></param>
        /// <param name="termNo"></param>
        /// <param name="authCode"></param>
        /// <returns></returns>
        public string AU011(string mchtNo, string termNo, string authCode)
        {
            // Without an auth code no request is made, and GetSecretKey then throws because the
            // result is blank.
            if (authCode == null) { return null; }

            // Two 512-byte native buffers receive the new private and public keys. They are freed
            // right after being read, or at once when generation fails.
            IntPtr outPrivKeyPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);//利用非托管静态内存地址outPrivKey，禁止c#回收器对此进行回收
            IntPtr outPubKeyPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);//利用非托管静态内存地址outPubKey，禁止c#回收器对此进行回收
            if (outPrivKeyPtr == IntPtr.Zero || outPubKeyPtr == IntPtr.Zero) { return null; }
            // Each call makes a fresh key pair, so this private key lives only for the length of
            // the method.
            if (CCBMisSdk_PPKeyGen(outPrivKeyPtr, 512, outPubKeyPtr, 512) != 0) //申请空间，成功返回0
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(outPrivKeyPtr);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(outPubKeyPtr);
                return null;
            }
            // The key pair is read as ANSI text up to the first NUL, while AU012 and AU013 read
            // fixed byte lengths.
            string privKey = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(outPrivKeyPtr);//提取公私钥指针对应的字符串
            string pubKey = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(outPubKeyPtr);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(outPrivKeyPtr);//释放内存
            System.Runtime.InteropServices.Marshal.FreeHGlobal(outPubKeyPtr);

            // AU011 sends the auth code and the new public key as plain members, with no encrypted
            // data and no sign.
            JSONBody body = new JSONBody
            {
                txnCode = "AU011",
                apiVer = "1.2.0",
                mchtNo = mchtNo,
                termNo = termNo,
                authCode = authCode,
                publicKey = pubKey,
                timeStamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds()
            };
            string reqBodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            NoPay.Submit.Log("CCBQYFSDK", "======AU011密钥请求报文：" + reqBodyStr);

            // Posted to the same url as the business requests.
            string r = this.httpSendAndRecv(reqBodyStr);
            NoPay.Submit.Log("CCBQYFSDK", "======AU011密钥响应报文：" + r);

            JSONBody rspBody = Newtonsoft.Json.JsonConvert.DeserializeObject<JSONBody>(r);
            // Only a missing body counts as failure here. A non-success retCode still reaches the
            // decrypt step with whatever key field came back.
            if (rspBody == null) return null;
            IntPtr outKeyPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            // The bank's key field is decrypted with the private key made above into a 256-byte
            // buffer. A non-zero result returns null.
            if (CCBMisSdk_KeyDecrypt(rspBody.key, privKey, outKeyPtr, 256) != 0)
                return null;
            // The result has the form sessionKey_validDate, with validDate as yyyyMMdd.
            // GetSecretKey splits it on "_" and accepts exactly two parts.
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(outKeyPtr) + "_" + rspBody.validDate;
        }

        /// <summary>
        /// 建行物理密钥AU012
        /// </summary>
        /// <param name="mchtNo"></param>
        /// <param name="termNo"></param>
        /// <param name="oldKey"></param>
        /// <returns></returns>
        public string AU012(string mchtNo, string termNo, string oldKey)
        {
            // Renewal starts with a fresh key pair, just as AU011 does.
            IntPtr outPrivKeyPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);//利用非托管静态内存地址outPrivKey，禁止c#回收器对此进行回收
            IntPtr outPubKeyPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);//利用非托管静态内存地址outPubKey，禁止c#回收器对此进行回收
            if (outPrivKeyPtr == IntPtr.Zero || outPubKeyPtr == IntPtr.Zero) { return null; }
            if (CCBMisSdk_PPKeyGen(outPrivKeyPtr, 512, outPubKeyPtr, 512) != 0) //申请空间，成功返回0
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(outPrivKeyPtr);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(outPubKeyPtr);
                return null;
            }
            // Fixed read lengths are used: 300 bytes for the private key and 182 for the public
            // key, with trailing NULs trimmed. The signature below is read as 144 bytes.
            string privKey = PtrToStringUTF8(outPrivKeyPtr, 300);
            // The bytes up to 182 are decoded as UTF-8 and trailing NULs are trimmed, so a shorter
            // key pair is read cleanly.
            string pubKey = PtrToStringUTF8(outPubKeyPtr, 182);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(outPrivKeyPtr);//释放内存
            System.Runtime.InteropServices.Marshal.FreeHGlobal(outPubKeyPtr);

            // One timestamp is both signed and sent as timeStamp, so the two must match.
            long time = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds();
            // The old session key followed by the decimal time is signed with the new private key,
            // and the signature travels in the authCode member. Example: old key "K1" at
            // 1700000000000 signs "K11700000000000".
            string txt = oldKey + time.ToString();
            IntPtr signPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            // A signing failure frees the buffer and returns null, which UpSecretKey turns into an
            // exception.
            if (CCBMisSdk_KeySign(txt, privKey, signPtr, 512) != 0)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(signPtr);
                return null;
            }
            string sign = PtrToStringUTF8(signPtr, 144);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(signPtr);

            JSONBody body = new JSONBody
            {
                txnCode = "AU012",
                apiVer = "1.2.0",
                mchtNo = mchtNo,
                termNo = termNo,
                authCode = sign,
                publicKey = pubKey,
                timeStamp = time
            };

            string reqBodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            NoPay.Submit.Log("CCBQYFSDK", "======AU012密钥请求报文：" + reqBodyStr);

            string r = this.httpSendAndRecv(reqBodyStr);
            NoPay.Submit.Log("CCBQYFSDK", "======AU012密钥响应报文：" + r);

            JSONBody rspBody = Newtonsoft.Json.JsonConvert.DeserializeObject<JSONBody>(r);
            if (rspBody == null) return null;
            // retCode 01 throws with the bank's message. It reaches Pay and the other callers
            // through GetSecretKey and ends in their error documents. Other codes go on to
            // decryption.
            if (rspBody?.retCode == "01")
            { throw new Exception(rspBody?.retErrMsg); }
            IntPtr outKeyPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            if (CCBMisSdk_KeyDecrypt(rspBody.key, privKey, outKeyPtr, 256) != 0)
                return null;
            // Only the first 32 bytes of the decrypted key are read, with trailing NULs trimmed.
            return EvroLin.CCBQYFSDK.Submit.PtrToStringUTF8(outKeyPtr, 32) + "_" + rspBody.validDate;
        }
        /// <summary>
        /// 建行物理密钥AU013
        /// </summary>
        /// <param name="mchtNo"></param>
        /// <param name="termNo"></param>
        /// <param name="newKey"></param>
        /// <returns></returns>
        public bool AU013(string mchtNo, string termNo, string newKey)
        {
            // A further key pair is made just for this confirmation and has no link to the pair
            // from AU012.
            IntPtr outPrivKeyPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);//利用非托管静态内存地址outPrivKey，禁止c#回收器对此进行回收
            IntPtr outPubKeyPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);//利用非托管静态内存地址outPubKey，禁止c#回收器对此进行回收
            if (outPrivKeyPtr == IntPtr.Zero || outPubKeyPtr == IntPtr.Zero) { return false; }
            if (CCBMisSdk_PPKeyGen(outPrivKeyPtr, 512, outPubKeyPtr, 512) != 0) //申请空间，成功返回0
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(outPrivKeyPtr);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(outPubKeyPtr);
                return false;
            }
            string privKey = PtrToStringUTF8(outPrivKeyPtr, 300);
            string pubKey = PtrToStringUTF8(outPubKeyPtr, 182);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(outPrivKeyPtr);//释放内存
            System.Runtime.InteropServices.Marshal.FreeHGlobal(outPubKeyPtr);

            long time = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds();
            // The new key from AU012 followed by the decimal time is signed, the same way AU012
            // signs the old key.
            string txt = newKey + time.ToString();
            IntPtr signPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(512);
            if (CCBMisSdk_KeySign(txt, privKey, signPtr, 512) != 0)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(signPtr);
                return false;
            }
            // The signature is read as 142 bytes with trailing NULs trimmed.
            string sign = PtrToStringUTF8(signPtr, 142);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(signPtr);

            JSONBody body = new JSONBody
            {
                txnCode = "AU013",
                apiVer = "1.2.0",
                mchtNo = mchtNo,
                termNo = termNo,
                authCode = sign,
                publicKey = pubKey,
                timeStamp = time
            };
            string reqBodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            NoPay.Submit.Log("CCBQYFSDK", "======AU013密钥请求报文：" + reqBodyStr);

            string r = this.httpSendAndRecv(reqBodyStr);
            NoPay.Submit.Log("CCBQYFSDK", "======AU013密钥响应报文：" + r);

            JSONBody rspBody = Newtonsoft.Json.JsonConvert.DeserializeObject<JSONBody>(r);
            if (rspBody == null) return false;
            // Only retCode 00 counts as confirmed. Any other code returns false and lets
            // UpSecretKey retry.
            return rspBody.retCode.Equals("00");
        }
        /// <summary>
        /// Copies exactly length bytes from unmanaged memory and decodes them as UTF-8, trimming
        /// only trailing NULs. The buffer must hold at least length bytes.
        /// </summary>
        public static string PtrToStringUTF8(System.IntPtr ptr, int length)
        {
            byte[] rs = new byte[length];
            Marshal.Copy(ptr, rs, 0, length);
            return Encoding.UTF8.GetString(rs).TrimEnd('\0');
        }
        /// <summary>
        /// HttpWebRequest
        /// </summary>
        /// <param name="reqBodyStr"></param>
        /// <returns></returns>
        public string httpSendAndRecv(string reqBodyStr)
        {
            long time1 = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds();
            // Each call opens a new request to url.
            HttpWebRequest webReq = HttpWebRequest.CreateHttp(url);
            int timeOut = 20;
            try
            {
                // TimeOut is in seconds, and a missing or non-numeric value keeps 20. Example:
                // "30" gives a timeout of 30000 ms.
                timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            // HttpWebRequest applies this limit to getting the request stream and to GetResponse.
            webReq.Timeout = timeOut * 1000;
            webReq.Method = "POST";
            webReq.ContentType = "application/json; charset=UTF-8";
            // ContentLength is the UTF-8 byte count. Example: "{\"a\":\"支\"}" is 10 characters but
            // 12 bytes. The writer must send exactly that many bytes.
            webReq.ContentLength = Encoding.UTF8.GetByteCount(reqBodyStr);
            // StreamWriter's default UTF-8 writes no byte-order mark, so the bytes written match
            // ContentLength.
            StreamWriter stwrite = new StreamWriter(webReq.GetRequestStream());
            stwrite.Write(reqBodyStr);
            stwrite.Close();
            // GetResponse throws WebException for a timeout or a non-success HTTP status, and the
            // callers catch it. The body is read as UTF-8, StreamReader's default, and trimmed.
            StreamReader strecv = new StreamReader(webReq.GetResponse().GetResponseStream());
            string respBodyStr = strecv.ReadToEnd()?.Trim();
            strecv.Close();

            long time2 = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds();
            return respBodyStr;
        }

        /// <summary>
        /// 获取密钥
        /// </summary>
        /// <param name="mchtNo"></param>
        /// <param name="termNo"></param>
        /// <param name="authCode"></param>
        /// <returns></returns>
        public string GetSecretKey(string mchtNo, string termNo, string authCode)
        {
            try
            {
                // Example: merchant "M1" and terminal "T1" give the cache key "CCBQYFSDK_M1_T1",
                // which also names the file "CCBQYFSDK_M1_T1.txt".
                string key = "CCBQYFSDK_" + mchtNo + "_" + termNo;
                // Redis is read through a helper built with 13, the same argument used for every
                // Redis write in this class.
                string thisSecretjson = new Utility.StackExchangeRedis.CsRedisHelper(13).StringGet(key);
                // The file copy in the application folder is read under the same name, and a
                // missing file gives an empty string.
                string historySecretjson = KeyTxtselect(key);
                string Secretjson = thisSecretjson;
                string getKey;
                // A new key is requested with AU011 only when both copies are blank. Otherwise the
                // copies are reconciled and UpSecretKey decides whether to renew.
                if (string.IsNullOrWhiteSpace(thisSecretjson) && string.IsNullOrWhiteSpace(historySecretjson))
                {
                    //使用AU011新的公私钥对获取密钥
                    string data = AU011(mchtNo, termNo, authCode);
                    // The log records only whether a value came back, never the key itself.
                    EvroLin.NoPay.Submit.Log("CCBQYFSDK", "======AU011新密钥获取" + (string.IsNullOrWhiteSpace(data) ? "失败" : "成功"));
                    string[] Keyarr = data?.Split('_');
                    // The AU011 result must split into exactly a key and a date.
                    if (!string.IsNullOrWhiteSpace(data) && Keyarr != null && Keyarr.Length == 2)
                    {
                        // If the date fails to parse, effectTime stays DateTime.MinValue and the
                        // expiry computed below is negative.
                        DateTime.TryParseExact(
                            Keyarr[1],
                          "yyyyMMdd",
                          CultureInfo.InvariantCulture,
                          DateTimeStyles.None,
                          out DateTime effectTime);

                        // The Redis entry expires three days before the key's date. Example: a
                        // date of 20250110 read on the morning of 20250101 gives an expiry of
                        // about six days.
                        TimeSpan ts = effectTime.AddDays(-3) - DateTime.Now;


                        // Only this first write sets an expiry. The other Redis writes in this
                        // class store the value without one.
                        new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(key, data, ts);
                        // The file copy outlives the Redis entry. On a later call, Redis is blank
                        // and the file's date wins, so its value is copied back to Redis.
                        KeyTxtAdd(data, key, isAdd: true);
                        // A freshly fetched key is returned without passing through UpSecretKey.
                        return Keyarr[0];
                    }
                    else
                        throw new Exception("密钥获取失败！");
                }

                // A value that does not split into exactly two parts gets an empty date. That date
                // parses to DateTime.MinValue, so it loses to any dated copy.
                string thisSecretTime = thisSecretjson?.Split('_').Length == 2 ? thisSecretjson?.Split('_')[1] : "";
                // Split on "_" happens before the length test, so a null value yields an empty
                // date instead of throwing.
                string historySecretTime = historySecretjson?.Split('_').Length == 2 ? historySecretjson?.Split('_')[1] : "";
                DateTime thisSecret = TryParse(thisSecretTime);
                DateTime historySecret = TryParse(historySecretTime);
                // When both dates are equal, nothing is written back and the Redis value is used.
                // A value present only in the file, with an unparsable date, is replaced by
                // nothing here; UpSecretKey then receives the Redis value as it stands.
                if (thisSecret < historySecret)
                {
                    // The file copy is newer, so it replaces the Redis value. Example: Redis holds
                    // a key dated day D and the file one dated D+30; the file's value is used and
                    // written to Redis.
                    Secretjson = historySecretjson;
                    new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(key, Secretjson);
                }
                else if (thisSecret > historySecret)
                {
                    // The Redis copy is newer, or the file is empty, so the file is overwritten
                    // with it.
                    Secretjson = thisSecretjson;
                    KeyTxtAdd(Secretjson, key, isAdd: true);
                }

                // The chosen pair is checked for renewal, and only its key part is returned.
                getKey = UpSecretKey(Secretjson, mchtNo, termNo, key);
                return getKey;
            }
            catch (Exception ex)
            { throw ex; }

        }
        /// <summary>
        /// Returns DateTime.MinValue when SecretDate is null, empty or not exactly yyyyMMdd.
        /// GetSecretKey's comparisons depend on that for missing dates.
        /// </summary>
        public DateTime TryParse(string SecretDate)
        {

            DateTime messageDate;
            DateTime.TryParseExact(
                   SecretDate,
                   "yyyyMMdd",
                   CultureInfo.InvariantCulture,
                   DateTimeStyles.None,
                   out messageDate);
            return messageDate;
        }
        /// <summary>
        /// 密钥
        /// </summary>
        /// <param name="OldSecretKey"></param>
        /// <param name="mchtNo"></param>
        /// <param name="termNo"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string UpSecretKey(string OldSecretKey, string mchtNo, string termNo, string key)
        {
            // Stored values look like sessionKey_yyyyMMdd.
            string[] json = OldSecretKey.Split('_');
            // A value with no "_" or with more than one "_" is rejected. A null value fails
            // already in the Split call before this check.
            if (string.IsNullOrWhiteSpace(OldSecretKey) || (json != null && json.Length != 2))
            {
                throw new Exception("密钥格式错误！");
            }
            DateTime.TryParseExact(
            json[1],
            "yyyyMMdd",
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out DateTime messageDate);
            // The key part is returned unchanged unless renewal is due.
            string result = json[0];
            // An unparsable date becomes DateTime.MinValue, so it always takes the renewal branch.
            if (messageDate.AddDays(-3) <= DateTime.Now)
            {
                // Renewal is due from three days before the stored date. Example: a key dated day
                // D is renewed on any call from midnight of D minus 3 onward. AU012 is signed with
                // the old key part and returns newKey_validDate.
                string data = AU012(mchtNo, termNo, result);
                NoPay.Submit.Log("CCBQYFSDK", "======AU012新密钥获取" + (string.IsNullOrWhiteSpace(data) ? "失败" : "成功"));
                string[] restr = data?.Split('_');
                // The AU012 result must split into exactly two parts.
                if (string.IsNullOrWhiteSpace(data) || (restr != null && restr.Length != 2))
                {
                    throw new Exception("AU012新密钥获取失败！");
                }
                // AU013 is tried up to three times. If all three fail, an exception is thrown and
                // nothing is stored, so the old key stays cached while the bank may already have
                // issued the new one.
                int i = 3;
                // Each try makes a new key pair and a new timestamp inside AU013.
                while (i > 0)
                {
                    // The new key is confirmed through AU013 before anything is stored.
                    bool flag = AU013(mchtNo, termNo, restr[0]);
                    if (flag)
                    {
                        break;
                    }
                    else
                    {
                        i--;
                    }
                } if (i <= 0)
                {
                    throw new Exception("更新密钥失败！");
                }
                // The new pair goes to Redis with no expiry and to the file, so both copies then
                // carry the same date.
                new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(key, data);
                KeyTxtAdd(data, key, isAdd: true);

                result = restr[0];
            }

            return result;

        }

        /// <summary>
        /// Decrypts a response "data" field into a string of at most 2048 bytes. The whole buffer
        /// is copied, decoded as UTF-8, and every NUL is removed, not just the trailing ones.
        /// </summary>
        public string GetRspDataStr(string data, string key)
        {
            // The SDK receives 2048 as the buffer capacity, which bounds the decrypted text.
            IntPtr outDataPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(2048);
            // When decryption returns non-zero, the buffer is freed here and an exception is thrown.
            if (CCBMisSdk_DataDecrypt(data, key, outDataPtr, 2048) != 0)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(outDataPtr);
                throw new Exception("数据解密失败！");
            }
            byte[] byte2048 = new byte[2048];
            Marshal.Copy(outDataPtr, byte2048, 0, 2048);
            string str = Encoding.UTF8.GetString(byte2048);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(outDataPtr);
            return str?.Replace("\0", "");
        }

        /// <summary>
        /// Encrypts the serialized Data with the session key, then signs the decimal timestamp
        /// followed by the cipher. Example: timeStamp 1700000000000 and cipher "AB12" are signed as
        /// "1700000000000AB12". The cipher is read as 2048 bytes with trailing NULs trimmed, and
        /// the sign as its first 64 bytes. Null members are left out of the JSON before it is
        /// encrypted.
        /// </summary>
        public string Sign(long timeStamp, string key, Data data, out string cipher)
        {
            // Null members, such as qrCode in a query, are left out, so each transaction encrypts
            // only the fields it set.
            string dataStr = Newtonsoft.Json.JsonConvert.SerializeObject(data, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            IntPtr outDataPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(2048);
            // When encryption returns non-zero, the buffer is freed here and an exception is thrown.
            if (CCBMisSdk_DataEncrypt(dataStr, key, outDataPtr, 2048) != 0)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(outDataPtr);
                throw new Exception("数据加密失败！");
            }
            cipher = PtrToStringUTF8(outDataPtr, 2048);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(outDataPtr);
            IntPtr outSignPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(128); //sign
            string txt = timeStamp.ToString() + cipher;
            // When signing returns non-zero, the buffer is freed here and an exception is thrown,
            // the same as for the cipher.
            if (CCBMisSdk_DataSign(txt, key, outSignPtr, 128) != 0)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(outSignPtr);
                throw new Exception("数据签名失败！");
            }
            string sign = PtrToStringUTF8(outSignPtr, 64);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(outSignPtr);

            return sign;
        }

        /// <summary>
        /// 密钥存取
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="filePathtext"></param>
        /// <param name="isAdd"></param>
        public void KeyTxtAdd(string Key, string filePathtext, bool isAdd = true)
        {
            try
            {
                // The file lives in the application's base folder, named after the cache key.
                string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePathtext + ".txt");
                lock (fileLock)
                {
                    // A new file is created and written whatever isAdd says, and false only leaves
                    // an existing file untouched. Every call in this class passes true.
                    if (!File.Exists(configPath))
                    {
                        // Create's handle is closed before WriteAllText opens the file again.
                        File.Create(configPath).Close();
                        File.WriteAllText(configPath, Key);
                    }
                    else
                    if (isAdd)
                    { File.WriteAllText(configPath, Key); }
                }
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Returns the file content, or an empty string when the file does not exist.
        /// </summary>
        public string KeyTxtselect(string filePathtext)
        {
            try
            {

                string thisSecretjson = "";
                string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePathtext + ".txt");
                // Reads without taking fileLock.
                if (File.Exists(configPath))
                { thisSecretjson = File.ReadAllText(configPath); }
                return thisSecretjson;
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Maps the bank's transType to a display name. isacronym "0" adds the "建行" prefix, "1"
        /// gives the plain name, "2" always gives "建行支付", and any other value is returned as is.
        /// </summary>
        private string GetPayType(string payType)
        {
            string payName = "";
            // Example: under isacronym "1", transType "3" gives "微信" and "2" gives "支付宝". A null
            // or unknown code maps to "其他".
            switch (payType)
            {
                case "3":
                    payName = "微信";
                    break;
                case "2":
                    payName = "支付宝";
                    break;
                case "4":
                    payName = "龙支付二维码";
                    break;
                case "5":
                    payName = "银联二维码";
                    break;
				  case "6":
                    payName = "数字人民币";
                    break;
                default:
                    payName = "其他";
                    break;
            }
            // The prefix and the "2" mode apply after the mapping, so every transType is treated
            // the same way by them.
            if (isacronym== "0") {
                // The "dcep" value never matches any case above, so it returns "其他" without the
                // prefix.
                if (payType== "dcep") {
                    return payName;
                }
              return  "建行" + payName;
            }
            else if (isacronym == "1") 
                return payName;
            else if (isacronym == "2")
                return "建行支付";


            return isacronym;
        }
    }
}
