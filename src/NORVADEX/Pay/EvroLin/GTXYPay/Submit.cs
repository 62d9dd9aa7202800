/*
 * Wraps a payment gateway's HTTP JSON API for pay, query, refund, refund query and cancel, and
 * turns each reply into the caller's XML result. The constructor loads endpoint, identifiers and
 * RSA key from an encrypted config file, and every request method then builds a parameter
 * dictionary, signs it with Sign, POSTs it, logs both request and reply, and maps the reply code
 * to a success or failure document. Pay and Refund hand off to the polling query methods when the
 * gateway's answer is not final. Pay and Inquire share a Redis key per order that records the
 * order date for later queries.
 */
using Common;
using Newtonsoft.Json;
using RSAClass;
using Utility.StackExchangeRedis;
using NORVADEX.Pay.EvroLin.GTXYPay.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.GTXYPay
{
    /// <summary>
    /// 星驿支付sdk调用开始
    /// </summary>
    public class Submit
    {
        #region 参数
        /// <summary>
        /// 商户机构号
        /// </summary>
        private string agetId { get; set; }

        /// <summary>
        /// 进件账户编号
        /// </summary>
        private string custId { get; set; }

        /// <summary>
        /// 通讯地址
        /// </summary>
        private string url { get; set; }
        /// <summary>
        /// RSA商户公钥
        /// </summary>
        private static string RSAPubKey { get; set; } 

        /// <summary>
        /// Filled from the config's CodeRelation JSON array; the constructor uses it only to check
        /// that the current store code has an entry.
        /// </summary>
        private List<CodeRelation> CodeRelationList { get; set; }
        #endregion

        /// <summary>
        /// Reads settings from an encrypted file keyed to this machine's MAC address; if decryption
        /// yields null, every setting stays null and isacronym keeps its initializer value "1".
        /// </summary>
        public Submit(string recorgan, string filename)
        {
            XElement Customize = null;
            try
            {
                // The file can only be decrypted on the machine whose MAC address matches the one
                // used for encryption.
                Customize = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (Customize != null)
                {
                    // A missing or blank isacronym element becomes "0", so payment labels get the
                    // fixed prefix by default once a config is loaded.
                    isacronym = Customize.Element("isacronym") == null || string.IsNullOrEmpty(Customize.Element("isacronym").Value) ? "0" : Customize.Element("isacronym").Value.Trim();
                    url = Customize.Element("url")?.Value;
                    // RSAPubKey is static, so constructing another Submit replaces the key that
                    // Sign uses for every instance.
                    RSAPubKey = Customize.Element("RSAPubKey")?.Value;
                    agetId = Customize.Element("agetId")?.Value;
                    custId = Customize.Element("custId")?.Value;
                    // If CodeRelation is absent or empty, no store check is done and construction
                    // succeeds.
                    string CodeRelationStr = Customize.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(CodeRelationStr))
                    {
                        var data = JsonConvert.DeserializeObject<List<CodeRelation>>(CodeRelationStr);
                        CodeRelationList = data;
                        // The store code must match some entry's Code exactly; duplicates are
                        // allowed, and only the presence of a match is checked.
                        if (data.FirstOrDefault(x => x.Code == recorgan) == null)
                        {
                            throw new Exception($"前置机未找到当前门店 {recorgan} 的商户配置信息,请检查支付配置");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the missing-store exception just above and any JSON
                // parse error, is rethrown wrapped with one generic prefix, so callers see a
                // single exception type.
                throw new Exception($"加载配置出错,请检查{ex.Message + ex.InnerException?.Message}");
            }
        }
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="auth_type">付款方式</param>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">消费信息</param>
        /// <param name="money">金额</param>
        /// <param name="auth_code">付款码</param>
        /// <param name="rec_organ">交易归属机构</param>
        /// <param name="rec_device">交易归属机器号</param>
        /// <param name="rec_man">交易操作员</param>
        /// <param name="goods_info">商品信息</param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, Decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Starts as an empty success skeleton; branches below replace it with either a filled
            // success document or a HEAD-only failure document.
            XDocument xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement eparam = new XElement("RETURN_DATA");
            xmlresult.Root.Add(new XElement("BODY", eparam));
            var dataString = "";
            try
            {
                // Redis database 13 stores the date of the first payment attempt under
                // "{order_id}_GTXYPay", and it is written only if absent, so a retried payment
                // keeps its original date for Inquire's orderTime.
                if (string.IsNullOrWhiteSpace(new CsRedisHelper(13).StringGet($"{order_id}_GTXYPay")))
                {
                    new CsRedisHelper(13).StringSet($"{order_id}_GTXYPay", DateTime.Now.ToString("yyyyMMdd"));
                }
                // Keys must be unique because Dictionary.Add throws on duplicates; "sign" is added
                // last so the signature covers every other field but not itself.
                Dictionary<string, string> paramsObject = new Dictionary<string, string>();
                paramsObject.Add("agetId", agetId);
                paramsObject.Add("custId", custId);
                paramsObject.Add("orderNo", order_id);
                // money is sent as an integer string unchanged, e.g. 1250 becomes "1250"; no unit
                // conversion happens here.
                paramsObject.Add("txamt", money.ToString());
                paramsObject.Add("code", auth_code);
                paramsObject.Add("tradingIp", IPHelper.getIPAddr(null));
                paramsObject.Add("type", "P");
                paramsObject.Add("timeStamp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                paramsObject.Add("version", "1.0.0");
                // Sign must run after all other fields are in the dictionary, since the signature
                // depends on the full sorted key set.
                paramsObject.Add("sign", Sign(paramsObject));
                string json = JsonConvert.SerializeObject(paramsObject);
                NoPay.Submit.Log("GTXYPay", order_id + "======支付请求报文：" + json);
                // The dictionary is passed along with the JSON body; what HttpPost does with it is
                // up to that helper.
                dataString = HttpHelper.HttpPost(url + "/yyfsevr/order/scanByMerchant", JsonConvert.SerializeObject(paramsObject), paramsObject);
                NoPay.Submit.Log("GTXYPay", order_id + "======支付响应报文：" + dataString);
                // A reply that is not valid JSON throws here and ends in the generic catch as an
                // internal-error document containing the raw reply text.
                var response = JsonConvert.DeserializeObject<payResponse>(dataString);
                // Only the exact success code produces a success document; pay_nd and money are
                // taken from the gateway's reply, not from the request.
                if (response?.code == "000000")
                {
                    xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    eparam = new XElement("RETURN_DATA");
                    xmlresult.Root.Add(new XElement("BODY", eparam));
                    eparam.Add(new XElement("return_code", "SUCCESS"));//操作结果
                    eparam.Add(new XElement("return_msg", ""));//返回信息
                    eparam.Add(new XElement("order_id", order_id));//公司自定义单号
                    eparam.Add(new XElement("pay_detail", ""));//详细信息
                    eparam.Add(new XElement("pay_nd", response?.data?.orderNo));//平台订单号
                    eparam.Add(new XElement("money_type", "CNY"));//货币代码 人民币（CNY）
                    eparam.Add(new XElement("money", response?.data?.txamt));//交易金额
                    eparam.Add(new XElement("pay_info", "星驿_支付"));//支付信息
                    eparam.Add(new XElement("payment", GetPayType(auth_type)));//付款方式
                }
                else if (response?.code == "222222")//系统繁忙,请再次查询
                {
                    // A busy reply means the outcome is unknown, so control switches to Inquire
                    // with polling on, and its result is returned directly.
                    return Inquire(order_id, "", auth_type, "", true);
                }
                else
                {
                    // Response code and msg are concatenated into MESSAGE unescaped, so this
                    // document is built by parsing the joined string.
                    xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + response?.code + "；" + response?.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException webEx)
            {
                // A network failure may leave the charge in an unknown state, so it is logged and
                // resolved by polling Inquire rather than reported as a failure.
                NoPay.Submit.Log("GTXYPayRSA_Echase", order_id + "======客户端网络异常：" + webEx.Message + webEx.InnerException?.Message);
                new PayRecord.QueryRecord();
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape keeps characters such as < or & in exception text from
                // breaking XDocument.Parse.
                xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + dataString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmldoc = new XmlDocument();
            // Converts the LINQ-to-XML document to the XmlDocument type that callers receive by
            // round-tripping through its string form.
            xmldoc.LoadXml(xmlresult.ToString());
            return xmldoc;
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">交易单号</param>
        /// <param name="auth_type">付款方式</param>
        /// <param name="rec_organ">交易归属机构</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement eparam = new XElement("RETURN_DATA");
            xmlresult.Root.Add(new XElement("BODY", eparam));
            var dataString = "";
            try
            {
                // Without isFor, the loop runs exactly once, making Inquire a single query.
                int Fortime = 1;
                if (isFor)
                {
                    // LMPollingTimes sets the maximum number of attempts; when empty it is 45, and
                    // a non-numeric value throws FormatException, which the generic catch turns
                    // into an error document.
                    string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                    Fortime = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }
                // Reads the date that Pay stored; if none exists, for instance when Pay never ran
                // for this order, today's date in yyyyMMdd form is used.
                var orderTime = new CsRedisHelper(13).StringGet($"{order_id}_GTXYPay");
                if (string.IsNullOrWhiteSpace(orderTime))
                {
                    orderTime = DateTime.Now.ToString("yyyyMMdd");
                }
                // Each pass decrements the counter; success or a final failure sets it to -1 to
                // leave at once, while a busy reply sleeps and retries, e.g. with 45 attempts, all
                // busy, the method spends about 90 seconds sleeping plus request time.
                while (Fortime > 0)
                {
                    Fortime--;
                    Dictionary<string, string> paramsObject = new Dictionary<string, string>();
                    paramsObject.Add("agetId", agetId);
                    paramsObject.Add("custId", custId);
                    paramsObject.Add("orderNo", order_id);
                    paramsObject.Add("orderTime", orderTime);
                    paramsObject.Add("timeStamp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    paramsObject.Add("version", "1.0.0");
                    // A fresh timeStamp and signature are made on every attempt, since the
                    // dictionary is rebuilt each iteration.
                    paramsObject.Add("sign", Sign(paramsObject));
                    string json = JsonConvert.SerializeObject(paramsObject);
                    NoPay.Submit.Log("GTXYPay", order_id + "======查询请求报文：" + json);
                    dataString = HttpHelper.HttpPost(url + "/yyfsevr/order/orderQuery", JsonConvert.SerializeObject(paramsObject), paramsObject);
                    NoPay.Submit.Log("GTXYPay", order_id + "======查询响应报文：" + dataString);
                    var response = JsonConvert.DeserializeObject<queryResponse>(dataString);
                    // On success, pay_nd comes from torderNo and the payment label from the
                    // reply's payChannel, not from the caller's auth_type.
                    if (response?.code == "000000")
                    {
                        xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        eparam = new XElement("RETURN_DATA");
                        xmlresult.Root.Add(new XElement("BODY", eparam));
                        eparam.Add(new XElement("return_code", "SUCCESS"));//操作结果
                        eparam.Add(new XElement("return_msg", ""));//返回信息
                        eparam.Add(new XElement("order_id", order_id));//公司自定义单号
                        eparam.Add(new XElement("pay_detail", ""));//详细信息
                        eparam.Add(new XElement("pay_nd", response?.data?.torderNo));//平台订单号
                        eparam.Add(new XElement("money_type", "CNY"));//货币代码 人民币（CNY）
                        eparam.Add(new XElement("money", response?.data?.txamt));//交易金额
                        eparam.Add(new XElement("pay_info", "星驿_查询"));//支付信息
                        eparam.Add(new XElement("payment", GetPayType(response?.data?.payChannel)));//付款方式
                        Fortime = -1;
                    }
                    else if (response?.code == "222222")//系统繁忙,请再次查询
                    {
                        // The busy branch keeps overwriting xmlresult, so if every attempt is busy
                        // the last busy message is what gets returned.
                        xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.msg + "；" + response?.code + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        System.Threading.Thread.Sleep(2000);
                    }
                    else
                    {
                        // Any other code is treated as final and ends polling after one failure
                        // document.
                        xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.msg + "；" + response?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Fortime = -1;
                    }
                }
            }
            catch (WebException webEx)
            {
                // Unlike Pay, a network error here is reported directly, without retrying.
                xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(webEx.Message + webEx.InnerException?.Message + dataString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + dataString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xmlresult.ToString());
            return xmldoc;
        }
        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">交易单号</param>
        /// <param name="auth_type">付款方式</param>
        /// <param name="rec_organ">交易归属机构</param>
        /// <returns></returns>
        public XmlDocument RefundInquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement eparam = new XElement("RETURN_DATA");
            xmlresult.Root.Add(new XElement("BODY", eparam));
            var dataString = "";
            try
            {
                // Polling is always enabled in this method; the attempt count comes from the same
                // LMPollingTimes setting with the same default of 45.
                string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                int Fortime = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                // The counter decreases only in the status "5" branch; the other two branches set
                // it to -1, so the loop ends after a success, a final failure, or the full number
                // of status "5" replies.
                while (Fortime > 0)
                {
                    Dictionary<string, string> paramsObject = new Dictionary<string, string>();
                    paramsObject.Add("agetId", agetId);
                    paramsObject.Add("custId", custId);
                    // orderNo is the order_id argument; Refund passes its refund_id here, so
                    // refund queries are keyed by the refund number.
                    paramsObject.Add("orderNo", order_id);
                    paramsObject.Add("timeStamp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    paramsObject.Add("version", "1.0.0");
                    paramsObject.Add("sign", Sign(paramsObject));
                    string json = JsonConvert.SerializeObject(paramsObject);
                    NoPay.Submit.Log("GTXYPay", order_id + "======退款查询请求报文：" + json);
                    dataString = HttpHelper.HttpPost(url + "/yyfsevr/order/refundQuery", JsonConvert.SerializeObject(paramsObject), paramsObject);
                    NoPay.Submit.Log("GTXYPay", order_id + "======退款查询响应报文：" + dataString);
                    var response = JsonConvert.DeserializeObject<refundQueryResponse>(dataString);
                    // Success needs both the success code and status "4"; a success code with any
                    // other status than "4" or "5" falls to the final-failure branch.
                    if (response?.code == "000000" && response?.data?.orderStatus == "4")
                    {
                        xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        eparam = new XElement("RETURN_DATA");
                        xmlresult.Root.Add(new XElement("BODY", eparam));
                        eparam.Add(new XElement("return_code", "SUCCESS"));//操作结果
                        eparam.Add(new XElement("return_msg", ""));//返回信息
                        eparam.Add(new XElement("order_id", order_id));//公司自定义单号
                        eparam.Add(new XElement("pay_detail", ""));//详细信息
                        eparam.Add(new XElement("pay_nd", response?.data?.orderFlowNo));//平台订单号
                        eparam.Add(new XElement("money_type", "CNY"));//货币代码 人民币（CNY）
                        eparam.Add(new XElement("money", response?.data?.refundAmt));//交易金额
                        eparam.Add(new XElement("pay_info", "星驿_退款查询"));//支付信息
                        // An empty payment type falls to the default label, so the result's
                        // payment field is the generic label, formatted per isacronym.
                        eparam.Add(new XElement("payment", GetPayType("")));//付款方式
                        Fortime = -1;
                    }
                    else if (response?.code == "000000" && response?.data?.orderStatus == "5")
                    {
                        // Status "5" keeps polling: one attempt is consumed, then the thread waits
                        // 2 seconds before querying again.
                        Fortime--;
                        xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.msg + "；" + response?.code + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        System.Threading.Thread.Sleep(2000);
                    }
                    else
                    {
                        // Ends polling with the gateway's msg and code in the message.
                        xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.msg + "；" + response?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Fortime = -1;
                    }
                }
            }
            catch (WebException webEx)
            {
                xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(webEx.Message + webEx.InnerException?.Message + dataString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + dataString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xmlresult.ToString());
            return xmldoc;
        }
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">退款单号</param>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">交易单号</param>
        /// <param name="money">消费金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">支付方式</param>
        /// <param name="rec_organ">交易归属机构</param>
        /// <param name="rec_device">交易归属机器号</param>
        /// <param name="rec_man">交易操作员</param>
        /// <param name="reason">退款原因</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement eparam = new XElement("RETURN_DATA");
            xmlresult.Root.Add(new XElement("BODY", eparam));
            var dataString = "";
            try
            {
                // When RefundCache reports that this refund was already seen, no new refund is
                // sent; the method returns the refund query result instead.
                var repeat = RefundCache.GetRefundRedis(refund_id, order_id, pay_nd);
                if (repeat)
                {
                    return RefundInquire(refund_id, "", auth_type, "");
                }

                string type = "";
                // Maps the caller's payment codes to the gateway's tag values, e.g. "001" becomes
                // "2"; unlisted codes send an empty tag.
                switch (auth_type)
                {
                    case "001":
                        type = "2";
                        break;
                    case "002":
                        type = "1";
                        break;
                    case "015":
                        type = "12";
                        break;
                    case "045":
                    case "005":
                        type = "9";
                        break;
                    default:
                        break;
                }
                // Records the first-attempt date under the refund number in Redis database 13,
                // following the same write-if-absent pattern as Pay.
                if (string.IsNullOrWhiteSpace(new CsRedisHelper(13).StringGet($"{refund_id}_GTXYPay")))
                {
                    new CsRedisHelper(13).StringSet($"{refund_id}_GTXYPay", DateTime.Now.ToString("yyyyMMdd"));
                }

                Dictionary<string, string> paramsObject = new Dictionary<string, string>();
                paramsObject.Add("agetId", agetId);
                paramsObject.Add("custId", custId);
                // The refund number is sent as the new orderNo and the original order number as
                // oldTOrderNo.
                paramsObject.Add("orderNo", refund_id);
                paramsObject.Add("oldTOrderNo", order_id);
                paramsObject.Add("refundAmount", refund_fee.ToString());
                paramsObject.Add("tag", type);
                paramsObject.Add("timeStamp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                paramsObject.Add("version", "1.0.0");
                paramsObject.Add("sign", Sign(paramsObject));
                string json = JsonConvert.SerializeObject(paramsObject);
                NoPay.Submit.Log("GTXYPay", order_id + "======退款请求报文：" + json);
                dataString = HttpHelper.HttpPost(url + "/yyfsevr/order/refund", JsonConvert.SerializeObject(paramsObject), paramsObject);
                NoPay.Submit.Log("GTXYPay", order_id + "======退款响应报文：" + dataString);
                refundRelation refunds = JsonConvert.DeserializeObject<refundRelation>(dataString);
                // The initial skeleton is still in place on this path, so the success fields are
                // added straight into it without rebuilding.
                if (refunds?.code == "000000" && refunds?.data?.orderStatus == "4")
                {
                    eparam.Add(new XElement("return_code", "SUCCESS"));//操作结果
                    eparam.Add(new XElement("return_msg", ""));//返回信息
                    eparam.Add(new XElement("order_id", order_id));//公司自定义单号
                    eparam.Add(new XElement("pay_nd", refunds?.data?.orderFlowNo));//平台订单号
                    eparam.Add(new XElement("money_type", "CNY"));//货币代码 人民币（CNY）
                    // The returned amount is the requested refund_fee, not an amount read from the
                    // gateway's reply.
                    eparam.Add(new XElement("money", refund_fee));//交易金额
                    eparam.Add(new XElement("pay_info", "星驿_退款"));//支付信息
                    eparam.Add(new XElement("payment", GetPayType(auth_type)));//付款方式
                }
                else if (refunds?.code == "000000" && refunds?.data?.orderStatus == "5")
                {
                    // Status "5" means the refund is not final, so the result comes from polling
                    // RefundInquire for up to the configured number of attempts.
                    return RefundInquire(refund_id, "", auth_type, "");
                }
                else
                {
                    xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款交易</TITLE><MESSAGE>退款失败:" + refunds?.code + "；" + refunds?.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException webEx)
            {
                xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(webEx.Message + webEx.InnerException?.Message + dataString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + dataString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xmlresult.ToString());
            return xmldoc;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="rec_organ">交易归属机构</param>
        /// <param name="rec_device">交易归属机器号</param>
        /// <param name="rec_man">交易操作员</param>
        /// <param name="pay_nd">交易单号</param>
        /// <param name="money"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement eparam = new XElement("RETURN_DATA");
            xmlresult.Root.Add(new XElement("BODY", eparam));
            var dataString = "";
            try
            {
                Dictionary<string, string> paramsObject = new Dictionary<string, string>();
                paramsObject.Add("agetId", agetId);
                paramsObject.Add("custId", custId);
                // Cancel identifies the payment by the caller's order number only; pay_nd,
                // cancel_Id and money are not sent.
                paramsObject.Add("threeOrderNO", order_id);
                paramsObject.Add("timeStamp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                paramsObject.Add("version", "1.0.0");
                paramsObject.Add("sign", Sign(paramsObject));
                string json = JsonConvert.SerializeObject(paramsObject);
                NoPay.Submit.Log("GTXYPay", order_id + "======退款请求报文：" + json);
                dataString = HttpHelper.HttpPost(url + "/yyfsevr/order/closePay", JsonConvert.SerializeObject(paramsObject), paramsObject);
                NoPay.Submit.Log("GTXYPay", order_id + "======退款响应报文：" + dataString);
                cancelRelation cancel = JsonConvert.DeserializeObject<cancelRelation>(dataString);
                // Success requires closeFlag "1" in addition to the success code; anything else,
                // including a missing data object, produces a failure document.
                if (cancel?.code == "000000" && cancel?.data?.closeFlag == "1")
                {
                    eparam.Add(new XElement("return_code", "SUCCESS"));//操作结果
                    eparam.Add(new XElement("return_msg", ""));//返回信息
                    eparam.Add(new XElement("order_id", order_id));//公司自定义单号
                    eparam.Add(new XElement("pay_nd", ""));//平台订单号
                    eparam.Add(new XElement("money_type", "CNY"));//货币代码 人民币（CNY）
                    eparam.Add(new XElement("pay_info", "星驿_撤销"));//支付信息
                    eparam.Add(new XElement("payment", GetPayType("")));//付款方式
                }
                else
                {
                    xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销交易</TITLE><MESSAGE>撤销失败:" + cancel?.code + "；" + cancel?.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // With only a general catch, network errors end here as an internal-error
                // document, and no query follows.
                xmlresult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + dataString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xmlresult.ToString());
            return xmldoc;
        }
        /// <summary>
        /// Returns current UTC Unix time in whole seconds as a string.
        /// </summary>
        public string GetTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 on a double rounds to nearest with ties to even, so 2.5 seconds
            // gives "2" and 2.6 gives "3".
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }

        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            // Sorts keys by ordinal (byte-wise) comparison so the order does not depend on
            // culture, e.g. {"custId":"7","agetId":"5"} becomes "agetId=5&custId=7"; a null value
            // is written via JsonConvert as the text null.
            var pa = paramsMap.OrderBy(p => p.Key, StringComparer.Ordinal)
              .Select(p => p.Value != null ? p.Key + "=" + p.Value : p.Key + "=" + JsonConvert.SerializeObject(p.Value));
            return string.Join("&", pa);//拼成key=value&key=value格式
        }
        //数据SHA256摘要后RSA公钥加密
        public static string Sign(Dictionary<string, string> paramsMap)
        {
            // The signed text is the sorted key=value string of every field currently in the
            // dictionary.
            string signSrc = getParamSrc(paramsMap);

            // Encoding the text as UTF-8 before hashing makes non-ASCII values hash the same on
            // every machine.
            byte[] buffer = Encoding.UTF8.GetBytes(signSrc);
            //生成的对象是摘要算法对象，它不产生公钥和私钥；
            SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
            //调用用此对象的摘要函数，加密消息参数
            byte[] data = sha256.ComputeHash(buffer);
            //把摘要信息转换为十六进制并填充
            StringBuilder sub = new StringBuilder();
            // Each of the 32 digest bytes becomes two lowercase hex digits, giving a 64-character
            // string.
            for (int i = 0; i < data.Length; i++)
            {
                sub.Append(data[i].ToString("x2"));
            }

            // The hex digest, not the raw bytes, is passed to the RSA helper with the static
            // public key, and its output becomes the sign field.
            return RSAFromPkcs8.EncryptByRSABypublickey(RSAPubKey, sub.ToString());
        }

        /// <summary>
        /// Controls how GetPayType formats labels; the constructor overwrites it with "0" whenever
        /// the config element is missing or blank.
        /// </summary>
        private string isacronym { get; set; } = "1";

        /// <summary>
        /// 获取支付类型
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            string type = "";
            switch (payType)
            {
                case "001":
                case "2":
                    type = "微信"; break;
                case "002":
                case "1":
                    type = "支付宝"; break;
                case "045":
                case "9":
                    type = "银联"; break;
                case "11":
                    type = "刷卡"; break;
                case "12":
                case "15":
                    type = "数币"; break;
                default:
                    type = "其他"; break;
            }
            // "0" adds a fixed prefix, e.g. a WeChat code yields prefix plus channel label; "1"
            // returns the bare channel label.
            if (isacronym == "0")
            {
                return "星驿" + type;
            }
            else if (isacronym == "1")
            {
                return type;
            }
            else if (isacronym == "2")
            {
                // "2" ignores the channel and returns one fixed label for every payment.
                return $"星驿支付";
            }
            else
            {
                // Any other configured value is used as the label itself, so setting isacronym to
                // a custom text makes every payment show that text.
                return isacronym;
            }
        }
    }
}
