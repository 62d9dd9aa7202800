/*
 * Runs card and wallet payments through a remote gateway: pay, query, cancel, refund and device
 * sign-in, with each result wrapped in an XML reply whose return_code is SUCCESS, USER_PAYING or
 * FAIL. The constructor reads the gateway URL and a device-to-terminal table from an encrypted
 * config file. Every operation first needs a session key for the calling device, either from the
 * static workKeys cache or from a fresh PostSignin, which stores the key the gateway hands back.
 * The matched device's terminal fields are then copied into instance fields and sent in a request
 * through the Tools post methods. A response code of A0 makes the operation sign in again, so the
 * next call uses the refreshed key.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Utils;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.GRGBankingPay
{
    /// <summary>
    /// Every call overwrites acTermCode and acAddition before it builds its request, so these
    /// fields always reflect the device of the most recent call on this instance.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Gateway endpoint from the config file, passed to every Tools post call, including
        /// sign-in; it stays null if the config lacks it.
        /// </summary>
        private string URL;
        /// <summary>
        /// Copied from the matched Relations entry; only PostSignin sends it, as the sign-in
        /// request's m_acAddition.
        /// </summary>
        private string acAddition;
        /// <summary>
        /// Terminal code of the current device, set from Relations before each request and sent as
        /// m_acTermCode.
        /// </summary>
        private string acTermCode;
        /// <summary>
        /// Device-to-terminal table parsed from JSON in the config. It stays null if the
        /// constructor returned early or threw, and every lookup then fails inside the callers' try
        /// blocks, producing a FAIL reply.
        /// </summary>
        private List<Entity.Relations> Relations;
        /// <summary>
        /// workKeys is static, so session keys are shared by every Submit instance and keyed only
        /// by device. PostSignin writes to it under the static lock, while Pay, Inquire, Cancel
        /// and Refund read it without one, so it is a concurrent dictionary.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<string, string> workKeys = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
        /// <summary>
        /// Static lock object, so sign-ins are serialized across all instances and not just this
        /// one.
        /// </summary>
        private static object obj = new object();
        /// <summary>
        /// Retry budget for Inquire's polling loop; the value 6 also marks a call as the outermost
        /// one, which restores it afterwards.
        /// </summary>
        private int InquireCount = 6;
        /// <summary>
        /// Number of leading order_id characters that form the device id in Inquire; defaults to 7
        /// when the config omits it.
        /// </summary>
        private int substringlength { get; set; }
        /// <summary>
        /// Any failure here is swallowed, leaving the fields null or at their defaults, so later
        /// calls fail inside their own try blocks and do not throw to the caller.
        /// </summary>
        public Submit(string filename)
        {
            XElement xelement = null;
            try
            {
                // The config file is decrypted with this machine's MAC address as the key, so a
                // file prepared for one machine is only readable there.
                xelement = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                // URL and Relations are both required; if either is missing or blank, the
                // constructor stops here and substringlength keeps its default of zero.
                if (xelement.Element("URL") == null || string.IsNullOrEmpty(xelement.Element("URL").Value.Trim()) || xelement.Element("Relations") == null || string.IsNullOrEmpty(xelement.Element("Relations").Value.Trim()))
                {
                    return;
                }
                URL = xelement.Element("URL").Value.Trim();
                Relations = JsonConvert.DeserializeObject<List<Entity.Relations>>(xelement.Element("Relations").Value.Trim());
                // For example, an absent or empty element gives 7, and "9" gives 9; a non-numeric
                // value throws and is swallowed by the catch below.
                substringlength = (xelement.Element("substringlength") == null || string.IsNullOrEmpty(xelement.Element("substringlength").Value)) ? 7 : Convert.ToInt32(xelement.Element("substringlength").Value.Trim());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends a payment for the scanned auth_code. It returns SUCCESS with pay_nd and a payment
        /// name, USER_PAYING when the gateway asks for a later query, or FAIL. All failures, thrown
        /// ones included, come back as a FAIL document and never as an exception.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_type, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            // The payment type is inferred from the scanned code's length and prefix; see GetType.
            string ncType = GetType(auth_type, auth_code, "");
            XDocument xDocument = null;
            xDocument = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xElement = new XElement("RETURN_DATA");
            xDocument.Root.Add(new XElement("BODY", xElement));
            try
            {
                string workKey;
                // A cached key means the device signed in earlier, so only the terminal fields
                // need reloading here. Otherwise PostSignin loads those fields itself and caches a
                // new key. When sign-in fails with a configured device, a FAIL reply is returned.
                // When the device has no config, PostSignin throws and the catch returns FAIL.
                if (workKeys.ContainsKey(rec_device))
                {
                    Entity.Relations relations = Relations.FirstOrDefault((Entity.Relations t) => t.device == rec_device);
                    if (relations == null || string.IsNullOrEmpty(relations.acTermCode) || string.IsNullOrEmpty(relations.acAddition))
                    {
                        throw new Exception("找不到对应的配置，请修改配置");
                    }
                    acTermCode = relations.acTermCode;
                    acAddition = relations.acAddition;
                    workKey = workKeys[rec_device];
                }
                else if(PostSignin(rec_device))
                  workKey = workKeys[rec_device];
                else
                {
                    xElement.Add(new XElement("return_code", "FAIL"));
                    xElement.Add(new XElement("MESSAGE", "签到失败:"));
                    XmlDocument xmlDocument1 = new XmlDocument();
                    xmlDocument1.LoadXml(xDocument.ToString());
                    NoPay.Submit.Log("GRGBankingPayerror", "签到失败");
                    return xmlDocument1;
                }
                
                // The amount is zero-padded to 12 digits: 1500 becomes "000000001500". The trace
                // serial is the 6 characters that start 18 from the end of order_id; for a
                // 30-character id those are indexes 12 to 17. An id shorter than 18 throws and
                // yields FAIL.
                var request = new Tools.t8583() {
                    m_acAmount = money.ToString().PadLeft(12, '0'),
                    m_acTermCode = acTermCode,
                    m_acPrivate = auth_code,
                    m_acDetail = ncType,
                    m_acTraceSerial = order_id.Substring(order_id.Length - 18, 6)
                };
                NoPay.Submit.Log("GRGBankingPayerror", order_id);
                NoPay.Submit.Log("GRGBankingPayerror", request.m_acTraceSerial);
                NoPay.Submit.Log("GRGBankingPayerror", "Pay---请求报文：" + JsonConvert.SerializeObject(request));
                // A return of 0 from the post is treated as having a response to read. Any other
                // value skips straight to the FAIL reply below, which carries whatever response
                // code the request holds.
                if (Tools.iPostMicropay(ref request, workKey, URL,10000) == 0)
                {
                    NoPay.Submit.Log("GRGBankingPayerror", "Pay---响应报文" + JsonConvert.SerializeObject(request));
                    // "00" is the code GetMsg describes as a successful transaction.
                    if (request.m_acRespCode == "00")
                    {
                        xElement.Add(new XElement("return_code", "SUCCESS"));
                        xElement.Add(new XElement("MESSAGE", "交易成功"));
                        xElement.Add(new XElement("pay_nd", request.m_acPrivate));
                        xElement.Add(new XElement("payment", TypeName(ncType)));
                        XmlDocument xmlDocument2 = new XmlDocument();
                        xmlDocument2.LoadXml(xDocument.ToString());
                        return xmlDocument2;
                    }
                    // Codes 68, NA and BH, or an empty code, are treated as pending, and the
                    // caller is told to query. IndexOf is a substring test, so any code contained
                    // in "68,NA,BH" also matches.
                    if ("68,NA,BH".IndexOf(request.m_acRespCode) >= 0 || string.IsNullOrEmpty(request.m_acRespCode))
                    {
                        xElement.Add(new XElement("return_code", "USER_PAYING"));
                        xElement.Add(new XElement("MESSAGE", "需要查询"));
                        xElement.Add(new XElement("pay_nd", request.m_acPrivate));
                        XmlDocument xmlDocument3 = new XmlDocument();
                        xmlDocument3.LoadXml(xDocument.ToString());
                        return xmlDocument3;
                    }
                    else if (request.m_acRespCode == "A0")
                    {
                        // A0 is the MAC-check failure code, so a new key is fetched for later
                        // calls. This payment still falls through to FAIL.
                        PostSignin(rec_device);
                    }
                }
                // Reached for every unhandled response code, and after the A0 re-sign-in.
                xElement.Add(new XElement("return_code", "FAIL"));
                xElement.Add(new XElement("MESSAGE", order_id+"支付失败:" + GetMsg(request.m_acRespCode)));
                XmlDocument xmlDocument4 = new XmlDocument();
                xmlDocument4.LoadXml(xDocument.ToString());
                return xmlDocument4;
            }
            catch (Exception ex)
            {
                // Covers missing config, sign-in exceptions, short order ids and the Tools post
                // calls themselves.
                NoPay.Submit.Log("GRGBankingPayerror", ex.Message + "--------" + ex.ToString());
                xElement.Add(new XElement("return_code", "FAIL"));
                xElement.Add(new XElement("MESSAGE", "错误信息：" + ex.Message));
                XmlDocument xmlDocument5 = new XmlDocument();
                xmlDocument5.LoadXml(xDocument.ToString());
                NoPay.Submit.Log("GRGBankingPayerror", ex.Message+ex.InnerException?.Message);
                return xmlDocument5;
            }
        }

        /// <summary>
        /// Queries an earlier payment using only order_id. The device, original amount and original
        /// trace serial are all read back from fixed positions in the id. The rec_device argument
        /// is overwritten and never used.
        /// </summary>
        public XmlDocument Inquire(string order_id, string rec_organ, string auth_type, ref QueryRecord pr, string rec_device = "")
        {
            // No code or pay_nd is passed, so ncType is always "000" here.
            string ncType = GetType(auth_type, "", "");
            XDocument xDocument = null;
            xDocument = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xElement = new XElement("RETURN_DATA");
            xDocument.Root.Add(new XElement("BODY", xElement));
            try
            {
                // The device id is the first substringlength characters of order_id; with the
                // default 7, "ABC1234…" gives "ABC1234".
                rec_device=order_id.Substring(0, substringlength);
                string workKey;
                // Same cached-key path as Pay. The else branch below signs in when no key exists
                // yet.
                if (workKeys.ContainsKey(rec_device))
                {
                    Entity.Relations relations = Relations.FirstOrDefault((Entity.Relations t) => t.device == rec_device);
                    if (relations == null || string.IsNullOrEmpty(relations.acTermCode) || string.IsNullOrEmpty(relations.acAddition))
                    {
                        throw new Exception("找不到对应的配置，请修改配置");
                    }
                    acTermCode = relations.acTermCode;
                    acAddition = relations.acAddition;
                    workKey = workKeys[rec_device];
                }
                else
                {
                    rec_device = order_id.Substring(0, substringlength);
                    // This recheck only matters if another thread cached a key after the check
                    // above; in that case the nested else runs.
                    if (!workKeys.ContainsKey(rec_device))
                    {
                        Entity.Relations relations = Relations.FirstOrDefault((Entity.Relations t) => t.device == rec_device);
                        if (relations == null || string.IsNullOrEmpty(relations.acTermCode) || string.IsNullOrEmpty(relations.acAddition))
                        {
                            throw new Exception("找不到对应的配置，请修改配置");
                        }
                        acTermCode = relations.acTermCode;
                        acAddition = relations.acAddition;
                        if (PostSignin(rec_device))
                            workKey = workKeys[rec_device];
                        else
                            throw new Exception("签到失败");
                    }
                    else
                    {
                        // Even with a key now cached, this path still looks up the config and
                        // signs in again before querying.
                        Entity.Relations relations = Relations.FirstOrDefault((Entity.Relations t) => t.device == rec_device);
                        if (relations == null || string.IsNullOrEmpty(relations.acTermCode) || string.IsNullOrEmpty(relations.acAddition))
                        {

                            rec_device = order_id.Substring(0, substringlength);
                            relations = Relations.FirstOrDefault((Entity.Relations t) => t.device == rec_device);
                            if (relations == null || string.IsNullOrEmpty(relations.acTermCode) || string.IsNullOrEmpty(relations.acAddition))
                            {
                                throw new Exception("找不到对应的配置，请修改配置");
                            }
                        }
                        // A sign-in failure here returns FAIL directly, while the sign-in failure
                        // in the branch above throws and is reported by the catch.
                        if (PostSignin(rec_device))
                            workKey = workKeys[rec_device];
                        else
                        {
                            xElement.Add(new XElement("return_code", "FAIL"));
                            xElement.Add(new XElement("MESSAGE", "签到失败:"));
                            XmlDocument xmlDocument1 = new XmlDocument();
                            xmlDocument1.LoadXml(xDocument.ToString());
                            NoPay.Submit.Log("GRGBankingPayerror", "签到失败");
                            return xmlDocument1;
                        }
                    }
                }
              
                // Fields are cut from the end of order_id. m_acAddition is the 8 characters from
                // length-26, and m_acAmount is the last 12. m_acPrivate is the same 6 characters
                // Pay sent as its trace serial. The new trace serial is 6 characters of the
                // epoch-milliseconds string: 1712345678901.5 gives "678901". order_id needs at
                // least 26 characters, or a FAIL reply comes back through the catch.
                var request = new Tools.t8583() {
                    m_acAddition=order_id.Substring(order_id.Length - 26, 8),
                    m_acAmount = order_id.Substring(order_id.Length - 12, 12).PadLeft(12,'0'),
                    m_acTermCode = acTermCode,
                    m_acPrivate = order_id.Substring(order_id.Length - 18, 6),
                    m_acDetail = ncType,
                    m_acTraceSerial = (DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds.ToString().Substring(7, 6).PadLeft(6, '0')
                };
                NoPay.Submit.Log("GRGBankingPayerror", order_id + "Inquire---请求报文：" + JsonConvert.SerializeObject(request));
                // iPostOrderQuery fills the request in place, and the checks below read its
                // updated fields.
                if (Tools.iPostOrderQuery(ref request, workKey, URL,10000) == 0)
                {
                    NoPay.Submit.Log("GRGBankingPayerror", order_id + "Inquire---响应报文" + JsonConvert.SerializeObject(request));
                    // Success here is judged by the returned m_acPrivate and not by m_acRespCode.
                    if (request.m_acPrivate == "00")
                    {
                        xElement.Add(new XElement("return_code", "SUCCESS"));
                        xElement.Add(new XElement("MESSAGE", "交易成功"));
                        xElement.Add(new XElement("pay_nd", request.m_acPrivate));
                        xElement.Add(new XElement("payment", TypeName(ncType)));
                        XmlDocument xmlDocument2 = new XmlDocument();
                        xmlDocument2.LoadXml(xDocument.ToString());
                        return xmlDocument2;
                    }
                    else if (request.m_acRespCode == "A0")
                    {
                        // After re-signing, the query is not retried and falls through to FAIL.
                        PostSignin(rec_device);
                    }
                    else
                    {
                        // InquireCount is an instance field shared with the nested Inquire calls,
                        // and the outermost call restores it once its retries finish. A nested
                        // Inquire that also misses can use up the remaining count. Each pass waits
                        // one second before trying again.
                        bool outermost = InquireCount == 6;
                        while (InquireCount-- > 0)
                        {
                            // The nested call omits rec_device because Inquire always derives the
                            // device from order_id.
                            XmlDocument xmlDocument = Inquire(order_id, rec_organ, auth_type, ref pr);
                            if (IsBsinessSuccess(xmlDocument.InnerXml))
                            {
                                if (outermost)
                                    InquireCount = 6;
                                return xmlDocument;
                            }
                            Thread.Sleep(1000);
                        }
                        if (outermost)
                            InquireCount = 6;
                    }
                }
                // Reached when the post returns nonzero, after an A0 re-sign-in, or once the retry
                // budget runs out.
                xElement.Add(new XElement("return_code", "FAIL"));
                xElement.Add(new XElement("MESSAGE","查询失败:" + GetMsg(request.m_acRespCode)));
                XmlDocument xmlDocument3 = new XmlDocument();
                xmlDocument3.LoadXml(xDocument.ToString());
                NoPay.Submit.Log("GRGBankingPayerror", order_id+"查询失败:"+ GetMsg(request.m_acRespCode));
                NoPay.Submit.Log("GRGBankingPayerror", "Inquire---响应报文" + JsonConvert.SerializeObject(request));
                return xmlDocument3;
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("GRGBankingPayerror", ex.Message + "--------" + ex.ToString());
                xElement.Add(new XElement("return_code", "FALL"));
                xElement.Add(new XElement("MESSAGE", "错误信息：" + ex.Message));
                XmlDocument xmlDocument4 = new XmlDocument();
                xmlDocument4.LoadXml(xDocument.ToString());
                NoPay.Submit.Log("GRGBankingPayerror", ex.Message);
                return xmlDocument4;
            }
        }

        /// <summary>
        /// Reverses a payment identified by pay_nd, for the given amount, through iPostRefund. Its
        /// replies follow the same SUCCESS, USER_PAYING and FAIL pattern as Pay.
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string pay_nd, string rec_device, string auth_type, int money)
        {
            // Because pay_nd is non-empty, the type comes from its characters 17 to 19, so pay_nd
            // needs at least 20 characters.
            string ncType = GetType(auth_type, "", pay_nd);
            XDocument xDocument = null;
            xDocument = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xElement = new XElement("RETURN_DATA");
            xDocument.Root.Add(new XElement("BODY", xElement));
            try
            {
                string workKey;
                // Same key acquisition as Pay: the cached key with reloaded terminal fields, or a
                // fresh sign-in.
                if (workKeys.ContainsKey(rec_device))
                {
                    Entity.Relations relations = Relations.FirstOrDefault((Entity.Relations t) => t.device == rec_device);
                    if (relations == null || string.IsNullOrEmpty(relations.acTermCode) || string.IsNullOrEmpty(relations.acAddition))
                    {
                        throw new Exception("找不到对应的配置，请修改配置");
                    }
                    acTermCode = relations.acTermCode;
                    acAddition = relations.acAddition;
                    workKey = workKeys[rec_device];
                }else
                    if(PostSignin(rec_device))
                       workKey = workKeys[rec_device];
                else
                {
                    xElement.Add(new XElement("return_code", "FAIL"));
                    xElement.Add(new XElement("MESSAGE", "签到失败:"));
                    XmlDocument xmlDocument1 = new XmlDocument();
                    xmlDocument1.LoadXml(xDocument.ToString());
                    NoPay.Submit.Log("GRGBankingPayerror", "签到失败");
                    return xmlDocument1;
                }

                // The amount is padded as in Pay. The trace serial uses the same position in
                // order_id as the original payment's serial, and the original pay_nd goes in
                // m_acPrivate.
                var request = new Tools.t8583()
                {
                    m_acAmount = money.ToString().PadLeft(12, '0'),
                    m_acTermCode = acTermCode,
                    m_acPrivate = pay_nd,
                    m_acDetail = ncType,
                    m_acTraceSerial = order_id.Substring(order_id.Length - 18, 6)
                };
                NoPay.Submit.Log("GRGBankingPayerror", "Cancel---请求报文：" + JsonConvert.SerializeObject(request));
                // A nonzero return falls through to the FAIL reply, and the response is logged.
                if (Tools.iPostRefund(ref request, workKey, URL,10000) == 0)
                {
                    if (request.m_acRespCode == "00")
                    {
                        xElement.Add(new XElement("return_code", "SUCCESS"));
                        xElement.Add(new XElement("MESSAGE", "撤销成功"));
                        xElement.Add(new XElement("pay_nd", request.m_acPrivate));
                        xElement.Add(new XElement("payment", TypeName(ncType)));
                        XmlDocument xmlDocument2 = new XmlDocument();
                        xmlDocument2.LoadXml(xDocument.ToString());
                        return xmlDocument2;
                    }
                    // Pending codes are handled as in Pay, so a cancel can come back as
                    // USER_PAYING.
                    if ("68,NA,BH".IndexOf(request.m_acRespCode) >= 0 || string.IsNullOrEmpty(request.m_acRespCode))
                    {
                        xElement.Add(new XElement("return_code", "USER_PAYING"));
                        xElement.Add(new XElement("MESSAGE", "需要查询"));
                        xElement.Add(new XElement("pay_nd", request.m_acPrivate));
                        XmlDocument xmlDocument3 = new XmlDocument();
                        xmlDocument3.LoadXml(xDocument.ToString());
                        return xmlDocument3;
                    }
                    else if (request.m_acRespCode == "A0")
                    {
                        PostSignin(rec_device);
                    }
                }
                // The message is built from GetMsg, which gives an empty text for codes it does
                // not list.
                xElement.Add(new XElement("return_code", "FAIL"));
                xElement.Add(new XElement("MESSAGE",  "撤销失败:" + GetMsg(request.m_acRespCode)));
                XmlDocument xmlDocument4 = new XmlDocument();
                xmlDocument4.LoadXml(xDocument.ToString());
                NoPay.Submit.Log("GRGBankingPayerror", order_id+"撤销失败:" + GetMsg(request.m_acRespCode));
                NoPay.Submit.Log("GRGBankingPayerror", "Cancel---响应报文" + JsonConvert.SerializeObject(request));
                return xmlDocument4;
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("GRGBankingPayerror", ex.Message);
                xElement.Add(new XElement("return_code", "FAIL"));
                xElement.Add(new XElement("MESSAGE", "错误信息：" + ex.Message));
                XmlDocument xmlDocument5 = new XmlDocument();
                xmlDocument5.LoadXml(xDocument.ToString());
                NoPay.Submit.Log("GRGBankingPayerror", ex.Message);
                return xmlDocument5;
            }
        }

        /// <summary>
        /// Refunds refund_fee against the payment pay_nd through iPostRefundOther. Unlike Cancel, a
        /// nonzero post result returns FAIL at once, and the SUCCESS reply carries no pay_nd or
        /// payment name.
        /// </summary>
        public XmlDocument Refund(string refund_id, string pay_nd, int refund_fee, string rec_organ, string rec_device, string order_id, string auth_type)
        {
            // As in Cancel, the type is cut from pay_nd characters 17 to 19.
            string ncType = GetType(auth_type, "", pay_nd);
            XDocument xDocument = null;
            xDocument = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xElement = new XElement("RETURN_DATA");
            xDocument.Root.Add(new XElement("BODY", xElement));
            try
            {
                string workKey;
                if (workKeys.ContainsKey(rec_device))
                {
                    Entity.Relations relations = Relations.FirstOrDefault((Entity.Relations t) => t.device == rec_device);
                    if (relations == null || string.IsNullOrEmpty(relations.acTermCode) || string.IsNullOrEmpty(relations.acAddition))
                    {
                        throw new Exception("找不到对应的配置，请修改配置");
                    }
                    acTermCode = relations.acTermCode;
                    acAddition = relations.acAddition;
                    workKey = workKeys[rec_device];
                }
                else if(PostSignin(rec_device))
                    workKey = workKeys[rec_device];
                else
                {
                    xElement.Add(new XElement("return_code", "FAIL"));
                    xElement.Add(new XElement("MESSAGE", "签到失败:"));
                    XmlDocument xmlDocument1 = new XmlDocument();
                    xmlDocument1.LoadXml(xDocument.ToString());
                    NoPay.Submit.Log("GRGBankingPayerror", "签到失败");
                    return xmlDocument1;
                }

                // refund_fee is zero-padded to 12 digits. The trace serial comes from order_id,
                // not refund_id, at the same position Pay used.
                var request = new Tools.t8583() {
                    m_acAmount = refund_fee.ToString().PadLeft(12, '0'),
                    m_acTermCode = acTermCode,
                    m_acPrivate = pay_nd,
                    m_acDetail = ncType,
                    m_acTraceSerial = order_id.Substring(order_id.Length - 18, 6)
                };
                NoPay.Submit.Log("GRGBankingPayerror", "Refund---请求报文：" + JsonConvert.SerializeObject(request));
                // The response fields are read from the request object that this call fills in.
                if (Tools.iPostRefundOther(ref request, workKey, URL,10000) == 0)
                {
                    if (request.m_acRespCode == "00")
                    {
                        xElement.Add(new XElement("return_code", "SUCCESS"));
                        xElement.Add(new XElement("MESSAGE", "退款成功"));
                        XmlDocument xmlDocument2 = new XmlDocument();
                        xmlDocument2.LoadXml(xDocument.ToString());
                        return xmlDocument2;
                    }
                    if ("68,NA,BH".IndexOf(request.m_acRespCode) >= 0 || string.IsNullOrEmpty(request.m_acRespCode))
                    {
                        xElement.Add(new XElement("return_code", "USER_PAYING"));
                        xElement.Add(new XElement("MESSAGE", "需要查询"));
                        xElement.Add(new XElement("pay_nd", request.m_acPrivate));
                        XmlDocument xmlDocument3 = new XmlDocument();
                        xmlDocument3.LoadXml(xDocument.ToString());
                        return xmlDocument3;
                    }
                    else if (request.m_acRespCode == "A0")
                    {
                        PostSignin(rec_device);
                    }
                }
                else
                {
                    // This FAIL message also appends whatever m_acPrivate holds after the failed
                    // post.
                    xElement.Add(new XElement("return_code", "FAIL"));
                    xElement.Add(new XElement("MESSAGE", "退款失败:" + GetMsg(request.m_acRespCode)+ request.m_acPrivate));
                    XmlDocument xmlDocument4 = new XmlDocument();
                    xmlDocument4.LoadXml(xDocument.ToString());
                    NoPay.Submit.Log("GRGBankingPayerror", GetMsg(request.m_acRespCode));
                    return xmlDocument4;
                }
                // Reached for unlisted codes and after an A0 re-sign-in.
                xElement.Add(new XElement("return_code", "FAIL"));
                xElement.Add(new XElement("MESSAGE", "退款失败:" + GetMsg(request.m_acRespCode)));
                XmlDocument xmlDocument5 = new XmlDocument();
                xmlDocument5.LoadXml(xDocument.ToString());
                NoPay.Submit.Log("GRGBankingPayerror", order_id+"退款失败:" + GetMsg(request.m_acRespCode));
                NoPay.Submit.Log("GRGBankingPayerror", "Refund---响应报文：" + JsonConvert.SerializeObject(request));
                return xmlDocument5;
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("GRGBankingPayerror", ex.Message);
                xElement.Add(new XElement("return_code", "FAIL"));
                xElement.Add(new XElement("MESSAGE", "错误信息：" + ex.Message));
                XmlDocument xmlDocument6 = new XmlDocument();
                xmlDocument6.LoadXml(xDocument.ToString());
                NoPay.Submit.Log("GRGBankingPayerror", ex.Message);
                return xmlDocument6;
            }
        }

        /// <summary>
        /// Picks a 3-character type code from a scanned code, or from a stored pay_nd when one is
        /// given. TypeName later turns that code into a display name for the reply.
        /// </summary>
        private string GetType(string authtype, string Code = "", string nd = "")
        {
            string result = "";
            int length = Code.Length;
            // Example: an 18-character code starting "13" gives "003", and a 19-character code
            // starting "62" gives "006". Codes of 16 to 24 characters starting 25 to 30 give
            // "002", and anything else, including an empty code, gives "000".
            if (length == 18 && "10、11、12、13、14、15".IndexOf(Code.Substring(0, 2)) >= 0)
            {
                result = "003";
            }
            else if (length == 19 && Code.Substring(0, 2) == "62")
            {
                result = "006";
            }
            else if (length > 15 && length < 25 && "25、26、27、28、29、30".IndexOf(Code.Substring(0, 2)) >= 0)
            {
                result = "002";
            }
            else
            {
                result = "000";
            }
            // A non-empty nd overrides the code-based result with its characters at indexes 17 to
            // 19. A shorter nd throws, and the calling operation's catch turns that into FAIL.
            if (!string.IsNullOrEmpty(nd))
            {
                result = nd.Substring(17, 3);
            }
            return result;
        }

        /// <summary>
        /// Gives the display name put in the payment element. Codes outside 001 to 006, including
        /// "000", give an empty string.
        /// </summary>
        private string TypeName(string type)
        {
            string result = "";
            switch (type)
            {
                case "001":
                    result = "惠农小钱包";
                    break;
                case "002":
                    result = "支付宝";
                    break;
                case "003":
                    result = "微信";
                    break;
                case "004":
                    result = "手机QQ";
                    break;
                case "005":
                    result = "百度钱包";
                    break;
                case "006":
                    result = "银联钱包";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Turns a gateway response code into message text. Null or unlisted codes give an empty
        /// string, so FAIL messages may end with just the prefix.
        /// </summary>
        private string GetMsg(string RespCode)
        {
            string text = "";
            switch (RespCode)
            {
                case "00":
                    text = "交易成功";
                    break;
                case "01":
                    text = "失败";
                    break;
                case "03":
                    text = "无效商户";
                    break;
                case "12":
                    text = "无效交易";
                    break;
                case "13":
                    text = "无效金额";
                    break;
                case "25":
                    text = "找不到原始交易";
                    break;
                case "30":
                    text = "报文格式错误";
                    break;
                case "40":
                    text = "请求的功能尚不支持";
                    break;
                case "44":
                    text = "请求流水号重复";
                    break;
                case "55":
                    text = "密码错";
                    break;
                case "57":
                    text = "不允许持卡人进行的交易";
                    break;
                case "58":
                    text = "不允许终端进行的交易";
                    break;
                case "61":
                    text = "交易金额超限";
                    break;
                case "64":
                    text = "交易金额与原交易不匹配";
                    break;
                case "65":
                    text = "超出交易次数限制";
                    break;
                case "75":
                    text = "密码错误次数超限";
                    break;
                case "94":
                    text = "拒绝，重复交易，请稍后重试";
                    break;
                case "96":
                    text = "系统异常或失效";
                    break;
                case "A0":
                    text = "MAC 校验错，请重新签到";
                    break;
                case "B2":
                    text = "查询结果过多，查询条件不明确";
                    break;
                case "B3":
                    text = "系统忙";
                    break;
                case "B4":
                    text = "商户状态不正常";
                    break;
                case "B5":
                    text = "终端商户不匹配";
                    break;
                case "B6":
                    text = "批次号不符";
                    break;
                case "B7":
                    text = "终端状态不正常";
                    break;
                case "B8":
                    text = "终端未签到";
                    break;
                case "B9":
                    text = "交易处于关闭状态";
                    break;
                case "BG":
                    text = "原交易不能退货";
                    break;
            }
            return text;
        }

        /// <summary>
        /// Signs the device in and caches the returned session key in workKeys. It also loads
        /// acTermCode and acAddition, which is why the Pay, Cancel and Refund sign-in paths need no
        /// separate config lookup. It throws when the device has no complete config, and every
        /// caller runs it inside a try.
        /// </summary>
        public bool PostSignin(string rec_device)
        {
            // Holding the static lock means two callers signing in at the same time cannot
            // interleave, though each still sends its own request.
            lock (obj)
            {
                Entity.Relations relations = Relations.FirstOrDefault((Entity.Relations t) => t.device == rec_device);
                if (relations == null || string.IsNullOrEmpty(relations.acTermCode) || string.IsNullOrEmpty(relations.acAddition))
                {
                    throw new Exception("找不到对应的配置，请修改配置");
                }
                acTermCode = relations.acTermCode;
                acAddition = relations.acAddition;
                // The trace serial is the local time as HHmmss; 14:05:09 gives "140509".
                var request = new Tools.t8583()
                {
                    m_acAddition = acAddition,
                    m_acTermCode = acTermCode,
                    m_acTraceSerial = DateTime.Now.ToString("HHmmss").PadLeft(6, '0')
                };
                // Both a zero post result and response code "00" are required before the returned
                // m_acAddition is taken as the new work key.
                if (Tools.iPostSignin(ref request, URL,10000) == 0 && request.m_acRespCode == "00")
                {   
                    // An existing key is overwritten, so an A0 re-sign-in replaces the stale key
                    // for every instance.
                    if (workKeys.ContainsKey(rec_device))
                    {
                        workKeys[rec_device]= request.m_acAddition;
                    }
                    else
                    {
                        workKeys.TryAdd(rec_device, request.m_acAddition);
                    }
                    return true;
                }
                else
                    NoPay.Submit.Log("GRGBankingPayerror", "签到失败："+GetMsg(request.m_acRespCode));
                // On failure the cached key, if any, is left in place.
                return false;
            }
        }


        /// <summary>
        /// Reads return_code from a reply built by this class; only SUCCESS counts, so USER_PAYING
        /// and FAIL replies keep Inquire's retry loop going.
        /// </summary>
        private bool IsBsinessSuccess(string xmlresult)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlresult);
            // The path matches the WU_ROOT/BODY/RETURN_DATA layout every operation builds.
            XmlNode xmlNode = xmlDocument.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_code");
            if (xmlNode == null)
            {
                return false;
            }
            return xmlNode.InnerText == "SUCCESS";
        }
    }
}
