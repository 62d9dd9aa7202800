/*
 * Sends payment, refund and status-query requests to one remote payment gateway and turns each
 * reply into the WU_ROOT XML envelope that callers receive. The constructor decrypts a per-machine
 * settings file to get the endpoint, the signing key and the terminal counter for the given cash
 * register. Each request signs a short transaction string, wraps a key-sorted parameter map as
 * Base64 of a four-character prefix plus JSON, and posts it together with the common fields from
 * BseParms. Replies are unwrapped from their recvPackage element by reversing that encoding, using
 * GBK. Pay caches its terminal counter per order for one day so that Query can reuse it, and Query
 * re-posts every two seconds while the gateway reports a pending state ("NP" or "RB").
 */
using Newtonsoft.Json;
using PayBLL.RALVAREN.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.RALVAREN.Model;

namespace NORVADEX.Pay.EvroLin.RALVAREN
{
    public class SubmitApi
    {
        /// <summary>
        /// 终端标识
        /// </summary>
        private string countno { get; set; }
        /// <summary>
        /// 接口地址
        /// </summary>
        private string req_url { get; set; }
        /// <summary>
        /// 通讯端口
        /// </summary>
        private string prot { get; set; }
        /// <summary>
        /// 是否上传区分
        /// </summary>
        private string isupload { get; set; }

        /// <summary>
        /// 公钥
        /// </summary>
        private string publickey { get; set; }

