/*
 * Handles payments, refunds and status queries for one store against a remote payment gateway, and
 * returns every outcome as a WU_ROOT XML document. The constructor decrypts a configuration file,
 * picks the org and merchant codes for the given store code, and resolves a terminal number. The
 * terminal number comes either from the store mapping or from GetTerm_no, which checks Redis, then
 * a local text file, and finally registers a new device remotely. Pay, Refund and the two query
 * methods each build a parameter dictionary, sign its key-sorted JSON form with the RSA key, post
 * it, and map the gateway's ret_code and status onto either a success RETURN_DATA body or an error
 * HEAD. Pending results from Pay and Refund go to Inquire or RefundInquire, which poll every two
 * seconds. The constructor must have filled the configuration fields before any other instance
 * method can build a valid request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Collections;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Net;
using System.IO;
using Utility.StackExchangeRedis;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.JLPay.Model;
using NORVADEX.Pay.EvroLin.PayRecord;
using System.Configuration;

namespace NORVADEX.Pay.EvroLin.JLPay
{
    public class Submit
    {
        /// <summary>
        /// Guards only the file write in KeyTxtAdd. Because it is per instance, it serializes
        /// writes made through the same Submit object and not across instances or processes.
        /// </summary>
        private object fileLock = new object();
        /// <summary>
        /// Selects how GetPayType labels the payment channel. It defaults to "0" when the config
        /// element is missing or empty.
        /// </summary>
        private string isacronym { get; set; }
        private string org_code { get; set; }
        private string appid { get; set; }
        private string mch_id { get; set; }
        private string term_no { get; set; }
        /// <summary>
        /// PRIVATE_KEY is the RSA key passed to Sign for every pay, query and refund request.
        /// SM2PRIVATE_KEY signs only the device-registration request in GetTerm_no.
        /// </summary>
        private string PRIVATE_KEY { get; set; }
        private string SM2PRIVATE_KEY { get; set; }
        /// <summary>
        /// Termno_URL is used as the complete registration endpoint. url is a base to which each
        /// operation appends its own path, such as "/api/pay/micropay".
        /// </summary>
        private string Termno_URL { get; set; }
        private string url { get; set; }
        /// <summary>
        /// A value of "1" takes the terminal number from the store mapping. Any other value,
        /// including the default "0", resolves it through GetTerm_no.
        /// </summary>
        private string orgtype { get; set; }

        /// <summary>
        /// Parsed from the CodeRelation element. It stays null when that element is absent or
        /// empty.
        /// </summary>
        private List<CodeRelation> CodeRelationList { get; set; }
        /// <summary>
        /// recorgan is the store code matched against CodeRelation.Code, and filename is the
        /// encrypted configuration file.
        /// </summary>
        public Submit(string recorgan, string filename)
        {
            XElement xmlRoot = null;

            try
            {
                // The local MAC address is passed as the decryption key argument. A null result
                // leaves every field unset, and the constructor returns without throwing.
                xmlRoot = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xmlRoot != null)
                {

                    // A missing or empty element falls back to "0". A present value is trimmed,
                    // while the plain fields read below keep their text untrimmed.
                    orgtype = xmlRoot.Element("orgtype") == null || string.IsNullOrEmpty(xmlRoot.Element("orgtype").Value) ? "0" : xmlRoot.Element("orgtype").Value.Trim();

                    isacronym= xmlRoot.Element("isacronym") == null || string.IsNullOrEmpty(xmlRoot.Element("isacronym").Value) ? "0" : xmlRoot.Element("isacronym").Value.Trim();
                    org_code = xmlRoot.Element("org_code")?.Value;
                    url = xmlRoot.Element("url")?.Value;
                    mch_id = xmlRoot.Element("mch_id")?.Value;
                    appid = xmlRoot.Element("appid")?.Value;
                    PRIVATE_KEY = xmlRoot.Element("PRIVATE_KEY")?.Value;
                    SM2PRIVATE_KEY = xmlRoot.Element("SM2PRIVATE_KEY")?.Value;
                    Termno_URL = xmlRoot.Element("Termno_URL")?.Value;
                    // When present, the store mapping overrides the top-level org_code and mch_id.
                    // This must happen before the terminal number is resolved, because GetTerm_no
                    // builds its cache key and registration request from mch_id.
                    var codeRelationJson = xmlRoot.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(codeRelationJson))
                    {
                        List<CodeRelation> relations = JsonConvert.DeserializeObject<List<CodeRelation>>(codeRelationJson);
                        this.CodeRelationList = relations;
                        // Matching is exact and the first match wins, so if two entries share a
                        // Code only the first is used. No match throws, and the catch below wraps
                        // that exception.
                        var codeRelation = relations.FirstOrDefault(x => x.Code == recorgan);
                        if (codeRelation == null)
                            throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        org_code = codeRelation.org_code;
                        mch_id = codeRelation.mch_id;
                    }
                    // This branch needs CodeRelation to have been present. With no list the lookup
                    // throws and surfaces as the wrapped configuration error, and a matching entry
                    // without term_no leaves term_no null.
                    if (orgtype == "1")
                    {
                        term_no = CodeRelationList.FirstOrDefault(x => x.Code == recorgan)?.term_no;
                    }
                    else
                    {
                        term_no = GetTerm_no();
                    }
                }
            }
            catch (Exception ee)
            {
                // Every failure, including store-not-found and device-registration errors, reaches
                // callers as one Exception. Its message joins a fixed prefix, the inner message
                // and that exception's own inner message.
                throw new Exception("加载配置出错,请检查" + ee.Message + ee.InnerException?.Message);
            }

        }


        /// <summary>
        /// Resolves the terminal number in three tiers: Redis, then the local file, then remote
        /// device registration. A value found below Redis is written back to Redis, and a value
        /// found in Redis refills the file when the file is missing or empty, so both stores end up
        /// holding it.
        /// </summary>
        public string GetTerm_no()
        {
            try
            {
                // The same key names the Redis entry and the file. For example, mch_id "M001"
                // gives Redis key "JLPay_M001" and file "JLPay_M001.txt" in the application base
                // directory.
                var KEY = "JLPay_" + mch_id;

                CsRedisHelper csredis = new CsRedisHelper(RedisDB.Term_no);
                var termno = csredis.StringGet(KEY);


                if (string.IsNullOrWhiteSpace(termno))
                {
                    termno = KeyTxtselect(KEY);
                    if (string.IsNullOrWhiteSpace(termno))
                    {
                        Dictionary<string, string> bizContent = new Dictionary<string, string>();
                        bizContent.Add("merch_no", mch_id);//商户编号
                        bizContent.Add("device_type", "qrcode");//终端类型

                        #region 终端请求
                        // Whole seconds since the Unix epoch, as produced by GetTimeStamp.
                        string timestamp = GetTimeStamp();//10位纯数字，单位到秒
                        // The Guid "N" format is already 32 hex digits, so Substring(0, 32) keeps
                        // the whole value.
                        string nonceStr = Guid.NewGuid().ToString("N").Substring(0, 32);//32位十六进制字符串
                        // The signed text is five newline-terminated lines: method, path,
                        // timestamp, nonce and JSON body. The body line must match the posted body
                        // byte for byte. That holds because both come from serializing the same
                        // dictionary with unchanged insertion order.
                        string prestr = "POST\n" + "/open/merch/access/device/add\n" + timestamp + "\n" + nonceStr + "\n" + JsonConvert.SerializeObject(bizContent) + "\n";
                        string signStr = GetSM3WithSM2WithDer(prestr);
                        Dictionary<string, string> dicHeader = new Dictionary<string, string>
                        {
                            ["x-jlpay-appid"] = appid,
                            ["x-jlpay-nonce"] = nonceStr,
                            ["x-jlpay-timestamp"] = timestamp,
                            ["x-jlpay-sign-alg"] = "SM3WithSM2WithDer",
                            ["x-jlpay-sign"] = signStr
                        };
                        var body = JsonConvert.SerializeObject(bizContent);
                        EvroLin.NoPay.Submit.Log("JLPay", "终端加机请求报文：" + body);
                        var returnJson = HttpHelper.HttpPost(Termno_URL, body, null, dicHeader);
                        EvroLin.NoPay.Submit.Log("JLPay", "终端加机响应报文：" + returnJson);
                        var deviceResponse = JsonConvert.DeserializeObject<deviceResponse>(returnJson);
                        // Only ret_code "00000" counts as success. A null deserialized response
                        // falls to the else branch through null propagation and throws with an
                        // empty message suffix.
                        if (deviceResponse?.ret_code == "00000")
                        {
                            termno = deviceResponse?.term_no;
                            if (!string.IsNullOrWhiteSpace(termno))
                            {
                                // A successful registration writes the file first, overwriting it,
                                // and then Redis after the branch. An empty term_no in a
                                // successful reply is treated as failure, and nothing is cached.
                                this.KeyTxtAdd(termno, KEY, true);
                            }
                            else
                            {
                                throw new Exception("终端加机失败，未获取到终端号！");
                            }
                        }
                        else
                        {
                            throw new Exception("终端加机失败！" + deviceResponse?.ret_msg);
                        }
                        #endregion
                    }
                    // This is reached both for file hits and for fresh registrations, so Redis is
                    // refilled from whichever tier supplied the value.
                    csredis.StringSet(KEY, termno);
                }
                else
                {
                    // Redis hit: the file is written only when it reads as empty or missing, so an
                    // existing file keeps its content.
                    if (string.IsNullOrWhiteSpace(KeyTxtselect(KEY)))
                        KeyTxtAdd(termno, KEY);
                }

                return termno;
            }
            catch (Exception ee)
            {

                throw ee;
            }


        }

        /// <summary>
        /// money is sent as the integer string in total_fee, so 1250 becomes "1250". A success
        /// document carries RETURN_DATA with return_code SUCCESS. A failure carries a HEAD with
        /// TYPE, CODE, TITLE and MESSAGE and an empty BODY.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {

            XDocument xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement par = new XElement("RETURN_DATA");
            xmlroot.Root.Add(new XElement("BODY", par));

           
            var body = "";
            XmlDocument doc = new XmlDocument();
            try
            {
                Dictionary<string, string> sortParams = new Dictionary<string, string>();
                sortParams["org_code"] = org_code;

                sortParams["mch_id"] = mch_id;
                sortParams["term_no"] = term_no;
                // The first 20 of the 32 hex digits of a new GUID give a fresh nonce for each
                // request.
                sortParams.Add("nonce_str", Guid.NewGuid().ToString("N").Substring(0, 20));
                sortParams.Add("out_trade_no", order_id);
                sortParams.Add("body", "嘉联支付");
                sortParams.Add("attach", "商品");
                sortParams.Add("total_fee", money.ToString());
                sortParams.Add("mch_create_ip", Common.IPHelper.getIPAddr());
                sortParams.Add("auth_code", auth_code);
                // The signature covers the key-sorted copy serialized as JSON. The posted body is
                // the unsorted dictionary with sign appended last, so the two differ in field
                // order.
                var sortsourcestr = getParamSrc(sortParams);
                sortParams.Add("sign", Sign(JsonConvert.SerializeObject(sortsourcestr), PRIVATE_KEY, "UTF-8"));

                var data = JsonConvert.SerializeObject(sortParams);
                EvroLin.NoPay.Submit.Log("JLPay", order_id + "======支付请求报文：" + data);

                body = HttpHelper.HttpPost(url + "/api/pay/micropay", data);
                EvroLin.NoPay.Submit.Log("JLPay", order_id + "======支付响应报文：" + body);
                var payResponse = JsonConvert.DeserializeObject<payResponse>(body);
                // Status "2" is treated as paid and "1" as still pending. Any other combination,
                // including a null response, becomes a failure HEAD.
                if (payResponse?.ret_code == "00" && payResponse?.status == "2")
                {
                    xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    par = new XElement("RETURN_DATA");
                    xmlroot.Root.Add(new XElement("BODY", par));
                    par.Add(new XElement("return_code", "SUCCESS"));
                    par.Add(new XElement("return_msg", ""));
                    par.Add(new XElement("order_id", order_id));
                    par.Add(new XElement("pay_detail", ""));
                    par.Add(new XElement("pay_nd", payResponse?.transaction_id));
                    par.Add(new XElement("money_type", "CNY"));
                    // The reported amount is the gateway's total_fee from the response, not the
                    // money argument.
                    par.Add(new XElement("money", payResponse?.total_fee.ToString()));
                    par.Add(new XElement("pay_info", "嘉联_支付"));
                    par.Add(new XElement("payment", GetPayType(payResponse?.pay_type)));

                }
                else if (payResponse?.ret_code == "00" && payResponse?.status == "1")
                {
                    //如果嘉联返回支付中，这边进行查询
                    return this.Inquire(order_id, "", auth_type, "", true);
                }
                else
                {
                    xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + payResponse?.ret_msg + "_" + payResponse?.ret_code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (WebException ee)
            {
                // After a network error the charge may have gone through without a reply arriving.
                // So instead of reporting failure, the order is polled with isFor true, up to the
                // configured number of attempts.
                EvroLin.NoPay.Submit.Log("CQPayRSA_Echase", order_id + "======客户端网络异常：" + ee.Message + ee.InnerException?.Message);
                //如果是网络异常说明未收到响应报文，这里做下查询
                QueryRecord queryRecord = new QueryRecord();
                return this.Inquire(order_id, "", auth_type, "", true);

            }
            catch (Exception ee)
            {
                // The exception text and any response body are escaped with
                // SecurityElement.Escape, so characters such as < or & cannot break the
                // XDocument.Parse call.
                xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ee.Message + ee.InnerException?.Message + body) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }

            // Round-trips through a string to turn the LINQ XDocument into the XmlDocument type
            // callers receive.
            doc.LoadXml(xmlroot.ToString());

            return doc;

        }

        /// <summary>
        /// With isFor false, one query is made and a pending reply is returned as a failure HEAD
        /// after one sleep. With isFor true, polling uses the LMPollingTimes app setting.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ,bool isFor = false)
        {
            XDocument xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement par = new XElement("RETURN_DATA");
            xmlroot.Root.Add(new XElement("BODY", par));
           
            var body = "";
            try
            {
                int loopcount =1; //轮询次数
                if (isFor)
                { var LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
               
                    // An unset or empty setting gives 45 attempts. With a 2-second sleep after
                    // each pending reply, that is about 90 seconds of waiting before giving up. A
                    // non-numeric setting makes Convert.ToInt32 throw, which is reported as an
                    // internal query error.
                    loopcount = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                
                }

                // Exit is driven by loopcount. Success and non-pending replies set it to -1 and
                // continue, so the while test ends the loop with xmlroot holding the last result.
                while (loopcount > 0)
                {
               
                    Dictionary<string, string> sortParams = new Dictionary<string, string>();
                    sortParams["org_code"] = org_code;
                    sortParams["mch_id"] = mch_id;
                    sortParams.Add("nonce_str", Guid.NewGuid().ToString("N").Substring(0, 20));
                    sortParams.Add("out_trade_no", order_id);
                    var sortsourcestr = getParamSrc(sortParams);
                    sortParams.Add("sign", Sign(JsonConvert.SerializeObject(sortsourcestr), PRIVATE_KEY, "UTF-8"));

                    var data = JsonConvert.SerializeObject(sortParams);
                    EvroLin.NoPay.Submit.Log("JLPay", order_id + "======查询请求报文：" + data);

                    body = HttpHelper.HttpPost(url + "/api/pay/chnquery", data);
                    EvroLin.NoPay.Submit.Log("JLPay", order_id + "======查询响应报文：" + body);
                    var queryResponse = JsonConvert.DeserializeObject<queryResponse>(body);
                    // Same success mapping as Pay, with the amount and transaction id taken from
                    // the query reply.
                    if (queryResponse?.ret_code == "00" && queryResponse?.status == "2")//交易成功
                    {
                        xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        par = new XElement("RETURN_DATA");
                        xmlroot.Root.Add(new XElement("BODY", par));
                        par.Add(new XElement("return_code", "SUCCESS"));
                        par.Add(new XElement("return_msg", ""));
                        par.Add(new XElement("order_id", order_id));
                        par.Add(new XElement("pay_detail", ""));
                        par.Add(new XElement("pay_nd", queryResponse?.transaction_id));
                        par.Add(new XElement("money_type", "CNY"));
                        par.Add(new XElement("money", queryResponse?.total_fee.ToString()));
                        par.Add(new XElement("pay_info", "嘉联_查询"));
                        par.Add(new XElement("payment", GetPayType(queryResponse?.pay_type)));
                        loopcount = -1;
                        continue;

                    }
                    else if (queryResponse?.ret_code == "00" && queryResponse?.status == "1")//交易中，则再次轮询
                    {
                        // Each pending reply uses up one attempt and stores a failure HEAD, which
                        // is what the method returns if attempts run out.
                        loopcount--;
                        xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponse?.ret_msg + "_" + queryResponse?.ret_code + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // Blocks the calling thread for 2 seconds, including after the final
                        // attempt.
                        System.Threading.Thread.Sleep(2000);
                        continue;
                    }
                    else //返回异常，轮询结束
                    {
                        xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponse?.ret_msg + "_" + queryResponse?.ret_code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        loopcount = -1;
                        continue;
                    }

                }
            }

            catch (WebException ee)
            {
                // Unlike Pay, a network failure here is not retried. It ends polling and is
                // reported as a network-error HEAD that includes any body already received.
                xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ee.Message + ee.InnerException?.Message + body) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ee)
            {
                xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ee.Message + ee.InnerException?.Message + body) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlroot.ToString());
            return doc;

        }

        /// <summary>
        /// Always polls with the configured count, defaulting to 45. It queries by order_id through
        /// the same endpoint as Inquire, so the status read is that of the original transaction.
        /// </summary>
        public XmlDocument RefundInquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement par = new XElement("RETURN_DATA");
            xmlroot.Root.Add(new XElement("BODY", par));
            
            var body = "";
            try
            {

                var LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];

                // The same parsing rules as in Inquire: an empty setting gives 45, and a
                // non-numeric one throws into the internal-error branch.
                int loopcount = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);


                while (loopcount > 0)
                {
                    Dictionary<string, string> sortParams = new Dictionary<string, string>();
                    sortParams["org_code"] = org_code;
                    sortParams["mch_id"] = mch_id;
                    sortParams.Add("nonce_str", Guid.NewGuid().ToString("N").Substring(0, 20));
                    sortParams.Add("out_trade_no", order_id);
                    var sortsourcestr = getParamSrc(sortParams);
                    sortParams.Add("sign", Sign(JsonConvert.SerializeObject(sortsourcestr), PRIVATE_KEY, "UTF-8"));

                    var data = JsonConvert.SerializeObject(sortParams);
                    EvroLin.NoPay.Submit.Log("JLPay", order_id + "======查询请求报文：" + data);

                    body = HttpHelper.HttpPost(url + "/api/pay/chnquery", data);
                    EvroLin.NoPay.Submit.Log("JLPay", order_id + "======查询响应报文：" + body);
                    var queryResponse = JsonConvert.DeserializeObject<queryResponse>(body);
                    // Status "5" or "4" counts as refunded. Status "1" keeps polling, and anything
                    // else ends with a failure HEAD.
                    if ((queryResponse?.ret_code == "00" && queryResponse?.status == "5")||(queryResponse?.ret_code == "00" && queryResponse?.status == "4"))//退款成功
                    {
                        xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        par = new XElement("RETURN_DATA");
                        xmlroot.Root.Add(new XElement("BODY", par));
                        par.Add(new XElement("return_code", "SUCCESS"));
                        par.Add(new XElement("return_msg", ""));
                        par.Add(new XElement("order_id", order_id));
                        par.Add(new XElement("pay_detail", ""));
                        par.Add(new XElement("pay_nd", queryResponse?.transaction_id));
                        par.Add(new XElement("money_type", "CNY"));
                        par.Add(new XElement("money", queryResponse?.total_fee.ToString()));
                        par.Add(new XElement("pay_info", "嘉联_查询"));
                        par.Add(new XElement("payment", GetPayType(queryResponse?.pay_type)));
                        loopcount = -1;
                        continue;
                    }
                    else if (queryResponse?.ret_code == "00" && queryResponse?.status == "1")//交易中，则再次轮询
                    {
                        loopcount--;
                        xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponse?.ret_msg + "_" + queryResponse?.ret_code + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        System.Threading.Thread.Sleep(2000);
                        continue;
                    }
                    else //返回异常，轮询结束
                    {
                        xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponse?.ret_msg + "_" + queryResponse?.ret_code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        loopcount = -1;
                        continue;
                    }
                }
            }
            catch (WebException ee)
            {
                xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ee.Message + ee.InnerException?.Message + body) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ee)
            {
                xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ee.Message + ee.InnerException?.Message + body) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlroot.ToString());
            return doc;

        }


        /// <summary>
        /// refund_id becomes the new out_trade_no, order_id is sent as ori_out_trade_no, and
        /// refund_fee is the amount. The returned document has the same shape as Pay's.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)

        {
            XDocument xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement par = new XElement("RETURN_DATA");
            xmlroot.Root.Add(new XElement("BODY", par));
         
            var body = "";
            try
            {
                // When RefundCache.GetRefundRedis returns true for this refund_id, order_id and
                // pay_nd, no refund request is posted on this call. Instead, the order's status is
                // polled through RefundInquire.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    return RefundInquire(order_id, "", auth_type, "");
                }

                Dictionary<string, string> sortParams = new Dictionary<string, string>();
                sortParams["org_code"] = org_code;
                sortParams["mch_id"] = mch_id;
                // The refund carries the resolved terminal number, as Pay does. The query requests
                // leave it out.
                sortParams["term_no"] = term_no;
                sortParams.Add("nonce_str", Guid.NewGuid().ToString("N").Substring(0, 20));
                sortParams.Add("out_trade_no", refund_id);
                sortParams.Add("ori_out_trade_no", order_id);
                sortParams.Add("total_fee", refund_fee.ToString());
                sortParams.Add("mch_create_ip", Common.IPHelper.getIPAddr());

                var sortsourcestr = getParamSrc(sortParams);
                sortParams.Add("sign", Sign(JsonConvert.SerializeObject(sortsourcestr), PRIVATE_KEY, "UTF-8"));

                var data = JsonConvert.SerializeObject(sortParams);
                EvroLin.NoPay.Submit.Log("JLPay", order_id + "======退款请求报文：" + data);

                body = HttpHelper.HttpPost(url + "/api/pay/refund", data);
                EvroLin.NoPay.Submit.Log("JLPay", order_id + "======退款响应报文：" + body);
                var refundRelation = JsonConvert.DeserializeObject<refundRelation>(body);
                // Status "2" is mapped to success, and "1" hands off to RefundInquire for polling.
                // Other replies, including a null one, become a failure HEAD.
                if (refundRelation?.ret_code == "00" && refundRelation?.status == "2")
                {
                    xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    par = new XElement("RETURN_DATA");
                    xmlroot.Root.Add(new XElement("BODY", par));
                    par.Add(new XElement("return_code", "SUCCESS"));
                    par.Add(new XElement("return_msg", ""));
                    par.Add(new XElement("order_id", order_id));
                    par.Add(new XElement("pay_detail", ""));
                    par.Add(new XElement("pay_nd", refundRelation?.transaction_id));
                    par.Add(new XElement("money_type", "CNY"));
                    par.Add(new XElement("money", refundRelation?.total_fee.ToString()));
                    par.Add(new XElement("pay_info", "嘉联_退款"));
                    par.Add(new XElement("payment", GetPayType(refundRelation?.pay_type)));

                }
                else if (refundRelation?.ret_code == "00" && refundRelation?.status == "1")
                {
                    return RefundInquire(order_id, "", auth_type, "");
                }
                else
                {
                    xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + refundRelation?.ret_msg + "_" + refundRelation?.ret_code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }


            }

            catch (WebException ee)
            {
                // A network error during a refund is reported directly, without a follow-up query.
                xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ee.Message + ee.InnerException?.Message + body) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            catch (Exception ee)
            {
                xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ee.Message + ee.InnerException?.Message + body) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlroot.ToString());
            return doc;
        }

        /// <summary>
        /// Sends no gateway request. It returns a WU_ROOT whose BODY holds an empty RETURN_DATA
        /// with no return_code element.
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument xmlroot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement par = new XElement("RETURN_DATA");
            xmlroot.Root.Add(new XElement("BODY", par));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlroot.ToString());
            return doc;
        }

        //请求支付传入参数排序
        public static IDictionary<string, string> getParamSrc(Dictionary<string, string> sArray)
        {

            // Copies the entries into a new dictionary in ordinal key order, which is the order
            // the callers' JSON serialization then follows. For example, org_code, mch_id,
            // nonce_str and out_trade_no sort to mch_id, nonce_str, org_code, out_trade_no.
            IDictionary<string, string> paraSrc = new Dictionary<string, string>();
            String[] arrKeys = sArray.Keys.ToArray();
            // Ordinal comparison uses UTF-16 code units, so the order does not depend on culture.
            // For instance, mch_create_ip sorts before mch_id because 'c' comes before 'i'.
            Array.Sort(arrKeys, String.CompareOrdinal);
            foreach (string key in arrKeys)
            {
                var value = sArray[key];

                paraSrc.Add(key, value);
            }

            return paraSrc;
        }




        public string GetSM3WithSM2WithDer(string prestr)
        {

            // Signs with the SM2 key. Within this class, only the device-registration header in
            // GetTerm_no uses it.
            return Common.GmUtil.generateSmSign(prestr, SM2PRIVATE_KEY);

        }




        public static string Sign(string prestr, string key, string _input_charset)
        {


            // _input_charset names the text encoding and is passed straight through. Every call
            // here passes "UTF-8".
            return global::RSAClass.RSAFromPkcs8.signWithRSASHA256(prestr, key, _input_charset);


        }
        private string GetPayType(string payType)
        {
            var payTypeStr = "";
            // Unrecognised or null channel codes fall to the default label.
            switch (payType)
            {
                case "wxpay":
                    payTypeStr = "微信";
                    break;
                case "alipay":
                    payTypeStr = "支付宝";
                    break;
                case "unionpay":
                    payTypeStr = "银联";
                    break;
                default:
                    payTypeStr = "其他";
                    break;
            }
            // With wxpay, "0" prefixes the fixed brand text to the channel name, "1" returns the
            // channel name alone, and "2" returns only the brand text whatever the channel. Any
            // other value is returned as the label itself.
            if (isacronym=="0")
            { return "嘉联支付" + payTypeStr; }
            else if (isacronym == "1")
            { return payTypeStr; }
            else if (isacronym == "2")
            { return "嘉联支付"; }
            else { return isacronym; }
           
        }

        /**
        *获取当前时间戳
        */
        public static String GetTimeStamp()
        {
            // The elapsed UTC seconds are rounded to the nearest whole number by Convert.ToInt64.
            // For example, 86400.7 seconds after the epoch yields "86401".
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }


        /// <summary>
        /// 写操作
        /// </summary>
        public void KeyTxtAdd(string Key, string filePathtext, bool isAdd = true)
        {
            try
            {
                // Key is the content written, and filePathtext is the file name without its
                // extension. So KeyTxtAdd(termno, KEY) writes the terminal number into KEY +
                // ".txt" in the base directory.
                string textPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePathtext + ".txt");

                lock (fileLock)
                {
                    // A missing file is always created and written. An existing file is
                    // overwritten only when isAdd is true and is left untouched otherwise.
                    if (!File.Exists(textPath))
                    {
                        //.txt文件的创建
                        File.Create(textPath).Close();
                        File.WriteAllText(textPath, Key);
                    }
                    else if (isAdd)
                    {
                        File.WriteAllText(textPath, Key);
                    }
                }

            }
            catch (Exception ee)
            {
                throw ee;
            }

        }


        /// <summary>
        /// 读操作
        /// </summary>
        public string KeyTxtselect(string filePathtext)
        {
            try
            {
                // A missing file yields an empty string. GetTerm_no treats that, and
                // whitespace-only content, as a miss.
                string keyself = "";

                string textPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePathtext + ".txt");
                if (File.Exists(textPath))
                {

                    keyself = File.ReadAllText(textPath);

                }

                return keyself;
            }
            catch (Exception ee)
            {
                throw ee;
            }
        }
    }
}
