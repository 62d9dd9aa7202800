/*
 * Talks to a QR-code payment gateway for one configured shop and device. The constructor reads
 * APPID, ShopID, Url, PrivateKey and a naming mode from a file decrypted with the machine's MAC
 * address, and every request signs its parameters with PrivateKey and posts them as JSON. Pay
 * hands pending results (status 07 or 05) to Inquire, which polls the tradeStatus endpoint. Refund
 * hands a cached or pending refund to RefundInquire, which polls the same endpoint by refund
 * number. Each public method turns the gateway's reply into a WU_ROOT XML document, with success
 * fields in BODY/RETURN_DATA and failures as a HEAD message with CODE 200.
 */
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Utils;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.XYNS
{
    public class Submit
    {
        private string APPID { get; set; }
        /// <summary>
        /// Filled from the file, then replaced by the constructor's Rec_device argument; sent as
        /// device_id in every request.
        /// </summary>
        private string DeviceID { get; set; }
        private string ShopID { get; set; }
        /// <summary>
        /// Base gateway address without a trailing slash; endpoint paths starting with '/' are
        /// appended to it.
        /// </summary>
        private string Url { get; set; }
        private string PrivateKey { get; set; }
        /// <summary>
        /// Naming mode read by GetPayTypeName; the constructor sets it to "1" when the element is
        /// missing or empty.
        /// </summary>
        private string isacronym { get; set; }

        /// <summary>
        /// When DecryptFile returns null, no property is set, so later requests send null values
        /// and GetPayTypeName treats the naming mode like "0". Any failure while loading is
        /// rethrown as a new exception whose message carries the original and inner messages.
        /// </summary>
        public Submit(string filename, string Rec_device)
        {
            XElement XmlData = null;
            try
            {
                XmlData = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());

                if (XmlData != null)
                {
                    // The ?. only guards a missing element; each value is trimmed of surrounding
                    // whitespace.
                    APPID = XmlData.Element("APPID")?.Value.Trim();
                    DeviceID = XmlData.Element("DeviceID")?.Value.Trim();
                    ShopID = XmlData.Element("ShopID")?.Value.Trim();
                    Url = XmlData.Element("Url")?.Value.Trim().TrimEnd('/');
                    PrivateKey = XmlData.Element("PrivateKey")?.Value.Trim().TrimEnd('/');
                    // Example: a missing or empty element gives "1", and " 2 " gives "2" after
                    // trimming.
                    isacronym = XmlData.Element("isacronym") == null || string.IsNullOrEmpty(XmlData.Element("isacronym").Value) ? "1" : XmlData.Element("isacronym").Value.Trim();
                    // Overrides the file's DeviceID, so whenever the file loads, the caller's
                    // device is the one sent.
                    DeviceID = Rec_device;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Pays money (in cents) with the scanned auth_code and returns the XML result. On a
        /// pending status it returns Inquire's polled document instead of its own.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string area, ref PayRecord.PayRecord pr)
        {
            XDocument RtXmlDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rd = new XElement("RETURN_DATA");
            RtXmlDoc.Root.Add(new XElement("BODY", rd));

            var responseString = "";
            // Runs before the try block, so a null auth_type throws to the caller instead of
            // becoming an XML error.
            string payType = this.GetPayType(auth_type);
            try
            {
                // amount converts cents to yuan rounded to two decimals, so 1234 becomes "12.34".
                // cashier_id is fixed at cashier01 and app_url is sent empty.
                Dictionary<string, string> ParamDict = new Dictionary<string, string>
            {
                {"amount",Math.Round(money/100M,2).ToString()},
                {"app_id",APPID},
                {"app_url",""},
                {"area_info",area},
                {"cashier_id","cashier01"},
                {"currency","CNY"},
                {"device_id",DeviceID},
                {"trade_no",order_id},
                {"pay_type",payType},
                {"qr_code",auth_code},
                {"shop_id",ShopID},
                {"title",subject}
            };

                // Signs every entry added so far. The signature entry is added afterwards and so
                // is not among the signed parameters, and any parameter added after this line
                // would go out unsigned.
                ParamDict.Add("signature", RsaUtil.GetSign(ParamDict, PrivateKey));

                var status = "";
                // The signed dictionary, signature included, is sent as a flat JSON object.
                string requestJson = JsonConvert.SerializeObject(ParamDict);
                NoPay.Submit.Log($"XYNX", order_id + "======支付请求报文：" + requestJson);
                // If this post throws, the cache write below is skipped.
                responseString = HttpHelper.HttpPost(Url + "/api/pay/v3/qrCodePay", requestJson, new Dictionary<string, string>());
                // Remembers which device sent this order for one day. It is written before the
                // reply is checked, so failed payments are cached too.
                Common.DataCache.SetCache(order_id, rec_device, TimeSpan.FromDays(1));
                NoPay.Submit.Log($"XYNX", order_id + "======支付响应报文：" + responseString);

                JObject res = JObject.Parse(responseString);
                // code "0000" means the request was accepted and status is meaningful. A reply
                // without code makes this lookup throw, which the general catch reports together
                // with the raw response.
                if (res["code"].ToString() != "0000")
                    RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:{res["code"].ToString()}；{res["message"].ToString()}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                else
                {
                    status = res["status"].ToString();
                    var order_no = res["order_no"].ToString();
                    // Status 00 is an immediate success; money echoes the requested cents, not an
                    // amount from the reply.
                    if (status == "00")
                    {
                        rd.Add(new XElement("return_code", "SUCCESS"));
                        rd.Add(new XElement("return_msg", ""));
                        rd.Add(new XElement("order_id", order_id));
                        rd.Add(new XElement("pay_nd", order_no));
                        rd.Add(new XElement("money_type", "CNY"));
                        rd.Add(new XElement("money", money.ToString()));
                        rd.Add(new XElement("pay_info", "信阳农信_支付"));
                        rd.Add(new XElement("payment", GetPayTypeName(auth_type)));
                    }
                    else if (status == "07" || status == "05")//进行中 7
                    {
                        // Switches to polling with isFor set. Inquire's document is returned as is
                        // and replaces the one built here.
                        return Inquire(order_id, order_no, auth_type, "", true);
                    }
                    else
                        RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:{res["status"].ToString() + ":" + GetStatus(status)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // Network failures become an XML error titled as a client network exception
                // instead of propagating.
                NoPay.Submit.Log($"CmbchinaPay", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>{ex?.Message}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                // Escape keeps '<' or '&' in the message or raw response from breaking the XML
                // parse.
                RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseString)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            // The reply is built with LINQ to XML and converted to XmlDocument through a string
            // round-trip to match the return type.
            XmlDocument ds = new XmlDocument();
            ds.LoadXml(RtXmlDoc.ToString());
            return ds;
        }

        /// <summary>
        /// Queries the status of order_id once. With isFor true it polls up to LMPollingTimes times
        /// (default 45), two seconds apart, until a final status. Example with the default: 45
        /// pending replies mean 45 queries and 44 sleeps, about 88 seconds of waiting, and then the
        /// last pending message is returned.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument RtXmlDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rd = new XElement("RETURN_DATA");
            RtXmlDoc.Root.Add(new XElement("BODY", rd));
            var responseString = "";
            try
            {
                var count = 1;
                if (isFor)
                {
                    var times = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                    // A non-numeric LMPollingTimes throws here and is reported by the general
                    // catch as an internal query error.
                    count = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
                }
                while (count > 0)
                {
                    Dictionary<string, string> ParamDict = new Dictionary<string, string>
                    {
                        {"app_id",APPID},
                        {"device_id",DeviceID},
                        {"orig_trade_no",order_id},
                    };
                    // Queried by the merchant order number as orig_trade_no, with a fresh
                    // signature on each attempt.
                    ParamDict.Add("signature", RsaUtil.GetSign(ParamDict, PrivateKey));

                    var status = "";
                    var order_no = "";
                    string requestJson = JsonConvert.SerializeObject(ParamDict);
                    NoPay.Submit.Log($"XYNX", order_id + "======查询请求报文：" + requestJson);
                    responseString = HttpHelper.HttpPost(Url + "/api/pay/v3/tradeStatus", requestJson, new Dictionary<string, string>());
                    NoPay.Submit.Log($"XYNX", order_id + "======查询响应报文：" + responseString);

                    JObject res = JObject.Parse(responseString);
                    if (res["code"].ToString() != "0000")
                    {
                        RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败：{res["code"].ToString()}；{res["message"].ToString()}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // Setting count to -1 ends the loop and skips the sleep.
                        count = -1;
                    }
                    else
                    {
                        status = res["status"].ToString();//交易状态
                        order_no = res["org_trade_no"].ToString();
                        if (status == "00") //成功
                        {
                            // The document is rebuilt because a pending attempt may already have
                            // replaced RtXmlDoc, which would leave the original rd detached.
                            RtXmlDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                            rd = new XElement("RETURN_DATA");
                            RtXmlDoc.Root.Add(new XElement("BODY", rd));
                            rd.Add(new XElement("return_code", "SUCCESS"));
                            rd.Add(new XElement("return_msg", ""));
                            rd.Add(new XElement("order_id", order_id));
                            rd.Add(new XElement("pay_nd", order_no)); 
                            rd.Add(new XElement("money_type", "CNY"));
                            // money is left empty because the amount is not read from the status
                            // reply.
                            rd.Add(new XElement("money", ""));
                            rd.Add(new XElement("pay_info", "信阳农信_查询"));
                            rd.Add(new XElement("payment", GetPayTypeName(auth_type)));
                            count = -1;
                        }
                        else if (status == "07"|| status == "05") //进行中07
                        {
                            // Each pending reply uses up one attempt, and the pending message
                            // stays as the result if the attempts run out. Without isFor, count
                            // drops from 1 to 0 and the first pending message is returned.
                            count -= 1;
                            RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>支付状态:{status};{GetStatus(status)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                        else   //失败
                        {
                            RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>支付状态:{ status};{GetStatus(status)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            count = -1;
                        }
                    }
                    // No sleep after the last attempt or after a final status.
                    if (count > 0)
                        Thread.Sleep(2000);
                }
            }
            catch (WebException ex)
            {
                // The raw response is empty if the first request fails, or holds the previous
                // attempt's reply if a later poll fails.
                RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>{ex.Message + ex.InnerException?.Message + responseString}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseString)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument ds = new XmlDocument();
            ds.LoadXml(RtXmlDoc.ToString());
            return ds;
        }

        /// <summary>
        /// Polls the refund whose number is passed as order_id (Refund passes its refund_id) until
        /// a final status.
        /// </summary>
        public XmlDocument RefundInquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument RtXmlDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rd = new XElement("RETURN_DATA");
            RtXmlDoc.Root.Add(new XElement("BODY", rd));
            var responseString = "";
            try
            {
                var times = ConfigurationManager.AppSettings["LMPollingTimes"];
                // Same setting and default as Inquire's polling. A non-numeric value throws and is
                // reported as an internal refund error.
                int count = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
                while (count > 0)
                {
                    Dictionary<string, string> ParamDict = new Dictionary<string, string>
                    {
                        {"app_id",APPID},
                        {"device_id",DeviceID},
                        {"orig_trade_no",order_id},
                    };
                    ParamDict.Add("signature", RsaUtil.GetSign(ParamDict, PrivateKey));

                    var status = "";
                    var order_no = "";
                    string requestJson = JsonConvert.SerializeObject(ParamDict);
                    // Logs under the number being queried, which here is the refund number.
                    NoPay.Submit.Log($"XYNX", order_id + "======查询请求报文：" + requestJson);
                    responseString = HttpHelper.HttpPost(Url + "/api/pay/v3/tradeStatus", requestJson, new Dictionary<string, string>());
                    NoPay.Submit.Log($"XYNX", order_id + "======查询响应报文：" + responseString);

                    JObject res = JObject.Parse(responseString);
                    if (res["code"].ToString() != "0000")
                    {
                        RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败：{res["code"].ToString()}；{res["message"].ToString()}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        count = -1;
                    }
                    else
                    {
                        status = res["status"].ToString();//交易状态
                        order_no = res["org_trade_no"].ToString();
                        if (status == "00") //成功
                        {
                            // rd is still attached here, because no pending branch in this method
                            // replaces RtXmlDoc.
                            rd.Add(new XElement("return_code", "SUCCESS"));
                            rd.Add(new XElement("return_msg", ""));
                            rd.Add(new XElement("order_id", order_id));
                            rd.Add(new XElement("pay_nd", order_no));
                            rd.Add(new XElement("money_type", "CNY"));
                            rd.Add(new XElement("money", ""));
                            rd.Add(new XElement("pay_info", "信阳农信_退款"));
                            rd.Add(new XElement("payment", GetPayTypeName(auth_type)));
                            count = -1;
                        }
                        else if (status == "07" || status == "05") //退款处理中
                        {
                            // Pending costs 5 attempts, so the default 45 allows 9 queries and 8
                            // two-second sleeps, about 16 seconds. Pending does not replace
                            // RtXmlDoc, so if attempts run out the result is the initial document
                            // with an empty RETURN_DATA and no return_code.
                            count -= 5;
                        }
                        else   //失败
                        {
                            RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>退款状态:{status};{GetStatus(status)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            count = -1;
                        }
                    }
                    if (count > 0)
                        Thread.Sleep(2000);
                }
            }
            catch (WebException ex)
            {
                RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>{ex.Message + ex.InnerException?.Message + responseString}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseString)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument ds = new XmlDocument();
            ds.LoadXml(RtXmlDoc.ToString());
            return ds;
        }

        /// <summary>
        /// Submits a return of refund_fee cents against order_id under refund_id, unless the refund
        /// cache check reports this refund as already handled. Status 05 switches to RefundInquire
        /// polling by refund_id, while 07 is treated as a failure here, unlike in RefundInquire.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man)
        {
            XDocument RtXmlDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rd = new XElement("RETURN_DATA");
            RtXmlDoc.Root.Add(new XElement("BODY", rd));
            var responseString = "";
            try
            {
                // Queries instead of resubmitting, so a repeated call does not send a second
                // return for the same refund_id.
                if (RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))//已经退款，返回成功，退款金额也将不做调整
                {
                    return RefundInquire(refund_id, "", auth_type, "");
                }

                // amount converts refund_fee cents to yuan, so 1234 becomes "12.34". trade_no
                // carries the refund number and orig_trade_no the original order.
                Dictionary<string, string> ParamDict = new Dictionary<string, string>
                {
                    {"amount",Math.Round(refund_fee/100M,2).ToString()},
                    {"app_id",APPID},
                    {"cashier_id","cashier01"},
                    {"device_id",DeviceID},
                    {"trade_no",refund_id},
                    {"orig_trade_no",order_id},
                    {"shop_id",ShopID},
                };
                ParamDict.Add("signature", RsaUtil.GetSign(ParamDict, PrivateKey));

                var status = "";
                var order_no = "";
                string requestJson = JsonConvert.SerializeObject(ParamDict);
                NoPay.Submit.Log($"XYNX", order_id + "======退款请求报文：" + requestJson);
                responseString = HttpHelper.HttpPost(Url + "/api/pay/v3/tradeReturn", requestJson, new Dictionary<string, string>());
                NoPay.Submit.Log($"XYNX", order_id + "======退款响应报文：" + responseString);

                JObject res = JObject.Parse(responseString);

                // Same acceptance rule as Pay: anything but "0000" is reported with the gateway's
                // code and message.
                if (res["code"].ToString() != "0000")
                    RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:{res["code"].ToString()}；{res["message"].ToString()}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                else
                {
                    status = res["status"].ToString();//交易状态
                    order_no = res["org_trade_no"].ToString();
                    if (status == "00")
                    {
                        rd.Add(new XElement("return_code", "SUCCESS"));
                        rd.Add(new XElement("return_msg", ""));
                        rd.Add(new XElement("order_id", order_id));
                        rd.Add(new XElement("pay_nd", order_no));
                        rd.Add(new XElement("money_type", "CNY"));
                        // money echoes the requested refund_fee in cents.
                        rd.Add(new XElement("money", refund_fee));
                        rd.Add(new XElement("pay_info", "信阳农信_退款"));
                        rd.Add(new XElement("payment", GetPayTypeName(auth_type)));
                    }
                    else if (status == "05")
                    {
                        // Polls by refund_id through RefundInquire and returns that document
                        // directly.
                        return RefundInquire(refund_id, "", auth_type, "");
                    }
                    else   //失败
                        RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:{status + ";" + GetStatus(status)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // A network failure also lands here and is titled as an internal refund error; the
                // raw response is not included.
                RtXmlDoc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument ds = new XmlDocument();
            ds.LoadXml(RtXmlDoc.ToString());
            return ds;
        }

        /// <summary>
        /// Builds a 24-character number: a 15-digit local timestamp (yyMMddHHmmssfff) followed by 9
        /// random digits.
        /// </summary>
        private string GetRqsJrnlNo()
        {
            return DateTime.Now.ToString("yyMMddHHmmssfff") + GetNo(9);
        }

        private string GetNo(int length)
        {
            // Example: length 3 gives maxnum "999", so Next returns 0 to 998, and 7 pads to "007".
            // A length of 10 or more makes int.Parse overflow.
            string maxnum = "9".PadLeft(length, '9');
            return new Random().Next(int.Parse(maxnum)).ToString().PadLeft(length, '0');
        }

        /// <summary>
        /// Maps the last three characters of auth_type to the gateway pay_type: "001" to "00",
        /// "002" to "01", and "005" or "045" to "02". Anything else falls back to "00". Example:
        /// "10002" ends in "002" and yields "01".
        /// </summary>
        private string GetPayType(string auth_type)
        {
            auth_type = auth_type.Length > 3 ? auth_type.Substring(auth_type.Length - 3, 3) : auth_type;
            var auth = "";
            switch (auth_type)
            {
                case "001":
                    auth += "00";
                    break;
                case "002":
                    auth += "01";
                    break;
                case "005":
                case "045":
                    auth += "02";
                    break;
                default:
                    auth = "00";
                    break;
            }
            return auth;
        }

        /// <summary>
        /// Uses the same three-character suffix as GetPayType to pick a display name, then applies
        /// isacronym. "0", empty or null prefixes 农商, "1" returns the name alone, "2" returns only
        /// 农商, and any other value is returned verbatim in place of the name.
        /// </summary>
        private string GetPayTypeName(string auth_type)
        {
            auth_type = auth_type.Length > 3 ? auth_type.Substring(auth_type.Length - 3, 3) : auth_type;
            var auth = "";
            switch (auth_type)
            {
                case "001":
                    auth += "微信";
                    break;
                case "002":
                    auth += "支付宝";
                    break;
                case "005":
                case "045":
                    auth += "银联";
                    break;
                default:
                    auth = "未知";
                    break;
            }

            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "农商" + auth;
            }
            else if (isacronym == "1")
            {
                return auth;
            }
            else if (isacronym == "2")
            {
                return "农商";
            }
            else
            {
                return isacronym;
            }
        }

        /// <summary>
        /// Turns a gateway status code into display text for messages; codes outside the listed set
        /// read the same as "99".
        /// </summary>
        private string GetStatus(string status)
        {
            string result = "";
            switch (status)
            {
                case "00":
                    result += "成功";
                    break;
                case "01":
                    result += "交易失败";
                    break;
                case "02":
                    result += "撤销";
                    break;
                case "03":
                    result += "部分退货";
                    break;
                case "04":
                    result += "全部退货";
                    break;
                case "05":
                    result += "处理中";
                    break;
                case "06":
                    result += "交易超时";
                    break;
                case "07":
                    result += "待支付";
                    break;
                case "08":
                    result += "已关闭";
                    break;
                case "99":
                    result += "未知";
                    break;
                default:
                    result = "未知";
                    break;
            }
            return result;
        }

        /// <summary>
        /// The cast succeeds only for objects that implement IDictionary&lt;string, object&gt;,
        /// such as ExpandoObject; anything else throws InvalidCastException.
        /// </summary>
        private static bool IsPropertyExist(dynamic data, string propertyname)
        {
            return ((IDictionary<string, object>)data).ContainsKey(propertyname);
        }
    }
}
