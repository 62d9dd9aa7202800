/*
 * Connects a till to a bank payment gateway: pay by scanned code, order query and refund, each
 * answered as an XmlDocument of the form WU_ROOT/HEAD/BODY/RETURN_DATA. The constructor loads an
 * encrypted XML config, and a CodeRelation list in it may override the sub-merchant and device ids
 * for one store or device. Pay, Inquire and Refund start from BasaParms, add their own fields, and
 * pass the sorted map to Tools.getJsonParam for a body and header. They POST it with HttpUtil and
 * read PayResponse, whose payload is a JSON map of strings. Query and RefundQuery poll the status
 * endpoint every two seconds while the order is pending. The constructor also sets the static
 * SignUtil key path and password, so the Submit built last sets them for the whole process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.HNNXPay.code;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.HNNXPay.Model;
namespace NORVADEX.Pay.EvroLin.HNNXPay
{
    public class Submit
    {
        private string appCode { get; set; }//应用编号
        private string MerNbr { get; set; } //	服务商商户号
        private string SubMerchantId { get; set; }//	特约商户号
        public string branchId { get; set; } //61000010>>交易机构
        private string req_url { get; set; }//支付地址
        private string isupload { get; set; }
        /// <summary>
        /// GetPayType also handles "2", and any other value is returned as the payment name itself.
        /// </summary>
        private string isacronym { get; set; }//支付方式简称显示 0 支付方式简称显示交易方式  1 支付方式简称头部显示 农商
        /// <summary>
        /// 设备号
        /// </summary>
        private string Equipid { get; set; }
        /// <summary>
        /// 经度
        /// </summary>
        private string Lgtude { get; set; }
        /// <summary>
        /// 纬度
        /// </summary>
        private string Lttude { get; set; }
        /// <summary>
        /// 替换模式 0 按门店替换 9按账套替换
        /// </summary>
        public string CodeTyp { get; set; }
        /// <summary>
        /// The file is decrypted with this machine's MAC address as key input. rec_organ and
        /// rec_devices are used only to pick an entry from CodeRelation. If DecryptFile returns
        /// null, every field stays null, including CodeTyp.
        /// </summary>
        public Submit(string filename, string rec_organ, string rec_devices)
        {
            XElement req = null;
            try
            {
                req = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (req != null)
                {
                    req_url = req.Element("req_url")?.Value.Trim();
                    appCode = req.Element("appCode")?.Value.Trim();
                    MerNbr = req.Element("MerNbr")?.Value.Trim();
                    branchId = req.Element("branchId")?.Value.Trim();
                    SubMerchantId = req.Element("SubMerchantId")?.Value.Trim();
                    Equipid = req.Element("Equipid")?.Value.Trim();
                    Lgtude = req.Element("Lgtude")?.Value.Trim();
                    Lttude = req.Element("Lttude")?.Value.Trim();
                    // The key path is relative to the application base directory. If
                    // privateKeyPath is missing, concatenating null leaves just the base
                    // directory.
                    SignUtil.privateKeyPath = AppDomain.CurrentDomain.BaseDirectory + req.Element("privateKeyPath")?.Value.Trim();
                    SignUtil.privateKeyPassword = req.Element("privateKeyPassword")?.Value.Trim();

                    // A missing or blank CodeTyp becomes "0". The branch below treats any value
                    // other than "0" as matching on rec_devices, so "9" and any unknown code
                    // behave alike.
                    CodeTyp = string.IsNullOrWhiteSpace(req.Element("CodeTyp")?.Value.Trim()) ? "0" : req.Element("CodeTyp")?.Value.Trim();
                    // A config without CodeRelation, or with it empty, keeps the values read above.
                    if (!string.IsNullOrEmpty(req.Element("CodeRelation")?.Value.Trim()))
                    {
                        ///CodeTyp替换模式 0 按门店替换 9按账套替换
                        if (CodeTyp == "0")
                        {
                            // Only the first entry whose Code equals rec_organ exactly (an
                            // ordinal, case-sensitive compare) is used, so later duplicates are
                            // ignored. Both ids are replaced even when the entry leaves one of
                            // them null.
                            var codeRelation = JsonConvert.DeserializeObject<List<CodeRelation>>(req.Element("CodeRelation").Value.Trim()).FirstOrDefault(x => x.Code == rec_organ);
                            if (codeRelation != null)
                            {
                                SubMerchantId = codeRelation.SubMerchantId;
                                Equipid = codeRelation.Equipid;
                            }
                        }
                        else
                        {
                            // Same lookup, keyed on the device code. With CodeTyp "9" and
                            // rec_devices "D01", the first entry with Code "D01" supplies
                            // SubMerchantId and Equipid.
                            var codeRelation = JsonConvert.DeserializeObject<List<CodeRelation>>(req.Element("CodeRelation").Value.Trim()).FirstOrDefault(x => x.Code == rec_devices);
                            if (codeRelation != null)
                            {
                                SubMerchantId = codeRelation.SubMerchantId;
                                Equipid = codeRelation.Equipid;
                            }
                        }
                    }
                    // isupload and isacronym also default to "0" when missing or blank.
                    isupload = string.IsNullOrWhiteSpace(req.Element("isupload")?.Value.Trim()) ? "0" : req.Element("isupload")?.Value.Trim();
                    isacronym = string.IsNullOrWhiteSpace(req.Element("isacronym")?.Value.Trim()) ? "0" : req.Element("isacronym")?.Value.Trim();
                }
            }
            catch (Exception e)
            {
                // Any failure here, such as bad JSON in CodeRelation, reaches the caller as one
                // Exception whose text joins the original and inner messages.
                throw new Exception("加载配置出错,请检查" + e.Message + e.InnerException?.Message);
            }
        }
        /// <summary>
        /// 扫码支付
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="discountableMoney"></param>
        /// <param name="auth_code"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info"></param>
        /// <returns></returns>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {

            // This is the success skeleton. Success paths fill RETURN_DATA, and every failure path
            // replaces the whole document with one whose HEAD carries TYPE, CODE, TITLE and
            // MESSAGE and whose BODY is empty.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", xe));
            string Res = "";
            try
            {
                // The sequence id is a random number from 10 to 98 (the upper bound of Next is
                // exclusive), then yyMMdd, appCode, and hhmmss on the 12-hour clock. So 15:04:09
                // gives 030409, the same as 03:04:09.
                var ssn = string.Format("{0}{1}{2}{3}", new Random().Next(10, 99), DateTime.Now.ToString("yyMMdd"), appCode, DateTime.Now.ToString("hhmmss"));
                var sPara = BasaParms("hnnx.trade.sandbox.upp.coretoall", ssn);

                sPara.Add("MerNbr", MerNbr);
                sPara.Add("MerSeqNbr", order_id);
                // The amount is sent in yuan with the decimal's own scale, so 12.50m is sent as
                // "12.50" and 12.5m as "12.5".
                sPara.Add("TransAmt", money.ToString());
                sPara.Add("MerTransDateTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                sPara.Add("QrCodeInfo", auth_code);
                // Channel, currency, area and terminal type are fixed values sent on every
                // payment.
                sPara.Add("ChannelNbr", "03");
                sPara.Add("CurrencyCd", "CNY");
                sPara.Add("AreaInfo", "0000000");
                sPara.Add("SubMerchantId", SubMerchantId);

                sPara.Add("OperatorId", rec_man);
                // The store code travels as the order title.
                sPara.Add("OrderTitle", rec_organ);
                sPara.Add("Equipid", Equipid);
                // The device id is also used as the device sequence number.
                sPara.Add("Equipseqnbr", Equipid);
                sPara.Add("Lgtude", Lgtude);
                sPara.Add("Lttude", Lttude);
                sPara.Add("TerminalType", "11");

                // Fields go in as a SortedDictionary, so the map handed over is in key order, with
                // the common fields from BasaParms mixed in.
                NXRequestModel jsonRe = Tools.getJsonParam(sPara);
                var hss = JsonConvert.SerializeObject(jsonRe.header);

                NoPay.Submit.Log("HNNXPay", "======" + order_id + "支付报文：" + jsonRe.body);
                // A WebException raised by the POST lands in the network catch below, which
                // answers with CODE 400.
                string responseText = new HttpUtil().HttpPost(req_url, jsonRe.body, jsonRe.header);
                NoPay.Submit.Log("HNNXPay", order_id + "支付响应:" + responseText);
                Model.PayResponse response = JsonConvert.DeserializeObject<Model.PayResponse>(responseText);
                // If payload is absent, DeserializeObject throws and the general catch answers
                // CODE 200 with the internal-error title.
                var pay = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.payload);
                // TransStatus "0" is success. "5" means the customer is still paying, and any
                // other value, or a missing key, is a failure.
                if (pay.ContainsKey("TransStatus") && pay["TransStatus"] == "0")
                {
                    // return_code  return_msg
                    xe.Add(new XElement("return_code", "SUCCESS"));
                    xe.Add(new XElement("MESSAGE", ""));
                    xe.Add(new XElement("order_id", order_id));
                    // If the success payload lacks TransSeqNbr or PayTypCd, the indexer throws and
                    // the whole result becomes an internal error.
                    xe.Add(new XElement("pay_nd", pay["TransSeqNbr"]));
                    xe.Add(new XElement("money_type", "CNY"));
                    // The amount is reported in cents: 12.34m becomes 1234. Convert.ToInt32 rounds
                    // a half cent to even, so 0.125m becomes 12.
                    xe.Add(new XElement("money", Convert.ToInt32(money * 100)));
                    xe.Add(new XElement("pay_info", "河南农商_支付"));
                    xe.Add(new XElement("payment", GetPayType(pay["PayTypCd"])));
                }
                else if (pay.ContainsKey("TransStatus") && pay["TransStatus"] == "5") //用户支付中>>扫码查询
                {
                    // This polls with the configured LMPollingTimes, or 45 tries by default, two
                    // seconds apart, so the till can wait about 90 seconds. Only the final status
                    // is judged.
                    pay = JsonConvert.DeserializeObject<Dictionary<string, string>>(Query(order_id, "", true).payload);
                    if (pay.ContainsKey("TransStatus") && pay["TransStatus"] == "0")
                    {
                        // return_code  return_msg
                        xe.Add(new XElement("return_code", "SUCCESS"));
                        xe.Add(new XElement("MESSAGE", ""));
                        xe.Add(new XElement("order_id", order_id));
                        xe.Add(new XElement("pay_nd", pay["TransSeqNbr"]));
                        xe.Add(new XElement("money_type", "CNY"));
                        xe.Add(new XElement("money", Convert.ToInt32(money * 100)));
                        xe.Add(new XElement("pay_info", "河南农商_支付"));
                        xe.Add(new XElement("payment", GetPayType(pay["PayTypCd"])));
                    }
                    else
                    {
                        // If the order is still pending after polling, the message shows the
                        // status text for "5". A timed-out order shows the text for "9".
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + TransStatusDs(pay["TransStatus"]) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    // Any non-zero, non-pending status, or a missing TransStatus, shows the
                    // gateway's own message field.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + response.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException e)
            {
                // The exception text is escaped before it is joined into the XML string, so the
                // Parse call gets well-formed input. The error document is also logged.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>网络错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + Res) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-HNNXPay", doc.ToString());
            }
            catch (Exception e)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + Res) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-HNNXPay", doc.ToString());
            }
            XmlDocument xdcPost = new XmlDocument();
            // The result is built with LINQ to XML and converted to XmlDocument by reparsing its
            // text, because callers take XmlDocument. Exception text joined into the XML strings
            // is escaped, so it stays well-formed.
            xdcPost.LoadXml(doc.ToString());
            return xdcPost;
        }
        /// <summary>
        /// 订单查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            // Sends a single status request keyed only on order_id, with no polling. A pending
            // order is therefore reported as a failure straight away.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", xe));
            string Res = "";
            try
            {
                var pay = JsonConvert.DeserializeObject<Dictionary<string, string>>(Query(order_id, "", false).payload);
                if (pay.ContainsKey("TransStatus") && pay["TransStatus"] == "0")
                {
                    xe.Add(new XElement("return_code", "SUCCESS"));
                    xe.Add(new XElement("MESSAGE", ""));
                    xe.Add(new XElement("order_id", order_id));
                    xe.Add(new XElement("pay_nd", pay["TransSeqNbr"]));
                    xe.Add(new XElement("money_type", "CNY"));
                    // The status payload is not read for an amount, so money is always reported as
                    // 0 on a successful query.
                    xe.Add(new XElement("money", "0"));
                    xe.Add(new XElement("pay_info", "河南农商_查询"));
                    xe.Add(new XElement("payment", GetPayType(pay["PayTypCd"])));
                }
                else
                {
                    // Every status other than "0" gets the query-failure title with its status
                    // text. A missing TransStatus key throws and becomes an internal error.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>远程返回：" + TransStatusDs(pay["TransStatus"]) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException e)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>网络错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + Res) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-HNNXPay", doc.ToString());
            }
            catch (Exception e)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + Res) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-HNNXPay", doc.ToString());
            }
            XmlDocument xdcPost = new XmlDocument();
            xdcPost.LoadXml(doc.ToString());
            return xdcPost;
        }
        /// <summary>
        /// 查询扫码支付订单
        /// data.transStatus="5"，表示处理中，等待一定时间再次调用状态查询接口
        /// </summary>
        /// <param name="orderno"></param>
        /// <param name="origRespSsn"></param>
        /// <param name="isFor">是否使用for循环</param>
        /// <returns></returns>
        private NORVADEX.Pay.EvroLin.HNNXPay.Model.PayResponse Query(string orderno, string origRespSsn, bool isFor = false)
        {
            // Without isFor, the loop runs once. With isFor, the count comes from the app setting
            // LMPollingTimes, and 45 is used when the setting is missing or empty. A non-numeric
            // value makes Convert throw FormatException.
            int LMPollingTimes = 1;
            if (isFor)
            {
                var times = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];   //读取轮询次数
                LMPollingTimes = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
            }

            // If the loop never runs, for example with a setting of 0, this empty response is
            // returned and its null payload fails in the caller's deserialization.
            Model.PayResponse response = new PayResponse();

            try
            {
                while (LMPollingTimes > 0)
                {
                    // Each poll gets a fresh sequence id from the current millisecond timestamp
                    // plus appCode.
                    var ssn = DateTime.Now.ToString("yyyyMMddHHmmssfff") + appCode;
                    SortedDictionary<string, string> sPara = BasaParms("hnnx.trade.sandbox.upp.qryQrOrderStatus", ssn);
                    sPara.Add("MerNbr", MerNbr);
                    sPara.Add("MerSeqNbr", orderno);
                    NXRequestModel jsonRe = Tools.getJsonParam(sPara);
                    string Res = new HttpUtil().HttpPost(req_url, jsonRe.body, jsonRe.header);
                    NoPay.Submit.Log("HNNXPay", "======" + orderno + "查询响应：" + Res);
                    response = JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.HNNXPay.Model.PayResponse>(Res);
                    var pay = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.payload);
                    // Only code "000000" with status "5" leads to another try. Any other code or
                    // status ends the loop and returns that response.
                    if (response.code == "000000")
                    {
                        if (pay.ContainsKey("TransStatus") && (pay["TransStatus"] == "5" || pay["TransStatus"] == "5"))
                        {
                            LMPollingTimes--;
                            // This blocks the calling thread for two seconds per pending reply.
                            // With a setting of 3 and three pending replies, the method makes
                            // three requests, sleeps six seconds in all, and returns the last
                            // pending response.
                            System.Threading.Thread.Sleep(2000);
                            continue;
                        }
                    }
                    LMPollingTimes = -1;

                }
            }
            catch (Exception e)
            {
                NoPay.Submit.Log("查询异常", "异常：" + e.InnerException?.Message + e.Message);
                // The exception is logged and passed on, so Pay's or Inquire's catch blocks build
                // the error document.
                throw e;
            }
            return response;
        }
        /// <summary>
        /// 查询退款
        /// </summary>
        /// <returns></returns>
        private NORVADEX.Pay.EvroLin.HNNXPay.Model.PayResponse RefundQuery(string orderno, string origRespSsn)
        {

            // Uses a separate setting, RFDLMPollingTimes. The default of 45 applies only when the
            // key is absent; an empty value fails to convert.
            var res = System.Configuration.ConfigurationManager.AppSettings["RFDLMPollingTimes"];   //读取轮询次数
            int LMPollingTimes = Convert.ToInt32(res == null ? "45" : res);
            Model.PayResponse response = new PayResponse();

            try
            {
                while (LMPollingTimes > 0)
                {
                    var ssn = DateTime.Now.ToString("yyyyMMddHHmmssfff") + appCode;
                    // The refund is tracked through the same order-status transaction, keyed on
                    // the original order_id, not on refund_id.
                    SortedDictionary<string, string> sPara = BasaParms("hnnx.trade.sandbox.upp.qryQrOrderStatus", ssn);
                    sPara.Add("MerNbr", MerNbr);
                    sPara.Add("MerSeqNbr", orderno);
                    NXRequestModel jsonRe = Tools.getJsonParam(sPara);
                    string Res = new HttpUtil().HttpPost(req_url, jsonRe.body, jsonRe.header);
                    NoPay.Submit.Log("HNNXPay", "======" + orderno + "查询响应：" + Res);
                    response = JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.HNNXPay.Model.PayResponse>(Res);
                    var pay = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.payload);
                    if (response.code == "000000")
                    {
                        // Unlike Query, this also keeps polling on "9" (timeout), so a timed-out
                        // order uses up every try before the method returns.
                        if (pay.ContainsKey("TransStatus") && (pay["TransStatus"] == "5" || pay["TransStatus"] == "9"))
                        {
                            LMPollingTimes--;
                            System.Threading.Thread.Sleep(2000);
                            continue;
                        }
                    }
                    LMPollingTimes = -1;

                }
            }
            catch (Exception e)
            {
                NoPay.Submit.Log("查询异常", "异常：" + e.InnerException?.Message + e.Message);
                throw e;
            }
            return response;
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
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, decimal money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason, string payRcdjson = null)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", xe));
            string Res = "";
            string ssn = "";
            try
            {
                // When GetRefundRedis returns true, no new refund request is sent. The refund's
                // current status is polled and reported in the same shape as a fresh refund.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    XmlDocument xdcPost1 = new XmlDocument();
                    var pay = JsonConvert.DeserializeObject<Dictionary<string, string>>(RefundQuery(order_id, "").payload);
                    // "0", "3" (partly refunded) and "4" (fully refunded) are all reported as a
                    // successful refund.
                    if (pay.ContainsKey("TransStatus") && (pay["TransStatus"] == "3" || pay["TransStatus"] == "4" || pay["TransStatus"] == "0"))  //TransSeqNbr
                    {
                        // return_code  return_msg
                        xe.Add(new XElement("return_code", "SUCCESS"));
                        xe.Add(new XElement("MESSAGE", ""));
                        xe.Add(new XElement("order_id", order_id));
                        xe.Add(new XElement("pay_nd", pay["TransSeqNbr"]));
                        xe.Add(new XElement("money_type", "CNY"));
                        // The money reported is the refund amount in cents, not the original order
                        // amount.
                        xe.Add(new XElement("money", Convert.ToInt32(refund_fee * 100)));
                        xe.Add(new XElement("pay_info", "河南农商_退款"));
                        xe.Add(new XElement("payment", GetPayType(pay["PayTypCd"])));
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>远程返回：" + TransStatusDs(pay["TransStatus"]) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    xdcPost1.LoadXml(doc.ToString());
                    return xdcPost1;
                }
                // The random prefix runs from 0 to 998 and is not padded, so the id's length
                // varies by up to two characters.
                ssn = string.Format("{0}{1}{2}", new Random().Next(0, 999), DateTime.Now.ToString("yyyyMMddHHmmssfff"), appCode);

                SortedDictionary<string, string> sPara = BasaParms("hnnx.trade.sandbox.upp.returntrans", ssn);

                sPara.Add("MerNbr", MerNbr);
                // The refund is identified to the bank by refund_id, both as merchant and
                // sub-merchant sequence number. Original-order fields carry order_id and the day it
                // was paid: the Dt (yyyyMMdd) of the pay record JSON the till hands back, else today.
                var origDate = (string.IsNullOrEmpty(payRcdjson) ? null : JsonConvert.DeserializeObject<PayRcdjson>(payRcdjson)?.Dt) ?? DateTime.Now.ToString("yyyyMMdd");
                sPara.Add("MerSeqNbr", refund_id);
                sPara.Add("MerTransDateTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                sPara.Add("OrigMerSeqNbr", order_id);
                sPara.Add("OrigMerDate", origDate);
                // The original amount and the refund amount are both sent in yuan with each
                // decimal's own scale.
                sPara.Add("OrigTransAmt", money.ToString());

                sPara.Add("SubMerchantId", SubMerchantId);
                sPara.Add("SubMerSeqNo", refund_id);
                sPara.Add("SubMerDateTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                sPara.Add("SubTransAmt", refund_fee.ToString());
                sPara.Add("OrigSubMerSeqNo", order_id);
                sPara.Add("OrigSubMerDate", origDate);

                sPara.Add("OrderNbr", order_id);
                NXRequestModel jsonRe = Tools.getJsonParam(sPara);
                var hs = JsonConvert.SerializeObject(jsonRe.header);
                string responseText = new HttpUtil().HttpPost(req_url, jsonRe.body, jsonRe.header);
                NoPay.Submit.Log("HNNXPay", "======退款响应：" + responseText);
                Model.PayResponse entity = JsonConvert.DeserializeObject<Model.PayResponse>(responseText);
                // Code "000000" means only that the gateway accepted the request. The outcome
                // comes from polling RefundQuery, and any other code shows the gateway's message
                // under the refund-failure title.
                if (entity.code == "000000")
                {
                    var pay = JsonConvert.DeserializeObject<Dictionary<string, string>>(RefundQuery(order_id, "").payload);
                    if (pay.ContainsKey("TransStatus") && (pay["TransStatus"] == "3" || pay["TransStatus"] == "4" || pay["TransStatus"] == "0"))  //TransSeqNbr
                    {
                        // return_code  return_msg
                        xe.Add(new XElement("return_code", "SUCCESS"));
                        xe.Add(new XElement("MESSAGE", ""));
                        xe.Add(new XElement("order_id", order_id));
                        xe.Add(new XElement("pay_nd", pay["TransSeqNbr"]));
                        xe.Add(new XElement("money_type", "CNY"));
                        xe.Add(new XElement("money", Convert.ToInt32(refund_fee * 100)));
                        xe.Add(new XElement("pay_info", "河南农商_退款"));
                        xe.Add(new XElement("payment", GetPayType(pay["PayTypCd"])));
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>远程返回：" + TransStatusDs(pay["TransStatus"]) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + entity.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception e)
            {
                // Refund has a single catch, so network errors here also answer CODE 200 with the
                // internal-error title, not CODE 400.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + Res) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-HNNXPay", doc.ToString());
            }
            XmlDocument xdcPost = new XmlDocument();
            xdcPost.LoadXml(doc.ToString());
            return xdcPost;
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
        /// <param name="cancel_Id"></param>
        /// <param name="money"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man,
             string pay_nd, string cancel_Id, int money)
        {
            // Sends no request and reads none of its parameters. It returns the skeleton with an
            // empty RETURN_DATA and no return_code.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");

            doc.Root.Add(new XElement("BODY", xe));
            XmlDocument xdcPost = new XmlDocument();
            xdcPost.LoadXml(doc.ToString());
            return xdcPost;
        }

        /// <summary>
        /// 按传入参数封装请求参数
        /// </summary> 
        private SortedDictionary<string, string> BasaParms(string transCode, string sequenceId)
        {
            // Holds the common fields of every request, with the timestamp taken to the
            // millisecond at call time. Callers add their fields to this map, and Add throws
            // ArgumentException on a duplicate key, so transaction fields must not reuse these
            // names.
            return new SortedDictionary<string, string>
            {
                { "appCode", appCode},
                { "version", "1.0"},
                { "sequenceId", sequenceId},
                { "timestamp", DateTime.Now.ToString("yyyyMMddHHmmssfff") },
                { "charset", "UTF-8" },
                { "algorithm", "SHA256withRSA"},
                { "deviceId", "XLPOS"},
                { "channelId", "45"},
                { "transCode", transCode },
                { "branchId", branchId}
            };
        }
        /// <summary>
        /// Maps a status code to its text. Unknown codes come back unchanged, and null falls to the
        /// default branch and returns null.
        /// </summary>
        private string TransStatusDs(string sta)
        {
            switch (sta)
            {
                case "0": return "交易成功";
                case "1": return "交易失败";
                case "2": return "订单已撤销";
                case "3": return "订单部分退货";
                case "4": return "订单全部退货";
                case "5": return "处理中";
                case "9": return "交易超时";
                default: return sta;
            }
        }
        /// <summary>
        /// 支付方式获取
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            // An unmapped or null code leaves str empty, so with isacronym "0" an unknown code "Z"
            // yields just the prefix 农商.
            string str = "";

            switch (payType)
            {
                case "B": str = "支付宝"; break;
                case "C": str = "微信"; break;
                case "D": str = "银联"; break;
            }
            if (isacronym == "0")
                return "农商" + str;
            else if (isacronym == "1")
                return str;
            else if (isacronym == "2")
                return "农商支付";
            // A non-blank isacronym other than "0", "1" or "2" is returned as the payment name
            // itself.
            return isacronym;
        }
    }
}
