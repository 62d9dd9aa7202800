/*
 * Sends payment, query, refund and cancel requests to a remote payment service and turns each
 * reply into an XmlDocument with a WU_ROOT/HEAD/BODY layout. The constructor loads merchant
 * number, terminal number, key and endpoint from an encrypted configuration file, and every later
 * call uses those fields. Each operation serializes a JSON body, encrypts it with RSAUtil and
 * posts it with a TranType header. It then decrypts the reply and maps the response codes to a
 * success RETURN_DATA block or a failure HEAD message. When a reply code is 888888 or 999999, or a
 * payment call fails at the network level, the code polls the matching query method instead of
 * returning a failure.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System;
using System.Configuration;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.BYZNPos.Model;
using System.Net;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace NORVADEX.Pay.EvroLin.BYZNPos
{
    /// <summary>
    /// Each instance is bound to one store or device, chosen when it is constructed; the methods
    /// read the fields but never change them.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// 商户号
        /// </summary>
        private string merId { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        private string termId { get; set; }
        /// <summary>
        /// 公钥
        /// </summary>
        private string PublicKey { get; set; }
        /// <summary>
        /// 配置类型 门店Store 设备Device
        /// </summary>
        private string ConfigType { get; set; }
        /// <summary>
        /// Endpoint for every request. It is read from the configuration root only, so a matching
        /// CodeRelation entry replaces the merchant number, terminal number and key but never the
        /// URL.
        /// </summary>
        private string url { get; set; }
        /// <summary>
        /// 0为全称支持所有，1为设备级别简称，设备号一定要优先
        /// </summary>
        private string isacronym { get; set; } = "1";
        /// <summary>
        /// Decrypts the configuration file with the machine's MAC address as the key and fills the
        /// fields from its elements. If the file holds a CodeRelation JSON list, the entry whose
        /// Code matches device (when ConfigType is "1") or recorgan (any other ConfigType)
        /// overrides termId, merId and PublicKey. With duplicate codes, the first match wins.
        /// </summary>
        public Submit(string recorgan, string device, string filename)
        {
            XElement root = null;
            try
            {
                root = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (root != null)
                {
                    // Trim is applied only to a non-empty value, so " 2 " becomes "2" and selects
                    // the matching branch in GetPayType.
                    isacronym = root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value) ? "0" : root.Element("isacronym").Value.Trim();
                    url = root.Element("url")?.Value;
                    termId = root.Element("termId")?.Value;
                    merId = root.Element("merId")?.Value;
                    PublicKey = root.Element("PublicKey")?.Value;
                    ConfigType = root.Element("ConfigType")?.Value;
                    // A missing CodeRelation element yields null through ?. and skips the
                    // per-store override, leaving the top-level termId, merId and PublicKey in
                    // use.
                    string CodeRelations = root.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(CodeRelations))
                    {
                        var list = JsonConvert.DeserializeObject<List<CodeRelation>>(CodeRelations);
                        CodeRelation cr = new CodeRelation();
                        if (ConfigType == "1")
                        {
                            cr = list.FirstOrDefault(x => x.Code == device);
                            if (cr == null)
                            {
                                // Thrown inside the try, so the catch below wraps it and the
                                // caller sees the config-error prefix followed by this text.
                                throw new Exception($"前置机未找到当前收银机 {device} 的商户配置信息,请检查支付配置");
                            }
                        }
                        else
                        {
                            cr = list.FirstOrDefault(x => x.Code == recorgan);
                            if (cr == null)
                            {
                                throw new Exception($"前置机未找到当前门店 {recorgan} 的商户配置信息,请检查支付配置");
                            }
                        }
                        termId = cr.termId;
                        merId = cr.merId;
                        PublicKey = cr.PublicKey;
                    }

                }
            }
            catch (Exception ex)
            {
                // Only the messages are carried over. The caught exception is not attached as
                // InnerException, so its stack trace is not kept.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Sends one consumption payment and returns the reply document. A success builds
        /// RETURN_DATA from the response. A pending code (888888/999999) or a WebException returns
        /// whatever Inquire produces while polling by order_id. Other failures return a HEAD
        /// message and an empty BODY.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Placeholder document with an empty RETURN_DATA. Every path in the try replaces or
            // bypasses it, and the catch blocks overwrite it too.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", RETURN_DATA));
            // Declared outside the try so the catch handlers can append the raw response to their
            // error text.
            string resContent = "";
            try
            {
                // tranAmt is the integer money argument as text, for example 1250 becomes "1250".
                // merOrderNo is the caller's order_id, which Inquire later sends back as
                // oldMerOrderNo.
                var body = JsonConvert.SerializeObject(new Dictionary<string, string> {{ "merId", merId },{"termId",termId},{"tranAmt",money.ToString()},
                {"merOrderNo",order_id },{"authCode",auth_code},{ "deviceType","11"}});
                Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
                requestHeaders.Add("MerchantId", merId);
                requestHeaders.Add("TranType", "RSA_CONSUMPTION_PAYMENT_V200");
                // The whole JSON body is encrypted with the configured key. The same key is passed
                // to RSAUtil.Decrypt for the reply.
                var req = RSAUtil.Encrypt(body, PublicKey);
                NoPay.Submit.Log("BYZNPos", $"{order_id}======支付请求报文：" + body);

                // The helper returns the response content and reports a separate RespMsg. That
                // message is used only when the content is blank.
                resContent = HttpHelper.HttpPost(url, req, requestHeaders, out string RespMsg);
                NoPay.Submit.Log("BYZNPos", $"{order_id}======支付响应报文：" + resContent);
                // If both the content and RespMsg are blank, execution falls through to the
                // decrypt branch below.
                if (string.IsNullOrWhiteSpace(resContent) && !string.IsNullOrWhiteSpace(RespMsg))
                {
                    NoPay.Submit.Log("BYZNPos", $"{order_id}======支付响应异常msg报文：" + RespMsg);
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + RespMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    var resp = RSAUtil.Decrypt(resContent, PublicKey);
                    NoPay.Submit.Log("BYZNPos", $"{order_id}======支付响应解密报文：" + resp);
                    // A reply that deserializes to null makes every ?. comparison false, so it
                    // ends in the generic failure message with an empty code.
                    payResponseData payResponseData = JsonConvert.DeserializeObject<payResponseData>(resp);
                    if (payResponseData?.respCode == "000000")
                    {
                        // Rebuilds a fresh document so the success reply does not carry anything
                        // set earlier.
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        RETURN_DATA = new XElement("RETURN_DATA");
                        xdoc.Root.Add(new XElement("BODY", RETURN_DATA));
                        RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_DATA.Add(new XElement("return_msg", ""));
                        RETURN_DATA.Add(new XElement("order_id", order_id));
                        RETURN_DATA.Add(new XElement("pay_detail", ""));
                        RETURN_DATA.Add(new XElement("pay_nd", payResponseData?.localOrderNo));
                        RETURN_DATA.Add(new XElement("money_type", "CNY"));
                        // Echoes the amount that was requested, not a value from the response.
                        // Inquire instead reports oldTranAmt from its reply.
                        RETURN_DATA.Add(new XElement("money", money));
                        RETURN_DATA.Add(new XElement("pay_info", "中行_支付"));
                        RETURN_DATA.Add(new XElement("payment", GetPayType(payResponseData?.payType)));
                    }
                    else
                    {
                        if (payResponseData?.respCode == "888888" || payResponseData?.respCode == "999999")
                        {
                            // Passing true makes Inquire poll up to the LMPollingTimes count. Its
                            // document is returned as-is, bypassing the conversion at the end of
                            // this method.
                            return Inquire(order_id, "", auth_type, "", true);
                        }
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + payResponseData?.respCode + "；" + payResponseData?.respMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
            }
            catch (WebException e)
            {
                NoPay.Submit.Log("GTXYPayRSA_Echase", $"{order_id}======客户端网络异常：" + e.Message + e.InnerException?.Message);
                QueryRecord record = new QueryRecord();
                // A network failure during payment is not treated as a failed payment. The outcome
                // is settled by polling the order instead.
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception e)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + resContent) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument xml = new XmlDocument();
            // The failure replies are built by string concatenation. If a message in the try block
            // contains characters such as < or &, that parse throws and the catch block builds the
            // error reply instead, with its text escaped.
            xml.LoadXml(xdoc.ToString());
            return xml;
        }

        /// <summary>
        /// Queries a payment by order_id and builds the same success or failure document as Pay.
        /// With isFor false it makes exactly one request. With isFor true it repeats the request
        /// while the reply is pending, sleeping two seconds between attempts. pay_nd, auth_type and
        /// rec_organ are not sent.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", RETURN_DATA));
            string resContent = "";
            try
            {
                // Starts at one attempt for a single query. A non-numeric LMPollingTimes makes
                // Convert.ToInt32 throw, which the general catch turns into an internal-error
                // reply.
                int pollingTimes = 1;
                if (isFor)
                {
                    string pollingSetting = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // With no setting, 45 attempts are allowed. Each pending reply adds a 2000 ms
                    // sleep, so up to 90 seconds of waiting plus the request times. A setting of
                    // "0" or less skips the loop and returns the placeholder document with an
                    // empty RETURN_DATA.
                    pollingTimes = Convert.ToInt32(string.IsNullOrEmpty(pollingSetting) ? "45" : pollingSetting);
                }
                while (pollingTimes > 0)
                {
                    // The original merchant order number is the only lookup key. It is rebuilt and
                    // re-encrypted on every attempt.
                    var body = JsonConvert.SerializeObject(new Dictionary<string, string> { { "merId", merId }, { "termId", termId }, { "oldMerOrderNo", order_id } });
                    Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
                    requestHeaders.Add("MerchantId", merId);
                    requestHeaders.Add("TranType", "RSA_CONSUMPTION_QUERY_V200");
                    var req = RSAUtil.Encrypt(body, PublicKey);
                    NoPay.Submit.Log("BYZNPos", $"{order_id}======查询请求报文：" + body);

                    resContent = HttpHelper.HttpPost(url, req, requestHeaders, out string RespMsg);
                    NoPay.Submit.Log("BYZNPos", $"{order_id}======查询响应报文：" + resContent);
                    if (string.IsNullOrWhiteSpace(resContent) && !string.IsNullOrWhiteSpace(RespMsg))
                    {
                        NoPay.Submit.Log("BYZNPos", $"{order_id}======查询响应异常msg报文：" + RespMsg);
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + RespMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // Setting -1 ends the loop at the next condition check, so a blank
                        // response with a message is never retried.
                        pollingTimes = -1;
                    }
                    else
                    {
                        var resp = RSAUtil.Decrypt(resContent, PublicKey);
                        NoPay.Submit.Log("BYZNPos", $"{order_id}======查询响应解密报文：" + resp);
                        queryResponseData queryResponseData = JsonConvert.DeserializeObject<queryResponseData>(resp);
                        // Success needs both codes to be 000000: respCode for the query itself and
                        // oldRespCode for the original payment.
                        if (queryResponseData?.respCode == "000000")     //查询成功
                        {
                            if (queryResponseData?.oldRespCode == "000000")
                            {
                                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                                RETURN_DATA = new XElement("RETURN_DATA");
                                xdoc.Root.Add(new XElement("BODY", RETURN_DATA));
                                RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                                RETURN_DATA.Add(new XElement("return_msg", ""));
                                RETURN_DATA.Add(new XElement("order_id", order_id));
                                RETURN_DATA.Add(new XElement("pay_detail", ""));
                                RETURN_DATA.Add(new XElement("pay_nd", queryResponseData?.oldLocalOrderNo));
                                RETURN_DATA.Add(new XElement("money_type", "CNY"));
                                // Amount and pay_nd come from the original transaction's fields in
                                // the query reply.
                                RETURN_DATA.Add(new XElement("money", queryResponseData?.oldTranAmt));
                                RETURN_DATA.Add(new XElement("pay_info", "中行_查询"));
                                RETURN_DATA.Add(new XElement("payment", GetPayType(queryResponseData?.oldPayType)));
                                pollingTimes = -1;
                                break;
                            }
                        }

                        // Reached when the query did not report a successful payment. A pending
                        // code in either field, including respCode 000000 with oldRespCode 888888,
                        // counts as still in progress.
                        if (queryResponseData?.respCode == "888888" || queryResponseData?.respCode == "999999" || queryResponseData?.oldRespCode == "888888" || queryResponseData?.oldRespCode == "999999")
                        {
                            // The count drops before the sleep, so the last attempt also sleeps
                            // before the loop exits. Ten attempts mean ten 2-second waits.
                            pollingTimes--;
                            // Overwritten on every pending attempt. If the attempts run out, this
                            // last pending message is what the caller receives.
                            xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponseData?.respCode + "；" + queryResponseData?.respMsg + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            // Any other combination ends polling at once, for example respCode
                            // 000000 with an oldRespCode that is neither 000000 nor pending.
                            xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponseData?.respCode + "；" + queryResponseData?.respMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            pollingTimes = -1;
                        }
                    }
                }
            }
            catch (WebException e)
            {
                // A network error on any attempt ends polling at once; it is not retried like a
                // pending code.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + resContent) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + resContent) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }
        /// <summary>
        /// Polls the reverse-query service with the same loop and retry count as Inquire. Refund
        /// and Cancel pass their own refund or cancel number as order_id, so oldMerOrderNo carries
        /// that number rather than the payment's order number. The success reply reuses the query
        /// layout and labels.
        /// </summary>
        public XmlDocument CancelRefundInquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", RETURN_DATA));
            string resContent = "";
            try
            {
                int pollingTimes = 1;
                if (isFor)
                {
                    string pollingSetting = ConfigurationManager.AppSettings["LMPollingTimes"];
                    pollingTimes = Convert.ToInt32(string.IsNullOrEmpty(pollingSetting) ? "45" : pollingSetting);
                }
                while (pollingTimes > 0)
                {
                    var body = JsonConvert.SerializeObject(new Dictionary<string, string> { { "merId", merId }, { "termId", termId }, { "oldMerOrderNo", order_id } });
                    Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
                    requestHeaders.Add("MerchantId", merId);
                    // Only this header value differs from Inquire's request; the body has the same
                    // three fields.
                    requestHeaders.Add("TranType", "RSA_CONSUMPTION_REVERSE_QUERY");
                    var req = RSAUtil.Encrypt(body, PublicKey);
                    NoPay.Submit.Log("BYZNPos", $"{order_id}======退款撤销查询请求报文：" + body);

                    resContent = HttpHelper.HttpPost(url, req, requestHeaders, out string RespMsg);
                    NoPay.Submit.Log("BYZNPos", $"{order_id}======退款撤销查询响应报文：" + resContent);
                    if (string.IsNullOrWhiteSpace(resContent) && !string.IsNullOrWhiteSpace(RespMsg))
                    {
                        NoPay.Submit.Log("BYZNPos", $"{order_id}======退款撤销响应异常msg报文：" + RespMsg);
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款撤销查询</TITLE><MESSAGE>查询失败:" + RespMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        pollingTimes = -1;
                    }
                    else
                    {
                        var resp = RSAUtil.Decrypt(resContent, PublicKey);
                        NoPay.Submit.Log("BYZNPos", $"{order_id}======退款撤销响应解密报文：" + resp);
                        refundQueryResponseData refundQueryResponseData = JsonConvert.DeserializeObject<refundQueryResponseData>(resp);
                        // && binds tighter than ||, so this is taken when respCode is
                        // 000000/000016/000017 and oldRespCode is 000000, or when oldRespCode
                        // alone is 000016 or 000017, whatever respCode is.
                        if ((refundQueryResponseData?.respCode == "000000" || refundQueryResponseData?.respCode == "000016" || refundQueryResponseData?.respCode == "000017") && refundQueryResponseData?.oldRespCode == "000000" || refundQueryResponseData?.oldRespCode == "000016" || refundQueryResponseData?.oldRespCode == "000017")     //查询成功
                        {
                            xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                            RETURN_DATA = new XElement("RETURN_DATA");
                            xdoc.Root.Add(new XElement("BODY", RETURN_DATA));
                            RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                            RETURN_DATA.Add(new XElement("return_msg", ""));
                            RETURN_DATA.Add(new XElement("order_id", order_id));
                            RETURN_DATA.Add(new XElement("pay_detail", ""));
                            RETURN_DATA.Add(new XElement("pay_nd", refundQueryResponseData?.oldLocalOrderNo));
                            RETURN_DATA.Add(new XElement("money_type", "CNY"));
                            RETURN_DATA.Add(new XElement("money", refundQueryResponseData?.oldTranAmt));
                            RETURN_DATA.Add(new XElement("pay_info", "中行_查询"));
                            RETURN_DATA.Add(new XElement("payment", GetPayType(refundQueryResponseData?.oldPayType)));
                            pollingTimes = -1;
                        }
                        else if (refundQueryResponseData?.respCode == "888888" || refundQueryResponseData?.respCode == "999999" || refundQueryResponseData?.oldRespCode == "888888" || refundQueryResponseData?.oldRespCode == "999999")
                        {
                            // Same pending handling as Inquire: decrement, keep a failure message
                            // in case attempts run out, then wait 2000 ms.
                            pollingTimes--;
                            xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + refundQueryResponseData?.respCode + "；" + refundQueryResponseData?.respMsg + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            // Any reply not matched above ends polling with the reverse-query
                            // failure title.
                            xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款撤销查询</TITLE><MESSAGE>查询失败:" + refundQueryResponseData?.respCode + "；" + refundQueryResponseData?.respMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            pollingTimes = -1;
                        }
                    }
                }
            }
            catch (WebException e)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + resContent) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + resContent) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }
        /// <summary>
        /// ChannelRefund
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
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // Sends a refund for order_id under the new number refund_id and returns the reply
            // document. Pending codes are resolved by polling CancelRefundInquire with refund_id,
            // so callers always get a settled or failed document.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", RETURN_DATA));
            string resContent = "";
            try
            {
                // When the cache call returns true, no new refund is sent. A single reverse query
                // (isFor false) for refund_id decides the reply.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd)) //发起前判断退款单号缓存
                {
                    return CancelRefundInquire(refund_id, "", auth_type, "", false);
                }
                // refundAmt is refund_fee as integer text, and oldMerOrderNo ties the refund to
                // the original payment. merOrderNo is the refund's own number, used later for the
                // reverse query.
                var body = JsonConvert.SerializeObject(new Dictionary<string, string> {{ "merId", merId },{"termId",termId},{"merOrderNo",refund_id },
                {"refundAmt",refund_fee.ToString()},{"oldMerOrderNo",order_id } });
                Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
                requestHeaders.Add("MerchantId", merId);
                requestHeaders.Add("TranType", "RSA_CONSUMPTION_REFUND");
                var req = RSAUtil.Encrypt(body, PublicKey);
                NoPay.Submit.Log("BYZNPos", $"{order_id}======退款请求报文：" + body);
                resContent = HttpHelper.HttpPost(url, req, requestHeaders, out string RespMsg);
                NoPay.Submit.Log("BYZNPos", $"{order_id}======退款响应报文：" + resContent);

                if (string.IsNullOrWhiteSpace(resContent) && !string.IsNullOrWhiteSpace(RespMsg))
                {
                    NoPay.Submit.Log("BYZNPos", $"{order_id}======退款响应异常msg报文：" + RespMsg);
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款交易</TITLE><MESSAGE>退款失败:" + RespMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    var resp = RSAUtil.Decrypt(resContent, PublicKey);
                    NoPay.Submit.Log("BYZNPos", $"{order_id}======退款响应解密报文：" + resp);
                    refundRelation refundRelation = JsonConvert.DeserializeObject<refundRelation>(resp);
                    // Both 000000 and 000017 produce the success document. Any other code except
                    // the pending pair ends in failure.
                    if (refundRelation?.respCode == "000000" || refundRelation?.respCode == "000017")
                    {
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        RETURN_DATA = new XElement("RETURN_DATA");
                        xdoc.Root.Add(new XElement("BODY", RETURN_DATA));
                        RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_DATA.Add(new XElement("return_msg", ""));
                        RETURN_DATA.Add(new XElement("order_id", order_id));
                        RETURN_DATA.Add(new XElement("pay_detail", ""));
                        RETURN_DATA.Add(new XElement("pay_nd", refundRelation?.oldLocalOrderNo));
                        RETURN_DATA.Add(new XElement("money_type", "CNY"));
                        // The amount reported is refundAmt from the response, not the refund_fee
                        // argument.
                        RETURN_DATA.Add(new XElement("money", refundRelation?.refundAmt));
                        RETURN_DATA.Add(new XElement("pay_info", "中行_退款"));
                        RETURN_DATA.Add(new XElement("payment", GetPayType(refundRelation?.oldPayType)));
                    }
                    else
                    {
                        if (refundRelation?.respCode == "888888" || refundRelation?.respCode == "999999")
                        {
                            // Polls with refund_id, not order_id, because CancelRefundInquire
                            // looks up the refund or cancel transaction itself.
                            return CancelRefundInquire(refund_id, "", auth_type, "", true);//退款单号查询
                        }
                        else
                        {
                            xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款交易</TITLE><MESSAGE>退款失败:" + refundRelation?.respCode + "；" + refundRelation?.respMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                }
            }
            catch (WebException e)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + resContent) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + resContent) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }

        /// <summary>
        ///Cancel
        /// </summary>
        /// <param name="order_id"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            // Cancels the payment order_id under the new number cancel_Id and returns the reply
            // document. Codes 000000 and 000016 succeed, and 888888/999999 switch to polling
            // CancelRefundInquire by cancel_Id. There is no separate WebException handler here, so
            // network errors get the same internal-error title as any other exception.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", RETURN_DATA));
            string resContent = "";
            try
            {
                // merOrderNo is the cancel number and oldMerOrderNo the original payment. No
                // amount field is sent, and the money argument is not used in the request.
                var body = JsonConvert.SerializeObject(new Dictionary<string, string> {{ "merId", merId },{"termId",termId},{"merOrderNo",cancel_Id },
                {"oldMerOrderNo",order_id }});
                Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
                requestHeaders.Add("MerchantId", merId);
                requestHeaders.Add("TranType", "RSA_CONSUMPTION_REFUND");
                var req = RSAUtil.Encrypt(body, PublicKey);
                NoPay.Submit.Log("SXXHPay", $"{order_id}======撤销请求报文：" + body);
                resContent = HttpHelper.HttpPost(url, req, requestHeaders, out string RespMsg);
                NoPay.Submit.Log("SXXHPay", $"{order_id}======撤销响应报文：" + resContent);
                if (string.IsNullOrWhiteSpace(resContent) && !string.IsNullOrWhiteSpace(RespMsg))
                {
                    NoPay.Submit.Log("BYZNPos", $"{order_id}======撤销响应异常msg报文：" + RespMsg);
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销交易</TITLE><MESSAGE>撤销失败:" + RespMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    var resp = RSAUtil.Decrypt(resContent, PublicKey);
                    NoPay.Submit.Log("BYZNPos", $"{order_id}======撤销响应解密报文：" + resp);
                    cancelRelation cancelRelation = JsonConvert.DeserializeObject<cancelRelation>(resp);
                    // 000016 counts as success here, as it does in CancelRefundInquire. The refund
                    // path instead accepts 000017.
                    if (cancelRelation?.respCode == "000000" || cancelRelation?.respCode == "000016")
                    {
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        RETURN_DATA = new XElement("RETURN_DATA");
                        xdoc.Root.Add(new XElement("BODY", RETURN_DATA));
                        RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_DATA.Add(new XElement("return_msg", ""));
                        RETURN_DATA.Add(new XElement("order_id", order_id));
                        RETURN_DATA.Add(new XElement("pay_detail", ""));
                        RETURN_DATA.Add(new XElement("pay_nd", cancelRelation?.oldLocalOrderNo));
                        RETURN_DATA.Add(new XElement("money_type", "CNY"));
                        RETURN_DATA.Add(new XElement("money", cancelRelation?.refundAmt));
                        RETURN_DATA.Add(new XElement("pay_info", "中行_撤销"));
                        RETURN_DATA.Add(new XElement("payment", GetPayType(cancelRelation?.oldPayType)));
                    }
                    else
                    {
                        if (cancelRelation?.respCode == "888888" || cancelRelation?.respCode == "999999")
                        {
                            // The empty auth_type and rec_organ are fine, because
                            // CancelRefundInquire sends neither.
                            return CancelRefundInquire(cancel_Id, "", "", "", true);
                        }
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销交易</TITLE><MESSAGE>撤销失败:" + cancelRelation?.respCode + "；" + cancelRelation?.respMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
            }
            catch (Exception e)
            {
                // Escapes the combined exception text and response so the concatenated XML still
                // parses.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + resContent) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }
        /// <summary>
        /// Whole seconds since the Unix epoch in UTC, returned as decimal text.
        /// </summary>
        public string GetTimeStamp()
        {
            // Convert.ToInt64 rounds the double instead of truncating, so an elapsed 12.6 seconds
            // becomes "13".
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
        /// <summary>
        /// Builds a query-style string with keys sorted by ordinal (case-sensitive) order, for
        /// example {b=2, a=1} gives "a=1&amp;b=2". A null value is written as the JSON text null,
        /// so the key is still present.
        /// </summary>
        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            var vDic = paramsMap.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Value != null ? p.Key + "=" + p.Value : p.Key + "=" + JsonConvert.SerializeObject(p.Value));
            return string.Join("&", vDic);
        }
        /// <summary>
        /// 对单次请求参数进行签名。
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public static string Sign(IDictionary<string, string> dictionary, string key)
        {
            // Unlike getParamSrc, this keeps the dictionary's own enumeration order and drops null
            // or empty values. For example {a=1, b=""} with key k hashes "a=1&merKey=k".
            StringBuilder preStr = new StringBuilder();
            foreach (var item in dictionary)
            {
                if (!string.IsNullOrEmpty(item.Value))
                {
                    preStr.Append(string.Format("{0}={1}&", item.Key, item.Value));
                }
            }
            preStr.Append(string.Format("merKey={0}", key));
            return MD5(preStr.ToString());
        }
        private static string MD5(string source)
        {
            // Produces 32 uppercase hex characters: BitConverter writes pairs like "0A-1F", and
            // the dashes are removed.
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            return BitConverter.ToString(md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(source))).Replace("-", "");
        }
        /// <summary>
        /// Maps a reply's pay-type code to a display label, then shapes it by isacronym. "0" adds a
        /// fixed prefix, "1" returns the label alone, and "2" returns one fixed text whatever the
        /// code. Any other isacronym value is returned unchanged, for example "X" yields "X".
        /// </summary>
        private string GetPayType(string payType)
        {
            string pay = "";
            switch (payType)
            {
                case "WEIX":
                    pay = "微信";
                    break;
                case "ZFBA":
                    pay = "支付宝";
                    break;
                case "UPAY":
                    pay = "银联";
                    break;
                case "MPZF":
                    pay = "澳门通支付";
                    break;
                case "DZZF":
                    pay = "电子支付";
                    break;
                // Unknown codes and a null payType both land here and get the generic label.
                default:
                    pay = "其他";
                    break;
            }
            if (isacronym == "0")
            {
                return "中行" + pay;
            }
            else if (isacronym == "1")
            {
                return pay;
            }
            else if (isacronym == "2")
            {
                return "中行支付";
            }
            return isacronym;
        }
    }
}
