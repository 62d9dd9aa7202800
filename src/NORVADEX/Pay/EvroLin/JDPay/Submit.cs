/*
 * Wraps the JD aggregate payment gateway for four operations: charging an order against an auth
 * code, querying it, refunding it and revoking it. Each public method fills a sorted parameter set
 * and lets HttpUtil build the request body from it, using the merchant number, salt, deskey and
 * system id that the constructor read once. It then posts the body and deserializes a PayResponse
 * envelope; that envelope's cipherJson is decrypted with deskey into a cipherJsonModel. Results
 * come back as an XmlDocument. On success the method fills BODY/RETURN_DATA; on failure it
 * replaces the whole document with a HEAD carrying a title and message, plus an empty BODY. Pay
 * and Inquire both go through the private Query, and Pay switches it into polling mode while a
 * charge is still PROCESSING.
 */
using System;
using System.Collections.Generic;
using NORVADEX.Pay.EvroLin.JDPay.Model;
using System.Xml.Linq;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.PayRecord;
using System.Xml;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using Utils;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using Common;

namespace NORVADEX.Pay.EvroLin.JDPay
{
    /// <summary>
    /// Gateway settings are instance state, so one instance serves every call for the merchant its
    /// settings file describes.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Used both when building each request body and when decrypting the cipherJson of every
        /// successful reply.
        /// </summary>
        private String deskey {get;set;}

        private String systemId { get; set; }

        /// <summary>
        /// Sent as outTradeIp in pay requests only.
        /// </summary>
        private String outTradeIp { get; set; }

        /// <summary>
        /// Passed only to GetRequestParms, alongside merchantNo, deskey and systemId.
        /// </summary>
        private String salt { get; set; }

        /// <summary>
        /// Appears in each request's parameter set and is also passed separately to
        /// GetRequestParms.
        /// </summary>
        private String merchantNo { get; set; }

        /// <summary>
        /// 卡券是否走简称0为否，1为是
        /// </summary>
        public string isacronym { get; set; }
        /// <summary>
        /// Pay posts to _pay, Query to _query, Refund to _refund and Close to _close.
        /// </summary>
        private readonly String _pay  = "https://apipayx.jd.com/m/pay";

        private readonly String _query = "https://apipayx.jd.com/m/querytrade";

        private readonly String _refund = "https://apipayx.jd.com/m/refund";

        private readonly String _close = "https://apipayx.jd.com/m/orderrevoke";

        /// <summary>
        /// Reads the encrypted XML settings file named by filename. Each setting is the trimmed
        /// text of the child element with that name, and a missing element leaves its field null.
        /// </summary>
        public Submit(String filename)
        {
            XElement xmlConfig = null;
            try
            {
                // This machine's MAC address is passed as the key argument, so the same file is
                // read with a different key on a machine with another address.
                xmlConfig = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (xmlConfig == null)
                {
                    // A null result is thrown only to reach the empty catch below. That catch
                    // swallows this and any other error, and the object is still created with
                    // every setting null, isacronym included.
                    throw new ArgumentNullException();
                }
                else
                {
                    this.outTradeIp = xmlConfig.Element("outTradeIp")?.Value.Trim();
                    this.salt = xmlConfig.Element("salt")?.Value.Trim();
                    this.merchantNo = xmlConfig.Element("merchantNo")?.Value.Trim();
                    this.deskey = xmlConfig.Element("deskey")?.Value.Trim();
                    this.systemId = xmlConfig.Element("systemId")?.Value.Trim();
                    // A missing or empty element gives "0". A value of " " is not empty, so it is
                    // trimmed to "", and GetPayType then falls through to its last branch.
                    this.isacronym = xmlConfig.Element("isacronym") == null || string.IsNullOrEmpty(xmlConfig.Element("isacronym").Value) ? "0" : xmlConfig.Element("isacronym").Value.Trim();
                }
            }
            catch 
            {
            }                
        }

