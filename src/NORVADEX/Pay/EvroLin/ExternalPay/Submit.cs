/*
 * Runs scan payments, order queries and refunds against a remote service and reports each result
 * as an XmlDocument envelope for the caller. The constructor loads merchant settings from a config
 * file into private fields and a SignUtil, and this must succeed before any request can be built.
 * Pay, Refund and Query each build a sorted parameter set, wrap it through ReqParams and send it
 * with HtptHeleper.HttpPost. The reply's encryptData goes through SignUtil and is parsed as
 * EncryptDataRoot, and its data field is parsed as EncryptDataRootData. Pay and Refund pass
 * status-3 results to Inquire, which calls Query; Pay also does this after a network error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.ExternalPay
{
    public class Submit
    {
        #region 参数

        /// <summary>
        /// Created only when the config root is read; it carries publickey, privateKeyPath and
        /// privateKeyPassword, and every request and reply passes through its methods, so if it is
        /// null each operation ends in its generic error branch.
        /// </summary>
        private Model.SignUtil SignUtil;

        private string merchantNo { get; set; }

        private string req_url { get; set; }

        private string channelId { get; set; }

        private string isupload { get; set; }

        private string publickey { get; set; }

        #endregion

        #region 商户初始化信息
        public Submit(string filename, string rec_organ)
        {
            XElement root = null;
            try
            {
                // DecryptFile gets the file name and this machine's GetMacAddress value; a null
                // root skips every assignment, leaving all settings null without raising an error
                // here.
                root = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (root != null)
                {
                    SignUtil = new Model.SignUtil();
                 
                    // Because of ?. the Trim call is skipped for a missing element, so the setting
                    // becomes null instead of throwing.
                    merchantNo = root.Element("merchantNo")?.Value.Trim();
                    req_url = root.Element("req_url")?.Value.Trim();
                    channelId = root.Element("channelId")?.Value.Trim();
                    publickey = root.Element("publickey")?.Value.Trim();
                    SignUtil.publickey = publickey;
                    // The configured path is appended to BaseDirectory with no separator added, so
                    // 'keys/m.pfx' under base '/srv/app/' gives '/srv/app/keys/m.pfx'; a missing
                    // element leaves just the base directory.
                    SignUtil.privateKeyPath = AppDomain.CurrentDomain.BaseDirectory + root.Element("privateKeyPath")?.Value.Trim(); 
                    SignUtil.privateKeyPassword = root.Element("privateKeyPassword")?.Value.Trim();
                    // Blank or missing isupload falls back to "0".
                    isupload = string.IsNullOrWhiteSpace(root.Element("isupload")?.Value.Trim()) ? "0" : root.Element("isupload")?.Value.Trim();
                }
            }
            catch (Exception e)
            {

                // Any failure while loading is rethrown as a plain Exception whose text joins the
                // original and inner messages.
                throw new Exception("加载配置出错,请检查" + e.Message + e.InnerException?.Message);
            }
        }
        #endregion
        #region 刷卡支付
        /// <summary>
        /// Sends one scan-payment request carrying the auth code and amount, then builds the
        /// result: SUCCESS data for status 0, the polling Inquire result for status 3 or a network
        /// error, and an error HEAD otherwise.
        /// </summary>
        public System.Xml.XmlDocument Pay(string auth_type, string order_id, string subject, decimal money, decimal discountableMoney,
            string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // On success the layout is WU_ROOT with an empty HEAD and BODY/RETURN_DATA; the
            // non-success branches that stay in this method replace docc with a HEAD holding TYPE,
            // CODE, TITLE and MESSAGE and an empty BODY, so callers tell outcomes apart by
            // return_code, not by CODE, which is 200 in both.
            XDocument docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement merdatabody = new XElement("RETURN_DATA");
            docc.Root.Add(new XElement("BODY", merdatabody));
            // Declared outside the try so the generic catch can add the raw reply to its error
            // message.
            string response = "";
            try
            {
                // Sorted keys make ReqParams serialize the fields in a fixed order, here authCode,
                // channelId, machinePayNumber, machineTime, merchantNo, transAccount.
                SortedDictionary<string, string> sParams = new SortedDictionary<string, string>();
                sParams.Add("channelId", channelId);
                sParams.Add("merchantNo", merchantNo);
                sParams.Add("machinePayNumber", order_id);
                sParams.Add("authCode", auth_code);
                sParams.Add("machineTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // The amount is sent as given, formatted by decimal.ToString under the current
                // culture.
                sParams.Add("transAccount", money.ToString());
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", order_id + "======支付待签：" + Newtonsoft.Json.JsonConvert.SerializeObject(sParams));
                // ReqParams replaces these plain fields with channelId, merchantNo, encryptData
                // and signData before HttpPost sends them as JSON.
                response = Model.HtptHeleper.HttpPost(req_url + "/ExternalController/scanPay2", ReqParams(sParams));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", order_id + "======支付返回responsestr：" + response);
                // Only the encryptData field of the reply is used; a reply without it throws
                // KeyNotFoundException, which the generic catch turns into an error document that
                // includes the raw reply.
                var jsonResu = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Object>>(response);//result就是构建好的对象
                // The string SignUtil returns here is itself JSON for EncryptDataRoot, whose data
                // field is a further JSON string for EncryptDataRootData.
                string encryptDataRoot = SignUtil.EnsignSHA256WithRSA(jsonResu["encryptData"].ToString());
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", order_id + "======支付返回：" + encryptDataRoot);
                Model.EncryptDataRoot encryptDataRootM = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.EncryptDataRoot>(encryptDataRoot);
                // Only code 200 leads to reading data; any other code is reported as a failure
                // carrying the server's message.
                if (encryptDataRootM.code == 200)
                {
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", order_id + "======支付encryptData返回data：" + encryptDataRootM.data);
                    var encryptDataRootMData = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.EncryptDataRootData>(encryptDataRootM.data);
                    if (encryptDataRootMData.orderStatus == 0)
                    {
                        merdatabody.Add(new XElement("return_code", "SUCCESS"));
                        merdatabody.Add(new XElement("MESSAGE", ""));
                        merdatabody.Add(new XElement("order_id", order_id));
                        merdatabody.Add(new XElement("pay_nd", encryptDataRootMData.serverOrderNumber));
                        merdatabody.Add(new XElement("money_type", "CNY"));
                        // transAccount is multiplied by 100 for output, so 12.34 becomes '1234.00'
                        // because decimal keeps the two places.
                        merdatabody.Add(new XElement("money", (encryptDataRootMData.transAccount * 100).ToString()));
                        merdatabody.Add(new XElement("pay_info", "信和支付_支付"));
                        merdatabody.Add(new XElement("payment", GetPayType(auth_type)));
                    }
                    else if (encryptDataRootMData.orderStatus == 3)
                    {
                        // Status 3 hands the order to Inquire with isFor true, so Query repeats
                        // the lookup until the status changes or the LMPollingTimes limit runs
                        // out, and that document is returned in place of this one.
                        return Inquire(order_id, "", auth_type, "", true);
                    }
                    else
                    {
                        // Any other status is a failure whose MESSAGE joins the server message and
                        // the status number.
                        docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + encryptDataRootM.message + "支付状态：" + encryptDataRootMData.orderStatus + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + encryptDataRootM.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (System.Net.WebException ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                var pqRecord = new PayRecord.QueryRecord();
                // Instead of reporting failure, a network error sends the order down the same
                // polling lookup as status 3.
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape turns characters such as < and & in the exception text
                // and raw reply into entities, so the joined string still parses as XML.
                docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument doc = new XmlDocument();
            // Converted through the string form to match the System.Xml.XmlDocument return type.
            doc.LoadXml(docc.ToString());
            return doc;
        }
        #endregion

        #region 交易查询
        /// <summary>
        /// Looks up order_id once, or with polling when isFor is true, and reports SUCCESS only for
        /// status 0; a null result, a non-200 code or any other status gives a failure HEAD.
        /// </summary>
        public System.Xml.XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ,bool isFor = false)
        {
            XDocument docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement merdatabody = new XElement("RETURN_DATA");
            docc.Root.Add(new XElement("BODY", merdatabody));
            string response = "";
            try
            {
                //查询
                var encryptDataRootData = Query(order_id, pay_nd, ref response, isFor);
                // Query returns null when the first reply has a non-200 code; otherwise it returns
                // the data of the last reply read, which can still be status 3 after polling runs
                // out or a later reply fails.
                if (encryptDataRootData != null && encryptDataRootData.orderStatus == 0)
                {
                    merdatabody.Add(new XElement("return_code", "SUCCESS"));
                    merdatabody.Add(new XElement("MESSAGE", ""));
                    merdatabody.Add(new XElement("order_id", order_id));
                    merdatabody.Add(new XElement("pay_nd", encryptDataRootData.serverOrderNumber));
                    merdatabody.Add(new XElement("money_type", "CNY"));
                    merdatabody.Add(new XElement("money", (encryptDataRootData.transAccount * 100).ToString()));
                    merdatabody.Add(new XElement("pay_info", "信和支付_查询"));
                    merdatabody.Add(new XElement("payment", GetPayType(auth_type)));
                }
                else
                {
                    // MESSAGE carries the last raw reply, which Query stored through the ref
                    // parameter.
                    docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>远程返回：" + response + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (System.Net.WebException ex)
            {
                // A WebException from Query reaches here because Query's catch logs it and
                // rethrows it.
                docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(docc.ToString());
            return doc;
        }
        #endregion

        #region   退款
        /// <summary>
        /// 退款
        /// </summary>
        public System.Xml.XmlDocument Refund(string refund_id, string order_id, string pay_nd, decimal money, decimal refund_fee,
            string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            string response = "";
            XDocument docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement merdatabody = new XElement("RETURN_DATA");
            docc.Root.Add(new XElement("BODY", merdatabody));

            try
            {
                // If a refund with these ids is already cached, no second refund is sent and the
                // current state of that refund is returned instead.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    //已存在退款信息
                    return Inquire(refund_id, "", auth_type, "");
                }
                // machinePayNumber carries the new refund_id and originalMachinePayNumber the paid
                // order_id, which links the refund to the payment.
                SortedDictionary<string, string> sParams = new SortedDictionary<string, string>();
                sParams.Add("channelId", channelId);
                sParams.Add("merchantNo", merchantNo);
                sParams.Add("machinePayNumber", refund_id);
                sParams.Add("originalMachinePayNumber", order_id);
                sParams.Add("machineTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // refund_fee, not money, is the amount sent.
                sParams.Add("transAccount", refund_fee.ToString());
                // Filled with the current time, the same value source as machineTime.
                sParams.Add("originalMachineTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); 
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", order_id + "======退款待签：" + Newtonsoft.Json.JsonConvert.SerializeObject(sParams));
                response = Model.HtptHeleper.HttpPost(req_url + "/ExternalController/refund2", ReqParams(sParams));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay",  order_id + "======支付返回responsestr：" + response);
                var jsonResu = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Object>>(response);//result就是构建好的对象
                string encryptDataRoot = SignUtil.EnsignSHA256WithRSA(jsonResu["encryptData"].ToString());
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", order_id + "======退款返回：" + encryptDataRoot);
                Model.EncryptDataRoot encryptDataRootM = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.EncryptDataRoot>(encryptDataRoot);
                if (encryptDataRootM.code == 200)
                {
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", order_id + "======退款encryptData返回data：" + encryptDataRootM.data);
                    var encryptDataRootMData = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.EncryptDataRootData>(encryptDataRootM.data);
                    if (encryptDataRootMData.orderStatus == 0)
                    {
                        merdatabody.Add(new XElement("return_code", "SUCCESS"));
                        merdatabody.Add(new XElement("MESSAGE", ""));
                        merdatabody.Add(new XElement("order_id", order_id));
                        merdatabody.Add(new XElement("pay_nd", encryptDataRootMData.serverOrderNumber));
                        merdatabody.Add(new XElement("money_type", "CNY"));
                        merdatabody.Add(new XElement("money", (encryptDataRootMData.transAccount * 100).ToString()));
                        merdatabody.Add(new XElement("pay_info", "信和支付_退款"));
                        merdatabody.Add(new XElement("payment", GetPayType(auth_type)));
                    }
                    else if (encryptDataRootMData.orderStatus == 3)
                    {//查询
                        // Status 3 triggers one Inquire on refund_id with isFor left false, so
                        // refunds get a single lookup and no polling.
                        return Inquire(refund_id, "", auth_type, "");
                    }
                    else
                    {
                        docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + encryptDataRootM.message + "支付状态：" + encryptDataRootMData.orderStatus + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + encryptDataRootM.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (System.Net.WebException ex)
            {
                // Unlike Pay, a network error during refund is reported as an error document with
                // no follow-up query.
                docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + response) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                // Only the generic-error document goes to this log; other outcomes are covered by
                // the ExternalPay log lines above.
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-ShuLetterPay", docc.ToString());
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(docc.ToString());
            return doc;
        }
        #endregion

        #region 撤消
        public System.Xml.XmlDocument Cancel(string auth_type, string order_id, string rec_organ,
            string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument docc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement merdatabody = new XElement("RETURN_DATA");
            docc.Root.Add(new XElement("BODY", merdatabody));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(docc.ToString());
            return doc;
        }
        #endregion
        #region 签名验签
        /// <summary>
        /// Builds the outgoing envelope: the sorted fields are serialized to JSON and passed to
        /// EncryptByRSABypublickey, and GetsignSHA256WithRSA computes signData over base64Eecode of
        /// that result in UTF-8.
        /// </summary>
        public SortedDictionary<string, string> ReqParams(SortedDictionary<string, string> sParams)
        {
            var encryptData = Model.SignUtil.EncryptByRSABypublickey(Newtonsoft.Json.JsonConvert.SerializeObject(sParams));
            //加签
            string sign = SignUtil.GetsignSHA256WithRSA(SignUtil.base64Eecode(Encoding.GetEncoding("UTF-8"), encryptData));
            // The request body has exactly these four keys; the plain fields travel only inside
            // encryptData.
            return new SortedDictionary<string, string> {
                  {"channelId",channelId},
                  {"merchantNo",merchantNo},
                  {"encryptData",encryptData},
                  {"signData",sign}
        };
        }

        #endregion
        #region 查询封装
        /// <summary>
        /// Posts the lookup for orderno up to pollingTimes times, stopping early on a non-200 code
        /// or any status other than 3 and sleeping 2 s after each status-3 reply; responsestr ends
        /// up as the last raw reply.
        /// </summary>
        private Model.EncryptDataRootData Query(string orderno, string origRespSsn, ref string responsestr, bool isFor = false)
        {
            int pollingTimes = 1;
            if (isFor) {
                // With isFor set, LMPollingTimes gives the number of tries, or 45 when it is
                // missing or empty; a non-numeric value makes Convert.ToInt32 throw before the try
                // and out to the caller. With 45 tries that all return status 3, the sleeps alone
                // add up to 90 s.
                string pollingTimesString = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                pollingTimes = Convert.ToInt32(string.IsNullOrEmpty(pollingTimesString) ? "45" : pollingTimesString);
            }
            SortedDictionary<string, string> sParams = new SortedDictionary<string, string>();
            sParams.Add("channelId", channelId);
            sParams.Add("merchantNo", merchantNo);
            sParams.Add("machinePayNumber", orderno);
            // machineTime is fixed once here, so every polled request repeats the same timestamp,
            // while ReqParams builds a new envelope on each pass.
            sParams.Add("machineTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", orderno + "======查询待签：" + Newtonsoft.Json.JsonConvert.SerializeObject(sParams));
            Model.EncryptDataRootData encryptDataRootMData = null;
            string encryptDataRoot = "";
            responsestr = "";
            try
            {
                // The post-decrement tests the old value, so pollingTimes 1 gives one pass and 45
                // gives up to 45.
                while (pollingTimes-- > 0)
                {
                    responsestr = Model.HtptHeleper.HttpPost(req_url + "/ExternalController/findOrderByMachinePayNumber2", ReqParams(sParams));
                    var jsonResu = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Object>>(responsestr);//result就是构建好的对象
                    encryptDataRoot = SignUtil.EnsignSHA256WithRSA(jsonResu["encryptData"].ToString());
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", orderno + "======查询返回：" + encryptDataRoot);
                    Model.EncryptDataRoot encryptDataRootM = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.EncryptDataRoot>(encryptDataRoot);
                    // A non-200 code ends polling and leaves encryptDataRootMData as it was: null
                    // on the first pass, otherwise the previous status-3 data.
                    if (encryptDataRootM.code != 200)
                    {
                        pollingTimes = -1;
                        break;
                    }
                    else
                    {
                        NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", orderno + "======查询encryptData返回data：" + encryptDataRootM.data);
                        encryptDataRootMData = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.EncryptDataRootData>(encryptDataRootM.data);
                        // Any status other than 3 ends polling at once and is returned for the
                        // caller to judge.
                        if (encryptDataRootMData.orderStatus != 3)
                        {
                            pollingTimes = -1;
                            break;
                        }
                        // The sleep also runs after the last permitted try, before the loop
                        // condition ends the loop.
                        System.Threading.Thread.Sleep(2000);
                    }
                }
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("ExternalPay", orderno + "======查询异常：" + ex.InnerException?.Message + ex.Message + orderno + "响应：" + encryptDataRoot + "==" + responsestr);
                // Rethrown after logging so the caller's catch by type, WebException or general,
                // still applies.
                throw ex;
            }
            return encryptDataRootMData;
        }
        /// <summary>
        /// 支付方式转换
        /// </summary>
        private string GetPayType(string payType)
        {
            // Each payment type has a five-digit code starting with 4200 and a three-digit form
            // that map to the same name, for example '42002' and '002'; any other value, including
            // null, keeps this default name.
            string payName = "未知";
            switch (payType)
            {
                case "42001":
                case "001":
                    payName = "微信";
                    break;
                case "42002":
                case "002":
                    payName = "支付宝";
                    break;
                case "42003":
                case "003":
                    payName = "翼支付";
                    break;
                case "42004":
                case "004":
                    payName = "京东支付";
                    break;
                case "42005":
                case "005":
                    payName = "银联";
                    break;
            }
            return payName;
        }
        #endregion
    }
}
