/*
 * Runs payments against the gateway. Pay decodes the scanned code, fetches the payer's identity
 * from a separate user-info service, posts a consume request and then polls the order through
 * Inquire. Refund posts a refund and polls in the same way. Each of these returns an XmlDocument
 * rooted at WU_ROOT, holding either a HEAD error block or BODY/RETURN_DATA with the result. The
 * access token lives in the Token property: it is fetched by GetToken before the first gateway
 * call and reused by later calls on the same instance. The config loaded in the constructor
 * supplies the base url, version segment, merchant and terminal numbers, keys and the user-info
 * address.
 */
using Common;
using LitJson;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.UnionPayOCPay.Model;

namespace NORVADEX.Pay.EvroLin.UnionPayOCPay
{
    public class Submit
    {
        /// <summary>
        /// When Tools.Init returns null, the first member access in Pay, Inquire or Refund throws
        /// NullReferenceException, and their general catch blocks turn it into an internal-error
        /// reply.
        /// </summary>
        public Entity.Config config { get; set; }
        /// <summary>
        /// Once set, nothing in this class clears or refreshes it, so every later request on this
        /// instance reuses it.
        /// </summary>
        public string Token { get; set; }
        public Submit(string recorgan, string device, string filename)
        {
            config = Tools.Init(recorgan, device, filename);

        }
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code,
            string rec_organ, string rec_device, string rec_man, string goods_info, string cpnid, ref PayRecord.PayRecord pr)
        {
            var xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            var returnData = new XElement("RETURN_DATA");
            var body = new XElement("BODY", returnData);
            xDoc.Root.Add(body);
            var doc = new XmlDocument();
            string returnmsg = "";
            try
            {
                JObject jobject = new JObject();
                // The scanned code is decoded first so that GetUserInfo receives the plain card
                // id. A code shorter than 19 characters makes Substring throw, which lands in the
                // general catch below.
                auth_code = WkqErpDecryption(cpnid, auth_code);
                try
                {
                    jobject = GetUserInfo(auth_code);
                }
                catch (WebException we)
                {
                    // A network failure on the user-info call returns at once with CODE 500. The
                    // exception message is placed directly inside HEAD, between CODE and TITLE.
                    xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>500</CODE>" + we.Message + @"<TITLE></TITLE><MESSAGE>支付失败,错误信息:未获取到用户信息</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    doc.LoadXml(xDoc.ToString());
                    return doc;
                }


                // code must be the string 200, and all four of idCard, userName, ip and signNo
                // must be non-blank. Otherwise no consume request is sent.
                if (jobject["code"] == null || jobject["code"].ToString() != "200" ||
                    string.IsNullOrWhiteSpace(jobject["data"]?["idCard"]?.ToString()) ||
                    string.IsNullOrWhiteSpace(jobject["data"]?["userName"]?.ToString()) ||
                    string.IsNullOrWhiteSpace(jobject["data"]?["ip"]?.ToString()) ||
                    string.IsNullOrWhiteSpace(jobject["data"]?["signNo"]?.ToString()))
                {
                    // If the reply has no message field, ToString throws NullReferenceException,
                    // and the general catch produces an internal-error reply instead.
                    xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>500</CODE>" + jobject["message"].ToString() + @"<TITLE></TITLE><MESSAGE>支付失败,错误信息:未获取到用户信息</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    string paytoken = jobject["data"]["signNo"].ToString();
                    string username = jobject["data"]["userName"].ToString();
                    string carno = jobject["data"]["idCard"].ToString();
                    string ip = jobject["data"]["ip"].ToString();
                    if (string.IsNullOrEmpty(Token))
                    {
                        // The token is fetched only when none is cached on this instance. GetToken
                        // throws when errCode is not 0000, and that ends in the general catch.
                        Token = GetToken();
                    }
                    // Endpoint is base url, then the configured version segment, then the fixed
                    // path. For example, url 'host' and version 'v1' give
                    // 'host/v1/corporate-wallet/no/pass/consume'.
                    string url = config.url + "/" + config.version + "/corporate-wallet/no/pass/consume";
                    Dictionary<string, object> paymap = new Dictionary<string, object>();
                    paymap.Add("transType", "upsp.pay");
                    paymap.Add("mchntOrderNo", order_id);
                    paymap.Add("mchntNoIn", config.mchntNoIn);
                    paymap.Add("transAmt", money);
                    paymap.Add("termNoIn", config.termNoIn);
                    paymap.Add("bizType", 0);
                    List<PostGoods> goodslist = new List<PostGoods>();
                    var act = ((PayRecordHelp)pr).ActGoods;
                    // The cast requires pr to be a PayRecordHelp at runtime, otherwise
                    // InvalidCastException reaches the general catch. Isup's result and the
                    // goodslist it fills through ref decide whether goods detail is attached.
                    var isup = new GoodSHelper().Isup(goods_info, act, ref goodslist);
                    List<object> goodsl = new List<object>();
                    if (!string.IsNullOrEmpty(goods_info) & isup)
                    {
                        // Convert.ToInt32 rounds half to even, so a quantity of 2.5 becomes 2 and
                        // 1.6 becomes 2. unitPrice is price times 100, so 12.34 gives 1234.
                        goodslist.ForEach(p => goodsl.Add(new
                        {
                            goodsCode = p.goods_id,
                            goodsName = p.goods_name,
                            quantity = Convert.ToInt32(p.quantity * 10000 / 10000),
                            unitPrice = Convert.ToInt32(p.price * 100)
                        }));
                    }
                    if (isup)
                    {
                        // Order title and description both carry subject. goodsl stays empty when
                        // goods_info is empty, yet the block is still sent whenever isup is true.
                        var payinfo = new
                        {
                            orderInfo = new UnOrderInfo { title = subject, description = subject },
                            goods = goodsl
                        };
                        paymap.Add("acqAddnData", Common.DESEncrypt.EncryptBase64(JsonConvert.SerializeObject(payinfo)));
                    }
                    Dictionary<string, string> paramsMap = new Dictionary<string, string>();
                    paramsMap.Add("sourceIP", ip);
                    paramsMap.Add("deviceLocation", "+37.12/-121.23");
                    paramsMap.Add("deviceName", "iPhone");
                    // getParamSrc joins the pairs as key=value with '&' in ComparerString order,
                    // and braces are added around them. The encrypted text therefore looks like
                    // {k1=v1&k2=v2}, not JSON.
                    string riskinfo = Common.DESEncrypt.EncryptBase64("{" + getParamSrc(paramsMap) + "}");//风控
                    paymap.Add("riskInfo", riskinfo);
                    Dictionary<string, object> paramsMapEncrypt = new Dictionary<string, object>();
                    paramsMapEncrypt.Add("payToken", paytoken);
                    paramsMapEncrypt.Add("certNo", carno);
                    paramsMapEncrypt.Add("userName", username);
                    // payToken, certNo and userName travel only inside this RSA-encrypted block,
                    // using the base64-decoded publicKey from config. A malformed publicKey makes
                    // FromBase64String throw FormatException.
                    string encryptData = RSAUtil.Encrypt(JsonConvert.SerializeObject(paramsMapEncrypt), Convert.FromBase64String(config.publicKey));
                    paymap.Add("encryptData", encryptData);

                    string reqparams = JsonConvert.SerializeObject(paymap);
                    NoPay.Submit.Log("UnionPayOCPay", order_id + "======支付请求riskInfo报文：" + JsonConvert.SerializeObject(paramsMap));
                    NoPay.Submit.Log("UnionPayOCPay", order_id + "======支付请求encryptData报文：" + encryptData);
                    NoPay.Submit.Log("UnionPayOCPay", order_id + "======支付请求报文：" + reqparams);

                    // If this post throws WebException, the catch below still polls the order, so
                    // a timed-out consume still ends with the status the query reports.
                    returnmsg = Tools.PostMoths(url, reqparams, Token);
                    NoPay.Submit.Log("UnionPayOCPay", order_id + "======支付响应报文：" + returnmsg);
                    consumeResponse response = JsonConvert.DeserializeObject<consumeResponse>(returnmsg);
                    // The returned XML comes from polling the order status with isFor true, not
                    // from the consume reply.
                    if (response.respCode == "Z1663118")
                        return Inquire(order_id, "", auth_type, "", "pay",true);
                    else
                        return Inquire(order_id, "", auth_type, "", "pay",true);
                }
            }
            catch (WebException e)
            {
                // Logged under its own log name. The order is then polled just as after a normal
                // reply.
                NoPay.Submit.Log("UnionPayOCPayRSA_Echase", order_id + "======客户端网络异常：" + e.Message + e.InnerException?.Message);
                QueryRecord query = new QueryRecord();
                return Inquire(order_id, "", auth_type, "", "pay", true);
            }
            catch (Exception e)
            {
                // Exception text and any reply body are XML-escaped so the fragment parses. CODE
                // here is 200, while the user-info failures above use 500.
                xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + returnmsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            doc.LoadXml(xDoc.ToString());
            return doc;
        }
        /// <summary>
        /// 支付状态查询
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string orderTransType = "pay", bool isFor = false)
        {
            var xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            var returnData = new XElement("RETURN_DATA");
            var body = new XElement("BODY", returnData);
            xDoc.Root.Add(body);
            string querymsg = "";
            try
            {
                // One attempt by default. With isFor, the LMPollingTimes setting is used, or 45
                // when it is unset; a non-numeric value throws FormatException into the general
                // catch.
                int pollingTimes = 1;
                if (isFor)
                {
                    string times = ConfigurationManager.AppSettings["LMPollingTimes"];
                    pollingTimes = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
                }
                // Each pending reply subtracts 5 and sleeps 2 seconds, so 45 allows 9 queries and
                // 18 seconds of sleep plus request time. A decisive reply sets the counter to -1
                // to leave the loop. With isFor false the counter starts at 1, so a pending reply
                // gives one query and one sleep, and the last pending-error XML is returned.
                while (pollingTimes > 0)
                {
                    if (string.IsNullOrEmpty(Token))
                    {
                        // The token is fetched inside the loop only while none is cached, so
                        // normally only the first pass can call GetToken.
                        Token = GetToken();
                    }
                    Dictionary<string, string> paymap = new Dictionary<string, string>();
                    paymap.Add("transType", "upsp.pay");
                    paymap.Add("mchntOrderNo", order_id);
                    // orderTransType is 'pay' from Pay and 'refund' from Refund. For refunds,
                    // order_id is the refund id that Refund passes.
                    paymap.Add("orderTransType", orderTransType);
                    paymap.Add("mchntNoIn", config.mchntNoIn);
                    string reqparams = JsonConvert.SerializeObject(paymap);
                    NoPay.Submit.Log("UnionPayOCPay", order_id + "======查询请求报文：" + reqparams);
                    querymsg = Tools.PostMoths(config.url + "/" + config.version + "/corporate-wallet/no/pass/query", reqparams, Token);
                    NoPay.Submit.Log("UnionPayOCPay", order_id + "======查询响应报文：" + querymsg);
                    queryResponse response = JsonConvert.DeserializeObject<queryResponse>(querymsg);
                    // respCode 000000 with orderStatus 0 is success, and with orderStatus 1 a
                    // definite failure. Anything else, including a null reply from a 'null' body,
                    // counts as pending and is retried.
                    if (response?.respCode == "000000" && response?.orderStatus == "0")
                    {
                        var paydetail = string.Empty;
                        // pay_detail stays empty unless promotionDetail is non-blank and
                        // deserializes to an object. A literal 'null' detail also leaves it empty.
                        if (!string.IsNullOrWhiteSpace(response?.promotionDetail))
                        {
                            querypromotionResponse promotion = JsonConvert.DeserializeObject<querypromotionResponse>(response?.promotionDetail);
                            if (promotion != null)
                            {
                                // Entry 0 is the cash amount, cast to int so any fraction is
                                // dropped: 1050.7 gives 1050. Entries 1 and 2 follow only for
                                // positive discounts, so amount 1050 with upDiscountAmt 200 and no
                                // merchant discount yields keys 0 and 1 only.
                                paydetail = "{ \"0\" : { \"type\" : 0, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + ((int)Decimal.Parse(response?.amount)).ToString("F0") + " }";
                                decimal upDiscountAmt = 0;
                                if (!string.IsNullOrWhiteSpace(promotion.upDiscountAmt))
                                {
                                    upDiscountAmt = Convert.ToDecimal(promotion.upDiscountAmt);
                                }
                                if (upDiscountAmt > 0)
                                {
                                    paydetail = paydetail + ",\"1\" : { \"type\" : 1, \"code\" : \"0\", \"name\" : \"平台补贴金额\", \"money\" : " + ((int)Decimal.Parse((upDiscountAmt).ToString())).ToString("F0") + " }";
                                }
                                decimal merDiscountAmt = 0;
                                if (!string.IsNullOrWhiteSpace(promotion.merDiscountAmt))
                                {
                                    merDiscountAmt = Convert.ToDecimal(promotion.merDiscountAmt);
                                }
                                if (merDiscountAmt > 0)
                                {
                                    paydetail = paydetail + ",\"2\" : { \"type\" : 2, \"code\" : \"0\", \"name\" : \"商户补贴金额\", \"money\" : " + ((int)Decimal.Parse((merDiscountAmt).ToString())).ToString("F0") + " }";
                                }
                                paydetail = paydetail + "}";
                            }
                        }
                        // The document is rebuilt because a pending pass may have replaced xDoc
                        // with an error document. The earlier returnData no longer belongs to
                        // xDoc, and this stops that HEAD from leaking into the success reply.
                        xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                        returnData = new XElement("RETURN_DATA");
                        body = new XElement("BODY", returnData);
                        xDoc.Root.Add(body);
                        returnData.Add(new XElement("return_code", "SUCCESS"));
                        returnData.Add(new XElement("return_msg", ""));
                        returnData.Add(new XElement("order_id", order_id));
                        returnData.Add(new XElement("pay_detail", paydetail));
                        returnData.Add(new XElement("pay_nd", response?.transOrderId));
                        returnData.Add(new XElement("money_type", "CNY"));
                        // money is amount divided by 100 as a decimal, so 1050 becomes 10.5.
                        // Convert.ToDecimal turns a null amount into 0.
                        returnData.Add(new XElement("money", (Convert.ToDecimal(response?.amount) / 100).ToString()));
                        returnData.Add(new XElement("pay_info", "银联一码付_查询"));
                        // Payment name comes from the isacronym config value via GetPayType.
                        returnData.Add(new XElement("payment", GetPayType()));
                        pollingTimes = -1;
                    }
                    else if (response?.respCode == "000000" && response?.orderStatus == "1")
                    {
                        xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.orderStatus + "；" + response?.respDesc + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        pollingTimes = -1;
                    }
                    else
                    {
                        pollingTimes -= 5;
                        xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.respDesc + @";" + response?.respCode + "-" + response?.orderStatus + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        System.Threading.Thread.Sleep(2000);
                    }

                }
            }
            catch (WebException e)
            {
                // For an HTTP error status, the error body is read and added to the message. A
                // connection failure has no Response, so s stays empty. The first WebException
                // ends the polling loop.
                HttpWebResponse httpWebResponse = e.Response as HttpWebResponse;
                string s = string.Empty;
                if (httpWebResponse != null)
                {
                    HttpStatusCode statusCode = httpWebResponse.StatusCode;
                    using (StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream()))
                    {
                        s = reader.ReadToEnd();
                        NoPay.Submit.Log("UnionPayOCPay", "response 412--" + s);
                    }
                }
                
                xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + s) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                // Any other failure, such as a non-JSON reply, also ends polling. querymsg holds
                // the last raw reply for the message.
                xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + querymsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            var doc = new XmlDocument();
            doc.LoadXml(xDoc.ToString());
            return doc;
        }
        /// <summary>
        /// 退款
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            var doc = new XmlDocument();
            var xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            var returnData = new XElement("RETURN_DATA");
            var body = new XElement("BODY", returnData);
            xDoc.Root.Add(body);
            string refundmsg = "";
            try
            {
                // When GetRefundRedis returns true, no refund request is posted and the refund id
                // is only polled.
                if (RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    return Inquire(refund_id, "", auth_type, "", "refund", true);
                }
                if (string.IsNullOrEmpty(Token))
                {
                    Token = GetToken();
                }
                Dictionary<string, object> paymap = new Dictionary<string, object>();
                paymap.Add("transType", "upsp.refund");
                paymap.Add("mchntOrderNo", refund_id);
                paymap.Add("refundTargetOrderId", order_id);
                paymap.Add("mchntNoIn", config.mchntNoIn);
                // refund_fee is the amount sent, while order_id identifies the original payment
                // being refunded.
                paymap.Add("transAmt", refund_fee);
                paymap.Add("termNoIn", config.termNoIn);
                string reqparams = JsonConvert.SerializeObject(paymap);
                NoPay.Submit.Log("UnionPayOCPay", order_id + "======支付退款报文：" + reqparams);
                refundmsg = Tools.PostMoths(config.url + "/" + config.version + "/corporate-wallet/no/pass/refund", reqparams, Token);
                NoPay.Submit.Log("UnionPayOCPay", order_id + "======支付退款报文：" + refundmsg);
                consumeResponse response = JsonConvert.DeserializeObject<consumeResponse>(refundmsg);
                // The result is the polled status of the refund id, queried with orderTransType
                // 'refund'.
                return Inquire(refund_id, "", auth_type, "", "refund", true);
            }
            catch (WebException e)
            {
                xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + e.Message + e.InnerException?.Message + refundmsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + refundmsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            doc.LoadXml(xDoc.ToString());
            return doc;
        }

        /// <summary>
        /// Makes no gateway call. Whatever the arguments, it returns only the WU_ROOT skeleton with
        /// an empty HEAD and an empty BODY/RETURN_DATA.
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            var xDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            var returnData = new XElement("RETURN_DATA");
            var body = new XElement("BODY", returnData);
            xDoc.Root.Add(body);
            
            var doc = new XmlDocument();
            doc.LoadXml(xDoc.ToString());
            return doc;
        }
        /// <summary>
        /// 获得平台标志
        /// </summary>
        public string GetToken()
        {
            // The nonce is a GUID with dashes removed, 32 hex characters, and the timestamp is
            // local time in yyyyMMddHHmmss form. The signature is the lowercase SHA1 hex of AppId,
            // timestamp, nonce and Key, concatenated in that order.
            String nonceStr = Guid.NewGuid().ToString().Replace("-", String.Empty);
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            Entity.TokenModel tm = new Entity.TokenModel();
            tm.appId = config.AppId;
            tm.timestamp = timestamp;
            tm.nonce = nonceStr;
            tm.signature = Tools.EncryptToSHA1(config.AppId + timestamp + nonceStr + config.Key).ToLower();
            // The token path has no version segment, unlike the payment paths, and the request is
            // sent without an Authorization header.
            var tokenjson = Tools.PostMoths(config.url + "/v1/token/access", JsonConvert.SerializeObject(tm), string.Empty);
            var tokenresult = JObject.Parse(tokenjson);
            // A missing errCode makes ToString throw NullReferenceException. Any code other than
            // 0000 throws a plain Exception, which the callers' catch blocks turn into an error
            // reply.
            if (tokenresult["errCode"].ToString() == "0000")
            {
                // The token is also written to DataCache under accessToken for one minute, but
                // this instance keeps using its own Token property with no expiry.
                DataCache.SetCache("accessToken", tokenresult["accessToken"].ToString(), TimeSpan.FromMinutes(1));
                return tokenresult["accessToken"].ToString();
            }
            else
                throw new Exception("获取token失败");
        }
        /// <summary>
        /// Base64加密
        /// </summary>
        private static string EncryptBase64(string encryptStr)
        {
            // Encoding.Default is the system ANSI code page on .NET Framework, so the bytes depend
            // on the machine's settings.
            return Convert.ToBase64String(Encoding.Default.GetBytes(encryptStr));
        }
        /// <summary>
        /// 二维码解密
        /// </summary>
        public static string WkqErpDecryption(string erpCode, string code)
        {
            // Layout used: 6 leading characters, then the number part, then 10 timestamp digits,
            // then 3 trailing characters. Only the number part and the timestamp enter the result.
            string head = code.Substring(0, 6);//前六位标志码
            string tail = code.Substring(code.Length - 13, 10);//时间戳
            long tmp_time = Convert.ToInt64(tail);
            // Takes code.Length minus 19 characters starting at index 6, ending where the
            // timestamp begins. For example, a 24-character code gives a 5-character number part.
            string num = code.Substring(6, code.Length - 19);
            string preStr = "";
            if (num.Length > 29)
            {
                // Only the last 29 digits take part in the subtraction. Any extra leading
                // characters are kept verbatim as a prefix.
                preStr = num.Substring(0, num.Length - 29);//短码(非29位时前部空位)
                num = num.Substring(num.Length - 29, 29);
            }
            System.Numerics.BigInteger tmp_num = System.Numerics.BigInteger.Parse(num);
            System.Numerics.BigInteger tmp = tmp_num - tmp_time;
            // The count of leading zeros in num is kept rather than its length. Number part 00150
            // with timestamp 100 gives 150 - 100 = 50, padded to 5 - 3 + 2 = 4 characters: 0050. A
            // non-digit number part makes BigInteger.Parse throw FormatException.
            return preStr + tmp.ToString().PadLeft(num.Length - tmp_num.ToString().Length + tmp.ToString().Length, '0');
        }
        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="cardId">二维码解密码后的数据</param>
        public JObject GetUserInfo(string cardId)
        {
            Dictionary<string, string> paramsMap = new Dictionary<string, string>();
            paramsMap.Add("cardId", cardId);
            paramsMap.Add("timestamp", GetTimeStamp());
            // Params are sorted and joined by getParamSrc, Secretkey is appended with no
            // separator, and the result is MD5-hashed over UTF-8 and upper-cased. sign is added
            // only after hashing, so it is not part of its own input.
            string sign = Tools.GetMD5(getParamSrc(paramsMap) + config.Secretkey, "UTF-8").ToUpper();
            paramsMap.Add("sign", sign);
            // Only the timestamp is logged, not the card id.
            NoPay.Submit.Log("GetUserInfo",
                "支付请求报文：timestamp=" + paramsMap["timestamp"]);
            // Sent without an Authorization header. The whole JSON reply is returned so that Pay
            // can check code and the data fields.
            string returnmsg = Tools.PostMoths(config.userinfourl, JsonConvert.SerializeObject(paramsMap), "");
            JObject result = JObject.Parse(returnmsg);
            NoPay.Submit.Log("GetUserInfo", "支付响应报文：code=" + result["code"] + " message=" + result["message"]);
            return result;
        }
        /// <summary>
        /// 参数排序拼接
        /// </summary>
        public static String getParamSrc(Dictionary<string, string> paramsMap)
        {
            // Pairs are ordered by YYPay.Submit.ComparerString. Values are not escaped, so an '&'
            // or '=' inside a value goes into the string unchanged.
            Dictionary<string, string> dic = paramsMap.OrderBy(x => x.Key, new YYPay.Submit.ComparerString()).ToDictionary(x => x.Key, y => y.Value);
            StringBuilder sb = new StringBuilder();
            foreach (var item in dic)
            {
                string v = item.Value;
                string k = item.Key;
                sb.Append(k + "=" + v + "&");
            }
            // Removes the final '&'. An empty map makes Substring get length -1 and throw
            // ArgumentOutOfRangeException.
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }
        /// <summary>
        /// 获取时间戳
        /// </summary>
        public static string GetTimeStamp()
        {
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Local now is converted to UTC before subtracting from the UTC epoch, so the
            // millisecond count does not depend on the machine's time zone.
            return ((long)(DateTime.Now.ToUniversalTime() - startTime).TotalMilliseconds).ToString();
        }

        private string GetPayType()
        {
            // isacronym '1' maps to the fixed label. Any other value, null included, is itself
            // returned as the payment name.
            if (config.isacronym == "1")
            {
                return "银联一码付";
            }
            else
                return config.isacronym;
        }
    }

    /// <summary>
    /// Serialized with the goods list into the acqAddnData JSON in Pay, which sets both fields to
    /// the subject.
    /// </summary>
    public class UnOrderInfo
    {
        public string title { get; set; }
        public string description { get; set; }
    }
}
