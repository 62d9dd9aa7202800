/*
 * Connects a payment terminal to the SPDB acquiring API for payment by customer authorization
 * code, refunds and order-status queries, and returns each outcome as a WU_ROOT XML document. The
 * constructor loads encrypted settings once, and every request then takes the same steps:
 * serialize a JSON body, pass it with the client credentials and keys to SPDBSMEncryptorHelper,
 * call Info, and deserialize the decrypted reply into SpdbRoot. PayOrder and ReturnOrder do not
 * rely on the first reply alone; they confirm the outcome through Query, which can poll the status
 * endpoint every two seconds until the order reaches a final state or the poll count runs out.
 * Success fills RETURN_DATA elements under BODY, while failures and exceptions replace the whole
 * document with a HEAD carrying TYPE, CODE, TITLE and MESSAGE. GetPayMent turns the bank's
 * transaction type and the isacronym setting into the payment label returned to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Common;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.Comm.goods;
using Utils;
using NORVADEX.Pay.EvroLin.PayRecord;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.SwiftPassSpdb
{
    /// <summary>
    ///     浦发支付
    /// </summary>
    public class SwiftPassPay
    {
        /// <summary>
        /// 是否上送门店信息
        /// </summary>
        private string _isupload
        {
            get;
            set;
        }

        /// <summary>
        /// 客户端id
        /// </summary>
        private string clientId
        {
            get;
            set;
        }

        /// <summary>
        /// 供应商分配 secret
        /// </summary>
        private string secret
        {
            get;
            set;
        }

        /// <summary>
        /// 交易上送公钥(商户)
        /// </summary>
        private string privatekey
        {
            get;
            set;
        }

        /// <summary>
        /// 浦发公钥
        /// </summary>
        private string spdb_publicKey
        {
            get;
            set;
        }

        /// <summary>
        /// Base address of the API; each request appends its own path: /acquiring/appPay/initiation
        /// to pay, /acquiring/appPay/return to refund and /acquiring/appPay/status to query.
        /// </summary>
        private string api_url
        {
            get;
            set;
        }

        /// <summary>
        /// 浦发唯一商户号
        /// </summary>
        private string spdbMrchNo
        {
            get;
            set;
        }

        /// <summary>
        /// 终端号
        /// </summary>
        private string terminalNo
        {
            get;
            set;
        }

        /// <summary>
        /// 是否使用配置简称
        /// </summary>
        private string isacronym {
            get;
            set;
        }

        /// <summary>
        /// 支付状态
        /// </summary>
        private string des="01-交易失败 03-部分退货 04-全部退货 05-退货中 09-支付中 99-超时";

        /// <summary>
        /// 浦发构造函数
        /// </summary>
        /// <param name="filename"></param>
        public SwiftPassPay(string filename)
        {
            XElement config = null;
            try
            {
                // The settings file is decrypted with the MAC address from GetSystemInfo as the
                // key argument, and every setting is read from a child of the returned element. A
                // missing element leaves its field null through the ?. operator instead of
                // throwing, so a missing setting is not reported here.
                config = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                api_url = config.Element("api_url")?.Value.Trim();
                spdbMrchNo = config.Element("spdbMrchNo")?.Value.Trim();
                // The terminal number is upper-cased as well as trimmed, and it is sent in that
                // form in the payment body.
                terminalNo= config.Element("terminalNo")?.Value.Trim().ToUpper();
                clientId = config.Element("clientId")?.Value.Trim();
                secret = config.Element("secret")?.Value.Trim();
                privatekey = config.Element("privatekey")?.Value.Trim();
                spdb_publicKey = config.Element("spdb_publicKey")?.Value.Trim();
                // isacronym falls back to "0" when its element is missing or empty. A
                // whitespace-only value passes this test but trims to an empty string, which
                // GetPayMent treats the same as "0".
                isacronym = config.Element("isacronym") == null || string.IsNullOrEmpty(config.Element("isacronym").Value) ? "0" : config.Element("isacronym").Value.Trim();
            }
            catch (Exception ex)
            {
                // Any failure, including a file that cannot be decrypted, becomes a plain
                // Exception whose message joins the outer and inner messages. The original
                // exception is not attached as InnerException.
                throw new Exception("加载配置出错：" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 交易支付
        /// </summary>
        /// <param name="Money">金额（分）</param>
        /// <param name="authCode">付款码</param>
        /// <param name="OrderId">终端订单号</param>
        /// <param name="Subject">商品描述</param>
        /// <param name="StartTime">交易开始时间</param>
        /// <param name="EndTime">交易结束时间</param>
        /// <param name="IP">终端IP</param>
        /// <param name="Rec_device">终端设备号</param>
        /// <param name="Rec_man">操作员号</param>
        /// <param name="Rec_organ">商户号</param>
        /// <param name="goods_info">商品信息</param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument PayOrder(
            int Money,
            string authCode,
            string OrderId,
            string Subject,
            string StartTime,
            string EndTime,
            string IP,
            string Rec_device,
            string Rec_man,
            string Rec_organ,
            string goods_info,
            ref PayRecord.PayRecord pr)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            string apiget = "";

            //授权码支付
            try
            {
                // goods_info must be valid JSON for a YGoodsInfo list, because a parse failure
                // throws before any request is sent and the catch returns an internal error
                // document. Money is in fen and is divided by 100 as a decimal, so 1234 is sent as
                // transAmt "12.34". The transaction type is always sent as OC.
                var goods =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);
                //组装请求参数
                decimal totalAmt = (decimal)Money / 100;
                //授权码支付url
                string url = api_url + "/acquiring/appPay/initiation";
                //请求报文体
                string bodyData = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    terminalNo = terminalNo,
                    cmdtyInfo = Subject, // 商品详情
                    transAmt = totalAmt.ToString(),//交易金额
                    authCd = authCode,//授权码
                    tranType = "OC",//交易类型
                    spdbMrchNo = spdbMrchNo,
                    mrchOrdrNo = OrderId,
                    mrchTm = DateTime.Now.ToString("yyyyMMddHHmmss"),//下单时间
                    mrchInfo = Rec_organ,//信息摘要
                });
                //请求方法名
                string httpMethod = "post";

                //客户端初始化参数
                SPDBSMEncryptor.SPDBSMEncryptorHelper smRequest = new SPDBSMEncryptor.SPDBSMEncryptorHelper();
                // initParams takes the client id, secret, both keys, the full URL, the JSON body
                // and the HTTP verb. Info then performs the call, and its result exposes the
                // request body it produced (NewBodyData, logged as the request) and the decrypted
                // reply (ResDecryBody).
                smRequest.initParams(clientId, secret, privatekey, spdb_publicKey, url, bodyData, httpMethod);
                //调用浦发支付
                SPDBSMEncryptor.SMInfoModel result = smRequest.Info();
                //请求报文
                Submit.Log("SwiftPassSpdb", OrderId + "======支付请求参数：" + result.NewBodyData);

                // An unreadable reply throws here or when statusCode is read, and the outer catch
                // handles it.
                SpdbRoot rootData = Newtonsoft.Json.JsonConvert.DeserializeObject<SpdbRoot>(result.ResDecryBody);
                Submit.Log("SwiftPassSpdb", OrderId + "======支付响应：" + result.ResDecryBody);
                // Both 0000 and 0001 count as accepted. The payment result is not taken from this
                // reply but is confirmed by SerchPayOrder with polling on, so a payment still in
                // progress (status 09) is waited for up to the poll count.
                if (rootData.statusCode == "0000" || rootData.statusCode == "0001")
                {
                    // Before polling starts, today's yyyyMMdd date is cached under the order
                    // number for three days.
                    DataCache.SetCache(OrderId, DateTime.Now.ToString("yyyyMMdd"), TimeSpan.FromDays(3));
                    // The query document is returned unchanged. Whatever SerchPayOrder reports,
                    // success with ordrSt 00 or a 查询失败 error, becomes the payment result. The
                    // transaction id is passed as empty.
                    return SerchPayOrder(OrderId, "", true);
                }
                else
                {
                    // The raw response body is concatenated into the XML, so characters such as <
                    // or & in it make Parse throw, and the catch below returns the error document.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>" + result.ResDecryBody + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // The exception text is escaped before it is spliced into the XML.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + apiget) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            //返回数据
            XmlDocument ret = new XmlDocument();
            // The XDocument is serialized and reparsed because the method's return type is
            // XmlDocument.
            ret.LoadXml(doc.ToString());
            return ret;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="tbout_trade_no">商户订单号</param>
        /// <param name="tbtransaction_id">交易订单流水号</param>
        /// <param name="tbout_refund_no">商户退款单号</param>
        /// <param name="tbtotal_fee">订单金额</param>
        /// <param name="tbrefund_fee">退款金额</param>
        /// <param name="Drrefund_channel">退款渠道</param>
        /// <param name="organ">机构号</param>
        /// <returns></returns>
        public XmlDocument ReturnOrder(string tbout_trade_no, string tbtransaction_id, string tbout_refund_no, double tbtotal_fee, double tbrefund_fee, string Drrefund_channel, string organ)
        {
            // This empty skeleton is returned only on the success paths, where RETURN_DATA is
            // filled. Every failure path replaces doc with an error document that has an empty
            // BODY.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));

            //组装请求参数------------------

            string apiget = "";
            try
            {

                // tbrefund_fee is in fen, like PayOrder's Money, so 500 becomes 5. The same value
                // is echoed in the money element on success.
                decimal refundFee = (decimal)tbrefund_fee / 100;
                
                //已存在的退款单不再重复退款，只查询原订单的退款状态

                if (Common.RefundCache.GetRefundRedis(tbout_refund_no,tbout_trade_no,tbtransaction_id))
                {
                    // GetRefundRedis is checked with the refund number, order number and
                    // transaction id. When it returns true, no refund request is sent and the
                    // original order is polled with refund left false. A status of 00 therefore
                    // ends polling at once and is reported as 退款失败, while 03 or 04 is reported as
                    // success.
                    XmlDocument ret3 = new XmlDocument();
                    //查原订单
                    SpdbRoot serchRoot = Query(tbout_trade_no,true);

                    //退款成功
                    if (serchRoot.ordrSt == "03" || serchRoot.ordrSt == "04")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", serchRoot.mrchOrdrNo));
                        body.Add(new XElement("pay_nd", serchRoot.mrchOrigOrdrNo));
                        body.Add(new XElement("money_type", "CNY"));
                        // money reports the requested refund amount, not an amount read from the
                        // bank's reply.
                        body.Add(new XElement("money", refundFee));
                        body.Add(new XElement("pay_info", "浦发支付_退款"));
                        // The payment label comes from the tranType of the queried order, not from
                        // the refund reply.
                        string Payment = GetPayMent(serchRoot.tranType);
                        body.Add(new XElement("payment", Payment));
                    }
                    else
                    {
                        // The failure message joins the bank's bsnStCmnt, the des legend of status
                        // codes and the raw ordrSt, so the number shown can be read against the
                        // legend.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + serchRoot.bsnStCmnt + ",支付状态(" + des + ")：" + serchRoot.ordrSt + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }

                    //返回数据
                    ret3.LoadXml(doc.ToString());
                    return ret3;
                }

                // refundDate starts empty, so the extraction below always runs.
                var refundDate = "";
                try
                {
                    if (string.IsNullOrEmpty(refundDate))
                    {
                        // Same date rule as in Query: the refund's original order date is read from
                        // the order number, falling back to today when no valid date is found.
                        int n = tbout_trade_no.IndexOf(DateTime.Now.Year.ToString());
                        // The first occurrence of the current year in the order number starts the
                        // eight characters taken as yyyyMMdd. If the year is absent, IndexOf
                        // returns -1 and Substring throws; it also throws when fewer than eight
                        // characters follow. In both cases the catch sends today's date. For an
                        // order placed in an earlier year, the current year is usually absent and
                        // today's date is sent.
                        refundDate = tbout_trade_no.Substring(n, 8);
                        DateTime origDate;
                        if (!DateTime.TryParseExact(refundDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out origDate))
                            refundDate = DateTime.Now.ToString("yyyyMMdd");
                    }
                }
                catch (Exception)
                {
                    refundDate = DateTime.Now.ToString("yyyyMMdd");
                }



                //退款url
                string url = api_url + "/acquiring/appPay/return";
                //请求报文体
                string bodyData = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    spdbMrchNo = spdbMrchNo,
                    mrchOrigDt = refundDate,
                    transAmt = refundFee.ToString(),
                    mrchOrigOrdrNo = tbout_trade_no,
                    mrchOrdrNo = tbout_refund_no,
                });
                //请求方法名
                string httpMethod = "post";
                
                // The refund body pairs the original order (mrchOrigOrdrNo, with its date in
                // mrchOrigDt) with the new refund number as mrchOrdrNo. transAmt is the refund
                // amount in yuan.
                SPDBSMEncryptor.SPDBSMEncryptorHelper smRequest = new SPDBSMEncryptor.SPDBSMEncryptorHelper();

                // Unlike payment and query, the refund log records the JSON body before it goes
                // through the helper, not NewBodyData.
                Submit.Log("SwiftPassSpdb", tbout_trade_no + "======退款请求参数：" + bodyData);
                //客户端初始化参数
                smRequest.initParams(clientId, secret, privatekey, spdb_publicKey, url, bodyData, httpMethod);
                //调用浦发支付
                SPDBSMEncryptor.SMInfoModel result = smRequest.Info();
                Submit.Log("SwiftPassSpdb", tbout_trade_no + "======退款响应：" + result.ResDecryBody);
                // Only ordrSt is read from this reply. With refund set, the follow-up Query keeps
                // polling through 00 and 05. With the default 45 polls and a two-second pause
                // after each, an unconfirmed refund can hold the call for about 90 seconds before
                // it is reported as 退款失败 with the last status.
                SpdbRoot rootData = Newtonsoft.Json.JsonConvert.DeserializeObject<SpdbRoot>(result.ResDecryBody);

                // 05 (refund in progress) and 00 are accepted along with 03 and 04; the original
                // order is then polled until it shows 03 or 04 or the polling count runs out, and
                // only 03 or 04 counts as a successful refund.
                if (rootData.ordrSt == "05" || rootData.ordrSt == "00" || rootData.ordrSt == "03" || rootData.ordrSt == "04")
                {
                    //退款后查询原订单
                    SpdbRoot serchRoot = Query(tbout_trade_no,true,true);

                    //退款成功
                    if (serchRoot.ordrSt == "03" || serchRoot.ordrSt == "04")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", serchRoot.mrchOrdrNo));
                        body.Add(new XElement("pay_nd", serchRoot.mrchOrigOrdrNo));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", refundFee));
                        body.Add(new XElement("pay_info", "浦发支付_退款"));
                        string Payment = GetPayMent(serchRoot.tranType);
                        body.Add(new XElement("payment", Payment));
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + serchRoot.bsnStCmnt + ",支付状态(" + des + ")：" + serchRoot.ordrSt + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }

                }
                else
                {
                    // Any other first-reply status, such as 01 or 09, fails at once without
                    // querying the order.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + rootData.bsnStCmnt + ",支付状态(" + des + ")：" + rootData.ordrSt + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // Query rethrows its errors as 查询异常, so a failed status poll also ends here, with
                // the title 退款方法内部错误.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + apiget) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            //返回数据
            XmlDocument ret = new XmlDocument();
            ret.LoadXml(doc.ToString());
            return ret;
        }

        /// <summary>
        /// 查询支付结果
        /// </summary>
        /// <param name="tbout_trade_no">商户订单号</param>
        /// <param name="tbtransaction_id">交易订单流水号</param>
        /// <param name="isFor">true扫码查询，false其他查询</param>
        /// <returns></returns>
        public XmlDocument SerchPayOrder(string tbout_trade_no, string tbtransaction_id,bool isFor=false)
        {
            // As in ReturnOrder, this skeleton survives only when the status is 00. Every other
            // outcome replaces doc.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body));
            string apiget = "";

            try
            {
                // isFor controls polling. PayOrder passes true, so Query retries until a final
                // state. A caller using the default false gets a single status request followed by
                // a two-second pause.
                SpdbRoot rootData = Query(tbout_trade_no,isFor);
                // Only 00 (trade success) fills RETURN_DATA. Statuses 01, 03 and 04, and any
                // non-final status still present after polling, fall through to the error
                // document.
                if (rootData.ordrSt == "00")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", ""));
                    body.Add(new XElement("order_id", rootData.mrchOrdrNo));
                    body.Add(new XElement("pay_nd", rootData.mrchOrigOrdrNo));
                    body.Add(new XElement("money_type", "CNY"));
                    // money here is the bank's transAmt text as returned, while the refund
                    // response reports the requested amount.
                    body.Add(new XElement("money", rootData.transAmt));
                    body.Add(new XElement("pay_info", "浦发支付_查询"));
                    string Payment = GetPayMent(rootData.tranType);
                    body.Add(new XElement("payment", Payment));
                }

                else
                {
                    // bsnStCmnt is concatenated without escaping. Markup characters in it make
                    // Parse throw, and the catch below then returns 查询方法内部错误 instead.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>" + rootData.bsnStCmnt + ",支付状态(" + des + ")：" + rootData.ordrSt + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }
            }
            catch (Exception ex)
            {
               
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + apiget) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            //返回数据
            XmlDocument ret = new XmlDocument();
            ret.LoadXml(doc.ToString());
            return ret;
        }

        /// <summary>
        /// 支付、退款查询公用方法
        /// </summary>
        /// <param name="tbout_trade_no"></param>
        /// <param name="isFor"></param>
        /// <param name="refund"></param>
        /// <returns></returns>
        private SpdbRoot Query(string tbout_trade_no,bool isFor=false,bool refund=false)
        {
            // One request is made unless polling is requested.
            int realTimes = 1;
            if (isFor)
            {
                string s = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];//轮询次数
                // The poll count comes from the LMPollingTimes app setting, or 45 when it is
                // missing or empty. A non-numeric value makes Convert.ToInt32 throw before the
                // try, so the exception reaches the caller's catch without the 查询异常 wrapping. A
                // count of zero or less sends no request at all.
                realTimes = Convert.ToInt32(string.IsNullOrEmpty(s) ? "45" : s);

            }
            // Starts as an empty SpdbRoot, so a zero poll count returns an object whose fields are
            // all null rather than null itself. SerchPayOrder then reports failure with an empty
            // status.
            SpdbRoot rootData= new SpdbRoot();
            try
            {
                var refundDate = "";
                try
                {
                    if (string.IsNullOrEmpty(refundDate))
                    {
                        // Same date extraction as in ReturnOrder: eight characters starting at the
                        // first occurrence of the current year, or today's date if that throws.
                        int n = tbout_trade_no.IndexOf(DateTime.Now.Year.ToString());
                        refundDate = tbout_trade_no.Substring(n, 8);
                        // An extracted value that is not a valid yyyyMMdd date is replaced with
                        // today.
                        DateTime origDate;
                        if (!DateTime.TryParseExact(refundDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out origDate))
                            refundDate = DateTime.Now.ToString("yyyyMMdd");
                    }
                }
                catch (Exception)
                {
                    refundDate = DateTime.Now.ToString("yyyyMMdd");
                }

                //查询url
                string url = api_url + "/acquiring/appPay/status";
                //请求报文体
                string bodyData = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    spdbMrchNo,
                    mrchOrigDt = refundDate,
                    mrchOrigOrdrNo = "",
                    mrchOrdrNo = tbout_trade_no,
                });
                // The body is built once and reused on every poll, with the order number as
                // mrchOrdrNo and mrchOrigOrdrNo empty. The post-decrement gives exactly realTimes
                // passes: for 45, the test sees 45 down to 1 and stops at 0.
                while (realTimes-- > 0)
                {
                    //请求方法名
                    string httpMethod = "get";
                    //客户端初始化参数
                    SPDBSMEncryptor.SPDBSMEncryptorHelper smRequest = new SPDBSMEncryptor.SPDBSMEncryptorHelper();
                    // A new helper is created and initialised on every pass, and the query uses
                    // the get verb.
                    smRequest.initParams(clientId, secret, privatekey, spdb_publicKey, url, bodyData, httpMethod);
                    //调用浦发支付
                    SPDBSMEncryptor.SMInfoModel result = smRequest.Info();
                    Submit.Log("SwiftPassSpdb", tbout_trade_no + "======查询请求参数：" + result.NewBodyData);

                    // rootData is overwritten on each pass, so when the count runs out the last
                    // reply is the one returned.
                    rootData = Newtonsoft.Json.JsonConvert.DeserializeObject<SpdbRoot>(result.ResDecryBody);
                    Submit.Log("SwiftPassSpdb", tbout_trade_no + "======查询响应：" + result.ResDecryBody);

                    // 00, 01, 03 and 04 count as final states and end the loop, except that with
                    // refund set 00 (still paid, refund not yet applied) keeps polling; any other
                    // status, such as 09 still paying, keeps polling until the count runs out.
                    if ((rootData.ordrSt == "00" && !refund) || rootData.ordrSt == "01" || rootData.ordrSt == "03" || rootData.ordrSt == "04")
                    {
                        // Setting -1 makes the next test (-1 > 0) fail. The two-second sleep below
                        // still runs once after a final state.
                        realTimes = -1;
                    }
                    System.Threading.Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                Submit.Log("SwiftPassSpdb", "查询异常" + ex);
                // The log keeps the full exception. The rethrown one carries only the message,
                // prefixed with 查询异常, and no inner exception.
                throw new Exception("查询异常" + ex.Message);
            }
            return rootData;

        }

        /// <summary>
        /// 获取交易类型返回支付类型
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string GetPayMent(string str)
        {
            string Payment="";
            // Matching is by substring and tested in order: a tranType containing OC maps to 微信,
            // OF to 支付宝 and UA to 银联. Anything else leaves the wallet name empty, so with
            // isacronym "0" the label is just 浦发.
            if (str.Contains("OC"))
            {
                Payment = "微信";
            }
            else if (str.Contains("OF"))
            {
                Payment = "支付宝";
            }
            else if (str.Contains("UA"))
            {
                Payment = "银联";
            }
            // Example: tranType OF gives 浦发支付宝 with isacronym "0", 支付宝 with "1" and 浦发 with "2".
            // Any other configured text is returned as the label itself.
            if (isacronym == "0" ||string.IsNullOrEmpty(isacronym))
            {
                return "浦发" + Payment;
            }
            else if (isacronym == "1")
            {
                return Payment;
            }
            else if (isacronym == "2")
            {
                return "浦发";
            }
            else
            {
                return isacronym;
            }
        }
    }

    /// <summary>
    /// 商户公钥MerInfo
    /// </summary>
    public class MerInfo
    {
        public string Organ { get; set; }
        public string Merno { get; set; }
        public string Key { get; set; }
    }

    /// <summary>
    /// json对象
    /// </summary>
    public class SpdbRoot
    {
        /// <summary>
        /// Newtonsoft fills these properties by name from the decrypted reply, and a field absent
        /// from a reply stays null. Amounts arrive as strings and are not parsed. This file reads
        /// only statusCode, ordrSt, mrchOrdrNo, mrchOrigOrdrNo, transAmt, tranType and bsnStCmnt.
        /// </summary>
        public string statusCode { get; set; }
        public string transNo { get; set; }
        public string subMechNoAcctID { get; set; }
        public string usrFlg { get; set; }
        public string isSbscrbFlg { get; set; }
        public string usrChildFlg { get; set; }
        public string isFlag { get; set; }
        public string pymtAmount { get; set; }
        public string busnPckt { get; set; }
        public string clueDtl { get; set; }
        public string totalAmt { get; set; }
        public string setlAmt { get; set; }
        public string wthdrwnUsAmtCnl { get; set; }
        public string rfndAmt { get; set; }
        public string rfdAmt { get; set; }
        public string vcherNum { get; set; }
        public string fundSource { get; set; }
        public string inAcctName { get; set; }
        public string rfndRlst { get; set; }
        public string byrOfAlipayAcctNo { get; set; }
        public string actRcvAmt { get; set; }
        public string byrPayAmt { get; set; }
        public string usPntsPayAmt { get; set; }
        public string toUsEstbInvAmt { get; set; }
        public string clientID { get; set; }
        public string inrChlCnlNo { get; set; }
        public string mrchStrNm { get; set; }
        public string userId { get; set; }
        public string addItInNal { get; set; }
        public string infoDsc { get; set; }
        public string fldData { get; set; }
        public string thdPtyRtCd { get; set; }
        public string thdPtyRtInfo { get; set; }
        public string trdMerMechNo { get; set; }
        public string aLPAYSubMrchNo { get; set; }
        public string thdPtyErrCd { get; set; }
        public string thdPtyErrInfo { get; set; }
        public string terminalNo { get; set; }
        public string tranType { get; set; }

        /// <summary>
        /// 订单状态  00-交易成功 01-已落单 02-商户撤销 03-部分退货 04-全部退货 05-退货中 06-系统撤销 07-交易已失效 09-支付中 10-订单已受理 99-超时
        /// </summary>
        public string ordrSt { get; set; }
        public string afdsPayBank { get; set; }
        public string cmdtyInfo { get; set; }
        public string transAmt { get; set; }
        public string ccy { get; set; }
        public string thdPltfrmTm { get; set; }
        public string thdPtySeq { get; set; }
        public string tranOrdrNo { get; set; }
        public string tranDate { get; set; }
        public string mrchOrdrNo { get; set; }
        public string clrgDate { get; set; }
        public string tranTimep { get; set; }
        public string mrchDate { get; set; }
        public string mrchTm { get; set; }
        public string frmrMrchOrdrNo { get; set; }
        public string frmrMrchDate { get; set; }
        public string mrchOrigOrdrNo { get; set; }
        public string orgClrgDt { get; set; }
        public string tranCode { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        public string spdbMrchNo { get; set; }
        public string openBrNo { get; set; }
        public string instId { get; set; }
        public string mrchDvlpmBnkNo { get; set; }
        public string mrchDvlpmBnkBrId { get; set; }
        public string strNo { get; set; }
        public string cshrNo { get; set; }
        public string mrchlInfmAdr { get; set; }
        public string channelNo { get; set; }
        public string hvWthdrwnAmt { get; set; }
        public string rfndblAmt { get; set; }
        public string hvThdChrgAmt { get; set; }
        public string reserveAmt { get; set; }
        public string chrgAmt { get; set; }
        public string charges { get; set; }
        public string tranStatus { get; set; }
        public string ordrPcsSt { get; set; }
        public string trdRtCd { get; set; }
        public string feeRtId { get; set; }
        public string cmdtyDsc { get; set; }
        public string crdType { get; set; }
        public string bussTrm { get; set; }
        public string activeNo { get; set; }
        public string remark1 { get; set; }
        public string remark2 { get; set; }
        public string dcnRfdDtl { get; set; }
        public string crtTm { get; set; }
        public string cashRfndAmt { get; set; }
        public string pblcAcctId { get; set; }
        public string bussDsc { get; set; }
        public string trdStInfo { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string bsnStCmnt { get; set; }
        public string weRfndStatus { get; set; }
        public string aLTrnCrc { get; set; }
        public string pymtMd { get; set; }
        public string mdsctAmnt { get; set; }
        public string dscntAmnt { get; set; }
        public string byUserType { get; set; }
        public string acceptEndTime { get; set; }
        public string pftSt { get; set; }
        public string errCode { get; set; }
        public string byrRfndAmnt { get; set; }
        public string dscntRfndAmnt { get; set; }
        public string mdsctRfndAmnt { get; set; }
        public string trdChnl { get; set; }
        public string rsrvFld1 { get; set; }
        public string rsrvFld2 { get; set; }
        public string rsrvFld3 { get; set; }
        public string rsrvFld4 { get; set; }
        public string rsrvFld5 { get; set; }
        public string rsrvFld6 { get; set; }
        public string rsrvFld7 { get; set; }
        public string rsrvFld8 { get; set; }
        /// <summary>
        /// This is the one property that is not a single string; a JSON array of strings maps to
        /// it.
        /// </summary>
        public List<string> vchrRfndInfo { get; set; }
    }

}
