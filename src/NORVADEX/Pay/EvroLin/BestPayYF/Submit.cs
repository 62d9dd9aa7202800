/*
 * Connects one store's merchant account to a remote payment gateway over signed JSON HTTP posts.
 * It covers terminal registration, barcode payment, payment query, refund, refund query, cancel
 * and cancel query. The constructor loads merchant settings from an encrypted file and can swap in
 * the merchant number mapped to the store code. Every request method follows the same steps: build
 * a string dictionary, sign its sorted key=value text with RSA-SHA256 from a PKCS#12 certificate,
 * add that signature as "sign", post the JSON, and turn the reply into a WU_ROOT XmlDocument. Pay
 * registers the terminal first, through a Redis cache in database 13. It also stores the trade
 * date that Inquire and Refund later read. Replies still in WAITFORPAY are passed to a query
 * method that polls every two seconds, up to LMPollingTimes times (45 by default).
 */
using LitJson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.BestPayYF.Model;

namespace NORVADEX.Pay.EvroLin.BestPayYF
{
    /// <summary>
    /// Each instance is bound to one store's configuration when it is built. terminalCode is the
    /// only field changed after construction, and only Pay changes it.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Used as merchant code, institution code, signing merchant number and terminal code in
        /// every request, and as the suffix of the terminal-registration cache key.
        /// </summary>
        private string merchantNo { get; set; }
        /// <summary>
        /// Base address of the gateway. Endpoint paths that begin with "/" are appended to it
        /// directly, so the value is used exactly as configured.
        /// </summary>
        private string url { get; set; }
        /// <summary>
        /// Only a file name. Sign resolves it under the "cert" folder of the running web
        /// application's physical path.
        /// </summary>
        private string privateKeyPath { get; set; }

        /// <summary>
        /// Password used to open the PKCS#12 certificate named by privateKeyPath.
        /// </summary>
        private string p12Key { get; set; }

