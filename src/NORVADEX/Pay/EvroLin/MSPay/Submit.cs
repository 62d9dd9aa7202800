/*
 * Wraps a bank scan-code payment gateway behind three XML-returning operations: Pay, Refund and
 * Inquire. The constructor decrypts a per-machine configuration file into the endpoint, the
 * merchant identifiers, the key material and the certificate path, and it rejects a hospital code
 * that has no merchant mapping; the three operations read these fields. Each operation builds a
 * JSON envelope whose businessContext is the signed JSON of a business body, posts it, decrypts
 * the reply's businessContext and branches on tradeStatus. Pay and Refund hand a pending "R"
 * status to Inquire, which polls until a final status or until its attempt count runs out; Pay
 * also does so on a WebException, and Refund does so when RefundCache.GetRefundRedis returns true.
 * Results and errors alike come back as a WU_ROOT document holding either a RETURN_DATA body or a
 * HEAD with TYPE, CODE, TITLE and MESSAGE.
 */
using Common;
using LitJson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.MSPay.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.MSPay
{
    /// <summary>
    /// 民生支付
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// 接口地址
        /// </summary>
        string url { get; set; } = "https://wxpay.cmbc.com.cn/mobilePlatform";
        /// <summary>
        /// 机构平台编号
        /// </summary>
        string platformId { get; set; }
        /// <summary>
        /// 商户编号
        /// </summary>
        string merchantNo { get; set; }
        /// <summary>
        /// 私钥
        /// </summary>
        string pszBase64CertEncryptContent { get; set; }
        /// <summary>
        /// 证书路径
        /// </summary>
        string pszPFXFilePath { get; set; }
        /// <summary>
        /// 授权码首字母
        /// </summary>
        string isacronym { get; set; } = "1";
        /// <summary>
        /// 证书密码
        /// </summary>
        string pszPFXPassword { get; set; }
        /// <summary>
        /// 对应关系集合
        /// </summary>
        List<CodeRelation> CodeRelationList { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="recorgan">医疗机构编码</param>
        /// <param name="filename">配置文件</param>
        public Submit(string recorgan, string filename)
        {
            // head stays null if decryption yields nothing, and then no field is overwritten: url
            // keeps its initializer, isacronym stays "1" and the other fields stay null.
            XElement head = null;
            try
            {
                // Decryption takes the file name and the value returned by
                // Common.GetSystemInfo.GetMacAddress(); the result is read as an XElement whose
                // child elements hold the settings.
                head = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (head != null)
                {
                    // A missing or empty isacronym element yields "0", which overrides the "1"
                    // initializer; otherwise the trimmed text is kept. GetPayType reads this value
                    // to choose the label format.
                    isacronym = head.Element("isacronym") == null || string.IsNullOrEmpty(head.Element("isacronym").Value) ? "0" : head.Element("isacronym").Value.Trim();
                    // ?.Value gives null for a missing element, so an absent url element replaces
                    // the default endpoint with null, and url + "/appserver/..." then yields just
                    // the path.
                    url = head.Element("url")?.Value;
                    platformId = head.Element("platformId")?.Value;
                    merchantNo = head.Element("merchantNo")?.Value;
                    pszBase64CertEncryptContent = head.Element("pszBase64CertEncryptContent")?.Value;
                    // Only a file name is expected in the element, and it is resolved under a cert
                    // folder in the application base directory. For example, base "C:\app\" and
                    // value "k.pfx" give "C:\app\cert\k.pfx". A missing element concatenates as
                    // empty, so the path then ends at the cert folder.
                    pszPFXFilePath = AppDomain.CurrentDomain.BaseDirectory + "cert\\" + head.Element("pszPFXFilePath")?.Value;
                    pszPFXPassword = head.Element("pszPFXPassword")?.Value;
                    // The CodeRelation element holds a JSON array of objects with Code and
                    // mer_ptc_id. A missing element or blank text skips the mapping check
                    // entirely, so any recorgan is then accepted.
                    var str = head.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(str))
                    {
                        var data = JsonConvert.DeserializeObject<List<CodeRelation>>(str);
                        CodeRelationList = data;
                        // The hospital code passed to the constructor must equal the Code of at
                        // least one entry, compared with exact, case-sensitive string equality.
                        if (data.FirstOrDefault(x => x.Code == recorgan) == null)
                        {
                            // This is thrown inside the try, so the catch below rewraps it and the
                            // caller sees the load-error prefix followed by this message.
                            throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure while loading, including decryption, JSON parsing and the store
                // check, surfaces as one Exception whose text joins the prefix, the original
                // message and any inner message. The original exception object is not attached as
                // InnerException.
                throw new Exception("加载配置出错,请检查" + e.Message + e.InnerException?.Message);
            }
        }
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="auth_type">支付类型</param>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">订单标题</param>
        /// <param name="money">金额（单位：分）</param>
        /// <param name="auth_code">条码</param>
        /// <param name="rec_organ">医院编码</param>
        /// <param name="rec_device">设备号</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="goods_info">商品信息</param>
        /// <param name="pr">支付记录参数</param>
        /// <returns>Pay_info节点返回支付参数</returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ,
                               string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            XDocument XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement dataNode = new XElement("RETURN_DATA");
            XmlDoc.Root.Add(new XElement("BODY", dataNode));
            string s = "";  // 返回值
            // auth_type maps to the gateway trade type. "001", "002" and "015" each get their own
            // value, and any other code, null included, keeps API_CMBCSCAN.
            string selectTradeType = "API_CMBCSCAN";
            switch (auth_type)
            {
                case "001": //微信
                    selectTradeType = "API_WXSCAN";        // 微信门店现付支付
                    break;
                case "002": // 支付宝
                    selectTradeType = "API_ZFBSCAN";
                    break;
                case "015": // 数字货币
                    selectTradeType = "DCNY_SCAN";
                    break;
            }
            try
            {
                // The outer envelope is sent as plain JSON, and the request content travels only
                // inside businessContext, which is added after signing. Refund and Inquire build
                // the same fixed fields.
                var dictionary = new Dictionary<string, string>();
                dictionary.Add("version", "");
                dictionary.Add("source", "PC-PC");
                dictionary.Add("merchantNum", "");
                dictionary.Add("merchantSeq", order_id);
                dictionary.Add("transDate", DateTime.Now.ToString("yyyyMMdd"));
                dictionary.Add("transTime", DateTime.Now.ToString("yyyyMMddHHmmssSSS"));
                dictionary.Add("transCode", "");
                dictionary.Add("securityType", "SM2");

                // This body is serialized and signed. order_id fills both merchantSeq and
                // mchSeqNo, which lets Inquire find this payment by passing order_id for both.
                // amount is the integer money in fen, so 12.50 yuan is sent as "1250". remark
                // carries auth_code passed through the ToBase64 extension.
                var businessBody = new Dictionary<string, string>
                {
                    { "platformId", platformId },
                    { "merchantNo", merchantNo },
                    { "selectTradeType", selectTradeType },  //支付类型
                    { "amount", money.ToString() },  // 总金额
                    { "orderInfo","[]" },
                    { "merchantSeq", order_id },  //商户订单号
                    { "mchSeqNo", order_id },  //平台商户订单号
                    { "transDate", DateTime.Now.ToString("yyyyMMdd") },
                    { "transTime", DateTime.Now.ToString("yyyyMMddHHmmssSSS") },
                    { "remark", auth_code.ToBase64() }
                };
                // Logs the unsigned body under the MSPay category, prefixed with order_id; the
                // logged text includes the encoded auth_code.
                NoPay.Submit.Log("MSPay", order_id + "======支付请求原始报文：" + JsonConvert.SerializeObject(businessBody));
                // 请求加签串
                string businessContext = RSAClass.RSAFromPkcs8.Sign(order_id, JsonConvert.SerializeObject(businessBody), pszBase64CertEncryptContent, pszPFXFilePath, pszPFXPassword);
                // A blank result from Sign is treated as a signing failure. It produces an error
                // header without posting anything, so no request reaches the gateway.
                if (string.IsNullOrWhiteSpace(businessContext))
                {
                    XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>签名加密失败！</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    // businessContext is added only after signing, so the signed text is the
                    // serialized business body alone and not the envelope.
                    dictionary.Add("businessContext", businessContext);
                    string payload = JsonConvert.SerializeObject(dictionary);

                    NoPay.Submit.Log("MSPay", order_id + "======支付请求报文：" + payload);
                    // A WebException from this post is caught below and turned into an Inquire
                    // poll, because the gateway may have taken the payment even though no reply
                    // arrived.
                    s = HttpHelper.HttpPost(url + "/appserver/lcbpPay.do", payload, null);
                    NoPay.Submit.Log("MSPay", order_id + "======支付响应报文：" + s);
                    // An empty reply string deserializes to null and falls into the
                    // blank-businessContext branch. Malformed JSON throws and reaches the general
                    // catch, whose message includes the raw reply s.
                    PayBLL.MSPay.Model.ResponseModel response = JsonConvert.DeserializeObject<PayBLL.MSPay.Model.ResponseModel>(s);
                    // Without businessContext there is no encrypted result to read, so the
                    // gateway's own message and transCode are reported as a payment failure.
                    if (string.IsNullOrWhiteSpace(response?.businessContext))
                    {
                        XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + response?.gateReturnMessage + "_" + response?.transCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    {
                        // Decrypts the reply with the same key content, certificate path and
                        // password used for Sign, giving a JSON string.
                        string returnSign = RSAClass.RSAFromPkcs8.DecryptData(order_id, response?.businessContext, pszBase64CertEncryptContent, pszPFXFilePath, pszPFXPassword);
                        NoPay.Submit.Log("MSPay", order_id + "======支付响应报文解密：" + returnSign);
                        // This is a two-stage parse. The decrypted text is an object whose body
                        // field is itself a JSON string, and that string is parsed again into the
                        // result carrying tradeStatus, bankTradeNo, amount and remark.
                        PayBLL.MSPay.Model.paymentResultSelectNew returnSignData = JsonConvert.DeserializeObject<PayBLL.MSPay.Model.paymentResultSelectNew>(JsonConvert.DeserializeObject<PayBLL.MSPay.Model.paymentResultSelectNewStr>(returnSign)?.body);

                        // "S" is the one status that yields a SUCCESS body. pay_nd carries the
                        // gateway's bankTradeNo, and money echoes the requested amount rather than
                        // an amount from the reply.
                        if (returnSignData?.tradeStatus == "S")
                        {
                            XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                            dataNode = new XElement("RETURN_DATA");
                            XmlDoc.Root.Add(new XElement("BODY", dataNode));
                            dataNode.Add(new XElement("return_code", "SUCCESS"));
                            dataNode.Add(new XElement("return_msg", ""));
                            dataNode.Add(new XElement("order_id", order_id));
                            dataNode.Add(new XElement("pay_detail", ""));
                            dataNode.Add(new XElement("pay_nd", returnSignData?.bankTradeNo));
                            dataNode.Add(new XElement("money_type", "CNY"));
                            dataNode.Add(new XElement("money", money.ToString()));
                            dataNode.Add(new XElement("pay_info", "民生_支付"));
                            // payment is the display label from GetPayType, whose format depends
                            // on the configured isacronym.
                            dataNode.Add(new XElement("payment", GetPayType(auth_type)));
                        }
                        else if (returnSignData?.tradeStatus == "R")
                        {
                            // "R" means the result is not final yet. Inquire is called with
                            // order_id as both order_id and pay_nd and with polling on, so this
                            // call can block for up to the configured number of attempts times two
                            // seconds.
                            return Inquire(order_id, order_id, auth_type, rec_organ, true);
                        }
                        else
                        {
                            XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + returnSignData?.remark + "_" + response?.gateReturnMessage + ";" + returnSignData?.tradeStatus + "_" + response?.transCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                // A network failure is logged under its own category and then resolved by polling,
                // since a request without a reply may still have been processed.
                NoPay.Submit.Log("MSPayRSA_Echase", order_id + "======客户端网络异常：" + e.Message + e.InnerException?.Message);
                var p = new QueryRecord();
                // rec_organ is passed empty here. Inquire does not read it, so this query is the
                // same as the one in the "R" branch.
                return Inquire(order_id, order_id, auth_type, "", true);
            }
            catch (Exception e)
            {

                // Exception text and raw response are escaped before they are placed into the XML.
                XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + s) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The result is built with LINQ to XML but returned as System.Xml, so it is serialized
            // to a string and reparsed into an XmlDocument.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(XmlDoc.ToString());
            return xml;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="auth_type">支付类型</param>
        /// <param name="order_id">订单号</param>
        /// <param name="rec_organ">医疗机构</param>
        /// <param name="rec_device">窗口</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="pay_nd">撤销订单号</param>
        /// <param name="cancel_Id">撤销订单号</param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement dataNode = new XElement("RETURN_DATA");
            XmlDoc.Root.Add(new XElement("BODY", dataNode));
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(XmlDoc.ToString());
            return xml;
        }
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="auth_type">支付类型</param>
        /// <param name="refund_id">退款订单号</param>
        /// <param name="order_id">HIS受理订单号</param>
        /// <param name="pay_nd">支付订单号</param>
        /// <param name="money">退款金额</param>
        /// <param name="refund_fee">总金额</param>
        /// <param name="rec_organ">医疗机构代码</param>
        /// <param name="rec_device">收费窗口</param>
        /// <param name="rec_man">收费员</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ,
            string rec_device, string rec_man, string reason)
        {
            XDocument XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement dataNode = new XElement("RETURN_DATA");
            XmlDoc.Root.Add(new XElement("BODY", dataNode));
            string s = "";
            try
            {
                // When RefundCache.GetRefundRedis returns true for these three identifiers, the
                // request becomes a polling query instead of a second refund. Inquire gets
                // refund_id as order_id and the original order_id as pay_nd, so its query sends
                // merchantSeq as the original order and mchSeqNo as the refund number, the same
                // pair as the body below.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    return Inquire(refund_id, order_id, auth_type, rec_organ, true);
                }
                var dictionary = new Dictionary<string, string>();
                dictionary.Add("version", "");
                dictionary.Add("source", "PC-PC");
                dictionary.Add("merchantNum", "");
                dictionary.Add("merchantSeq", order_id);
                dictionary.Add("transDate", DateTime.Now.ToString("yyyyMMdd"));
                dictionary.Add("transTime", DateTime.Now.ToString("yyyyMMddHHmmssSSS"));
                dictionary.Add("transCode", "");
                dictionary.Add("securityType", "SM2");

                // The refund is identified by the original order number in merchantSeq and a new
                // refund number in mchSeqNo. orderAmount takes refund_fee, while the success body
                // reports money, so money 500 with refund_fee 2000 sends "2000" and returns 500.
                var businessBody = new Dictionary<string, string>
                {
                    { "platformId", platformId },
                    { "merchantNo", merchantNo },
                    { "merchantSeq", order_id },  //原商户订单号
                    { "mchSeqNo", refund_id },  //平台商户订单号
                    { "orderAmount", refund_fee.ToString() }
                };
                NoPay.Submit.Log("MSPay", order_id + "======退款请求原始报文：" + JsonConvert.SerializeObject(businessBody));

                // Signed the same way as in Pay; the envelope's merchantSeq is also the original
                // order_id.
                string businessContext = RSAClass.RSAFromPkcs8.Sign(order_id, JsonConvert.SerializeObject(businessBody), pszBase64CertEncryptContent, pszPFXFilePath, pszPFXPassword);
                if (string.IsNullOrWhiteSpace(businessContext))
                {
                    XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>签名加密失败！</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    dictionary.Add("businessContext", businessContext);
                    string payload = JsonConvert.SerializeObject(dictionary);
                    NoPay.Submit.Log("MSPay", order_id + "======退款请求报文：" + payload);
                    // Refund posts to cancelTrans.do. Unlike Pay, a WebException here is reported
                    // as a network-error header and is not followed by a query.
                    s = HttpHelper.HttpPost(url + "/appserver/cancelTrans.do", payload, null);
                    NoPay.Submit.Log("MSPay", order_id + "======退款响应报文：" + s);
                    PayBLL.MSPay.Model.ResponseModel response = JsonConvert.DeserializeObject<PayBLL.MSPay.Model.ResponseModel>(s);
                    if (string.IsNullOrWhiteSpace(response?.businessContext))
                    {
                        XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + response?.gateReturnMessage + "_" + response?.transCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    {
                        string returnSign = RSAClass.RSAFromPkcs8.DecryptData(order_id, response?.businessContext, pszBase64CertEncryptContent, pszPFXFilePath, pszPFXPassword);
                        NoPay.Submit.Log("MSPay", order_id + "======退款响应报文解密：" + returnSign);
                        // The decryption and the two-stage parse follow Pay: the body string
                        // inside the decrypted JSON holds the result.
                        PayBLL.MSPay.Model.paymentResultSelectNew returnSignData = JsonConvert.DeserializeObject<PayBLL.MSPay.Model.paymentResultSelectNew>(JsonConvert.DeserializeObject<PayBLL.MSPay.Model.paymentResultSelectNewStr>(returnSign)?.body);

                        // On "S", pay_nd carries bankTradeNo from the refund reply and money
                        // echoes the money argument.
                        if (returnSignData?.tradeStatus == "S")
                        {
                            XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                            dataNode = new XElement("RETURN_DATA");
                            XmlDoc.Root.Add(new XElement("BODY", dataNode));
                            dataNode.Add(new XElement("return_code", "SUCCESS"));
                            dataNode.Add(new XElement("return_msg", ""));
                            dataNode.Add(new XElement("order_id", order_id));
                            dataNode.Add(new XElement("pay_detail", ""));
                            dataNode.Add(new XElement("pay_nd", returnSignData?.bankTradeNo));
                            dataNode.Add(new XElement("money_type", "CNY"));
                            dataNode.Add(new XElement("money", money.ToString()));
                            dataNode.Add(new XElement("pay_info", "民生_退款"));
                            dataNode.Add(new XElement("payment", GetPayType(auth_type)));
                        }
                        else if (returnSignData?.tradeStatus == "R")
                        {
                            // A pending refund is polled with the same identifiers as the cache
                            // path above: refund_id as order_id and the original order_id as
                            // pay_nd.
                            return Inquire(refund_id, order_id, auth_type, rec_organ, true);
                        }
                        else
                        {
                            XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + returnSignData?.remark + "_" + response?.gateReturnMessage + ";" + returnSignData?.tradeStatus + "_" + response?.transCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                // The exception text and any partial reply s are escaped with
                // SecurityElement.Escape, so characters such as < and & do not break
                // XDocument.Parse.
                XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + s) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                // Any other failure, including an exception thrown by the cache check, ends here
                // with the title 退款内部错误.
                XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + s) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(XmlDoc.ToString());
            return xml;
        }
        /// <summary>
        /// 支付查询
        /// 返回<REMOTEACCESS>标记的系统错误需要使用原订单方式重新调用
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">支付订单号</param>
        /// <param name="auth_type">支付类型</param>
        /// <param name="rec_organ">医院编号</param>
        /// <param name="isFor">是否需要睡眠轮询</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            // This initial document is returned unchanged only when the loop never runs, for
            // example when LMPollingTimes is "0" or negative and isFor is true.
            XDocument XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement dataNode = new XElement("RETURN_DATA");
            XmlDoc.Root.Add(new XElement("BODY", dataNode));
            string s = "";  // 返回值
            try
            {
                // Without polling, one query is sent. With isFor true, the count comes from the
                // LMPollingTimes app setting and defaults to 45 when absent or empty; a
                // non-numeric value makes Convert.ToInt32 throw into the general catch.
                int attemptsLeft = 1;
                if (isFor)
                {
                    string pollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                    attemptsLeft = Convert.ToInt32(string.IsNullOrEmpty(pollingTimes) ? "45" : pollingTimes);
                }
                // Only an "R" status decrements attemptsLeft and loops. With the default 45 and a
                // steady "R", 45 queries are sent with a two-second sleep after each, about 90
                // seconds of waiting, and the last "R" document is returned.
                while (attemptsLeft > 0)
                {
                    // The envelope and body are rebuilt and signed again on each attempt, so every
                    // query carries fresh transDate and transTime values.
                    var dictionary = new Dictionary<string, string>();
                    dictionary.Add("version", "");
                    dictionary.Add("source", "PC-PC");
                    dictionary.Add("merchantNum", "");
                    dictionary.Add("merchantSeq", order_id);
                    dictionary.Add("transDate", DateTime.Now.ToString("yyyyMMdd"));
                    dictionary.Add("transTime", DateTime.Now.ToString("yyyyMMddHHmmssSSS"));
                    dictionary.Add("transCode", "");
                    dictionary.Add("securityType", "SM2");

                    // merchantSeq names the original order: pay_nd when given, otherwise order_id.
                    // mchSeqNo is always order_id. From Pay both are the payment's order_id; from
                    // Refund they are the original order and the refund number.
                    var businessBody = new Dictionary<string, string>
                    {
                        { "platformId", platformId },
                        { "merchantNo", merchantNo },
                        { "merchantSeq", string.IsNullOrWhiteSpace(pay_nd) ? order_id : pay_nd },  //原商户订单号
                        { "mchSeqNo", order_id }  //平台商户订单号
                };

                    NoPay.Submit.Log("MSPay", order_id + "======查询请求原始报文：" + JsonConvert.SerializeObject(businessBody));

                    // A signing failure ends the query without posting and gives the same header
                    // as in Pay.
                    string businessContext = RSAClass.RSAFromPkcs8.Sign(order_id, JsonConvert.SerializeObject(businessBody), pszBase64CertEncryptContent, pszPFXFilePath, pszPFXPassword);
                    if (string.IsNullOrWhiteSpace(businessContext))
                    {
                        XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>签名加密失败！</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // Setting attemptsLeft to -1 alongside break marks the loop as finished on every
                        // terminal path.
                        attemptsLeft = -1;
                        break;
                    }
                    dictionary.Add("businessContext", businessContext);
                    string payload = JsonConvert.SerializeObject(dictionary);
                    NoPay.Submit.Log("MSPay", order_id + "======查询请求报文：" + payload);

                    // Queries go to paymentResultSelectNew.do. A WebException on any attempt
                    // aborts the remaining attempts and is reported by the catch below.
                    s = HttpHelper.HttpPost(url + "/appserver/paymentResultSelectNew.do", payload, null);
                    NoPay.Submit.Log("MSPay", order_id + "======查询响应报文：" + s);
                    PayBLL.MSPay.Model.ResponseModel response = JsonConvert.DeserializeObject<PayBLL.MSPay.Model.ResponseModel>(s);
                    // A reply without businessContext stops polling at once, even if attempts
                    // remain.
                    if (string.IsNullOrWhiteSpace(response?.businessContext))
                    {
                        XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + response?.gateReturnMessage + "_" + response?.transCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        attemptsLeft = -1;
                        break;
                    }

                    string returnSign = RSAClass.RSAFromPkcs8.DecryptData(order_id, response?.businessContext, pszBase64CertEncryptContent, pszPFXFilePath, pszPFXPassword);
                    NoPay.Submit.Log("MSPay", order_id + "======查询响应报文解密：" + returnSign);
                    // This is the same two-stage parse as in Pay and Refund: the body string
                    // inside the decrypted JSON holds the trade result.
                    PayBLL.MSPay.Model.paymentResultSelectNew returnSignData = JsonConvert.DeserializeObject<PayBLL.MSPay.Model.paymentResultSelectNew>(JsonConvert.DeserializeObject<PayBLL.MSPay.Model.paymentResultSelectNewStr>(returnSign)?.body);

                    // On "S", money comes from the gateway's amount and not from a caller argument
                    // as in Pay and Refund, and pay_info marks the result as coming from a query.
                    if (returnSignData?.tradeStatus == "S")
                    {
                        XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        dataNode = new XElement("RETURN_DATA");
                        XmlDoc.Root.Add(new XElement("BODY", dataNode));
                        dataNode.Add(new XElement("return_code", "SUCCESS"));
                        dataNode.Add(new XElement("return_msg", ""));
                        dataNode.Add(new XElement("order_id", order_id));
                        dataNode.Add(new XElement("pay_detail", ""));
                        dataNode.Add(new XElement("pay_nd", returnSignData?.bankTradeNo));
                        dataNode.Add(new XElement("money_type", "CNY"));
                        // amount is read without ?. here; the "S" comparison above can only be
                        // true when returnSignData is non-null.
                        dataNode.Add(new XElement("money", returnSignData.amount.ToString()));
                        dataNode.Add(new XElement("pay_info", "民生_查询"));
                        dataNode.Add(new XElement("payment", GetPayType(auth_type)));
                        attemptsLeft = -1;
                        break;
                    }
                    else if (returnSignData?.tradeStatus == "R")
                    {
                        // The count goes down only on "R". The document set here is what the
                        // caller gets if this proves to be the last attempt.
                        attemptsLeft--;
                        XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.gateReturnMessage + "_" + response?.transCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // A two-second pause before the next attempt; the calling thread stays
                        // blocked for the whole polling period.
                        System.Threading.Thread.Sleep(2000);
                    }
                    else
                    {
                        // Any status other than "S" or "R", a null result included, is final. It
                        // reports remark, the gateway message, the status and transCode together.
                        XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + returnSignData?.remark + "_" + response?.gateReturnMessage + ";" + returnSignData?.tradeStatus + "_" + response?.transCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        attemptsLeft = -1;
                        break;
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                // A network error ends polling at once. Its message includes s, which still holds
                // the previous attempt's reply (or is empty) when the failing post returned
                // nothing.
                XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + s) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                // Other failures, such as a bad LMPollingTimes value or a decryption or parse
                // error, produce the 查询内部错误 header.
                XmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + s) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(XmlDoc.ToString());
            return xml;
        }
        /// <summary>
        /// 时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            // Counts whole seconds since the Unix epoch in UTC. Convert.ToInt64 rounds the
            // fractional part to the nearest integer instead of truncating, so 10.6 elapsed
            // seconds give "11".
            long ts = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
            return ts.ToString();
        }
        /// <summary>
        /// Builds a query-style string: Posturl, a question mark, then key=value pairs joined by
        /// &amp;. Pairs with a null key or a null or empty value are left out, and nothing is
        /// URL-encoded. For example, Posturl "p" with b="2", a="1", c="" gives "p?a=1&amp;b=2", and
        /// no non-empty values give "p?".
        /// </summary>
        public static string getParamSrc(string Posturl, Dictionary<string, string> param)
        {
            var sortmap = new Dictionary<string, string>();
            // Pairs are ordered by key with the default string comparer, so the output does not
            // depend on insertion order.
            var paramsrc = param.OrderBy(s => s.Key);
            StringBuilder paramSrcBuilder = new StringBuilder(Posturl);
            paramSrcBuilder.Append("?");
            // firstOne turns true after the first pair is written, so & goes between pairs but
            // never before the first one.
            bool firstOne = false;
            foreach (KeyValuePair<string, string> iterator in paramsrc)
            {
                string k = iterator.Key;
                string v = iterator.Value;
                if (v != null && k != null && !v.Equals(""))
                {
                    if (firstOne)
                    {
                        paramSrcBuilder.Append("&");
                    }
                    else
                    {
                        firstOne = true;
                    }
                    paramSrcBuilder.Append(k).Append("=").Append(v);
                }
            }
            return paramSrcBuilder.ToString();
        }
        /// <summary>
        /// Maps auth_type to a display label: "001", "002" and "015" have their own labels, and any
        /// other code gets 其他. isacronym then picks the format: "0" adds a fixed bank prefix, "1"
        /// returns the label alone, and "2" returns a fixed bank name whatever the auth_type.
        /// </summary>
        private string GetPayType(string payType)
        {
            string s = "";
            switch (payType)
            {
                case "001":
                    s = "微信";
                    break;
                case "002":
                    s = "支付宝";
                    break;
                case "015":
                    s = "数字货币";
                    break;
                default:
                    s = "其他";
                    break;
            }
            if (isacronym == "0")
            {
                return "民生" + s;
            }
            else if (isacronym == "1")
            {
                return s;
            }
            else if (isacronym == "2")
            {
                return "民生银行";
            }
            // Any other isacronym value is returned as it is, so a configured "X" makes every
            // payment label read "X".
            return isacronym;
        }
    }
}