        /// <summary>
        /// Charges money against auth_code for order_id and reports the outcome as XML. A FINISH
        /// reply succeeds at once. A PROCESSING reply is followed by polled queries until the order
        /// leaves that state or the attempts run out, and only a FINISH then counts as success.
        /// </summary>
        public XmlDocument Pay(String order_id, String subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, String pay_type, ref PayRecord.PayRecord pr)
        {
            // Skeleton for success: RETURN_DATA below is filled in place. Every failure branch
            // instead replaces xdoc entirely, so RETURN_DATA is discarded.
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");

            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", RETURN_DATA));

            try
            {
                // SortedDictionary hands the parameters to GetRequestParms in key order, whatever
                // order they are added in; adding the same key twice would throw.
                SortedDictionary<String, String> sParams = new SortedDictionary<String, String>();
                sParams.Add("merchantNo", this.merchantNo);
                sParams.Add("businessCode", "AGGRE");
                sParams.Add("version", "V3.0");
                sParams.Add("businessType", "00");
                sParams.Add("outTradeNo", order_id);
                // The integer amount is sent as plain digits, for example 1250 becomes "1250".
                sParams.Add("amount", money.ToString());
                sParams.Add("operId", rec_man);
                sParams.Add("shopId", rec_organ);
                sParams.Add("currency", "RMB");
                sParams.Add("authCode", auth_code);
                sParams.Add("outTradeIp", this.outTradeIp);
                sParams.Add("piType", "JDPAY");
                sParams.Add("virtualType", "00");
                sParams.Add("productName", subject);
                // Fourteen digits of local clock time, year first, down to seconds.
                sParams.Add("tradeTime", DateTime.Now.ToString("yyyyMMddHHmmss"));

                string postData = HttpUtil.GetRequestParms(this.merchantNo, this.salt, this.deskey, this.systemId, sParams);
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // The post is timed so the log line below carries the raw reply with the elapsed
                // milliseconds appended.
                string result = HttpUtil.HttpPost(this._pay, postData, null);
                sw.Stop();
                NoPay.Submit.Log("JDPay", result + string.Format("响应时间：{0}", sw.ElapsedMilliseconds));
                // A reply that cannot be deserialized into a PayResponse ends in the catch below
                // and produces the 系统错误 document.
                PayResponse pResponse = JsonConvert.DeserializeObject<PayResponse>(result);
                if (pResponse.success)
                {
                    String payJson = Security.UGetDes3DecryptStr(pResponse.cipherJson, this.deskey);
                    cipherJsonModel resultModel = JsonConvert.DeserializeObject<cipherJsonModel>(payJson);
                    // With the default of 45 attempts, each PROCESSING answer waits 2000 ms, so a
                    // charge that never settles blocks this call for about 90 s plus request time.
                    if (resultModel.payStatus == "PROCESSING")
                    {
                        cipherJsonModel queryResult = Query(order_id, true);

                        // The trade number and amount come from the query result, but the payment
                        // label still uses piType from the first pay reply.
                        if (queryResult.payStatus == "FINISH")
                        {
                            RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                            RETURN_DATA.Add(new XElement("MESSAGE", ""));
                            RETURN_DATA.Add(new XElement("order_id", order_id));
                            RETURN_DATA.Add(new XElement("pay_nd", queryResult.tradeNo));
                            RETURN_DATA.Add(new XElement("money_type", "RMB"));
                            RETURN_DATA.Add(new XElement("money", queryResult.piAmount));
                            RETURN_DATA.Add(new XElement("pay_info", "京东支付"));
                            RETURN_DATA.Add(new XElement("payment", GetPayType(resultModel.piType)));
                        }
                        else
                        {
                            // When polling ends while the charge is still PROCESSING, errCodeDes
                            // is normally unset, so the failure message is empty.
                            xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + queryResult.errCodeDes + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                    else if (resultModel.payStatus == "FINISH")
                    {
                        RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_DATA.Add(new XElement("MESSAGE", ""));
                        RETURN_DATA.Add(new XElement("order_id", order_id));
                        RETURN_DATA.Add(new XElement("pay_nd", resultModel.tradeNo));
                        RETURN_DATA.Add(new XElement("money_type", "RMB"));
                        RETURN_DATA.Add(new XElement("money", resultModel.piAmount));
                        RETURN_DATA.Add(new XElement("pay_info", "京东支付"));
                        RETURN_DATA.Add(new XElement("payment", GetPayType(resultModel.piType)));
                    }
                    else
                    {
                         xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + resultModel.errCodeDes + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    // The outer envelope reported failure. The log gets both the built error
                    // document and the raw reply.
                    xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>" +  "Micropay API interface call failure, return_msg :" + pResponse.errCodeDes + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-JD", xdoc.ToString() + result);
                }
            }
            catch (Exception ex)
            {
                // Escape is applied because the exception text is placed inside XML markup parsed
                // on this same line.
                xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape("Micropay API interface call failure, return_msg :" + ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-JD", xdoc.ToString());
            }
            // The XDocument is turned into an XmlDocument by serializing it to text and reloading
            // it.
            XmlDocument xmlDoc=new XmlDocument();
            xmlDoc.LoadXml(xdoc.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// Looks up out_trade_no once and writes the mapped status into pr.Stt. For FINISH, CLOSE
        /// and REFUND it also updates the stored order state. pr must be non-null, or the
        /// assignment throws into the catch before any order update.
        /// </summary>
        public XmlDocument Inquire(String out_trade_no, ref QueryRecord pr)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", RETURN_DATA));
            try
            {
                // Query runs once here, without polling. If the envelope fails, the model holds
                // only errCode and errCodeDes, so resultCode is null and the outer else reports
                // errCodeDes.
                cipherJsonModel resultModel = Query(out_trade_no);

                if (resultModel.resultCode == "SUCCESS")
                {
                    // PROCESSING sets pr.Stt but leaves the stored order state untouched. A status
                    // outside these four leaves pr.Stt as the caller passed it.
                    switch (resultModel.payStatus)
                    {
                        case "FINISH":
                            pr.Stt = Common.Enums.Enum_PayStatuss.PaidSucced;
                            new PayBLL.PayLogHelper().UpdateOrderstate(out_trade_no, Common.Enums.Enum_PayStatuss.PaidSucced);
                            break;
                        case "PROCESSING":
                            pr.Stt = Common.Enums.Enum_PayStatuss.Paying;
                            break;
                        case "CLOSE":
                            pr.Stt = Common.Enums.Enum_PayStatuss.Closed;
                            new PayBLL.PayLogHelper().UpdateOrderstate(out_trade_no, Common.Enums.Enum_PayStatuss.Closed);
                            break;
                        case "REFUND":
                            pr.Stt = Common.Enums.Enum_PayStatuss.Refunded;
                            new PayBLL.PayLogHelper().UpdateOrderstate(out_trade_no, Common.Enums.Enum_PayStatuss.Refunded);
                            break;
                    }
                    // Only FINISH yields success data. CLOSE and REFUND still come back as 查询失败
                    // with the status text, after pr.Stt and the order state have been updated.
                    if (resultModel.payStatus == "FINISH")
				    {
                  
                        RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_DATA.Add(new XElement("MESSAGE", ""));
                        RETURN_DATA.Add(new XElement("order_id", out_trade_no));
                        RETURN_DATA.Add(new XElement("pay_nd", resultModel.tradeNo));
                        RETURN_DATA.Add(new XElement("money_type", "RMB"));
                        RETURN_DATA.Add(new XElement("money", resultModel.piAmount));
                        RETURN_DATA.Add(new XElement("pay_info", "京东支付_查询"));
                        RETURN_DATA.Add(new XElement("payment", GetPayType(resultModel.piType)));
                    }
                    else
                    {
                        xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>" + "订单状态："+ resultModel.payStatus + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                   // Reached when the business result is not SUCCESS, or when the envelope failed
                   // inside Query.
                   xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>" + resultModel.errCodeDes + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // Also catches the exception Query rethrows, which carries only the original
                // message.
                xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-JD", xdoc.ToString());
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xdoc.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// Asks the gateway to refund refund_amount of out_trade_no under the refund number
        /// outRefundNo, and reports the result as XML. Success depends on the decrypted resultCode
        /// being SUCCESS, not on a payment status.
        /// </summary>
        public XmlDocument Refund(String out_trade_no, String outRefundNo, int refund_amount, ref RefundRecord pr)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");

            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", RETURN_DATA));

            try
            {
                SortedDictionary<String, String> sParams = new SortedDictionary<String, String>();
                sParams.Add("merchantNo", this.merchantNo);
                sParams.Add("businessCode", "AGGRE");
                sParams.Add("version", "V3.0");
                sParams.Add("outTradeNo", out_trade_no);
                sParams.Add("outRefundNo", outRefundNo);
                sParams.Add("amount", refund_amount.ToString());

                string postData = HttpUtil.GetRequestParms(this.merchantNo, this.salt, this.deskey, this.systemId, sParams);
                // One post decides the result: there is no polling, and unlike Pay the raw reply
                // is not logged.
                PayResponse pResponse = JsonConvert.DeserializeObject<PayResponse>(HttpUtil.HttpPost(this._refund, postData, null));

                if (pResponse.success)
                {
                    cipherJsonModel resultModel = JsonConvert.DeserializeObject<cipherJsonModel>(Security.UGetDes3DecryptStr(pResponse.cipherJson, this.deskey));

                    if (resultModel.resultCode == "SUCCESS")
                    {
                        RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_DATA.Add(new XElement("MESSAGE", ""));
                        RETURN_DATA.Add(new XElement("order_id", out_trade_no));
                        // Here pay_nd carries the gateway's refund number rather than the trade
                        // number, and money_type is CNY where Pay writes RMB.
                        RETURN_DATA.Add(new XElement("pay_nd", resultModel.tradeRefundNo));
                        RETURN_DATA.Add(new XElement("money_type", "CNY"));
                        RETURN_DATA.Add(new XElement("money", resultModel.piAmount));
                        // money is the piAmount the gateway returns, while refund_money echoes the
                        // amount that was requested.
                        RETURN_DATA.Add(new XElement("refund_money", refund_amount));
                        RETURN_DATA.Add(new XElement("pay_info", "京东支付_退款"));
                        RETURN_DATA.Add(new XElement("payment", GetPayType(resultModel.piType)));
                    }
                    else
                    {
                        // Two failure sources share the 退款失败 title: a refused business result uses
                        // the inner errCodeDes, and a failed envelope uses the outer one.
                        xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + resultModel.errCodeDes + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + pResponse.errCodeDes + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-JD", xdoc.ToString());
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xdoc.ToString());
            return xmlDoc;
        }


        /// <summary>
        /// Revokes out_trade_no through the orderrevoke endpoint, sending only the merchant,
        /// business code, version and order number. The XML shapes match Refund's.
        /// </summary>
        public XmlDocument Close(String out_trade_no)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");

            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", RETURN_DATA));

            try
            {
                SortedDictionary<String, String> sParams = new SortedDictionary<String, String>();
                sParams.Add("merchantNo", this.merchantNo);
                sParams.Add("businessCode", "AGGRE");
                sParams.Add("version", "V3.0");
                sParams.Add("outTradeNo", out_trade_no);

                string postData = HttpUtil.GetRequestParms(this.merchantNo, this.salt, this.deskey, this.systemId, sParams);
                PayResponse pResponse = JsonConvert.DeserializeObject<PayResponse>(HttpUtil.HttpPost(this._close, postData, null));

                if (pResponse.success)
                {
                    cipherJsonModel resultModel = JsonConvert.DeserializeObject<cipherJsonModel>(Security.UGetDes3DecryptStr(pResponse.cipherJson, this.deskey));

                    if (resultModel.resultCode == "SUCCESS")
                    {
                        RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_DATA.Add(new XElement("MESSAGE", ""));
                        RETURN_DATA.Add(new XElement("order_id", out_trade_no));
                        // As in Refund, pay_nd is taken from tradeRefundNo.
                        RETURN_DATA.Add(new XElement("pay_nd", resultModel.tradeRefundNo));
                        RETURN_DATA.Add(new XElement("money_type", "CNY"));
                        RETURN_DATA.Add(new XElement("money", resultModel.piAmount));
                        RETURN_DATA.Add(new XElement("pay_info", "京东支付_撤销"));
                        RETURN_DATA.Add(new XElement("payment", GetPayType(resultModel.piType)));
                    }
                    else
                    {
                        xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销失败</TITLE><MESSAGE>" + resultModel.errCodeDes + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    // A failed envelope reports the outer errCodeDes under the 撤销失败 title.
                    xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销失败</TITLE><MESSAGE>" + pResponse.errCodeDes + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-JD", xdoc.ToString());
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xdoc.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// Queries out_trade_no and returns the last decrypted model. With isFor false it makes
        /// exactly one attempt. With isFor true it repeats while the status is PROCESSING, up to
        /// the LMPollingTimes app setting, or 45 when that setting is absent or empty.
        /// </summary>
        private cipherJsonModel Query(String out_trade_no, bool isFor = false)
        {
            int PollingTimes = 1;
            if(isFor)
            {
                String NoPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                // This conversion sits outside the try, so a non-numeric setting such as "abc"
                // throws FormatException straight to the caller, without the 查询异常 log line.
                PollingTimes = Convert.ToInt32(String.IsNullOrEmpty(NoPollingTimes) ? "45" : NoPollingTimes);
            }
            // Returned unchanged if the loop never runs. A setting of "0" gives a model whose
            // fields are all null, and Pay then reports a failure with an empty message.
            cipherJsonModel resultModel = new cipherJsonModel();
            
            try
            {
                SortedDictionary<String, String> sParams = new SortedDictionary<String, String>();
                sParams.Add("merchantNo", this.merchantNo);
                sParams.Add("outTradeNo", out_trade_no);
                sParams.Add("businessCode", "AGGRE");
                sParams.Add("version", "V3.0"); 

                // The post-decrement checks before counting down. With 1, the test 1 > 0 passes
                // and the loop runs once. Setting -1 inside the loop makes the next test fail and
                // ends it.
                while (PollingTimes-- > 0 )
                {
                    string postData = HttpUtil.GetRequestParms(this.merchantNo,this.salt, this.deskey, this.systemId, sParams);
                    PayResponse pResponse = JsonConvert.DeserializeObject<PayResponse>(HttpUtil.HttpPost(this._query, postData, null));
                    if (pResponse.success)
                    {
                        string qResult = Security.UGetDes3DecryptStr(pResponse.cipherJson, this.deskey);
                        resultModel = JsonConvert.DeserializeObject<cipherJsonModel>(qResult);
                    
                
                        if (resultModel.resultCode == "SUCCESS")
                        {
                          // Any settled status ends polling, and its decrypted payload is logged
                          // once.
                          if (resultModel.payStatus != "PROCESSING")
                          {
                                PollingTimes = -1;
                                WeixinPay.WeixinPayApiV3.Log.Info2("JDResultModel:", qResult);
                            }
                          else
                          {
                              // The sleep follows every PROCESSING answer, including the last
                              // allowed one: 45 attempts mean 45 waits of 2000 ms.
                              Thread.Sleep(2000);
                          }
                        }
                        else
                        {
                            // A business result other than SUCCESS ends polling with that model.
                            PollingTimes = -1;
                        }
                    }
                    else
                    {
                        // A failed envelope replaces the model with its error fields and does not
                        // sleep, so any remaining attempts follow immediately.
                        resultModel = new cipherJsonModel
                        {
                            errCode = pResponse.errCode,
                            errCodeDes = pResponse.errCodeDes
                        };

                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message survives the rethrow: the exception type becomes plain
                // Exception and the original stack is lost.
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-JD", "查询异常");
                throw new Exception(ex.Message);
            }

            return resultModel;
        }

        /// <summary>
        /// Builds the payment label from the gateway's piType according to isacronym. With piType
        /// "JDPAY", "0" gives "京东JDPAY" and "1" gives "JDPAY". Any other value, including a null
        /// isacronym after a failed constructor, gives "京东" alone.
        /// </summary>
        private string GetPayType(string payType)
        {
            if (isacronym == "0")
            {
                return "京东" +payType;
            }
            else if (isacronym == "1")
            {
                return payType;
            }
            else
            {
                return "京东";
            }
        }
    }
}