        /// <summary>
        /// Set by Pay from CollectInformation's result, which on its success paths is always
        /// merchantNo.
        /// </summary>
        private string terminalCode { get; set; }
        /// <summary>
        /// Starts as "1", but the constructor replaces it with "0" whenever the config file
        /// decrypts and has no non-empty isacronym element. GetPayType reads it to choose the label
        /// style.
        /// </summary>
        private string isacronym { get; set; } = "1";
        /// <summary>
        /// Holds every store-to-merchant mapping from the config. The constructor assigns it but
        /// works from its own local copy.
        /// </summary>
        private List<CodeRelation> CodeRelationList { get; set; }
        /// <summary>
        /// recorgan is the store code looked up in the CodeRelation mapping, and filename is the
        /// encrypted settings file. If decryption returns null, every setting stays null except
        /// isacronym, and later requests will be built from nulls.
        /// </summary>
        public Submit(string recorgan, string filename)
        {
            XElement BestPayYF_PARAMETER = null;

            try
            {
                // Passes this machine's MAC address as the decryption key, so the result depends
                // on the machine the code runs on.
                BestPayYF_PARAMETER = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (BestPayYF_PARAMETER != null)
                {
                    // A missing or blank element gives "0", not the property's default "1". For
                    // example, a file without isacronym produces full-name labels in GetPayType.
                    isacronym = BestPayYF_PARAMETER.Element("isacronym") == null || string.IsNullOrEmpty(BestPayYF_PARAMETER.Element("isacronym").Value) ? "0" : BestPayYF_PARAMETER.Element("isacronym").Value.Trim();

                    // merchantNo and url are optional here thanks to "?.": a missing element
                    // leaves null rather than throwing.
                    merchantNo = BestPayYF_PARAMETER.Element("merchantNo")?.Value;
                    url = BestPayYF_PARAMETER.Element("url")?.Value;
                    // p12Key and privateKeyPath are required. A missing element throws
                    // NullReferenceException, which the catch below rewraps as a configuration
                    // error.
                    p12Key = BestPayYF_PARAMETER.Element("p12Key").Value.Trim();
                    privateKeyPath = BestPayYF_PARAMETER.Element("privateKeyPath").Value.Trim();
                    
                    // The CodeRelation element carries a JSON array of store mappings,
                    // deserialized with Newtonsoft into CodeRelation objects.
                    string json = BestPayYF_PARAMETER.Element("CodeRelation")?.Value.Trim();
                    
                    if (!string.IsNullOrEmpty(json))
                    {                        
                        var codejson = JsonConvert.DeserializeObject<List<CodeRelation>>(json);
                        CodeRelationList = codejson;
                        // If several entries share the same Code, the first one in the array wins.
                        var code = codejson.FirstOrDefault(x => x.Code == recorgan);
                        if (code == null)
                        {
                            // Thrown inside the try, so the catch wraps it again and the final
                            // message holds both prefixes.
                            throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }
                        // Overrides the merchant number read from the file whenever a mapping list
                        // is present. The file's merchantNo only applies when CodeRelation is
                        // absent or empty.
                        merchantNo = code.merchantNo;
                    }

                }
            }
            catch (Exception ex)
            {
                // Carries over only the messages of the caught exception and of its inner
                // exception. The new exception has no inner exception attached.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Returns the terminal code to use for payments, which is always merchantNo on success. A
        /// cached value skips the gateway. Otherwise the terminal is reported, and the result is
        /// accepted either straight away (bankResultCode SUCCESS) or after one follow-up query two
        /// seconds later (REPORT_ING). Any other outcome throws, and Pay turns that into an
        /// internal-error document.
        /// </summary>
        public string CollectInformation(string order_id)
        {
            // The key depends only on the merchant, so one successful registration covers every
            // later order for that merchant. No expiry is set here.
            var cacheKey = "BestPayYF_" + merchantNo;
            // Database 13 also holds the per-order trade dates written by Pay.
            var csRedis = new Utility.StackExchangeRedis.CsRedisHelper(13);
            var cachedTerminalCode = csRedis.StringGet(cacheKey);
            if (!string.IsNullOrWhiteSpace(cachedTerminalCode))
            {
                return cachedTerminalCode;
            }

            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("agreeId", "AGREE_ID_PLACEHOLDER"); // 25 字节	 翼支付分配的数字证书使用方标识
            param.Add("signType", "S002");//签名方式
            param.Add("signMerchantNo",merchantNo);//商户编号
            param.Add("outTradeNo", order_id); //32字节  商户交易流水号  由商户系统生成并保证唯一
            param.Add("merchantCode", merchantNo); //32字节  翼支付商户号
            // The merchant number doubles as the terminal code; the same value is later cached and
            // sent as terminalCode in payments.
            param.Add("terminalCode", merchantNo); //32 字节  翼支付商户平台终端设备编码/
            param.Add("terminalFirmName", "终端设备"); //30字节  终端厂商标识 如Topsee \ NEWLAND
            // Local machine time in the 19-character format noted beside it, e.g. "2024-03-05
            // 14:07:09".
            param.Add("terminalPutDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); //19字节  终端进件日期 yyyy-MM-dd HH:mm:ss
            param.Add("terminalType", "11"); //数值 1 固定值 “11”(终端设备厂商确认的终端型号)，数值与含义对应见终端设备类型定义
            param.Add("terminalModelNo", "终端设备"); //30字节  翼支付先确定哪些厂商允许入网，终端设备标识生成规则为：终端厂商编号（终端厂商的英文名称）
            param.Add("terminalSourceChannel", "EXTERNAL"); //枚举值  EXTERNAL
            param.Add("gpsFlag", "02"); //数值1  01- GPS 数据,02-基站数据
            param.Add("terminalPutAddress", "四川省-成都市-武侯区"); //128 字节 终端进件地址

            // The signature covers every parameter except "sign", because sign is added only after
            // signing. Adding any field after this line would leave it unsigned.
            string param_src = getParamSrc(param);
            // Sign returns an empty string on any failure, and the request is still sent with that
            // empty signature.
            string trans_sign = Sign(param_src, privateKeyPath, p12Key);
            param.Add("sign", trans_sign);//多字节  

            string param_json = JsonConvert.SerializeObject(param);
            NoPay.Submit.Log("BestPayYF", order_id + "======终端信息收集请求报文：" + param_json);
            string response = HttpHelper.PostMoths(url + "/o2o/terminalPlatform/services/collectInformation", param_json);
            NoPay.Submit.Log("BestPayYF", order_id + "======终端信息收集响应报文：" + response);

            // The response is read without null checks, so a body that deserializes to null fails
            // on the next line and reaches the caller as an exception.
            CollectInformation CollectInformation = JsonConvert.DeserializeObject<CollectInformation>(response);

            // REPORT_ING means the report was accepted but the bank result is still pending, so a
            // separate result query is needed.
            if (CollectInformation.success &&
                CollectInformation.result?.result == "COLLECT_SUCCESS" &&
                CollectInformation.result?.bankResultCode == "REPORT_ING")
            {
                // Only one wait-and-query happens. If the report is still pending after two
                // seconds, the method throws instead of polling.
                Thread.Sleep(2000);

                // The query repeats the identifying fields of the report and adds traceNo, which
                // is also set to the order id. It is signed in the same way.
                Dictionary<string, string> reportQueryParam = new Dictionary<string, string>();
                reportQueryParam.Add("agreeId", "AGREE_ID_PLACEHOLDER"); // 25 字节	 翼支付分配的数字证书使用方标识
                reportQueryParam.Add("signType", "S002");//签名方式
                reportQueryParam.Add("signMerchantNo", merchantNo);//商户编号
                reportQueryParam.Add("outTradeNo", order_id); //32字节  商户交易流水号  由商户系统生成并保证唯一
                reportQueryParam.Add("merchantCode", merchantNo); //32字节  翼支付商户号
                reportQueryParam.Add("terminalCode", merchantNo); //32 字节  翼支付商户平台终端设备编码
                reportQueryParam.Add("traceNo", order_id); //32字节  数字证书流水号，非必填字段，可以固定的值进行填充
                param_src = getParamSrc(reportQueryParam);
                trans_sign = Sign(param_src, privateKeyPath, p12Key);
                reportQueryParam.Add("sign", trans_sign);//多字节  
                param_json = JsonConvert.SerializeObject(reportQueryParam);

                NoPay.Submit.Log("BestPayYF", order_id + "======终端信息结果查询请求报文：" + param_json);
                response = HttpHelper.PostMoths(url + "/o2o/terminalPlatform/services/queryTerminalBankReportResult", param_json);
                NoPay.Submit.Log("BestPayYF", order_id + "======终端信息结果查询响应报文：" + response);

                var QueryTerminalBankReportResult = JsonConvert.DeserializeObject<QueryTerminalBankReportResult>(response);

                // Only a confirmed bank result is cached, so failed or pending registrations are
                // retried on the next payment.
                if (QueryTerminalBankReportResult.success && QueryTerminalBankReportResult.result?.bankResultCode == "SUCCESS")
                {
                    csRedis.StringSet(cacheKey, merchantNo);
                    return merchantNo;
                }


                // The message joins the collect step's errorMsg with the query's bankResultDesc;
                // either part may be empty.
                throw new Exception("终端信息收集失败："+ CollectInformation.errorMsg + "_" + QueryTerminalBankReportResult.result?.bankResultDesc + "！");

            }
            else
            {
                // Immediate success path: the gateway finished the bank report within the collect
                // call itself.
                if (CollectInformation.success && CollectInformation.result?.result == "COLLECT_SUCCESS" && CollectInformation.result?.bankResultCode == "SUCCESS")
                {
                    csRedis.StringSet(cacheKey, merchantNo);
                    return merchantNo;
                }
                else
                {
                    // Reached when success is false, when result is missing, or when the collect
                    // result is anything other than COLLECT_SUCCESS with REPORT_ING or SUCCESS.
                    throw new Exception("终端信息收集失败：" + CollectInformation.errorMsg + "！");
                }
            }

        }

        /// <summary>
        /// Charges the scanned customer code (auth_code) for money. SUCCESS is mapped into
        /// RETURN_DATA. WAITFORPAY and network errors are passed to Inquire in polling mode. Other
        /// failures become a HEAD-only document with a MESSAGE. Terminal registration happens
        /// before any payment request, so a registration failure means no charge is attempted.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement retData = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", retData));

            // Declared outside the try so the catch blocks can append the raw gateway reply to
            // their error text.
            string RespDataStr = "";

            #region 6.4
            try
            {
                // Must run first because its result fills the terminalCode parameter. Exceptions
                // thrown here land in the generic catch below.
                terminalCode = this.CollectInformation(order_id);


                // Records the first attempt time for this order only once, so a retried order
                // keeps its original date. Inquire sends this value as tradeDate and Refund sends
                // it as originalTradeDate.
                if (string.IsNullOrWhiteSpace(new Utility.StackExchangeRedis.CsRedisHelper(13).StringGet(order_id + "_BestPayYF")))
                {
                    new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(order_id + "_BestPayYF", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }

                Dictionary<string, string> param = new Dictionary<string, string>();

                param.Add("institutionCode", merchantNo); //机构号
                param.Add("merchantNo", merchantNo); //翼支付分配给交易商户的在线交易商户编码
                param.Add("outTradeNo", order_id); //商户交易流水号
                // Sent as the plain integer text with no formatting, e.g. 1250 becomes "1250".
                param.Add("tradeAmt", money.ToString()); //交易金额
                // The customer's payment code is sent as mediumNo. A null value makes getParamSrc
                // throw while building the signature text.
                param.Add("mediumNo", auth_code);
                param.Add("subject", "支付"); //商品名称
                param.Add("timeOut", "60");
                param.Add("requestDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // rec_organ fills operator, storeCode and storeName alike.
                param.Add("operator", rec_organ);  //操作员
                param.Add("storeCode", rec_organ);  //门店号
                param.Add("storeName", rec_organ);  //门店名称
                param.Add("goodsInfo", "");
                param.Add("terminalCode", terminalCode);
                param.Add("version", "1.0.8"); //版本号
                param.Add("signType", "S002"); //签名方式

                // Dictionary.Add throws on a repeated key, so each parameter name may appear only
                // once.
                string param_src = getParamSrc(param);
                string trans_sign = Sign(param_src, privateKeyPath, p12Key);
                param.Add("sign", trans_sign);//多字节    

                string param_json = JsonConvert.SerializeObject(param);
                NoPay.Submit.Log("BestPayYF", order_id + "======支付请求报文：" + param_json);
                RespDataStr = HttpHelper.PostMoths(url + "/aggregate/aggregatepay/offline/b2c/pay", param_json);
                NoPay.Submit.Log("BestPayYF", order_id + "======支付响应报文：" + RespDataStr);

                var TradeCreate = JsonConvert.DeserializeObject<TradeCreate>(RespDataStr);
                // Both the envelope success flag and tradeStatus SUCCESS are required; the "?."
                // chain lets a null or partial reply fall to the failure branch.
                if (TradeCreate?.success == true && TradeCreate?.result?.tradeStatus == "SUCCESS")
                {
                    // A fresh document replaces the default one, so only this RETURN_DATA content
                    // is returned.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    retData = new XElement("RETURN_DATA");
                    doc.Root.Add(new XElement("BODY", retData));

                    retData.Add(new XElement("return_code", "SUCCESS"));
                    retData.Add(new XElement("return_msg", ""));
                    retData.Add(new XElement("order_id", order_id));
                    retData.Add(new XElement("pay_detail", "")); //支付详情
                    retData.Add(new XElement("pay_nd", TradeCreate?.result?.tradeNo));
                    retData.Add(new XElement("money_type", "CNY"));
                    // The amount comes from the gateway's reply, not from the money argument.
                    retData.Add(new XElement("money", TradeCreate?.result?.tradeAmt.ToString()));
                    retData.Add(new XElement("pay_info", "翼支付_支付"));
                    // Converts the gateway's tradeType code into a display label according to
                    // isacronym.
                    retData.Add(new XElement("payment", GetPayType(TradeCreate?.result?.tradeType)));
                }
                else if (TradeCreate?.success == true && TradeCreate?.result?.tradeStatus == "WAITFORPAY")
                {
                    //处理中
                    return Inquire(order_id, "", auth_type, "", true);
                }
                else
                {
                    // Failure details are concatenated straight into the XML text. A message
                    // containing '<' or '&' makes Parse throw, and the catch below then reports it
                    // as an internal error with the text escaped.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + TradeCreate?.errorMsg + "_" + TradeCreate?.result?.tradeResultDesc + "；" + TradeCreate?.errorCode + "_" + TradeCreate?.result?.tradeResultCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException Wex)
            {
                // Logged under a different log name from the rest of this class.
                NoPay.Submit.Log("BestPayYFRSA_Echase", order_id + "======客户端网络异常：" + Wex.Message + Wex.InnerException?.Message);
                QueryRecord qr = new QueryRecord();
                // A transport failure leaves the payment outcome unknown, so the order is queried
                // in polling mode instead of being reported as failed.
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                // Escape converts characters such as '<' and '&' into entities, so any exception
                // text and raw reply can be placed inside MESSAGE.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + RespDataStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            #endregion

            // The XDocument is converted to XmlDocument by serializing it to text and loading it
            // again.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml;
        }

        /// <summary>
        /// Looks up a payment by order_id. With isFor false it sends exactly one query; with isFor
        /// true it keeps polling while the gateway reports WAITFORPAY, for up to LMPollingTimes
        /// attempts. The other string parameters are not read.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement retData = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", retData));

            string RespDataStr = "";

            try
            {
                // Reads the trade date Pay stored for this order in database 13.
                string tradeDate = new Utility.StackExchangeRedis.CsRedisHelper(13).StringGet(order_id + "_BestPayYF");
                if (string.IsNullOrWhiteSpace(tradeDate))
                {
                    // Fallback when the order has no stored date: today at midnight, e.g.
                    // "2024-03-05 00:00:00".
                    tradeDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                }
                int times = 1;
                if (isFor)
                {
                    string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // A non-numeric setting throws FormatException and ends in the internal-error
                    // document. A value of 0 or less skips the loop and returns the empty default
                    // RETURN_DATA document. With the default 45, polling can last about 90 seconds
                    // plus request time.
                    times = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }

                while (times > 0)
                {
                    Dictionary<string, string> param = new Dictionary<string, string>();


                    param.Add("merchantNo", merchantNo); // 商户编号
                    param.Add("institutionCode", merchantNo); // 机构号
                    param.Add("tradeDate", tradeDate); // 交易时分秒
                    param.Add("outTradeNo", order_id); // 商户交易流水号 多字节
                    param.Add("signMerchantNo", merchantNo); // 签名商户号 多字节
                    param.Add("agreeId", "AGREE_ID_PLACEHOLDER"); // 数字证书流水号，免密免签固定值（必须大于 16 位）
                    param.Add("signType", "S002"); // 签名类型(b2m 报文规约公共(暂时先强制 RSA))

                    string param_src = getParamSrc(param);
                    string trans_sign = Sign(param_src, privateKeyPath, p12Key);
                    param.Add("sign", trans_sign); // 多字节    

                    string param_json = JsonConvert.SerializeObject(param);

                    NoPay.Submit.Log("BestPayYF", order_id + "======查询请求报文：" + param_json);
                    RespDataStr = HttpHelper.PostMoths(url + "/aggregate/aggregatepay/tradeQuery", param_json);
                    NoPay.Submit.Log("BestPayYF", order_id + "======查询响应报文：" + RespDataStr);

                    var OrderQuery = JsonConvert.DeserializeObject<OrderQuery>(RespDataStr);
                    // Refunded, refunding and revoked orders are reported as SUCCESS as well,
                    // because each of them was paid at some point.
                    if (OrderQuery?.success == true && (OrderQuery?.result?.tradeStatus == "SUCCESS" ||
                        OrderQuery?.result?.tradeStatus == "REFUNDED" || OrderQuery?.result?.tradeStatus == "REFUNDING" || OrderQuery?.result?.tradeStatus == "REVOKED"))
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        retData = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", retData));

                        retData.Add(new XElement("return_code", "SUCCESS"));
                        retData.Add(new XElement("return_msg", ""));
                        retData.Add(new XElement("order_id", order_id));
                        retData.Add(new XElement("pay_detail", "")); //支付详情
                        retData.Add(new XElement("pay_nd", OrderQuery?.result?.tradeNo));
                        retData.Add(new XElement("money_type", "CNY"));
                        retData.Add(new XElement("money", OrderQuery?.result?.tradeAmt.ToString()));
                        retData.Add(new XElement("pay_info", "翼支付_查询"));
                        retData.Add(new XElement("payment", GetPayType(OrderQuery?.result?.tradeType)));
                        break;
                    }
                    else if (OrderQuery?.success == true && OrderQuery?.result?.tradeStatus == "WAITFORPAY")
                    {
                        // Each pending reply uses up one attempt and stores a failure document. If
                        // the attempts run out, that last pending-state document is what gets
                        // returned.
                        times--;
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + OrderQuery?.errorMsg + "_" + OrderQuery?.result?.tradeResultDesc + "；" + OrderQuery?.errorCode + "_" + OrderQuery?.result?.tradeResultCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        // Any status other than success or pending ends polling at once with a
                        // failure document.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + OrderQuery?.errorMsg + "_" + OrderQuery?.result?.tradeResultDesc + "；" + OrderQuery?.errorCode + "_" + OrderQuery?.result?.tradeResultCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        break;
                    }
                }
            }
            catch (WebException Wex)
            {
                // A network error during any attempt stops the polling; later attempts are not
                // made.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(Wex.Message + Wex.InnerException?.Message + RespDataStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + RespDataStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml;
        }

        /// <summary>
        /// Polls the refund identified by refund_id until it succeeds, fails or the attempts run
        /// out. It always polls, unlike Inquire, and the other string parameters are not read.
        /// </summary>
        public XmlDocument RefundInquire(string refund_id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement retData = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", retData));

            string RespDataStr = "";

            try
            {
                // The refund's date, today, is sent as refundDate.
                string refundDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                // Uses the same LMPollingTimes setting and 45 default as Inquire. A value of 0 or
                // less returns the empty default document.
                int times = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                while (times > 0)
                {
                    Dictionary<string, string> param = new Dictionary<string, string>();

                    param.Add("outRefundNo", refund_id);
                    param.Add("merchantNo", merchantNo);
                    param.Add("institutionCode", merchantNo);
                    param.Add("refundDate", refundDate);
                    param.Add("signMerchantNo", merchantNo);//商户编号
                    param.Add("agreeId", "AGREE_ID_PLACEHOLDER"); // 25 字节	 翼支付分配的数字证书使用方标识
                    param.Add("signType", "S002");

                    string param_src = getParamSrc(param);
                    string trans_sign = Sign(param_src, privateKeyPath, p12Key);
                    param.Add("sign", trans_sign);

                    string param_json = JsonConvert.SerializeObject(param);

                    NoPay.Submit.Log("BestPayYF", refund_id + "======查询请求报文：" + param_json);
                    // Each request is rebuilt and signed again inside the loop, in the same order
                    // as in the other methods.
                    RespDataStr = HttpHelper.PostMoths(url + "/aggregate/aggregatepay/refundQuer", param_json);
                    NoPay.Submit.Log("BestPayYF", refund_id + "======查询响应报文：" + RespDataStr);

                    var RefundQuery = JsonConvert.DeserializeObject<RefundQuery>(RespDataStr);

                    if (RefundQuery?.success == true && RefundQuery?.result?.tradeStatus == "SUCCESS")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        retData = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", retData));

                        retData.Add(new XElement("return_code", "SUCCESS"));
                        retData.Add(new XElement("return_msg", ""));
                        // For refund queries, the order_id element carries the refund id, not the
                        // original order id.
                        retData.Add(new XElement("order_id", refund_id));
                        retData.Add(new XElement("pay_detail", "")); //支付详情
                        retData.Add(new XElement("pay_nd", RefundQuery?.result?.tradeNo)); 
                        retData.Add(new XElement("money_type", "CNY"));
                        // The amount reported is the refunded amount from the reply.
                        retData.Add(new XElement("money", RefundQuery?.result?.refundAmt.ToString()));
                        retData.Add(new XElement("pay_info", "翼支付退款_查询"));
                        retData.Add(new XElement("payment", GetPayType(RefundQuery?.result?.tradeType)));
                        break;
                    }
                    else if (RefundQuery?.success == true && RefundQuery?.result?.tradeStatus == "WAITFORPAY")
                    {
                        times--;
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>退款查询失败:" + RefundQuery?.errorMsg + "_" + RefundQuery?.result?.tradeResultDesc + "；" + RefundQuery?.errorCode + "_" + RefundQuery?.result?.tradeResultCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>退款查询失败:" + RefundQuery?.errorMsg + "_" + RefundQuery?.result?.tradeResultDesc + "；" + RefundQuery?.errorCode + "_" + RefundQuery?.result?.tradeResultCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        break;
                    }
                }
            }
            catch (WebException Wex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(Wex.Message + Wex.InnerException?.Message + RespDataStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + RespDataStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml;
        }

        /// <summary>
        /// Refunds refund_fee from order_id under the refund number refund_id. A SUCCESS reply is
        /// mapped directly, a WAITFORPAY reply goes to RefundInquire, and any other reply becomes a
        /// failure document.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement retData = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", retData));

            string RespDataStr = "";

            try
            {
                // When the shared refund cache returns true for this refund, the request is not
                // sent again; its status is queried instead.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    return RefundInquire(refund_id, order_id, auth_type, "");  //已经存在   则拿交易 做查询
                }

                // Gets the original trade date that Pay stored. If the key is missing, today's
                // midnight is sent instead, for example for an order paid on an earlier day whose
                // key is gone.
                string tradeDate = new Utility.StackExchangeRedis.CsRedisHelper(13).StringGet(order_id + "_BestPayYF");
                if (string.IsNullOrWhiteSpace(tradeDate))
                {
                    tradeDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                }

                Dictionary<string, string> param = new Dictionary<string, string>();

                param.Add("merchantNo", merchantNo);
                param.Add("institutionCode", merchantNo);
                param.Add("outTradeNo", order_id);
                param.Add("outRequestNo", refund_id);
                // Only refund_fee is sent as the refund amount, as plain integer text.
                param.Add("refundAmt", refund_fee.ToString());
                param.Add("requestDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                param.Add("originalTradeDate", tradeDate);
                param.Add("refundCause", "退款");
                param.Add("signType", "S002");

                string param_src = getParamSrc(param);
                string trans_sign = Sign(param_src, privateKeyPath, p12Key);
                param.Add("sign", trans_sign);

                string param_json = JsonConvert.SerializeObject(param);
                NoPay.Submit.Log("BestPayYF", order_id + "======退款请求报文：" + param_json);
                RespDataStr = HttpHelper.PostMoths(url + "/o2o/aggregatePay/services/offlineRefund", param_json);
                NoPay.Submit.Log("BestPayYF", order_id + "======退款响应报文：" + RespDataStr);

                var Refund = JsonConvert.DeserializeObject<Refund>(RespDataStr);
                if (Refund?.success == true && Refund?.result?.tradeStatus == "SUCCESS")
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    retData = new XElement("RETURN_DATA");
                    doc.Root.Add(new XElement("BODY", retData));

                    retData.Add(new XElement("return_code", "SUCCESS"));
                    retData.Add(new XElement("return_msg", ""));
                    // Unlike RefundInquire, this success document reports the original order id.
                    retData.Add(new XElement("order_id", order_id));
                    retData.Add(new XElement("pay_detail", "")); //支付详情
                    retData.Add(new XElement("pay_nd", Refund?.result?.tradeNo)); //翼支付流水号   
                    retData.Add(new XElement("money_type", "CNY"));
                    retData.Add(new XElement("money", Refund?.result?.refundAmt.ToString()));
                    retData.Add(new XElement("pay_info", "翼支付_退款"));
                    retData.Add(new XElement("payment", GetPayType(Refund?.result?.tradeType)));
                }
                else if (Refund?.success == true && Refund?.result?.tradeStatus == "WAITFORPAY")
                {
                    // A pending refund is passed to RefundInquire, which polls by refund_id.
                    return RefundInquire(refund_id, order_id, auth_type, "");
                }
                else
                {

                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款交易</TITLE><MESSAGE>退款失败:" + Refund?.errorMsg + "_" + Refund?.result?.tradeResultDesc + "；" + Refund?.errorCode + "_" + Refund?.result?.tradeResultCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }

            }
            catch (WebException Wex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(Wex.Message + Wex.InnerException?.Message + RespDataStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + RespDataStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml;
        }

        /// <summary>
        /// Reverses the payment for order_id, identifying the cancel request by cancel_Id. A
        /// SUCCESS reply is mapped, a WAITFORPAY reply goes to CancelInquire, and any other reply
        /// becomes a failure document.
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement retData = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", retData));

            string RespDataStr = "";
            try
            {
                Dictionary<string, string> param = new Dictionary<string, string>();

                param.Add("agreeId", "AGREE_ID_PLACEHOLDER"); // 25 字节	 翼支付分配的数字证书使用方标识
                param.Add("signType", "S002");//签名方式
                param.Add("signMerchantNo", merchantNo);//商户编号
                param.Add("institutionCode", merchantNo); //机构号
                param.Add("merchantNo", merchantNo); //翼支付分配给交易商户的在线交易商户编码
                param.Add("outTradeNo", order_id); //商户交易流水号
                // cancel_Id is sent as requestOrderNo; CancelInquire later looks the cancel up by
                // the same value.
                param.Add("requestOrderNo", cancel_Id); //原交易号
                param.Add("requestDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                param.Add("operator", rec_organ);  //操作员

                string param_src = getParamSrc(param);
                string trans_sign = Sign(param_src, privateKeyPath, p12Key);
                param.Add("sign", trans_sign);//多字节 

                string param_json = JsonConvert.SerializeObject(param);

                NoPay.Submit.Log("BestPayYF", order_id + "======撤销请求报文：" + param_json);
                RespDataStr = HttpHelper.PostMoths(url + "/o2o/aggregatePay/app/offlineCancel", param_json);
                NoPay.Submit.Log("BestPayYF", order_id + "======撤销响应报文：" + RespDataStr);

                var Cancel = JsonConvert.DeserializeObject<Cancel>(RespDataStr);
                if (Cancel?.success == true && Cancel?.result?.tradeStatus == "SUCCESS")
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    retData = new XElement("RETURN_DATA");
                    doc.Root.Add(new XElement("BODY", retData));

                    retData.Add(new XElement("return_code", "SUCCESS"));
                    retData.Add(new XElement("return_msg", ""));
                    retData.Add(new XElement("order_id", order_id));
                    retData.Add(new XElement("pay_detail", "")); //支付详情
                    retData.Add(new XElement("pay_nd", Cancel?.result?.tradeNo)); //翼支付流水号   retOrder.rec_id->bankOrderNo     商户可以不用保存
                    retData.Add(new XElement("money_type", "CNY"));
                    // Reports the original trade amount from the reply, not the money argument.
                    retData.Add(new XElement("money", Cancel?.result?.originTradeAmt.ToString()));
                    retData.Add(new XElement("pay_info", "翼支付_撤销"));
                    // Uses a fixed label instead of GetPayType, so isacronym has no effect on
                    // cancel results.
                    retData.Add(new XElement("payment", "翼支付"));
                }
                else if (Cancel?.success == true && Cancel?.result?.tradeStatus == "WAITFORPAY")
                {
                    // Only cancel_Id is used by the query; the other three arguments are passed
                    // empty.
                    return CancelInquire(cancel_Id, "", "", "");
                }
                else
                {

                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销交易</TITLE><MESSAGE>撤销失败:" + Cancel?.errorMsg + "_" + Cancel?.result?.tradeResultDesc + "；" + Cancel?.errorCode + "_" + Cancel?.result?.tradeResultCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // This method has only one catch, so network errors also produce the cancel
                // internal-error document.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + RespDataStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml;
        }

        /// <summary>
        /// Polls the cancel identified by cancel_Id, using the same LMPollingTimes attempt count
        /// and two-second wait as the other query methods.
        /// </summary>
        public XmlDocument CancelInquire(string cancel_Id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement retData = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", retData));

            string RespDataStr = "";
            try
            {
                string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                // A value of 0 or less skips the loop and returns the empty default RETURN_DATA
                // document.
                int times = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);

                while (times > 0)
                {
                    Dictionary<string, string> param = new Dictionary<string, string>();


                    param.Add("signType", "S002");//签名方式
                    param.Add("signMerchantNo", merchantNo);//商户编号
                    param.Add("institutionCode", merchantNo); //机构号
                    param.Add("merchantNo", merchantNo); //翼支付分配给交易商户的在线交易商户编码
                    // This query signs only five fields and sends no agreeId or date.
                    param.Add("outRefundNo", cancel_Id); //商户交易流水号

                    string param_src = getParamSrc(param);
                    string trans_sign = Sign(param_src, privateKeyPath, p12Key);
                    param.Add("sign", trans_sign);//多字节 


                    string param_json = JsonConvert.SerializeObject(param);
                    NoPay.Submit.Log("BestPayYF", cancel_Id + "======撤销查询请求报文：" + param_json);
                    RespDataStr = HttpHelper.PostMoths(url + "/o2o/aggregatePay/app/offlineCancelQuery", param_json);
                    NoPay.Submit.Log("BestPayYF", cancel_Id + "======撤销查询响应报文：" + RespDataStr);

                    var CancelQuery = JsonConvert.DeserializeObject<CancelQuery>(RespDataStr);

                    if (CancelQuery?.success == true && CancelQuery?.result?.tradeStatus == "SUCCESS")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        retData = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", retData));

                        retData.Add(new XElement("return_code", "SUCCESS"));
                        retData.Add(new XElement("return_msg", ""));
                        retData.Add(new XElement("order_id", cancel_Id));
                        retData.Add(new XElement("pay_detail", ""));
                        retData.Add(new XElement("pay_nd", CancelQuery?.result?.tradeNo));
                        retData.Add(new XElement("money_type", "CNY"));
                        // The money element is left empty because no amount is read from the
                        // cancel query reply.
                        retData.Add(new XElement("money", ""));
                        retData.Add(new XElement("pay_info", "翼支付撤销_查询"));
                        retData.Add(new XElement("payment", "翼支付"));
                        break;
                    }
                    else if (CancelQuery?.success == true && CancelQuery?.result?.tradeStatus == "WAITFORPAY")
                    {
                        // A pending reply uses up one attempt; if attempts run out, this failure
                        // document is the one returned.
                        times--;
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销查询</TITLE><MESSAGE>撤销查询失败:" + CancelQuery?.errorMsg + "_" + CancelQuery?.result?.tradeResultDesc + "；" + CancelQuery?.errorCode + "_" + CancelQuery?.result?.tradeResultCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>退款查询失败:" + CancelQuery?.errorMsg + "_" + CancelQuery?.result?.tradeResultDesc + "；" + CancelQuery?.errorCode + "_" + CancelQuery?.result?.tradeResultCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // Setting the counter to -1 fails the loop condition, so this ends polling
                        // just as break would.
                        times = -1;
                    }
                }



            }
            catch (WebException Wex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(Wex.Message + Wex.InnerException?.Message + RespDataStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + RespDataStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml;
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC. Convert.ToInt64 rounds the fractional seconds
        /// to the nearest integer, so 1.6 s gives 2.
        /// </summary>
        public string GetTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }

        /// <summary>
        /// Builds the text to be signed. Keys are sorted ascending and joined as key=value pairs
        /// separated by "&amp;", with no URL encoding. For example, {signType=S002, outTradeNo=A1}
        /// becomes "outTradeNo=A1&amp;signType=S002". Empty values stay as "key=". A null value
        /// throws, and an empty dictionary throws from Substring because the length would be -1.
        /// </summary>
        public static String getParamSrc(Dictionary<string, string> paramsMap)
        {
            // The order uses LINQ OrderBy with the default string comparer. Every caller relies on
            // this ordering to produce the same text the signature is checked against.
            var vDic = from objDic in paramsMap orderby objDic.Key ascending select objDic;
            StringBuilder stringBuilder = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in vDic)
            {
                string key = kvp.Key;
                string value = kvp.Value.ToString();
                stringBuilder.Append(key + "=" + value + "&");
            }
            // Drops the trailing "&" left by the last pair.
            return stringBuilder.ToString().Substring(0, stringBuilder.ToString().Length - 1);
        }
        /// <summary>
        /// Returns the Base64 RSA signature of the UTF-8 bytes of contentForSign, using SHA-256
        /// with PKCS#1 v1.5 padding. Any failure is logged and produces an empty string instead of
        /// an exception; this includes having no current HTTP request, a missing file, a wrong
        /// password, or a key that is not an RSACryptoServiceProvider.
        /// </summary>
        public static string Sign(string contentForSign, string priKeyFile, string keyPwd)
        {
            try
            {
                // Depends on System.Web's HttpContext.Current, so signing only works while an HTTP
                // request is being handled. Example path: the application root, then "cert\", then
                // the configured file name.
                priKeyFile = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "cert\\" + priKeyFile;

                // Exportable is required because the next steps export the private key parameters.
                X509Certificate2 x509 = new X509Certificate2(priKeyFile, keyPwd, X509KeyStorageFlags.Exportable);

                var x509rsa = (RSACryptoServiceProvider)x509.PrivateKey;

                RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
                // Signing runs on a new provider loaded with the exported private parameters, not
                // on the certificate's own key object.
                rSACryptoServiceProvider.ImportParameters(x509rsa.ExportParameters(true));

                byte[] data = Encoding.UTF8.GetBytes(contentForSign);

                byte[] res = rSACryptoServiceProvider.SignData(data, "SHA256");

                return Convert.ToBase64String(res);
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("BestPayYF", "签名异常：" + JsonConvert.SerializeObject(ex));
            }
            return "";
        }
        /// <summary>
        /// Maps the gateway's tradeType code to a channel label, then applies isacronym. "0"
        /// prepends the fixed prefix, "1" returns the label as it is, "2" returns only the fixed
        /// name, and any other value returns isacronym's own text. Null or unknown codes use the
        /// default label.
        /// </summary>
        public string GetPayType(string payType)
        {
            string type = "";
            switch (payType)
            {
                case "BESTPAY":
                    type = "翼支付";
                    break;
                case "ALIPAY":
                    type = "翼支付宝";
                    break;
                case "TENPAY":
                    type = "翼微信";
                    break;
                case "QUICKPASS":
                    type = "翼云闪付";
                    break;
                case "WEBANKPAY":
                    type = "翼微粒贷";
                    break;
                default:
                    type = "翼其他";
                    break;

            }

            // Example: tradeType "ALIPAY" with isacronym "0" gives the fixed prefix followed by
            // the ALIPAY label.
            if (isacronym == "0") // 全称
            {
                return "翼支付" + type;
            }
            else if (isacronym == "1") //  简称
            {
                return type;
            }
            else if (isacronym == "2")
            {
                return "翼支付";
            }

            // Reached only for values other than "0", "1" and "2", so the configured text itself
            // is shown as the payment label.
            return isacronym;
        }
    }


}