        /// <summary>
        /// The decryption key comes from this machine's MAC address. If DecryptFile returns null,
        /// req_url, prot, publickey and countno all stay null and nothing is thrown here, so the
        /// problem only appears on the first request.
        /// </summary>
        public SubmitApi(string filename,string rec_device)
        {
            XElement element = null;
            try
            {
                element =Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (element!=null)
                {
                    // The ?. operator leaves a field null when its element is missing, instead of
                    // throwing here.
                    req_url = element.Element("req_url")?.Value.Trim();
                    prot = element.Element("port")?.Value.Trim();
                    publickey = element.Element("publickey")?.Value.Trim();
                    //根据收银机号得到终端计数器
                    if (!string.IsNullOrEmpty(rec_device))
                    {
                        var info = element.Element("CodeRelation")?.Value.Trim();
                        if (!string.IsNullOrEmpty(info))
                        {
                            // CodeRelation holds a JSON array, and the first entry whose Code
                            // equals rec_device wins. For example, with two entries for device
                            // "01" whose countno values are "A" and "B", countno becomes "A".
                            List<CodeRelation> list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeRelation>>(info);
                            var code = list.FirstOrDefault(x => x.Code == rec_device);
                            if (code == null)
                            {
                                // This throw is inside the try, so the catch below re-wraps it:
                                // the caller sees the load-error prefix followed by this message.
                                throw new Exception("前置机未找到当前收银机 " + rec_device + " 的终端配置信息,请检查支付配置");
                            }
                            countno = code.countno;
                        }
                    }
                }

           }
            catch (Exception ex)
            {
                // Every load failure, including malformed CodeRelation JSON or a failed
                // decryption, surfaces as a new exception whose text is the prefix, the original
                // message and any inner message.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);

            }

        }
        /// <summary>
        /// 基础通用参数
        /// </summary>
        /// <returns></returns>
        public SortedDictionary<string, string> BseParms()
        {
            // A SortedDictionary keeps the keys ordered, so these common fields and the
            // sendPackage added later are posted in key order, whatever the insertion order.
            SortedDictionary<string, string> Param = new SortedDictionary<string, string>();
            // reqDate and reqTime use 24-hour local time. For example, 14:05:09 gives reqTime
            // "140509".
            Param.Add("reqDate", DateTime.Now.ToString("yyyyMMdd"));
            Param.Add("reqTime",DateTime.Now.ToString("HHmmss"));
            // provCode, srcAreaCode and accessType are fixed and are sent unchanged with every
            // request.
            Param.Add("provCode", "21");
            Param.Add("srcAreaCode", "21");
            Param.Add("accessType", "application/x-www-form-urlencoded");

            return Param;
        }
        /// <summary>
        /// 付款
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="authCode"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info"></param>
        /// <returns></returns>
        public XmlDocument  Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string authCode, string rec_organ, string rec_device, string rec_man, string goods_info,ref PayRecord.PayRecord pr)
        {
           
            // This is the success envelope: an empty HEAD and a BODY whose RETURN_DATA is filled
            // only on success. Every failure path replaces doc as a whole, so RETURN_DATA is
            // dropped.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_DATA));
            string PayInfo = "";
            try
            {    
                //分
                string _money = string.Format("{0:F}", Convert.ToDecimal(money)/100 );
                // _money above divides the fen amount by 100 as a decimal and prints it with two
                // decimals: money 1234 gives "12.34", and money 5 gives "0.05". The sorted
                // dictionary makes the JSON keys appear in alphabetical order.
                SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
                dic.Add("paymode", "2");//2:农行扫码；3：农行二维码网银支付
                dic.Add("transtype", "1");//1：消费；3：退货；4：预授权；5：应答查询
                dic.Add("countno", countno);//终端计数器(N..21)//终端计数器:交易验证串：交易金额+交易参考号
                dic.Add("countseq", "0");//8位终端流水(N.8)
                dic.Add("terminal_serialno", order_id);//交易参考号:如果是支付宝、微信或银联钱包消费所产生的交易号，分为：交易金额+交易参考号,markey签名验签需要
                dic.Add("amount", _money); //订单金额 单位元(N..12) 1=¥1 1元=100分
                dic.Add("auth_code", authCode); //授权码
                // The signed string is the transtype digit, the amount string and the order id,
                // concatenated: "1" + "12.34" + "A100" gives "112.34A100". Because the same amount
                // string and serial are also sent in dic, changing how either is formatted means
                // changing it in both places.
                var macdata = Model.Tcp.GetsignSHA256WithRSA("1" + _money + order_id, publickey);
                dic.Add("macdata", macdata);
                var xieyi = BseParms();
                // The four-character "0004" header goes in front of the JSON before UTF-8 encoding
                // and Base64. The reply parsing strips the first four characters to match.
                var sendPackage= Convert.ToBase64String(Encoding.UTF8.GetBytes(("0004")+JsonConvert.SerializeObject(dic)));
                xieyi.Add("sendPackage", sendPackage);
                NoPay.Submit.Log("RALVAREN", "======" + order_id + "支付请求报文：" + JsonConvert.SerializeObject(dic));
                // The counter is cached before the post, so a later Query or Inquire for this
                // order can find it even if the post fails or the reply is pending. Order "A100"
                // uses the key "A100RALVAREN-xf".
                Common.DataCache.SetCache(order_id + "RALVAREN-xf", countno, TimeSpan.FromDays(1));
                var res = Model.Tcp.Post(req_url, xieyi);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(res);
                // If recvPackage is missing, null reaches FromBase64String, which throws. The
                // catch below then turns that into an internal-error envelope.
                byte[] b = Convert.FromBase64String(XElement.Parse(xmlDoc.InnerXml).Element("recvPackage")?.Value);
                // The reply bytes are decoded as GBK rather than UTF-8, and the four-character
                // header is dropped. A reply shorter than four characters makes Substring throw.
                string ret = Encoding.GetEncoding("GBK").GetString(b).Substring(4);
                NoPay.Submit.Log("RALVAREN", "======" + order_id + "支付响应报文：" + ret);
                ApiRoot serializeRet = JsonConvert.DeserializeObject<ApiRoot>(ret);
                // Only respcode "00" counts as paid. The reported money is the gateway's
                // payamount, not the fen amount passed in.
                if (serializeRet.respcode == "00")
                {
                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", ""));
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    RETURN_DATA.Add(new XElement("pay_nd", serializeRet.orderid));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    RETURN_DATA.Add(new XElement("money", Convert.ToDecimal(serializeRet.payamount).ToString()));
                    RETURN_DATA.Add(new XElement("pay_info", ("农行_支付" )));
                    RETURN_DATA.Add(new XElement("payment",GetPayType(serializeRet.channelno)));
                }
                else if (serializeRet.respcode== "NP" || serializeRet.respcode=="RB")
                {
                    // On a settled "00", the output takes orderid, payamount and channelno
                    // from the query reply.
                    var MicroQuery = Query(order_id, serializeRet.orderid, true);
                    // Query runs in polling mode, so this line can block for up to the configured
                    // number of attempts, two seconds apart. If every attempt is still pending,
                    // the last "NP" or "RB" reply lands in the else branch as a payment failure.
                    if (MicroQuery.respcode == "00")
                    {
                        RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_DATA.Add(new XElement("MESSAGE", ""));
                        RETURN_DATA.Add(new XElement("order_id", order_id));
                        RETURN_DATA.Add(new XElement("pay_nd", MicroQuery.orderid));
                        RETURN_DATA.Add(new XElement("money_type", "CNY"));
                        RETURN_DATA.Add(new XElement("money", Convert.ToDecimal(MicroQuery.payamount).ToString()));
                        RETURN_DATA.Add(new XElement("pay_info", ("农行_支付" )));
                        RETURN_DATA.Add(new XElement("payment", GetPayType(MicroQuery.channelno)));
                    }
                    else
                    {
                        // SecurityElement.Escape escapes XML-special characters in the remote
                        // text, so the interpolated string still parses. The resulting envelope
                        // carries the title in HEAD and an empty BODY.
                        doc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：{System.Security.SecurityElement.Escape(MicroQuery.result)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-RALVAREN", doc.ToString() + PayInfo);
                    }
                }
                else
                {
                    // Any respcode other than "00", "NP" or "RB" is a final failure, and no query
                    // is made.
                    doc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：{System.Security.SecurityElement.Escape(serializeRet.result)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-RALVAREN", doc.ToString() + PayInfo);
                }
            }
            catch (Exception ex)
            {
                // This catch covers signing, network, XML, Base64, JSON, cache and
                // polling-configuration errors alike. Escape keeps the exception text from
                // breaking the XML parse.
                doc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + PayInfo)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-RALVAREN", doc.ToString());

            }
            // The LINQ document is round-tripped through its string form because the method
            // returns an XmlDocument.
            XmlDocument xmlDoc1 = new XmlDocument();
            xmlDoc1.LoadXml(doc.ToString());
            return xmlDoc1;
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
            // Inquire builds the same envelope shapes as Pay, with "农行_查询" as the pay_info.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_DATA));
            string PayInfo = "";
            try
            {

                // With isFor false, Query posts once and never sleeps. pay_nd is passed as Query's
                // origRespSsn argument.
                var serializeRet =  Query(order_id, pay_nd, false);
                // A pending "NP" or "RB" reply is reported here as a failure, and the status is
                // appended to the message, for example "状态：NP".
                if (serializeRet.respcode == "00")
                {
                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", ""));
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    RETURN_DATA.Add(new XElement("pay_nd", serializeRet.orderid));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    RETURN_DATA.Add(new XElement("money", Convert.ToDecimal(serializeRet.payamount).ToString()));
                    RETURN_DATA.Add(new XElement("pay_info", ( "农行_查询" )));
                    RETURN_DATA.Add(new XElement("payment", GetPayType(serializeRet.channelno)));
                }
                else
                {
                    doc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>远程返回：{System.Security.SecurityElement.Escape(serializeRet.result)},状态：{serializeRet.respcode}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-RALVAREN", doc.ToString() + PayInfo);
                }
            }
            catch (Exception ex)
            {
                // Besides transport and parse errors, this catches Query's own exception when it
                // finds neither a cached counter nor a configured one.
                doc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + PayInfo)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-RALVAREN", doc.ToString());

            }
            // The same string round-trip as in Pay produces the returned XmlDocument.
            XmlDocument xmlDoc1 = new XmlDocument();
            xmlDoc1.LoadXml(doc.ToString());
            return xmlDoc1;
        }


        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="refund_fee"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_DATA));
            string PayInfo = "";
            XmlDocument xmlDoc1 = new XmlDocument();
            try
            {
                // refund_fee is a decimal fen amount, so the division keeps its fraction: 500
                // gives "5.00", and 1 gives "0.01".
                string _refund_fee = string.Format("{0:F}", refund_fee / 100);
                  
                SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
                dic.Add("paymode", "2");//2:农行扫码；3：农行二维码网银支付
                // transtype "3" makes this a refund. It also leads the signed string below.
                dic.Add("transtype", "3");//1：消费；3：退货；4：预授权；5：应答查询
                dic.Add("countno", countno);//终端计数器(N..21)//终端计数器:交易验证串：交易金额+交易参考号
                dic.Add("countseq", "0");//8位终端流水(N.8)
                // The refund gets its own serial, refund_id, and the paid order is referenced
                // through orig_terminal_serialno.
                dic.Add("terminal_serialno", refund_id);//消费流水
                dic.Add("orig_terminal_serialno", order_id);//交易参考号:如果是支付宝、微信或银联钱包消费所产生的交易号，分为：交易金额+交易参考号,markey签名验签需要
                dic.Add("amount", _refund_fee); //订单金额 元(N..12) 1=¥1 1元=100分
                // The signature covers "3", the amount and refund_id, not order_id: "3" + "5.00" +
                // "R7" gives "35.00R7".
                var macdata = Model.Tcp.GetsignSHA256WithRSA("3" + _refund_fee+refund_id, publickey);
                dic.Add("macdata", macdata);
                var xieyi = BseParms();
                var sendPackage = Convert.ToBase64String(Encoding.UTF8.GetBytes(("0004") + JsonConvert.SerializeObject(dic)));
                xieyi.Add("sendPackage", sendPackage);
                NoPay.Submit.Log("RALVAREN", "======" + order_id + "退款请求报文：" + JsonConvert.SerializeObject(dic));
                // Unlike Pay, Refund writes no cache entry and uses the counter set by the
                // constructor.
                var res = Model.Tcp.Post(req_url, xieyi);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(res);
                byte[] b = Convert.FromBase64String(XElement.Parse(xmlDoc.InnerXml).Element("recvPackage")?.Value);
                string ret = Encoding.GetEncoding("GBK").GetString(b).Substring(4);
                NoPay.Submit.Log("RALVAREN", "======" + order_id + "退款响应报文：" + ret);
                ApiRoot serializeRet = JsonConvert.DeserializeObject<ApiRoot>(ret);
                // There is no polling here, so "NP" and "RB" fall into the failure branch like any
                // other non-"00" code.
                if (serializeRet.respcode == "00")
                {
                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", ""));
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    RETURN_DATA.Add(new XElement("pay_nd", serializeRet.orderid));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    // money and refund_money both echo refund_fee as passed in, without dividing
                    // by 100: 500 is reported as "500".
                    RETURN_DATA.Add(new XElement("money", refund_fee.ToString()));
                    RETURN_DATA.Add(new XElement("refund_money", refund_fee));
                    RETURN_DATA.Add(new XElement("pay_info", ( "农行_退款")));
                    RETURN_DATA.Add(new XElement("payment", GetPayType(serializeRet.channelno)));
                }
                else
                {
                    doc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>远程返回：{System.Security.SecurityElement.Escape(serializeRet.result)},状态：{serializeRet.respcode}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-RALVAREN", doc.ToString() + PayInfo);
                }

            }
            catch (Exception ex)
            {
                doc = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + PayInfo)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-RALVAREN", doc.ToString());
            }
            // xmlDoc1 is created before the try, and it is loaded only here, from whichever doc
            // the branches left.
            xmlDoc1.LoadXml(doc.ToString());
            return xmlDoc1;
        }

        /// <summary>
        /// 撤消
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="cancel_Id"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_DATA));
            XmlDocument xmlDoc1 = new XmlDocument();
            xmlDoc1.LoadXml(doc.ToString());
            return xmlDoc1;
        }
        /// <summary>
        /// 查询 方法
        /// </summary>
        /// <param name="orderno">流水号</param>
        /// <param name="origRespSsn"></param>
        /// <param name="isFor">是否轮询</param>
        /// <returns></returns>
        private ApiRoot Query(string orderno,string origRespSsn, bool isFor = false)
        {
            // A single attempt is the default. Polling mode takes its count from configuration.
            var times = 1;
            if (isFor)
            {
                var PollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                // A missing LMPollingTimes setting gives 45 attempts. A non-numeric value makes
                // Convert.ToInt32 throw to the caller. A value of zero or less skips the loop, so
                // the method returns a fresh ApiRoot with no reply data.
                times = Convert.ToInt32(PollingTimes ?? "45");
            }

            ApiRoot serializeRet = new ApiRoot();
            try
            {

                // A cached counter from Pay takes priority and overwrites the instance's countno,
                // so later calls on this instance also use it.
                if (Common.DataCache.GetCache(orderno+ "RALVAREN-xf") != null)
                {
                    countno = Common.DataCache.GetCache(orderno + "RALVAREN-xf").ToString();
                }
                else if (string.IsNullOrEmpty(countno)) {
                    // With no cached counter and no configured one, the query cannot be signed, so
                    // it fails before anything is posted.
                    throw new Exception("无法找到当前订单,请确认顾客是否付款");
                }
                SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
                dic.Add("paymode", "2");//2:农行扫码；3：农行二维码网银支付
                dic.Add("transtype", "5");//1：消费；3：退货；4：预授权；5：应答查询
                dic.Add("countno", countno);//终端计数器(N..21)//终端计数器:交易验证串：交易金额+交易参考号
                dic.Add("countseq", "0");//8位终端流水(N.8)
                dic.Add("terminal_serialno", orderno);//消费流水
                // A query carries no amount: the signature uses the fixed "0.00", and no amount
                // key is added to dic.
                var macdata = Model.Tcp.GetsignSHA256WithRSA("5" + "0.00" +orderno, publickey);
                dic.Add("macdata", macdata);
                var xieyi = BseParms();
                var sendPackage = Convert.ToBase64String(Encoding.UTF8.GetBytes("0004" + JsonConvert.SerializeObject(dic)));
                xieyi.Add("sendPackage", sendPackage);
                NoPay.Submit.Log("RALVAREN", "======" + orderno + "查询报文：" + JsonConvert.SerializeObject(dic));
                // The package is built once and reposted unchanged on each attempt. A pending
                // reply decrements the counter and waits two seconds, so 45 allows at most 45
                // posts, about 90 seconds of waiting.
                while (times > 0)
                {
                    var res = Model.Tcp.Post(req_url, xieyi);
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(res);
                    byte[] b = Convert.FromBase64String(XElement.Parse(xmlDoc.InnerXml).Element("recvPackage")?.Value);
                    string ret = Encoding.GetEncoding("GBK").GetString(b).Substring(4);
                    NoPay.Submit.Log("RALVAREN", "======" + orderno + "查询响应报文：" + ret);
                    serializeRet = JsonConvert.DeserializeObject<ApiRoot>(ret);
                    // Any other code, including "00", ends the loop by setting times to -1. If
                    // every attempt is pending, the last pending reply is returned.
                    if (serializeRet.respcode == "NP"|| serializeRet.respcode == "RB")
                    {
                        times--;
                        Thread.Sleep(2000);
                    }
                    else
                        times = -1;
                }
                // The caller receives the last parsed reply, and exceptions propagate to the
                // caller's own catch.
                return serializeRet;
            }
            catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// 退款查询 方法
        /// </summary>
        /// <param name="orderno">流水号</param>
        /// <param name="reforderno">退款流水号</param>
        /// <returns></returns>
        private ApiRoot RefundQuery(string orderno, string reforderno)
        {
            // The attempt count comes from a separate RFDLMPollingTimes setting, which also
            // defaults to 45, and polling is always on here.
            var PollingTimes = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
            var times = Convert.ToInt32(PollingTimes ?? "45");
            ApiRoot serializeRet = new ApiRoot();
            try
            {
                // No cache lookup is made, so the counter is whatever countno the constructor or
                // an earlier Query left on this instance.
                SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
                dic.Add("paymode", "2");//2:农行扫码；3：农行二维码网银支付
                dic.Add("transtype", "5");//1：消费；3：退货；4：预授权；5：应答查询
                dic.Add("countno", countno);//终端计数器(N..21)//终端计数器:交易验证串：交易金额+交易参考号
                dic.Add("countseq", "0");//8位终端流水(N.8)
                dic.Add("terminal_serialno", orderno);//消费流水
                // The signature has the same shape as Query's: "5", "0.00" and the serial.
                var macdata = Model.Tcp.GetsignSHA256WithRSA("5" + "0.00" + orderno, publickey);
                dic.Add("macdata", macdata);

                var xieyi = BseParms();
                var sendPackage = Convert.ToBase64String(Encoding.UTF8.GetBytes("0004" + JsonConvert.SerializeObject(dic)));
                xieyi.Add("sendPackage", sendPackage);
                NoPay.Submit.Log("RALVAREN", "======" + orderno + "退款查询报文：" + JsonConvert.SerializeObject(dic));
                // The loop re-posts the same package until a non-pending code arrives or the
                // attempts run out, with two seconds between attempts.
                while (times > 0)
                {
                    var res = Model.Tcp.Post(req_url, xieyi);
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(res);
                    byte[] b = Convert.FromBase64String(XElement.Parse(xmlDoc.InnerXml).Element("recvPackage")?.Value);
                    string ret = Encoding.GetEncoding("GBK").GetString(b).Substring(4);
                    NoPay.Submit.Log("RALVAREN", "======" + orderno + "退款查询响应报文：" + ret);
                    serializeRet = JsonConvert.DeserializeObject<ApiRoot>(ret);
                    // Same pending test as in Query: 45 attempts give at most 45 posts.
                    if ((new[] { "NP", "RB" }).Contains(serializeRet.respcode))
                    {
                        times--;
                        Thread.Sleep(2000);
                    }
                    else
                        times = -1;
                }
                return serializeRet;
            }
            catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// 支付类型转换
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            // The gateway's channelno codes "1" to "5" map to wallet labels. Any other value,
            // including null, yields "未知".
            string type = "未知";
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
                 break;
            }
            return type;
        }

    }
}
