/*
 * Connects a till to a payment provider's HTTP JSON API and turns each answer into a WU_ROOT
 * XmlDocument with a HEAD and a BODY/RETURN_DATA part. The constructor decrypts a settings file
 * and picks the appid and externalId for the current device or store. Pay, Refund, Inquire and
 * BalanceQuery each build an envelope of appId, nonceStr, timestamp, a JSON-serialised "data"
 * string and an HMAC-SHA256 "sign", post it and map the JSON reply. Pay and Refund hand accepted
 * but unfinished transactions to Inquire, which can poll. Only the constructor throws; every
 * request method reports its errors inside the returned XML.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using static NORVADEX.Pay.EvroLin.ChinaUmsv2.Entity;
using NORVADEX.Pay.EvroLin.HRZF.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using Utils;

namespace NORVADEX.Pay.EvroLin.HRZF
{
    /// <summary>
    /// Holds per-instance settings that are filled once in the constructor and read by every
    /// request method, so one instance serves a single device or store configuration.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Sent as "externalId" in the Pay payload; a matched CodeRelation entry replaces the value
        /// read from the file's top level.
        /// </summary>
        private string externalId { get; set; }
        /// <summary>
        /// Base address that each endpoint path such as "/api/admin/open/writeOff/code" is appended
        /// to by plain string concatenation.
        /// </summary>
        private string url { get; set; }
        private string appid { get; set; }
        /// <summary>
        /// Read only by GetPayType, where it selects the wording of the "payment" element in
        /// success replies.
        /// </summary>
        private string isacronym { get; set; } = "1";
        /// <summary>
        /// Its UTF-8 bytes are the HMAC-SHA256 secret for every request signature; if it is null,
        /// signing throws and the request method returns an error reply.
        /// </summary>
        private string Privatekey { get; set; }
        /// <summary>
        /// Compared only with "1" in the constructor; any other value, including null, selects
        /// matching by store code.
        /// </summary>
        private string ConfigType { get; set; }
        private List<CodeRelation> CodeRelationList { get; set; }
        /// <summary>
        /// Loads the settings from an encrypted file tied to this machine's MAC address; any
        /// failure is rethrown as a single load error.
        /// </summary>
        public Submit(string recorgan, string device, string filename)
        {
            // If DecryptFile returns null, no exception is raised and every field except isacronym
            // stays null, so later requests sign with a null key and fail inside their own try
            // blocks.
            XElement xconfig = null;
            try
            {
                xconfig = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (xconfig != null)
                {
                    // A missing or empty isacronym becomes "0"; the property's own default of "1"
                    // applies only when the file yields nothing.
                    isacronym = xconfig.Element("isacronym") == null || string.IsNullOrEmpty(xconfig.Element("isacronym").Value) ? "0" : xconfig.Element("isacronym").Value.Trim();
                    // Each of these is null when its element is absent, because ?.Value
                    // short-circuits instead of throwing.
                    appid = xconfig.Element("appid")?.Value;
                    url = xconfig.Element("url")?.Value;
                    externalId = xconfig.Element("externalId")?.Value;
                    Privatekey = xconfig.Element("Privatekey")?.Value;
                    ConfigType = xconfig.Element("ConfigType")?.Value;
                    // When the element is absent the whole ?.Value.Trim() chain yields null, so
                    // the relation lookup below is skipped and the top-level appid and externalId
                    // remain in use.
                    string strCodeRelation = xconfig.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(strCodeRelation))
                    {
                        // Expects a JSON array of objects that carry Code, appid and externalId;
                        // malformed JSON throws here and is rewrapped by the catch at the end of
                        // the constructor.
                        List<CodeRelation> CodeRelationList = JsonConvert.DeserializeObject<List<CodeRelation>>(strCodeRelation);
                        CodeRelation codeRelation = new CodeRelation();
                        // ConfigType "1" picks merchant settings per till device, any other value
                        // per store; a missing match stops construction.
                        if (ConfigType == "1")
                        {
                            // Code matching is exact and case-sensitive, and with duplicate codes
                            // the first entry in the array wins.
                            codeRelation = CodeRelationList.FirstOrDefault(x => x.Code == device);
                            if (codeRelation == null)
                            {
                                throw new Exception("前置机未找到当前收银机 " + device + " 的商户配置信息,请检查支付配置");
                            }
                        }
                        else
                        {
                            codeRelation = CodeRelationList.FirstOrDefault(x => x.Code == recorgan);
                            if (codeRelation == null)
                            {
                                throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                            }
                        }
                        // The matched relation overrides the appid and externalId read from the
                        // file's top level.
                        appid = codeRelation.appid;
                        externalId = codeRelation.externalId;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the messages are carried over into the new exception; the original
                // exception is not attached, so its type and stack trace are lost to the caller.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }
        /// <summary>
        /// 支付
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // A bare reply skeleton; each path below either rebuilds m_xcdReturn or returns
            // Inquire's result instead.
            XDocument m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement m_xeReturn_Data = new XElement("RETURN_DATA");
            m_xcdReturn.Root.Add(new XElement("BODY", m_xeReturn_Data));
            string responseStr = "";
            try
            {
                // Envelope fields that are signed together with "data"; timestamp is UTC
                // milliseconds since the epoch and the nonce is 16 random lowercase alphanumerics.
                var dic = new Dictionary<string, string>
                    {
                        { "appId", appid },
                        { "nonceStr", GetNonceStr(16) },
                        { "timestamp",DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString()},
                    };
                // Money arrives in cents and is sent as a decimal string in units, e.g. 1234
                // becomes "12.34"; merNo carries the caller's order_id.
                Dictionary<string, object> data = new Dictionary<string, object>
                {
                    { "payAmount", (Convert.ToDecimal(money) / 100).ToString() },
                    { "merNo", order_id },
                    { "externalId", externalId }
                };
                // A code of the form "serial:password" is split on its last colon; the serial
                // keeps any earlier colons, e.g. "A:B:123" sends serial "A:B" and password "123".
                if (auth_code.Contains(":"))
                {
                    var auth_codes = auth_code.Split(':');
                    try
                    {
                        // Replace removes every occurrence of ":" plus the last segment, not only
                        // the trailing one, so a serial that repeats that text is shortened too.
                        data.Add("serialNo", auth_code.Replace(":" + auth_codes[auth_codes.Length - 1], ""));
                        data.Add("cardPassword", auth_codes[auth_codes.Length - 1]);
                    }
                    catch (Exception ex)
                    {
                        // On failure only a log line is written, and the request still goes out
                        // with whichever card fields were already added.
                        NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HRZF", order_id + "======卡密码解析错误");
                    }
                }
                else
                {
                    // A code with no colon is sent whole as serialNo, and no cardPassword key is
                    // added.
                    data.Add("serialNo", auth_code);
                }
                // A JSON "null" or an empty list leaves productList empty. A null goods_info makes
                // DeserializeObject throw, which ends in the general error reply.
                var goods_list = JsonConvert.DeserializeObject<List<GoodsDetailInfo>>(goods_info);
                // Always sent, even when empty, as "productList": [] inside the data JSON.
                List<Dictionary<string, string>> productList = new List<Dictionary<string, string>> { };
                if (goods_list != null && goods_list.Count > 0)
                {
                    decimal allMoney = 0;
                    decimal TotalMoney = 0;
                    decimal convertMoney = Convert.ToDecimal(money) / 100;
                    var lineCount = goods_list.Count();
                    int i = 0;
                    foreach (var item in goods_list)
                    {
                        // Line totals are rounded to cents before summing so the ratio below is
                        // taken against the basket as the till would show it.
                        var biExactNumber = Math.Round(item.price * item.quantity * 100) / 100;
                        // Math.Round on decimal rounds halves to even, so a line worth 2.345
                        // becomes 2.34 while 2.355 becomes 2.36.
                        TotalMoney += biExactNumber;
                    }
                    // Ratio of paid amount to basket total, rounded to two decimals; e.g. 90.00
                    // paid on a 100.00 basket gives 0.90. An empty-priced basket makes TotalMoney
                    // zero and this division throws, which ends up in the generic error reply.
                    var percentValue = Math.Round((convertMoney / TotalMoney) * 100) / 100;
                    foreach (var item in goods_list)
                    {
                        i++;
                        // Each line's share is rounded to cents; e.g. price 3.30 x 2 x 0.90 =
                        // 5.94 stays 5.94.
                        var lineShare = Math.Round(item.price * item.quantity * percentValue, 2);
                        allMoney += lineShare;
                        // Only the last line absorbs the rounding difference, so the product
                        // prices sum exactly to the paid amount; e.g. shares 5.94 + 84.06 = 90.00
                        // against 90.00 paid leave nothing to adjust, while 5.94 + 85.06 would
                        // take 1.00 off the last line.
                        if (i == lineCount)
                        {
                            if (allMoney > convertMoney)
                            {
                                lineShare = lineShare - (allMoney - convertMoney);
                            }
                            // Trace: 10.00 paid on three 10.00 lines gives ratio 0.33 and shares
                            // of 3.30 each; the sum is 9.90, so the last line is raised by 0.10 to
                            // 3.40.
                            if (allMoney < convertMoney)
                            {
                                lineShare = lineShare + (convertMoney - allMoney);
                            }
                        }
                        // productPrice carries the whole line's share and productQuantity is fixed
                        // at "1", so the basket's real quantities are not sent; productName is
                        // included here but has no counterpart in Refund.
                        Dictionary<string, string> product = new Dictionary<string, string>
                        {
                            { "productId", item.goods_Id },
                            { "productPrice",lineShare.ToString()},
                            { "productQuantity", "1" },
                            { "productName",item.goods_Name},
                        };
                        productList.Add(product);
                    }
                }
                // Added as an object, so it is serialised as a nested array inside the "data" JSON
                // string rather than as a separate envelope field.
                data.Add("productList", productList);
                // The business payload is serialised to a JSON string first, and that string is
                // what gets signed and sent as the "data" field.
                dic.Add("data", JsonConvert.SerializeObject(data));
                // The signature must be computed after "data" is added and before the final
                // serialisation, since it covers every non-empty field except "sign".
                dic.Add("sign", GenerateRsaSign(dic, Privatekey));
                // The posted body keeps insertion order (appId, nonceStr, timestamp, data, sign);
                // the signature itself is independent of this order because GenerateRsaSign sorts
                // the keys.
                string strData = JsonConvert.SerializeObject(dic);
                // The log copy is made after signing so masking the password below changes neither
                // the request body nor its signature.
                var logDic = new Dictionary<string, string>(dic);
                if (data.ContainsKey("cardPassword"))
                {
                    data["cardPassword"] = "******";
                    // Only the logged copy gets the masked data, so the logged sign belongs to the
                    // unmasked payload and cannot be rechecked against the log text.
                    logDic["data"] = JsonConvert.SerializeObject(data);
                }
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HRZF", order_id + "======支付请求报文：" + JsonConvert.SerializeObject(logDic));
                // strMessage is the helper's out text and is read only when a failure reply is
                // built; an HTTP-level exception skips ahead to the catch blocks.
                responseStr = NORVADEX.Pay.EvroLin.HRZF.HttpHelper.HttpPost(url + "/api/admin/open/writeOff/code", strData, null, out string strMessage);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HRZF", order_id + "======支付响应报文：" + responseStr);
                // If deserialisation yields null, every ?. check below gives null and control
                // reaches the failure branch.
                Response<payResponseModel> response = JsonConvert.DeserializeObject<Response<payResponseModel>>(responseStr);
                // Status "2" is the only status treated as paid at once; any other status with
                // code 200 falls through to polling.
                if (response?.code == "200" && (response?.data?.status == "2"))
                {
                    // A fresh skeleton is built so that RETURN_DATA is attached under a new BODY
                    // before any fields are added to it.
                    m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                    m_xeReturn_Data = new XElement("RETURN_DATA");
                    m_xcdReturn.Root.Add(new XElement("BODY", m_xeReturn_Data));
                    #region 成功
                    m_xeReturn_Data.Add(new XElement("return_code", "SUCCESS"));
                    m_xeReturn_Data.Add(new XElement("return_msg", ""));
                    m_xeReturn_Data.Add(new XElement("order_id", order_id));
                    m_xeReturn_Data.Add(new XElement("pay_detail", ""));
                    // pay_nd carries the provider's order number, which the caller can keep for
                    // later refunds or queries.
                    m_xeReturn_Data.Add(new XElement("pay_nd", response?.data?.orderNo));
                    m_xeReturn_Data.Add(new XElement("money_type", "CNY"));
                    // Echoes the caller's amount in cents, not the decimal amount that was sent or
                    // that the provider returned.
                    m_xeReturn_Data.Add(new XElement("money", money.ToString()));
                    m_xeReturn_Data.Add(new XElement("pay_info", "华瑞众福_支付"));
                    // GetPayType is given an empty code, so it always takes its default branch,
                    // and the label depends only on isacronym.
                    m_xeReturn_Data.Add(new XElement("payment", GetPayType("")));
                    #endregion
                }
                else if (response?.code == "200" && (response?.data?.status != "2"))
                {
                    // Hands over to polling with the merchant order id; the provider order number
                    // is passed but Inquire queries by order_id.
                    return Inquire(order_id, response?.data?.orderNo, auth_type, "", true);
                }
                else
                {
                    // The provider text is inserted without escaping; if it contains XML markup
                    // characters, Parse throws and the general catch below produces the reply
                    // instead.
                    m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + response?.code + "；" + response?.msg + "_" + response?.message + "_" + strMessage + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException webEx)
            {
                // Network failures leave the sale in an unknown state; the reply reports the error
                // and does not poll.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("CQRCBRSA_Echase", order_id + "======客户端网络异常：" + webEx.Message + webEx.InnerException?.Message);
                QueryRecord qr = new QueryRecord();
                // Escape turns markup characters in the exception text into entities so the reply
                // can still be parsed.
                m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>客户端网络异常:" + System.Security.SecurityElement.Escape(webEx.Message + webEx.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                // Unlike Inquire and Refund, this reply also includes the stack trace in MESSAGE.
                m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + ex.StackTrace) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // Callers receive an XmlDocument, so the XDocument is reloaded from its string form.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(m_xcdReturn.ToString());
            return xmlDoc;
        }
        /// <summary>
        /// With isFor set this polls up to LMPollingTimes attempts (45 when unset), sleeping 2
        /// seconds after each pending answer, so a default poll can block about 90 seconds. type 0
        /// waits for a paid status, type 1 for a refunded one.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false, int type = 0)
        {
            // Returned unchanged only when the loop never runs, for example when LMPollingTimes is
            // set to "0" or to a negative number.
            XDocument m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement m_xeReturn_Data = new XElement("RETURN_DATA");
            m_xcdReturn.Root.Add(new XElement("BODY", m_xeReturn_Data));
            string responseStr = "";
            try
            {
                // Without isFor a single query is made; a pending answer then returns the pending
                // failure reply straight away, after one 2-second sleep.
                int n = 1;
                if (isFor)
                {
                    string times = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // A non-numeric LMPollingTimes throws a FormatException here, which becomes
                    // the "internal error" reply without any query being made.
                    n = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
                }
                while (n > 0)
                {
                    // Each attempt gets its own nonce, timestamp and signature, so no two polls
                    // send the same body.
                    var dic = new Dictionary<string, string>
                    {
                        { "appId", appid },
                        { "nonceStr", GetNonceStr(16) },
                        { "timestamp",DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString()},
                    };
                    // The only query key is orderNo, which is filled from order_id.
                    Dictionary<string, object> datas = new Dictionary<string, object>
                    {
                    { "orderNo", order_id }
                };
                    dic.Add("data", JsonConvert.SerializeObject(datas));
                    dic.Add("sign", GenerateRsaSign(dic, Privatekey));
                    string strData = JsonConvert.SerializeObject(dic);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HRZF", order_id + "======查询请求报文：" + strData);
                    responseStr = NORVADEX.Pay.EvroLin.HRZF.HttpHelper.HttpPost(url + "/api/admin/open/writeOff/getOrderStatus", strData, null, out string strMessage);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HRZF", order_id + "======查询响应报文：" + responseStr);
                    Response<queryResponse> response = JsonConvert.DeserializeObject<Response<queryResponse>>(responseStr);
                    // For refunds (type 1) statuses "8" and "14" count as done; these two checks
                    // do not test the response code.
                    if ((response?.code == "200" && (response?.data?.status == "2" && type == 0)) || (response?.data?.status == "8" && type == 1) || (response?.data?.status == "14" && type == 1))
                    {
                        m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                        XElement RETURN_DATA = new XElement("RETURN_DATA");
                        #region 成功
                        RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_DATA.Add(new XElement("return_msg", ""));
                        RETURN_DATA.Add(new XElement("order_id", order_id));
                        RETURN_DATA.Add(new XElement("pay_detail", ""));
                        RETURN_DATA.Add(new XElement("pay_nd", response?.data?.orderNo));
                        RETURN_DATA.Add(new XElement("money_type", "CNY"));
                        // Unlike Pay's reply, money here is the provider's payAmount string in
                        // decimal units, not cents.
                        RETURN_DATA.Add(new XElement("money", response?.data?.payAmount));
                        RETURN_DATA.Add(new XElement("pay_info", "华瑞众福_查询"));
                        RETURN_DATA.Add(new XElement("payment", GetPayType("")));
                        #endregion

                        m_xcdReturn.Root.Add(new XElement("BODY", RETURN_DATA));
                        // Setting n to -1 ends the while loop with the success reply in place.
                        n = -1;
                    }
                    else
                    {
                        // Statuses "1" and "3" are taken as still pending and retried; the failure
                        // reply built here is what is returned if the attempts run out.
                        if (response?.code == "200" && (response?.data?.status == "1" || response?.data?.status == "3"))
                        {
                            n--;
                            // Trace with 45 attempts: each pending answer decrements n and sleeps,
                            // including after the 45th answer, so up to 45 sleeps of 2 seconds run
                            // before this reply is returned.
                            m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.msg + "_" + response?.message + "；" + response?.code + "_" + strMessage + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            // Any other answer, including an unparsable one, stops polling
                            // immediately with a failure reply.
                            m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.msg + "_" + response?.message + response?.code + "_" + strMessage + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            // Ending the loop here skips any remaining attempts.
                            n = -1;
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                // A network exception ends polling at once, because the exception leaves the while
                // loop; no further attempts are made.
                m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(webEx.Message + webEx.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                // This reply omits the stack trace that Pay's general error reply includes.
                m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(m_xcdReturn.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// Posts a card serial to the balance endpoint and reports SUCCESS with data.balance;
        /// neither the response code nor a status is checked, so any reply that parses and has a
        /// data block counts as success.
        /// </summary>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            XDocument m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement m_xeReturn_Data = new XElement("RETURN_DATA");
            m_xcdReturn.Root.Add(new XElement("BODY", m_xeReturn_Data));
            string responseStr = "";
            try
            {
                var dic = new Dictionary<string, string>
                    {
                        { "appId", appid },
                        { "nonceStr", GetNonceStr(16) },
                        { "timestamp",DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString()},
                    };
                // Only the serial is sent; no password goes into this request.
                Dictionary<string, object> datas = new Dictionary<string, object>
                    {
                    { "serialNo", CardId }
                };
                dic.Add("data", JsonConvert.SerializeObject(datas));
                dic.Add("sign", GenerateRsaSign(dic, Privatekey));
                string strData = JsonConvert.SerializeObject(dic);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HRZF", order_id + "======余额查询请求报文：" + strData);
                responseStr = NORVADEX.Pay.EvroLin.HRZF.HttpHelper.HttpPost(url + "/api/admin/open/writeOff/getUserBalance", strData, null, out string strMessage);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HRZF", order_id + "======余额查询响应报文：" + responseStr);
                // The balance reply is read with the query response shape; a missing data block
                // throws and is reported with the raw response text.
                Response<queryResponse> response = JsonConvert.DeserializeObject<Response<queryResponse>>(responseStr);
                #region 成功
                m_xeReturn_Data.Add(new XElement("return_code", "SUCCESS"));
                m_xeReturn_Data.Add(new XElement("MESSAGE", ""));
                m_xeReturn_Data.Add(new XElement("order_id", order_id));
                // pay_nd carries the card id here, not a provider order number.
                m_xeReturn_Data.Add(new XElement("pay_nd", CardId));
                m_xeReturn_Data.Add(new XElement("money_type", "CNY"));
                m_xeReturn_Data.Add(new XElement("money", response.data.balance));
                m_xeReturn_Data.Add(new XElement("pay_info", "华瑞众福"));
                m_xeReturn_Data.Add(new XElement("payment", "华瑞众福"));
                #endregion
            }
            catch (Exception ex)
            {
                // The raw response text is appended and escaped, so the reply shows what the
                // provider actually returned when parsing or the balance read fails.
                m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>余额查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseStr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(m_xcdReturn.ToString());
            return xmlDoc;
        }
        /// <summary>
        /// 退款
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason, string goods_info)
        {
            XDocument m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement m_xeReturn_Data = new XElement("RETURN_DATA");
            m_xcdReturn.Root.Add(new XElement("BODY", m_xeReturn_Data));
            string responseStr = "";
            try
            {
                // Refund type 1 is a full refund when the refund equals the original amount;
                // otherwise type 2 sends a per-item breakdown spread the same way as in Pay.
                int type = (money == refund_fee) ? 1 : 2;
                var dic = new Dictionary<string, string>
                    {
                        { "appId", appid },
                        { "nonceStr", GetNonceStr(16) },
                        { "timestamp",DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString()},
                    };
                // refund_fee is converted from cents the same way as in Pay; refundType is an int
                // and is serialised as a JSON number, not a string.
                Dictionary<string, object> datas = new Dictionary<string, object>
                    {
                    { "refundAmount", (Convert.ToDecimal(refund_fee) / 100).ToString() },
                    { "orderNo", order_id },
                    { "refundType", type }
                };
                if (type == 2)
                {
                    // goods_info is parsed only for partial refunds; a full refund ignores it
                    // entirely.
                    var goods_list = JsonConvert.DeserializeObject<List<GoodsDetailInfo>>(goods_info);
                    List<Dictionary<string, string>> productList = new List<Dictionary<string, string>> { };
                    if (goods_list != null && goods_list.Count > 0)
                    {
                        decimal allMoney = 0;
                        decimal TotalMoney = 0;
                        // Shares are spread over the refund amount, so a 30.00 refund on a 100.00
                        // basket gives a ratio of 0.30.
                        decimal convertMoney = Convert.ToDecimal(refund_fee) / 100;
                        var lineCount = goods_list.Count();
                        int i = 0;
                        foreach (var item in goods_list)
                        {
                            var biExactNumber = Math.Round(item.price * item.quantity * 100) / 100;
                            TotalMoney += biExactNumber;
                        }
                        var percentValue = Math.Round((convertMoney / TotalMoney) * 100) / 100;
                        foreach (var item in goods_list)
                        {
                            i++;
                            var lineShare = Math.Round(item.price * item.quantity * percentValue, 2);
                            allMoney += lineShare;
                            if (i == lineCount)
                            {
                                if (allMoney > convertMoney)
                                {
                                    lineShare = lineShare - (allMoney - convertMoney);
                                }
                                if (allMoney < convertMoney)
                                {
                                    lineShare = lineShare + (convertMoney - allMoney);
                                }
                            }
                            // Each refund line uses refund-prefixed keys, has no product name, and
                            // has its quantity fixed at "1", with the line's whole share as its
                            // price.
                            Dictionary<string, string> product = new Dictionary<string, string>
                        {
                            { "refundProductId", item.goods_Id },
                            { "refundProductPrice",lineShare.ToString()},
                            { "refundProductQuantity", "1" }
                        };
                            productList.Add(product);
                        }
                    }
                    // A partial refund with no goods still sends an empty refundProductList.
                    datas.Add("refundProductList", productList);
                }
                dic.Add("data", JsonConvert.SerializeObject(datas));
                dic.Add("sign", GenerateRsaSign(dic, Privatekey));
                string strData = JsonConvert.SerializeObject(dic);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HRZF", order_id + "======退款请求报文：" + strData);
                responseStr = NORVADEX.Pay.EvroLin.HRZF.HttpHelper.HttpPost(url + "/api/admin/open/writeOff/orderRefund", strData, null, out string strMessage);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HRZF", order_id + "======退款响应报文：" + responseStr);
                // Only code, msg, message and data's status, orderNo and refundAmount are read
                // from this reply.
                Response<refundRelation> response = JsonConvert.DeserializeObject<Response<refundRelation>>(responseStr);
                // Statuses "8" and "14" are the two values accepted as refunded at once, matching
                // Inquire's type 1 check.
                if (response?.code == "200" && (response?.data?.status == "8" || response?.data?.status == "14"))
                {
                    m_xcdReturn = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    XElement RETURN_DATA = new XElement("RETURN_DATA");
                    #region 成功
                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("return_msg", ""));
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    RETURN_DATA.Add(new XElement("pay_detail", ""));
                    RETURN_DATA.Add(new XElement("pay_nd", response?.data?.orderNo));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    // money is the provider's refundAmount string in decimal units rather than the
                    // refund_fee in cents.
                    RETURN_DATA.Add(new XElement("money", response?.data?.refundAmount));
                    RETURN_DATA.Add(new XElement("pay_info", "华瑞众福_退款"));
                    RETURN_DATA.Add(new XElement("payment", GetPayType("")));
                    #endregion
                    m_xcdReturn.Root.Add(new XElement("BODY", RETURN_DATA));
                }
                else if (response?.code == "200" && (response?.data?.status != "8" && response?.data?.status != "14"))
                {
                    // A refund answered with code 200 but not yet refunded is polled as type 1
                    // until status 8 or 14.
                    return Inquire(order_id, response?.data?.orderNo, auth_type, "", true, 1);
                }
                else
                {
                    // As in Pay, the provider text is inserted without escaping, so markup
                    // characters in it lead to the general error reply.
                    m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款交易</TITLE><MESSAGE>退款失败:" + response?.msg + "_" + response?.code + "；" + response?.message + "_" + strMessage + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException webEx)
            {
                // A network exception is reported directly, without handing over to Inquire.
                m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(webEx.Message + webEx.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(m_xcdReturn.ToString());
            return xmlDoc;
        }
        /// <summary>
        /// Builds and returns an empty reply with no request to the provider.
        /// </summary>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {

            XDocument m_xcdReturn = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement m_xeReturn_Data = new XElement("RETURN_DATA");
            m_xcdReturn.Root.Add(new XElement("BODY", m_xeReturn_Data));
            // The reply has an empty RETURN_DATA and no return_code, so a caller looking for
            // SUCCESS finds none.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(m_xcdReturn.ToString());
            return xmlDoc;
        }
        /// <summary>
        /// 获取时间戳
        /// </summary>
        public string GetTimeStamp()
        {
            // Counts seconds since the Unix epoch in UTC; the request methods use DateTimeOffset
            // milliseconds instead of this helper.
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 on a double rounds to the nearest whole second instead of
            // truncating, so x.6 seconds gives x+1.
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }
        /// <summary>
        /// 参数排序
        /// </summary>
        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            // Keys are ordered with the default string comparer, the same ordering that
            // GenerateRsaSign's SortedDictionary uses.
            var keyValuePairs = paramsMap.OrderBy(objDic => objDic.Key);
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> objDic in keyValuePairs)
            {
                string key = objDic.Key;
                // A null value throws a NullReferenceException, since ToString is called on it.
                string value = objDic.Value.ToString();
                // Keys and values are joined without encoding, so an "&" or "=" inside a value is
                // indistinguishable from a separator.
                sb.Append(key + "=" + value + "&");
            }
            // Drops the trailing "&", e.g. {b:2, a:1} gives "a=1&b=2"; an empty map makes the
            // length -1, and Substring throws.
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }
        /// <summary>
        /// 随机字符串
        /// </summary>
        private string GetNonceStr(int lenth)
        {
            var str = "";
            Random rad = new Random();
            // The alphabet has 36 characters, so every nonce character is a digit or a lowercase
            // letter.
            char[] arrChar = "0123456789abcdefghijklmnopqrstuvwxyz".ToCharArray();


            for (int i = 0; i < lenth; i++)
            {
                // Random.Next() is never negative, so the modulo always yields an index from 0 to
                // 35.
                str += arrChar[rad.Next() % arrChar.Length];

            }
            return str;
        }
        /// <summary>
        /// HMAC-SHA256签名
        /// </summary>
        public static string GenerateRsaSign(Dictionary<string, string> dic, string key)
        {
            try
            {
                // SortedDictionary orders keys by the default string comparer, which the provider
                // side must reproduce to verify the signature.
                var sortedDic = new SortedDictionary<string, string>(dic);
                var stringBuilder = new StringBuilder();

                foreach (var kvp in sortedDic)
                {
                    // Empty values are left out of the signed string, so a missing appid or data
                    // still signs without that field.
                    if (kvp.Key != "sign" && !string.IsNullOrEmpty(kvp.Value))
                    {
                        // Trace: appId "x", data "{...}", nonceStr "n" and timestamp "t" give
                        // "appId=x&data={...}&nonceStr=n&timestamp=t", with the data JSON placed
                        // raw and unencoded.
                        stringBuilder.Append(kvp.Key).Append("=").Append(kvp.Value).Append("&");
                    }
                }

                if (stringBuilder.Length > 0)
                {
                    // If every value was empty, nothing is appended and the HMAC is taken over an
                    // empty string.
                    stringBuilder.Remove(stringBuilder.Length - 1, 1);
                }

                // A null key makes GetBytes throw, and the catch below wraps that in the signing
                // error.
                using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
                {
                    var hashBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(stringBuilder.ToString()));
                    // A 32-byte HMAC-SHA256 digest becomes 64 lowercase hex characters.
                    return BytesToHex(hashBytes);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("生成签名失败", ex);
            }
        }

        /// <summary>
        /// Each byte becomes two zero-padded lowercase hex digits, e.g. 0x0a gives "0a".
        /// </summary>
        private static string BytesToHex(byte[] bytes)
        {
            var hexString = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                hexString.AppendFormat("{0:x2}", b);
            }
            return hexString.ToString();
        }
        /// <summary>
        /// Maps two-letter or three-digit channel codes onto three channel labels and sends every
        /// other code, including the empty string passed in this class, to a catch-all label.
        /// </summary>
        private string GetPayType(string payType)
        {
            string strType = "";
            switch (payType)
            {
                case "WX":
                case "001":
                    strType = "微信";
                    break;
                case "AL":
                case "002":
                    strType = "支付宝";
                    break;
                case "UN":
                case "005":
                case "045":
                    strType = "银联";
                    break;
                default:
                    strType = "其他";
                    break;
            }
            // isacronym "0" prefixes the brand to the type, "1" gives the type alone, "2" the
            // brand alone, and any other value is returned as the label itself.
            if (isacronym == "0")
            {
                // With isacronym "0", the fixed brand prefix is joined directly to the channel
                // label.
                return "华瑞" + strType;
            }
            else if (isacronym == "1")
            {
                return strType;
            }
            else if (isacronym == "2")
            {
                return "华瑞众福";
            }
            else
            {
                // Any other configured value is returned as it stands, so custom text in the
                // settings file becomes the payment label.
                return isacronym;
            }
        }
    }
}
