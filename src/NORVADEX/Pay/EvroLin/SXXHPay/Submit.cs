/*
 * Sends signed pay, query, refund and cancel requests to a payment gateway and turns each reply
 * into an XmlDocument with a WU_ROOT/HEAD/BODY layout. The constructor reads settings from a file
 * decrypted with the machine's MAC address. Each operation follows the same path: it fills a
 * dictionary, getParamSrc joins it in sorted key=value& form, and Sign signs that text with the
 * PFX's RSA key. Both values are then posted as JSON to the gateway URL with an action query
 * value, and Dejson maps the key=value transData reply onto a model. Pay saves the order's date in
 * Redis database 13 under order_id + "_SXXHPay", which Inquire and Refund read back. Pay and
 * Refund hand results that are not final to Inquire, which can poll.
 */
using System;
using System.Configuration;
using System.Text;
using System.Linq;
using System.Web;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.SXXHPay
{
    public class Submit
    {
        private string merchId { set; get; }
        private string url { set; get; }
        /// <summary>
        /// pfxname is the certificate file name, without extension, under the application's cert
        /// folder; pfxpwd is the password Sign opens it with.
        /// </summary>
        private string pfxname { set; get; }
        private string pfxpwd { set; get; }
        /// <summary>
        /// The "1" default only survives when decryption returns null: a loaded config with a
        /// missing or empty isacronym element sets "0" instead. GetPayType reads this value to
        /// choose the label style.
        /// </summary>
        private string isacronym { set; get; } = "1";
        /// <summary>
        /// Filled from the CodeRelation JSON; the constructor uses it only to check that the
        /// requested store code is listed.
        /// </summary>
        private List<Model.CodeRelation> CodeRelationList { set; get; }

        /// <summary>
        /// Any failure, including a missing store entry, is rethrown as one plain Exception whose
        /// message joins a fixed prefix with the inner messages. The device parameter is not read.
        /// </summary>
        public Submit(string recorgan, string device, string filename)
        {
            XElement root = null;
            try
            {
                //根据前置机账号、密钥信息来转换
                root = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                // A null result raises no error here: url, merchId, pfxname and pfxpwd stay null
                // and isacronym keeps "1".
                if (root != null)
                {
                    // A missing or empty element gives "0"; otherwise the trimmed text is used, so
                    // " 2 " becomes "2".
                    isacronym = root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value) ? "0" : root.Element("isacronym").Value.Trim();
                    url = root.Element("url")?.Value;
                    pfxname = root.Element("pfxname")?.Value;
                    pfxpwd = root.Element("pfxpwd")?.Value;
                    merchId = root.Element("merchId")?.Value;

                    //开通门店信息
                    var CodeRelation = root.Element("CodeRelation")?.Value.Trim();
                    // With no CodeRelation text, no store check is made and CodeRelationList stays
                    // null.
                    if (!string.IsNullOrEmpty(CodeRelation))
                    {
                        var List = JsonConvert.DeserializeObject<List<Model.CodeRelation>>(CodeRelation);
                        CodeRelationList = List;
                        // The JSON text "null" deserializes to a null list, so this call throws
                        // and the error reaches the catch below.
                        if (List.FirstOrDefault(x => x.Code == recorgan) == null)
                        {
                            throw new Exception($"前置机未找到当前门店 { recorgan } 的商户配置信息,请检查支付配置");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }
        /// <summary>
        /// 支付方法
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
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            //开始组XML
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            // On every path this skeleton is replaced: it is either rebuilt on success, swapped
            // for an error head, or the method returns Inquire's document.
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));

            string json = "";
            try
            {
                // The date is written only when the key is empty, so repeating Pay for the same
                // order_id keeps the first date. Inquire sends it as merchDate and Refund as
                // primMerchOrderDate.
                var daypay = new Utility.StackExchangeRedis.CsRedisHelper(13);
                var days = daypay.StringGet(order_id + "_SXXHPay");
                if (string.IsNullOrWhiteSpace(days))
                {
                    daypay.StringSet(order_id + "_SXXHPay", DateTime.Now.ToString("yyyyMMdd"));
                }
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    { "versionNo", "1.0.0"},
                    { "merchId", merchId },
                    { "ccy", "CNY" },
                };
                // money is in cents and is sent in yuan: 1234 gives 12.34 and 100 gives 1.
                dic.Add("orderAmt", (Convert.ToDecimal(money) / 100).ToString());
                dic.Add("authCode", auth_code);
                dic.Add("orderName", rec_organ + "支付");
                dic.Add("merchOrderId", order_id);
                // transData carries the sorted text and signMsg its signature. Sign returns "" on
                // failure, and the request is still sent with an empty signMsg.
                var paramstr = getParamSrc(dic);
                Dictionary<string, string> finalDic = new Dictionary<string, string>();
                finalDic.Add("transData", paramstr);
                finalDic.Add("signMsg", Sign(paramstr));
                // Only the unsigned fields are logged, not the signature.
                var reqData = JsonConvert.SerializeObject(dic);
                NoPay.Submit.Log("SXXHPay", $"{order_id}======支付请求报文：" + reqData);
                // action=5 selects payment. finalDic goes both as the serialized JSON body and as
                // a separate argument to HttpPost.
                json = HttpHelper.HttpPost(this.url + "?action=5", JsonConvert.SerializeObject(finalDic), finalDic);
                NoPay.Submit.Log("SXXHPay", $"{order_id}======支付响应报文：" + json);
                // A reply that does not parse to a Response, or that has a blank transData, makes
                // Dejson throw. The generic catch then reports it together with the raw json.
                var retdata = Dejson<Model.payResponseData>(JsonConvert.DeserializeObject<Model.Response>(json)?.transData);
                // Only retCode "000000" with orderStat "02" is treated as paid. "000000" with "04"
                // is handed to polling, and anything else is a failure.
                if (retdata?.retCode == "000000" && retdata?.orderStat == "02")
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    data = new XElement("RETURN_DATA");
                    doc.Root.Add(new XElement("BODY", data));
                    data.Add(new XElement("return_code", "SUCCESS"));
                    data.Add(new XElement("return_msg", ""));
                    data.Add(new XElement("order_id", order_id));
                    data.Add(new XElement("pay_detail", ""));
                    // pay_nd is the gateway's orderId. money echoes the cents value passed in, not
                    // an amount read back from the reply.
                    data.Add(new XElement("pay_nd", retdata?.orderId));
                    data.Add(new XElement("money_type", "CNY"));
                    data.Add(new XElement("money", money));
                    data.Add(new XElement("pay_info", "信合_支付"));
                    data.Add(new XElement("payment", GetPayType(auth_type)));
                }
                else if (retdata?.retCode == "000000" && retdata?.orderStat == "04")
                {
                    // isFor true polls up to LMPollingTimes rounds with orderType "01". The result
                    // of that query is returned in place of this method's document.
                    return Inquire(order_id, "", auth_type, "", true, "01");
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + retdata?.retCode + "；" + retdata?.retMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (System.Net.WebException webEx)
            {
                // A network error does not report failure: the order state is polled instead, so
                // the returned result comes from the query.
                NoPay.Submit.Log("GTXYPayRSA_Echase", $"{order_id}======客户端网络异常：" + webEx.Message + webEx.InnerException?.Message);
                PayRecord.QueryRecord qr = new PayRecord.QueryRecord();
                //返回当前交易状态
                return Inquire(order_id, "", auth_type, "", true, "01");
            }
            catch (Exception ex)
            {
                // Escape stops quotes and angle brackets in the message from breaking the XML.
                // json holds whatever reply was received before the failure, or "" if none was.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The XDocument is converted to the XmlDocument that callers expect by a string
            // round-trip.
            XmlDocument docR = new XmlDocument();
            docR.LoadXml(doc.ToString());
            return docR;
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="auth_type"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false, string orderType = "01")
        {
            //开始组XML
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            // Each branch below replaces this skeleton, so it is only returned if an exception
            // slips past both catches.
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            string json = "";

            try
            {
                // Without isFor, a single query is made.
                int count = 1;//轮询次数
                //查询次数，指定重复查询次数与停滞时间
                if (isFor)
                {
                    string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // A missing setting gives 45 rounds. At two seconds per pending round that is
                    // about 90 seconds plus request time. A non-numeric value throws and is
                    // reported by the generic catch.
                    count = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }
                var daypay = new Utility.StackExchangeRedis.CsRedisHelper(13);
                var days = daypay.StringGet(order_id + "_SXXHPay");
                if (string.IsNullOrWhiteSpace(days))
                {
                    // Only Pay writes these keys, under order_id. A refund query passes refund_id,
                    // which finds no key unless it equals a stored order id, so merchDate falls
                    // back to today.
                    days = DateTime.Now.ToString("yyyyMMdd");
                }
                // As a do-while, the body runs once even when count starts at 0 or below.
                do
                {
                    // orderType is "01" for pay queries and "02" for refund queries, as Pay and
                    // Refund pass it.
                    Dictionary<string, string> diccx = new Dictionary<string, string>
                    {
                        { "versionNo", "1.0.0" },
                        { "orderType", orderType },
                        { "merchId", merchId },
                        { "merchOrderId", order_id},
                        { "merchDate", days }
                    };
                    var paramstr = getParamSrc(diccx);
                    Dictionary<string, string> finalDic = new Dictionary<string, string>();
                    finalDic.Add("transData", paramstr);
                    finalDic.Add("signMsg", Sign(paramstr));
                    var reqData = JsonConvert.SerializeObject(diccx);
                    NoPay.Submit.Log("SXXHPay", $"{order_id}======查询请求报文：" + reqData);
                    json = HttpHelper.HttpPost(this.url + "?action=1", JsonConvert.SerializeObject(finalDic), finalDic);
                    NoPay.Submit.Log("SXXHPay", $"{order_id}======查询响应报文：" + json);
                    var retdata = Dejson<Model.queryResponseData>(JsonConvert.DeserializeObject<Model.Response>(json)?.transData);
                    // txnStat is only examined when retCode is "000000". Any other retCode ends
                    // the loop with a failure head.
                    if (retdata?.retCode == "000000")
                    {
                        // Setting count to -1 is how every final outcome leaves the loop.
                        if (retdata?.txnStat == "02")
                        {
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                            data = new XElement("RETURN_DATA");
                            doc.Root.Add(new XElement("BODY", data));
                            data.Add(new XElement("return_code", "SUCCESS"));
                            data.Add(new XElement("return_msg", ""));
                            data.Add(new XElement("order_id", order_id));
                            data.Add(new XElement("pay_detail", ""));
                            data.Add(new XElement("pay_nd", retdata?.txnSeq));
                            data.Add(new XElement("money_type", "CNY"));
                            // money here is the gateway's txnAmt text, whereas Pay reports the
                            // cents value it was given.
                            data.Add(new XElement("money", retdata?.txnAmt));
                            data.Add(new XElement("pay_info", "信合_查询"));
                            data.Add(new XElement("payment", GetPayType(auth_type)));
                            count = -1;
                        }
                        else if (retdata?.txnStat == "01")
                        {
                            // For state "01" the failure head is set before sleeping. If the
                            // rounds run out while the state stays "01", that message is what the
                            // method returns.
                            count--;
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + retdata?.retCode + "；" + retdata?.retMsg + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭" + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + retdata?.retCode + "；" + retdata?.retMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            // Any other state ends polling at once with the gateway's code and
                            // message.
                            count = -1;//剩余次数
                        }
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + retdata?.retCode + "；" + retdata?.retMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        count = -1;//剩余次数
                    }
                }
                while (count > 0);
            }
            catch (System.Net.WebException webEx)
            {
                // A network error in any round ends polling; no further round is tried.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(webEx.Message + webEx.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument docR = new XmlDocument();
            docR.LoadXml(doc.ToString());
            return docR;
        }
        /// <summary>
        /// 退款方法
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="refund_fee"></param>
        /// <param name="auth_type"></param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            //开始组XML
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            // Every path replaces this skeleton or returns Inquire's document.
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            string json = "";

            try
            {
                var repeat = Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd);
                // When the cache reports this refund as a repeat, no new refund is sent. Its state
                // is queried once (isFor false) with orderType "02" and the refund id.
                if (repeat)
                {
                    return Inquire(refund_id, "", auth_type, "", false, "02");
                }
                else
                {
                    var daypay = new Utility.StackExchangeRedis.CsRedisHelper(13);
                    // The original order date comes from the date Pay stored, with today as the
                    // fallback.
                    var days = daypay.StringGet(order_id + "_SXXHPay");
                    if (string.IsNullOrWhiteSpace(days))
                    {
                        days = DateTime.Now.ToString("yyyyMMdd");
                    }
                    Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    { "versionNo", "1.0.0"},
                    { "merchId", merchId }
                };
                    // merchDate and merchTime come from two separate reads of the current time.
                    dic.Add("merchDate", DateTime.Now.ToString("yyyyMMdd"));
                    dic.Add("merchTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    dic.Add("refundMerchOrderId", refund_id);
                    dic.Add("primMerchOrderDate", days);
                    dic.Add("primMerchOrderId", order_id);
                    dic.Add("ccy", "CNY");
                    // refund_fee is converted from cents to yuan, so 550 gives 5.5. The money
                    // argument is not sent.
                    dic.Add("refundAmt", (Convert.ToDecimal(refund_fee) / 100).ToString());
                    dic.Add("backURL", "backURL");
                    var paramstr = getParamSrc(dic);
                    Dictionary<string, string> finalDic = new Dictionary<string, string>();
                    finalDic.Add("transData", paramstr);
                    finalDic.Add("signMsg", Sign(paramstr));
                    var reqData = JsonConvert.SerializeObject(dic);
                    NoPay.Submit.Log("SXXHPay", $"{order_id}======退款请求报文：" + reqData);
                    // action=2 selects refund.
                    json = HttpHelper.HttpPost(this.url + "?action=2", JsonConvert.SerializeObject(finalDic), finalDic);
                    NoPay.Submit.Log("SXXHPay", $"{order_id}======退款响应报文：" + json);
                    var retdata = Dejson<Model.refundRelation>(JsonConvert.DeserializeObject<Model.Response>(json)?.transData);
                    if (retdata?.retCode == "000000")
                    {
                        // An accepted refund is confirmed by polling the refund id with orderType
                        // "02", and that query's document is returned.
                        return Inquire(refund_id, "", auth_type, "", true, "02");
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款交易</TITLE><MESSAGE>退款失败:" + retdata?.retCode + "；" + retdata?.retMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
            }
            catch (System.Net.WebException webEx)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(webEx.Message + webEx.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument docR = new XmlDocument();
            docR.LoadXml(doc.ToString());
            return docR;
        }

        /// <summary>
        /// 撤销方法
        /// </summary>
        /// <param name="order_id"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            //开始组XML
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            string json = "";
            try
            {
                // A cancel identifies the order only by merchId and merchOrderId; no amount or
                // date is sent.
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    { "versionNo", "1.0.0"},
                    { "merchId", merchId },
                    { "merchOrderId", order_id }
                };
                var paramstr = getParamSrc(dic);
                Dictionary<string, string> finalDic = new Dictionary<string, string>();
                finalDic.Add("transData", paramstr);
                finalDic.Add("signMsg", Sign(paramstr));
                var reqData = JsonConvert.SerializeObject(dic);
                NoPay.Submit.Log("SXXHPay", $"{order_id}======撤销请求报文：" + reqData);
                // action=8 selects cancel.
                json = HttpHelper.HttpPost(this.url + "?action=8", JsonConvert.SerializeObject(finalDic), finalDic);
                NoPay.Submit.Log("SXXHPay", $"{order_id}======撤销响应报文：" + json);
                var retdata = Dejson<Model.cancelRelation>(JsonConvert.DeserializeObject<Model.Response>(json)?.transData);
                // On success the original skeleton is filled. pay_nd is empty, and GetPayType("")
                // yields the default label.
                if (retdata?.retCode == "000000")
                {
                    data.Add(new XElement("return_code", "SUCCESS"));
                    data.Add(new XElement("return_msg", ""));
                    data.Add(new XElement("order_id", order_id));
                    data.Add(new XElement("pay_nd", ""));
                    data.Add(new XElement("money_type", "CNY"));
                    data.Add(new XElement("pay_info", "信合_撤销"));
                    data.Add(new XElement("payment", GetPayType("")));
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销交易</TITLE><MESSAGE>撤销失败:" + retdata?.retCode + "；" + retdata?.retMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument docR = new XmlDocument();
            docR.LoadXml(doc.ToString());
            return docR;
        }

        #region 公共
        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            // Convert.ToInt64 rounds TotalSeconds to the nearest whole number rather than
            // truncating, so 10.6 seconds past the Unix epoch gives "11".
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
        /// <summary>
        /// This builds the text that Sign signs and that is sent as transData.
        /// </summary>
        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            // Ordinal order sorts by character code. Keys ccy, merchId and versionNo give
            // "ccy=CNY&merchId=...&versionNo=1.0.0". A null value is serialized as the text null,
            // so a null merchId yields "merchId=null". Values are not URL-encoded.
            var items = paramsMap.OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => p.Value != null ? p.Key + '=' + p.Value : p.Key + '=' + JsonConvert.SerializeObject(p.Value));
            return string.Join("&", items);
        }
        /// <summary>
        /// 因信合返回值格式为key=value&key2=value2
        /// 此方法将返回格式自动转为json返回
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        public static T Dejson<T>(string data)
        {
            // Rebuilds the reply as JSON text: "retCode=000000&orderId=A=1" becomes
            // {"retCode":"000000","orderId":"A=1"}, because each pair splits only at its first
            // '='. Blank input skips the conversion and throws the exception at the end.
            try
            {
                if (!string.IsNullOrWhiteSpace(data))
                {
                    //1.转换json
                    string str_json = "{";
                    string[] arr_request = data.Split('&');
                    for (int i = 0; i < arr_request.Length; i++)
                    {
                        // A segment with no '=' yields a key with no value, so the built JSON does
                        // not parse and DeserializeObject throws.
                        string[] arr_parameters = arr_request[i].Split(new[] { '=' }, 2);
                        for (int j = 0; j < arr_parameters.Length; j++)
                        {
                            // Double quotes in the text become single quotes so they do not end
                            // the JSON string early.
                            string str_temp = arr_parameters[j].Replace("\"", "'");
                            str_json += "\"" + str_temp + "\"";
                            if (j == 0)
                                str_json = str_json + ":";
                            // The comma is written after a value, but not after the last pair.
                            if (j == 1)
                            {
                                if (i != arr_request.Length - 1)
                                    str_json = str_json + ",";
                            }
                        }
                    }
                    str_json += "}";
                    return JsonConvert.DeserializeObject<T>(str_json);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            throw new Exception("银行接口数据返回异常！");
        }
        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="contentForSign"></param>
        /// <returns></returns>
        public string Sign(string contentForSign)
        {
            try
            {
                // The file is BaseDirectory + "cert\" + pfxname + ".pfx". Exportable is what
                // allows ExportParameters(true) below to return the private key.
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + "cert\\" + pfxname + ".pfx", pfxpwd, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
                //拿私钥
                System.Security.Cryptography.RSACryptoServiceProvider pvk = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PrivateKey;
                System.Security.Cryptography.RSACryptoServiceProvider csp = new System.Security.Cryptography.RSACryptoServiceProvider();
                // The private key parameters are copied into a new provider, which then signs the
                // UTF-8 bytes with SHA-256 and returns the signature as Base64.
                csp.ImportParameters(pvk.ExportParameters(true));
                //一定要是UTF8字节数组，不能是ASCII

                byte[] data = Encoding.UTF8.GetBytes(contentForSign);
                //signature
                return Convert.ToBase64String(csp.SignData(data, "SHA256"));
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("BestPayYF", $"签名异常：" + JsonConvert.SerializeObject(ex));
            }
            // On any failure the exception is logged and "" is returned, so callers still send the
            // request with an empty signMsg.
            return "";
        }

        private string GetPayType(string payType)
        {
            string RpayType = "";//微信  支付宝  银联  刷卡
            // Each label has two accepted codes, for example "001" and "2", which give the same
            // label. Unknown codes, including "", fall to the default label.
            switch (payType)
            {
                case "001":
                case "2":
                    RpayType = "微信";
                    break;
                case "002":
                case "1":
                    RpayType = "支付宝";
                    break;
                case "045":
                case "9":
                    RpayType = "银联";
                    break;
                case "11":
                    RpayType = "刷卡";
                    break;
                case "12":
                case "15":
                    RpayType = "数币";
                    break;
                default:
                    RpayType = "其他";
                    break;
            }
            // "0" puts a fixed prefix before the label, "1" returns the bare label, and "2"
            // returns one fixed label whatever the code. Any other isacronym value is itself
            // returned as the label.
            if (this.isacronym == "0")
            {
                return "信合" + RpayType;
            }
            if (this.isacronym == "1")
            {
                return RpayType;
            }
            if (this.isacronym == "2")
            {
                return "信合支付";
            }
            return this.isacronym;
        }
        #endregion
    }
}
