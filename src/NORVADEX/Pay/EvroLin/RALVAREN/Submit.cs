/*
 * Pays, queries and refunds orders for one payment channel and returns each result as an
 * XmlDocument with a WU_ROOT/HEAD/BODY layout. The constructor reads req_url, port and IsMode from
 * an encrypted settings file; when IsMode is "1" every public operation is handed to SubmitApi,
 * and otherwise messages go out through SocketClass. Each socket message is a sorted string
 * dictionary with a macdata entry appended, serialized to JSON and prefixed with its length as six
 * zero-padded digits, and each reply is parsed after skipping its first six characters. Pay caches
 * countno under the order id for three days, and Query reads it back from that cache, so a query
 * fails once that entry is gone. A respcode of "00" counts as success, while "NP" or "RB" makes
 * Query and RefundQuery poll again after two-second pauses.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.RALVAREN.Model;
using Utils;
using NORVADEX.Pay.EvroLin.WeixinPay;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.RALVAREN
{
    public class Submit
    {
        /// <summary>
        /// Set from rec_device in the constructor, not from the file; Query later overwrites it
        /// with the cached value for the order being queried.
        /// </summary>
        string countno { get; set; }//通讯设备号，农行分配
        string req_url { get; set; }//远程URL
        string prot { get; set; }//端口
        string isupload { get; set; }//是否上传捺印签购单
        string Filename { get; set; }
        /// <summary>
        /// Any value other than "1", including null when the element is absent, selects the socket
        /// path.
        /// </summary>
        string IsMode { get; set; }//是否HTTP传输
        public Submit(string filename,string rec_device)
        {
            Filename = filename;
            XElement xml_ele = null;
            try
            {
                xml_ele = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                // If DecryptFile returns null, no field is set and countno, req_url, prot and
                // IsMode all stay null without any error being raised.
                if (xml_ele != null)
                {
                    countno = rec_device;
                    // A missing element yields null through ?. instead of throwing.
                    req_url = xml_ele.Element("req_url")?.Value.Trim();
                    prot = xml_ele.Element("port")?.Value.Trim();
                    IsMode = xml_ele.Element("IsMode")?.Value.Trim();
                }
            }
            catch (System.Exception ex)
            {
                // Any load failure is rethrown as one exception that carries both the outer and
                // the inner message.
                throw new System.Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="discountableMoney"></param>
        /// <param name="authCode"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info"></param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string authCode, string rec_organ, string rec_device, string rec_man, string goods_info, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            // This is the success skeleton; each failure branch replaces xmldoc entirely, which
            // leaves importNode unused.
            XDocument xmldoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement importNode = new XElement("RETURN_DATA");
            xmldoc.Root.Add(new XElement("BODY", importNode));
            string payinfo = "";
            try
            {
                if (IsMode == "1")
                {
                    // The SubmitApi result is returned as it is, so this path neither caches
                    // countno nor builds the XML below.
                    return new SubmitApi(Filename, rec_device).Pay(auth_type, order_id, subject, money, discountableMoney, authCode, rec_organ, rec_device, rec_man, goods_info, ref pr);
                }
                var badic = new SortedDictionary<string, string>();
                string channelno = string.Empty;
                //1微信2支付宝4银联5数字人民币
                if (authCode.Length == 18 && "10,11,12,13,14,15,".IndexOf(authCode.Substring(0, 2) + ",") != -1)
                {
                    channelno = "1";
                }
                else if (authCode.Length > 15 && authCode.Length < 25 && "25,26,27,28,29,30,".IndexOf(authCode.Substring(0, 2) + ",") != -1)
                {
                    channelno = "2";
                }
                else if (authCode.Length == 19 && "62,63,64,".IndexOf(authCode.Substring(0, 2) + ",") != -1)
                {
                    channelno = "4";

                }
                else
                {
                    // Any code that matches no rule above, an empty string included, falls through
                    // to "5".
                    channelno = "5";
                }
                badic.Add("channelno", channelno);
                badic.Add("transtype", "1");
                badic.Add("countno", countno);
                badic.Add("terminal_serialno", order_id);
                // money is divided by 100, so 1234 becomes "12.34".
                badic.Add("amount", (Convert.ToDecimal(money) / 100).ToString());
                badic.Add("auth_code", authCode);
                ///字段拼接
                String signinfobig = Model.Tcp.GetsignSHA256WithRSA(badic, "");
                badic.Add("macdata", signinfobig);
                string gbkStr = JsonConvert.SerializeObject(badic);
                // Length prefix: a 237-character JSON string gives slen = 6 - 3 = 3, hence "000" +
                // "237" = "000237". The count is in characters, not GBK bytes, so the two differ
                // when the JSON holds non-ASCII text.
                var slen = (6 - gbkStr.Length.ToString().Length);
                var slenstr = "";
                for (int i = 0; i < slen; i++)
                {
                    slenstr += "0";
                }
                slenstr += gbkStr.Length.ToString();
                Byte[] bytes = Encoding.GetEncoding("GBK").GetBytes(slenstr + gbkStr);
                NoPay.Submit.Log("RALVAREN", "======" + order_id + "支付报文：" + slenstr + gbkStr);
                // Query depends on this entry: after three days it is gone and queries for this
                // order throw.
                Common.DataCache.SetCache(order_id, countno, TimeSpan.FromDays(3));
                string recData = new SocketClass(req_url, prot).SocketSend(slenstr + gbkStr);
                NoPay.Submit.Log("RALVAREN", "======" + order_id + "支付响应：" + recData);
                // Substring(6) drops the reply's length prefix; a reply shorter than six
                // characters or invalid JSON throws and lands in the catch below.
                RequestRoot rootdata = JsonConvert.DeserializeObject<RequestRoot>(recData.Substring(6));
                if (rootdata.respcode == "00")
                {
                    importNode.Add(new XElement("return_code", "SUCCESS"));
                    importNode.Add(new XElement("MESSAGE", ""));
                    importNode.Add(new XElement("order_id", order_id));
                    importNode.Add(new XElement("pay_nd", rootdata.orderid));
                    importNode.Add(new XElement("money_type", "CNY"));
                    // Convert.ToDecimal on a null string returns 0, so a reply without payamount
                    // reports 0.
                    importNode.Add(new XElement("money", Convert.ToDecimal(rootdata.payamount).ToString()));
                    importNode.Add(new XElement("pay_info", "农行_支付"));
                    importNode.Add(new XElement("payment", GetPayType(rootdata.channelno)));
                }
                else if (rootdata.respcode == "NP" || rootdata.respcode == "RB")
                {
                    // NP or RB leaves the outcome open, so the order is polled with isFor = true,
                    // up to LMPollingTimes attempts. Query builds its request from the order id
                    // and the cached countno.
                    var rootqdata = Query(order_id, rootdata.orderid, true);
                    if (rootqdata.respcode == "00")
                    {
                        importNode.Add(new XElement("return_code", "SUCCESS"));
                        importNode.Add(new XElement("MESSAGE", ""));
                        importNode.Add(new XElement("order_id", order_id));
                        importNode.Add(new XElement("pay_nd", rootqdata.orderid));
                        importNode.Add(new XElement("money_type", "CNY"));
                        importNode.Add(new XElement("money", Convert.ToDecimal(rootqdata.payamount).ToString()));
                        importNode.Add(new XElement("pay_info", "农行_支付"));
                        importNode.Add(new XElement("payment", GetPayType(rootqdata.channelno)));
                    }
                    else
                    {
                        // SecurityElement.Escape turns &, <, > and quotes in the remote text into
                        // entities, so the parse stays valid.
                        xmldoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + System.Security.SecurityElement.Escape(rootqdata.result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Log.Error2("MicroPay-RALVAREN", xmldoc.ToString() + payinfo);
                    }
                }
                else
                {
                    xmldoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + System.Security.SecurityElement.Escape(rootdata.result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-RALVAREN", xmldoc.ToString() + payinfo);
                }
            }
            catch (Exception ex)
            {
                // This catch covers socket errors, parse errors and the missing-cache exception
                // from Query, all reported under the same internal-error title.
                xmldoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + payinfo) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-RALVAREN", xmldoc.ToString());
            }
            // The XDocument is turned into text and loaded again because callers receive an
            // XmlDocument.
            XmlDocument docs = new XmlDocument();
            docs.LoadXml(xmldoc.ToString());
            return docs;
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument xmldoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement importNode = new XElement("RETURN_DATA");
            xmldoc.Root.Add(new XElement("BODY", importNode));
            string payinfo = "";
            try
            {
                if (IsMode == "1")
                {
                    // An empty device is passed because a query has no rec_device parameter.
                    return new SubmitApi(Filename, "").Inquire(order_id, pay_nd, auth_type, rec_organ);
                }
                // Without isFor this is a single attempt, and it throws when the order's countno
                // is no longer cached.
                RequestRoot rootdata = Query(order_id, pay_nd);
                if (rootdata.respcode == "00")
                {
                    importNode.Add(new XElement("return_code", "SUCCESS"));
                    importNode.Add(new XElement("MESSAGE", ""));
                    importNode.Add(new XElement("order_id", order_id));
                    importNode.Add(new XElement("pay_nd", rootdata.orderid));
                    importNode.Add(new XElement("money_type", "CNY"));
                    importNode.Add(new XElement("money", Convert.ToDecimal(rootdata.payamount).ToString()));
                    importNode.Add(new XElement("pay_info", "农行_查询"));
                    importNode.Add(new XElement("payment", GetPayType(rootdata.channelno)));
                }
                else
                {
                    // Unlike Pay, the failure message also carries the respcode.
                    xmldoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>远程返回：" + System.Security.SecurityElement.Escape(rootdata.result) + ",状态：" + rootdata.respcode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-RALVAREN", xmldoc.ToString() + payinfo);
                }
            }
            catch (Exception ex)
            {
                xmldoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + payinfo) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-RALVAREN", xmldoc.ToString());
            }
            XmlDocument docs = new XmlDocument();
            docs.LoadXml(xmldoc.ToString());
            return docs;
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
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument xmldoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement importNode = new XElement("RETURN_DATA");
            xmldoc.Root.Add(new XElement("BODY", importNode));
            string payinfo = "";
            XmlDocument docs = new XmlDocument();
            try
            {
                if (IsMode == "1")
                {
                    return new SubmitApi(Filename, rec_device).Refund(refund_id, order_id, pay_nd, money, refund_fee, auth_type, rec_organ, rec_device, rec_man, reason);
                }
                var badic = new SortedDictionary<string, string>() {
                    { "transtype","5"},
                    { "countno",countno },
                    { "terminal_serialno",refund_id }
                };
                // refund_fee is divided by 100, so 500 becomes 5 in the message.
                badic.Add("amount", (refund_fee / 100).ToString());
                // pay_nd is the orderid that Pay returned from the remote side, not the caller's
                // order id.
                badic.Add("orderid", pay_nd);
                String signinfobig = Model.Tcp.GetsignSHA256WithRSA(badic, "");
                badic.Add("macdata", signinfobig);
                string gbkStr = JsonConvert.SerializeObject(badic);
                var slen = (6 - gbkStr.Length.ToString().Length);
                var slenstr = "";
                for (int i = 0; i < slen; i++)
                {
                    slenstr += "0";
                }
                slenstr += gbkStr.Length.ToString();
                Byte[] bytes = Encoding.GetEncoding("GBK").GetBytes(slenstr + gbkStr);
                NoPay.Submit.Log("RALVAREN", "======" + order_id + "退款报文：" + slenstr + gbkStr);
                string recData = new SocketClass(req_url, prot).SocketSend(slenstr + gbkStr);
                string json = recData.Substring(6);
                NoPay.Submit.Log("RALVAREN", "======" + order_id + "退款响应：" + recData);
                // This reply is used only for the failure message text; success is decided by the
                // refund query that follows.
                RequestRoot rootdata = JsonConvert.DeserializeObject<RequestRoot>(json);
                // The refund query runs whatever respcode the refund reply had, and it always
                // polls. It uses the countno field as it stands, not the cache.
                RequestRoot rootqdata = RefundQuery(pay_nd, refund_id);
                if (rootqdata.respcode == "00")
                {
                    importNode.Add(new XElement("return_code", "SUCCESS"));
                    importNode.Add(new XElement("MESSAGE", ""));
                    importNode.Add(new XElement("order_id", order_id));
                    importNode.Add(new XElement("pay_nd", rootqdata.orderid));
                    importNode.Add(new XElement("money_type", "CNY"));
                    importNode.Add(new XElement("money", Convert.ToDecimal(rootqdata.payamount).ToString()));
                    // refund_money echoes refund_fee as passed in, before the division by 100.
                    importNode.Add(new XElement("refund_money", refund_fee));
                    importNode.Add(new XElement("pay_info", "农行_退款"));
                    importNode.Add(new XElement("payment", GetPayType(rootqdata.channelno)));
                }
                else
                {
                    xmldoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>远程返回：" + System.Security.SecurityElement.Escape(rootdata.result) + ",状态：" + rootqdata.respcode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-RALVAREN", xmldoc.ToString() + payinfo);
                }
            }
            catch (Exception ex)
            {
                xmldoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + payinfo) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-RALVAREN", xmldoc.ToString());
            }
            docs.LoadXml(xmldoc.ToString());
            return docs;
        }
        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="pay_nd"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument xmldoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement importNode = new XElement("RETURN_DATA");
            xmldoc.Root.Add(new XElement("BODY", importNode));
            XmlDocument docs = new XmlDocument();
            docs.LoadXml(xmldoc.ToString());
            return docs;
        }
        ///扫码查询方法
        private RequestRoot Query(string orderno, string origRespSsn, bool isFor = false)
        {
            // One attempt by default. With isFor, the count comes from LMPollingTimes (default
            // 45), so 45 attempts can sleep for up to 88 seconds. A non-numeric setting throws
            // here, before the try.
            int LMPollingTimes = 1;
            if (isFor == true)
            {
                string LMPollingTime = ConfigurationManager.AppSettings["LMPollingTimes"];
                LMPollingTimes = Convert.ToInt32(LMPollingTime != null ? LMPollingTime : "45");
            }
            RequestRoot rootdata = new RequestRoot();
            try
            {
                if (Common.DataCache.GetCache(orderno) != null)
                {
                    // This changes the instance's countno, so later calls on the same Submit,
                    // RefundQuery among them, also use the cached value.
                    countno = Common.DataCache.GetCache(orderno).ToString();
                }
                else
                {
                    throw new Exception("当前订单已过期,无法查询");
                }
                var badic = new SortedDictionary<string, string>() {
                    { "transtype","4"},
                    { "countno",countno },
                    { "terminal_serialno",orderno }
                };
                //添加签名
                String signinfobig = Model.Tcp.GetsignSHA256WithRSA(badic, "");
                badic.Add("macdata", signinfobig);
                string gbkStr = JsonConvert.SerializeObject(badic);
                var slen = (6 - gbkStr.Length.ToString().Length);
                var slenstr = "";
                for (int i = 0; i < slen; i++)
                {
                    slenstr += "0";
                }
                slenstr += gbkStr.Length.ToString();
                Byte[] bytes = Encoding.GetEncoding("GBK").GetBytes(slenstr + gbkStr);
                NoPay.Submit.Log("RALVAREN", "======" + orderno + "查询报文：" + slenstr + gbkStr);
                // NP or RB uses up one attempt and waits two seconds; any other code sets the
                // counter to -1 to leave at once. If every attempt returns NP or RB, the last of
                // those replies is returned.
                while (LMPollingTimes > 0)
                {
                    // Each attempt opens a new SocketClass and resends the same message unchanged.
                    string recData = new SocketClass(req_url, prot).SocketSend(slenstr + gbkStr);
                    string json = recData.Substring(6);
                    NoPay.Submit.Log("RALVAREN", "======" + orderno + "查询响应：" + recData);
                    rootdata = JsonConvert.DeserializeObject<RequestRoot>(json);
                    if (rootdata.respcode == "NP" || rootdata.respcode == "RB")
                    {
                        LMPollingTimes--;
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        LMPollingTimes = -1;
                    }
                }
                return rootdata;
            }
            catch (Exception ex)
            {
                // The exception goes back to the caller, whose own catch turns it into an error
                // document.
                throw ex;
            }
        }
        ///退款查询方法
        private RequestRoot RefundQuery(string orderno, string reforderno)
        {
            // RFDLMPollingTimes defaults to 45 attempts, and this method always polls, unlike
            // Query.
            string RFDLMPollingTime = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
            int RFDLMPollingTimes = Convert.ToInt32(RFDLMPollingTime != null ? RFDLMPollingTime : "45");
            RequestRoot rootdata = new RequestRoot();
            try
            {
                // transtype "6" carries the refund's serial number together with the original
                // orderid from the payment.
                var badic = new SortedDictionary<string, string>() {
                    { "transtype","6"},
                    { "countno",countno },
                    { "terminal_serialno",reforderno },
                    { "orderid",orderno}
                };
                //添加签名
                String signinfobig = Model.Tcp.GetsignSHA256WithRSA(badic, "");
                badic.Add("macdata", signinfobig);
                string gbkStr = JsonConvert.SerializeObject(badic);
                var slen = (6 - gbkStr.Length.ToString().Length);
                var slenstr = "";
                for (int i = 0; i < slen; i++)
                {
                    slenstr += "0";
                }
                slenstr += gbkStr.Length.ToString();
                Byte[] bytes = Encoding.GetEncoding("GBK").GetBytes(slenstr + gbkStr);
                NoPay.Submit.Log("RALVAREN", "======" + orderno + "退款查询报文：" + slenstr + gbkStr);
                // As in Query, NP and RB keep polling and any other code ends the loop; returns
                // the last reply.
                while (RFDLMPollingTimes > 0)
                {
                    string recData = new SocketClass(req_url, prot).SocketSend(slenstr + gbkStr);
                    string json = recData.Substring(6);
                    NoPay.Submit.Log("RALVAREN", "======" + orderno + "退款查询响应：" + recData);
                    rootdata = JsonConvert.DeserializeObject<RequestRoot>(json);
                    if (rootdata.respcode == "NP" || rootdata.respcode == "RB")
                    {
                        RFDLMPollingTimes--;
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        RFDLMPollingTimes = -1;
                    }
                }
                return rootdata;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Maps channel codes "1"–"5" to display labels; any other value, null included, falls to
        /// the default "未知".
        /// </summary>
        private string GetPayType(string payType)
        {
            //支付类型 =1微信2农支付=3QQ钱包 =4银联钱包=5数字
            string ret = "未知";
            switch (payType)
            {
                case "1":
                    return "农微信";
                case "2":
                    return "农支付宝";
                case "3":
                    return "QQ钱包";
                case "4":
                    return "银联钱包";
                case "5":
                    return "农数币";
                default:
                    return ret;
            }
        }
    }
}
