/*
 * Talks to a remote payment service over HTTP using signed JSON requests, and turns each reply
 * into an XML reply document. The constructor decrypts a config file, passing this machine's MAC
 * address as the key, into merchant, partner, key and URL settings that every later request reads.
 * Pay, Refund and Cancel each build a parameter map sorted by key, sign it with the Key included,
 * drop the Key and post the JSON. They then branch on RespCode, and Pay and Refund may poll the
 * private Query or the public RefundQuery until a final status arrives. Pay, Inquire, Refund and
 * Cancel each return an XmlDocument. On failure its HEAD carries a TITLE and MESSAGE; on success
 * its BODY/RETURN_DATA holds the order, amount and a payment-type label from GetPayType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.Configuration;
using System.Xml;
using NORVADEX.Pay.EvroLin.SJPay.Model;
using Utils;
using NORVADEX.Pay.EvroLin.PayRecord;
using Common;
using Newtonsoft.Json;
using PayBLL.SJPay.Model;

namespace NORVADEX.Pay.EvroLin.SJPay
{
    /// <summary>
    /// One instance holds the settings for one rec_organ. The settings are assigned only in the
    /// constructor, so a changed config file is picked up only by a new instance.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Selects how GetPayType shapes its label. The constructor sets it to "1" when the config
        /// element is missing or empty, and it stays null only if the constructor stopped before
        /// reaching that assignment.
        /// </summary>
        private string isacronym { get; set; }
        /// <summary>
        /// Read from config, but replaced by the MerchantID of a CodeRelation entry whose Code
        /// matches rec_organ.
        /// </summary>
        private string MerchantID { get; set; }
        private string PartnerID { get; set; }
        /// <summary>
        /// This secret is mixed into each request's signature but removed from the map before the
        /// JSON is posted.
        /// </summary>
        private string Key { get; set; }
        private string Url { get; set; }

        /// <summary>
        /// Reads settings from filename, decrypted by FileEncrypt with this machine's MAC address
        /// as the key argument. Any exception is logged and not rethrown, so construction always
        /// succeeds, and fields not yet assigned stay null for later requests.
        /// </summary>
        public Submit(string rec_organ,string filename)
        {
              XElement config = null;
            try
            {
                config = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                // A null result skips every assignment, so all fields, isacronym included, stay
                // null.
                if (config != null)
                {

                // A missing element leaves the field null, because ?. stops before Trim.
                MerchantID = config.Element("MerchantID")?.Value.Trim();
                PartnerID = config.Element("PartnerID")?.Value.Trim();
                Key = config.Element("Key")?.Value.Trim();
                Url = config.Element("Url")?.Value.Trim();

                  // A missing or empty value defaults to "1", which makes GetPayType return the
                  // bare label. A whitespace-only value is not empty, so it is trimmed to "",
                  // which GetPayType then treats like "0".
                  isacronym = config.Element("isacronym") == null || string.IsNullOrEmpty(config.Element("isacronym").Value) ? "1" : config.Element("isacronym").Value.Trim();

                // The CodeRelation element holds a JSON array, and the first entry whose Code
                // equals rec_organ is taken. An absent or empty element becomes an empty list, so
                // FirstOrDefault yields null. Malformed JSON throws into the catch below, after
                // the other fields are already set.
                CodeRelation codeRelation = (config.Element("CodeRelation") == null || string.IsNullOrEmpty(config.Element("CodeRelation").Value) ? new List<CodeRelation>() : Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeRelation>>(config.Element("CodeRelation").Value.Trim())).FirstOrDefault(x=>x.Code==rec_organ);
                if (codeRelation!=null)
                {
                        // Only the merchant ID is overridden per rec_organ; PartnerID, Key and Url
                        // stay shared.
                        MerchantID= codeRelation.MerchantID;
                }
                }
            }
            catch(Exception e) 
            {
                // The exception is logged under a fixed category and swallowed.
                NoPay.Submit.Log("SJPayException",e.Message + e?.ToString());
            }

    }

        /// <summary>
        /// Sends one payment for the code in auth_code and confirms it by polling Query. Only
        /// order_id, money and auth_code go into the request, together with the config fields.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // This is the success skeleton: an empty HEAD with namespace declarations. Error paths
            // replace xDoc as a whole, so anything already added to returnData is dropped.
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            // returnData has no parent yet, so Add puts that same instance into the tree rather
            // than a copy. Later Adds to returnData therefore show up in xDoc.
            xDoc.Root.Add(new XElement("BODY", returnData));
            string url = string.Empty;
            try
            {
                // Keys are kept sorted, so the parameters are enumerated in key order when the
                // signing string is built.
                SortedDictionary<string, object> d = new SortedDictionary<string, object>();

                d.Add("CurrencyCode", "156");
                d.Add("Key", Key);
                d.Add("MerchantID", MerchantID);
                d.Add("MerchantTxnNo", order_id);
                d.Add("PartnerID", PartnerID);
                d.Add("QRCode", auth_code);//公司内置条码信息
                // money arrives in hundredths and is sent in whole units, so 1234 becomes 12.34.
                // The decimal is formatted with the current culture.
                d.Add("TxnAmt", (money / 100).ToString());
                // InvariantInfo keeps the / and : separators literal whatever the current culture,
                // so the timestamp text is stable.
                d.Add("TxnReqTime", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                d.Add("TxnType", "2");
                // Signing happens while Key is still in the map, so the secret is part of the
                // signed string. Sign itself is added after signing and is not part of it.
                d.Add("Sign", SJPay.Model.SignHelper.SignSHA256(SJPay.Model.SignHelper.ParseDictionary(d)));
                // Removing Key afterwards keeps the secret out of the posted JSON.
                d.Remove("Key");
                var data = Newtonsoft.Json.JsonConvert.SerializeObject(d);
                
              
                
                NoPay.Submit.Log("SJPay", $"{order_id} ======支付请求报文：data:{d},base:{Newtonsoft.Json.JsonConvert.SerializeObject(d)}");

                // A null or empty reply makes the deserialize or the RespCode read below throw,
                // which ends in the catch.
                var response = Model.HtptHeleper.HttpPost(Url, data);
                NoPay.Submit.Log("SJPay", order_id + "======支付请求响应：" + response);
                BackData result = Newtonsoft.Json.JsonConvert.DeserializeObject<BackData>(response);
                // Three RespCode values are handled: "XX" fails at once, while "X0" and "00" are
                // both confirmed by polling. Any other code leaves the empty success skeleton,
                // without return_code, as the result.
                if (result.RespCode == "XX")
                {

                    // Error replies put CODE 200 plus a TITLE and MESSAGE in HEAD, with an empty
                    // BODY. SecurityElement.Escape turns <, >, &, quotes and apostrophes into
                    // entities so the remote text cannot break the XML that Parse reads.
                    xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付方法内部错误</TITLE><MESSAGE>支付失败" + System.Security.SecurityElement.Escape(result.RespDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }
                else if (result.RespCode == "X0")
                {

                    // With isFor set to true, Query retries up to LMPollingTimes times (default
                    // 45), 2 seconds apart, so this call can block for about 90 seconds. The empty
                    // orderNum turns off query logging.
                    BackData query = Query(order_id, "", true);

                    if (query.RespCode == "00")
                    {
                        returnData.Add(new XElement("return_code", "SUCCESS"));
                        returnData.Add(new XElement("MESSAGE", ""));
                        returnData.Add(new XElement("order_id", order_id));
                        // The transaction number and amount come from the query reply, not from
                        // the payment reply or the money argument.
                        returnData.Add(new XElement("pay_nd", query.PlatformTxnNo));
                        returnData.Add(new XElement("money_type", "CNY"));
                        returnData.Add(new XElement("money", query.TxnAmt));
                        returnData.Add(new XElement("pay_info", "石基支付"));

                        string payType = GetPayType(query.AccType);
                        returnData.Add(new XElement("payment", payType));

                    }
                    else
                    {
                        xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付方法内部错误</TITLE><MESSAGE>支付失败" + System.Security.SecurityElement.Escape(query.RespDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                    }


                }
                else if (result.RespCode == "00")
                {
                    // This is the same confirmation as the "X0" branch: even an immediate "00" is
                    // checked with Query before success is reported.
                    BackData query = Query(order_id, "", true);

                    if (query.RespCode == "00")
                    {
                        returnData.Add(new XElement("return_code", "SUCCESS"));
                        returnData.Add(new XElement("MESSAGE", ""));
                        returnData.Add(new XElement("order_id", order_id));
                        returnData.Add(new XElement("pay_nd", query.PlatformTxnNo));
                        returnData.Add(new XElement("money_type", "CNY"));
                        returnData.Add(new XElement("money", query.TxnAmt));
                        returnData.Add(new XElement("pay_info", "石基支付"));

                        string payType = GetPayType(query.AccType);
                        returnData.Add(new XElement("payment", payType));

                    }
                    else
                    {
                        xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付方法内部错误</TITLE><MESSAGE>支付失败" + System.Security.SecurityElement.Escape(query.RespDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                    }

                }
                



            }
            catch (Exception ex)
            {
                // This also catches the wrapped exception that Query throws and any failure to
                // read the polling setting. The inner exception's message is appended when there
                // is one.
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + url) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
           

            // The result is converted to an XmlDocument by writing it out as text and loading that
            // text again.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xDoc.ToString());
            return xmlDoc;


        }


        /// <summary>
        /// Looks up a payment once. isFor set to false keeps Query to a single request, and the
        /// non-empty orderNum "1" switches on query logging.
        /// </summary>
        public XmlDocument Inquire(string out_trade_no, string Pay_nd)
        {

            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", returnData));

            try
            {
                BackData result = Query(out_trade_no, "1", false);
                // Every code other than "00" counts as failure here, with no retry for "X0".
                if (result.RespCode == "00")
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", out_trade_no));
                    returnData.Add(new XElement("pay_nd", result.PlatformTxnNo));
                    returnData.Add(new XElement("money_type", "CNY"));
                    returnData.Add(new XElement("money", result.TxnAmt));
                    returnData.Add(new XElement("pay_info", "石基支付"));

                    string payType = GetPayType(result.AccType);
                    returnData.Add(new XElement("payment", payType));

                }
                else
                {
                    xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + System.Security.SecurityElement.Escape(result.RespDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }





            }
            catch (Exception ex)
            {
                // When the request or parsing failed, the message starts with the prefix that
                // Query adds.
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }

          

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xDoc.ToString());
            return xmlDoc;




        }


        /// <summary>
        /// refund_amount is in hundredths and is sent scaled to whole units. money is handed to
        /// RefundQuery as its plain integer text. A refund that RefundCache reports as already seen
        /// is not sent again, only looked up.
        /// </summary>
        public XmlDocument Refund(string out_trade_no, string refund_id, int money, decimal refund_amount)
        {

            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", returnData));

            try
            {

                // When GetRefundRedis returns true for this refund_id and order, no refund request
                // is posted. The status is read with RefundQuery and returned directly.
                if (RefundCache.GetRefundRedis(refund_id, out_trade_no, ""))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // RefundQuery keeps retrying while the reply is "X0", up to RFDLMPollingTimes
                    // times.
                    BackData result = RefundQuery(out_trade_no, money.ToString());
                    if (result.RespCode == "00")
                    {
                        returnData.Add(new XElement("return_code", "SUCCESS"));
                        returnData.Add(new XElement("MESSAGE", ""));
                        returnData.Add(new XElement("order_id", out_trade_no));
                        returnData.Add(new XElement("pay_nd", result.PlatformTxnNo));
                        returnData.Add(new XElement("money_type", "CNY"));
                        returnData.Add(new XElement("money", result.TxnAmt));
                        returnData.Add(new XElement("pay_info", "石基支付退款"));
                        string payType = GetPayType(result.AccType);
                        returnData.Add(new XElement("payment", payType));

                    }else if (result.RespCode == "XX")
                    {
                        // Both non-success branches build the same failure document.
                        xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败," + System.Security.SecurityElement.Escape(result.RespDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else {
                        xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败," + System.Security.SecurityElement.Escape(result.RespDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    xmlDoc.LoadXml(xDoc.ToString());
                    return xmlDoc;

                }
                {
                // This code is reached only when GetRefundRedis returned false, because the branch
                // above returns. The surrounding braces only limit scope.
                SortedDictionary<string, object> d = new SortedDictionary<string, object>();
                d.Add("Key", Key);
                d.Add("CurrencyCode", "156");
                d.Add("MerchantID", MerchantID);
                // Both the merchant field and the original-merchant field carry the same
                // configured MerchantID.
                d.Add("OrgMerchantID", MerchantID);//机构商户号	OrgMerchantID	String	是	原始交易商户号
                d.Add("RefundTxnNo", refund_id);//退款申请流水号
                // A refund_amount of 1500 hundredths is sent as 15.
                d.Add("RefundAmt", (refund_amount / 100).ToString());
                d.Add("AccTypeFlag", "1");
                d.Add("OrgTxnNo", out_trade_no);
                d.Add("PartnerID", PartnerID);
                d.Add("TxnType", "4");
                d.Add("TxnReqTime", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                // As in Pay, Key is signed and then removed before serializing.
                d.Add("Sign", SJPay.Model.SignHelper.SignSHA256(SJPay.Model.SignHelper.ParseDictionary(d)));

                
                d.Remove("Key");
                var data = Newtonsoft.Json.JsonConvert.SerializeObject(d);


                // The reply is parsed before the log line below runs, so a failed post or parse
                // skips that log.
                BackData result = JsonConvert.DeserializeObject<BackData>(Model.HtptHeleper.HttpPost(Url, data));

                NoPay.Submit.Log("SJPay", out_trade_no + " ======退款请求报文：data:" + Newtonsoft.Json.JsonConvert.SerializeObject(data) + ",base:" + Newtonsoft.Json.JsonConvert.SerializeObject(data));
                // "00" is success and "XX" is a final failure. Any other code is resolved by
                // polling RefundQuery.
                if (result.RespCode == "00")
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", out_trade_no));
                    returnData.Add(new XElement("pay_nd", result.PlatformTxnNo));
                    returnData.Add(new XElement("money_type", "CNY"));
                    returnData.Add(new XElement("money", result.TxnAmt));
                    returnData.Add(new XElement("pay_info", "石基支付退款"));
                    string payType = GetPayType(result.AccType);
                    returnData.Add(new XElement("payment", payType));

                }
                else if (result.RespCode == "XX")
                {
                    xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败," + System.Security.SecurityElement.Escape(result.RespDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    // The status is polled with the integer money text as RefundAmt.
                    BackData query = RefundQuery(out_trade_no, money.ToString());

                    if (query.RespCode == "00")
                    {
                        returnData.Add(new XElement("return_code", "SUCCESS"));
                        returnData.Add(new XElement("MESSAGE", ""));
                        returnData.Add(new XElement("order_id", out_trade_no));
                        returnData.Add(new XElement("pay_nd", query.PlatformTxnNo));
                        returnData.Add(new XElement("money_type", "CNY"));
                        returnData.Add(new XElement("money", query.TxnAmt));
                        returnData.Add(new XElement("pay_info", "石基支付退款"));

                        string payType = GetPayType(query.AccType);
                        returnData.Add(new XElement("payment", payType));

                    }
                    else if (query.RespCode == "XX")
                    {
                        xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败," + System.Security.SecurityElement.Escape(query.RespDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                    }
                    else
                    {
                        xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败," + System.Security.SecurityElement.Escape(query.RespDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                    }
                }

                }
            }
            catch (Exception ex)
            {
                // This also covers failures in the cache check and the wrapped exception from
                // RefundQuery.
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            

            XmlDocument xmlDocDoc = new XmlDocument();
            xmlDocDoc.LoadXml(xDoc.ToString());
            return xmlDocDoc;

        }


        /// <summary>
        /// Sends a single cancel request for out_trade_no with no polling, so the outcome rests on
        /// RespCode alone.
        /// </summary>
        public XmlDocument Cancel(string out_trade_no, string pay_nd, int money)
        {

            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", returnData));



            try
            {


                SortedDictionary<string, object> d = new SortedDictionary<string, object>();
                d.Add("Key", Key);
                d.Add("CurrencyCode", "156");
                d.Add("MerchantID", MerchantID);
                d.Add("OrgTxnNo", out_trade_no);
                d.Add("PartnerID", PartnerID);
                d.Add("TxnType", "3");
                d.Add("TxnReqTime", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                d.Add("Sign", SJPay.Model.SignHelper.SignSHA256(SJPay.Model.SignHelper.ParseDictionary(d)));
                d.Remove("Key");
                var data = Newtonsoft.Json.JsonConvert.SerializeObject(d);


                BackData result = JsonConvert.DeserializeObject<BackData>(Model.HtptHeleper.HttpPost(Url, data));

                NoPay.Submit.Log("SJPay", out_trade_no + " ======撤销请求报文：data:" + Newtonsoft.Json.JsonConvert.SerializeObject(data) + ",base:" + Newtonsoft.Json.JsonConvert.SerializeObject(data));

                // Only "00" counts as success; "X0" and every other code are reported as failure.
                if (result.RespCode == "00")
                {

                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", "石基支付撤销"));
                    returnData.Add(new XElement("order_id", out_trade_no));
                    // pay_nd echoes out_trade_no. No money or payment element is added, unlike in
                    // Pay and Refund.
                    returnData.Add(new XElement("pay_nd", out_trade_no));
                    returnData.Add(new XElement("money_type", "CNY"));
                    returnData.Add(new XElement("pay_info", "石基支付撤销"));

                }
                else
                {
                    xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>撤销失败," + System.Security.SecurityElement.Escape(result.RespDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }

            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }

            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.LoadXml(xDoc.ToString());
            return XmlDoc;
        }


        /// <summary>
        /// Returns the seconds since the Unix epoch in UTC, as text. Convert.ToInt64 rounds
        /// fractional seconds to the nearest whole second with ties to even, so 12.5 becomes 12 and
        /// 12.6 becomes 13.
        /// </summary>
        public string GetTimeStamp()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// Returns the same value as GetTimeStamp, as a number.
        /// </summary>
        public long GetTimeStampNew()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        }


        /// <summary>
        /// Posts a status query for the order in requestNum. When isFor is true it repeats the
        /// query until RespCode is "00" or the attempts run out; otherwise it makes one attempt.
        /// The last reply is returned either way, so callers must check RespCode themselves.
        /// </summary>
        private BackData Query(string requestNum, string orderNum = "", bool isFor = false)
        {

            int forNumber = 1;
            if (isFor)
            {
                string pollingTimes = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                // LMPollingTimes is read outside the try, so a non-numeric value reaches the
                // caller as a FormatException instead of the wrapped exception.
                forNumber = Convert.ToInt32(string.IsNullOrEmpty(pollingTimes) ? "45" : pollingTimes);
            }
            string result = "";
            BackData backData = null;

            try
            {
                while (forNumber > 0)
                {



                    // The map is rebuilt on every attempt, so each request carries a fresh
                    // TxnReqTime and a signature computed over it.
                    SortedDictionary<string, object> d = new SortedDictionary<string, object>();
                    d.Add("Key", Key);
                    d.Add("CurrencyCode", "156");
                    d.Add("MerchantID", MerchantID);
                    d.Add("AccTypeFlag", "1");
                    d.Add("OrgTxnNo", requestNum);
                    d.Add("PartnerID", PartnerID);
                    d.Add("TxnType", "5");
                    d["TxnReqTime"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    d["Sign"] = SJPay.Model.SignHelper.SignSHA256(SJPay.Model.SignHelper.ParseDictionary(d));
                    d.Remove("Key");
                    var data = Newtonsoft.Json.JsonConvert.SerializeObject(d);


                    backData = JsonConvert.DeserializeObject<BackData>(Model.HtptHeleper.HttpPost(Url, data));


                    // Logging happens only when orderNum is non-empty, which Inquire sets and Pay
                    // does not. What gets logged is the request JSON.
                    if (!string.IsNullOrWhiteSpace(orderNum))
                    {
                        NoPay.Submit.Log("SJPay", requestNum + " ======查询响应报文：" + Newtonsoft.Json.JsonConvert.SerializeObject(data));

                    }


                    if (backData.RespCode == "00")
                    {
                        return backData;
                    }
                    else
                    {
                        if (forNumber == 0)
                        {

                            return backData;
                        }
                        // Every code other than "00", including "XX", is retried. With the default
                        // of 45 attempts the loop sleeps 45 times, about 90 seconds, because a
                        // sleep also follows the last attempt.
                        forNumber--;
                        System.Threading.Thread.Sleep(2000);  //每间隔2秒查询一次

                    }
                }



                // This is reached after all attempts fail, and it holds the last reply.
                return backData;





            }
            catch (Exception ex)
            {
                // Any failure, including a null reply, is rethrown as a plain Exception whose
                // message is a fixed prefix followed by the original message.
                throw new Exception("查询异常" + ex.Message + result);
            }

        }


        /// <summary>
        /// Polls the refund status for out_trade_no, sending it as both MerchantTxnNo and OrgTxnNo,
        /// with money sent unchanged as RefundAmt. Only "X0" is retried, every 2 seconds, up to
        /// RFDLMPollingTimes times (default 45). "00" or any other code is returned at once.
        /// </summary>
        public BackData RefundQuery(string out_trade_no, string money)
        {
            string pollingTimes = System.Configuration.ConfigurationManager.AppSettings["RFDLMPollingTimes"];
            // Read outside the try, so a non-numeric setting surfaces as a FormatException. Zero
            // or a negative value skips the loop, and null is returned.
            int forNumber = Convert.ToInt32(string.IsNullOrEmpty(pollingTimes) ? "45" : pollingTimes);
            string result = "";
            BackData backData = null;

            try
            {
                // The map is built once; only the timestamp, Sign and Key change between attempts.
                SortedDictionary<string, object> d = new SortedDictionary<string, object>();
                d.Add("Key", Key);
                d.Add("CurrencyCode", "156");
                d.Add("MerchantID", MerchantID);
                d.Add("RefundAmt", money);
                d.Add("MerchantTxnNo", out_trade_no);
                d.Add("AccTypeFlag", "1");
                d.Add("OrgTxnNo", out_trade_no);
                d.Add("PartnerID", PartnerID);
                d.Add("TxnType", "6");//TxnType	String	Y	退款查询时均填写“6”
                while (forNumber > 0)
                {
                    // Key was removed at the end of the previous pass and must be back before
                    // signing.
                    d["Key"] = Key;
                    // TxnReqTime and Sign are removed before Add because SortedDictionary.Add
                    // throws on an existing key. Removing the old Sign also keeps it out of the
                    // new signing input.
                    d.Remove("TxnReqTime");
                    d.Remove("Sign");
                    d.Add("TxnReqTime", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                    d.Add("Sign", SJPay.Model.SignHelper.SignSHA256(SJPay.Model.SignHelper.ParseDictionary(d)));
                    if (d.ContainsKey("TxnReqTime"))
                    {
                        d["TxnReqTime"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    }
                    if (d.ContainsKey("Sign"))
                    {
                        d["Sign"] = SJPay.Model.SignHelper.SignSHA256(SJPay.Model.SignHelper.ParseDictionary(d));
                    }

                    // Key comes out again so the posted JSON never contains it.
                    d.Remove("Key");
                    var data = Newtonsoft.Json.JsonConvert.SerializeObject(d);
                    backData = JsonConvert.DeserializeObject<BackData>(Model.HtptHeleper.HttpPost(Url, data));
                    if (backData.RespCode == "00")
                    {
                        return backData;
                    }
                    else if (backData.RespCode == "X0")
                    {
                        // Each "X0" reply costs one attempt and a 2 second wait.
                        forNumber--;
                        System.Threading.Thread.Sleep(2000);  //每间隔2秒查询一次
                    }
                    else
                    {
                        return backData;
                    }

                }
                return backData;

            }
            catch (Exception ex)
            {
                throw new Exception("查询异常" + ex.Message + result);
            }
        }



        /// <summary>
        /// Maps the AccType code from a reply to a label, then shapes it by isacronym. "0" or empty
        /// adds a fixed prefix, "1" returns the label alone, "2" returns one fixed label for every
        /// code, and any other value is returned as the label itself. For example, AccType "2" with
        /// isacronym "1" gives the bare label of case "2".
        /// </summary>
        private string GetPayType(string payType)
        {
            string pay_type = "";
            switch (payType)
            {
                case "1":
                    pay_type = "支付宝";
                    break;
                case "2":
                    pay_type = "微信";
                    break;
                case "3":
                    pay_type = "QQ钱包";
                    break;
                case "4":
                    pay_type = "银行卡";
                    break;
                case "5":
                    pay_type = "预付卡";
                    break;
                case "8":
                    pay_type = "百度钱包";
                    break;
                case "11":
                    pay_type = "翼支付";
                    break;
                case "12":
                    pay_type = "京东钱包";
                    break;
                case "14":
                    pay_type = "易付宝";
                    break;
                case "15":
                    pay_type = "银联二维码";
                    break;
                case "21":
                    pay_type = "饿了么企餐";
                    break;
                case "20":
                    pay_type = "会员卡";
                    break;
                case "23":
                    pay_type = "数字货币";
                    break;
                // Unlisted codes and a null AccType fall here.
                default:
                    pay_type = "未知";
                    break;
            }

            // isacronym is null only when the constructor failed before setting it, and that case
            // takes the prefixed form.
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "石基" + pay_type;
            }
            else if (isacronym == "1")
            {
                return pay_type;
            }
            else if (isacronym == "2")
            {
                return "石基支付";
            }
            else
            {
                // The configured text itself becomes the payment label, so any fixed name can be
                // set from config.
                return isacronym;
            }


        }
    }

}
