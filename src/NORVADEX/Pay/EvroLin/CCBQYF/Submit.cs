/*
 * Talks to a remote payment service over signed JSON for one store: it takes scanned payments,
 * queries them, sends and queries refunds, and activates merchant terminals, turning each answer
 * into a WU_ROOT XML document for the caller. The constructor must run first, because it decrypts
 * a config file and fills the token, base URL and merchant and terminal values that every request
 * reads, picking the store's entry from a CodeRelation list when one is configured. Each request
 * puts its fields into a map, signs them through getParamSrc and Sign with the token appended,
 * posts the JSON to url plus an endpoint name, and logs request and response, with the token
 * masked in the request. Pay and Refund hand undecided outcomes to Inquire and RefundInquire,
 * which poll every two seconds up to a configured count. Success answers carry BODY/RETURN_DATA
 * with return_code SUCCESS, while failures carry an empty BODY and a HEAD with TITLE and MESSAGE.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NORVADEX.Pay.EvroLin.CCBQYF.Model;
using System.Xml;
using NORVADEX.Pay.EvroLin.PayRecord;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Configuration;

namespace NORVADEX.Pay.EvroLin.CCBQYF
{
    /// <summary>
    /// Holds one store's settings for the life of the instance; after construction no method
    /// assigns these fields, so one instance serves one store code.
    /// </summary>
    public class Submit
    {
        //商户Token
        private string CompanyToken { get; set; }
        //商户号
        private string MchtNo { get; set; }
        //终端号
        private string TermNo { get; set; }
        //授权码
        private string AuthCode { get; set; }
        //请求URL地址
        private string url { get; set; }

        private string longitude { get; set; }

        private string latitude { get; set; }

        private string address { get; set; }

        /// <summary>
        /// Every entry parsed from the CodeRelation JSON, kept so MispayActive can activate each
        /// one; it stays null when the CodeRelation element is missing or empty.
        /// </summary>
        private List<CodeRelation> CodeRelationList { get; set; }

        //isacronym 0 为1 用建设银行***  1：原渠道名称（支付机构名称+扫码方式）   2 建设银行支付
        private string isacronym { get; set; } = "1";
        #region 构造函数 
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="recorgan">门店编码</param>
        /// <param name="filename">-内置-key配置文件地址名称格式为*_encrypt.wus</param>
        public Submit(string recorgan, string filename)
        {
            // Stays null if DecryptFile returns null, in which case every setting below is left
            // unset and isacronym keeps its default of "1".
            XElement page = null;
            try
            {
                // The decryption key passed here is the value GetMacAddress returns on this
                // machine.
                page = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());

                if (page != null)
                {
                    // A missing or empty isacronym element selects "0", not the property's default
                    // "1"; any other value is trimmed and later decides how GetPayType labels
                    // payments.
                    isacronym = page.Element("isacronym") == null || string.IsNullOrEmpty(page.Element("isacronym").Value) ? "0" : page.Element("isacronym").Value.Trim();
                    // These top-level values are used when no CodeRelation list is configured; a
                    // missing element leaves its field null, and requests then carry a null value
                    // for it.
                    CompanyToken = page.Element("CompanyToken")?.Value;
                    url = page.Element("url")?.Value;
                    MchtNo = page.Element("MchtNo")?.Value;
                    TermNo = page.Element("TermNo")?.Value;
                    AuthCode = page.Element("AuthCode")?.Value;
                    longitude = page.Element("longitude")?.Value;
                    latitude = page.Element("latitude")?.Value;
                    address = page.Element("address")?.Value;
                    // The CodeRelation element holds a JSON array of per-store entries; a missing
                    // element gives null here, which skips the store lookup.
                    var ls = page.Element("CodeRelation")?.Value.Trim();

                    if (!string.IsNullOrEmpty(ls))
                    {
                        var g = JsonConvert.DeserializeObject<List<CodeRelation>>(ls);
                        CodeRelationList = g;
                        // Picks the first entry whose Code equals the store code exactly,
                        // case-sensitive; any later entry with the same Code is ignored.
                        var code = g.FirstOrDefault(x => x.Code == recorgan);
                        if (code == null)
                        {
                            // A configured list without this store fails construction rather than
                            // falling back to the top-level values; the catch below rewraps this
                            // message.
                            throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }
                        // The store's entry overrides the top-level merchant, terminal, auth code
                        // and location values, while CompanyToken and url stay shared by all
                        // stores.
                        MchtNo = code.MchtNo;
                        TermNo = code.TermNo;
                        AuthCode = code.AuthCode;
                        longitude = code.longitude;
                        latitude = code.latitude;
                        address = code.address;



                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure while loading, including the missing-store one above and JSON
                // parse errors, surfaces as a plain Exception whose message joins the caught
                // message and its inner message; the caught exception itself is not attached as
                // InnerException.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }

        }
        #endregion

        #region 支付
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>  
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
        public System.Xml.XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney,
            string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Success documents have an empty HEAD and BODY/RETURN_DATA; callers tell them apart
            // from failures, which put TYPE, CODE, TITLE and MESSAGE in HEAD and leave BODY empty.
            XDocument responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement element = new XElement("RETURN_DATA");
            responseDoc.Root.Add(new XElement("BODY", element));
            // Declared outside the try so the generic catch can append the raw response to its
            // message.
            string result = "";
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                Dictionary<string, object> Params = new Dictionary<string, object>();
                Params.Add("companyToken", CompanyToken);
                Dictionary<string, string> dataMap = new Dictionary<string, string>();
                dataMap.Add("mchtNo", MchtNo);//商户号
                dataMap.Add("termNo", TermNo);//终端号
                // The service takes yuan while money arrives in cents, so 1234 becomes 12.34.
                dataMap.Add("amt", (Convert.ToDecimal(money) / 100).ToString());//总金额
                dataMap.Add("orderNo", order_id);//订单号
                dataMap.Add("authCode", auth_code);//授权码  

                // Whole Unix seconds from GetTimeStamp, so each request signs a fresh value.
                dataMap.Add("timeStamp", GetTimeStamp());//时间戳
                Params.Add("data", dataMap);
                // The signed string is the data fields sorted by key and joined with &, with
                // companyToken appended last and not sorted in:
                // amt=..&authCode=..&mchtNo=..&orderNo=..&termNo=..&timeStamp=..&companyToken=...
                // The token itself travels at the top level of the JSON, not inside data.
                string paramSrc = getParamSrc(dataMap) + "&companyToken=" + CompanyToken;
                // Sign gets an empty key, so the digest covers only paramSrc; its lowercase hex is
                // uppercased here.
                Params.Add("sign", Sign(paramSrc, "", "UTF-8").ToUpper());//签名
                string submitJson = JsonConvert.SerializeObject(Params);
                // The token is masked before logging; the response on the following log line is
                // written as received.
                NoPay.Submit.Log("CCBQYF", string.Format("{0}======支付请求报文：{1}", order_id, MaskToken(submitJson)));

                // url is joined directly to the endpoint name, so the configured url must already
                // end with whatever separator the service path needs.
                result = HttpHelper.HttpPost(url + "ccbMispay", submitJson, Params);

                NoPay.Submit.Log("CCBQYF", string.Format("{0}======支付响应报文：{1}", order_id, result));
                ccbMispayResponse ret = JsonConvert.DeserializeObject<ccbMispayResponse>(result);
                // Read before branching so both the success body and the follow-up query can use
                // it; it is null when the response did not parse to an object.
                string traceNo = ret?.traceNo;
                // retCode "01" is a definite rejection and is reported with the service's error
                // code and message.
                if (ret?.retCode == "01")
                {
                    responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + ret?.retErrCode + "；" + ret?.retMsg+ "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }
                else if (ret?.retCode == "00")
                {
                    // retCode "00" means paid; a fresh document of the same shape is built, money
                    // is echoed in cents as passed in, and payment is the label GetPayType derives
                    // from the transfer type.
                    responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                    element = new XElement("RETURN_DATA");
                    responseDoc.Root.Add(new XElement("BODY", element));
                    element.Add(new XElement("return_code", "SUCCESS"));
                    element.Add(new XElement("return_msg", ""));
                    element.Add(new XElement("order_id", order_id));
                    element.Add(new XElement("pay_nd", traceNo));
                    element.Add(new XElement("money_type", "CNY"));
                    element.Add(new XElement("money", money));
                    element.Add(new XElement("pay_info", "微智付_支付"));
                    element.Add(new XElement("payment", GetPayType(ret?.data?.transData?.transType)));
                }
                else
                {
                    // Any other retCode, or a response that parsed to null, leaves the outcome
                    // open, so the order is polled with isFor true; Inquire's document is returned
                    // directly and skips the conversion at the end.
                    return Inquire(order_id, traceNo, auth_type, "", true);
                }
            }
            catch (System.Net.WebException wex)
            {
                // A network error here is not reported as a failure; the final state is settled by
                // polling Inquire.
                NoPay.Submit.Log("CCBQYFPayRSA_Echase", string.Format("{0}======客户端网络异常：{1}{2}", order_id, wex.Message, wex.InnerException?.Message));
                QueryRecord qr = new QueryRecord();
                // Inquire looks the order up by order number alone, so the empty trace number
                // passed here does not change the query.
                return Inquire(order_id, "", auth_type, "", true);//网络异常时发起主动查询获取最终交易状态
            }
            catch (Exception e)
            {
                // Escape keeps <, & and quotes in the exception text or raw response from breaking
                // the XML parse inside this catch.
                responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The XDocument is serialized and reloaded because the method returns the older
            // XmlDocument type.
            xmlDoc.LoadXml(responseDoc.ToString());
            return xmlDoc;
        }

        #endregion

        #region 查询
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public System.Xml.XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            // Asks the service for an order's state by order number; pay_nd, auth_type and
            // rec_organ are not sent. With isFor false it makes one attempt, and with isFor true
            // it polls, so a caller such as Pay can block for the whole polling window.
            XDocument responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement element = new XElement("RETURN_DATA");
            responseDoc.Root.Add(new XElement("BODY", element));
            string result = "";
            try
            {
                // One attempt unless isFor is set; then the count is LMPollingTimes from app
                // settings, or 45 when unset. A non-numeric setting throws in Convert.ToInt32 and
                // ends in the generic catch. With 45, the loop can make 45 requests and sleep
                // about 90 seconds.
                int Polling = 1;
                if (isFor)
                {
                    var pollingSetting = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                    Polling = Convert.ToInt32(string.IsNullOrEmpty(pollingSetting) ? "45" : pollingSetting);
                }
                // Polling is set to -1 to stop on a final answer and counts down only on open
                // answers.
                while (Polling > 0)
                {
                    Dictionary<string, object> Params = new Dictionary<string, object>();
                    Params.Add("companyToken", CompanyToken);
                    Dictionary<string, string> dataMap = new Dictionary<string, string>();
                    dataMap.Add("mchtNo", MchtNo);//商户号
                    dataMap.Add("termNo", TermNo);//终端号
                    dataMap.Add("orderNo", order_id);//订单号 
                    dataMap.Add("timeStamp", GetTimeStamp());//时间戳
                    Params.Add("data", dataMap);
                    string paramSrc = getParamSrc(dataMap) + "&companyToken=" + CompanyToken;
                    Params.Add("sign", Sign(paramSrc, "", "UTF-8").ToUpper());//签名
                    string queryJson = JsonConvert.SerializeObject(Params);
                    NoPay.Submit.Log("CCBQYF", string.Format("{0}======查询请求报文：{1}", order_id, MaskToken(queryJson)));

                    result = HttpHelper.HttpPost(url + "ccbMispayQuery", queryJson, Params);

                    NoPay.Submit.Log("CCBQYF", string.Format("{0}======查询响应报文：{1}", order_id, result));
                    ccbMispayQueryResponse ret = JsonConvert.DeserializeObject<ccbMispayQueryResponse>(result);
                    // Final failure: either the call itself was refused (retCode 01), or it
                    // succeeded but the trade's statusCode is 01.
                    if (ret?.retCode == "01" || (ret?.retCode == "00" && ret?.data?.transData?.statusCode == "01"))
                    {
                        responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + ret?.data?.transData?.statusCode + "；" + ret?.retMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Polling = -1;
                    }
                    else
                    {
                        if (ret?.retCode == "00")
                        {
                            // statusCode 00 on a successful call is the only state treated as
                            // paid.
                            if (ret?.data?.transData?.statusCode == "00")
                            {
                                string transType = ret?.data?.transData?.transType;
                                responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                                element = new XElement("RETURN_DATA");
                                responseDoc.Root.Add(new XElement("BODY", element));

                                element.Add(new XElement("return_code", "SUCCESS"));
                                element.Add(new XElement("return_msg", ""));
                                element.Add(new XElement("order_id", order_id));
                                element.Add(new XElement("pay_nd", ret?.traceNo));
                                element.Add(new XElement("money_type", "CNY"));
                                // The service's amt is in yuan; it is turned back into cents, as
                                // Pay returns.
                                element.Add(new XElement("money", (Convert.ToDecimal(ret?.data?.transData?.amt) * 100).ToString("0")));
                                element.Add(new XElement("pay_info", "建行轻易付_查询"));
                                element.Add(new XElement("payment", GetPayType(transType)));
                                // -1 ends the loop, and continue skips the countdown and failure
                                // document below, so this success document is what returns.
                                Polling = -1;
                                continue;
                            }
                        }
                        // Reached on any other answer, including a null response or a statusCode
                        // other than 00 and 01. The failure document written next is replaced on
                        // the next attempt and is what returns if attempts run out.
                        Polling--;
                        responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + ret?.retMsg + ";" + ret?.retErrCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // The 2-second pause also runs after the last attempt, before the loop
                        // exits.
                        System.Threading.Thread.Sleep(2000);
                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                // A network error ends polling at once; the remaining attempts are not used.
                responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(responseDoc.ToString());
            return xmlDoc;
        }

        #endregion

        #region 退款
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
        public System.Xml.XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee,
            string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // Sends a refund of refund_fee cents against order_id, unless the refund cache reports
            // this refund as already seen, in which case only its state is queried. The money
            // argument, the order total, is not sent.
            XDocument responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement element = new XElement("RETURN_DATA");
            responseDoc.Root.Add(new XElement("BODY", element));
            string result = "";
            try
            {
                // When GetRefundRedis returns true for this refund, order and trace number, no new
                // refund request goes out and RefundInquire supplies the answer, so a repeated
                // call reports the earlier refund's state.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))//检查不允许重复退款
                {
                    return RefundInquire(refund_id, order_id, auth_type, "");
                }

                Dictionary<string, object> Params = new Dictionary<string, object>();
                Params.Add("companyToken", CompanyToken);
                Dictionary<string, string> dataMap = new Dictionary<string, string>();
                dataMap.Add("mchtNo", MchtNo);//商户号
                dataMap.Add("termNo", TermNo);//终端号
                // refund_fee is in cents and is sent in yuan, so 250 becomes 2.5.
                dataMap.Add("amt", (Convert.ToDecimal(refund_fee) / 100).ToString());//总金额
                dataMap.Add("orderNo", order_id);//订单号 
                dataMap.Add("refundNo", refund_id);//退款ID
                dataMap.Add("timeStamp", GetTimeStamp());//时间戳
                Params.Add("data", dataMap);
                // The signed order here is amt, mchtNo, orderNo, refundNo, termNo, timeStamp, then
                // companyToken.
                string paramSrc = getParamSrc(dataMap) + "&companyToken=" + CompanyToken;
                Params.Add("sign", Sign(paramSrc, "", "UTF-8").ToUpper());//签名
                string refundJson = JsonConvert.SerializeObject(Params);
                NoPay.Submit.Log("CCBQYF", string.Format("{0}======退款请求报文：{1}", order_id, MaskToken(refundJson)));

                result = HttpHelper.HttpPost(url + "ccbMispayRefund", refundJson, Params);

                NoPay.Submit.Log("CCBQYF", string.Format("{0}======退款响应报文：{1}", order_id, result));
                ccbMispayRefundResponse ret = JsonConvert.DeserializeObject<ccbMispayRefundResponse>(result);
                string traceNo = ret?.traceNo;
                // retCode 01 is a definite refusal.
                if (ret?.retCode == "01")
                {
                    responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + ret?.retErrCode + "；" + ret?.retMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else if (ret?.retCode == "00")
                {
                    // Unlike Pay, this fills the RETURN_DATA created at the top, and money is
                    // written in yuan, the same value sent as amt.
                    element.Add(new XElement("return_code", "SUCCESS"));
                    element.Add(new XElement("return_msg", ""));
                    element.Add(new XElement("order_id", order_id));
                    element.Add(new XElement("pay_nd", traceNo));
                    element.Add(new XElement("money_type", "CNY"));
                    element.Add(new XElement("money", (Convert.ToDecimal(refund_fee) / 100).ToString()));
                    element.Add(new XElement("pay_info", "建行轻易付_退款"));
                    element.Add(new XElement("payment", GetPayType(ret?.data?.transData?.transType)));
                }
                else
                {
                    // Any other answer, including one that parsed to null, is settled by polling
                    // RefundInquire.
                    return RefundInquire(refund_id, order_id, auth_type, "");
                }
            }
            catch (System.Net.WebException wex)
            {
                // Unlike Pay, a network error here is reported straight away and is not followed
                // by a query.
                responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(responseDoc.ToString());
            return xmlDoc;
        }
        #endregion
        #region 退款查询
        /// <summary>
        /// Polls the refund state by order number and refund number up to RFDLMPollingTimes times
        /// (45 when unset), waiting 2 seconds before each request; auth_type and rec_organ are not
        /// sent. A final failure or success stops the loop, and other answers count down and leave
        /// a failure document in place.
        /// </summary>
        public System.Xml.XmlDocument RefundInquire(string refund_id, string orderNo, string auth_type, string rec_organ)
        {
            XDocument responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement element = new XElement("RETURN_DATA");
            responseDoc.Root.Add(new XElement("BODY", element));
            string result = "";
            try
            {
                var rfdPolling = System.Configuration.ConfigurationManager.AppSettings["RFDLMPollingTimes"];
                int Polling = Convert.ToInt32(string.IsNullOrEmpty(rfdPolling) ? "45" : rfdPolling);
                while (Polling > 0)
                {
                    // The pause comes before the request, so even the first query waits 2 seconds.
                    System.Threading.Thread.Sleep(2000);

                    Dictionary<string, object> Params = new Dictionary<string, object>();
                    Params.Add("companyToken", CompanyToken);
                    Dictionary<string, string> dataMap = new Dictionary<string, string>();
                    dataMap.Add("mchtNo", MchtNo);//商户号
                    dataMap.Add("termNo", TermNo);//终端号
                    dataMap.Add("orderNo", orderNo);//订单号 
                    dataMap.Add("refundNo", refund_id);//退款编号 
                    dataMap.Add("timeStamp", GetTimeStamp());//时间戳
                    Params.Add("data", dataMap);
                    string paramSrc = getParamSrc(dataMap) + "&companyToken=" + CompanyToken;
                    Params.Add("sign", Sign(paramSrc, "", "UTF-8").ToUpper());//签名
                    string refundQueryJson = JsonConvert.SerializeObject(Params);
                    NoPay.Submit.Log("CCBQYF", string.Format("{0}======查询请求报文：{1}", refund_id, MaskToken(refundQueryJson)));

                    result = HttpHelper.HttpPost(url + "ccbMispayRefundQuery", refundQueryJson, Params);

                    NoPay.Submit.Log("CCBQYF", string.Format("{0}======查询响应报文：{1}", refund_id, result));
                    ccbMispayRefundQueryResponse ret = JsonConvert.DeserializeObject<ccbMispayRefundQueryResponse>(result);
                    // Same final-failure rule as Inquire: retCode 01, or a successful call whose
                    // statusCode is 01.
                    if (ret?.retCode == "01" || (ret?.retCode == "00" && ret?.data?.transData?.statusCode == "01"))
                    {
                        responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询</TITLE><MESSAGE>查询失败:" + ret?.retErrCode + "；" + ret.retMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Polling = -1;
                    }
                    else
                    {
                        if (ret?.retCode == "00")
                        {
                            if (ret?.data?.transData?.statusCode == "00")
                            {
                                string transType = ret?.data?.transData?.transType;
                                responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                                element = new XElement("RETURN_DATA");
                                responseDoc.Root.Add(new XElement("BODY", element));

                                element.Add(new XElement("return_code", "SUCCESS"));
                                element.Add(new XElement("return_msg", ""));
                                element.Add(new XElement("order_id", orderNo));
                                element.Add(new XElement("pay_nd", ret?.traceNo));
                                element.Add(new XElement("money_type", "CNY"));
                                // amt is copied as the service returned it, with no unit change.
                                element.Add(new XElement("money", ret?.data?.transData?.amt));
                                element.Add(new XElement("pay_info", "建行轻易付_退货查询"));
                                element.Add(new XElement("payment", GetPayType(transType)));
                                // -1 together with continue leaves the loop with this success
                                // document as the result.
                                Polling = -1;
                                continue;
                            }
                        }
                        // An open answer uses up one attempt; with 45 attempts the method can
                        // spend about 90 seconds in sleeps alone.
                        Polling--;
                        responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询</TITLE><MESSAGE>查询失败:" + ret.retMsg + "；" + ret.retErrCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");

                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(responseDoc.ToString());
            return xmlDoc;
        }
        #endregion

        /// <summary>
        /// 撤销
        /// </summary>
        /// <returns></returns>
        public System.Xml.XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd,string cancel_Id, int money)
        {
            XDocument responseDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");

            XElement element = new XElement("RETURN_DATA");
            responseDoc.Root.Add(new XElement("BODY", element));

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(responseDoc.ToString());
            return xmlDoc;
        }
        /// <summary>
        /// 商户激活
        /// </summary>
        /// <returns></returns>
        public string MispayActive()
        {
            // Activates every configured store entry with its own merchant, terminal, auth code
            // and location. It returns the merchant numbers the service confirmed as text such as
            // "[M1,M2,]" with a trailing comma, or "[]" when none succeed.
            string activatedMchtNos = "[";
            string result = "";
            try
            {
                // CodeRelationList is null when no CodeRelation was configured; the foreach then
                // throws, the generic catch logs it, and "[]" is returned.
                foreach (CodeRelation data in CodeRelationList)
                {
                    Dictionary<string, object> Params = new Dictionary<string, object>();
                    Dictionary<string, string> dataMap = new Dictionary<string, string>();
                    dataMap.Add("mchtNo", data.MchtNo);//商户号
                    dataMap.Add("termNo", data.TermNo);//终端号
                    dataMap.Add("authCode", data.AuthCode);//授权码 
                    dataMap.Add("longitude", data.longitude);//经度 
                    dataMap.Add("latitude", data.latitude);//纬度 
                    dataMap.Add("address", data.address);//地址 
                    dataMap.Add("timeStamp", GetTimeStamp());//时间戳
                    // The signed order is address, authCode, latitude, longitude, mchtNo, termNo,
                    // timeStamp, then companyToken.
                    Params.Add("data", dataMap);
                    Params.Add("companyToken", CompanyToken);
                    string paramSrc = getParamSrc(dataMap) + "&companyToken=" + CompanyToken;
                    Params.Add("sign", Sign(paramSrc, "", "UTF-8").ToUpper());//签名
                    string activeJson = JsonConvert.SerializeObject(Params);
                    NoPay.Submit.Log("CCBQYF", string.Format("{0}======商户号激活请求报文：{1}", "", MaskToken(activeJson)));
                    result = HttpHelper.HttpPost(url + "ccbMispayActive", activeJson, Params);
                    NoPay.Submit.Log("CCBQYF", string.Format("{0}======商户号激活响应报文：{1}", "", result));
                    ccbMispayActiveResponse ret = JsonConvert.DeserializeObject<ccbMispayActiveResponse>(result);
                    if (ret?.retCode == "00")
                    {
                        // The number appended is the one in the response, not data.MchtNo.
                        activatedMchtNos += ret?.mchtNo + ",";
                    }
                    else
                    {
                        // A refused entry is only logged, and the loop goes on to the next one.
                        NoPay.Submit.Log("CCBQYF", string.Format("{0}======商户号激活失败报文：{1}", "", MaskToken(activeJson) + result));
                    }
                }
            }
            catch (System.Net.WebException wex)
            {
                // An exception stops the loop; numbers confirmed before it stay in the returned
                // text, and later entries are not tried.
                NoPay.Submit.Log("CCBQYFPayRSA_Echase", string.Format("{0}======客户端网络异常：{1}{2}", "", wex.Message, wex.InnerException?.Message));
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("CCBQYFPayRSA_Echase", string.Format("{0}======商户号激活内部错误：{1}{2}", "", ex.Message, ex.InnerException?.Message + result));
            }
            return activatedMchtNos + "]";
        }
        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            // Seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional part to
            // the nearest whole number instead of truncating, so 1.6 seconds counts as 2.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
        /// <summary>
        /// 组参数 生成签名
        /// </summary>
        /// <param name="paramsMap"></param>
        /// <returns></returns>
        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            // orderby on string keys uses the default comparer, which is culture-aware; for the
            // lower camel-case keys used here it puts amt before authCode before mchtNo. Values
            // are joined as written, without encoding, and a null value yields "key=". Example:
            // {termNo: T1, amt: 2.5} gives "amt=2.5&termNo=T1".
            var vDic = from objDic in paramsMap orderby objDic.Key ascending select objDic;
            StringBuilder str = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in vDic)
            {
                string k = kv.Key;
                string v = kv.Value;

                str.Append(k + "=" + v + "&");
            }
            // Drops the trailing &; an empty map makes the length -1, and Substring throws.
            return str.ToString().Substring(0, str.ToString().Length - 1);
        }
        /// <summary>
        /// MD5加密
        /// </summary>
        /// <returns></returns>
        public static string Sign(string prestr, string key, string _input_charset)
        {
            // MD5 over prestr plus key in the named encoding. Each byte is written as two
            // lowercase hex digits, with a leading zero added where needed (byte 10 gives "0a"),
            // so the 16-byte hash always yields 32 characters.
            StringBuilder sb = new StringBuilder(32);
            prestr = prestr + key;
            MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
            byte[] data = md5CSP.ComputeHash(Encoding.GetEncoding(_input_charset).GetBytes(prestr));
            for (int i = 0; i < data.Length; i++)
            {
                sb.Append(data[i].ToString("x").PadLeft(2, '0'));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces every occurrence of CompanyToken in text with asterisks before logging. The
        /// empty-token check is needed because string.Replace throws on an empty search value, and
        /// a null or empty text is returned as is.
        /// </summary>
        private string MaskToken(string text)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(CompanyToken))
            {
                return text;
            }
            return text.Replace(CompanyToken, "******");
        }

        /// <summary>
        /// Turns the service's transType code into a display name, then shapes it by isacronym. "0"
        /// adds a fixed prefix, "1" returns the name as is, "2" ignores the code and returns one
        /// fixed label, and any other configured value is itself returned for every payment. Codes
        /// 4 and 5 share a name, and unknown or null codes get the default name.
        /// </summary>
        private string GetPayType(string payType)
        {
            string payName = "";
            switch (payType)
            {
                case "3": payName = "微信"; break;
                case "2": payName = "支付宝"; break;
                case "4": payName = "银联二维码"; break;
                case "5": payName = "银联二维码"; break;
                case "6": payName = "数字人民币"; break;
                default: payName = "其他"; break;
            }
            if (isacronym == "0")
            {
                //数字人民币 
                if (payType == "dcep")
                {
                    return payName;
                }
                return "建行" + payName;
            }
            else if (isacronym == "1")
            {
                return payName;
            }
            else if (isacronym == "2")
            {
                return "建行支付";
            }
            else
            {
                return isacronym;
            }
        }
    }
}
