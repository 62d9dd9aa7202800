/*
 * Runs charges, status lookups and refunds against a remote payment gateway and turns each outcome
 * into a WU_ROOT XML document for the caller. The constructor loads merchant settings and URLs
 * from an encrypted file. Pay first resolves an agreement number through Getagrno, then sends a
 * CMSK charge and polls Query for the final result. Pay caches the order date and agreement number
 * under order_id for five days, and Query and Refund read that entry, falling back to the caller's
 * PayRcdjson text once it is gone. Each CMSK, CMTKA and CMDB request is signed over its sorted
 * reqData, wrapped by GetBaseParms and posted as the jsonRequestData form field.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web.Configuration;
using System.Xml;
using System.Xml.Linq;
using Utils;
using NORVADEX.Pay.EvroLin.CmbchinaPay.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.CmbchinaPay
{
    /// <summary>
    /// One instance holds one merchant's settings. Data that must pass between calls for the same
    /// order lives in Common.DataCache or in the caller's PayRcdjson, not in fields.
    /// </summary>
    public class Submit
    {

        private string branchNo { get; set; }
        private string merchantNo { get; set; }

        /// <summary>
        /// Passed as the signing key to SignUtil for every CMSK, CMTKA and CMDB request.
        /// </summary>
        private string sMerchantKey { get; set; }

        /// <summary>
        /// Base address only: each request appends the DoBusiness.ashx path to it. getagrnourl, by
        /// contrast, is used as a full URL.
        /// </summary>
        private string req_url { get; set; }
        /// <summary>
        /// Sent as CpnID and as the first part of the signed text in Getagrno.
        /// </summary>
        private string cpnid { get; set; }
        private string getagrnourl { get; set; }
        public Submit(string filename, string rec_organ)
        {
            XElement xmlpay = null;
            try
            {
                // The decryption key comes from GetSystemInfo.GetMacAddress. When DecryptFile
                // returns null, no setting is filled and no error is raised, so every property
                // stays null.
                xmlpay = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (xmlpay != null)
                {
                    branchNo = xmlpay.Element("branchNo")?.Value.Trim();
                    merchantNo = xmlpay.Element("merchantNo")?.Value.Trim();
                    sMerchantKey = xmlpay.Element("sMerchantKey")?.Value.Trim();
                    req_url = xmlpay.Element("req_url")?.Value.Trim();
                    getagrnourl = xmlpay.Element("getagrnourl")?.Value.Trim();
                    cpnid = xmlpay.Element("cpnid")?.Value.Trim();
                }

            }
            catch (Exception ex)
            {
                // Any load failure is rethrown as a plain Exception carrying the outer and inner
                // messages, so callers see one configuration error whatever the original exception
                // type.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }
        /// <summary>
        /// Charges money for the agreement tied to auth_code and returns a WU_ROOT document. On
        /// confirmed success, BODY/RETURN_DATA holds the order, the bank serial, the amount in
        /// hundredths and an optional pay_detail. On any rejection the whole document is replaced
        /// by a HEAD carrying TITLE and MESSAGE plus an empty BODY. A WebException in the try block
        /// hands over to Inquire with polling.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Starts with the success shape; every failure branch below discards it and parses a
            // fresh document instead.
            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe_payData = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", xe_payData));

            string errmsg = "";
            PayRcdjson payRcdjson = null;
            try
            {
                string agrno = Getagrno(auth_code);
                ((PayRecordHelp)pr).MK = agrno;
                // A SortedDictionary enumerates in key order, so the serialized reqData lists
                // fields the same way whatever the order of these Add calls. The same instance is
                // passed to the signer and then nested in the outer message.
                SortedDictionary<string, Object> reqData = new SortedDictionary<string, Object>();
                reqData.Add("dateTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                reqData.Add("txCode", "CMSK");
                reqData.Add("branchNo", branchNo);
                reqData.Add("merchantNo", merchantNo);
                reqData.Add("merchantSerialNo", order_id);
                reqData.Add("agrNo", agrno);
                reqData.Add("currency", "RMB");
                reqData.Add("amount", money.ToString());
                reqData.Add("trnAbs", subject);
                reqData.Add("noticeUrl", "http://127.0.0.1/");
                string sign = SignUtil.GetsignSHA256WithRSA(reqData, sMerchantKey);
                SortedDictionary<string, Object> publicReq = GetBaseParms(sign, reqData);
                string jsonRequestData = Newtonsoft.Json.JsonConvert.SerializeObject(publicReq);
                NoPay.Submit.Log("CmbchinaPay", order_id + " 支付======请求报文：" + jsonRequestData);
                Dictionary<string, string> getdic = new Dictionary<string, string>();
                getdic.Add("jsonRequestData", jsonRequestData);
                getdic.Add("charset", "UTF-8");
                // Both the JSON record and the cache entry carry today's yyyyMMdd date and the
                // agreement number, because Query and Refund must send them back as origDate and
                // agrNo.
                payRcdjson = new PayRcdjson { Dt = DateTime.Now.ToString("yyyyMMdd"), Mk = agrno };
                // The entry lives five days. After that, Query and Refund depend on the payRcdjson
                // string the caller passes in.
                Common.DataCache.SetCache(order_id, new NORVADEX.Pay.EvroLin.CmbchinaPay.Model.cachedata { dt = DateTime.Now.ToString("yyyyMMdd"), agrNo = agrno }, TimeSpan.FromDays(5));
                string sresult = HtptHeleper.HttpPost(req_url + "/CmbBank_B2B/UI/NetPay/DoBusiness.ashx", getdic);
                NoPay.Submit.Log("CmbchinaPay", order_id + " 支付======返回报文：" + sresult);
                // An empty reply gives a null cmbResult and a non-JSON reply throws; either way
                // control ends in the general catch below.
                CmbchinaPayRoot cmbResult = Newtonsoft.Json.JsonConvert.DeserializeObject<CmbchinaPayRoot>(sresult);
                // SUC0000 here only means the charge request was accepted. Whether the payment
                // went through is read from origRspCode in the polled query.
                if (cmbResult.rspData?.rspCode == "SUC0000")
                {
                    //调查询处理结果

                    var queryResult = Query(order_id, "", JsonConvert.SerializeObject(payRcdjson), true);
                    if (queryResult.rspData?.rspCode == "SUC0000")
                    {
                        if (queryResult.rspData?.origRspCode == "SUC0000")
                        {
                            xe_payData.Add(new XElement("return_code", "SUCCESS"));
                            xe_payData.Add(new XElement("MESSAGE", ""));
                            xe_payData.Add(new XElement("order_id", queryResult.rspData.merchantSerialNo));
                            xe_payData.Add(new XElement("pay_nd", queryResult.rspData.bankSerialNo));
                            xe_payData.Add(new XElement("money_type", "CNY"));
                            // Converts to hundredths. A reply of "12.34" gives 12.34 * 100 =
                            // 1234.00, written as "1234.00" because decimal keeps the scale.
                            xe_payData.Add(new XElement("money", (Convert.ToDecimal(queryResult.rspData.amount) * 100).ToString()));
                            xe_payData.Add(new XElement("pay_info", "招行支付"));
                            xe_payData.Add(new XElement("payment", "招行支付"));
                            // A pay_detail split is added only when discountFlag is Y; otherwise
                            // the caller gets the total alone.
                            if (queryResult.rspData.discountFlag == "Y")
                            {
                                NoPay.Submit.Log("CmbchinaPay", " " + order_id + " ==== amount:" + queryResult.rspData.amount + " discountAmount:" + queryResult.rspData.discountAmount);
                                string payDetail = Getpaydetail(Convert.ToDecimal(queryResult.rspData.amount).ToString(), queryResult.rspData.discountAmount);
                                xe_payData.Add(new XElement("pay_detail", payDetail));
                            }

                        }
                        else
                        {
                            // The query ran but the original payment is not confirmed. The message
                            // joins rspMsg and origRspMsg, either of which may be empty.
                            xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + queryResult.rspData?.rspMsg + queryResult.rspData?.origRspMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }


                    }
                    else
                    {
                        // Query returns its last reply even when no attempt succeeded, so a query
                        // that never reached SUC0000 ends here.
                        xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + queryResult.rspData?.rspMsg + queryResult.rspData?.origRspMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    // The charge request itself was rejected, so no query is made.
                    xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + cmbResult.rspData?.rspMsg + cmbResult.rspData?.origRspMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException wex)
            {
                NoPay.Submit.Log("CmbchinaPay", order_id + "======客户端网络异常：" + wex.Message + wex.InnerException?.Message);
                new QueryRecord();
                // A lost or timed-out exchange is not reported as a failure. The order is looked
                // up again by order_id with polling.
                return Inquire(order_id, "", auth_type, "", JsonConvert.SerializeObject(payRcdjson), true);
            }
            catch (Exception ex)
            {
                // Any other error becomes an internal-error document. SecurityElement.Escape keeps
                // characters such as < or & in the message from breaking the parsed XML.
                xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + errmsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmldoc = new XmlDocument();
            // The XDocument is round-tripped through its string form so the caller receives an
            // XmlDocument.
            xmldoc.LoadXml(xd.ToString());
            return xmldoc;
        }


        /// <summary>
        /// Looks up the order by order_id through Query and maps the reply to the same document
        /// shapes as Pay: RETURN_DATA on a confirmed payment, a replaced HEAD-only document
        /// otherwise. isFor false gives one attempt; true polls.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string payRcdjson, bool isFor = false)
        {
            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe_payData = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", xe_payData));

            string errmsg = "";

            try
            {
                var queryResult = Query(order_id, pay_nd, payRcdjson, isFor);
                if (queryResult.rspData?.rspCode == "SUC0000")
                {
                    // Both codes must be SUC0000: rspCode says the query itself ran, and
                    // origRspCode says the original payment succeeded.
                    if (queryResult.rspData?.origRspCode == "SUC0000")
                    {
                        xe_payData.Add(new XElement("return_code", "SUCCESS"));
                        xe_payData.Add(new XElement("MESSAGE", ""));
                        xe_payData.Add(new XElement("order_id", queryResult.rspData.merchantSerialNo));
                        xe_payData.Add(new XElement("pay_nd", queryResult.rspData.bankSerialNo));
                        xe_payData.Add(new XElement("money_type", "CNY"));
                        // Same hundredths conversion as in Pay, e.g. "0.50" becomes "50.00".
                        xe_payData.Add(new XElement("money", (Convert.ToDecimal(queryResult.rspData.amount) * 100).ToString()));
                        xe_payData.Add(new XElement("pay_info", "招行支付"));
                        xe_payData.Add(new XElement("payment", "招行支付"));
                        if (queryResult.rspData.discountFlag == "Y")
                        {
                            NoPay.Submit.Log("CmbchinaPay", " " + order_id + " ==== amount:" + queryResult.rspData.amount + " discountAmount:" + queryResult.rspData.discountAmount);
                            string payDetail = Getpaydetail(Convert.ToDecimal(queryResult.rspData.amount).ToString(), queryResult.rspData.discountAmount);
                            xe_payData.Add(new XElement("pay_detail", payDetail));
                        }  
                        }
                        else
                        {
                            xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + queryResult.rspData?.rspMsg + queryResult.rspData?.origRspMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }


                    }
                    else
                    {
                        xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + queryResult.rspData?.rspMsg + queryResult.rspData?.origRspMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
            }
                catch (WebException wex)
                {
                    xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + errmsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                catch (Exception ex)
                {
                    // Query rethrows every failure, network errors included, as a plain Exception
                    // carrying the 查询异常 prefix and the last raw reply, and it lands here.
                    xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + errmsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xd.ToString());
                return xmldoc;
        }
        /// <summary>
        /// Refunds refund_fee of the original order_id under the new serial refund_id with a CMTKA
        /// request. The original date and agreement number come from the entry Pay cached, or from
        /// payRcdjson when no entry exists. Success is judged from rspCode alone, with no follow-up
        /// query.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, decimal money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason,string payRcdjson)
        {
            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe_payData = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", xe_payData));
            string errmsg = "";

            try
            {
                // The cache is consulted first; payRcdjson is parsed only when no entry is found.
                object cachedate = Common.DataCache.GetCache(order_id);
                Model.cachedata cas=null;
                if (cachedate == null)
                {
                    if (string.IsNullOrEmpty(payRcdjson))
                    {
                        // With neither source available, origDate and agrNo cannot be filled, so
                        // the refund stops with an internal-error document.
                        throw new Exception("升级收银程序");
                    }
                    else
                    {
                        var jopaybody = Newtonsoft.Json.JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.PayRecord.PayRcdjson>(payRcdjson);
                        cas = new Model.cachedata { dt = jopaybody.Dt, agrNo = jopaybody.Mk };
                    } 
                }
                else
                {
                    try
                    {
                        // A cached object of another type makes the cast throw. It is rethrown
                        // with the object's text so the unexpected data shows in the message.
                        cas = (Model.cachedata)cachedate;
                    }
                    catch (Exception)
                    {
                        throw new Exception(string.Format("招行退款数据错误:{0}", cachedate));
                    }
                }
                SortedDictionary<string, Object> reqData = new SortedDictionary<string, Object>();
                reqData.Add("dateTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                reqData.Add("txCode", "CMTKA");
                reqData.Add("branchNo", branchNo);
                reqData.Add("merchantNo", merchantNo);
                reqData.Add("merchantSerialNo", refund_id);
                reqData.Add("agrNo", cas.agrNo);
                // origMerchantSerialNo ties the refund to the charge, while merchantSerialNo above
                // is the refund's own serial.
                reqData.Add("origMerchantSerialNo", order_id);
                // money and refund_fee are decimals sent via ToString, so their scale carries
                // through: 12.5m gives "12.5" and 12.50m gives "12.50".
                reqData.Add("origAmount", money.ToString());
                reqData.Add("amount", refund_fee.ToString());
                reqData.Add("trnAbs", reason);
                reqData.Add("origDate", cas.dt);
                reqData.Add("noticeUrl", "http://127.0.0.1/");
                string sign = SignUtil.GetsignSHA256WithRSA(reqData, sMerchantKey);
                SortedDictionary<string, Object> publicReq = GetBaseParms(sign, reqData);
                string jsonRequestData = Newtonsoft.Json.JsonConvert.SerializeObject(publicReq);
                NoPay.Submit.Log("CmbchinaPay", order_id + " 退款======请求报文：" + jsonRequestData);
                Dictionary<string, string> getdic = new Dictionary<string, string>();
                getdic.Add("jsonRequestData", jsonRequestData);
                getdic.Add("charset", "UTF-8");
                string sresult = HtptHeleper.HttpPost(req_url + "/CmbBank_B2B/UI/NetPay/DoBusiness.ashx", getdic);
                NoPay.Submit.Log("CmbchinaPay", order_id + " 退款======返回报文：" + sresult);
                CmbchinaPayRoot cmbResult = Newtonsoft.Json.JsonConvert.DeserializeObject<CmbchinaPayRoot>(sresult);
                if (cmbResult.rspData?.rspCode == "SUC0000")
                {
                    xe_payData.Add(new XElement("return_code", "SUCCESS"));
                    xe_payData.Add(new XElement("MESSAGE", ""));
                    xe_payData.Add(new XElement("order_id", cmbResult.rspData.merchantSerialNo));
                    xe_payData.Add(new XElement("pay_nd", cmbResult.rspData.bankSerialNo));
                    xe_payData.Add(new XElement("money_type", "CNY"));
                    // Reported in hundredths like Pay's amount, e.g. "5.00" becomes "500.00".
                    xe_payData.Add(new XElement("money", (Convert.ToDecimal(cmbResult.rspData.amount) * 100).ToString()));
                    xe_payData.Add(new XElement("pay_info", "招行退款"));
                    xe_payData.Add(new XElement("payment", "招行支付"));
                }
                else
                {
                    xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>远程返回：" + cmbResult.rspData?.rspMsg + cmbResult.rspData?.origRspMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException wex)
            {
                xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + errmsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + errmsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xd.ToString());
            return xmldoc;
        }
        /// <summary>
        /// Sends no request and returns the bare success shape: a BODY with an empty RETURN_DATA
        /// and no return_code.
        /// </summary>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe_payData = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", xe_payData));
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xd.ToString());
            return xmldoc;
        }
        /// <summary>
        /// 最外层请求和响应报文
        /// </summary>
        /// <param name="sign">sign签名</param>
        /// <param name="reqData">公共请求参数的json对象</param>
        public SortedDictionary<string, Object> GetBaseParms(string sign, SortedDictionary<string, Object> reqData)
        {
            // Wraps the signed reqData with version, sign and signType. The outer dictionary is
            // sorted too, so the JSON lists reqData, sign, signType and version in that order.
            return new SortedDictionary<string, Object> {
                { "version", "1.0" },
                { "sign", sign },
                { "signType", "SHA-256" },
                { "reqData", reqData }
            };
        }
        /// <summary>
        /// 调查询
        /// </summary>
        private CmbchinaPayRoot Query(string order_id, string requestNum,string payRcdjson, bool isFor = false)
        {
            // One attempt unless isFor is true. In that case the count comes from LMPollingTimes,
            // or 45 when the setting is missing or empty; a non-numeric value throws here, before
            // any request is sent.
            int QueryCount = 1;
            if (isFor)
            {
                string slmPoliCount = ConfigurationManager.AppSettings["LMPollingTimes"];
                QueryCount = Convert.ToInt32(string.IsNullOrEmpty(slmPoliCount) ? "45" : slmPoliCount);
            }
            CmbchinaPayRoot cmbResult = new CmbchinaPayRoot();
            string sresult = "";

            try
            {
                // Uses the same cache-then-payRcdjson lookup as Refund. Here a cached object of
                // the wrong type throws InvalidCastException, which the catch below wraps.
                object cachedate = Common.DataCache.GetCache(order_id);
                Model.cachedata cas = null;
                if (cachedate == null)
                {
                    if (string.IsNullOrEmpty(payRcdjson))
                    {
                        throw new Exception("升级收银程序");
                    }
                    else
                    {
                        var jopaybody = Newtonsoft.Json.JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.PayRecord.PayRcdjson>(payRcdjson);
                        cas = new Model.cachedata { dt = jopaybody.Dt, agrNo = jopaybody.Mk };
                    }
                }
                else {
                    cas = (Model.cachedata)cachedate;
                }
                // The request is built and signed once, so every polling attempt resends the same
                // dateTime and signature.
                SortedDictionary<string, Object> reqData = new SortedDictionary<string, Object>();
                reqData.Add("dateTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                reqData.Add("txCode", "CMDB");
                reqData.Add("branchNo", branchNo);
                reqData.Add("merchantNo", merchantNo);
                reqData.Add("origMerchantSerialNo", order_id);
                reqData.Add("origDate", cas.dt);

                reqData.Add("agrNo", cas.agrNo);
                string sign = SignUtil.GetsignSHA256WithRSA(reqData, sMerchantKey);
                SortedDictionary<string, Object> publicReq = GetBaseParms(sign, reqData);
                string jsonRequestData = Newtonsoft.Json.JsonConvert.SerializeObject(publicReq);
                NoPay.Submit.Log("CmbchinaPay",order_id+ " 查询======请求报文：" + jsonRequestData);
                Dictionary<string, string> getdic = new Dictionary<string, string>();
                getdic.Add("jsonRequestData", jsonRequestData);
                getdic.Add("charset", "UTF-8");
                // When both codes are SUC0000, the count is set to -1 and the loop ends. Otherwise
                // the count drops by one and the thread sleeps two seconds, including after the
                // last attempt. With a count of 3 and no success, there are three posts and about
                // six seconds of sleep, and the last reply is returned unconfirmed, so callers
                // must check the codes themselves.
                while (QueryCount > 0)
                {
                    sresult = HtptHeleper.HttpPost(req_url + "/CmbBank_B2B/UI/NetPay/DoBusiness.ashx", getdic);
                    NoPay.Submit.Log("CmbchinaPay", order_id + " 查询======返回报文：" + sresult);
                    cmbResult = Newtonsoft.Json.JsonConvert.DeserializeObject<CmbchinaPayRoot>(sresult);
                    if (cmbResult.rspData?.rspCode == "SUC0000" && cmbResult.rspData.origRspCode == "SUC0000")
                    {
                        QueryCount = -1;
                    }
                    else
                    {
                        QueryCount--;
                        System.Threading.Thread.Sleep(2000);
                    }
                }
                return cmbResult;
            }
            catch (Exception ex)
            {
                // Every failure, a WebException from HttpPost included, becomes a plain Exception
                // with the 查询异常 prefix plus the last raw reply, which is empty if no reply
                // arrived.
                throw new Exception("查询异常" + ex.Message + sresult);

            }
        }
        /// <summary>
        /// 获取协议号
        /// </summary>
        private string Getagrno(string CrdID)
        {
            // Resolves Pay's auth_code to an agreement number by posting CrdID, CpnID and a
            // signature to getagrnourl. It logs the raw reply, and it returns only when Success is
            // true and Data.AgrNo is non-empty; otherwise it throws with the reply text in the
            // message.
            Dictionary<string, string> getdic = new Dictionary<string, string>();
            getdic.Add("CrdID", CrdID);
            getdic.Add("CpnID", cpnid);
            getdic.Add("Sign", GetSign(cpnid, CrdID));
            string sresult = HtptHeleper.HttpPost(getagrnourl, getdic);
            NoPay.Submit.Log("CmbchinaPay", CrdID + " 查询Agrno======返回报文：" + sresult);
            Root cmbResult = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(sresult);
            string agrno = cmbResult.Data?.AgrNo;
            if (cmbResult.Success && (!string.IsNullOrEmpty(agrno)))
            {
                return agrno;
            }
            throw new Exception("获取客户签约协议失败：" + sresult);
        }

        /// <summary>
        /// 生成签名
        /// </summary>
        private static String GetSign(params Object[] param)
        {
            // Concatenates the non-null, non-empty arguments in order with no separator, then
            // passes the text to DESEncrypt.EncryptByMD5. For example, arguments "A", null and "B"
            // give "AB", and a null cpnid leaves only CrdID in the signed text.
            String paramString = "";
            if (param != null && param.Length > 0)
            {
                for (int i = 0; i < param.Length; i++)
                {
                    if (param[i] != null && !string.IsNullOrEmpty(param[i].ToString()))
                    {
                        paramString = paramString + param[i].ToString();
                    }
                }
            }
            paramString = Common.DESEncrypt.EncryptByMD5(paramString, true, 3);
            return paramString;
        }


        /// <summary>
        /// Splits the paid total into a cash entry and a platform-subsidy entry, both in
        /// hundredths, as a JSON-like object text. For example, amount "12.34" and discountAmount
        /// "2.00" give accAmount 200 and tradeamount 1234 - 200 = 1034. supperAmount stays 0, so
        /// only entries 0 and 1 are written.
        /// </summary>
        public string Getpaydetail(string amount, string discountAmount)
        {
            int supperAmount = 0;
            // Convert.ToInt32 rounds half to even, so a discount of "0.005" gives 0.5 hundredths,
            // which becomes 0.
            int accAmount = Convert.ToInt32(decimal.Parse(discountAmount) * 100);
            int tradeamount = Convert.ToInt32(Convert.ToDecimal(amount) * 100) - accAmount;
            string payDetail = "";
            payDetail += "{ \"0\" : { \"type\" : 0, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + tradeamount + " }";
            payDetail += ",\"1\" : { \"type\" : 1, \"code\" : \"0\", \"name\" : \"平台补贴金额\", \"money\" : " + accAmount + " }";//平台承担
            if (supperAmount > 0)
            {
                payDetail += ",\"2\" : { \"type\" : 2, \"code\" : \"0\", \"name\" : \"商户补贴金额\", \"money\" : " + supperAmount + " }";//商户承担
            }
            payDetail += "}";
            return payDetail;
        }

       
    }
}
