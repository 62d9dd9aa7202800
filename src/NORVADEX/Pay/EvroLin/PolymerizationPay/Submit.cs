/*
 * Sends signed barcode payment, order query, refund and cancel requests to a payment gateway and
 * turns each reply into the XML document shape the rest of the program expects. The constructor
 * loads merchant settings from an encrypted file, optionally swapping the merchant and terminal
 * codes by store or by register, and every request then uses those fields. Each call builds a
 * parameter dictionary, signs it with the RSA private key, posts it to url plus an endpoint name,
 * and logs both request and reply. It then maps the JSON reply to either a RETURN_DATA success
 * body or a HEAD error message. Pay, Refund and Cancel all fall back to Inquire's polling loop
 * when the gateway reports a pending order.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Utils;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.PolymerizationPay.Model;
namespace NORVADEX.Pay.EvroLin.PolymerizationPay
{
    public class Submit
    {
        /// <summary>
        /// Controls how GetPayType labels the payment: "0" (also the value used when the setting is
        /// missing or empty), "1", "2", or any other text, which then becomes the label itself.
        /// </summary>
        string isacronym { get; set; }
        string url { get; set; }
        /// <summary>
        /// Private key text passed to AppUtil.signParam for every request.
        /// </summary>
        string cusRsaPrivateKey { get; set; }
        string merCode { get; set; }
        string terminalCode { get; set; }
        string braCode { get; set; }
        /// <summary>
        /// When this is "1", the CodeRelation lookup is keyed by the register number; any other
        /// value, including null, keys it by store id.
        /// </summary>
        string ConfigType { get; set; }


        /// <summary>
        /// Reads the settings once. If decryption returns null, no field is set and no error is
        /// raised. Every exception inside, including the not-found ones thrown below, is rethrown
        /// with the 加载配置出错 prefix followed by the original and inner messages.
        /// </summary>
        public Submit(string recorgan, string device, string filename)
        {
            XElement xe = null;
            try
            {
                // The file is decrypted with the local MAC address as the second argument; the
                // result is an XML element whose children hold each setting.
                xe = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xe != null)
                {
                    // A missing or empty isacronym element becomes "0"; other values are trimmed.
                    isacronym = (xe.Element("isacronym") == null || string.IsNullOrEmpty(xe.Element("isacronym").Value)) ? "0" : xe.Element("isacronym").Value.Trim();
                    cusRsaPrivateKey = xe.Element("cusRsaPrivateKey")?.Value.Trim();
                    merCode = xe.Element("merCode")?.Value.Trim();
                    terminalCode = xe.Element("terminalCode")?.Value.Trim();
                    braCode = xe.Element("braCode")?.Value.Trim();
                    url = xe.Element("url")?.Value.Trim();
                    // ConfigType is not trimmed, so it must be exactly "1" to select
                    // register-based lookup.
                    ConfigType = xe.Element("ConfigType")?.Value;
                    string CodeRelation = xe.Element("CodeRelation")?.Value.Trim();
                    // Without a CodeRelation list, merCode and terminalCode keep the file-level
                    // values.
                    if (!string.IsNullOrEmpty(CodeRelation))
                    {
                        // The list is deserialized before ConfigType is checked, so a malformed
                        // array throws here and surfaces as a configuration error.
                        var code = JsonConvert.DeserializeObject<List<CodeRelation>>(CodeRelation);
                        var model = new CodeRelation();
                        //不为空则从映射中获取
                        if (ConfigType == "1")
                        {
                            // Example: ConfigType "1", device "03" and an entry {Code:"03",
                            // merCode:"M1", terminalCode:"T1"} make merCode "M1" and terminalCode
                            // "T1". When codes repeat, the first matching entry wins.
                            model = code.FirstOrDefault(x => x.Code == device);
                            if (model == null)
                            {
                                throw new Exception("前置机未找到当前收银机 " + device + " 的商户配置信息,请检查支付配置");
                            }
                        }
                        else
                        {
                            model = code.FirstOrDefault(x => x.Code == recorgan);
                            if (model == null)
                            {
                                throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                            }
                        }
                        //商户号如果为空则退出
                        if (model == null)
                        {
                            throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }
                        merCode = model.merCode;
                        terminalCode = model.terminalCode;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }


        /// <summary>
        /// 请求支付
        /// </summary>
        /// <param name="auth_type">支付类型</param>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">支付标题</param>
        /// <param name="money">金额 单位分</param>
        /// <param name="discountableMoney">可打折金额(单位:分)</param>
        /// <param name="auth_code">授权码</param>
        /// <param name="rec_organ">门店id</param>
        /// <param name="rec_device">收银机号</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="goods_info">商品信息</param>
        /// <param name="pr">支付记录</param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney,
            string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // The skeleton with an empty HEAD and a BODY/RETURN_DATA is the success shape.
            // Failures replace the whole document with one whose HEAD carries TYPE, CODE, TITLE
            // and MESSAGE and whose BODY is empty.
            XDocument xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement Return_Data = new XElement("RETURN_DATA");
            xmlDoc.Root.Add(new XElement("BODY", Return_Data));

            string restr = "";
            try
            {
                Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                sParaTemp.Add("merCode", merCode);
                sParaTemp.Add("braCode", rec_organ);
                // Each request carries a fresh 20-character nonce from GetNonceStr.
                sParaTemp.Add("randomStr", GetNonceStr(20));
                // money is already in fen, so it is sent as a plain integer string, e.g. 1250 for
                // 12.50 yuan.
                sParaTemp.Add("amount", money.ToString());
                sParaTemp.Add("merOrderNo", order_id);
                sParaTemp.Add("authCode", auth_code);
                sParaTemp.Add("ip", IPHelper.getIPAddrPubic());
                sParaTemp.Add("signType", "RSA");
                // The signature must be computed after every other field is added, because
                // signParam receives the dictionary before the sign key exists. The same
                // dictionary, with sign included, is what gets posted.
                sParaTemp.Add("sign", AppUtil.signParam(sParaTemp, cusRsaPrivateKey));

                // The serialized JSON is used only for the log line; the dictionary itself goes to
                // HttpPost.
                string sPara = JsonConvert.SerializeObject(sParaTemp);

                // Request and reply logs are keyed by order_id, so one order's whole exchange can
                // be traced across Pay and Inquire.
                NoPay.Submit.Log("PolymerizationPay", order_id + "======支付请求报文：" + sPara);

                restr = HttpHelper.HttpPost(url + "/scanQrPay", sParaTemp);

                NoPay.Submit.Log("PolymerizationPay", order_id + "======支付响应报文：" + restr);
                scanQrPayResponse pay_response = JsonConvert.DeserializeObject<scanQrPayResponse>(restr);
                // orderNo is the gateway's own order number, returned to the caller as pay_nd; it
                // is null when the reply has no data.
                string charge_id = pay_response?.data?.orderNo;

                // Code "0" with orderStatus "1" is treated as paid, and the document is rebuilt
                // from scratch before RETURN_DATA is filled.
                if (pay_response?.code == "0" && pay_response?.data?.orderStatus == "1")
                {
                    xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    Return_Data = new XElement("RETURN_DATA");
                    xmlDoc.Root.Add(new XElement("BODY", Return_Data));
                    Return_Data.Add(new XElement("return_code", "SUCCESS"));
                    Return_Data.Add(new XElement("return_msg", ""));
                    Return_Data.Add(new XElement("order_id", order_id));
                    Return_Data.Add(new XElement("pay_nd", charge_id));
                    Return_Data.Add(new XElement("money_type", "CNY"));
                    // The reported money is the requested amount, not a value taken from the
                    // reply.
                    Return_Data.Add(new XElement("money", money));
                    Return_Data.Add(new XElement("pay_info", "聚合_支付"));
                    Return_Data.Add(new XElement("payment", GetPayType(pay_response?.data?.payTypeCode)));

                }
                // 0交易开始，需要受理
                else if (pay_response?.code == "0" && pay_response?.data?.orderStatus == "0")
                {
                    // A pending payment is returned as the outcome of Inquire's polling under the
                    // merchant order number, so this call can block for the configured number of
                    // rounds.
                    return Inquire(order_id, charge_id, auth_type, rec_organ, true);

                }
                else
                {
                    // Any other reply, including a non-"0" code or a null reply, becomes a 付款失败
                    // message built from code, msg and errMsg.
                    xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:"
                       + pay_response?.code + "；" + pay_response?.msg + " " + pay_response?.data?.errMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // A network failure leaves the payment state unknown, so the order is polled with
                // Inquire instead of being reported as failed.
                NoPay.Submit.Log("PolymerizationPayRSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                QueryRecord qr = new QueryRecord();

                // pay_nd is passed empty because no gateway order number is known after a failed
                // post; the query is keyed by order_id.
                return Inquire(order_id, "", auth_type, rec_organ, true);
            }
            catch (Exception ex)
            {
                // Other exceptions, such as a reply that is not valid JSON, produce an
                // internal-error message. The exception text and the raw reply are escaped so the
                // markup stays parseable.
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + restr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            // The LINQ document is reserialized into an XmlDocument, the type all four public
            // methods return.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xmlDoc.ToString());
            return xml;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="order_id">商户自定义订单号</param>
        /// <param name="pay_nd">支付平台订单编号</param>
        /// <param name="auth_type">支付类型</param>
        /// <param name="rec_organ">门店id</param>
        /// <param name="isFor">是否需要轮询</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement Return_Data = new XElement("RETURN_DATA");
            xmlDoc.Root.Add(new XElement("BODY", Return_Data));

            string restr = "";
            try
            {
                // Without isFor, only one query is made. With isFor, the round count comes from
                // the LMPollingTimes app setting, or 45 when that is unset or empty. A non-numeric
                // setting throws in Convert.ToInt32 and ends in the 查询内部错误 reply.
                int pollingTimes = 1;
                if (isFor)
                {
                    string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                    pollingTimes = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }
                // Each round signs a new request with a new nonce. With the default of 45, pending
                // rounds sleep 45 × 2 s = 90 s in total before giving up.
                while (pollingTimes > 0)
                {
                    Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                    sParaTemp.Add("merCode", merCode);
                    sParaTemp.Add("braCode", rec_organ);
                    // The order is identified by merOrderNo together with merCode and braCode; no
                    // amount is sent.
                    sParaTemp.Add("merOrderNo", order_id);
                    sParaTemp.Add("randomStr", GetNonceStr(20));
                    sParaTemp.Add("ip", IPHelper.getIPAddrPubic());
                    sParaTemp.Add("signType", "RSA");
                    sParaTemp.Add("sign", AppUtil.signParam(sParaTemp, cusRsaPrivateKey));

                    string sPara = JsonConvert.SerializeObject(sParaTemp);

                    NoPay.Submit.Log("PolymerizationPay", order_id + "======查询请求报文：" + sPara);

                    restr = HttpHelper.HttpPost(url + "/orderQuery", sParaTemp);

                    NoPay.Submit.Log("PolymerizationPay", order_id + "======查询响应报文：" + restr);
                    orderQueryResponse query_order_response = JsonConvert.DeserializeObject<orderQueryResponse>(restr);
                    string charge_id = query_order_response?.data?.orderNo;

                    if (query_order_response?.code == "0" && query_order_response?.data?.orderStatus == "1")
                    {
                        // The document is rebuilt because an earlier pending round may have
                        // replaced xmlDoc with an error document.
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        Return_Data = new XElement("RETURN_DATA");
                        xmlDoc.Root.Add(new XElement("BODY", Return_Data));
                        Return_Data.Add(new XElement("return_code", "SUCCESS"));
                        Return_Data.Add(new XElement("return_msg", ""));
                        Return_Data.Add(new XElement("order_id", order_id));
                        // pay_nd is the gateway's orderNo from this query reply.
                        Return_Data.Add(new XElement("pay_nd", charge_id));
                        Return_Data.Add(new XElement("money_type", "CNY"));
                        // Here money is the reply's actualAmount string rather than a caller
                        // value.
                        Return_Data.Add(new XElement("money", query_order_response?.data?.actualAmount));
                        Return_Data.Add(new XElement("pay_info", "聚合_查询"));
                        Return_Data.Add(new XElement("payment", GetPayType(query_order_response?.data?.payTypeCode)));

                        // Setting -1 ends the while loop after this round.
                        pollingTimes = -1;
                    }
                    // 0交易开始，需要受理
                    else if (query_order_response?.code == "0" && query_order_response?.data?.orderStatus == "0")
                    {
                        // 如果要退出 那么这个是错误的
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:"
                           + query_order_response?.data?.orderStatus + "；" + query_order_response?.data?.errMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // If the rounds run out while the order is still pending, this 查询失败
                        // document is what the caller receives.
                        pollingTimes--;
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        // Any other reply ends polling at once with a 交易关闭 message.
                        pollingTimes = -1;
                        xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:"
                            + query_order_response?.msg + ";" + query_order_response?.code + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        break;
                    }
                }

            }
            catch (WebException ex)
            {
                // A network error on any round aborts polling, because the catch sits outside the
                // loop.
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + restr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + restr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // Every caught path ends here, including exhausted polling.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xmlDoc.ToString());
            return xml;
        }


        /// <summary>
        /// 部分退款
        /// </summary>
        /// <param name="refund_id">退款订单号</param>
        /// <param name="order_id">商户自定义订单号</param>
        /// <param name="pay_nd">支付平台订单编号</param>
        /// <param name="money">原订单金额 单位分</param>
        /// <param name="refund_fee">退款金额 单位分</param>
        /// <param name="auth_type">支付类型</param>
        /// <param name="rec_organ">门店id</param>
        /// <param name="rec_device">收银机号</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="reason">退款原因</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd,
            int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // Builds the same kind of signed-dictionary request as Pay, but against the refund
            // endpoint and with the original order referenced by oriMerOrderNo.
            XmlDocument xmlResDoc = new XmlDocument();
            XDocument xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement Return_Data = new XElement("RETURN_DATA");
            xmlDoc.Root.Add(new XElement("BODY", Return_Data));

            string restr = "";
            try
            {
                Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                sParaTemp.Add("merCode", merCode);
                sParaTemp.Add("braCode", rec_organ);
                sParaTemp.Add("randomStr", GetNonceStr(20));
                // The refund gets its own merchant order number, refund_id, while oriMerOrderNo
                // points at the sale being refunded. The amount sent is refund_fee, not money.
                sParaTemp.Add("merOrderNo", refund_id);
                sParaTemp.Add("oriMerOrderNo", order_id);
                sParaTemp.Add("amount", refund_fee.ToString());
                sParaTemp.Add("ip", IPHelper.getIPAddrPubic());
                sParaTemp.Add("signType", "RSA");
                sParaTemp.Add("sign", AppUtil.signParam(sParaTemp, cusRsaPrivateKey));

                string sPara = JsonConvert.SerializeObject(sParaTemp);

                // Refund logs are keyed by the original order_id, not by refund_id.
                NoPay.Submit.Log("PolymerizationPay", order_id + "======退货请求报文：" + sPara);

                restr = HttpHelper.HttpPost(url + "/orderRefund", sParaTemp);

                NoPay.Submit.Log("PolymerizationPay", order_id + "======退货响应报文：" + restr);
                scanQrPayResponse Refund_order_response = JsonConvert.DeserializeObject<scanQrPayResponse>(restr);
                string charge_id = Refund_order_response?.data?.orderNo;

                if (Refund_order_response?.code == "0" && Refund_order_response?.data?.orderStatus == "1")
                {
                    // Unlike in Pay, RETURN_DATA is filled into the initial skeleton, which no
                    // earlier step has replaced.
                    Return_Data.Add(new XElement("return_code", "SUCCESS"));
                    Return_Data.Add(new XElement("return_msg", ""));
                    Return_Data.Add(new XElement("order_id", order_id));
                    Return_Data.Add(new XElement("pay_nd", charge_id));
                    Return_Data.Add(new XElement("money_type", "CNY"));
                    // money echoes the requested refund_fee.
                    Return_Data.Add(new XElement("money", refund_fee));
                    Return_Data.Add(new XElement("pay_info", "聚合_退款"));
                    Return_Data.Add(new XElement("payment", GetPayType(Refund_order_response?.data?.payTypeCode)));
                }
                // 0交易开始，需要受理
                else if (Refund_order_response?.code == "0" && Refund_order_response?.data?.orderStatus == "0")
                {
                    // A pending refund is polled through Inquire using the refund's own refund_id.
                    // The reply that comes back is therefore the refund order's query result,
                    // labelled "聚合_查询".
                    return Inquire(refund_id, charge_id, auth_type, rec_organ, true);
                }
                else
                {
                    xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:"
                                                               + Refund_order_response?.code + "；" + Refund_order_response?.msg + " " + Refund_order_response?.data?.errMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }

            catch (WebException ex)
            {
                // Network errors here are reported as failures, not polled as in Pay.
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + restr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + restr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            xmlResDoc.LoadXml(xmlDoc.ToString());
            return xmlResDoc;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="order_id">商户自定义订单号</param>
        /// <param name="rec_organ">门店id</param>
        /// <param name="rec_device">收银机号</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="pay_nd">支付平台订单编号</param>
        /// <param name="cancel_Id">撤销订单编号</param>
        /// <param name="money">金额 单位分</param>
        /// <returns></returns>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man,
            string pay_nd, string cancel_Id, int money)
        {
            XDocument xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement Return_Data = new XElement("RETURN_DATA");
            xmlDoc.Root.Add(new XElement("BODY", Return_Data));

            string restr = "";
            try
            {
                Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                sParaTemp.Add("merCode", merCode);
                sParaTemp.Add("braCode", rec_organ);
                sParaTemp.Add("randomStr", GetNonceStr(20));
                // As with Refund, the cancel has its own number, cancel_Id, and references the
                // sale through oriMerOrderNo; the amount is the full money.
                sParaTemp.Add("merOrderNo", cancel_Id);
                sParaTemp.Add("oriMerOrderNo", order_id);
                sParaTemp.Add("amount", money.ToString());
                sParaTemp.Add("ip", IPHelper.getIPAddrPubic());
                sParaTemp.Add("signType", "RSA");
                sParaTemp.Add("sign", AppUtil.signParam(sParaTemp, cusRsaPrivateKey));

                string sPara = JsonConvert.SerializeObject(sParaTemp);

                NoPay.Submit.Log("PolymerizationPay", order_id + "======撤销请求报文：" + sPara);

                restr = HttpHelper.HttpPost(url + "/orderCancel", sParaTemp);

                NoPay.Submit.Log("PolymerizationPay", order_id + "======撤销响应报文：" + restr);
                scanQrPayResponse cancel_response = JsonConvert.DeserializeObject<scanQrPayResponse>(restr);
                string charge_id = cancel_response?.data?.orderNo;

                // The success output has no money element, unlike the other operations.
                if (cancel_response?.code == "0" && cancel_response?.data?.orderStatus == "1")
                {
                    Return_Data.Add(new XElement("return_code", "SUCCESS"));
                    Return_Data.Add(new XElement("return_msg", ""));
                    Return_Data.Add(new XElement("order_id", order_id));
                    Return_Data.Add(new XElement("pay_nd", charge_id));
                    Return_Data.Add(new XElement("money_type", "CNY"));
                    Return_Data.Add(new XElement("pay_info", "聚合_撤销"));
                    Return_Data.Add(new XElement("payment", GetPayType(cancel_response?.data?.payTypeCode)));

                }
                // 0交易开始，需要受理
                else if (cancel_response?.code == "0" && cancel_response?.data?.orderStatus == "0")
                {
                    // A pending cancel is polled by cancel_Id, so the result carries the query
                    // label 聚合_查询, not 聚合_撤销.
                    return Inquire(cancel_Id, charge_id, "", rec_organ, true);
                }
                else
                {
                    xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:"
                                                                         + cancel_response?.code + "；" + cancel_response?.msg + " " + cancel_response?.data?.errMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }
            }
            catch (Exception ex)
            {
                // This single catch also takes network errors, which therefore appear as 撤销内部错误.
                xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + restr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlResDoc = new XmlDocument();
            xmlResDoc.LoadXml(xmlDoc.ToString());
            return xmlResDoc;
        }

        /// <summary>
        /// 通联 银联 微信 支付宝
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            string type = "";
            // Gateway pay type codes are grouped three to a label; null or unlisted codes fall to
            // 其他.
            switch (payType)
            {
                case "VSP551":
                case "VSP552":
                case "VSP553":
                    type = "银联";
                    break;
                case "VSP511":
                case "VSP512":
                case "VSP513":
                    type = "支付宝";
                    break;
                case "VSP501":
                case "VSP502":
                case "VSP503":
                    type = "微信";
                    break;
                case "VSP541":
                case "VSP542":
                case "VSP543":
                    type = "翼支付";
                    break;
                case "VSPL01":
                case "VSPL02":
                case "VSPL03":
                    type = "龙支付";
                    break;
                case "VSP611":
                case "VSP612":
                case "VSP613":
                    type = "数币";
                    break;
                case "VSP906":
                case "VSP907":
                case "VSP908":
                    type = "音信云";
                    break;
                default:
                    type = "其他";
                    break;
            }

            // isacronym then shapes the label: "0" prefixes 通联, so VSP512 gives 通联支付宝; "1" returns
            // the bare type; "2" returns 通联支付 whatever the code; any other value is itself the
            // label.
            if (isacronym == "0")
            {
                return "通联" + type;
            }
            else if (isacronym == "1")
            {
                return type;
            }
            else if (isacronym == "2")
            {
                return "通联支付";
            }
            else
            {
                return isacronym;
            }
        }

        private string GetNonceStr(int lenth)
        {
            string str = string.Empty;
            byte[] buffer = new byte[4];
            // Each character takes 4 random bytes as an unsigned integer modulo 36; for example,
            // 100 % 36 = 28 picks 's'. A lenth of 0 returns an empty string.
            using (RandomNumberGenerator rd = RandomNumberGenerator.Create())
            {
                char[] arrChar = ("0123456789abcdefghijklmnopqrstuvwxyz").ToCharArray();
                for (int i = 0; i < lenth; ++i)
                {
                    rd.GetBytes(buffer);
                    str += arrChar[BitConverter.ToUInt32(buffer, 0) % arrChar.Length];
                }
            }
            return str;
        }

    }
}
