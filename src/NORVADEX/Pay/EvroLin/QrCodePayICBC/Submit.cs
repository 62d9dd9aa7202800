/*
 * Takes QR-code payments through a signed bank gateway and reports each result as a WU_ROOT XML
 * document. The constructor decrypts a per-machine configuration file, settles the merchant number
 * for the store and picks one of several sets of endpoint paths; every later call reads those
 * values. Pay, Inquire, Refund and Cancel each build a request body, post it with the shared app
 * id and key pair, and turn the reply into a document. Pay falls back to the polling Query while a
 * payment is still in progress, and to Inquire (one QueryIN lookup) when the post throws a
 * WebException. These four methods report failures as a HEAD-only document instead of a
 * RETURN_DATA body, and GetPayType supplies the label for the payment element.
 */
using Common;
using Newtonsoft.Json;
using sdk_cop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.QrCodePayICBC
{
    /// <summary>
    /// The constructor sets the credentials, merchant number and endpoint paths once, and every
    /// call reads them afterwards, so one instance serves a single store's merchant number.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Selects the label style GetPayType returns; the constructor fills it with "1" when the
        /// element is missing or empty.
        /// </summary>
        private String isacronym { get; set; }
        /// <summary>
        /// Gateway base address; every request URL is this value followed by one of the path fields
        /// below.
        /// </summary>
        private string Api_url { get; set; }
        private string APP_ID { get; set; }
        /// <summary>
        /// Merchant number sent in every request body; the store mapping in the constructor can
        /// replace the file value, and an empty final value makes construction fail.
        /// </summary>
        private string Mer_id;
        /// <summary>
        /// Signing key passed with every post, together with the gateway key below that is used to
        /// verify replies.
        /// </summary>
        private string MY_PRIVATE_KEY { get; set; }
        private string APIGW_PUBLIC_KEY { get; set; }
        private string icbcgoods { get; set; }
        /// <summary>
        /// When "1", Pay attaches item details to every payment even when the goods helper does not
        /// ask for them.
        /// </summary>
        private string _isupload { get; set; }
        /// <summary>
        /// Sent with the item details in Pay, and only when at least one item is attached.
        /// </summary>
        private string goods_tag { get; set; }
        /// <summary>
        /// 原来工行接口调用方式
        /// 1:api2.0/qrcode   也即渲染合同极速工行端 支付宝微信
        /// 2：api/mybank  平台直连 云闪付
        /// 3：api2.0/qrcode V3
        /// </summary>
        private string urltyp { get; set; }
        /// <summary>
        /// Default V2 paths; they stay in force when the decrypted root is null or when UrlTyp
        /// holds a value that no switch case matches.
        /// </summary>
        private string _pay = "/api/qrcode/V2/pay";
        private string _query = "/api/qrcode/V2/query";
        private string _refund = "/api/qrcode/V2/reject";
        private string _cancel = "/api/qrcode/V2/reverse";
        /// <summary>
        /// Reads every setting from the encrypted file named by filename, and uses rec_organ to
        /// choose the store's merchant number.
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            XElement root = null;
            try
            {
                // Decryption is keyed by this machine's MAC address; a null result skips the whole
                // block without an error, leaving credentials and Mer_id null and only the path
                // defaults set.
                root = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (root != null)
                {
                    Api_url = root.Element("Api_url")?.Value.Trim();
                    APP_ID = root.Element("APP_ID")?.Value.Trim();
                    Mer_id = root.Element("Mer_id")?.Value.Trim();
                    // CodeRelation holds a JSON list of store codes and merchant numbers; e.g.
                    // rec_organ "A01" with an entry Code "A01", Mer_id "M2" makes M2 replace the
                    // file-level Mer_id, while no match keeps the file-level value.
                    var listdata = root.Element("CodeRelation") == null ? null : JsonConvert.DeserializeObject<List<CodeRelation>>(root.Element("CodeRelation").Value.Trim());
                    var data = listdata?.FirstOrDefault(x => x.Code == rec_organ);
                    if (listdata?.Count > 0 && data != null)
                    {
                        Mer_id = data.Mer_id;
                    }
                    MY_PRIVATE_KEY = root.Element("MY_PRIVATE_KEY")?.Value.Trim();
                    APIGW_PUBLIC_KEY = root.Element("APIGW_PUBLIC_KEY")?.Value.Trim();
                    // Only a missing or empty element gets the default "1"; whitespace-only text
                    // trims to "", which GetPayType treats like "0".
                    isacronym = root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value)
                        ? "1" : root.Element("isacronym").Value.Trim();
                    urltyp = root.Element("UrlTyp")?.Value.Trim();
                    // Read only for mode "2", where it becomes the last segment of the pay and
                    // query paths.
                    var version = root.Element("version")?.Value.Trim();
                    // Applied after trimming, so a whitespace-only UrlTyp also selects mode "1".
                    urltyp = string.IsNullOrWhiteSpace(urltyp) ? "1" : urltyp;
                    icbcgoods = root.Element("icbcgoods")?.Value.Trim();
                    goods_tag = root.Element("goods_tag")?.Value.Trim();
                    _isupload = root.Element("isupload")?.Value.Trim();

                    #region 如果没有配置新版 走原来的 渲染合同的参数
                    // These defaults matter for mode "4", which uses all three; mode "2" uses only
                    // versionrefund, for both refund and cancel.
                    var versionpay = root.Element("versionpay") == null || string.IsNullOrEmpty(root.Element("versionpay").Value) ? "/api/mybank/pay/qrcode/scanned/pay/V2" : root.Element("versionpay").Value.Trim();
                    var versionquery = root.Element("versionquery") == null || string.IsNullOrEmpty(root.Element("versionquery").Value) ? "/api/mybank/pay/qrcode/scanned/paystatus/V2" : root.Element("versionquery").Value.Trim();
                    var versionrefund = root.Element("versionrefund") == null || string.IsNullOrEmpty(root.Element("versionrefund").Value) ? "/api/mybank/pay/qrcode/scanned/return/V2" : root.Element("versionrefund").Value.Trim();
                    #endregion
                    // In modes "2" and "4" refund and cancel share one path, so Cancel posts to
                    // the same endpoint as Refund there.
                    switch (urltyp)
                    {
                        case "1":
                            _pay = "/api/qrcode/V2/pay";
                            _query = "/api/qrcode/V2/query";
                            _refund = "/api/qrcode/V2/reject";
                            _cancel = "/api/qrcode/V2/reverse";
                            break;
                        case "2":
                            _pay = "/api/mybank/pay/qrcode/scanned/pay/" + version;
                            _query = "/api/mybank/pay/qrcode/scanned/paystatus/" + version;
                            _refund = versionrefund;
                            _cancel = versionrefund;
                            break;
                        case "3":
                            _pay = "/api/qrcode/pay/V3";
                            _query = "/api/qrcode/query/V3";
                            _refund = "/api/qrcode/reject/V3";
                            _cancel = "/api/qrcode/reverse/V3";
                            break;
                        case "4":
                            _pay = versionpay;
                            _query = versionquery;
                            _refund = versionrefund;
                            _cancel = versionrefund;
                            break;

                    }
                    // Thrown inside the try, so the caller receives it re-wrapped with the
                    // 读取配置文件异常 prefix.
                    if (string.IsNullOrEmpty(Mer_id)) { throw new Exception(rec_organ + "当前门店未找到相关商户号 请检查支付配置"); }
                }
            }
            catch (Exception ex)
            {
                // Decryption, JSON and missing-merchant failures all surface as one plain
                // Exception whose message joins the inner and outer texts; the original exception
                // is not attached as InnerException.
                throw new Exception("读取配置文件异常,请检查" + ex.InnerException?.Message + ex.Message);
            }
        }

        /// <summary>
        /// Success fills RETURN_DATA with SUCCESS, the caller's order_id, the gateway order number
        /// as pay_nd, total_amt as money and a payment label; a decline, a pending payment that
        /// never settles, or an internal error each replace the document.
        /// </summary>
        public XmlDocument Pay(string order_id, string auth_type, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            // Skeleton with an empty HEAD; only success adds fields under BODY/RETURN_DATA, and
            // every failure path swaps in a new document whose HEAD carries TITLE and MESSAGE.
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", body));
            try
            {
                // One captured instant feeds both the date and the time, so the two fields always
                // agree, even for a call made just before midnight.
                DateTime now = DateTime.Now;
                QrcodePayRequestV2.QrcodePayRequestV2Biz biz = new QrcodePayRequestV2.QrcodePayRequestV2Biz();
                biz.setdDevice_info(rec_device);
                biz.setqr_code(auth_code);
                biz.setMerId(Mer_id);
                biz.setOutTradeNo(order_id);
                // Sent as integer text unchanged, e.g. 1250 becomes "1250"; no unit conversion
                // happens here.
                biz.setOrderAmt(money.ToString());
                biz.setTradeDate(now.ToString("yyyyMMdd"));
                biz.setTradeTime(now.ToString("HHmmss"));
                biz.setAttach(rec_organ);

                // Terminal info pairs a fixed device_type code with the caller's device id.
                var device = new Dictionary<string, object>();
                device.Add("device_type", "11");
                device.Add("device_id", rec_device);
                biz.setTerminalInfo(device);

                var goods = new List<PostGoods>();
                string actgoods = pr.ActGoods;
                // Isup looks at goods_info and the record's ActGoods; its boolean, or _isupload
                // "1", decides whether item details go into the request.
                bool isonetomany = new GoodSHelper().Isup(goods_info, actgoods, ref goods);
                if (isonetomany || _isupload == "1")
                {
                    // goods_info must be a JSON array of PostGoods here; text that yields null
                    // makes the ForEach raise, which the general catch turns into the Pay方法内部错误
                    // document.
                    var iccpgoods = JsonConvert.DeserializeObject<List<PostGoods>>(goods_info);
                    List<IcbcGood> newgoods = new List<IcbcGood>();
                    iccpgoods.ForEach(a =>
                    {
                        // Price becomes an integer by multiplying by 100 and calling
                        // Convert.ToInt32, which rounds to nearest rather than truncating, e.g.
                        // 12.5 gives 1250; quantity is also passed through Convert.ToInt32.
                        var icbcgood = new IcbcGood()
                        {
                            goods_id = a.goods_id,
                            goods_name = a.goods_name,
                            quantity = Convert.ToInt32((a.quantity * 10000) / 10000),
                            price = Convert.ToInt32(a.price * 100)
                        };
                        newgoods.Add(icbcgood);
                    });
                    // An empty array attaches nothing, and goods_tag is then not sent either.
                    if (newgoods.Count() > 0)
                    {
                        var goodsjson = JsonConvert.SerializeObject(newgoods);
                        biz.setgoods_tag(goods_tag);
                        biz.setgoods_detail(newgoods);
                        NoPay.Submit.Log("QrCodePayICBC", order_id + ",单品信息：" + goodsjson);
                    }
                }
                // Times only the gateway post; the elapsed milliseconds go into the response log
                // line.
                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();
                NoPay.Submit.Log("QrCodePayICBC", order_id + "," + _pay + "支付请求：" + JsonConvert.SerializeObject(biz));

                // The URL is the base address plus the pay path chosen in the constructor;
                // credentials come from the instance.
                BaseResponse response = ICBCHeleper.ICBCPost<sdk_cop.BaseResponse>(Api_url + _pay, APP_ID, MY_PRIVATE_KEY, APIGW_PUBLIC_KEY, new QrcodePayRequestV2(), biz);
                watch.Stop();
                NoPay.Submit.Log("QrCodePayICBC", string.Format("{0},支付响应：{1}{2},响应时间：{3}", order_id, JsonConvert.SerializeObject(response), response?.respnosestr, watch.ElapsedMilliseconds));
                // A zero return code only means the gateway accepted the call; the payment outcome
                // comes from return_code and pay_status in the JSON body. A null response throws
                // at this point and ends in the internal-error document.
                if (response.getReturnCode() == 0)
                {
                    // respnosestr carries the raw reply JSON, which is parsed into the typed pay
                    // response.
                    QrcodePayResponseV2 qrcodePayResponseV2 = JsonConvert.DeserializeObject<QrcodePayResponseV2>(response.respnosestr);
                    //工行返回成功时 判断支付状态
                    if (qrcodePayResponseV2.return_code == "0" && qrcodePayResponseV2.pay_status == "1")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", qrcodePayResponseV2.order_id));
                        body.Add(new XElement("money_type", "RMB"));
                        body.Add(new XElement("money", qrcodePayResponseV2.total_amt));
                        body.Add(new XElement("pay_info", "工商_支付"));
                        // In mode "1" the label comes from the caller's auth_type; the other modes
                        // use the channel the gateway reports.
                        body.Add(new XElement("payment", GetPayType(urltyp=="1"? auth_type : qrcodePayResponseV2.channel)));
                    }
                    else if (qrcodePayResponseV2.pay_status == "0")//支付处理中时 查询
                    {
                        // pay_status "0" means still processing, so Query polls until the status
                        // settles or its attempts run out. A payment still pending after the last
                        // attempt keeps pay_status "0" and falls to the failure document with that
                        // reply's return_msg.
                        var queryresult = Query(order_id);
                        if (queryresult.return_code == "0" && queryresult.pay_status == "1")
                        {
                            body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("MESSAGE", ""));
                            body.Add(new XElement("order_id", order_id));
                            body.Add(new XElement("pay_nd", queryresult.order_id));
                            body.Add(new XElement("money_type", "RMB"));
                            body.Add(new XElement("money", queryresult.total_amt));
                            body.Add(new XElement("pay_info", "工商_支付"));
                            body.Add(new XElement("payment", GetPayType(urltyp == "1" ? auth_type : queryresult.channel)));
                        }
                        else xDoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>{ queryresult.return_msg}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else xDoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>{qrcodePayResponseV2.return_msg}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else xDoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>下单失败,{response.getReturnMsg()}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (WebException)
            {
                // Only a WebException raised by the pay post reaches here, since Query re-wraps
                // its own errors as plain exceptions. A single status lookup then still reports a
                // payment that went through despite the network error.
                NORVADEX.Pay.EvroLin.PayRecord.QueryRecord qr = new NORVADEX.Pay.EvroLin.PayRecord.QueryRecord();
                return Inquire(auth_type, order_id, "", ref qr);
            }
            catch (Exception ex)
            {
                // Escaped because exception text can contain < or &, which would break
                // XDocument.Parse.
                xDoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>Pay方法内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.InnerException?.Message + ex.Message)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The string round trip converts the LINQ document into the XmlDocument type this
            // method returns.
            var xml = new XmlDocument();
            xml.LoadXml(xDoc.ToString());
            return xml;
        }


        /// <summary>
        /// Makes one status lookup with no long polling. Only a confirmed payment (return_code "0",
        /// pay_status "1") yields the same RETURN_DATA as Pay with pay_info 工商_查询; a pending or
        /// failed status yields 支付失败.
        /// </summary>
        public XmlDocument Inquire(string auth_type, string out_trade_no, string transactionId, ref NORVADEX.Pay.EvroLin.PayRecord.QueryRecord pr)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", body));
            try
            {
                // QueryIN throws on transport or parse errors, which land in the catch below as
                // the Inquire方法内部错误 document.
                var queryresult = QueryIN(out_trade_no);
                if (queryresult.return_code == "0" && queryresult.pay_status == "1")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", ""));
                    body.Add(new XElement("order_id", out_trade_no));
                    body.Add(new XElement("pay_nd", queryresult.order_id));
                    body.Add(new XElement("money_type", "RMB"));
                    body.Add(new XElement("money", queryresult.total_amt));
                    body.Add(new XElement("pay_info", "工商_查询"));
                    body.Add(new XElement("payment", GetPayType(urltyp == "1" ? auth_type : queryresult.channel)));
                }
                else xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>" + queryresult.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>Inquire方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.InnerException?.Message + ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            var xml = new XmlDocument();
            xml.LoadXml(xDoc.ToString());
            return xml;
        }

        /// <summary>
        /// Refunds part or all of a payment identified by both the merchant order number and the
        /// gateway order number (pay_nd). Success requires a zero gateway return code and
        /// return_code "0" in the reply body.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", body));
            try
            {
                QrcodePayRequestV2.QrcodePayRequestV2Biz biz = new QrcodePayRequestV2.QrcodePayRequestV2Biz();
                biz.setMerId(Mer_id);
                biz.setOutTradeNo(order_id);
                biz.setOrder_id(pay_nd);
                biz.setReject_no(refund_id);
                // Only refund_fee goes to the gateway; money is echoed back unchanged, e.g. money
                // 1000 and refund_fee 300 send "300" and return money 1000 with refund_money taken
                // from the gateway's real_reject_amt.
                biz.setReject_amt(refund_fee.ToString());
                biz.setOper_id(rec_man);
                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();
                NoPay.Submit.Log("QrCodePayICBC", order_id + ",退款请求：" + JsonConvert.SerializeObject(biz));

                // Posts to the refund path, which modes "2" and "4" share with Cancel.
                BaseResponse response = ICBCHeleper.ICBCPost<sdk_cop.BaseResponse>(Api_url + _refund, APP_ID, MY_PRIVATE_KEY, APIGW_PUBLIC_KEY, new QrcodePayRequestV2(), biz);
                watch.Stop();
                NoPay.Submit.Log("QrCodePayICBC", order_id + ",退款响应：" + JsonConvert.SerializeObject(response) + response?.respnosestr);
                if (response.getReturnCode() == 0)
                {
                    QrcodeRefundResponseV2 r = JsonConvert.DeserializeObject<QrcodeRefundResponseV2>(response.respnosestr);
                    if (r.return_code == "0")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", pay_nd));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", money));
                        body.Add(new XElement("refund_money", r.real_reject_amt));
                        body.Add(new XElement("pay_info", "工商_退款"));
                        // Same label rule as Pay: the caller's auth_type in mode "1", otherwise
                        // the gateway's order_channel.
                        body.Add(new XElement("payment", GetPayType(urltyp == "1" ? auth_type : r.order_channel)));
                    }
                    else
                        xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + r.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                    xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>" + response.getReturnMsg() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>Refund方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.InnerException?.Message + ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            var xml = new XmlDocument();
            xml.LoadXml(xDoc.ToString());
            return xml;
        }


        /// <summary>
        /// Reverses a payment with the same body as Refund minus the amount; cancel_Id is sent as
        /// the reject number and the reply is parsed as a refund response. Success echoes the
        /// caller's money and takes refund_money from real_reject_amt.
        /// </summary>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", body));
            try
            {
                QrcodePayRequestV2.QrcodePayRequestV2Biz biz = new QrcodePayRequestV2.QrcodePayRequestV2Biz();
                biz.setMerId(Mer_id);
                biz.setOutTradeNo(order_id);
                biz.setOrder_id(pay_nd);
                biz.setReject_no(cancel_Id);
                biz.setOper_id(rec_man);
                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();
                BaseResponse response = ICBCHeleper.ICBCPost<sdk_cop.BaseResponse>(Api_url + _cancel, APP_ID, MY_PRIVATE_KEY, APIGW_PUBLIC_KEY, new QrcodePayRequestV2(), biz);
                watch.Stop();
                // Only the response is logged for a cancel; the request body is not written to the
                // log.
                NoPay.Submit.Log("QrCodePayICBC", order_id + ",撤销响应：" + JsonConvert.SerializeObject(response) + response?.respnosestr);
                if (response.getReturnCode() == 0)
                {
                    QrcodeRefundResponseV2 r = JsonConvert.DeserializeObject<QrcodeRefundResponseV2>(response.respnosestr);
                    if (r.return_code == "0")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", pay_nd));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", money));
                        body.Add(new XElement("refund_money", r.real_reject_amt));
                        body.Add(new XElement("pay_info", "工商_撤销"));
                        body.Add(new XElement("payment", GetPayType(urltyp == "1" ? auth_type : r.order_channel)));
                    }
                    else
                        xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销失败</TITLE><MESSAGE>" + r.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                    xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销失败</TITLE><MESSAGE>" + response.getReturnMsg() + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>Cancel方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.InnerException?.Message + ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            var xml = new XmlDocument();
            xml.LoadXml(xDoc.ToString());
            return xml;
        }


        /// <summary>
        /// Makes a single status query, because times starts at 1. A pending answer still costs one
        /// 2-second sleep before the pending result is returned.
        /// </summary>
        private QrcodePayResponseV2 QueryIN(string out_trade_no)
        {
            string sys = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
            int times = 1;
            QrcodePayResponseV2 r = new QrcodePayResponseV2();
            try
            {
                QrcodePayRequestV2.QrcodePayRequestV2Biz biz = new QrcodePayRequestV2.QrcodePayRequestV2Biz();
                biz.setMerId(Mer_id);
                biz.setOutTradeNo(out_trade_no);
                while (times-- > 0)
                {
                    System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                    watch.Start();
                    BaseResponse response = ICBCHeleper.ICBCPost<BaseResponse>(Api_url + _query, APP_ID, MY_PRIVATE_KEY, APIGW_PUBLIC_KEY, new QrcodePayRequestV2(), biz);
                    watch.Stop();
                    NoPay.Submit.Log("QrCodePayICBC", string.Format("{0},{1}-查询响应：{2}{3},响应时间：{4}", out_trade_no, _query, JsonConvert.SerializeObject(response), response?.respnosestr, watch.ElapsedMilliseconds));
                    if (response.getReturnCode() == 0)
                    {
                        r = JsonConvert.DeserializeObject<QrcodePayResponseV2>(response.respnosestr);
                        if (r.return_code == "0" && r.pay_status == "0")
                            System.Threading.Thread.Sleep(2000);
                        else
                        {
                            NoPay.Submit.Log("QrCodePayICBC", out_trade_no + "查询响应：" + JsonConvert.SerializeObject(response) + response?.respnosestr);
                            // Setting -1 ends the loop, because the next times-- > 0 check
                            // compares -1 with 0.
                            times = -1;
                        }
                    }
                    else
                    {
                        times = -1;
                        // A rejected call becomes a synthetic result with return_code "-1" and the
                        // gateway message, so callers see a failure rather than the empty response
                        // object.
                        r = new QrcodePayResponseV2() { return_code = "-1", return_msg = response.getReturnMsg() };
                    }
                }
            }
            catch (Exception ex)
            {
                // Every error, a WebException included, is re-thrown as a plain Exception with the
                // 查询异常 prefix, so callers cannot tell network failures apart by type.
                throw new Exception("查询异常：" + ex.InnerException?.Message + ex.Message);
            }
            return r;
        }
        /// <summary>
        /// Polls the status until it leaves "processing", with a 2-second sleep after each pending
        /// answer. E.g. the default 45 attempts allow up to 45 posts and about 90 seconds of
        /// sleeping when the payment never settles.
        /// </summary>
        private QrcodePayResponseV2 Query(string out_trade_no)
        {
            string sys = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
            // Read before the try, so a non-numeric setting throws FormatException straight to the
            // caller; a value of 0 or below makes no post and returns an empty response object.
            int times = Convert.ToInt32(sys??"45");
            QrcodePayResponseV2 r = new QrcodePayResponseV2();
            try
            {
                QrcodePayRequestV2.QrcodePayRequestV2Biz biz = new QrcodePayRequestV2.QrcodePayRequestV2Biz();
                biz.setMerId(Mer_id);
                biz.setOutTradeNo(out_trade_no);
                while (times-- > 0)
                {
                    System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                    watch.Start();
                    BaseResponse response = ICBCHeleper.ICBCPost<BaseResponse>(Api_url + _query, APP_ID, MY_PRIVATE_KEY, APIGW_PUBLIC_KEY, new QrcodePayRequestV2(), biz);
                    watch.Stop();
                    NoPay.Submit.Log("QrCodePayICBC", string.Format("{0},{1}-查询响应：{2}{3},响应时间：{4}", out_trade_no, _query, JsonConvert.SerializeObject(response), response?.respnosestr, watch.ElapsedMilliseconds));
                    if (response.getReturnCode() == 0)
                    {
                        r = JsonConvert.DeserializeObject<QrcodePayResponseV2>(response.respnosestr);
                        // Only a successful reply that is still pending is retried; any other
                        // reply, including a declined payment, is final.
                        if (r.return_code == "0" && r.pay_status == "0")
                            System.Threading.Thread.Sleep(2000);
                        else
                        {
                            NoPay.Submit.Log("QrCodePayICBC", out_trade_no + "查询响应：" + JsonConvert.SerializeObject(response) + response?.respnosestr);
                            // Leaves the loop at once: the while test sees -1 and fails, whatever
                            // attempts remain.
                            times = -1;
                        }
                    }
                    else
                    {
                        times = -1;
                        r = new QrcodePayResponseV2() { return_code = "-1", return_msg = response.getReturnMsg() };
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("查询异常：" + ex.InnerException?.Message + ex.Message);
            }
            return r;
        }

        /// <summary>
        /// Letter codes and numeric codes of the same channel share one label, e.g. "ALIPAY", "92"
        /// and "002" all give 支付宝; an unlisted or null code leaves the label empty.
        /// </summary>
        private string GetPayType(string payType)
        {
            string payTypeShort = "";
            switch (payType)
            {
                case "WXPAY":
                case "91":
                case "001":
                    payTypeShort = "微信";
                    break;
                case "92":
                case "002":
                case "ALIPAY":
                    payTypeShort = "支付宝";
                    break;
                case "93":
                case "005":
                    payTypeShort = "云闪付";
                    break;
                case "99":
                    payTypeShort = "二维码";
                    break;
                case "94":
                case "015":
                    payTypeShort = "数字币";
                    break;
                case "QUICK":
                    payTypeShort = "支付";
                    break;
                case "MCARD":
                    payTypeShort = "会员卡";
                    break;
                default:
                    break;

            }
            // For "ALIPAY": isacronym "0" or empty gives "工商支付宝", "1" gives "支付宝", "2" gives "工商"
            // whatever the code, and any other value is returned verbatim as the label. An
            // unlisted code with "0" gives just "工商".
            if (isacronym == "0" || String.IsNullOrEmpty(isacronym))
            {
                return "工商" + payTypeShort;
            }
            else if (isacronym == "1")
            {
                return payTypeShort;
            }
            else if (isacronym == "2")
            {
                return "工商";
            }
            else return isacronym;
        }

        /// <summary>
        /// Builds JSON text by concatenation: key "0" is the cash amount, key "1" is the platform
        /// subsidy, and key "2" is the merchant discount, added only when it is positive. E.g.
        /// point 1, ecoupon 2, coupon 0, bank 3 and mer_disc 5 give a subsidy of 6 and a discount
        /// entry of 5.
        /// </summary>
        public string Getpaydetail(QrcodePayResponseV2 qrcodePayResponseV2)
        {
            int numberDiscount = Convert.ToInt32(qrcodePayResponseV2.mer_disc_amt);
            int pTsubsidyAmount = Convert.ToInt32(qrcodePayResponseV2.point_amt) + Convert.ToInt32(qrcodePayResponseV2.ecoupon_amt) + Convert.ToInt32(qrcodePayResponseV2.coupon_amt) + Convert.ToInt32(qrcodePayResponseV2.bank_disc_amt);
            string moneys = qrcodePayResponseV2.payment_amt;
            string valueStr = "";
            // payment_amt is inserted as is, without quotes, so the JSON is valid only when it
            // holds numeric text.
            valueStr = valueStr + "{ \"0\" : { \"type\" : 0, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + moneys + " }";
            valueStr = valueStr + ",\"1\" : { \"type\" : 1, \"code\" : \"0\", \"name\" : \"平台补贴金额\", \"money\" : " + pTsubsidyAmount.ToString() + " }";
            if (numberDiscount > 0)
            {
                valueStr = valueStr + ",\"2\" : { \"type\" : 2, \"code\" : \"0\", \"name\" : \"商户补贴金额\", \"money\" : " + numberDiscount.ToString() + " }";
            }
            valueStr += "}";
            return valueStr;
        }


        /// <summary>
        /// Queries merchant statement details through a client signed with RSA2, using this
        /// instance's app id and key pair. The PUB and IN maps are each serialized to JSON strings
        /// and set on the request body.
        /// </summary>
        public void QueryStatementDetail()
        {
            DefaultIcbcClient client = new DefaultIcbcClient
            (
             this.APP_ID,//开发者APPID
             IcbcConstants.SIGN_TYPE_RSA2,//签名类型
             this.MY_PRIVATE_KEY, //开发者私钥
             this.APIGW_PUBLIC_KEY //网关返回的报文验签公钥    
            );
            CardbusinessMercintstatmentStatementdetailqueryRequestV1 req = new CardbusinessMercintstatmentStatementdetailqueryRequestV1();
            req.setServiceUrl("https://gw.open.icbc.com.cn/api/cardbusiness/mercintstatment/statementdetailquery/V1");
            CardbusinessMercintstatmentStatementdetailqueryRequestV1Biz biz = new CardbusinessMercintstatmentStatementdetailqueryRequestV1Biz();
            Dictionary<String, String> pubParams = new Dictionary<string, string>();
            pubParams.Add("code", "29133");
            pubParams.Add("zone", "510000");
            pubParams.Add("fr", "0");
            pubParams.Add("dt", "2025-02-18");
            Dictionary<String, String> inParams = new Dictionary<string, string>();
            inParams.Add("zoneno", "510000");
            inParams.Add("agreeno", "");
            inParams.Add("dateb", "2025-02-18");
            inParams.Add("datee", "2025-02-18");

            inParams.Add("querytype", "1");
            inParams.Add("querycount", "50000");
            inParams.Add("page", "1");
            inParams.Add("seqno", "");
            inParams.Add("sadlindate", "");
            biz.setIN(JsonConvert.SerializeObject(inParams));
            biz.setPUB(JsonConvert.SerializeObject(pubParams));

            req.setBizContent(biz);
            try
            {
                // The message id is a new Guid with its hyphens removed, giving 32 hexadecimal
                // characters that differ on each call.
                BaseResponse rsp = client.execute<BaseResponse>(req, Guid.NewGuid().ToString().Replace("-", ""));
            }
            catch (Exception)
            {
            }
        }
    }
}
