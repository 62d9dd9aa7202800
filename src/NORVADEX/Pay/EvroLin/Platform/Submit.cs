/*
 * Sends scan-code payment, order-query and refund requests to a remote payment API and turns each
 * reply into a WU_ROOT XML document for the caller. The constructor loads an encrypted
 * configuration (endpoint, keys, merchant and system ids) that every later request reuses, and can
 * replace the merchant number by store code. Each request signs a small field map with
 * SignHeper.SM2Sign, adds that signature to a larger JSON body and posts it with
 * PostOffiPayWebUtil. Pay first makes sure the device has been reported, then polls the order
 * query after an accepted response and treats only txnSta "03" as paid. On network errors Pay
 * falls back to Inquire, which queries once, and a refund already seen in the refund cache also
 * returns Inquire's result.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.X509;
using NORVADEX.Pay.EvroLin.Security;
using NORVADEX.Pay.EvroLin.Comm.goods;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.Platform.Model;
using Utility.StackExchangeRedis;
using NORVADEX.Pay.EvroLin.Lamic;

namespace NORVADEX.Pay.EvroLin.Platform
{
    /// <summary>
    /// 中国邮政扫码pos交易流水提交操作类
    /// </summary>
    public class Submit
    {
       
        /// <summary>
        /// 支付方式显示：0 邮储+类型，1 仅类型，2 邮储，其他值原样显示
        /// </summary>
        private string isacronym { get; set; }
        /// <summary>
        /// Base URL of the remote API. Each request appends an ApiUrl path to it, such as
        /// ApiUrl.Unifiedorder, ApiUrl.refund, ApiUrl.orderquery, ApiUrl.refundquery or
        /// ApiUrl.devupload.
        /// </summary>
        private string api { get; set; }
        /// <summary>
        /// 渠道证书序列号
        /// </summary>
        private string Public_Key { get; set; }
        /// <summary>
        /// 私钥信息
        /// </summary>
        public string Private_Key { get; set; }
        /// <summary>
        /// 商户
        /// </summary>
        public string PId { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string TermID { get; set; }
        /// <summary>
        /// Read from the config element named PlatformlD. Sent under the key platformID in the
        /// payment, refund, query and device-report requests, and under the key platformlD in
        /// RefdQuery.
        /// </summary>
        public string platformID { get; set; }
        /// <summary>
        /// 请求系统ID
        /// </summary>
        public string ReqSysId { get; set; }
        /// <summary>
        /// Sent as isCredit in the payment body. The constructor overwrites it whenever the config
        /// loads, so a config without an IsCrad element leaves it null rather than "1".
        /// </summary>
        private string IsCrad { get; set; } = "1";

        /// <summary>
        /// Loads all settings from the file named by filename. rec_organ is only used to pick the
        /// merchant number from the optional CodeRelation list, so one config file can serve
        /// several stores.
        /// </summary>
        public Submit(string rec_organ, string filename)
        {
            XElement _Configinfo = null;
            try
            {
                // The decryption key argument is the value returned by
                // GetSystemInfo.GetMacAddress. If DecryptFile returns null, nothing is assigned,
                // and every field keeps its default: IsCrad stays "1" and the others stay null.
                _Configinfo = global::Utils.FileEncrypt.DecryptFile(filename, global::Common.GetSystemInfo.GetMacAddress());
                if (_Configinfo != null)
                {
                    //获取配置文件中信息
                    this.api = _Configinfo.Element("api")?.Value.Trim();
                    this.Public_Key = _Configinfo.Element("Public_Key")?.Value.Trim();
                    // The key is upper-cased here, and this upper-cased string is what every
                    // SM2Sign call in the class receives.
                    this.Private_Key = _Configinfo.Element("Private_Key")?.Value.Trim().ToUpper();
                    this.IsCrad = _Configinfo.Element("IsCrad")?.Value.Trim();
                    this.PId = _Configinfo.Element("PId")?.Value.Trim();
                    // A fixed terminal id rather than a config value. It is sent as termID and
                    // deviceId in every request, and Pay passes it to DevReport as the device to
                    // report.
                    this.TermID = "TST00001";
                    this.platformID = _Configinfo.Element("PlatformlD")?.Value.Trim();
                    this.ReqSysId = _Configinfo.Element("ReqSysId")?.Value.Trim();
                    // A missing or empty isacronym element gives "0", which makes GetPayType
                    // prefix the payment type with 邮储.
                    this.isacronym = _Configinfo.Element("isacronym") == null || string.IsNullOrEmpty(_Configinfo.Element("isacronym").Value) ? "0" : _Configinfo.Element("isacronym").Value.Trim();
                    //===使用门店Code映射商户号
                    if (!string.IsNullOrEmpty(_Configinfo.Element("CodeRelation")?.Value.Trim()))
                    {
                        // CodeRelation holds a JSON array of objects with Code and PID. An empty
                        // array such as "[]" fails the Count check below and keeps PId from the
                        // PId element.
                        List<CodeRelation> _CodeRelations = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeRelation>>(_Configinfo.Element("CodeRelation").Value.Trim());
                        CodeRelation _CodeRelationIt = _CodeRelations.FirstOrDefault();

                        if (_CodeRelations != null && _CodeRelations.Count() > 0)
                        {
                            // The store code must match Code exactly (ordinal string equality).
                            // When several entries share a code, the first one wins.
                            CodeRelation _CodeRelation = _CodeRelations.FirstOrDefault(x => x.Code == rec_organ);
                            if (_CodeRelation == null)
                            {
                                // This exception is caught by the catch below and rethrown with
                                // the 加载配置出错 prefix, like any other loading failure.
                                throw new Exception("前置机未找到当前门店" + rec_organ + "配置信息,请检查");
                            }
                            // Replaces the PId read above. The new value becomes mchtNo in every
                            // request and is part of the Redis key used by DevReport.
                            this.PId = _CodeRelation.PID;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every loading error is wrapped here, including JSON parse errors and the
                // missing-store error, so callers get a single exception type carrying both
                // messages.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }

        }

        #region 公共共有函数
        /// <summary>
        /// money is in cents and becomes txnAMT in yuan. On success the document's BODY/RETURN_DATA
        /// holds return_code SUCCESS and the order details. On failure HEAD carries TYPE, CODE,
        /// TITLE and MESSAGE over an empty BODY. The pr argument is only read, through
        /// pr.IsUpGoods.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money, decimal discountableMoney, string auth_type, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // This skeleton has an empty HEAD. Only the success path fills _Body. Each failure
            // path replaces the whole document, so a failure never carries a partly filled body.
            XDocument _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement _Body = new XElement("RETURN_DATA"); _Return_Data.Root.Add(new XElement("BODY", _Body));
            string _rsp = "";
            try
            {
                // Converts cents to yuan. For example, money 1234 gives 12.34, and the {0:F}
                // format below turns it into "12.34" (two decimals, current culture).
                decimal current_fee = (decimal)money / 100;
                // If rec_device is null this throws before any request goes out, and the general
                // catch reports it as an internal error.
                rec_device=rec_device.ToUpper();//流水终端信息大写
                // Runs before the payment is signed. Its return value is ignored, but any
                // exception it throws leaves this try, so a network failure there sends Pay into
                // the WebException catch and Inquire.
                DevReport(order_id, TermID);
                // The same txnTime goes into the signed map and into reqDate of the body, so the
                // signed values match the values that are sent.
                var txnTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");

                //签名
                var orderMap = new Dictionary<string, string>() { { "txnCode", "8003" }, { "platformID", this.platformID }, { "reqTraceID", order_id }, { "reqDate", txnTime }, { "txnAMT", string.Format("{0:F}", current_fee) }, { "mchtNo", this.PId } };
                // Only the six fields of orderMap are fed to the signature. The other body fields
                // (qrCode, orderData, the goods details, etc.) are sent unsigned.
                var orderStr = LamicHelper.OrderDictionary(orderMap);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====支付请求参数:" + JsonConvert.SerializeObject(orderMap));
                string signError = string.Empty;
                // A non-empty signError means signing reported an error. No request is sent in
                // that case.
                var sign = SignHeper.SM2Sign(this.Private_Key, orderStr, out signError);
                //请求签名错误
                if (!string.IsNullOrEmpty(signError))
                {
                    // When signing reports an error, this fixed error document is returned and
                    // nothing is posted.
                    _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付异常</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }
                else
                {
                    // Values are object because orderData is an anonymous object. SortedDictionary
                    // keeps the keys in comparer order, so the serialized JSON lists them in that
                    // order, whatever order they were added in.
                    var body = new SortedDictionary<string, object> { };
                    body.Add("version", "V2.8");
                    body.Add("txnCode", "8003");
                    body.Add("platformID", this.platformID);
                    body.Add("reqTraceID", order_id);
                    body.Add("reqDate", txnTime);
                    body.Add("txnAMT", string.Format("{0:F}", current_fee));
                    body.Add("mchtNo", this.PId);

                    // termInfo is sent as a JSON string nested inside the JSON body, for example
                    // {"deviceType":"11","deviceId":"TST00001"}, not as a nested object.
                    var posMap = new Dictionary<string, string> { { "deviceType", "11" }, { "deviceId", this.TermID } };
                    var posInfoStr = JsonConvert.SerializeObject(posMap);

                    body.Add("channelID", "08");
                    body.Add("currencyCode", "156");
                    body.Add("qrCode", auth_code);
                    // orderData serializes as a nested JSON object. Its orderAmt is the same yuan
                    // string as txnAMT.
                    body.Add("orderData", new { orderType = 0, orderName = subject, orderAmt = string.Format("{0:F}", current_fee) });
                    body.Add("backUrl", "");
                    body.Add("termID", this.TermID);
                    body.Add("termInfo", posInfoStr);
                    body.Add("isCredit", this.IsCrad);
                    body.Add("whetherNotify", "01");
                    body.Add("reqSysId", this.ReqSysId);
                    body.Add("certNum", this.Public_Key);
                    body.Add("isSign", "1");
                    // goods_info must be a JSON array. A JSON null makes erpGoods null, and ForEach
                    // then throws, which lands in the general catch.
                    List<YGoodsInfo> erpGoods = JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);
                    List<GoodsInfo> goodinfos = new List<GoodsInfo>();
                    // The goods are always converted, even when pr.IsUpGoods is false and the
                    // result is never added to the body, so malformed goods_info fails the payment
                    // either way.
                    erpGoods.ToList().ForEach(x =>
                    {
                        // price is multiplied by 100 and converted, so 12.34 becomes 1234. The
                        // quantity expression multiplies and divides by 10000 and then goes
                        // through Convert.ToInt32, which rounds a fractional value to the nearest
                        // whole number instead of truncating it.
                        goodinfos.Add(new GoodsInfo()
                        {
                            goods_id = x.goods_id,
                            goods_name = x.goods_name,
                            quantity = Convert.ToInt32(x.quantity * 10000 / 10000),
                            price = Convert.ToInt32(x.price * 100)
                        });
                    });
                    // cost_price takes the raw money argument (cents), not the yuan value used in
                    // txnAMT.
                    var goodsDetail = new GoodsDetail()
                    {
                        cost_price = money,
                        goods_detail = goodinfos
                    };
                    var goods = JsonConvert.SerializeObject(goodsDetail);
                    //上传商品，判断是否需要上传商品明细
                    if (pr.IsUpGoods)
                    {
                        //微信
                        if (auth_code.Length == 18 && "10,11,12,13,14,15,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)
                        {
                            // The length checks come before Substring, so short codes never throw.
                            // The prefix plus "," must match a whole entry in the list. For
                            // example, an 18-character code starting with "13" gets detailWX.
                            body.Add("detailWX", goods);
                        }
                        //支付宝
                        else if (auth_code.Length > 15 && auth_code.Length < 25 && "25,26,27,28,29,30,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)
                        {
                            // Codes of 16 to 24 characters starting with 25 to 30 get detailAli. A
                            // code matching neither rule gets no goods detail at all, even when
                            // IsUpGoods is true.
                            body.Add("detailAli", goods);
                        }
                    }
                    // The signature is added last in code, but the sorted dictionary still places
                    // it in key order in the JSON.
                    body.Add("signature", sign);

                    var str = JsonConvert.SerializeObject(body);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====支付请求参数:" + str);

                    // A WebException thrown by this post leaves the try here and is handled by the
                    // WebException catch, which calls Inquire.
                    _rsp = PostOffiPayWebUtil.PostForEntity(this.api + ApiUrl.Unifiedorder, str);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====支付响应参数:" + _rsp);
                    // An empty reply is reported as a failure without querying, even though the
                    // remote side may have received the request.
                    if (string.IsNullOrEmpty(_rsp))
                    {
                        _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>请求三方异常</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    { 
                        // A reply that is not valid JSON throws here. The general catch then
                        // reports it and appends the raw _rsp to the message.
                        var _payRsp = JsonConvert.DeserializeObject<PayInfo>(_rsp);
                        // These three response codes all lead to an active query, because the
                        // payment response alone is not taken as proof of payment. Any other code
                        // is reported with its respDesc.
                        if (_payRsp.respCd == "0000" || _payRsp.respCd == "9030" || _payRsp.respCd == "9022")
                        {
                            //这里主动查询，如果邮储查询不到流水。无纪录，就返回“未支行成功”。这里如果不主动查询。会错误的返回成功。

                            var _query = Query(order_id, _payRsp.orderNo);

                            // Query returns the last response of its polling loop. If that
                            // response still shows a pending state, or is not "03", the payment is
                            // reported as failed.
                            if (_query!=null&&_query.txnSta == "03")
                            {
                                _Body.Add(new XElement("return_code", "SUCCESS"));
                                _Body.Add(new XElement("MESSAGE", ""));
                                _Body.Add(new XElement("order_id", _query.orgReqTraceID));
                                _Body.Add(new XElement("pay_nd", _query.orderNo));
                                _Body.Add(new XElement("money_type", "CNY"));
                                // The amount comes from the payment response, while order_id and
                                // pay_nd come from the query response.
                                _Body.Add(new XElement("money", _payRsp.txnAMT));
                                _Body.Add(new XElement("pay_info", "邮储支付"));
                                // Maps extPayType to a display name. The mapping also depends on
                                // isacronym.
                                _Body.Add(new XElement("payment", this.GetPayType(_query.extPayType)));
                            }
                            else
                            {
                                // _query?.txnSta is empty when Query returned null, and it is the
                                // last polled status when polling ran out.
                                _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,支付状态： :" + _query?.txnSta + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            }
                        }
                        else
                        {
                            _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>三方支付异常 :" + _payRsp.respDesc + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                // Reached from the payment post, from DevReport, or from Query, because Query
                // rethrows WebException unchanged.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                //1.查询记录表
                var qrd = new QueryRecord();
                // Returns Inquire's document directly, with an empty pay_nd and rec_organ, so the
                // state of the payment is decided by one order query on order_id alone.
                return this.Inquire(order_id, "", auth_type, "");
                
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape stops characters such as < or & in exception text or in
                // the raw response from breaking XDocument.Parse.
                _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + _rsp) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // Callers receive an XmlDocument, so the XDocument is serialized and parsed again
            // here.
            XmlDocument _xmlDocument = new XmlDocument();
            _xmlDocument.LoadXml(_Return_Data.ToString());
            return _xmlDocument;
        }

        /// <summary>
        /// Reports an order as paid only after one query through QueryIN. auth_type and rec_organ
        /// are not used in the request.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type,  string rec_organ)
        {
            XDocument _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement _Body = new XElement("RETURN_DATA"); _Return_Data.Root.Add(new XElement("BODY", _Body));
            string _rsp = "";
            try
            {
                
                // QueryIN makes a single attempt. The only extra wait is a 2-second sleep when
                // that attempt is still pending.
                var _query = this.QueryIN(order_id, pay_nd);
                // This check is stricter than the one in Pay: it needs both respCd "0000" and
                // txnSta "03".
                if (_query != null && _query.respCd == "0000" && _query.txnSta == "03")
                {
                    _Body.Add(new XElement("return_code", "SUCCESS"));
                    _Body.Add(new XElement("MESSAGE", ""));

                    _Body.Add(new XElement("order_id", _query.orgReqTraceID));
                    _Body.Add(new XElement("pay_nd", _query.orderNo));
                    _Body.Add(new XElement("money_type", "CNY"));
                    _Body.Add(new XElement("money", _query.txnAMT));
                    _Body.Add(new XElement("pay_info", "邮储查询"));
                    _Body.Add(new XElement("payment", this.GetPayType(_query.extPayType)));
                }
                else
                {
                    // A null result gives 远程查询失败. When signing failed, QueryIN returns an empty
                    // QueryRetInfo, so respDesc is null and the message is empty.
                    _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>邮储查询失败</TITLE><MESSAGE>" + (_query == null ? "远程查询失败" : _query.respDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (System.Net.WebException ex)
            {
                // QueryIN rethrows every exception as a plain Exception, so failures from it land
                // in the general catch below instead.
                _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + _rsp) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                // Reports failures from QueryIN, including network ones, with the escaped message.
                _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + _rsp) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument _xmlDocument = new XmlDocument();
            _xmlDocument.LoadXml(_Return_Data.ToString());
            return _xmlDocument;
        }

        /// <summary>
        /// refund_id is the reqTraceID of this refund, and order_id is the original payment's trace
        /// id. refund_fee is in cents. money, auth_type, rec_organ and rec_man are not sent.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement _Body = new XElement("RETURN_DATA"); _Return_Data.Root.Add(new XElement("BODY", _Body));
            string _rsp = "";
            try {
                //重复自检
                if (global::Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    // When the cache reports this refund_id, order_id and pay_nd as already seen,
                    // no second refund is sent, and the payment query result for order_id is
                    // returned instead of a refund result.
                    return Inquire(order_id, "", auth_type, "");
                }

                // Converts cents to yuan, as in Pay. For example, refund_fee 500 gives txnAMT
                // "5.00".
                decimal current_fee = (decimal)refund_fee / 100;
                rec_device = rec_device.ToUpper();//流水终端信息大写
                var txnTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                // The signed map has the same shape as the one in Pay, with reqTraceID set to
                // refund_id, so the signature is tied to this refund's id and amount.
                var orderMap = new Dictionary<string, string>() { { "txnCode", "8005" }, { "platformID", this.platformID }, { "reqTraceID", refund_id }, { "reqDate", txnTime }, { "txnAMT", string.Format("{0:F}", current_fee) }, { "mchtNo", this.PId } };
                var orderStr = LamicHelper.OrderDictionary(orderMap);
                string signError = string.Empty;
                var sign = NORVADEX.Pay.EvroLin.Security.SignHeper.SM2Sign(this.Private_Key, orderStr, out signError);
                if (!string.IsNullOrEmpty(signError))
                {
                    // Unlike Pay, the signing error text is included in the message.
                    _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败 :" + signError + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }
                else
                {
                    var posMap = new Dictionary<string, string> { { "deviceType", "11" }, { "deviceId", this.TermID } };
                    var posInfoStr = JsonConvert.SerializeObject(posMap);
                    
                    
                   // All values are strings here, so this body serializes as flat JSON apart from
                   // the nested termInfo string.
                   var body = new SortedDictionary<string, string> { };
                    body.Add("version", "V2.8");
                    body.Add("mchtNo", this.PId);
                    body.Add("txnCode", "8005");
                    body.Add("platformID", this.platformID);
                    body.Add("reqTraceID", refund_id);
                    body.Add("reqDate", txnTime);
                    body.Add("txnAMT", string.Format("{0:F}", current_fee));
                    // The refund refers to the original payment only by its trace id. orgReqDate
                    // is sent empty.
                    body.Add("orgReqTraceID", order_id);
                    body.Add("orgReqDate", "");
                    body.Add("refundReason", reason);
                    body.Add("termID", this.TermID);
                    body.Add("termInfo", posInfoStr);
                    body.Add("backUrl", "");
                    body.Add("channelID", "08");
                    body.Add("reqSysId", this.ReqSysId);
                    body.Add("certNum", this.Public_Key);
                    body.Add("whetherNotify", "01");
                    body.Add("isSign", "1");

                    body.Add("signature", sign);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====退款请求参数:" + JsonConvert.SerializeObject(body));
                    // This post is made once, with no retry or polling. A network error goes to
                    // the WebException catch, which reports the outcome as unknown.
                    _rsp = PostOffiPayWebUtil.PostForEntity(this.api + ApiUrl.refund, JsonConvert.SerializeObject(body));
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====退款响应参数:" + _rsp);

                    if (string.IsNullOrEmpty(_rsp))
                    {
                        _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>请求异常</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    {
                        ReturnInfo _rsptReturnInfo = JsonConvert.DeserializeObject<ReturnInfo>(_rsp);
                        // Success depends only on respCd "0000". No refund query is made
                        // afterwards.
                        if (_rsptReturnInfo != null && _rsptReturnInfo.respCd == "0000")
                        {
                            _Body.Add(new XElement("return_code", "SUCCESS"));
                            _Body.Add(new XElement("MESSAGE", ""));

                            _Body.Add(new XElement("order_id", order_id));
                            // pay_nd is taken from orgOrderNo in the refund response, not from the
                            // pay_nd argument.
                            _Body.Add(new XElement("pay_nd", _rsptReturnInfo.orgOrderNo));
                            _Body.Add(new XElement("money_type", "CNY"));
                            // current_fee is a decimal in yuan, so 500 cents is written as 5.
                            _Body.Add(new XElement("money", current_fee));
                            _Body.Add(new XElement("pay_info", "邮储退款"));
                            _Body.Add(new XElement("payment", "邮储支付"));
                        }
                        else
                        {
                            // Reached when respCd is not "0000". A null response object reaches
                            // here too, and dereferencing respDesc then throws into the general
                            // catch.
                            _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>三方退款失败 :" + _rsptReturnInfo.respDesc + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                }
            }

            catch (System.Net.WebException ex)
            {
                // The network error is logged with order_id, not refund_id.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                //1.查询记录表
                var qrd = new QueryRecord();
                // On a network error the refund outcome is unknown, so an error document is
                // returned.
                _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            catch (Exception ex)
            {
                // The title reads 支付内部错误 here as well. The raw response is appended so that
                // unparseable replies stay visible.
                _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + _rsp) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument _xmlDocument = new XmlDocument();
            _xmlDocument.LoadXml(_Return_Data.ToString());
            return _xmlDocument;
        }

        /// <summary>
        /// Makes no remote call. It always returns a document whose RETURN_DATA is empty and has no
        /// return_code.
        /// </summary>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {

            XDocument _Return_Data = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement _Body = new XElement("RETURN_DATA");
            _Return_Data.Root.Add(new XElement("BODY", _Body));
            XmlDocument _xmlDocument = new XmlDocument();
            _xmlDocument.LoadXml(_Return_Data.ToString());
            return _xmlDocument;
        }

        /// <summary>
        /// Polls the order query until the reply leaves a pending state or the attempts run out.
        /// Each attempt sends the same signed body. orderNum is not used.
        /// </summary>
        private QueryRetInfo Query(string order_id, string pay_nd, string orderNum = "")
        {
            try
            {

                var readRes = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                // The attempt count comes from the LMPollingTimes app setting and defaults to 45.
                // A non-numeric value throws and is wrapped below as 查询异常.
                int LMPollingTimes = Convert.ToInt32(string.IsNullOrEmpty(readRes) ? "45" : readRes);

                var _rsp = "";
                // If signing fails, this empty instance is returned without any request, and its
                // null fields make Pay treat the payment as failed.
                QueryRetInfo queryModel = new QueryRetInfo();
                var txnTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                //签名
                var orderMap = new Dictionary<string, string>() { { "txnCode", "8006" }, { "platformID", this.platformID }, { "reqTraceID", order_id }, { "reqDate", txnTime }, { "mchtNo", this.PId } };
                // The signature covers txnCode, platformID, reqTraceID, reqDate and mchtNo only.
                // queryFlag, orderNo and orgReqTraceID are sent unsigned.
                var orderStr = LamicHelper.OrderDictionary(orderMap);
                string signError = string.Empty;
                var sign = NORVADEX.Pay.EvroLin.Security.SignHeper.SM2Sign(this.Private_Key, orderStr, out signError);
                if (!string.IsNullOrEmpty(signError))
                {

                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====查询签名:" + signError);
                }
                else
                {

                    var body = new SortedDictionary<string, string> { };
                    body.Add("version", "V2.8");
                    body.Add("mchtNo", this.PId);
                    body.Add("txnCode", "8006");
                    body.Add("platformID", this.platformID);
                    body.Add("reqTraceID", order_id);
                    body.Add("reqDate", txnTime);
                    body.Add("channelID", "08");
                    body.Add("reqSysId", this.ReqSysId);
                    body.Add("certNum", this.Public_Key);
                    body.Add("queryFlag", "1");
                    // pay_nd is the remote orderNo. Inquire passes an empty string, so the query
                    // then relies on orgReqTraceID alone.
                    body.Add("orderNo", pay_nd);
                    body.Add("orgReqTraceID", order_id);
                    body.Add("isSign", "1");
                    body.Add("signature", sign);

                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====查询请求参数:" + JsonConvert.SerializeObject(body));
                    // Post-decrement: with 45 the body runs at most 45 times. The worst case is 45
                    // × 2 s = 90 s of sleep plus request time.
                    while (LMPollingTimes-- > 0)
                    {
                        _rsp = PostOffiPayWebUtil.PostForEntity(this.api + ApiUrl.orderquery, JsonConvert.SerializeObject(body));
                        NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====查询应参数:" + _rsp);
                        queryModel = JsonConvert.DeserializeObject<QueryRetInfo>(_rsp);
                        // These respCd values and txnSta "99" or "02" count as still pending. A
                        // null result (for example from a "null" reply) ends the loop instead of
                        // being retried.
                        if (queryModel != null && (queryModel.respCd == "9607" || queryModel.respCd == "9630" || queryModel.respCd == "9030" || queryModel.respCd == "9622" || queryModel.respCd == "9022"||queryModel.txnSta=="99" ||queryModel.txnSta=="02"))
                        {
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            // Setting -1 makes the next check (-1 > 0) fail, so the loop stops at
                            // once with this response.
                            LMPollingTimes = -1;
                        }
                    }
                }
                // Returns the last response, which may still be pending when the attempts ran out.
                return queryModel;
            }
            catch (System.Net.WebException)
            {
                // Rethrows WebException unchanged so that Pay's WebException catch can fall back
                // to Inquire. Other errors are wrapped.
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception("查询异常" + ex.Message);
            }
        }

        /// <summary>
        /// Same request as Query, but LMPollingTimes is fixed at 1, so only one request is made.
        /// Every exception, including WebException, is rethrown as a plain Exception.
        /// </summary>
        private QueryRetInfo QueryIN(string order_id, string pay_nd, string orderNum = "")
        {
            try
            {

                // A count of 1 means one request. The value from the app setting is not read here.
                int LMPollingTimes = 1;
                var _rsp = "";
                QueryRetInfo queryModel = new QueryRetInfo();
                var txnTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                //签名
                var orderMap = new Dictionary<string, string>() { { "txnCode", "8006" }, { "platformID", this.platformID }, { "reqTraceID", order_id }, { "reqDate", txnTime }, { "mchtNo", this.PId } };
                var orderStr = LamicHelper.OrderDictionary(orderMap);
                string signError = string.Empty;
                var sign = NORVADEX.Pay.EvroLin.Security.SignHeper.SM2Sign(this.Private_Key, orderStr, out signError);
                if (!string.IsNullOrEmpty(signError))
                {

                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====查询签名:" + signError);
                }
                else
                {

                    var body = new SortedDictionary<string, string> { };
                    body.Add("version", "V2.8");
                    body.Add("mchtNo", this.PId);
                    body.Add("txnCode", "8006");
                    body.Add("platformID", this.platformID);
                    body.Add("reqTraceID", order_id);
                    body.Add("reqDate", txnTime);
                    body.Add("channelID", "08");
                    body.Add("reqSysId", this.ReqSysId);
                    body.Add("certNum", this.Public_Key);
                    body.Add("queryFlag", "1");
                    body.Add("orderNo", pay_nd);
                    body.Add("orgReqTraceID", order_id);
                    body.Add("isSign", "1");
                    body.Add("signature", sign);

                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====查询请求参数:" + JsonConvert.SerializeObject(body));
                    while (LMPollingTimes-- > 0)
                    {
                        _rsp = PostOffiPayWebUtil.PostForEntity(this.api + ApiUrl.orderquery, JsonConvert.SerializeObject(body));
                        NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====查询应参数:" + _rsp);
                        queryModel = JsonConvert.DeserializeObject<QueryRetInfo>(_rsp);
                        if (queryModel != null && (queryModel.respCd == "9607" || queryModel.respCd == "9630" || queryModel.respCd == "9030" || queryModel.respCd == "9622" || queryModel.respCd == "9022" || queryModel.txnSta == "99" || queryModel.txnSta=="02"))
                        {
                            // With a single attempt, a pending reply still costs one 2-second
                            // sleep before the pending result is returned.
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            LMPollingTimes = -1;
                        }
                    }
                }
                return queryModel;
            }
            catch (Exception ex)
            {
                // Wrapping turns a WebException into a plain Exception, so Inquire reports network
                // failures as internal query errors.
                throw new Exception("查询异常" + ex.Message);
            }
        }

        /// <summary>
        /// Polls the refund query with trace id order_id. Unlike the other requests, it sends no
        /// version, channelID, reqSysId, certNum or isSign. rec_device and orderNum are not used.
        /// </summary>
        private RefdQuery RefdQuery(string order_id, string pay_nd, string rec_device, string orderNum = "")
        {
            try
            {

                var readRes = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                // Defaults to 15 attempts here, against 45 in Query. Both read the same
                // LMPollingTimes setting.
                int LMPollingTimes = Convert.ToInt32(string.IsNullOrEmpty(readRes) ? "15" : readRes);
                var _rsp = "";
                RefdQuery queryModel = new RefdQuery();
                var txnTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                //签名
                var orderMap = new Dictionary<string, string>() { { "mchtNo", this.PId }, { "txnCode", "8009" }, { "platformlD", this.platformID }, { "reqTraceID", order_id },  { "reqDate", txnTime } };
                // The map is signed with the key spelled platformlD, and the body below uses the
                // same spelling, so the signed key and the sent key match.
                var orderStr = LamicHelper.OrderDictionary(orderMap);
                string signError = string.Empty;
                var sign = NORVADEX.Pay.EvroLin.Security.SignHeper.SM2Sign(this.Private_Key, orderStr, out signError);
                if (!string.IsNullOrEmpty(signError))
                {
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====退款查询签名:" + signError);
                }
                else
                {

                    //终端信息
                    var posMap = new Dictionary<string, string> { { "deviceType", "11" }, { "deviceId", this.TermID } };
                    var posInfoStr = JsonConvert.SerializeObject(posMap);

                    var body = new SortedDictionary<string, string>{ };
                    body.Add("mchtNo", this.PId);
                    body.Add("txnCode", "8009");
                    body.Add("platformlD", this.platformID);
                    body.Add("reqTraceID", order_id);
                    body.Add("reqDate", txnTime);
                    body.Add("orgReqTraceID", order_id);
                    body.Add("termID", this.TermID);
                    body.Add("termInfo", posInfoStr);
                    body.Add("signature", sign);

                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====退款查询请求参数:" + JsonConvert.SerializeObject(body));
                    while (LMPollingTimes-- > 0)
                    {
                        _rsp = PostOffiPayWebUtil.PostForEntity(this.api + ApiUrl.refundquery, JsonConvert.SerializeObject(body));
                        NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====退款查询应参数:" + _rsp);

                        queryModel = JsonConvert.DeserializeObject<RefdQuery>(_rsp);
                        // Here the loop exits only on respCd "200", and every other reply is
                        // retried. Without that code the loop makes 15 attempts with 15 × 2 s = 30
                        // s of sleep. A null reply throws and is wrapped below.
                        if (queryModel.respCd == "200")
                        {

                            LMPollingTimes = -1;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(2000);
                        }
                    }
                }
                // Returns the last reply, or the empty instance when signing failed.
                return queryModel;
            }
            catch (Exception ex)
            {
                throw new Exception("查询异常" + ex.Message);
            }
        }
        /// <summary>
        /// 报备设备信息
        /// </summary>
        /// <param name="devicedId"></param>
        public DevRtnRespose DevReport(string order_id, string devicedId)
        {
            // The key depends only on the merchant number, for example PId "M01" gives
            // "M01_Platform". Once one device has been reported for a merchant, later calls skip
            // reporting for any device id.
            var key = this.PId + "_Platform";
            // Creates a new Redis helper on each call, with the argument 13.
            CsRedisHelper _csRedis = new CsRedisHelper(13);

            // Any non-empty cached value counts as already reported, and an empty DevRtnRespose is
            // returned without a request.
            var _device = _csRedis.StringGet(key);
            if (string.IsNullOrEmpty(_device))
            {
                var _rsp = "";
                var txnTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                //签名
                var orderMap = new Dictionary<string, string>() { { "txnCode", "8019" },  { "platformID", this.platformID }, { "reqTraceID", order_id }, { "reqDate", txnTime }};
                // Only four fields are signed: txnCode, platformID, reqTraceID (the payment's
                // order_id) and reqDate.
                var orderStr = LamicHelper.OrderDictionary(orderMap);
                string signError = string.Empty;
                var sign = NORVADEX.Pay.EvroLin.Security.SignHeper.SM2Sign(this.Private_Key, orderStr, out signError);
                if (!string.IsNullOrEmpty(signError))
                {
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====设备报备签名:" + signError);
                    // Returns null without caching, so the next Pay tries reporting again.
                    return null;
                }
                // The remaining fields are added to the same map after signing, so they are sent
                // but are not part of the signature.
                orderMap.Add("signature", sign);
                orderMap.Add("externalType", "02");
                orderMap.Add("mchtId", this.PId);
                orderMap.Add("operationId", "00");
                orderMap.Add("devicedId", devicedId);
                orderMap.Add("deviceState", "00");
                orderMap.Add("channelID", "08");
                orderMap.Add("isSign","1");
                orderMap.Add("deviceType", "11");
                orderMap.Add("certNum", this.Public_Key);
                orderMap.Add("reqSysId", this.ReqSysId);
                // A fixed deviceAddress string that does not depend on the device or the store.
                orderMap.Add("deviceAddress", "示例市-示例区-示例路1号");
                orderMap.Add("version", "V2.8");

                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====设备报备参数:" + JsonConvert.SerializeObject(orderMap));
                // A WebException here propagates into Pay's WebException catch, and Pay then
                // returns Inquire's result without paying.
                _rsp = PostOffiPayWebUtil.PostForEntity(this.api + ApiUrl.devupload, JsonConvert.SerializeObject(orderMap));
                // Parsing happens before the response is logged. A null result makes the respCd
                // check below throw, and that exception aborts Pay.
                DevRtnRespose reqRsp = JsonConvert.DeserializeObject<DevRtnRespose>(_rsp);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Platform", order_id + "====设备报备响应:" + _rsp);
                // Only "0000" and "9726" store the device id. Any other reply leaves the key
                // empty, so the next payment reports again.
                if (reqRsp.respCd == "0000" || reqRsp.respCd== "9726")//重复报备为成功
                {
                    _csRedis.StringSet(key, devicedId);

                }
                return reqRsp;

            }
            // Returned when the cache already holds a value. All of its fields are unset.
            return new DevRtnRespose();
           
        }
        #endregion
        /// <summary>
        /// 邮储扫码支付类型（07 微信，05 银联，其他 支付宝）转为通用型描述
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            // Turns the remote payment-type code into display text. The same result feeds the
            // payment element of both Pay and Inquire.
            string payDesc = "";
             // Any value other than "07" or "05", including null or empty, falls into the default
             // branch.
             switch(payType)
            {
                case "07":
                    payDesc = "微信";
                    break;
                case "05":
                    payDesc = "银联";
                   
                    break;
                default:
                    payDesc = "支付宝";
                    break;
            }
            // For example, payType "07" gives 邮储微信 with isacronym "0" or empty, 微信 with "1" and 邮储
            // with "2". Any other isacronym value, such as "POS", is returned as it is, whatever
            // the payType.
            return string.IsNullOrEmpty(this.isacronym) || this.isacronym == "0" ? "邮储" + payDesc : (this.isacronym == "1" ? payDesc : (this.isacronym == "2" ? "邮储" : this.isacronym));
        }
    }
}
