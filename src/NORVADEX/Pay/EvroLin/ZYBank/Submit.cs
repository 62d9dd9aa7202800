/*
 * Sends payment, payment-query and refund requests to a bank gateway and reports each outcome as a
 * WU_ROOT XmlDocument. Every request follows one path: a small object is serialized to JSON as the
 * Content of a SecureMessage, which is encrypted with the shared static RSA key and signed with
 * the configured Key. It is then posted through HttpUtil.Post, which checks the reply with the
 * same key. The gateway's State decides the result: 1 is success, 0 means pending and hands over
 * to the polling Query or RefundQuery, and any other value becomes a failure document carrying
 * that State. Settings come from a file that the constructor decrypts with the machine's MAC
 * address.
 */
using Common;
using Newtonsoft.Json;
using PayBLL.ZYBank;
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Utils;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.ZYBank
{
    /// <summary>
    /// Settings live per instance and are read once by the constructor, while the RSA provider is
    /// static and shared by every instance.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// 请求时生成签名消息事件
        /// </summary>
        public static event System.Action<SecureMessage> OnBuildSecureMessage;

        /// <summary>
        /// 发送请求前变更签名消息事件
        /// </summary>
        public static event System.Action<SecureMessage> OnPostSecureMessage;

        /// <summary>
        /// Built once, when the type is first used. If the key cannot be parsed, the type
        /// initializer fails and every later use of Submit throws. The same provider encrypts
        /// outgoing content and verifies replies in HttpUtil.Post.
        /// </summary>
        private static readonly RSACryptoServiceProvider HongshRsa = GetHongshRsa();

        /// <summary>
        /// The public key is embedded below as Base64 rather than read from a file or setting, so
        /// changing it means changing this string.
        /// </summary>
        private static RSACryptoServiceProvider GetHongshRsa()
        {
            string publicKeyFile = @"MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAg4INWn9IpsWlsZHcf418kaWn0p8YHljgwv+7rqYlukqIH3mzOPRQR9Av9ncmsngcSWhfCRFpR8EDOGcaVN9+70LXfS9L1xGHcsZYWIOUYYBBVVvackB/nKdcL7NcD2es6V6O/aZ6hx/kaCHMTssxYtuzHNFdBXcSdh3HKcuQtzphftgodwMvQuoUljQ6KF4nk8n5lZli79A1WakzycA+XNkyyCNzDgmHPLXxUfJL7JVwjoz4D1pVM5aiUfL98s/QIM14Ku0XsnHL0UZPwETHsDS0ypWY1+4oz2gzxbQEB381e8P4KJ5l5lgxC5tO7dKEdZGz/Lc+zh0rdpmDjARjrwIDAQAB";

            return RsaExtends.FromPKCS1RSAPublicKey(Convert.FromBase64String(publicKeyFile));
        }
        /// <summary>
        /// Selects the naming scheme in GetPayType. It is "1" when the element is missing or empty,
        /// and it stays null only when the file could not be read, which GetPayType treats like
        /// "0".
        /// </summary>
        string isacronym { get; set; }
        string Sender { set; get; }
        string Version { set; get; }
        string Key { set; get; }
        string Url { set; get; }
        string ClientName { set; get; }
        /// <summary>
        /// The file is decrypted with the local MAC address as key. Failures are logged under
        /// ZYBankException rather than thrown, and a null doc is skipped, so an instance can exist
        /// with null Sender, Key and Url. The error then shows up when a request is built or
        /// posted, and it comes back as a failure document.
        /// </summary>
        public Submit(string rec_organ, string filename)
        {
            XElement doc = null;
            try
            {
                doc = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (doc != null)
                {
                    // The ?. applies only to Element, so a missing element gives null, while one
                    // that exists is trimmed.
                    Sender = doc.Element("Sender")?.Value.Trim();
                    Version = doc.Element("Version")?.Value.Trim();
                    ClientName = doc.Element("ClientName")?.Value.Trim();
                    Key = doc.Element("Key")?.Value.Trim();
                    Url = doc.Element("Url")?.Value.Trim();
                    isacronym = doc.Element("isacronym") == null || string.IsNullOrEmpty(doc.Element("isacronym").Value) ? "1" : doc.Element("isacronym").Value.Trim();
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("ZYBankException", ex.Message);
            }
        }


        /// <summary>
        /// Runs one barcode payment by posting TradePayment. When the gateway answers State 0, it
        /// hands over to Query in polling mode before deciding. Only order_id, subject, money and
        /// auth_code go into the request.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney
                           , string auth_code
                           , string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // The success skeleton has an empty HEAD and BODY/RETURN_DATA. Branches that succeed
            // fill returnData, while failure branches replace result with a document that holds
            // TYPE, CODE, TITLE and MESSAGE in HEAD and an empty BODY.
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", returnData));
            string ResstatusDesc = "";
            try
            {
                TradePayment tp = new TradePayment();//构建订单对象
                tp.ClientIP = IPHelper.getIPAddr(null);
                tp.ClientTradeId = order_id;
                tp.ClientName = ClientName;
                // Convert.ToInt32 rounds a decimal to the nearest whole number, with ties going to
                // the even value. So 100.4 and 100.5 both become 100, while 101.5 becomes 102. No
                // unit conversion is applied.
                tp.Amount = Convert.ToInt32(money);
                tp.Authcode = auth_code;
                tp.Subject = subject;

                SecureMessage message = new SecureMessage();//构建安全消息对象
                message.Guid = Guid.NewGuid().ToString();
                message.EncAlg = SecureMessage.EncAlgAesECBPKCS7Padding;
                message.HashAlg = SecureMessage.HashAlgMD5;
                message.Sender = Sender;
                message.Content = JsonConvert.SerializeObject(tp);
                message.Version = Version;
                // Whole seconds since the Unix epoch in UTC, taken when the message is built.
                message.Timestamp = GetTimeStampNew();
                message.Subject ="TradePayment";
                // Content is set before encryption, and Sign is the last step. Query, Refund and
                // RefundQuery build their messages in the same order with their own Subject and
                // Content.
                message.EncryptContentByAes(HongshRsa);
                message.Sign(Key);

                // The log line holds the plain TradePayment JSON as well as the encrypted message.
                NoPay.Submit.Log("ZYBank", order_id + " ======支付请求报文：data:" + JsonConvert.SerializeObject(tp) + ",base:" + JsonConvert.SerializeObject(message));
                // Url is joined by plain concatenation, so the configured value must end with a
                // slash or the path runs into its last segment.
                string url = Url + "api/trade2/payment";
                // This call throws on network errors, bad JSON or a failed signature check, and
                // the catch below turns that into a failure document.
                PayMentBackData paymentBack = HttpUtil.Post<PayMentBackData>(url, message, HongshRsa);
                NoPay.Submit.Log("ZYBank", order_id + " ======支付响应报文：" + JsonConvert.SerializeObject(paymentBack));

                if (paymentBack.State == 1)
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", order_id));
                    returnData.Add(new XElement("pay_nd", paymentBack.ChannelTradeId));
                    returnData.Add(new XElement("money_type", "CNY"));
                    // Reports the Amount the gateway returns, not the amount that was sent.
                    returnData.Add(new XElement("money", paymentBack.Amount));
                    returnData.Add(new XElement("pay_info", "河南中原银行"));
                    string payment = GetPayType(paymentBack.Payway);
                    returnData.Add(new XElement("payment", payment));
                }
                else if (paymentBack.State == 0)
                {
                    // Polls by order id with isFor set, which allows up to LMPollingTimes tries
                    // (45 by default) two seconds apart, or about 90 seconds. The empty orderNum
                    // keeps Query from logging each round.
                    PayMentBackData paymentQueryRes = Query(order_id, "", true);
                    if (paymentQueryRes.State == 1)
                    {
                        returnData.Add(new XElement("return_code", "SUCCESS"));
                        returnData.Add(new XElement("MESSAGE", ""));
                        returnData.Add(new XElement("order_id", order_id));
                        returnData.Add(new XElement("pay_nd", paymentQueryRes.ChannelTradeId));
                        returnData.Add(new XElement("money_type", "CNY"));
                        returnData.Add(new XElement("money", paymentQueryRes.Amount));
                        returnData.Add(new XElement("pay_info", "河南中原银行"));
                        string payment = GetPayType(paymentQueryRes.Payway);
                        returnData.Add(new XElement("payment", payment));
                    }
                    else
                    {
                        // Reached when polling ends on anything but 1. If every try still saw
                        // State 0, the message reads 支付失败,0.
                        result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                                 + string.Format("<TYPE>REMOTEACCESS</TYPE><CODE>{0}</CODE><TITLE>{1}</TITLE><MESSAGE>{2}</MESSAGE>", "200", "远程错误", $"支付失败,{paymentQueryRes.State}")
                                                 + "</HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    // Any State other than 0 or 1 fails at once, with no query, and the State is
                    // shown after the comma.
                    result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                             + string.Format("<TYPE>REMOTEACCESS</TYPE><CODE>{0}</CODE><TITLE>{1}</TITLE><MESSAGE>{2}</MESSAGE>", "200", "远程错误", $"支付失败,{paymentBack.State}")
                                             + "</HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // Escape keeps characters such as < and & in the exception text from breaking the
                // XML. The inner exception's message is appended when there is one, and errors
                // from Query arrive here prefixed with 查询异常.
                result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                       + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + (ex.InnerException?.Message) + ResstatusDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // Every path except the early refund return ends with this step, which reparses the
            // XDocument into the XmlDocument that callers receive.
            XmlDocument xmlDt = new XmlDocument();
            xmlDt.LoadXml(result.ToString());
            return xmlDt;
        }
        /// <summary>
        /// Looks up one payment by order id with a single try and no sleep, because isFor is false.
        /// orderNum "1" turns on request and response logging in Query. State 1 gives success, and
        /// anything else, a pending payment included, gives a failure carrying the State.
        /// </summary>
        public XmlDocument Inquire(string out_trade_no, string Pay_nd)
        {
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", returnData));
            try
            {
                PayMentBackData paymentQueryRes = Query(out_trade_no, "1", false);
                if (paymentQueryRes.State == 1)
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", out_trade_no));
                    returnData.Add(new XElement("pay_nd", paymentQueryRes.ChannelTradeId));
                    returnData.Add(new XElement("money_type", "CNY"));
                    returnData.Add(new XElement("money", paymentQueryRes.Amount));
                    returnData.Add(new XElement("pay_info", "河南中原银行"));
                    string payment = GetPayType(paymentQueryRes.Payway);
                    returnData.Add(new XElement("payment", payment));
                }
                else
                {
                    result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                             + string.Format("<TYPE>REMOTEACCESS</TYPE><CODE>{0}</CODE><TITLE>{1}</TITLE><MESSAGE>{2}</MESSAGE>", "200", "远程错误", $"查询失败,{paymentQueryRes.State}")
                                             + "</HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                         + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDt = new XmlDocument();
            xmlDt.LoadXml(result.ToString());
            return xmlDt;

        }
        /// <summary>
        /// Refunds by order id and refund id. The request carries only those two ids, with no
        /// amount.
        /// </summary>
        public XmlDocument Refund(string out_trade_no, string refund_id, int money, decimal refund_amount)
        {

            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", returnData));

            try
            {

                // When this returns true, no refund message is sent, and the outcome comes from
                // RefundQuery, which polls up to RFDLMPollingTimes times.
                if (RefundCache.GetRefundRedis(refund_id, out_trade_no,""))
                {
                    // This branch loads and returns its own XmlDocument, so it skips the shared
                    // conversion at the end.
                    XmlDocument xmlDt = new XmlDocument();
                    // RefundQuery looks up by the original order id, not by refund_id.
                    PayMentBackData refundQueryRes = RefundQuery(out_trade_no);
                    if (refundQueryRes.State == 1)
                    {
                        returnData.Add(new XElement("return_code", "SUCCESS"));
                        returnData.Add(new XElement("MESSAGE", ""));
                        returnData.Add(new XElement("order_id", out_trade_no));
                        returnData.Add(new XElement("pay_nd", refundQueryRes.ChannelTradeId));
                        returnData.Add(new XElement("money_type", "CNY"));
                        returnData.Add(new XElement("money", refundQueryRes.Amount));
                        returnData.Add(new XElement("pay_info", "河南中原银行退款"));
                        string payment = GetPayType(refundQueryRes.Payway);
                        returnData.Add(new XElement("payment", payment));
                    }
                    else
                    {
                        result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                                 + string.Format("<TYPE>REMOTEACCESS</TYPE><CODE>{0}</CODE><TITLE>{1}</TITLE><MESSAGE>{2}</MESSAGE>", "200", "远程错误", $"退款失败,{refundQueryRes.State}")
                                                 + "</HEAD><BODY/></WU_ROOT>");
                    }
                    xmlDt.LoadXml(result.ToString());
                    return xmlDt;
                }

                Refund refund = new Refund();
                refund.ClientTradeId = refund_id;
                refund.OrgClientTradeId = out_trade_no;

                SecureMessage message = new SecureMessage();//构建安全消息对象
                message.Guid = Guid.NewGuid().ToString();
                message.EncAlg = SecureMessage.EncAlgAesECBPKCS7Padding;
                message.HashAlg = SecureMessage.HashAlgMD5;
                message.Sender = Sender;
                message.Content = JsonConvert.SerializeObject(refund);
                message.Version = Version;
                message.Timestamp = GetTimeStampNew();
                message.Subject = "TradeRefund";
                message.EncryptContentByAes(HongshRsa);
                message.Sign(Key);


                NoPay.Submit.Log("ZYBank", out_trade_no + " ======退款请求报文：data:" + JsonConvert.SerializeObject(refund) + ",base:" + JsonConvert.SerializeObject(message));
                string url = Url + "api/trade2/refund";
                PayMentBackData paymentBack = HttpUtil.Post<PayMentBackData>(url, message, HongshRsa);
                NoPay.Submit.Log("ZYBank", out_trade_no + " ======退款响应报文：" + JsonConvert.SerializeObject(paymentBack));

                if (paymentBack.State == 1)
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", out_trade_no));
                    returnData.Add(new XElement("pay_nd", paymentBack.ChannelTradeId));
                    returnData.Add(new XElement("money_type", "CNY"));
                    returnData.Add(new XElement("money", paymentBack.Amount));
                    returnData.Add(new XElement("pay_info", "河南中原银行退款"));
                    string payment = GetPayType(paymentBack.Payway);
                    returnData.Add(new XElement("payment", payment));
                }
                else if (paymentBack.State == 0)
                {
                    // On State 0 the refund is polled. paymentBack is overwritten, so a failure
                    // message shows the State on which polling stopped.
                    paymentBack = RefundQuery(out_trade_no);
                    if (paymentBack.State == 1)
                    {
                        returnData.Add(new XElement("return_code", "SUCCESS"));
                        returnData.Add(new XElement("MESSAGE", ""));
                        returnData.Add(new XElement("order_id", out_trade_no));
                        returnData.Add(new XElement("pay_nd", paymentBack.ChannelTradeId));
                        returnData.Add(new XElement("money_type", "CNY"));
                        returnData.Add(new XElement("money", paymentBack.Amount));
                        returnData.Add(new XElement("pay_info", "河南中原银行退款"));
                        string payment = GetPayType(paymentBack.Payway);
                        returnData.Add(new XElement("payment", payment));
                    }
                    else
                    {
                        result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                                 + string.Format("<TYPE>REMOTEACCESS</TYPE><CODE>{0}</CODE><TITLE>{1}</TITLE><MESSAGE>{2}</MESSAGE>", "200", "远程错误", $"退款失败,{paymentBack.State}")
                                                 + "</HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    // Any other State fails at once, with no query.
                    result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                             + string.Format("<TYPE>REMOTEACCESS</TYPE><CODE>{0}</CODE><TITLE>{1}</TITLE><MESSAGE>{2}</MESSAGE>", "200", "远程错误", $"退款失败,{paymentBack.State}")
                                             + "</HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (Exception ex)
            {
                // Escaped for the same reason as in Pay.
                result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                   + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDt2 = new XmlDocument();
            xmlDt2.LoadXml(result.ToString());
            return xmlDt2;
        }
        /// <summary>
        /// Sends nothing to the gateway. It always returns the bare success skeleton, with an empty
        /// RETURN_DATA and no return_code element.
        /// </summary>
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", returnData));
            XmlDocument xmlDt = new XmlDocument();
            xmlDt.LoadXml(result.ToString());
            return xmlDt;
        }
        /// <summary>
        /// Seconds since the Unix epoch in UTC, as a string. Convert.ToInt64 rounds the fractional
        /// part to the nearest second instead of truncating it. The requests in this class use
        /// GetTimeStampNew instead.
        /// </summary>
        public string GetTimeStamp()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }


        /// <summary>
        /// Gives the same value as GetTimeStamp but as a long, which is the type
        /// SecureMessage.Timestamp receives here.
        /// </summary>
        public long GetTimeStampNew()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        }



        /// <summary>
        /// Posts one TradePaymentQuery message and repeats it while State stays 0. Without isFor
        /// there is a single try, and with it the count comes from LMPollingTimes. The same
        /// message, with the same Guid and Timestamp, is reposted every round. When the tries run
        /// out, the last reply is returned, so callers can still see State 0.
        /// </summary>
        private PayMentBackData Query(string requestNum, string orderNum = "", bool isFor = false)
        {
            //默认轮询次数
            int loop = 1;
            if (isFor)
            {
                //查询轮询次数
                string polling = ConfigurationManager.AppSettings["LMPollingTimes"];
                // This runs before the try. A non-numeric setting throws FormatException without
                // the 查询异常 prefix. A value of 0 or less skips the loop and returns null, and the
                // caller then fails when it reads State.
                loop = Convert.ToInt32(string.IsNullOrEmpty(polling) ? "45" : polling);
            }
            string ResstatusDesc = "";
            PayMentBackData paymentQueryRes = null;
            try
            {

                PayMentQuery paymentQuery = new PayMentQuery();
                paymentQuery.ClientTradeId = requestNum;


                SecureMessage message = new SecureMessage();//构建安全消息对象
                message.Guid = Guid.NewGuid().ToString();
                message.EncAlg = SecureMessage.EncAlgAesECBPKCS7Padding;
                message.HashAlg = SecureMessage.HashAlgMD5;
                message.Sender = Sender;
                message.Content = JsonConvert.SerializeObject(paymentQuery);
                message.Version = Version;
                message.Timestamp = GetTimeStampNew();
                message.Subject = "TradePaymentQuery";
                message.EncryptContentByAes(HongshRsa);
                message.Sign(Key);

                // orderNum only switches logging on. It is never sent to the gateway.
                if (!string.IsNullOrWhiteSpace(orderNum))
                {
                    NoPay.Submit.Log("ZYBank", requestNum + " ======查询请求报文：data:" + JsonConvert.SerializeObject(paymentQuery) + ",base:" + JsonConvert.SerializeObject(message));

                }

                while (loop > 0)
                {
                    string url = Url + "api/trade2/paymentQuery";
                    paymentQueryRes = HttpUtil.Post<PayMentBackData>(url, message, HongshRsa);

                    if (!string.IsNullOrWhiteSpace(orderNum))
                    {
                        NoPay.Submit.Log("ZYBank", requestNum + " ======查询响应报文：" + JsonConvert.SerializeObject(paymentQueryRes));
                    }

                    // State 1 ends polling with the reply, State 0 waits two seconds and tries
                    // again, and any other value is returned at once.
                    if (paymentQueryRes.State == 1)
                    {
                        return paymentQueryRes;
                    }
                    else if (paymentQueryRes.State == 0)
                    {
                        loop--;
                        System.Threading.Thread.Sleep(2000);
                    }
                    else // 253、254 及其他状态不再轮询
                    {
                        return paymentQueryRes;
                    }
                }
                return paymentQueryRes;
            }
            catch (Exception ex)
            {
                // Wraps any failure in a new exception whose message starts with 查询异常, and the
                // original is not attached as an inner exception.
                throw new Exception("查询异常" + ex.Message + ResstatusDesc);
            }
        }

        /// <summary>
        /// Polls the refund status of an order with TradeRefundQuery, always in polling mode, for
        /// RFDLMPollingTimes tries (45 by default) two seconds apart. The request reuses the
        /// PayMentQuery shape, so the order id is the lookup key. As in Query, the setting is
        /// parsed outside the try, and a count of 0 or less returns null.
        /// </summary>
        public PayMentBackData RefundQuery(string out_trade_no)
        {
            string polling = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
            int loop = Convert.ToInt32(string.IsNullOrEmpty(polling) ? "45" : polling);
            string ResstatusDesc = "";
            PayMentBackData paymentQueryRes = null;
            try
            {

                PayMentQuery paymentQuery = new PayMentQuery();
                paymentQuery.ClientTradeId = out_trade_no;

                SecureMessage message = new SecureMessage();//构建安全消息对象
                message.Guid = Guid.NewGuid().ToString();
                message.EncAlg = SecureMessage.EncAlgAesECBPKCS7Padding;
                message.HashAlg = SecureMessage.HashAlgMD5;
                message.Sender = Sender;
                message.Version = Version;
                message.Content = JsonConvert.SerializeObject(paymentQuery);
                message.Timestamp = GetTimeStampNew();
                message.Subject = "TradeRefundQuery";
                message.EncryptContentByAes(HongshRsa);
                message.Sign(Key);

                while (loop > 0)
                {
                    string url = Url + "api/trade2/refundQuery";
                    paymentQueryRes = HttpUtil.Post<PayMentBackData>(url, message, HongshRsa);
                    if (paymentQueryRes.State == 1)
                    {
                        return paymentQueryRes;
                    }
                    else if (paymentQueryRes.State == 0)
                    {
                        loop--;
                        System.Threading.Thread.Sleep(2000);
                    }
                    else // 253、254 及其他状态不再轮询
                    {
                        return paymentQueryRes;
                    }

                }
                return paymentQueryRes;
            }
            catch (Exception ex)
            {
                throw new Exception("查询异常" + ex.Message + ResstatusDesc);
            }
        }
        /// <summary>
        /// Maps the gateway's pay-way code to a display name and then applies isacronym. "0", empty
        /// or null adds a fixed prefix, "1" gives the name alone, "2" gives a fixed bank name, and
        /// any other value is returned verbatim. For WeChat, "1" yields 微信.
        /// </summary>
        private string GetPayType(int payType)
        {
            string type = "";
            switch (payType)
            {
                case (int)ClientPayWayConstant.Unknown:
                    type = "未知";
                    break;
                case (int)ClientPayWayConstant.WeChatPay:
                    type = "微信";
                    break;
                case (int)ClientPayWayConstant.Alipay:
                    type = "支付宝";
                    break;
                case (int)ClientPayWayConstant.YunShanFu:
                    type = "云闪付";
                    break;
                case (int)ClientPayWayConstant.CBPay:
                    type = "数字货币";
                    break;
                default:
                    type = "其他";
                    break;
            }
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return $"中原{type}";
            }
            else if (isacronym == "1")
            {
                return $"{type}";
            }
            else if (isacronym == "2")
            {
                return $"中原银行";
            }
            return isacronym;
        }
    }
}
