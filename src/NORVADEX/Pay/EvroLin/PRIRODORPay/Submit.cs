/*
 * Sends payment, query and refund requests to a bank gateway and turns each answer into a WU_ROOT
 * XML frame for the caller. Every request is an XML Document whose Head comes from BasaParms. The
 * request is framed with an 8-digit length and "AttachedSign" plus SignMerPtcId, and sent to a
 * socket on this machine at Port. Everything after the first 8 characters of that socket's reply
 * is posted to URL by PRIRODORPayHttp, which passes the bank's reply back through the same socket
 * with "AttachedVerify" and parses the result. Pay polls through Query until the state leaves
 * PROCESS/INITIAL, Inquire allows QueryIN one extra poll, and Refund uses the first reply. A
 * constructor must load URL, Port and MerPtcId before any call, and GetPRIRODORPayRec turns a
 * day's bill file into OthpayRecord rows and CSV lines.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using PayModel.CommonPayModel;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.PRIRODORPay.Model;
using Utils;
using QuateRo.Domain.Model.Entities;
using System.IO;
using Common;
using NORVADEX.Pay.EvroLin.WeixinPay;
using WeixinPayApiV3 = NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.PRIRODORPay
{
    public class Submit
    {
        /// <summary>
        /// Controls the text GetPayType returns: "0", "1" and "2" pick a format, and any other
        /// value is returned as the payment name itself. It defaults to "1" when the config element
        /// is missing or blank.
        /// </summary>
        private string isacronym { get; set; }
        /// <summary>
        /// Endpoint that PRIRODORPayHttp posts the signed request to.
        /// </summary>
        private string URL { get; set; }
        /// <summary>
        /// Local socket port used both to sign outgoing requests ("AttachedSign") and to verify
        /// bank replies ("AttachedVerify"). A missing Port element leaves it 0.
        /// </summary>
        private int Port { get; set; }
        /// <summary>
        /// Written into every request Head by BasaParms, and reported as PID and Act in bill data.
        /// </summary>
        private string MerPtcId { get; set; }
        /// <summary>
        /// Placed right after "AttachedSign" in each signing frame, so its length is part of the
        /// 8-digit length header. Both constructors set it equal to MerPtcId.
        /// </summary>
        private string SignMerPtcId { get; set; }
        /// <summary>
        /// Set only by the parameterless constructor; returned as CpnId in the bill result.
        /// </summary>
        private string Cpnid { get; set; }

        /// <summary>
        /// 构造默认配置文件
        /// </summary>
        /// <param name="filename">配置文件路径.</param>
        /// <param name="rec_organ"></param>
        public Submit(string filename, string rec_organ)
        {
            // Stays null if decryption yields nothing, in which case every field keeps its default
            // and no exception is raised.
            XElement root = null;
            try
            {
                // The machine's MAC address is passed as the second argument, so what DecryptFile
                // gets depends on the host running this code.
                root = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());

                if (root != null)
                {
                    URL = root.Element("URL")?.Value.Trim();
                    // Convert.ToInt32 of a null string returns 0, so a missing Port element gives
                    // Port 0; non-numeric text such as "abc" throws FormatException, which the
                    // catch below wraps.
                    Port = Convert.ToInt32(root.Element("Port")?.Value.Trim());
                    MerPtcId = root.Element("MerPtcId")?.Value.Trim();
                    // A blank value becomes "1"; otherwise the trimmed text is kept, for example
                    // "0" or "2".
                    isacronym = string.IsNullOrWhiteSpace(root.Element("isacronym")?.Value.Trim()) ? "1" : root.Element("isacronym")?.Value.Trim();
                    SignMerPtcId = MerPtcId;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad Port value, is rethrown as CustomException whose
                // message joins the outer and inner messages; the original exception is not
                // attached as InnerException.
                throw new CustomException("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Loads the same settings as the file constructor, but the source is the ActCfg of the
        /// company's ChmhPay channel record found through PayLogHelper.GetActCfg.
        /// </summary>
        public Submit()
        {
            string merCpnCode = CustomParameterHelper.ErpCpnId;
            string _area = CustomParameterHelper.Area;
            // Lookup is keyed by the ERP company id and area from CustomParameterHelper, with the
            // third argument fixed at "1".
            var cfg = PayBLL.PayLogHelper.GetActCfg(merCpnCode, _area, "1");
            // Cpnid is set whenever a configuration is found, even if loading the channel settings
            // below fails.
            Cpnid = cfg?.CpnId;
            // With no configuration found, the object is left with null URL/MerPtcId and Port 0,
            // and no exception is thrown here.
            if (cfg != null)
            {
                XElement root = null;
                try
                {
                    // Uses the first ChmhPay record; if there is none, FirstOrDefault gives null
                    // and reading ActCfg throws NullReferenceException, which the catch turns into
                    // an Exception.
                    root = FileEncrypt.DecryptFile(
                        cfg.cpnActMchinRcd.FirstOrDefault(x=> x.PayChannel== Common.Enums.Enum_ChannelType.ChmhPay)
                        .ActCfg, GetSystemInfo.GetMacAddress());

                    if (root != null)
                    {
                        URL = root.Element("URL")?.Value.Trim();
                        Port = Convert.ToInt32(root.Element("Port")?.Value.Trim());
                        MerPtcId = root.Element("MerPtcId")?.Value.Trim();
                        isacronym = string.IsNullOrWhiteSpace(root.Element("isacronym")?.Value.Trim()) ? "1" : root.Element("isacronym")?.Value.Trim();
                        SignMerPtcId = MerPtcId;
                    }
                }
                catch (Exception ex)
                {
                    // This constructor wraps failures in a plain Exception rather than
                    // CustomException, with the same joined message text.
                    throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
                }
            }
        }


        #region PRIRODORPay

        /// <summary> 收银员被扫（刷卡消费、无卡消费）
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="auth_type"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="discountableMoney"></param>
        /// <param name="auth_code"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Pay(string order_id, string auth_type, string subject, decimal money, decimal discountableMoney,
            string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Default result frame: an empty HEAD and BODY/RETURN_DATA. Only the success and
            // network-error paths fill body; every other outcome replaces doc with a fresh error
            // frame, which discards body.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement(("RETURN_DATA"));
            doc.Root.Add(new XElement(("BODY"), body));
            string des = "";

            try
            {



                #region 准备支付
                XmlDocument xmlDoc = new XmlDocument();

                // Starts a fresh request document with TranCode MAPIPY5113; the returned node is
                // the Document root that the Body is appended to.
                var requestRoot = BasaParms("MAPIPY5113", ref xmlDoc);
                // Amount is rounded to two places by the "#0.00" format, for example 12.345m gives
                // "12.35". ValidPeriod is local time plus three minutes, as yyyyMMddHHmmss.
                Dictionary<string, string> dic = new Dictionary<string, string>
                 {

                     { "PayMerTranNo", order_id},
                     { "Location", "ONLINE"},
                     { "TranScene", "B2C-API-SCANCODE" },
                     { "Amount", decimal.Parse(money.ToString("#0.00")) .ToString()},
                     { "Currency", "CNY" },
                     { "TranContent", subject },
                     { "MerMemo", "" },

                    { "TranOptions", "" },
                     { "ScanCodeText",auth_code},
                     { "ValidPeriod", DateTime.Now.AddMinutes(3).ToString("yyyyMMddHHmmss")}, //支付有效期

                     { "NotifyURL", "http://127.0.0.1/"},//大银行回调的URL                   
                  { "RequireFields", ""}//需要回调的参数，参考文档，多个用分号隔开
                };

                XmlElement tran = xmlDoc.CreateElement("Body");
                foreach (string k in dic.Keys)
                {
                    XmlElement node = xmlDoc.CreateElement(k);
                    node.InnerText = dic[k];
                    tran.AppendChild(node);
                    // TranOptions is sent as an element holding a single IP child rather than as
                    // text.
                    if (k == "TranOptions")
                    {
                        XmlElement node1 = xmlDoc.CreateElement("IP");

                        node1.InnerText = "127.0.0.1";
                        node.AppendChild(node1);
                    }
                    // RequireFields carries one RequireField child, "ThirdParty", instead of its
                    // empty dictionary value.
                    if (k == "RequireFields")
                    {
                        XmlElement node1 = xmlDoc.CreateElement("RequireField");

                        node1.InnerText = "ThirdParty";
                        node.AppendChild(node1);
                    }
                }
                requestRoot.AppendChild(tran);

                // InnerXml includes the XML declaration written by BasaParms, so the declaration
                // counts toward the length below.
                string s = xmlDoc.InnerXml;

                // Frame length is the UTF-8 byte count of the XML plus 12 for "AttachedSign" plus
                // the signing id length. For example, 300 bytes with a 15-character id gives 327.
                int plainlenth = System.Text.Encoding.GetEncoding("utf-8").GetBytes(s).Length + 12 + SignMerPtcId.Length;
                // Left-pads the length with zeros to 8 digits, so 327 becomes "00000327". A length
                // with more than 8 digits makes pl negative, and the number is then used unpadded.
                var pl = 8 - plainlenth.ToString().Length;
                var plainlenths = "";
                for (int i = 0; i < pl; i++)
                {
                    plainlenths += "0";
                }
                plainlenths += plainlenth.ToString();


                // The logged text is the whole frame sent for signing, XML body included.
                NoPay.Submit.Log("PRIRODORPay", order_id + "支付加密明文:" + plainlenths + "AttachedSign" + SignMerPtcId + s);



                // The signed result comes back from the local socket; the next line skips its
                // first 8 characters before posting it.
                string signed = SocketTest.Send("127.0.0.1", Port, plainlenths + "AttachedSign" + SignMerPtcId + s);

                #endregion

                #region 采用http post效验交易结果
                // typ defaults to 1, so this bank call is logged as a payment.
                var responeXml = PRIRODORPayHttp(order_id, signed.Substring(8));

                // A reply without Head or RspCode throws NullReferenceException, which reaches the
                // general catch and becomes a CODE 200 internal-error frame.
                if (responeXml.Element("Head").Element("RspCode").Value != "MAPIPY0000")
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
                        "REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>远程错误</TITLE><MESSAGE>" + responeXml.Element("Head").Element("RspMsg").Value + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    // Query keeps polling while the state is PROCESS or INITIAL, sleeping 10 s per
                    // round. With the default 45 rounds, this call can block for 450 s of sleep
                    // plus the HTTP time.
                    var queryResult = Query(order_id, "PAY");
                    if (queryResult == null)
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
                            "REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else if (queryResult.Element("Body").Element("TranState").Value == "SUCCESS")
                    {
                        body.Add(new XElement(("return_code"), "SUCCESS"));
                        body.Add(new XElement(("MESSAGE"), ""));
                        body.Add(new XElement(("order_id"), order_id));
                        // pay_nd is the BatchNo from the query reply.
                        body.Add(new XElement(("pay_nd"), queryResult.Element("Body").Element("BatchNo").Value));
                        body.Add(new XElement(("money_type"), "CNY"));
                        // Amount in cents as an integer. 12.34m gives 1234; Convert.ToInt32 rounds
                        // halves to even, so 12.345m gives 1234.
                        body.Add(new XElement(("money"), Convert.ToInt32(money * 100)));
                        body.Add(new XElement(("pay_info"), "交通银行_支付"));
                        body.Add(new XElement(("payment"), GetPayType(auth_type)));
                    }
                    else
                    {
                        // The state message is read from the submit reply (responeXml), while the
                        // state itself comes from the query result.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
                            "REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败：" + responeXml.Element("Body")?.Element("TranStateMsg")?.Value + "状态：" +
                            TransStatusDs(queryResult.Element("Body")?.Element("TranState")?.Value) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }

                #endregion

            }
            catch (WebException wex)
            {
                NoPay.Submit.Log("CmbPayBtoC", $"{order_id}======客户端网络异常：{wex.Message+wex.InnerException?.Message}");
                body.Add(new XElement(("return_code"), "TIME_OUT"));
                body.Add(new XElement(("MESSAGE"), "客户端网络异常,请检查服务器网络"));
                body.Add(new XElement(("order_id"), order_id));
                body.Add(new XElement(("pay_nd"), ""));
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape replaces <, >, &, quotes and apostrophes, so an exception
                // message cannot break XDocument.Parse. Internal errors use CODE 200 where remote
                // errors use 400.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
                    "REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + des) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPayApiV3.Log.Error2("MicroPay-HNNXPay", doc.ToString());
            }

            // Converts the LINQ document to the XmlDocument the method returns by serialising and
            // reparsing it.
            XmlDocument xmls = new XmlDocument();
            xmls.LoadXml(doc.ToString());
            return xmls;
        }

        /// <summary> 查询支付结果
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            // Same default frame as Pay: body is filled only on SUCCESS or a network error.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement(("RETURN_DATA"));
            doc.Root.Add(new XElement(("BODY"), body));

            string des = "";
            try
            {
                // QueryIN sends the query, then polls at most once more and sleeps at most 10 s,
                // so an order still processing is reported through the else branch below.
                var queryResult = QueryIN(order_id, "PAY");
                if (queryResult == null)
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
                        "REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else if (queryResult.Element("Body").Element("TranState").Value == "SUCCESS")
                {
                    body.Add(new XElement(("return_code"), "SUCCESS"));
                    body.Add(new XElement(("MESSAGE"), ""));
                    body.Add(new XElement(("order_id"), order_id));
                    body.Add(new XElement(("pay_nd"), queryResult.Element("Body").Element("BatchNo").Value));
                    body.Add(new XElement(("money_type"), "CNY"));
                    // Amount comes from the query reply, not from a parameter, and stays a
                    // decimal. "12.34" times 100 gives 1234.00, so the text keeps the reply's
                    // decimal places.
                    body.Add(new XElement(("money"), Convert.ToDecimal(queryResult.Element("Body").Element("Amount").Value) * 100));
                    body.Add(new XElement(("pay_info"), "交通银行_支付"));
                    body.Add(new XElement(("payment"), GetPayType(auth_type)));
                }
                else
                {
                    // TransStatusDs turns the state code into readable text; an unknown code is
                    // shown as it is.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
                        "REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败,状态：" + TransStatusDs(queryResult.Element("Body")?
                        .Element("TranState")?.Value) + " </MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException wex)
            {
                NoPay.Submit.Log("CmbPayBtoC", $"{order_id}======客户端网络异常：{wex.Message + wex.InnerException?.Message}");
                body.Add(new XElement(("return_code"), "TIME_OUT"));
                body.Add(new XElement(("MESSAGE"), "客户端网络异常,请检查服务器网络"));
                body.Add(new XElement(("order_id"), order_id));
                body.Add(new XElement(("pay_nd"), ""));
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
                    "REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + des) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPayApiV3.Log.Error2("MicroPay-HNNXPay", doc.ToString());

            }

            XmlDocument xmls = new XmlDocument();
            xmls.LoadXml(doc.ToString());
            return xmls;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">退款单号</param>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">支付单号</param>
        /// <param name="money">退款总金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">退款方式</param>
        /// <param name="rec_organ">机构代码</param>
        /// <param name="rec_device">设备号</param>
        /// <param name="rec_man">收款员操作</param>
        /// <param name="reason">退款说明</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, decimal money, decimal refund_fee, string auth_type,
            string rec_organ, string rec_device, string rec_man, string reason)
        {
            // Same default frame as Pay and Inquire; here body is filled only when the refund
            // reply says SUCCESS.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement(("RETURN_DATA"));
            doc.Root.Add(new XElement(("BODY"), body));
            XmlDocument xmls = new XmlDocument();
            string des = "";

            // Values are objects and are converted with ToString when the nodes are built. For
            // example, refund_fee 25.5m gives Amount "25.50".
            Dictionary<string, object> dic = new Dictionary<string, object>
            {
                { "RefundMerTranNo", refund_id},
                { "PayMerTranNo",order_id},
                { "Amount",decimal.Parse(refund_fee.ToString("#0.00"))},
                { "Currency","CNY"},
                { "TranContent",reason},
                { "MerMemo","" },
                { "NotifyURL", "http://127.0.0.1/"},
                { "RequireFields","" }
            };
            try
            {
                #region 准备支付
                XmlDocument xmlDoc = new XmlDocument();

                // TranCode MAPIPY5107 is the refund request; the framing and signing below follow
                // the same steps as Pay.
                var requestRoot = BasaParms("MAPIPY5107", ref xmlDoc);

                XmlElement tran = xmlDoc.CreateElement("Body");
                foreach (string k in dic.Keys)
                {
                    XmlElement node = xmlDoc.CreateElement(k);
                    node.InnerText = dic[k].ToString();
                    tran.AppendChild(node);
                    if (k == "TranOptions")
                    {
                        XmlElement node1 = xmlDoc.CreateElement("IP");

                        node1.InnerText = "127.0.0.1";
                        node.AppendChild(node1);
                    }
                    if (k == "RequireFields")
                    {
                        XmlElement node1 = xmlDoc.CreateElement("RequireField");

                        node1.InnerText = "ThirdParty";
                        node.AppendChild(node1);
                    }
                }
                requestRoot.AppendChild(tran);

                string s = xmlDoc.InnerXml;

                // Same length rule as Pay: UTF-8 bytes of the XML, plus 12, plus the signing id
                // length, padded to 8 digits.
                int plainlenth = System.Text.Encoding.GetEncoding("utf-8").GetBytes(s).Length + 12 + SignMerPtcId.Length;
                var pl = 8 - plainlenth.ToString().Length;
                var plainlenths = "";
                for (int i = 0; i < pl; i++)
                {
                    plainlenths += "0";
                }
                plainlenths += plainlenth.ToString();


                NoPay.Submit.Log("PRIRODORPay", order_id + "退款加密报文:" + plainlenths + "AttachedSign" + SignMerPtcId + s);



                // Everything after the first 8 characters of this reply is posted to the bank with
                // typ 3, which labels the log line as a refund.
                string signed = SocketTest.Send("127.0.0.1", Port, plainlenths + "AttachedSign" + SignMerPtcId + s);

                #endregion

                #region 采用http post效验交易结果
                var responeXml = PRIRODORPayHttp(order_id, signed.Substring(8), 3);

                // PRIRODORPayHttp either returns a parsed element or throws, so this null branch is
                // never reached by the code shown.
                if (responeXml == null)
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
        "REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else if (responeXml.Element("Head").Element("RspCode").Value != "MAPIPY0000")
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
        "REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败:" + responeXml.Element("Head").Element("RspMsg").Value + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else if (responeXml.Element("Body").Element("TranState").Value == "SUCCESS")
                {
                    body.Add(new XElement(("return_code"), "SUCCESS"));
                    body.Add(new XElement(("MESSAGE"), ""));
                    body.Add(new XElement(("order_id"), order_id));
                    body.Add(new XElement(("pay_nd"), ""));
                    body.Add(new XElement(("money_type"), "CNY"));
                    // Reports the money argument as plain decimal text, for example 25.5m gives
                    // "25.5", not cents as Pay reports.
                    body.Add(new XElement(("money"), money.ToString()));
                    body.Add(new XElement(("pay_info"), "交通银行_支付"));
                    body.Add(new XElement(("payment"), GetPayType(auth_type)));
                }
                else
                {
                    // XElement.ToString() yields the element's markup including its own tags,
                    // which then becomes nested content of MESSAGE when parsed. A missing element
                    // adds nothing.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
                        "REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败:" + responeXml.Element("Body").Element("TranStateMsg")?.ToString() +
                        "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

                #endregion
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
                    "REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + des) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPayApiV3.Log.Error2("MicroPay-HNNXPay", doc.ToString());

            }

            xmls.LoadXml(doc.ToString());
            return xmls;
        }

        /// <summary>
        /// 三、撤销交易
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="cancel_Id"></param>
        /// <param name="money"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man,
         string pay_nd, string cancel_Id, int money)
        {
            // Returns the empty default frame without sending any request, whatever the arguments
            // are.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement(("RETURN_DATA"));

            doc.Root.Add(new XElement(("BODY"), body));
            XmlDocument xmls = new XmlDocument();
            xmls.LoadXml(doc.ToString());
            return xmls;
        }

        #endregion

        #region PRIRODORPay
        #region 数据获取
        /// <summary>
        /// 获取交行账单
        /// </summary>
        /// <returns></returns>
        public string GetPRIRODORPayRec()
        {
            // All inputs come from the current HTTP request's query string, so this needs a live
            // HttpContext.
            var cpnid = HttpContext.Current.Request.QueryString["CpnID"];
            var startTime = HttpContext.Current.Request.QueryString["startTime"];
            var endTime = HttpContext.Current.Request.QueryString["endTime"];
            var ChannelType = HttpContext.Current.Request.QueryString["Paychannel"];
            // The bill date is the day before endTime, as yyyyMMdd. It is used both as the
            // requested BatchNo and to split the returned file below.
            var billDate = Convert.ToDateTime(endTime).AddDays(-1).ToString("yyyyMMdd");

            APITipResult re = new APITipResult();
            List<OthpayRecord> datas = new List<OthpayRecord>();
            re.Success = false;

            // Only channel "00050" fetches a bill; every other channel returns an empty string.
            if (ChannelType == "00050")
            {
                NoPay.Submit.Log("PRIRODORPay", "账单开始");
                // The header row uses the same column order as the bank file, so indexes such as
                // columns[5] and columns[12] match these names.
                string tag = "交行批次号,商户编号,交易类型（PAY/REFUND）,商户交易编号,交易状态（SUCCESS）,交易终态时间（20191231595959）,交易金额（永远为正）,手续费金额（收手续费为正/返手续费为负）,币种（RMB）,交易内容,商户内部备注,交易场景（如ALL-PC或者B2C-API-DISPLAYCODE）,第三方渠道（仅有BOCOM/UNIONPAY/WECHAT/ALIPAY四种）,银行端交易流水号,第三方渠道交易流水号,第三方渠道账号（交行和银联渠道返回带掩码卡号/微信渠道返回SubOpenID/支付宝渠道返回带掩码的支付宝用户名）,第三方渠道付款所用银行账户的发卡行,第三方渠道付款所用银行账户的账户类型（仅有DEBITCARD 借记卡/CREDITCARD 信用卡两种）,终端号";
                List<string> bcPaydata = new List<string> { tag };
                try
                {

                    #region 交易查询
                    XmlDocument xmlDoc = new XmlDocument();
                    // TranCode MAPIPY5197 asks for the bill batch whose BatchNo is billDate.
                    var requestRoot = BasaParms("MAPIPY5197", ref xmlDoc);
                    Dictionary<string, string> dic = new Dictionary<string, string>
                {

                     { "BatchNo", billDate},

                };

                    XmlElement tran = xmlDoc.CreateElement("Body");
                    foreach (string k in dic.Keys)
                    {
                        XmlElement node = xmlDoc.CreateElement(k);
                        node.InnerText = dic[k];
                        tran.AppendChild(node);

                    }
                    requestRoot.AppendChild(tran);

                    string s = xmlDoc.InnerXml;

                    // Same 8-digit length framing as the other requests, but this request is not
                    // logged before signing.
                    int plainlenth = System.Text.Encoding.GetEncoding("utf-8").GetBytes(s).Length + 12 + SignMerPtcId.Length;
                    var pl = 8 - plainlenth.ToString().Length;
                    var plainlenths = "";
                    for (int i = 0; i < pl; i++)
                    {
                        plainlenths += "0";
                    }
                    plainlenths += plainlenth.ToString();

                    string signed = SocketTest.Send("127.0.0.1", Port, plainlenths + "AttachedSign" + SignMerPtcId + s);
                    // No order id applies here; typ stays 1, so the bank call is logged under the
                    // payment label.
                    var rcd = PRIRODORPayHttp("", signed.Substring(8));
                    #endregion

                    #region 账单处理
                    if (rcd.Element("Head").Element("RspCode").Value == "MAPIPY0000")
                    {

                        // Records are split on "\t\n", then each chunk is split on billDate plus a
                        // tab, and the prefix is put back. With D standing for billDate,
                        // "D\ta\tb\tD\tc\td" becomes the lines "D\ta\tb\t" and "D\tc\td".
                        foreach (var item in rcd.Element("Body").Element("File").Value.Split(new string[] { "\t\n" }, StringSplitOptions.None).ToList())
                        {
                            if (item.Length > 0)
                                foreach (var item1 in item.Split(new string[] { billDate + "\t" }, StringSplitOptions.None).ToList())
                                {
                                    if (item1.Length > 0)
                                    {

                                        var billLine = billDate + "\t" + item1;
                                        // Column 0 is billDate, so column indexes line up with the
                                        // names in the header row.
                                        string[] columns = (billLine).Split('\t');
                                        // Builds the CSV row by turning tabs into commas; commas
                                        // already inside a field are not quoted.
                                        var tb_str = billLine.Replace("\t", ",");
                                        bcPaydata.Add(tb_str);

                                        // Dt drops sub-second precision from endTime by formatting
                                        // and reparsing it. ReqDt and ResDt need column 5 in
                                        // yyyyMMddHHmmss, and a row that fails to parse ends the
                                        // whole bill in the catch.
                                        var record = new OthpayRecord
                                        {
                                            Dt = Convert.ToDateTime(Convert.ToDateTime(endTime).ToString("yyyy-MM-dd HH:mm:ss")),
                                            ReqDt = DateTime.ParseExact(columns[5], "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture),
                                            ResDt = DateTime.ParseExact(columns[5], "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture),
                                            H = Convert.ToDateTime(endTime).Hour,
                                            CpnID = cpnid,
                                            PID = MerPtcId,
                                            PayChannel = "00050",
                                            PayTyp = GetTypeForName(columns[12]),
                                            PayID = columns.Length > 3 ? columns[3] : "",
                                            TransID = columns.Length > 14 ? columns[14] : "",
                                            OrgID = "0000",
                                            Amt = columns.Length > 6 ? Convert.ToInt32(Convert.ToDecimal(columns[6]) * 100) : 0,
                                            Price = columns.Length > 6 ? Convert.ToInt32(Convert.ToDecimal(columns[6]) * 100) : 0,
                                        };
                                        // A SUCCESS row of type PAY is a sale (Stt 1); a SUCCESS
                                        // row of any other type is a reversal (Stt 2). Rows that
                                        // are not SUCCESS keep the default Typ and Stt.
                                        var status = columns.Length > 4 ? columns[4] : "";
                                        if (((columns.Length > 2 ? columns[2] : "").Trim() == "PAY") && (status.Trim() == "SUCCESS"))
                                        {
                                            record.Typ = (int)PayTransType.Sale;
                                            record.Stt = 1;
                                        }
                                        else if (status.Trim() == "SUCCESS")
                                        {
                                            record.Typ = (int)PayTransType.Reverse;
                                            record.Stt = 2;
                                        }
                                        // Fee in cents, following the header's sign rule: positive
                                        // when charged, negative when refunded.
                                        record.ServiceCharge = columns.Length > 7 ? Convert.ToInt32(Convert.ToDecimal(columns[7]) * 100) : 0;





                                        datas.Add(record);
                                    }
                                }
                        }

                    }
                    else
                    {
                        NoPay.Submit.Log("PRIRODORPay", "账单未生成；" + Newtonsoft.Json.JsonConvert.SerializeObject(rcd));
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Rows parsed before the failure stay in datas and bcPaydata and are still
                    // returned below.
                    re.Success = false;
                    re.Message = ex.Message + ex.InnerException?.Message;
                    NoPay.Submit.Log("PRIRODORPay", "账单处理异常；" + ex.Message + ex.InnerException?.Message);
                }


                re.data = new PayBLL.PRIRODORPay.Model.RecModel
                {
                    Act = MerPtcId,
                    CpnId = Cpnid,
                    Rcdata = datas,
                    BcPaydata = bcPaydata
                };
                // Success is true only when the catch block did not set Message.
                re.Success = string.IsNullOrEmpty(re.Message);
                return Newtonsoft.Json.JsonConvert.SerializeObject(re);
            }
            // This message is set on re, but re is not returned; the caller only gets the empty
            // string.
            re.Message = "当前渠道无需获取账单数据";
            return "";

        }
        #endregion
        #endregion

        #region 数据分析

        /// <summary>功能：  查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="TranType"></param>
        private XElement Query(string order_id, string TranType)
        {

            // Up to LMPollingTimes rounds are allowed, 45 by default. Each waiting round uses one
            // count and sleeps 10 s.
            int times = Convert.ToInt32(ConfigurationManager.AppSettings["LMPollingTimes"] ?? "45");


            // Stays null only if an exception occurs, and exceptions are rethrown, so callers
            // always get a parsed reply or an exception.
            XElement response = null;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                // TranCode MAPIPY5192 looks up a transaction by merchant order number and type
                // ("PAY" from both callers).
                var requestRoot = BasaParms("MAPIPY5192", ref xmlDoc);

                Dictionary<string, string> dic = new Dictionary<string, string>
                 {

                     { "TranType", TranType},
                     { "MerTranNo", order_id},
                     { "RequireFields", ""}
                };

                XmlElement tran = xmlDoc.CreateElement("Body");
                foreach (string k in dic.Keys)
                {
                    XmlElement node = xmlDoc.CreateElement(k);
                    node.InnerText = dic[k];
                    tran.AppendChild(node);
                    if (k == "RequireFields")
                    {
                        XmlElement node1 = xmlDoc.CreateElement("RequireField");

                        node1.InnerText = "ThirdParty";
                        node.AppendChild(node1);
                    }
                }
                requestRoot.AppendChild(tran);

                string s = xmlDoc.InnerXml;

                int plainlenth = System.Text.Encoding.GetEncoding("utf-8").GetBytes(s).Length + 12 + SignMerPtcId.Length;
                var pl = 8 - plainlenth.ToString().Length;
                var plainlenths = "";
                for (int i = 0; i < pl; i++)
                {
                    plainlenths += "0";
                }
                plainlenths += plainlenth.ToString();


                NoPay.Submit.Log("PRIRODORPay", order_id + "查询加密明文:" + plainlenths + "AttachedSign" + SignMerPtcId + s);



                // Signing happens once; every poll below reposts the same signed text, so ReqTime
                // in the Head keeps its first value.
                string signed = SocketTest.Send("127.0.0.1", Port, plainlenths + "AttachedSign" + SignMerPtcId + s);
                response = PRIRODORPayHttp(order_id, signed.Substring(8), 2);
                // A non-MAPIPY0000 code skips polling and returns this first reply, whose Head
                // carries the error.
                if (response.Element("Head").Element("RspCode").Value != "MAPIPY0000")
                {
                    times = -1;//当查询支付失败直接终止轮训
                }

                // When the first reply is accepted, at least one more call is made before the
                // state is checked. For example, two PROCESS replies followed by SUCCESS means 1 +
                // 3 calls and 20 s of sleep.
                while (times > 0)
                {
                    response = PRIRODORPayHttp(order_id, signed.Substring(8), 2);
                    // A reply without Body or TranState throws NullReferenceException; the catch
                    // logs it and rethrows it.
                    var tranState = response.Element("Body").Element("TranState").Value;

                    if (tranState == "PROCESS" || tranState == "INITIAL")
                    {
                        times--;
                        System.Threading.Thread.Sleep(10000);

                        continue;
                    }
                    // Any state other than PROCESS or INITIAL ends polling, so FAILURE returns at
                    // once. When the count runs out, the last pending reply is returned.
                    times = -1;
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("查询异常", "异常：" + ex.InnerException?.Message + ex.Message);
                throw ex;
            }



            return response;
        }

        /// <summary>功能：  查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="TranType"></param>
        private XElement QueryIN(string order_id, string TranType)
        {

            // One polling round: after the first accepted reply, one more call is made. If that
            // call still shows PROCESS or INITIAL, the method sleeps 10 s and returns that pending
            // reply.
            int times = 1;


            XElement response = null;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                var requestRoot = BasaParms("MAPIPY5192", ref xmlDoc);

                Dictionary<string, string> dic = new Dictionary<string, string>
                 {

                     { "TranType", TranType},
                     { "MerTranNo", order_id},
                     { "RequireFields", ""}
                };

                XmlElement tran = xmlDoc.CreateElement("Body");
                foreach (string k in dic.Keys)
                {
                    XmlElement node = xmlDoc.CreateElement(k);
                    node.InnerText = dic[k];
                    tran.AppendChild(node);
                    if (k == "RequireFields")
                    {
                        XmlElement node1 = xmlDoc.CreateElement("RequireField");

                        node1.InnerText = "ThirdParty";
                        node.AppendChild(node1);
                    }
                }
                requestRoot.AppendChild(tran);

                string s = xmlDoc.InnerXml;

                int plainlenth = System.Text.Encoding.GetEncoding("utf-8").GetBytes(s).Length + 12 + SignMerPtcId.Length;
                var pl = 8 - plainlenth.ToString().Length;
                var plainlenths = "";
                for (int i = 0; i < pl; i++)
                {
                    plainlenths += "0";
                }
                plainlenths += plainlenth.ToString();


                NoPay.Submit.Log("PRIRODORPay", order_id + "查询加密明文:" + plainlenths + "AttachedSign" + SignMerPtcId + s);



                string signed = SocketTest.Send("127.0.0.1", Port, plainlenths + "AttachedSign" + SignMerPtcId + s);
                // Same error handling as Query: a non-MAPIPY0000 code returns this reply without
                // polling.
                response = PRIRODORPayHttp(order_id, signed.Substring(8), 2);
                if (response.Element("Head").Element("RspCode").Value != "MAPIPY0000")
                {
                    times = -1;//当查询支付失败直接终止轮训
                }

                while (times > 0)
                {
                    response = PRIRODORPayHttp(order_id, signed.Substring(8), 2);
                    var tranState = response.Element("Body").Element("TranState").Value;

                    if (tranState == "PROCESS" || tranState == "INITIAL")
                    {
                        times--;
                        System.Threading.Thread.Sleep(10000);

                        continue;
                    }
                    times = -1;
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("查询异常", "异常：" + ex.InnerException?.Message + ex.Message);
                throw ex;
            }



            return response;
        }
        /// <summary>
        /// 获取Xml结构体模型
        /// </summary>
        /// <param name="TranCode"></param>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        private XmlNode BasaParms(string TranCode, ref XmlDocument xmlDoc)
        {

            XmlDeclaration xmldecl;
            // The declaration says UTF-8 and standalone "yes"; it becomes part of the signed text.
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xmlDoc.AppendChild(xmldecl);
            // xmlDoc must be empty: a second declaration or a second root element on the same
            // document makes XmlDocument throw, so each request starts from a new XmlDocument.
            XmlElement xmlElem = xmlDoc.CreateElement("", "Document", "");
            xmlDoc.AppendChild(xmlElem);

            XmlNode root = xmlDoc.SelectSingleNode("Document");
            XmlElement head = xmlDoc.CreateElement("Head");


            // ReqTime uses local time; the Version text is sent as a fixed value in every request.
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                 { "MerPtcId", MerPtcId},
                 { "ReqTime", DateTime.Now.ToString("yyyyMMddHHmmss")},
                 { "TranCode", TranCode},
                 { "Version", "1.1.20181206"}
            };
            foreach (string k in dic.Keys)
            {
                XmlElement node = xmlDoc.CreateElement(k);
                node.InnerText = dic[k];
                head.AppendChild(node);
            }

            root.AppendChild(head);

            return root;
        }

        /// <summary>
        /// Maps state codes to display text for error messages; unknown codes are returned as they
        /// are, and null gives null.
        /// </summary>
        private string TransStatusDs(string sta)
        {
            switch (sta)
            {
                case "SUCCESS":
                    return "交易成功";
                case "INITIAL":
                    return "订单创建";
                case "FAILURE":
                    return "交易失败";
                case "PROCESS":
                    return "交易处理中,请查询";
            }
            return sta;
        }

        /// <summary>
        /// Turns the bill's channel names into the payment type codes used in records ("001",
        /// "002", "005"); any other name, BOCOM included, gives "000".
        /// </summary>
        private string GetTypeForName(string type)
        {
            switch (type)
            {
                case "WECHAT":
                    return "001";
                case "ALIPAY":
                    return "002";
                case "UNIONPAY":
                    return "005";
                default:
                    return "000";
            }
        }

        /// <summary>
        /// Codes "40" and "000" return the fixed name at once, whatever isacronym is. The other
        /// known codes set payname, and isacronym then picks the format.
        /// </summary>
        private string GetPayType(string payType)
        {
            string payname = "";

            // An unlisted code leaves payname empty, so isacronym "0" gives only the prefix and
            // "1" gives an empty string.
            switch (payType)
            {
                case "40":
                case "000":
                    return "惠智付";
                case "002":
                case "40001":
                    payname = "支付宝";
                    break;
                case "001":
                case "40002":
                    payname = "微信";
                    break;
                case "005":
                case "045":
                case "40003":
                    payname = "银联";
                    break;
            }
            // Example: code "40002" with isacronym "0" returns the prefix followed by the name for
            // that code; with "2" it returns only the prefix.
            if (isacronym == "0")
            {
                return "惠智付" + payname;
            }
            else if (isacronym == "1")
            {
                return payname;
            }
            else if (isacronym == "2")
            {
                return "惠智付";
            }
            else
            {
                return isacronym;
            }

        }

        /// <summary>
        /// typ only changes the log label: 1 is payment, 2 is query, and any other value is refund.
        /// </summary>
        public XElement PRIRODORPayHttp(string order_id, string requestXml, int typ = 1)
        {
            try
            {
                // The signed text is URL-encoded as UTF-8 and sent as the single form field
                // RSASignData.
                string encodedRequest = Model.Utils.UrlEncode(requestXml, Encoding.GetEncoding("utf-8"));
                string postBody = ("RSASignData=" + encodedRequest);
                var url = URL;
                string bankReply = "";


                HttpWebRequest myReq = null;
                myReq = (HttpWebRequest)WebRequest.Create(url);
                // Timeout defaults to 20 s; a missing or non-numeric TimeOut setting makes
                // int.Parse throw, and that exception is swallowed so 20 stays.
                int TimeOut = 20;
                try
                {
                    TimeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch (Exception) { }

                myReq.Timeout = TimeOut * 1000;
                myReq.Method = "POST";
                myReq.ContentType = "application/x-www-form-urlencoded";
                byte[] postData = System.Text.Encoding.UTF8.GetBytes(postBody);
                // ContentLength is the UTF-8 byte count of the form body and is set before the
                // request stream is opened.
                myReq.ContentLength = postData.Length;
                Stream newStream = myReq.GetRequestStream();
                newStream.Write(postData, 0, postData.Length);
                newStream.Close();
                // The bank's reply is decoded as GB2312 and trimmed before it is framed for
                // verification.
                using (WebResponse res = myReq.GetResponse()) bankReply = new StreamReader(res.GetResponseStream(), Encoding.GetEncoding("GB2312")).ReadToEnd().Trim();
                // The length header here is the UTF-8 byte count of the reply plus 14 for
                // "AttachedVerify", as the signing frames do.
                int lenth = System.Text.Encoding.GetEncoding("utf-8").GetBytes(bankReply).Length + 14;
                var l = 8 - lenth.ToString().Length;
                string strLen = "";
                for (int i = 0; i < l; i++)
                {
                    strLen += "0";
                }
                strLen += lenth.ToString();
                // The verify frame is the 8-digit length, "AttachedVerify" and the bank reply.
                var rspStr = SocketTest.Send("127.0.0.1", Port, strLen + "AttachedVerify" + bankReply);
                NoPay.Submit.Log("PRIRODORPay", " " + (typ == 2 ? "查询" : (typ == 1 ? "支付" : "退款")) + "===" + order_id + "银行返回明文:" + rspStr);


                // The first 8 characters of the verify result are skipped and the rest must be
                // XML; anything else throws XmlException, which the general catch rethrows.
                return XElement.Parse(rspStr.Substring(8));
            }
            catch (System.Net.WebException)
            {
                // Any WebException, including a timeout from the bank's HTTP endpoint, is passed
                // on so the WebException handlers in Pay and Inquire see it.
                throw;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        #endregion
    }
}
