/*
 * Runs scan-code payments, refunds and status queries against a remote payment gateway for one
 * store, and returns each result as an XmlDocument shaped as WU_ROOT/HEAD/BODY. The constructor
 * decrypts a configuration file with the machine's MAC address and fills the gateway address, app
 * id, merchant id, private key and IP; a store-relation list in that file can replace the app id
 * and merchant id with the entry for the given store. Pay and Refund each store the transaction
 * date in Redis database 13 under "{id}_BOCPay", so Inquire and RefundInquire can send that date
 * when they poll later. Every request is a dictionary of common fields plus a JSON biz_content,
 * signed over the text built by getParamSrc and posted with HttpHelper. When a payment or refund
 * result is unclear, control passes to the matching query method, which polls until it sees a
 * final state or runs out of attempts.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Utility.StackExchangeRedis;
using Utils;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.BOCPay
{
    public class Submit
    {
        /// <summary>
        /// 交行支付服务器地址
        /// </summary>
        string url { set; get; }
        /// <summary>
        /// appid
        /// </summary>
        string appid { set; get; }
        /// <summary>
        /// 商户ID
        /// </summary>
        string mer_ptc_id { set; get; }
        /// <summary>
        /// Privatekey
        /// </summary>
        string Privatekey { set; get; }
        /// <summary>
        /// IP
        /// </summary>
        string IP { set; get; }
        /// <summary>
        /// 交行支付简称
        /// </summary>
        string isacronym { set; get; } = "1";
        /// <summary>
        /// 前置机上送多个门店
        /// </summary>
        List<Model.CodeRelation> CodeRelationList { set; get; }

        /// <summary>
        /// Fails fast: any error while loading, including a missing store entry, is rethrown as one
        /// exception whose message starts with the configuration-error text followed by the inner
        /// message. If DecryptFile returns null, every setting stays null and isacronym keeps its
        /// default of "1".
        /// </summary>
        public Submit(string recorgan, string filename)
        {
            XElement root = null;
            try
            {
                root = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (root != null)
                {
                    //0 是交行支付简称 1 是微信支付宝简称 2 交行支付
                    isacronym = root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value) ? "0" : root.Element("isacronym").Value.Trim();
                    url = root.Element("url")?.Value;
                    appid = root.Element("appid")?.Value;
                    mer_ptc_id = root.Element("mer_ptc_id")?.Value;
                    Privatekey = root.Element("Privatekey")?.Value;
                    IP = root.Element("IP")?.Value;
                    // Optional JSON array of per-store settings. When it is present, the store
                    // code passed in must appear in it, or construction fails.
                    string data = root.Element("CodeRelation")?.Value.Trim();

                    if (!string.IsNullOrEmpty(data))
                    {
                        var relations = JsonConvert.DeserializeObject<List<Model.CodeRelation>>(data);
                        CodeRelationList = relations;
                        // Only the first entry whose Code matches recorgan is used, and only its
                        // mer_ptc_id and appid replace the file-level values. The url, Privatekey
                        // and IP stay shared by every store.
                        var relation = relations.FirstOrDefault(x => x.Code == recorgan);
                        if (relation == null)
                        {
                            throw new Exception($"前置机未找到当前门店 {recorgan} 的商户配置信息,请检查支付配置");
                        }
                        this.mer_ptc_id = relation.mer_ptc_id;
                        this.appid = relation.appid;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        #region 支付

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="auth_type">支付类型</param>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">商品信息</param>
        /// <param name="money">交易金额</param>
        /// <param name="discountableMoney">可优惠金额</param>
        /// <param name="auth_code">支付条码</param>
        /// <param name="rec_organ">小票机构</param>
        /// <param name="rec_device">收档POS</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="goods_info">商品详情</param>
        /// <param name="pr">订单信息</param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney,
            string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info,
            ref PayRecord.PayRecord pr)
        {
            // Default success skeleton. Every branch below either replaces doc or returns another
            // method's result.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement _return = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", _return));
            string respon = "";//交行接收响应报文

            try
            {
                //生成交易日期
                var cacheRedis = new CsRedisHelper(13);
                // The date is written only when the key is empty. A repeated Pay for the same
                // order_id therefore keeps the first date, and Inquire later sends that date as
                // mer_trade_date.
                if (string.IsNullOrWhiteSpace(cacheRedis.StringGet($"{order_id}_BOCPay")))
                {
                    cacheRedis.StringSet($"{order_id}_BOCPay", DateTime.Now.ToString("yyyyMMdd"));
                }
                var path = "/api/pmssMpng/MPNG210002/v1";
                Dictionary<string, string> requestParams = new Dictionary<string, string>();
                requestParams.Add("app_id", appid);
                // msg_id is the current Unix time in seconds, so two requests sent within the same
                // second get the same value.
                requestParams.Add("msg_id", GetTimeStamp());
                requestParams.Add("fmt_type", "JSON");
                requestParams.Add("charset", "UTF-8");
                requestParams.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                Dictionary<string, object> biz_content = new Dictionary<string, object>();
                Dictionary<string, string> req_head = new Dictionary<string, string>();
                req_head.Add("trans_time", DateTime.Now.ToString("yyyyMMddHHmmss"));
                req_head.Add("version", "1.0");
                biz_content.Add("req_head", req_head);
                Dictionary<string, object> req_body = new Dictionary<string, object>();
                req_body.Add("scan_code_text", auth_code);
                req_body.Add("currency", "CNY");
                req_body.Add("tran_scene", "B2C-API-SCANCODE");
                req_body.Add("ip", string.IsNullOrEmpty(IP) ? Common.IPHelper.getIPAddr() : IP);
                req_body.Add("mer_ptc_id", mer_ptc_id);
                req_body.Add("mer_trade_time", DateTime.Now.ToString("HHmmss"));
                req_body.Add("mer_trade_date", DateTime.Now.ToString("yyyyMMdd"));
                req_body.Add("pay_mer_tran_no", order_id);
                // money arrives in the smallest currency unit and is sent in whole units. For
                // example, 1234 becomes 1234m / 100 = 12.34, and the request carries the string
                // "12.34".
                req_body.Add("total_amount", (Convert.ToDecimal(money) / 100).ToString());
                req_body.Add("location", "ONLINE");
                //商户额外上送字段
                Dictionary<string, string> terminfo = new Dictionary<string, string>();
                terminfo.Add("device_type", "11");
                req_body.Add("term_info", terminfo);
                biz_content.Add("req_body", req_body);
                // biz_content is serialized into a string before signing, so the signed text
                // contains the exact JSON that is posted.
                requestParams.Add("biz_content", JsonConvert.SerializeObject(biz_content));
                // The signature covers the API path plus every non-empty common field, sorted by
                // key. It is computed before "sign" is added, so the signature never covers
                // itself.
                string param = getParamSrc(path, requestParams);
                requestParams.Add("sign", Sign(param, Privatekey, "UTF-8"));
                var requestData = JsonConvert.SerializeObject(requestParams);
                // The full request, including biz_content, is logged before sending, and the raw
                // response is logged right after it arrives.
                NoPay.Submit.Log("BOCPay", $"{order_id}======支付请求报文：{requestData}");
                respon = HttpHelper.HttpPost(url + path, requestParams);
                NoPay.Submit.Log("BOCPay", $"{order_id}======支付响应报文：{respon}");
                // A response that deserializes to null, or that lacks any nested level, makes
                // every null-conditional check below false, and control reaches the final else
                // branch.
                var payRes = JsonConvert.DeserializeObject<Model.payResponseData>(respon);
                // Two levels of status are checked here. rsp_head.response_status reports whether
                // the call was handled, and biz_state reports the business outcome. Only S/S
                // counts as paid immediately.
                if (payRes?.rsp_biz_content?.rsp_head?.response_status == "S")
                {
                    if (payRes?.rsp_biz_content?.biz_state == "S")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        _return = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", _return));
                        _return.Add(new XElement("return_code", "SUCCESS"));
                        _return.Add(new XElement("return_msg", ""));
                        _return.Add(new XElement("order_id", order_id));
                        _return.Add(new XElement("pay_detail", ""));
                        // pay_nd carries the gateway's sys_order_no. Callers later pass this value
                        // to Refund as pay_nd.
                        _return.Add(new XElement("pay_nd", payRes?.rsp_biz_content?.rsp_body?.sys_order_no));
                        _return.Add(new XElement("money_type", "CNY"));
                        // On this path the money value is echoed in the same minor units the
                        // caller passed, not the converted amount.
                        _return.Add(new XElement("money", money));
                        _return.Add(new XElement("pay_info", "交行支付"));
                        _return.Add(new XElement("payment", GetPayType(auth_type)));
                    }
                    else
                    {
                        // The failure document keeps the body empty and puts both gateway messages
                        // into HEAD/MESSAGE, joined by a full-width semicolon.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + payRes?.rsp_biz_content?.rsp_msg + "；" + payRes?.rsp_biz_content?.rsp_head?.response_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else if (payRes?.rsp_biz_content?.rsp_head?.response_status == "P")
                {
                    if (payRes?.rsp_biz_content?.biz_state == "S")
                    {
                        // Polling uses isFor = true, so the result the caller gets is Inquire's
                        // document. On success that document labels the payment from an empty auth
                        // type and reports the gateway's total_amount.
                        return Inquire(order_id, "", auth_type, "", true);
                    }
                    else if (payRes?.rsp_biz_content?.biz_state == "F")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + payRes?.rsp_biz_content?.rsp_msg + "；" + payRes?.rsp_biz_content?.rsp_head?.response_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    {
                        return Inquire(order_id, "", auth_type, "", true);
                    }
                }
                else if (payRes?.rsp_biz_content?.rsp_head?.response_status == "F")
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + payRes?.rsp_biz_content?.rsp_msg + "；" + payRes?.rsp_biz_content?.rsp_head?.response_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + payRes?.rsp_biz_content?.rsp_msg + "；" + payRes?.rsp_biz_content?.rsp_head?.response_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                NoPay.Submit.Log("CQRCBRSA_Echase", $"{order_id}======客户端网络异常：{ex.Message}{ex.InnerException?.Message}");
                PayRecord.QueryRecord queryRecord = new PayRecord.QueryRecord();
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape is needed because the text is placed inside a string that
                // XDocument.Parse reads. Without escaping, a '<' or '&' in the exception text or
                // the raw response would make Parse throw inside the catch block. The raw response
                // is appended to help diagnosis.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + respon) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The LINQ-to-XML document is converted to an XmlDocument by serializing it and
            // parsing it back, because callers expect XmlDocument.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

        #endregion

        #region 查询

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">支付服务器返回的订单号</param>
        /// <param name="auth_type">支付类型</param>
        /// <param name="rec_organ">小票机构</param>
        /// <param name="isFor">是否循环查询</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement _return = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", _return));

            string respon = "";//交行接收响应报文

            try
            {
                //循环次数
                int number = 1;
                // Without isFor only one query is sent. With isFor the count comes from the
                // LMPollingTimes app setting, or 45 when that setting is empty. A non-numeric
                // setting makes Convert.ToInt32 throw, and the general catch turns that into the
                // internal-error document.
                if (isFor)
                {
                    string Polling = ConfigurationManager.AppSettings["LMPollingTimes"];
                    number = Convert.ToInt32(string.IsNullOrEmpty(Polling) ? "45" : Polling);
                }

                // Reads the date that Pay stored for this order. If the key is missing, today's
                // date is sent as mer_trade_date.
                var trade_date = new CsRedisHelper(13).StringGet($"{order_id}_BOCPay");

                if (string.IsNullOrWhiteSpace(trade_date))
                {
                    trade_date = DateTime.Now.ToString("yyyyMMdd");
                }

                // number works both as the remaining attempt count and as the stop flag. Setting
                // it to -1 ends the loop at once. With 45 attempts that all see WAITPAY, the loop
                // sleeps 45 × 2 s = 90 s plus the request time.
                while (number > 0)
                {
                    var path = "/api/pmssMpng/MPNG020702/v1";
                    Dictionary<string, string> requestParams = new Dictionary<string, string>();
                    requestParams.Add("app_id", appid);
                    requestParams.Add("msg_id", GetTimeStamp());
                    requestParams.Add("fmt_type", "JSON");
                    requestParams.Add("charset", "UTF-8");
                    requestParams.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    Dictionary<string, object> biz_content = new Dictionary<string, object>();
                    Dictionary<string, string> req_head = new Dictionary<string, string>();
                    req_head.Add("trans_time", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    req_head.Add("version", "1.0");
                    biz_content.Add("req_head", req_head);
                    Dictionary<string, string> req_body = new Dictionary<string, string>();
                    req_body.Add("mer_trade_date", trade_date);
                    req_body.Add("pay_mer_tran_no", order_id);
                    req_body.Add("tran_scene", "B2C-API-SCANCODE");
                    req_body.Add("mer_ptc_id", mer_ptc_id);
                    biz_content.Add("req_body", req_body);
                    requestParams.Add("biz_content", JsonConvert.SerializeObject(biz_content));
                    string param = getParamSrc(path, requestParams);
                    requestParams.Add("sign", Sign(param, Privatekey, "UTF-8"));
                    var requestData = JsonConvert.SerializeObject(requestParams);
                    NoPay.Submit.Log("BOCPay", $"{order_id}======查询请求报文：{requestData}");
                    respon = HttpHelper.HttpPost(url + path, requestParams);
                    NoPay.Submit.Log("BOCPay", $"{order_id}======查询响应报文：{respon}");
                    var query = JsonConvert.DeserializeObject<Model.queryResponseData>(respon);
                    // Success requires both order_status "PAIED" (the gateway's spelling) and
                    // biz_state S.
                    if (query?.rsp_biz_content?.rsp_body?.order_status == "PAIED" && query?.rsp_biz_content?.biz_state == "S")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        _return = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", _return));
                        _return.Add(new XElement("return_code", "SUCCESS"));
                        _return.Add(new XElement("return_msg", ""));
                        _return.Add(new XElement("order_id", order_id));
                        _return.Add(new XElement("pay_detail", ""));
                        _return.Add(new XElement("pay_nd", query?.rsp_biz_content?.rsp_body?.sys_order_no));
                        _return.Add(new XElement("money_type", "CNY"));
                        // total_amount is copied as the gateway returns it, which is in whole
                        // units, unlike Pay's direct success path.
                        _return.Add(new XElement("money", query?.rsp_biz_content?.rsp_body?.total_amount.ToString()));
                        _return.Add(new XElement("pay_info", "交行_查询"));
                        // No auth type is passed, so the label always falls to the default "其他"
                        // category before isacronym is applied.
                        _return.Add(new XElement("payment", GetPayType("")));
                        number = -1;//返回成功停止循环
                    }
                    else if (query?.rsp_biz_content?.biz_state == "S" && query?.rsp_biz_content?.rsp_body?.order_status == "WAITPAY")
                    {
                        number--;
                        //保留交易关闭状态，用于查询。
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + query?.rsp_biz_content?.rsp_msg + "_" + query?.rsp_biz_content?.rsp_head?.response_msg + "；" + query?.rsp_biz_content?.rsp_code + "_" + query?.rsp_biz_content?.rsp_head?.response_code + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        System.Threading.Thread.Sleep(2000);
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + query?.rsp_biz_content?.rsp_msg + "_" + query?.rsp_biz_content?.rsp_head?.response_msg + "；" + query?.rsp_biz_content?.rsp_code + "_" + query?.rsp_biz_content?.rsp_head?.response_code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        number = -1;//返回失败停止循环
                    }
                }
            }
            catch (WebException ex)
            {
                // A network error ends polling at once; the exception text and the last raw
                // response are returned in an escaped message.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + respon) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + respon) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

        #endregion

        #region 退款查询

        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="order_id">订单号,系统退款订单号</param>
        /// <param name="pay_nd">支付整服号</param>
        /// <param name="auth_type">支付方式</param>
        /// <param name="rec_organ">小票机构</param>
        /// <returns></returns>
        public XmlDocument RefundInquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement _return = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", _return));
            string respon = "";//交行接收响应报文

            try
            {
                //循环次数
                string Polling = ConfigurationManager.AppSettings["LMPollingTimes"];
                var number = Convert.ToInt32(string.IsNullOrEmpty(Polling) ? "45" : Polling);

                // Reads the date that Refund stored under the refund number. If the key is
                // missing, the current date is sent as mer_refund_date.
                var trade_date = new CsRedisHelper(13).StringGet($"{order_id}_BOCPay");

                if (string.IsNullOrWhiteSpace(trade_date))
                {
                    trade_date = DateTime.Now.ToString("yyyyMMdd");
                }

                while (number > 0)
                {
                    var path = "/api/pmssMpng/MPNG020703/v1";
                    Dictionary<string, string> requestParams = new Dictionary<string, string>();
                    requestParams.Add("app_id", appid);
                    requestParams.Add("msg_id", GetTimeStamp());
                    requestParams.Add("fmt_type", "JSON");
                    requestParams.Add("charset", "UTF-8");
                    requestParams.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    Dictionary<string, object> biz_content = new Dictionary<string, object>();
                    Dictionary<string, string> req_head = new Dictionary<string, string>();
                    req_head.Add("trans_time", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    req_head.Add("version", "1.0");
                    biz_content.Add("req_head", req_head);
                    Dictionary<string, string> req_body = new Dictionary<string, string>();
                    req_body.Add("mer_refund_date", trade_date);
                    req_body.Add("refund_mer_tran_no", order_id);
                    req_body.Add("tran_scene", "B2C-API-SCANCODE");
                    req_body.Add("mer_ptc_id", mer_ptc_id);
                    biz_content.Add("req_body", req_body);
                    requestParams.Add("biz_content", JsonConvert.SerializeObject(biz_content));
                    string param = getParamSrc(path, requestParams);
                    requestParams.Add("sign", Sign(param, Privatekey, "UTF-8"));
                    var requestData = JsonConvert.SerializeObject(requestParams);
                    NoPay.Submit.Log("BOCPay", $"{order_id}======退款查询请求报文：{requestData}");
                    respon = HttpHelper.HttpPost(url + path, requestParams);
                    NoPay.Submit.Log("BOCPay", $"{order_id}======退款查询响应报文：{respon}");
                    var refundQurey = JsonConvert.DeserializeObject<Model.queryrefundResponseData>(respon);

                    // Either REFUNDED or REFUNDALL counts as done, as long as biz_state is S.
                    if ((refundQurey?.rsp_biz_content?.rsp_body?.order_status == "REFUNDED" || refundQurey?.rsp_biz_content?.rsp_body?.order_status == "REFUNDALL") && refundQurey?.rsp_biz_content?.biz_state == "S")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        _return = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", _return));
                        _return.Add(new XElement("return_code", "SUCCESS"));
                        _return.Add(new XElement("return_msg", ""));
                        _return.Add(new XElement("order_id", order_id));
                        _return.Add(new XElement("pay_detail", ""));
                        // pay_nd is left empty on this path because the refund query result is not
                        // read for an order number here.
                        _return.Add(new XElement("pay_nd", ""));
                        _return.Add(new XElement("money_type", "CNY"));
                        // refund_amount is copied as the gateway reports it, in whole units.
                        _return.Add(new XElement("money", refundQurey?.rsp_biz_content?.rsp_body?.refund_amount.ToString()));
                        _return.Add(new XElement("pay_info", "交行_退款查询"));
                        _return.Add(new XElement("payment", GetPayType("")));
                        number = -1;//返回成功停止循环
                    }
                    else if (refundQurey?.rsp_biz_content?.biz_state == "S" && refundQurey?.rsp_biz_content?.rsp_body?.order_status == "WAITPAY")
                    {
                        //保留交易关闭状态，用于查询。
                        number--;
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>查询失败:" + refundQurey?.rsp_biz_content?.rsp_msg + "_" + refundQurey?.rsp_biz_content?.rsp_head?.response_msg + "；" + refundQurey?.rsp_biz_content?.rsp_code + "_" + refundQurey?.rsp_biz_content?.rsp_head?.response_code + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        System.Threading.Thread.Sleep(2000);
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>查询失败:" + refundQurey?.rsp_biz_content?.rsp_msg + "_" + refundQurey?.rsp_biz_content?.rsp_head?.response_msg + "；" + refundQurey?.rsp_biz_content?.rsp_code + "_" + refundQurey?.rsp_biz_content?.rsp_head?.response_code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        number = -1;//返回失败停止循环
                    }
                }
            }
            catch (WebException ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + respon) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + respon) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

        #endregion

        #region 退款交易

        /// <summary>
        /// 退款交易
        /// </summary>
        /// <param name="refund_id">退款订单号</param>
        /// <param name="order_id">原订单号订单号</param>
        /// <param name="pay_nd">支付服务器返回的订单号</param>
        /// <param name="money">原订单金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">支付类型</param>
        /// <param name="rec_organ">小票机构</param>
        /// <param name="rec_device">收档POS</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="reason">退款原因</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement _return = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", _return));
            string respon = "";//交行接收响应报文

            try
            {
                // When this returns true, no new refund request is sent. The existing refund is
                // queried by refund_id.
                bool redisBool = RefundCache.GetRefundRedis(refund_id, order_id, pay_nd);
                if (redisBool)
                {
                    return RefundInquire(refund_id, "", auth_type, "");
                }

                //生成交易日期
                var cacheRedis = new CsRedisHelper(13);
                // The refund date is stored under the refund number, not the order number, because
                // RefundInquire looks it up by refund_id.
                if (string.IsNullOrWhiteSpace(cacheRedis.StringGet($"{refund_id}_BOCPay")))
                {
                    cacheRedis.StringSet($"{refund_id}_BOCPay", DateTime.Now.ToString("yyyyMMdd"));
                }
                var path = "/api/pmssMpng/MPNG020701/v2";
                Dictionary<string, string> requestParams = new Dictionary<string, string>();
                requestParams.Add("app_id", appid);
                requestParams.Add("msg_id", GetTimeStamp());
                requestParams.Add("fmt_type", "JSON");
                requestParams.Add("charset", "UTF-8");
                requestParams.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                Dictionary<string, object> biz_content = new Dictionary<string, object>();
                Dictionary<string, string> req_head = new Dictionary<string, string>();
                req_head.Add("trans_time", DateTime.Now.ToString("yyyyMMddHHmmss"));
                req_head.Add("version", "1.0");
                biz_content.Add("req_head", req_head);
                Dictionary<string, string> req_body = new Dictionary<string, string>();
                // Minor units are converted to whole units here as well. For example, a refund_fee
                // of 500 is sent as 500m / 100 = "5".
                req_body.Add("amount", (Convert.ToDecimal(refund_fee) / 100).ToString());
                req_body.Add("tran_scene", "B2C-API-SCANCODE");
                req_body.Add("mer_ptc_id", mer_ptc_id);
                req_body.Add("refund_mer_tran_no", refund_id);
                // The refund links to the original payment through both the merchant order number
                // and the gateway's sys_order_no (pay_nd).
                req_body.Add("pay_mer_tran_no", order_id);
                req_body.Add("sys_order_no", pay_nd);
                req_body.Add("currency", "CNY");
                req_body.Add("mer_refund_time", DateTime.Now.ToString("HHmmss"));
                req_body.Add("mer_refund_date", DateTime.Now.ToString("yyyyMMdd"));
                biz_content.Add("req_body", req_body);
                requestParams.Add("biz_content", JsonConvert.SerializeObject(biz_content));
                string param = getParamSrc(path, requestParams);
                requestParams.Add("sign", Sign(param, Privatekey, "UTF-8"));
                var requestData = JsonConvert.SerializeObject(requestParams);
                NoPay.Submit.Log("BOCPay", $"{order_id}======退款请求报文：{requestData}");
                respon = HttpHelper.HttpPost(url + path, requestParams);
                NoPay.Submit.Log("BOCPay", $"{order_id}======退款响应报文：{respon}");
                var refund = JsonConvert.DeserializeObject<Model.refundRelationData>(respon);
                // Only S/S is taken as an immediate success. Every other result, including a null
                // response, is resolved by querying rather than reported as a failure.
                if (refund?.rsp_biz_content?.rsp_head?.response_status == "S")
                {
                    if (refund?.rsp_biz_content?.biz_state == "S")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        _return = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", _return));
                        _return.Add(new XElement("return_code", "SUCCESS"));
                        _return.Add(new XElement("return_msg", ""));
                        _return.Add(new XElement("order_id", order_id));
                        _return.Add(new XElement("pay_detail", ""));
                        _return.Add(new XElement("pay_nd", refund?.rsp_biz_content?.rsp_body?.sys_order_no));
                        _return.Add(new XElement("money_type", "CNY"));
                        // The success document reports money, the original order amount, not
                        // refund_fee.
                        _return.Add(new XElement("money", money));
                        _return.Add(new XElement("pay_info", "交行_退款"));
                        _return.Add(new XElement("payment", GetPayType(auth_type)));
                    }
                    else
                    {
                        return RefundInquire(refund_id, "", auth_type, "");
                    }
                }
                else
                {
                    // 系统内部错误、系统异常。此类不明确的响应或返回失败的退款交易，请将退款交易做挂起或待查询处理，隔段时间查询退款交易的状态
                    return RefundInquire(refund_id, "", auth_type, "");
                }
            }
            catch (WebException ex)
            {
                // Unlike Pay, a network error during a refund is not followed by a query; it is
                // returned at once as a network-error document.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + respon) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + respon) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

        #endregion

        #region 撤销

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="auth_type">支付类型</param>
        /// <param name="order_id">本方订单号</param>
        /// <param name="rec_organ">小票机构号</param>
        /// <param name="pay_nd">支付服务器订单号</param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement _return = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", _return));
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

        #endregion

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            var ts = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
            return ts.ToString();
        }

        /// <summary>
        /// 获得模拟浏览器请求的json字符串
        /// </summary>
        /// <param name="Posturl">接口地址如：/api/mpcsMpng/MPNG0202/v1</param>
        /// <param name="param">模拟http参数</param>
        /// <returns></returns>
        public static string getParamSrc(string Posturl, Dictionary<string, string> param)
        {
            var relOrder = param.OrderBy(s => s.Key);//按照key升序排列
            StringBuilder sb = new StringBuilder(Posturl);
            sb.Append("?");
            // first turns true after the first pair is written, so "&" goes only between pairs and
            // never right after "?".
            bool first = false;
            foreach (var kvp in relOrder)
            {
                string key = kvp.Key;
                string value = kvp.Value;
                if (value != null && key != null && !value.Equals(""))
                {
                    if (first)
                    {
                        sb.Append("&");
                    }
                    else
                    {
                        first = true;
                    }
                    sb.Append(key).Append("=").Append(value);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="prestr">待签名请求参数串</param>
        /// <param name="key">商户私钥</param>
        /// <param name="_input_charset">字符编码格式 目前支持 gbk 或 utf-8</param>
        /// <returns></returns>
        public static string Sign(string prestr, string key, string _input_charset)
        {
            return RSAClass.RSAFromPkcs8.signWithRSASHA256(prestr, key, _input_charset);
        }

        /// <summary>
        /// 获取支付类型
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        string GetPayType(string payType)
        {
            string payment = "";
            switch (payType)
            {
                case ("WX"):
                case ("001"):
                    payment = "微信";
                    break;
                case ("AL"):
                case ("002"):
                    payment = "支付宝";
                    break;
                case ("UN"):
                case ("005"):
                case ("045"):
                    payment = "银联";
                    break;
                default:
                    payment = "其他";
                    break;
            }

            if (payType == "BH") return "交行支付";
            if (isacronym == "0")
            {
                return $"交行{payment}";
            }
            else if (isacronym == "1")
            {
                return payment;
            }
            else if (isacronym == "2")
            {
                return "交行支付";
            }
            // An isacronym value other than "0", "1" or "2" is itself returned as the label, so a
            // value such as "3" in the configuration shows up as "3".
            return isacronym;
        }
    }
}
