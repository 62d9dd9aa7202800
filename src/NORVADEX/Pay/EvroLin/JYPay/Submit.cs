/*
 * Loads an encrypted per-machine configuration and uses it to take, poll and refund payments
 * through a remote payment service, returning every outcome as an XmlDocument in a
 * WU_ROOT/HEAD/BODY envelope. The constructor must run first: it fills the base address, merchant
 * id, AES key (pdk), RSA private key and header secret that the request methods read. Each request
 * serializes a dictionary to JSON, AES-encrypts it with pdk, signs the ciphertext with the private
 * key, posts it through HttpHelper.HttpPost and deserializes the reply. Pay and PayV2 hand pending
 * or network-failed payments to Inquire, and Refund hands anything but an immediate success to
 * RefundInquire. A success produces a RETURN_DATA body with return_code SUCCESS, while a failure
 * puts an escaped message in HEAD and leaves BODY empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Net;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using Newtonsoft.Json;
using RSAClass;
using System.ServiceModel;
using NORVADEX.Pay.EvroLin.JYPay.Model;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace NORVADEX.Pay.EvroLin.JYPay
{
    public class Submit
    {

        /// <summary>
        /// Base address of the service; each request appends its own API path to it, such as
        /// /api/v1/transaction/request/query.
        /// </summary>
        private string url { get; set; }
        /// <summary>
        /// Sent as merchantId. It is read from the mch_id element, then replaced by mer_ptc_id of
        /// the matching CodeRelation entry when that element is present.
        /// </summary>
        private string mch_id { get; set; }
        /// <summary>
        /// Key passed to AES.Encrypt for every request body, and also passed to HttpHelper.HttpPost
        /// with each request.
        /// </summary>
        private string pdk { get; set; }
        /// <summary>
        /// Key passed to RSAFromPkcs8.SignData; the Base64 form of the signature over the encrypted
        /// body goes in the signature header.
        /// </summary>
        private string privateKey { get; set; }
        /// <summary>
        /// Sent unchanged as the secret header on every request.
        /// </summary>
        private string secret { get; set; }
        /// <summary>
        /// "1" selects the CodeRelation entry by the device code; any other value, null included,
        /// selects it by the store code.
        /// </summary>
        private string ConfigType { get; set; }
        /// <summary>
        /// Comma-separated product names that a coupon payment may not contain; Pay compares each
        /// product name against these entries.
        /// </summary>
        private string Restriction { get; set; }
        /// <summary>
        /// Holds the whole parsed CodeRelation list; the constructor picks one entry from it to set
        /// mch_id.
        /// </summary>
        private List<CodeRelation> CodeRelationList { get; set; }
        /// <summary>
        /// Starts as "1", but the constructor sets it to "0" when the decrypted config has no
        /// isacronym value.
        /// </summary>
        private string isacronym { get; set; } = "1";

        /// <summary>
        /// Decrypts filename with a key derived from this machine's MAC address and reads the
        /// settings from child elements of the root. If decryption yields null, the fields keep
        /// their defaults and no error is raised. Any exception, including a missing merchant
        /// entry, is rethrown as a new exception whose text joins the message and the inner
        /// message.
        /// </summary>
        public Submit(string recorgan,string device,string filename)
        {       
            XElement xroot = null;
            try
            {
                xroot = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xroot != null)
                {
                    // A missing or empty isacronym element gives "0"; otherwise the trimmed text
                    // is kept.
                    isacronym = xroot.Element("isacronym") == null || string.IsNullOrEmpty(xroot.Element("isacronym").Value) ? "0" : xroot.Element("isacronym").Value.Trim();
                    // A missing or empty element falls back to the built-in default list;
                    // otherwise the trimmed text is used.
                    Restriction = xroot.Element("Restriction") == null || string.IsNullOrEmpty(xroot.Element("Restriction").Value) ? "烟,酒" : xroot.Element("Restriction").Value.Trim();
                    // These elements are read as-is: an absent element gives null and nothing is
                    // trimmed.
                    url = xroot.Element("url")?.Value;
                    mch_id = xroot.Element("mch_id")?.Value;
                    pdk = xroot.Element("pdk")?.Value;
                    privateKey = xroot.Element("privateKey")?.Value;
                    secret = xroot.Element("secret")?.Value;
                    ConfigType = xroot.Element("ConfigType")?.Value;
                    // CodeRelation holds a JSON array of entries. When it is absent or blank,
                    // mch_id keeps the value read from the mch_id element.
                    var codeRelation = xroot.Element("CodeRelation")?.Value.Trim();
                    if(!string.IsNullOrEmpty(codeRelation))
                    {
                        var list = JsonConvert.DeserializeObject<List<CodeRelation>>(codeRelation);
                        CodeRelationList = list;
                        CodeRelation Model = new CodeRelation();
                        // Example: with ConfigType "1" and device "P01" the entry with Code "P01"
                        // is chosen; with any other ConfigType and recorgan "S10" the entry with
                        // Code "S10" is chosen. No match throws, and the catch below wraps the
                        // message.
                        if(ConfigType== "1")
                        {
                            Model = list.FirstOrDefault(x => x.Code == device);
                            if (Model == null)
                                throw new Exception("前置机未找到当前收银机 " + device + " 的商户配置信息,请检查支付配置");
                        }
                        else
                        {
                            Model = list.FirstOrDefault(x => x.Code == recorgan);
                            if (Model == null)
                                throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }
                        // The matched entry's merchant id overrides the plain mch_id element.
                        mch_id = Model.mer_ptc_id;                      
                    }
                }
            }
            catch (Exception e)
            {
                // The wrapped message joins the outer and inner messages so the caller sees the
                // root cause in one string.
                throw new Exception("加载配置出错,请检查" + e.Message + e.InnerException?.Message);
            }
        }
        /// <summary>
        /// 付款
        /// </summary>
        /// <param name="auth_type">付款码支付 auth_code      公众号支付 service_code</param>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">小票摘要</param>
        /// <param name="money">付款金额</param>
        /// <param name="auth_code">支付授权码</param>
        /// <param name="rec_organ">门店门店编码</param>
        /// <param name="rec_device">收款设备编号</param>
        /// <param name="rec_man">收款员编码</param>
        /// <param name="pr">流水记录实体</param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money,decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Default envelope layout shared by every method: WU_ROOT holding an empty HEAD, then
            // BODY with RETURN_DATA inside.
            XDocument retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement bodyxml = new XElement("RETURN_DATA");
            retxml.Root.Add(new XElement("BODY", bodyxml));
            string resultstr = "";
            string transactionToken = "";
            try
            {
                // Codes containing "http" are static QR contents and go to PayV2 with the same
                // arguments. A null auth_code throws here and ends in the internal-error envelope.
                if (auth_code.Contains("http"))
                {
                    return PayV2(auth_type, order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, ref pr);
                }
                // Dynamic codes must carry the prefix; it is stripped, and the remainder is read
                // as Base64 UTF-8 JSON.
                if (!auth_code.Contains("Alsavex_"))
                {
                    throw new Exception("请扫码正确的二维码！");
                }
                auth_code = auth_code.Replace("Alsavex_", "");
                string EncryptKey;
                // Text that is not valid Base64 throws a FormatException here, which the general
                // catch turns into an internal-error envelope.
                byte[] codeBytes = Convert.FromBase64String(auth_code);
                string codeJson = Encoding.UTF8.GetString(codeBytes);
                NoPay.Submit.Log("JYPay", order_id + "======支付解析支付码：" + codeJson);
                // Of the decoded code, tk is the transaction token sent to the service, and a tc
                // of "coupon" triggers the restricted-product check.
                CodePay jobj = JsonConvert.DeserializeObject<CodePay>(codeJson);
                if (jobj != null)
                {
                    transactionToken = jobj.tk;
                    if(jobj.tc== "coupon")
                    {
                        // goods_info is a JSON list of PostGoods. Each goods_name must match a
                        // comma-separated Restriction entry exactly and case-sensitively to be
                        // rejected. Example: Restriction "A,B" and a product named "B" stops the
                        // payment before any request is sent.
                        foreach(var gname in JsonConvert.DeserializeObject<List<Common.PostGoods>>(goods_info).Select(a => a.goods_name).ToList())
                        {
                            if (Restriction.Split(',').Contains(gname))
                                throw new Exception("当前顾客使用的卡包含优惠券,且购买商品包含" + gname+",不允许使用");
                        } 
                    }
                }
                else
                {
                    throw new Exception("解析支付二维码失败！");
                }
                // The token is stored on the caller's record before the request, because the
                // WebException handler below polls Inquire with pr.AuthCode.
                pr.AuthCode = transactionToken;

                // Core request fields: the configured merchant, the cashier device as terminal,
                // the decoded token, and order_id as the transaction id.
                var param = new Dictionary<string, Object>{
                    {"merchantId",mch_id},
                    {"terminalId",rec_device},
                    {"transactionToken",transactionToken},
                    {"transactionId",order_id},
                };
                // A single placeholder product line with fixed "1" values; its price is the whole
                // order amount converted from cents, so 1234 becomes "12.34".
                var productList = new List<Dictionary<string, string>>() { new Dictionary<string, string> {
                    { "productId","1"},
                    { "productName","1"},
                    { "price",(Convert.ToDecimal(money)/100).ToString()},
                    { "quantity","1"},
                    { "productCategory","1"},
                    { "unit","1"},
                    { "taxRate","1"},
                    { "discount","1"},
                } };
                param.Add("productList", productList);
                param.Add("currency", "CNY-T");
                // requestTime uses DateTime.ToString, so its format follows the current culture.
                param.Add("requestTime", DateTime.Now.ToString());
                param.Add("requestId", order_id);
                // discountableMoney (in cents) is sent as unpaidAmount and the remainder of money
                // as offlineDiscountsAmount. Example: money 1000 and discountableMoney 800 give
                // "8" and "2".
                param.Add("unpaidAmount", (discountableMoney / 100).ToString());
                param.Add("offlineDiscountsAmount", ((Convert.ToDecimal(money) - discountableMoney) / 100).ToString());
                var requestJson = JsonConvert.SerializeObject(param);
                // The ciphertext, not the plain JSON, is what gets signed, so encryption must come
                // before signing.
                var bodyEncrypt = AES.Encrypt(requestJson, pdk);
                var header = new Dictionary<string, string> { };
                header.Add("secret", secret);
                header.Add("signature", Convert.ToBase64String(RSAFromPkcs8.SignData(bodyEncrypt, privateKey)));
                NoPay.Submit.Log("JYPay", order_id + "======支付二维码请求原始报文：" + requestJson);
                // HttpPost returns the response text and also yields EncryptKey, which only
                // appears in failure messages.
                resultstr = HttpHelper.HttpPost(url + "/api/v1/transaction/requestMerchant", bodyEncrypt, header,pdk,out EncryptKey);
                NoPay.Submit.Log("JYPay", order_id + "======支付二维码响应报文：" + resultstr);
                var jobjresult = JsonConvert.DeserializeObject<payResponse>(resultstr);
                // A payment counts as done only when both code is "200" and deductionResult is
                // "success".
                if (jobjresult?.code=="200" && jobjresult?.deductionResult== "success")
                {
                    // The envelope is rebuilt fresh so the body holds only the fields added below.
                    retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                    bodyxml = new XElement("RETURN_DATA");
                    retxml.Root.Add(new XElement("BODY", bodyxml));
                    bodyxml.Add(new XElement("return_code", "SUCCESS"));
                    bodyxml.Add(new XElement("return_msg", ""));                    
                    bodyxml.Add(new XElement("order_id", order_id));
                    bodyxml.Add(new XElement("pay_detail", ""));
                    bodyxml.Add(new XElement("pay_nd", jobjresult?.transactionId));
                    bodyxml.Add(new XElement("money_type", "CNY"));
                    // money echoes the requested amount in cents, not an amount taken from the
                    // reply.
                    bodyxml.Add(new XElement("money", money));
                    bodyxml.Add(new XElement("pay_info", "APP_支付"));
                    // GetPayType maps every value to the same label.
                    bodyxml.Add(new XElement("payment", GetPayType(jobjresult?.paymentMethod)));

                    string BalanceStr = "";
                    int SubsidizedAmount = 0;
                    // pay_detail is a JSON object keyed "0", "1" and "2": balanceUsed, couponUsed,
                    // and a merchant subsidy that is always 0. The values are inserted unquoted in
                    // their string form. This is the second pay_detail element in the body; the
                    // one added above is empty.
                    BalanceStr = BalanceStr + @"{""0"" : { ""type"" : 0, ""code"" : ""0"", ""name"" : ""现金"", ""money"" : " + jobjresult.balanceUsed + " }";
                    BalanceStr = BalanceStr + @",""1"" : { ""type"" : 1, ""code"" : ""1"", ""name"" : ""平台补贴金额"", ""money"" : " + jobjresult.couponUsed + "  }";
                    BalanceStr = BalanceStr + @",""2"" : { ""type"" : 2, ""code"" : ""2"", ""name"" : ""商户补贴金额"", ""money"" : " + SubsidizedAmount + "  }";

                    // Appends the closing brace of the object opened in the first fragment.
                    if(string.Empty != BalanceStr)
                    {
                        BalanceStr = BalanceStr + "}";
                    }

                    bodyxml.Add(new XElement("pay_detail", BalanceStr));
                }
                else if ((jobjresult?.code == "200" && jobjresult?.deductionResult != "success") || jobjresult?.code == "408" || jobjresult?.code == "202")
                {
                    // A pending result (code 200 without success, 408 or 202) is polled through
                    // Inquire with the saved token and isFor true, so this call can block for up
                    // to LMPollingTimes attempts with 2 s sleeps between them.
                    return Inquire(order_id, "", auth_type, "", pr.AuthCode,true);
                }
                else
                {
                    // Any other reply, including one that does not deserialize, becomes a failure
                    // envelope built from failureReason, msg and EncryptKey, escaped by XmlText.
                    retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + XmlText(jobjresult?.failureReason + "_；" + jobjresult?.msg + "_" + EncryptKey) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (WebException we)
            {
                // After a network failure the outcome is unknown, so the order is polled instead
                // of being reported as failed.
                NoPay.Submit.Log("AgricultureBank_RSA_Echase", order_id + "======客户端网络异常：" + we.Message + we.InnerException?.Message);
                var submit = new NORVADEX.Pay.EvroLin.PayRecord.QueryRecord();
                return Inquire(order_id, "", auth_type, "", pr.AuthCode, true);
            }
            catch (Exception e)
            {
                // Other exceptions, such as a bad code, restricted goods or invalid JSON, are
                // reported with their messages and any raw response text received.
                retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + XmlText(e.Message + e.InnerException?.Message + resultstr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            // The XDocument is turned into an XmlDocument by round-tripping through its string
            // form.
            XmlDocument ret = new XmlDocument();
            ret.LoadXml(retxml.ToString());
            return ret;
        }

        /// <summary>
        /// 静态码支付
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="auth_code"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument PayV2(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Static-code flow: nothing is decoded locally; auth_code travels as staticQr and the
            // service returns the transaction token.
            XDocument retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement bodyxml = new XElement("RETURN_DATA");
            retxml.Root.Add(new XElement("BODY", bodyxml));
            string resultstr = "";
            try
            {
                // Unlike Pay, the body carries no transactionToken, since the token only exists
                // after this call.
                var param = new Dictionary<string, Object>{
                    {"merchantId",mch_id},
                    {"terminalId",rec_device},
                    {"transactionId",order_id},
                };
                var productList = new List<Dictionary<string, string>>() { new Dictionary<string, string> {
                    { "productId","1"},
                    { "productName","1"},
                    { "price",(Convert.ToDecimal(money)/100).ToString()},
                    { "quantity","1"},
                    { "productCategory","1"},
                    { "unit","1"},
                    { "taxRate","1"},
                    { "discount","1"},
                } };
                param.Add("productList", productList);
                param.Add("currency", "CNY-T");
                param.Add("requestTime", DateTime.Now.ToString());
                param.Add("requestId", order_id);
                // The raw scanned text, including its http prefix, is sent as staticQr.
                param.Add("staticQr", auth_code);
                param.Add("unpaidAmount", (discountableMoney / 100).ToString());
                param.Add("offlineDiscountsAmount", ((Convert.ToDecimal(money) - discountableMoney) / 100).ToString());
                var requestJson = JsonConvert.SerializeObject(param);
                var bodyEncrypt = AES.Encrypt(requestJson, pdk);
                var header = new Dictionary<string, string> { };
                string EncryptKey;
                header.Add("secret", secret);
                header.Add("signature", Convert.ToBase64String(RSAFromPkcs8.SignData(bodyEncrypt, privateKey)));
                NoPay.Submit.Log("JYPay", order_id + "======支付实体卡请求原始报文：" + requestJson);
                // Static codes use their own endpoint under /requestMerchant/static.
                resultstr = HttpHelper.HttpPost(url + "/api/v1/transaction/requestMerchant/static", bodyEncrypt, header, pdk, out EncryptKey);
                NoPay.Submit.Log("JYPay", order_id + "======支付实体卡响应报文：" + resultstr);
                var jobjresult = JsonConvert.DeserializeObject<payResponse>(resultstr);
                // Polling starts only for code "200" with password not equal to true; a missing
                // password value counts as not true. A password of true, or any other code, falls
                // through to the failure envelope below.
                if (jobjresult?.code == "200")
                {
                    if (jobjresult?.password != true)
                    {
                        // The returned token is stored on the record before polling so later
                        // queries and refunds can use it.
                        pr.AuthCode = jobjresult?.transactionToken;
                        return Inquire(order_id, "", auth_type, "", jobjresult?.transactionToken, true);
                    }

                }
                // Reached when the code is not "200" or the reply has password set to true.
                retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + XmlText(jobjresult?.failureReason + "_；" + jobjresult?.msg + "_" + EncryptKey) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            catch (WebException we)
            {
                NoPay.Submit.Log("AgricultureBank_RSA_Echase", order_id + "======客户端网络异常：" + we.Message + we.InnerException?.Message);
                var submit = new NORVADEX.Pay.EvroLin.PayRecord.QueryRecord();
                // pr.AuthCode here holds whatever the caller passed in, since this method only
                // sets it after a "200" reply.
                return Inquire(order_id, "", auth_type, "", pr.AuthCode, true);
            }
            catch (Exception e)
            {
                retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + XmlText(e.Message + e.InnerException?.Message + resultstr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument ret = new XmlDocument();
            ret.LoadXml(retxml.ToString());
            return ret;
        }

        /// <summary>
        /// 订单查询
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string transactionToken,bool isFor = false)
        {
            // Queries a payment by token and order id, once or repeatedly, and returns the last
            // result envelope.
            XDocument retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement bodyxml = new XElement("RETURN_DATA");
            retxml.Root.Add(new XElement("BODY", bodyxml));
            string resultstr = "";
            try
            {
                // Without isFor one attempt is made; with it the LMPollingTimes app setting is
                // used, defaulting to 45. A non-numeric setting throws a FormatException, which
                // becomes a query internal error.
                int times = 1;
                if(isFor)
                {
                    string LMPollingTimes = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                    times = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }
                // The loop ends on success (break), on a final failure (times set to -1), or when
                // attempts run out, leaving the last pending failure envelope as the result.
                while (times > 0)
                {
                    string EncryptKey;
                    // The check sits inside the loop, so a blank token fails on the first attempt
                    // before any request is made.
                    if (string.IsNullOrWhiteSpace(transactionToken))
                    {
                        throw new Exception("缓存支付码已失效！");
                    }
                    // requestId appends the current millisecond (0–999) to order_id so that
                    // attempts differ; for example "A100" at .057 s gives "A10057".
                    var param = new Dictionary<string, Object>{
                    {"transactionToken",transactionToken},
                    {"transactionId",order_id},
                    {"requestId",order_id+DateTime.Now.Millisecond},
                    {"sync","1"},
                };
                    var requestJson = JsonConvert.SerializeObject(param);
                    var bodyEncrypt = AES.Encrypt(requestJson, pdk);
                    var header = new Dictionary<string, string> { };
                    header.Add("secret", secret);
                    header.Add("signature", Convert.ToBase64String(RSAFromPkcs8.SignData(bodyEncrypt, privateKey)));
                    NoPay.Submit.Log("JYPay", order_id + "======查询请求原始报文：" + requestJson);
                    resultstr = HttpHelper.HttpPost(url + "/api/v1/transaction/request/query", bodyEncrypt, header, pdk, out EncryptKey);
                    NoPay.Submit.Log("JYPay", order_id + "======查询响应报文：" + resultstr);
                    var jobjresult = JsonConvert.DeserializeObject<payResponse>(resultstr);
                    // Success requires deductionResult "success" and code "200", the same test Pay
                    // uses.
                    if (jobjresult?.deductionResult == "success" && jobjresult.code == "200")
                    {
                        retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                        bodyxml = new XElement("RETURN_DATA");
                        retxml.Root.Add(new XElement("BODY", bodyxml));
                        bodyxml.Add(new XElement("return_code", "SUCCESS"));
                        bodyxml.Add(new XElement("return_msg", ""));
                        bodyxml.Add(new XElement("order_id", order_id));
                        bodyxml.Add(new XElement("pay_detail", ""));
                        bodyxml.Add(new XElement("pay_nd", jobjresult?.transactionId));
                        bodyxml.Add(new XElement("money_type", "CNY"));
                        // totalAmount is in yuan and is converted to cents, so "12.34" gives
                        // 1234.00.
                        bodyxml.Add(new XElement("money", Convert.ToDecimal(jobjresult?.totalAmount) * 100));
                        bodyxml.Add(new XElement("pay_info", "APP_查询"));
                        bodyxml.Add(new XElement("payment", GetPayType(jobjresult?.paymentMethod)));

                        // Also ends the loop, so no further attempt follows even though times was
                        // positive.
                        times = -1;

                        string BalanceStr = "";
                        int SubsidizedAmount = 0;
                        // Same pay_detail layout as in Pay: cash, platform subsidy, and a merchant
                        // subsidy fixed at 0.
                        BalanceStr = BalanceStr + @"{""0"" : { ""type"" : 0, ""code"" : ""0"", ""name"" : ""现金"", ""money"" : " + jobjresult.balanceUsed + " }";
                        BalanceStr = BalanceStr + @",""1"" : { ""type"" : 1, ""code"" : ""1"", ""name"" : ""平台补贴金额"", ""money"" : " + jobjresult.couponUsed + "  }";
                        BalanceStr = BalanceStr + @",""2"" : { ""type"" : 2, ""code"" : ""2"", ""name"" : ""商户补贴金额"", ""money"" : " + SubsidizedAmount + "  }";

                        if (string.Empty != BalanceStr)
                        {
                            BalanceStr = BalanceStr + "}";
                        }

                        bodyxml.Add(new XElement("pay_detail", BalanceStr));
                        break;
                    }
                    else if ((jobjresult?.code == "200" && jobjresult?.deductionResult != "success") || jobjresult?.code == "202" || jobjresult?.code == "408")
                    {
                        // Pending: waits 2 s, then keeps a failure envelope in case this turns out
                        // to be the last attempt. With 45 attempts that adds up to about 90 s of
                        // sleeping alone.
                        System.Threading.Thread.Sleep(2000);
                        retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + XmlText(jobjresult?.failureReason + "_；" + jobjresult?.msg + "_" + EncryptKey) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        times--;
                    }
                    else
                    {
                        // Any other reply, including one that does not deserialize, is final and
                        // stops polling.
                        retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + XmlText(jobjresult?.failureReason + "_；" + jobjresult?.msg + "_" + EncryptKey) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        times = -1;
                    }
                }
            }
            catch (WebException we)
            {
                // A network error stops polling at once and is reported without a retry.
                retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + XmlText(we.Message + we.InnerException?.Message + resultstr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + XmlText(e.Message + e.InnerException?.Message + resultstr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument ret = new XmlDocument();
            ret.LoadXml(retxml.ToString());
            return ret;
        }

        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="refund_id">退款流水</param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument RefundInquire(string refund_id, string pay_nd, string auth_type, string rec_organ,string order_id, string transactionToken)
        {
            // Queries one refund, with a single request, and reports it as success only when the
            // refund status is "success".
            XDocument retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement bodyxml = new XElement("RETURN_DATA");
            retxml.Root.Add(new XElement("BODY", bodyxml));
            string resultstr = "";
            try
            {
                // A refund can only be looked up with the token saved from the original payment.
                if (string.IsNullOrWhiteSpace(transactionToken))
                {
                    throw new Exception("缓存支付码已失效！");
                }
                string LMPollingTimes = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                int times = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                string EncryptKey;
                // requestId appends the current millisecond to refund_id, as Inquire does with
                // order_id.
                var param = new Dictionary<string, Object>{
                    {"transactionToken",transactionToken},
                    {"transactionId",order_id},
                    {"refundId",refund_id},
                    {"requestId",refund_id+DateTime.Now.Millisecond},
                    {"sync","1"},
                };
                var requestJson = JsonConvert.SerializeObject(param);
                var bodyEncrypt = AES.Encrypt(requestJson, pdk);
                var header = new Dictionary<string, string> { };
                header.Add("secret", secret);
                header.Add("signature", Convert.ToBase64String(RSAFromPkcs8.SignData(bodyEncrypt, privateKey)));
                NoPay.Submit.Log("JYPay", refund_id + "======退款查询请求原始报文：" + requestJson);
                resultstr = HttpHelper.HttpPost(url + "/api/v1/refund/request/query", bodyEncrypt, header, pdk, out EncryptKey);
                NoPay.Submit.Log("JYPay", refund_id + "======退款查询响应报文：" + resultstr);
                var jobjresult = JsonConvert.DeserializeObject<refundRelation>(resultstr);
                // The reply is read as refundRelation, whose fields sit under data rather than at
                // the top level.
                if (jobjresult?.data?.refundStatus == "success")
                {
                    retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                    bodyxml = new XElement("RETURN_DATA");
                    retxml.Root.Add(new XElement("BODY", bodyxml));
                    bodyxml.Add(new XElement("return_code", "SUCCESS"));
                    bodyxml.Add(new XElement("return_msg", ""));
                    bodyxml.Add(new XElement("order_id", order_id));
                    bodyxml.Add(new XElement("pay_detail", ""));
                    bodyxml.Add(new XElement("pay_nd", jobjresult?.data?.transactionId));
                    bodyxml.Add(new XElement("money_type", "CNY"));
                    // refundAmount is in yuan and is reported in cents, so "4.00" gives 400.00.
                    bodyxml.Add(new XElement("money", Convert.ToDecimal(jobjresult?.data?.refundAmount) * 100));
                    bodyxml.Add(new XElement("pay_info", "APP_退款查询"));
                    bodyxml.Add(new XElement("payment", GetPayType("")));

                }
                else
                {
                    // Any status other than "success", pending included, is reported as a query
                    // failure.
                    retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>查询失败:" + XmlText(jobjresult?.data?.failureReason + "_；" + jobjresult?.msg + "_" + EncryptKey) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException we)
            {
                // Network errors are reported directly; this method never retries.
                retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + XmlText(we.Message + we.InnerException?.Message + resultstr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + XmlText(e.Message + e.InnerException?.Message + resultstr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument ret = new XmlDocument();
            ret.LoadXml(retxml.ToString());
            return ret;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">退款订单号</param>
        /// <param name="order_id">订单号</param>
        /// <param name="money">订单总额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">退款方式 1-支付码 2-公众服务</param>
        /// <param name="rec_organ">门店门店编码</param>
        /// <param name="rec_device">收款设备编号</param>
        /// <param name="rec_man">收款员编码</param>
        /// <param name="reason">退款原因</param> 
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason, string transactionToken)
        {
            // Sends a refund for a paid order unless the cache says one was already made, and
            // confirms anything that is not an immediate success through RefundInquire.
            XDocument retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement bodyxml = new XElement("RETURN_DATA");
            retxml.Root.Add(new XElement("BODY", bodyxml));
            string resultstr = "";
            try
            {
                // When RefundCache.GetRefundRedis returns true for this refund_id, order_id and
                // pay_nd, no new refund is sent and the existing one is queried instead.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    return RefundInquire(refund_id, pay_nd, auth_type, "", order_id, transactionToken);
                }

                // Without the payment's token the refund cannot be addressed, so this fails before
                // any request is made.
                if (string.IsNullOrWhiteSpace(transactionToken))
                {
                    throw new Exception("缓存支付码已失效！");
                }
                // Example: money 1000 with refund_fee 1000 gives "full"; refund_fee 400 gives
                // "partial".
                var param = new Dictionary<string, Object>{
                    {"merchantId",mch_id},
                    {"terminalId",rec_device},
                    {"transactionToken",transactionToken},
                    {"transactionId",order_id},
                    {"refundId",refund_id},
                    {"refundType",refund_fee == money ? "full" : "partial"},
                };
                // The refund amount is refund_fee, in cents; the type is "full" only when that is
                // the whole order amount.
                param.Add("refundAmount", (Convert.ToDecimal(refund_fee) / 100).ToString());
                param.Add("refundReason","退款");

                // The single placeholder product line carries the refund amount as its price, so
                // refund_fee 400 becomes "4".
                var productList = new List<Dictionary<string, string>>() { new Dictionary<string, string> {
                    { "productId","1"},
                    { "productName","1"},
                    { "price",(Convert.ToDecimal(refund_fee)/100).ToString()},
                    { "quantity","1"},
                    { "productCategory","1"},
                    { "unit","1"},
                    { "taxRate","1"},
                    { "discount","1"},
                } };
                param.Add("productList", productList);
                param.Add("currency", "CNY-T");

                // sync is the number 0 here, while the query calls send the string "1". The body
                // also has a signature field with fixed text, separate from the signature header.
                param.Add("sync", 0);
                param.Add("requestId", refund_id);
                param.Add("signature", "Refund");

                var requestJson = JsonConvert.SerializeObject(param);
                var bodyEncrypt = AES.Encrypt(requestJson, pdk);
                var header = new Dictionary<string, string> { };
                header.Add("secret", secret);
                header.Add("signature", Convert.ToBase64String(RSAFromPkcs8.SignData(bodyEncrypt, privateKey)));
                string EncryptKey;
                NoPay.Submit.Log("JYPay", order_id + "======退款请求原始报文：" + requestJson);
                // Refunds post to /api/v1/refund/request; RefundInquire uses the /query path below
                // it.
                resultstr = HttpHelper.HttpPost(url + "/api/v1/refund/request", bodyEncrypt, header, pdk, out EncryptKey);
                NoPay.Submit.Log("JYPay", order_id + "======退款响应报文：" + resultstr);
                var jobjresult = JsonConvert.DeserializeObject<refundRelation>(resultstr);
                if (jobjresult?.data?.refundStatus == "success")
                {
                    retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                    bodyxml = new XElement("RETURN_DATA");
                    retxml.Root.Add(new XElement("BODY", bodyxml));
                    bodyxml.Add(new XElement("return_code", "SUCCESS"));
                    bodyxml.Add(new XElement("return_msg", ""));
                    bodyxml.Add(new XElement("order_id", order_id));
                    bodyxml.Add(new XElement("pay_detail", ""));
                    bodyxml.Add(new XElement("pay_nd", jobjresult?.data?.transactionId)); bodyxml.Add(new XElement("money_type", "CNY"));
                    // money echoes the order total passed in, not refund_fee.
                    bodyxml.Add(new XElement("money", money));
                    bodyxml.Add(new XElement("pay_info", "农行_退款"));
                    bodyxml.Add(new XElement("payment", GetPayType("")));
                }
                else
                {
                    // Any other reply, null included, hands over to RefundInquire, which makes one
                    // query and reports its result.
                    return RefundInquire(refund_id, pay_nd, auth_type, "", order_id, transactionToken);
                }
            }
            catch (WebException we)
            {
                // Network errors during the refund request are reported without a follow-up query.
                retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + XmlText(we.Message + we.InnerException?.Message + resultstr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + XmlText(e.Message + e.InnerException?.Message + resultstr) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument ret = new XmlDocument();
            ret.LoadXml(retxml.ToString());
            return ret;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="order_id">商户自定义订单号</param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {

            XDocument retxml = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement bodyxml = new XElement("RETURN_DATA");
            retxml.Root.Add(new XElement("BODY", bodyxml));
               
            XmlDocument ret = new XmlDocument();
            ret.LoadXml(retxml.ToString());
            return ret;
        }

        /// <summary>
        /// Seconds since the Unix epoch in UTC as a decimal string; Convert.ToInt64 rounds the
        /// fractional seconds to the nearest whole number, with ties going to the even value.
        /// </summary>
        public string GetTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }

        /// <summary>
        /// Builds a query-style string of key=value pairs, sorted by key and joined with "&amp;",
        /// leaving out pairs whose value is null or empty. Example: {b:"2", a:"1", c:""} gives
        /// "a=1&amp;b=2". Keys are ordered with the default string comparer.
        /// </summary>
        public static string getParamSrc(Dictionary<string, string> param)
        {

            Dictionary<string, string> sortedParams = new Dictionary<string, string>();
            var dic = from objDic in param orderby objDic.Key select objDic;
            StringBuilder content = new StringBuilder();
            // Becomes true once a pair has been written, so "&" goes only between pairs and never
            // before the first.
            bool first = false;
            foreach (KeyValuePair<string, string> item in dic)
            {
                String key = item.Key;
                String val = item.Value;

                if (val != null && key != null && !val.Equals(""))
                {
                    if (first)
                    {
                        content.Append("&");
                    }
                    else
                    {
                        first = true;
                    }
                    content.Append(key).Append("=").Append(val);
                }
            }

            return content.ToString();

        }

        /// <summary>
        /// Every input, null or empty included, returns the same label, because the switch has only
        /// a default branch.
        /// </summary>
        private string GetPayType(string payType)
        {
            switch (payType)
            {
                default:
                    return "刷卡支付";
            }
        }

        /// <summary>
        /// Escapes characters such as &lt;, &gt;, &amp; and quotes so message text can be placed
        /// inside the XML literals built by string concatenation above.
        /// </summary>
        private static string XmlText(string value)
        {
            return System.Security.SecurityElement.Escape(value);
        }


    }
}
