/*
 * Sends barcode-payment, order-query, refund and refund-query requests to a remote payment gateway
 * as JSON and turns each reply into an XmlDocument shaped as WU_ROOT with HEAD and BODY. The
 * constructor reads the merchant number, base URL, IP and the isacronym label setting from an
 * encrypted configuration file, and the request methods reuse those fields, together with
 * GetRqsJrnlNo for the Head timestamp and GetPayType for the payment label. Pay hands over to
 * Inquire, which polls the order status, when the gateway reports the payment as still pending or
 * asks for a follow-up query. Pay, Inquire, RefundInquire and Refund catch exceptions raised
 * inside their request step and return an envelope whose HEAD carries TYPE REMOTEACCESS, CODE 200
 * and a MESSAGE. A success leaves HEAD empty and fills BODY/RETURN_DATA with return_code SUCCESS.
 */
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel.Configuration;
using System.Xml;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.CDRCB
{
    /// <summary>
    /// An instance is only usable after the constructor has loaded its settings; each public method
    /// then performs one self-contained request/response exchange and keeps no state between calls.
    /// </summary>
    public class Submit
    {
        #region 成都农商银行聚合支付

        /// <summary>
        /// 收款员商户标识
        /// </summary>
        private string MrchNo { get; set; }
        /// <summary>
        /// 请求地址
        /// </summary>
        private string Url { get; set; }
        /// <summary>
        /// IP
        /// </summary>
        private string IP { get; set; }

        /// <summary>
        /// Selects how GetPayType labels the payment: "0" or empty adds a prefix to the method
        /// name, "1" gives the bare name, "2" gives only the prefix, and any other value is
        /// returned as the label itself.
        /// </summary>
        private string isacronym { get; set; }

        /// <summary>
        /// 构造函数（获取支付配置）
        /// </summary>
        public Submit(string rec_organ, string filename)
        {
            XElement element = null;
            try
            {
                // The file is decrypted with the string from GetSystemInfo.GetMacAddress as the
                // key. If decryption returns null, all four settings stay null, and a missing
                // element leaves its own field null through the ?. operator.
                element = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (element != null)
                {
                    MrchNo = element.Element("MrchNo")?.Value.Trim();
                    // A trailing slash is removed because every request builds its address as Url
                    // + "/baseapi/...", which would otherwise contain a double slash.
                    Url = element.Element("Url")?.Value.Trim().TrimEnd('/');
                    IP = element.Element("IP")?.Value.Trim();
                    // A missing or empty isacronym element defaults to "1", so GetPayType returns
                    // the bare method name unless the file says otherwise.
                    isacronym = element.Element("isacronym") == null || String.IsNullOrEmpty(element.Element("isacronym").Value) ? "1" : element.Element("isacronym").Value.Trim();
                }
            }
            catch (Exception ex)
            {
                // Any load or parse failure is rethrown as a plain Exception whose text joins the
                // original message and its inner message; the original exception object is not
                // attached.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 付款
        /// </summary>
        /// <param name="auth_type">授权类型,1-微信;2-支付宝,6-客户端云闪付,12-客户端银联二维码</param>
        /// <param name="order_id">设置本地订单号</param>
        /// <param name="subject">商品描述</param>
        /// <param name="money">支付金额(单位:分)</param>
        /// <param name="auth_code">授权码(授权条码,扫码枪扫码结果)</param>
        /// <param name="rec_organ">收款员机构号</param>
        /// <param name="rec_device">收款机终端号</param>
        /// <param name="rec_man">收款员编号</param>
        /// <param name="goods_info">商品信息(JSON)支付宝必填</param>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Starts as the success envelope, with an empty HEAD and an empty RETURN_DATA under
            // BODY. The failure branches replace xdoc entirely, so rootbody is only filled on the
            // success path.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement rootbody = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", rootbody));
            string response = "";//调用交易返回的响应

            try
            {
                // Head.TimeStamp is a fresh 24-character serial from GetRqsJrnlNo, so each request
                // carries its own value.
                var head = new
                {
                    Version = "v1",
                    SID = "1.0",
                    TimeStamp = GetRqsJrnlNo()
                };

                // TotAmt is the amount in fen as passed in, for example 1250 for 12.50. A blank
                // subject is sent as "商品", ConsuInfo carries the scanned auth code, and the
                // coordinates are fixed at "+0".
                var data = new
                {
                    Service = "unified.trade.micropay",
                    TxnCharset = "UTF-8",
                    Version = "2.0",
                    MrchNo = this.MrchNo,
                    CustOrdNo = order_id,
                    Bdy = string.IsNullOrWhiteSpace(subject) ? "商品" : subject,
                    TotAmt = money,
                    IP = this.IP,
                    Longitude = "+0",
                    Latitude = "+0",
                    ConsuInfo = auth_code,
                    OpNo = rec_man,
                    StoreNo = rec_organ
                };

                var request = new Dictionary<string, object>()
                {
                    { "Head", head },
                    { "Data", data }
                };

                string requestJson = JsonConvert.SerializeObject(request);
                NoPay.Submit.Log("CDRCB", order_id + "======支付请求报文：" + requestJson);
                // The JSON is posted to the micropay endpoint with an empty header dictionary.
                // Both the request and the reply are logged under the order number before parsing,
                // so a reply that fails to parse is still recorded.
                response = HttpHelper.HttpPost($"{Url}/baseapi/ItgMall/iabpQRCdPymtCdPay", requestJson, new Dictionary<string, string>());
                NoPay.Submit.Log("CDRCB", order_id + "======支付响应报文：" + response);

                JObject json = JObject.Parse(response);
                // Success needs a Head object, Head.RspCd of "000000", and Data.RspCd of "000000"
                // or empty. For example, Head "000000" with Data "USERPAYING" falls into this
                // failure block. A missing Head.RspCd or Data node raises a null reference
                // exception, which the general catch turns into an error envelope.
                if (json.Property("Head") == null || json["Head"]["RspCd"].ToString() != "000000" || (json["Data"]["RspCd"].ToString() != "000000" && json["Data"]["RspCd"].ToString() != ""))
                {
                    string msg = string.Empty;

                    if (json.Property("Head") == null)
                    {
                        msg = response;
                    }
                    else if (json["Head"]["RspCd"].ToString() != "000000")
                    {
                        msg = string.Format("{0}:{1}", json["Head"]["RspCd"], json["Head"]["RspDesc"]);
                    }
                    else
                    {
                        //USERPAYING
                        if (json["Data"]["RspCd"].ToString() == "USERPAYING")
                        {
                            // The payment is waiting for the customer to confirm, so Inquire polls
                            // by order number with isFor set, and its result is returned in place
                            // of a payment result. No platform order number is known yet, so an
                            // empty one is passed.
                            return Inquire(order_id, "", auth_type, "", true);
                        }

                        msg = string.Format("{0}:{1}", json["Data"]["RspCd"], json["Data"]["RspDesc"]);
                    }

                    // The failure envelope carries the gateway code and description in MESSAGE
                    // with an empty BODY.
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    // Per the bank's codes, PayRslt "0" means paid, and NeedQry "Y" means the
                    // result must be confirmed by a later query. The next three branches decide
                    // from these two values.
                    string PayRslt = json["Data"]["PayRslt"].ToString();//0-付款成功 1-付款失败
                    string PltfrmOrdNo = json["Data"]["PltfrmOrdNo"].ToString();//农商行平台订单号
                    string NeedQry = json["Data"]["NeedQry"].ToString();//Y-需要查询退款查询进行补偿处理
                    string TxnTp = json["Data"]["TxnTp"].ToString();//非必须返回,支付方式: 微信支付：pay.weixin.native 支付宝支付：pay.alipay.micropay
                    // Success requires PayRslt "0" and NeedQry not "Y". For example, NeedQry ""
                    // with PayRslt "0" is reported as paid, with no query.
                    if (NeedQry != "Y" && PayRslt == "0")
                    {
                        rootbody.Add(new XElement("return_code", "SUCCESS"));
                        rootbody.Add(new XElement("MESSAGE", ""));
                        rootbody.Add(new XElement("order_id", order_id)); //订单号
                        rootbody.Add(new XElement("pay_nd", PltfrmOrdNo)); //支付平台返回的唯一标识
                        rootbody.Add(new XElement("money_type", "CNY")); //货币代码
                        rootbody.Add(new XElement("money", money.ToString())); //支付金额，单位分
                        rootbody.Add(new XElement("pay_info", "成都农商银行_支付")); //备注
                        // TxnTp is passed to GetPayType to produce the payment label. A value it
                        // does not list gives an empty name, which isacronym may still prefix.
                        rootbody.Add(new XElement("payment", GetPayType(TxnTp)));
                    }
                    else if (NeedQry == "N" && PayRslt != "0")
                    {
                        // Reached only when NeedQry is exactly "N" and PayRslt is not "0", meaning
                        // a definite failure. PayRslt and PayRsltInfo go into MESSAGE.
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + PayRslt + ":" + json["Data"]["PayRsltInfo"].ToString() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else if (NeedQry == "Y" || NeedQry == "")
                    {
                        // Covers NeedQry "Y" with any PayRslt, and NeedQry "" with PayRslt other
                        // than "0". For example, NeedQry "" with PayRslt "1" skips both earlier
                        // branches and lands here. Any other NeedQry value paired with a non-zero
                        // PayRslt matches no branch and returns the initial envelope with an empty
                        // RETURN_DATA.
                        return Inquire(order_id, PltfrmOrdNo, auth_type, "", true);
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                NoPay.Submit.Log("CmbchinaPay", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                // The exception text is escaped with SecurityElement.Escape so that characters
                // such as < or & cannot break XDocument.Parse inside the catch block.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                // Any other exception, including JSON parse errors and missing fields, is reported
                // together with the raw response text, which is empty if the POST never returned.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The LINQ-to-XML document is converted to the XmlDocument return type by serialising
            // it and loading the text again.
            XmlDocument xr = new XmlDocument();
            xr.LoadXml(xdoc.ToString());
            return xr;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="auth_type"></param>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            // Inquire queries by order number. When isFor is false it makes one pass; when it is
            // true it repeats while the order stays pending.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement rootbody = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", rootbody));
            string response = "";//调用交易返回的响应

            try
            {
                // Starts at 1 for a single query. When polling, it is read from the LMPollingTimes
                // app setting, defaulting to 45; a non-numeric setting makes Convert.ToInt32
                // throw, which the general catch reports.
                int LMPollingTimes = 1;//下单轮询次数
                if (isFor)
                {
                    string times = ConfigurationManager.AppSettings["LMPollingTimes"];
                    LMPollingTimes = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
                }


                // Each pending round subtracts 3 and sleeps 2 seconds. With 45 the loop runs at
                // 45, 42, … 3, which is 15 rounds and about 30 seconds of sleeping. With a budget
                // of 1, one pending round still sleeps once before 1 − 3 = −2 ends the loop.
                while (LMPollingTimes > 0)
                {
                    var head = new
                    {
                        Version = "v1",
                        SID = "1.0",
                        TimeStamp = GetRqsJrnlNo()
                    };

                    var data = new
                    {
                        Service = "unified.trade.query",
                        TxnCharset = "UTF-8",
                        Version = "2.0",
                        MrchNo = this.MrchNo,
                        CustOrdNo = order_id
                    };

                    var request = new Dictionary<string, object>()
                    {
                        { "Head", head },
                        { "Data", data }
                    };

                    string requestJson = JsonConvert.SerializeObject(request);
                    NoPay.Submit.Log("CDRCB", order_id + "======查询请求报文：" + requestJson);
                    response = HttpHelper.HttpPost($"{Url}/baseapi/ItgMall/iabpQRCdOrdQry", requestJson, new Dictionary<string, string>());
                    NoPay.Submit.Log("CDRCB", order_id + "======查询响应报文：" + response);

                    JObject json = JObject.Parse(response);
                    // All four Data fields are read before branching, so a reply without a Data
                    // node or any one of them throws and ends in the general catch.
                    string PltfrmOrdNo = json["Data"]["PltfrmOrdNo"].ToString(); //平台返回对应的订单号
                    string TxnSte = json["Data"]["TxnSte"].ToString(); //  INIT-交易初始USERPAYING-取消中CANCELED-已取消FAILED-支付失败SUCCESS-支付成功(但需要退款)REFUND-转入退款
                    string TxnTp = json["Data"]["TxnTp"].ToString(); //非必须返回,支付方式: 微信支付：pay.weixin.native 支付宝支付：pay.alipay.micropay
                    string RspCd = json["Data"]["RspCd"].ToString();
                    if (TxnSte == "SUCCESS")
                    {
                        // The envelope and rootbody are rebuilt because an earlier pending round
                        // may have replaced xdoc with a status document, leaving the original
                        // rootbody detached from the returned xdoc.
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        rootbody = new XElement("RETURN_DATA");
                        xdoc.Root.Add(new XElement("BODY", rootbody));

                        rootbody.Add(new XElement("return_code", "SUCCESS"));
                        rootbody.Add(new XElement("MESSAGE", ""));
                        rootbody.Add(new XElement("order_id", order_id)); //订单号
                        rootbody.Add(new XElement("pay_nd", PltfrmOrdNo)); //支付平台返回的唯一标识
                        rootbody.Add(new XElement("money_type", "CNY")); //货币代码
                        // Unlike Pay, the amount comes from the response's TotAmt and not from a
                        // caller value.
                        rootbody.Add(new XElement("money", json["Data"]["TotAmt"].ToString())); //支付金额，单位分
                        rootbody.Add(new XElement("pay_info", "成都农商银行_查询")); //备注
                        rootbody.Add(new XElement("payment", GetPayType(TxnTp)));

                        // Setting the counter to −1 ends the loop on the next check, so the
                        // success envelope is what gets returned.
                        LMPollingTimes = -1;
                    }
                    else if (TxnSte == "USERPAYING" || TxnSte == "")
                    {
                        // Both a pending and an empty state are checked for the "订单不存在"
                        // description. On a match, the thrown exception leaves the loop at once
                        // and the general catch returns its message together with the raw
                        // response.
                        if (json["Data"]["RspDesc"].ToString() == "订单不存在")
                        {
                            LMPollingTimes = -1;
                            throw new Exception("下单失败,请重新扫码");
                        }
                        System.Threading.Thread.Sleep(2000);
                        LMPollingTimes -= 3;
                        // This status envelope is overwritten by the next round. It is only
                        // returned if the polling budget runs out while the order is still
                        // pending.
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>支付状态:" + TxnSte + ";" + json["Data"]["TxnSteDesc"] + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    {
                        // Any other state, such as CANCELED, FAILED or REFUND, is final: the state
                        // and TxnSteDesc go into MESSAGE and polling stops.
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>支付状态:" + TxnSte + ";" + json["Data"]["TxnSteDesc"] + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        LMPollingTimes = -1;
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                // A network failure in any round ends the polling and reports the exception text
                // along with the last response received.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex?.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(xdoc.ToString());
            return xd;
        }

        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="auth_type"></param>
        private XmlDocument RefundInquire(string order_id, string refund_id, string pay_nd, string auth_type, int refund_fee)
        {
            // RefundInquire asks for the status of one refund, identified by order number and
            // refund number, and makes a single request without polling.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement rootbody = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", rootbody));
            string response = "";//调用交易返回的响应

            try
            {
                var head = new
                {
                    Version = "v1",
                    SID = "1.0",
                    TimeStamp = GetRqsJrnlNo()
                };

                var data = new
                {
                    Service = "unified.trade.refundquery",
                    TxnCharset = "UTF-8",
                    Version = "2.0",
                    MrchNo = this.MrchNo,
                    CustOrdNo = order_id,
                    RefundTransNo = refund_id
                };

                var request = new Dictionary<string, object>()
                {
                    { "Head", head },
                    { "Data", data }
                };

                string requestJson = JsonConvert.SerializeObject(request);
                NoPay.Submit.Log("CDRCB", order_id + "======退款查询请求报文：" + requestJson);
                response = HttpHelper.HttpPost($"{Url}/baseapi/ItgMall/iabpQRCdRefundQry", requestJson, new Dictionary<string, string>());
                NoPay.Submit.Log("CDRCB", order_id + "======退款查询响应报文：" + response);

                JObject json = JObject.Parse(response);
                // This check is stricter than the one in Pay: Data.RspCd must be exactly "000000",
                // so an empty code counts as a failure here.
                if (json.Property("Head") == null || json["Head"]["RspCd"].ToString() != "000000" || json["Data"]["RspCd"].ToString() != "000000")
                {
                    string msg = string.Empty;

                    if (json.Property("Head") == null)
                    {
                        msg = response;
                    }
                    else if (json["Head"]["RspCd"].ToString() != "000000")
                    {
                        msg = string.Format("{0}:{1}", json["Head"]["RspCd"], json["Head"]["RspDesc"]);
                    }
                    else
                    {
                        msg = string.Format("{0}:{1}", json["Data"]["RspCd"], json["Data"]["RspDesc"]);
                    }

                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>" + msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    string TxnTp = json["Data"]["TxnTp"].ToString(); //非必须返回,支付方式: 微信支付：pay.weixin.native 支付宝支付：pay.alipay.micropay
                    string BckStlSts = json["Data"]["BckStlSts"].ToString();
                    string PltfrmOrdNo = json["Data"]["PltfrmOrdNo"].ToString(); //平台返回对应的订单号

                    // Only BckStlSts "SUCCESS" counts as refunded. Any other status is reported
                    // with BckStlStsInfo in MESSAGE.
                    if (BckStlSts == "SUCCESS")
                    {
                        rootbody.Add(new XElement("return_code", "SUCCESS"));
                        rootbody.Add(new XElement("MESSAGE", ""));
                        rootbody.Add(new XElement("order_id", order_id)); //订单号
                        rootbody.Add(new XElement("pay_nd", PltfrmOrdNo)); //支付平台返回的唯一标识
                        rootbody.Add(new XElement("money_type", "CNY")); //货币代码
                        // The money reported is the caller's refund_fee in fen, not a value taken
                        // from the response.
                        rootbody.Add(new XElement("money", refund_fee)); //支付金额，单位分
                        rootbody.Add(new XElement("pay_info", "成都农商银行_退款")); //备注
                        rootbody.Add(new XElement("payment", GetPayType(TxnTp)));
                    }
                    else
                    {
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>退款状态:" + BckStlSts + ";" + json["Data"]["BckStlStsInfo"] + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex?.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(xdoc.ToString());
            return xd;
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
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man)
        {
            // Refund sends one refund application. It relies on the gateway's RsltCdBus to decide
            // whether the refund was accepted, and makes no follow-up query.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement rootbody = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", rootbody));
            string response = "";//调用交易返回的响应

            try
            {
                var head = new
                {
                    Version = "v1",
                    SID = "1.0",
                    TimeStamp = GetRqsJrnlNo()
                };

                // TotAmt is the original order amount and RefundAmt the part being refunded, both
                // in fen. For example, 1000 and 300 asks to refund 3.00 of a 10.00 order.
                var data = new
                {
                    Service = "unified.trade.refund",
                    TxnCharset = "UTF-8",
                    Version = "2.0",
                    MrchNo = this.MrchNo,
                    CustOrdNo = order_id,
                    RefundTransNo = refund_id,
                    TotAmt = money,
                    RefundAmt = refund_fee,
                    OpNo = MrchNo,
                    Longitude = "+0",
                    Latitude = "+0",
                };

                var request = new Dictionary<string, object>()
                {
                    { "Head", head },
                    { "Data", data }
                };

                string requestJson = JsonConvert.SerializeObject(request);
                NoPay.Submit.Log("CDRCB", order_id + "======退款请求报文：" + requestJson);
                response = HttpHelper.HttpPost($"{Url}/baseapi/ItgMall/iabpQRCdRefundApply", requestJson, new Dictionary<string, string>());
                NoPay.Submit.Log("CDRCB", order_id + "======退款响应报文：" + response);

                JObject json = JObject.Parse(response);
                // Same three-level check as RefundInquire: a missing Head, a Head.RspCd other than
                // "000000" or a Data.RspCd other than "000000" each make a failure envelope, with
                // the most specific available message.
                if (json.Property("Head") == null || json["Head"]["RspCd"].ToString() != "000000" || json["Data"]["RspCd"].ToString() != "000000")
                {
                    string msg = string.Empty;

                    if (json.Property("Head") == null)
                    {
                        msg = response;
                    }
                    else if (json["Head"]["RspCd"].ToString() != "000000")
                    {
                        msg = string.Format("{0}:{1}", json["Head"]["RspCd"], json["Head"]["RspDesc"]);
                    }
                    else
                    {
                        msg = string.Format("{0}:{1}", json["Data"]["RspCd"], json["Data"]["RspDesc"]);
                    }

                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    string RsltCdBus = json["Data"]["RsltCdBus"].ToString();//0-成功
                    string TxnTp = json["Data"]["TxnTp"].ToString(); //非必须返回,支付方式: 微信支付：pay.weixin.native 支付宝支付：pay.alipay.micropay
                    string PltfrmOrdNo = json["Data"]["PltfrmOrdNo"].ToString();//平台返回对应的订单号

                    // RsltCdBus "0" means the bank accepted the refund application. Any other
                    // value produces a failure envelope that quotes the code.
                    if (RsltCdBus == "0")
                    {
                        rootbody.Add(new XElement("return_code", "SUCCESS"));
                        rootbody.Add(new XElement("MESSAGE", ""));
                        rootbody.Add(new XElement("order_id", order_id)); //订单号
                        rootbody.Add(new XElement("pay_nd", PltfrmOrdNo)); //支付平台返回的唯一标识
                        rootbody.Add(new XElement("money_type", "CNY")); //货币代码
                        rootbody.Add(new XElement("money", refund_fee)); //退款金额，单位分
                        rootbody.Add(new XElement("pay_info", "成都农商银行_退款")); //备注
                        rootbody.Add(new XElement("payment", GetPayType(TxnTp)));
                    }
                    else
                    {
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + RsltCdBus + ";退款申请银行接收失败！</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
            }
            catch (Exception ex)
            {
                // This single catch also handles network exceptions. Its message leaves out the
                // raw response, unlike the catches in the other methods.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(xdoc.ToString());
            return xd;
        }

        #region 通用方法

        /// <summary>
        /// 生成唯一流水号 yyMMddHHmmssfff+9位随机数
        /// </summary>
        /// <returns></returns>
        private string GetRqsJrnlNo()
        {
            // 15 timestamp digits plus 9 random digits give a 24-character string. Two calls in
            // the same millisecond differ only in their random part.
            return DateTime.Now.ToString("yyMMddHHmmssfff") + GetNo(9);
        }

        /// <summary>
        /// 生成指定位数的随机数
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        private string GetNo(int length)
        {
            // length must be between 1 and 9. For 9, strMax is "999999999"; ten nines would exceed
            // the int range, and int.Parse would throw an OverflowException.
            string strMax = "9".PadLeft(length, '9');
            Random rd = new Random();
            int maxNum = int.Parse(strMax);
            // Next returns 0 up to maxNum − 1, and PadLeft restores the fixed width. For example,
            // 42 becomes "000000042".
            int i = rd.Next(maxNum);
            return i.ToString().PadLeft(length, '0');
        }

        /// <summary>
        /// 获取支付方式
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            // The switch maps the gateway's micropay service codes to display names. An unlisted
            // code, including any non-micropay TxnTp, maps to an empty name.
            string payTypeName = "";
            switch (payType)
            {
                case "pay.weixin.micropay":
                    payTypeName = "微信";
                    break;
                case "pay.alipay.micropay":
                    payTypeName = "支付宝";
                    break;
                case "pay.jdpay.micropay":
                    payTypeName = "京东";
                    break;
                case "pay.qq.micropay":
                    payTypeName = "QQ钱包";
                    break;
                case "pay.shiming.micropay":
                    payTypeName = "会员卡";
                    break;
                case "pay.unionpay.micropay":
                    payTypeName = "云闪付";
                    break;
                case "pay.bestpay.micropay":
                    payTypeName = "翼支付";
                    break;
                default:
                    payTypeName = "";
                    break;
            }

            // A null isacronym, which happens when the config file decrypts to null, takes this
            // prefixed branch like "0". For example, "pay.alipay.micropay" with "0" yields
            // "农商支付宝", while an unknown code with "0" yields just "农商".
            if (isacronym == "0" || String.IsNullOrEmpty(isacronym))
            {
                return "农商" + payTypeName;
            }
            else if (isacronym == "1")
            {
                return payTypeName;
            }
            else if (isacronym == "2")
            {
                return "农商";
            }
            // Values other than 0, 1 and 2 act as a fixed label, so every payment is reported
            // under that configured text.
            return isacronym;
        }

        /// <summary>
        /// 判断否存在属性
        /// </summary>
        /// <param name="data"></param>
        /// <param name="propertyname"></param>
        /// <returns></returns>
        private static bool IsPropertyExist(dynamic data, string propertyname)
        {
            // The dynamic value must implement IDictionary<string, object>, as ExpandoObject does.
            // An anonymous or other object fails the cast instead of returning false.
            return ((IDictionary<string, object>)data).ContainsKey(propertyname);
        }

        #endregion

        #endregion
    }
}
