/*
 * Handles barcode payment, payment query, refund, refund query and reversal against a remote
 * payment gateway over HTTP JSON, and returns every result as an XmlDocument rooted at WU_ROOT.
 * The constructor decrypts a config file, loads credentials and keys into instance state, and can
 * replace the merchant and operator numbers with a per-store entry from the CodeRelation JSON.
 * Each operation builds three dictionaries: header fields (dict1), business fields (dict2) and
 * BaseParms (dict). It merges them and passes them to CQPaySign.getParamSrc to get the signing
 * source and the payload map. It then adds the SM2 signature and the SM4-processed payload to the
 * header, posts it, and decrypts the response payload with SM4 ECB. Pay falls back to polling
 * through Inquire when the outcome is pending or unknown, and Refund hands off to RefundInquire to
 * confirm. GetPayType turns the gateway's trade type into the label written to the payment
 * element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NORVADEX.Pay.EvroLin.PayRecord;
using System.Xml;
using Common;
using System.Xml.Linq;
using System.Configuration;
using NORVADEX.Pay.EvroLin.CQPay.Model;
using PayBLL.CQPay.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using CmbPayBtoC;
using NORVADEX.Pay.EvroLin.CQPay.SM;

namespace NORVADEX.Pay.EvroLin.CQPay
{
    /// <summary>
    /// One instance holds the configuration for one store code. Because SM4_PRIVATE_KEY is static,
    /// the key set by the most recently constructed instance is the one every instance uses.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Selects the output format of GetPayType. "0" adds a prefix, "1" gives the plain label,
        /// "2" gives a fixed name, and any other value is returned as it is. It stays null if the
        /// config file yields no element.
        /// </summary>
        private string isacronym { get; set; }
        /// <summary>
        /// Starts from the config file, but a matching CodeRelation entry overwrites it in the
        /// constructor.
        /// </summary>
        private string MerchantNo { get; set; }
        private string deviceId { get; set; }
        private string appCode { get; set; }
        private string signSn { get; set; }
        /// <summary>
        /// SM2 key material handed to CQPaySign.Getsignature together with the SM4 key.
        /// </summary>
        string sm2key = "";

        /// <summary>
        /// When "1", Pay processes goods details even if the payment record does not ask for it,
        /// and includes every item.
        /// </summary>
        private string _isupload { get; set; }

        /// <summary>
        /// A plain string, so the Contains check in Pay is a substring match against each goods_id.
        /// </summary>
        private string wxGds { get; set; }

        public string OperNo { get; set; }
        /// <summary>
        /// Static and shared across instances. It has a built-in default, and the constructor
        /// restores that default when the config leaves it empty.
        /// </summary>
        private static string SM4_PRIVATE_KEY { get; set; } = "1234567887654321";
        /// <summary>
        /// Base address of the gateway. Each operation appends its own endpoint path to it.
        /// </summary>
        string url { get; set; }
        //商户编码和机构编码对应的关系
        private List<CodeRelation> CodeRelationList { get; set; }
        /// <summary>
        /// recorgan is the store code looked up in CodeRelation, and filename is the encrypted
        /// config file, which is decrypted with this machine's MAC address. If decryption returns
        /// null, every field keeps its default. Any failure, including a store with no CodeRelation
        /// entry, comes out as a single Exception whose message joins the original message and
        /// inner message.
        /// </summary>
        public Submit(string recorgan,string filename)
        {
            XElement configElement = null;
            try
            {
                configElement = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (configElement != null)
                {

                    // A missing or empty element falls back to "0". Otherwise the value is
                    // trimmed.
                    isacronym = configElement.Element("isacronym") == null || string.IsNullOrEmpty(configElement.Element("isacronym").Value) ? "0" : configElement.Element("isacronym").Value.Trim();

                    MerchantNo = configElement.Element("MerchantNo")?.Value;
                    url = configElement.Element("url")?.Value;
                    deviceId = configElement.Element("deviceId")?.Value;
                    appCode = configElement.Element("appCode")?.Value;
                    signSn = configElement.Element("signSn")?.Value;
                    sm2key = configElement.Element("sm2key")?.Value;
                    SM4_PRIVATE_KEY = configElement.Element("SM4_PRIVATE_KEY")?.Value;
                    OperNo = configElement.Element("OperNo")?.Value;

                    // A missing element gives "0". A present element is trimmed, so an empty
                    // element gives "" and does not switch uploading on.
                    _isupload = configElement.Element("isupload") == null ? "0" : configElement.Element("isupload")?.Value.Trim();
                    wxGds = configElement.Element("wxGds") == null ? "" : configElement.Element("wxGds")?.Value.Trim();

                    // Expected to be a JSON array of objects with Code, MerchantNo and OperNo, for
                    // example [{"Code":"S01","MerchantNo":"M1","OperNo":"O1"}].
                    var CodeRelationString = configElement.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(CodeRelationString))
                    {
                        var _codeRelationList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeRelation>>(CodeRelationString);
                        CodeRelationList = _codeRelationList;
                        // FirstOrDefault means that if a store code appears twice, the first entry
                        // wins. With no match, the throw below is caught and re-wrapped by the
                        // outer catch.
                        var _codeRelation = _codeRelationList.FirstOrDefault(x => x.Code == recorgan);
                        if (_codeRelation == null)
                        {
                            throw new Exception($"前置机未找到当前门店 {recorgan} 的商户配置信息,请检查支付配置");
                        }
                        else
                        {
                            // Store-specific values replace the top-level MerchantNo and OperNo
                            // read above, so the order of these assignments matters.
                            MerchantNo = _codeRelation.MerchantNo;
                            OperNo = _codeRelation.OperNo;
                        }
                    }

                    // Covers both a missing element (the ?. gives null) and an empty one, so the
                    // SM4 key is never null or empty after construction.
                    if(string.IsNullOrEmpty(SM4_PRIVATE_KEY))
                    {
                        SM4_PRIVATE_KEY = "1234567887654321";
                    }
                }

            }
            catch (Exception ex)
            {
                // Only the messages are carried over. The original exception is not attached as
                // the inner exception.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }


        /// <summary>
        /// A new dictionary is built on every call, so timestamps reflect the call time. These
        /// entries are merged into the signing source only, not into the outer request head.
        /// _ChannelJnlNo has one-second resolution, so two calls in the same second produce the
        /// same value.
        /// </summary>
        public Dictionary<string, string> BaseParms()
        {
            return new Dictionary<string, string>()
            {
                {"_MCHTimestamp",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                {"_ChannelJnlNo",$"oop{DateTime.Now.ToString("yyyyMMddHHmmss")}" },
                {"_ChannelId", "OOBP" },
                {"_CifSeq", "-1"},
                {"_locale", "zh_CN" },
                {"_TerminalId", "zh_CN" },
                {"_TerminalName", "zh_CN" },
                {"_UserSeq", "-1" },
                {"_PreCheck", "false"},
                {"Content-Type", "application/json" }
            };
        }

        /// <summary>
        /// Sends a payment by customer auth code. money is an integer amount sent as TotalAmt, and
        /// pr supplies the goods-upload flag and ActGoods. It returns a success document with
        /// BODY/RETURN_DATA when the gateway confirms at once. If the outcome is pending or the
        /// network fails, it returns whatever the polling Inquire produces. Otherwise it returns a
        /// failure document with the reason in HEAD/MESSAGE.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device,
            string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
            XElement BODY = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", BODY));

            string json = "";
            XmlDocument xdoc = new XmlDocument();
            try
            {
                
                Dictionary<string, string> dict = BaseParms();

                Dictionary<string, string> dict1 = new Dictionary<string, string>();
                // The prefix letter marks the operation (P, Q, R, F or C in this class). It is
                // followed by a yyyyMMddHHmmss timestamp and Random.Next(0, 999), which gives 0 to
                // 998 with no padding, so the serial length varies.
                dict1.Add("channelSerialNo","P"+DateTime.Now.ToString("yyyyMMddHHmmss")+new Random().Next(0, 999));
                dict1.Add("appCode", appCode);
                dict1.Add("charset", "UTF-8");
                dict1.Add("version", "1.0");
                dict1.Add("signSn", signSn);
                dict1.Add("deviceId", deviceId);
                dict1.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                dict1.Add("algorithm", "SM3withSM2");

                //业务数据
                Dictionary<string, string> dict2 = new Dictionary<string, string>();
                dict2.Add("ServiceType", "unified.trade.micropay");
                dict2.Add("MerchantNo", MerchantNo);
                // A 32-character hex GUID used as a per-request random string.
                dict2.Add("Str", Guid.NewGuid().ToString("N"));

                //商品数据
                bool isUpGoods = false;

                var ActGoods = pr.ActGoods;
                // Goods processing runs if either the payment record or the config switch asks for
                // it.
                if (pr.IsUpGoods || _isupload == "1")
                { isUpGoods = true; }

                if (isUpGoods)
                {
                   // goods_info must be a JSON array of goods_detail_model. A null or empty string
                   // makes this or the ToList below throw, and the general catch turns that into
                   // an error document.
                   var  _goodinfos =  Newtonsoft.Json.JsonConvert.DeserializeObject<List<goods_detail_model>>(goods_info);
                    List<goods_detail_model> goodinfos = new List<goods_detail_model>();
                    _goodinfos.ToList().ForEach(x =>
                    {
                        // An item is kept if ActGoods contains its goods_id or its goods_id occurs
                        // inside wxGds. Otherwise it is kept only when _isupload is "1". price is
                        // scaled by 100 and converted to an int, so a price of 12.5 becomes 1250.
                        if ((ActGoods != null && ActGoods.Contains(x.goods_id)) || (wxGds != null && wxGds.Contains(x.goods_id)))
                        {
                            goodinfos.Add(new goods_detail_model()
                            {
                                goods_id = x.goods_id,
                                goods_name = x.goods_name,
                                quantity = Convert.ToInt32(x.quantity * 10000 / 10000),
                                price = Convert.ToInt32(x.price * 100)
                            });
                        }
                        else if (_isupload == "1")
                        { goodinfos.Add(new goods_detail_model()
                        {
                            goods_id = x.goods_id,
                            goods_name = x.goods_name,
                            quantity = Convert.ToInt32(x.quantity * 10000 / 10000),
                            price = Convert.ToInt32(x.price * 100)
                        }); }
                    });

                    // The filtered list is wrapped as {"goods_detail":[...]} and written to the
                    // log.
                    if (goodinfos.Count > 0)
                    {
                        var _Goods = new GoodsDetail()
                        {
                            goods_detail = goodinfos
                        };
                        var Goods = Newtonsoft.Json.JsonConvert.SerializeObject(_Goods);
                        NoPay.Submit.Log("CQPay", "单品优惠" + Goods);
                    }
                 
                }

                dict2.Add("TradeNo", order_id);
                dict2.Add("TotalAmt", money.ToString());
                // IP reported to the gateway, taken from IPHelper for the local machine.
                dict2.Add("TerminalIp", IPHelper.getIPAddr(null));
                dict2.Add("AuthCode", auth_code);
                dict2.Add("ProductDesc", "1");
                dict2.Add("OperNo", OperNo);
                dict2.Add("ShopNo", rec_organ);

                // The merge uses Dictionary.Add, which throws on a duplicate key. The three source
                // dictionaries must therefore keep distinct keys, or the request ends in the
                // general catch.
                Dictionary<string, string> dictHead = new Dictionary<string, string>();
                foreach (var item in dict1)
                {
                    dictHead.Add(item.Key, item.Value);
                }
                foreach (var item in dict2)
                {
                    dictHead.Add(item.Key, item.Value);
                }
                foreach (var item in dict)
                {
                    dictHead.Add(item.Key, item.Value);
                }
                Dictionary<string, string> dict3 = new Dictionary<string, string>();
                // getParamSrc replaces dict3 through the out parameter. Its output becomes the
                // JSON payload, and its return value is the string that gets signed.
                string ParamSrc = CQPaySign.getParamSrc(dictHead, out dict3);

                // The signature is added to dict1 only after the source was built, so it is not
                // part of what it signs.
                dict1.Add("signature", CQPaySign.Getsignature(ParamSrc, sm2key, SM4_PRIVATE_KEY));

                string payload = Newtonsoft.Json.JsonConvert.SerializeObject(dict3);

                // The outer request body is dict1 alone: the header fields plus signature and
                // payload. The business fields reach the gateway only inside the payload.
                dict1.Add("payload", CQPaySign.Sign(payload, SM4_PRIVATE_KEY));
                // Logs the merged plaintext fields, which are never sent in this form.
                NoPay.Submit.Log("CQPay", order_id + "======支付请求报文原始：" + Newtonsoft.Json.JsonConvert.SerializeObject(dictHead));
                string reqHead = Newtonsoft.Json.JsonConvert.SerializeObject(dict1);
                NoPay.Submit.Log("CQPay", order_id + "======支付请求报文：" + reqHead);
                json = HttpHelper.HttpPost(url+ "/OP3136530102000100011500", reqHead);

                NoPay.Submit.Log("CQPay", order_id + "======支付响应报文："+json);
               // Root is the outer response envelope. A non-empty payload carries the encrypted
               // business result, while message and code describe gateway-level errors.
               var _res =  Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(json);
                // An empty payload means a gateway-level rejection. If the response deserializes
                // to null, reading _res.message throws and the general catch reports it.
                if (string.IsNullOrWhiteSpace(_res?.payload))
                {

                    // A message containing "JCFZF" is treated as not final, and the order is
                    // polled with isFor set so Inquire retries.
                    if (_res.message.Contains("JCFZF"))
                    {
                        return Inquire(order_id, "", auth_type, "", true);
                    }

                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + _res?.message + "_"
                                            + _res?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }
                else
                {
                    // The payload is decrypted in ECB mode with the same SM4 key used to prepare
                    // the request.
                    string _data = Sm4Sign.DecryptECB(new Sm4Sign(SM4_PRIVATE_KEY, Sm4CryptoEnum.DECRYPT, false, _res.payload));
                    NoPay.Submit.Log("CQPay", $"{order_id}======支付响应报文解密：{_data}");

                    NORVADEX.Pay.EvroLin.CQPay.Model.payResponse _payResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.CQPay.Model.payResponse>(_data);

                    // Immediate success needs both ResultCode and PayResult to be "0".
                    if (_payResponse?.ResultCode == "0")
                    {
                        if (_payResponse?.PayResult == "0")
                        {
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

                            BODY = new XElement("RETURN_DATA");
                            doc.Root.Add(new XElement("BODY", BODY));
                            BODY.Add(new XElement("return_code", "SUCCESS"));
                            BODY.Add(new XElement("return_msg", ""));
                            BODY.Add(new XElement("order_id", order_id));
                            BODY.Add(new XElement("pay_detail", ""));
                            BODY.Add(new XElement("pay_nd", _payResponse?.TransactionId));
                            BODY.Add(new XElement("money_type", "CNY"));
                            BODY.Add(new XElement("money", _payResponse?.TotalAmt.ToString()));
                            BODY.Add(new XElement("pay_info", "重庆银行_查询"));
                            BODY.Add(new XElement("payment", GetPayType(_payResponse?.TranType)));
                            xdoc.LoadXml(doc.ToString());
                            return xdoc;
                        }
                    }
                    // This branch polls whenever ResultCode is not "0" or NeedQuery is "Y". The
                    // failure document below is reached only when ResultCode is "0", PayResult is
                    // not "0" and NeedQuery is not "Y". A null response passes the ?. test but
                    // throws on _payResponse.ResultCode.
                    if (_payResponse?.NeedQuery == "Y" || _payResponse.ResultCode!="0")
                    {
                        return Inquire(order_id, "", auth_type, "", true);
                    }

                    // The gateway's message and code and the business ErrMsg and ErrorCode are
                    // joined into one MESSAGE, for example "支付失败:msg_code;err_errcode".
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + _payResponse?.message + "_" + _payResponse?.Code + ";"
                                        + _payResponse?.ErrMsg + "_" + _payResponse?.ErrorCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }
              

            }
            catch (WebException e)
            {
                // After a transport failure the payment may still have gone through, so the order
                // is queried rather than reported as failed.
                NoPay.Submit.Log("CQPayRSA_Echase", $"{order_id}======客户端网络异常：" + e.Message + e.InnerException?.Message);

                QueryRecord queryRecord = new QueryRecord();
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception e)
            {
                NoPay.Submit.Log("CQPay", Newtonsoft.Json.JsonConvert.SerializeObject(e)??"");
                // SecurityElement.Escape keeps exception text and the raw response from breaking
                // the XML string. All failure documents use CODE 200 with an empty BODY, so a
                // result is told apart by whether RETURN_DATA has return_code.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            xdoc.LoadXml(doc.ToString());
            return xdoc;
        }


        /// <summary>
        /// With isFor false, one query is made. With isFor true, up to LMPollingTimes queries are
        /// made (45 by default) with a 2-second sleep after each pending one, so the default can
        /// wait about 90 seconds plus request time. pay_nd is sent as IndentId. If every attempt is
        /// pending with "JCFZF", the initial document with an empty RETURN_DATA is returned.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
            XElement BODY = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", BODY));
            string json = "";
            try
            {
                int times = 1;
                if (isFor)
                {
                    string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // A non-numeric setting throws here and ends in the general catch. A zero or
                    // negative value skips the loop and returns the initial document.
                    times = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }

                // Final outcomes set times to -1 to leave the loop, while pending outcomes
                // decrement it.
                while (times > 0)
                {
                   

                    Dictionary<string, string> dict = BaseParms();

                    Dictionary<string, string> dict1 = new Dictionary<string, string>();
                    // Serial, nonce and timestamps are regenerated on every attempt, so each poll
                    // is a separately signed request.
                    dict1.Add("channelSerialNo", "Q" + DateTime.Now.ToString("yyyyMMddHHmmss") + new Random().Next(0, 999));
                    dict1.Add("appCode", appCode);
                    dict1.Add("charset", "UTF-8");
                    dict1.Add("version", "1.0");
                    dict1.Add("signSn", signSn);
                    dict1.Add("deviceId", "1234567");
                    dict1.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    dict1.Add("algorithm", "SM3withSM2");

                    //业务数据
                    Dictionary<string, string> dict2 = new Dictionary<string, string>();
                    dict2.Add("ServiceType", "unified.trade.query");
                    dict2.Add("MerchantNo", MerchantNo);
                    dict2.Add("Str", Guid.NewGuid().ToString("N"));

                    dict2.Add("TradeNo", order_id);
                    dict2.Add("IndentId", pay_nd);
                    Dictionary<string, string> dictHead = new Dictionary<string, string>();
                    foreach (var item in dict1)
                    {
                        dictHead.Add(item.Key, item.Value);
                    }
                    foreach (var item in dict2)
                    {
                        dictHead.Add(item.Key, item.Value);
                    }

                    foreach (var item in dict)
                    {
                        dictHead.Add(item.Key, item.Value);
                    }
                    Dictionary<string, string> dict3 = new Dictionary<string, string>();
                    string ParamSrc = CQPaySign.getParamSrc(dictHead, out dict3);

                    dict1.Add("signature", CQPaySign.Getsignature(ParamSrc, sm2key, SM4_PRIVATE_KEY));

                    string payload = Newtonsoft.Json.JsonConvert.SerializeObject(dict3);

                    dict1.Add("payload", CQPaySign.Sign(payload, SM4_PRIVATE_KEY));

                    string reqHead = Newtonsoft.Json.JsonConvert.SerializeObject(dict1);
                    NoPay.Submit.Log("CQPay", order_id + "======查询请求报文：" + reqHead);
                    json = HttpHelper.HttpPost(url + "/OP3136530102000100011700", reqHead);

                    NoPay.Submit.Log("CQPay", order_id + "======查询响应报文：" + json);
                    var _res = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(json);
                    if (string.IsNullOrWhiteSpace(_res?.payload))
                    {
                        // "JCFZF" counts as pending: the attempt is used up and the loop waits 2
                        // seconds without changing doc.
                        if (_res.message.Contains("JCFZF"))
                        {
                            times--;
                            System.Threading.Thread.Sleep(2000);

                        }
                        else
                        {
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + _res?.message + "_"
                                            + _res?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            times = -1;

                        }

                    }
                    else
                    {
                        string _data = Sm4Sign.DecryptECB(new Sm4Sign(SM4_PRIVATE_KEY, Sm4CryptoEnum.DECRYPT, false, _res.payload));
                        NoPay.Submit.Log("CQPay", $"{order_id}======查询SM4响应报文：{_data}");
                        NORVADEX.Pay.EvroLin.CQPay.Model.queryResponse _queryResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.CQPay.Model.queryResponse>(_data);
                        // Only TranStatus "SUCCESS" produces a success document. Its pay_nd and
                        // money come from the gateway's TransactionId and TotalAmt.
                        if (_queryResponse?.TranStatus == "SUCCESS")
                        {
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

                            BODY = new XElement("RETURN_DATA");
                            doc.Root.Add(new XElement("BODY", BODY));
                            BODY.Add(new XElement("return_code", "SUCCESS"));
                            BODY.Add(new XElement("return_msg", ""));
                            BODY.Add(new XElement("order_id", order_id));
                            BODY.Add(new XElement("pay_detail", ""));
                            BODY.Add(new XElement("pay_nd", _queryResponse?.TransactionId));
                            BODY.Add(new XElement("money_type", "CNY"));
                            BODY.Add(new XElement("money", _queryResponse?.TotalAmt.ToString()));
                            BODY.Add(new XElement("pay_info", "重庆银行_查询"));
                            BODY.Add(new XElement("payment", GetPayType(_queryResponse?.TranType)));
                            times = -1;
                        }
                        else if (_queryResponse?.TranStatus == "USERPAYING" || string.IsNullOrEmpty(_queryResponse?.TranStatus))
                        {
                            times--;
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + _queryResponse?.message + "_" + _queryResponse?.Code + ";"
                                                + _queryResponse?.ErrMsg + "_" + _queryResponse?.ErrorCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");

                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            // Any other status is final and stops polling at once.
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + _queryResponse?.message + "_" + _queryResponse?.Code + ";"
                                                + _queryResponse?.ErrMsg + "_" + _queryResponse?.ErrorCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                            times = -1;
                        }
                    }
                }
            }
            catch (WebException e)
            {
                // A network error leaves the loop immediately, so polling does not continue past a
                // transport failure.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(doc.ToString());
            return xdoc;
        }

        /// <summary>
        /// Requests a refund of refund_fee against the original order and its gateway number
        /// pay_nd. An accepted request is not reported directly. It is confirmed through
        /// RefundInquire using refund_id, and any other gateway answer becomes a failure document.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device,
            string rec_man, string reason)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
            XElement BODY = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", BODY));
            string json = "";
            try
            {
                // When the refund cache check returns true, no new refund request is sent and only
                // the refund status is queried.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    return RefundInquire(refund_id, "", auth_type, "", refund_fee.ToString());
                }
                Dictionary<string, string> dict = BaseParms();

                Dictionary<string, string> dict1 = new Dictionary<string, string>();
                dict1.Add("channelSerialNo", "R" + DateTime.Now.ToString("yyyyMMddHHmmss") + new Random().Next(0, 999));
                dict1.Add("appCode", appCode);
                dict1.Add("charset", "UTF-8");
                dict1.Add("version", "1.0");
                dict1.Add("signSn", signSn);
                dict1.Add("deviceId", deviceId);
                dict1.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                dict1.Add("algorithm", "SM3withSM2");

                //业务数据
                Dictionary<string, string> dict2 = new Dictionary<string, string>();
                dict2.Add("ServiceType", "unified.trade.refund");
                dict2.Add("MerchantNo", MerchantNo);
                dict2.Add("Str", Guid.NewGuid().ToString("N"));
                dict2.Add("TradeNo", order_id);
                dict2.Add("IndentId", pay_nd);
                // refund_id is the caller's refund number. RefundInquire later looks the refund up
                // by this same value.
                dict2.Add("OutRefundNo", refund_id);
                dict2.Add("TotalAmt", money.ToString());
                dict2.Add("RefundAmt", refund_fee.ToString());
                dict2.Add("OperNo", MerchantNo);
                Dictionary<string, string> dictHead = new Dictionary<string, string>();
                foreach (var item in dict1)
                {
                    dictHead.Add(item.Key, item.Value);
                }
                foreach (var item in dict2)
                {
                    dictHead.Add(item.Key, item.Value);
                }
                foreach (var item in dict)
                {
                    dictHead.Add(item.Key, item.Value);
                }
                Dictionary<string, string> dict3 = new Dictionary<string, string>();
                string ParamSrc = CQPaySign.getParamSrc(dictHead, out dict3);

                dict1.Add("signature", CQPaySign.Getsignature(ParamSrc, sm2key, SM4_PRIVATE_KEY));

                string payload = Newtonsoft.Json.JsonConvert.SerializeObject(dict3);

                dict1.Add("payload", CQPaySign.Sign(payload, SM4_PRIVATE_KEY));

                string reqHead = Newtonsoft.Json.JsonConvert.SerializeObject(dict1);
                NoPay.Submit.Log("CQPay", order_id + "======退款请求报文：" + reqHead);
                json = HttpHelper.HttpPost(url + "/OP3136530102000100011800", reqHead);

                NoPay.Submit.Log("CQPay", order_id + "======退款响应报文：" + json);
                var _res = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(json);
                if (string.IsNullOrWhiteSpace(_res?.payload))
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + _res?.message + "_"
                                            + _res?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }
                else
                {
                    string _data = Sm4Sign.DecryptECB(new Sm4Sign(SM4_PRIVATE_KEY, Sm4CryptoEnum.DECRYPT, false, _res.payload));
                    NoPay.Submit.Log("CQPay", $"{order_id}======退款SM4解密报文：" + _data);
                    NORVADEX.Pay.EvroLin.CQPay.Model.refundRelation _refundRelation = Newtonsoft.Json.JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.CQPay.Model.refundRelation>(_data);

                    // ResultCode "0" hands off to RefundInquire, which returns that query's
                    // document. A null decrypted result throws here and is reported by the general
                    // catch.
                    if (_refundRelation.ResultCode == "0")
                    {
                        return RefundInquire(refund_id, "", auth_type, "", refund_fee.ToString());
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + _refundRelation?.message + "_" + _refundRelation?.Code + ";"
                                          + _refundRelation?.ErrMsg + "_" + _refundRelation?.ErrorCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                    }
                }
            }
            catch (WebException e)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(doc.ToString());
            return xdoc;
        }


        /// <summary>
        /// order_id here is the refund number, sent as OutRefundNo, and money is the fallback
        /// amount when the gateway gives no RefundAmt. Every response branch sets times to -1, so
        /// at most one request is made whatever LMPollingTimes is. That request is preceded by a
        /// 2-second sleep, and a setting of zero or less returns the initial document without any
        /// request.
        /// </summary>
        public XmlDocument RefundInquire(string order_id, string pay_nd, string auth_type, string rec_organ, string money)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
            XElement BODY = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", BODY));
            string json = "";
            try
            {
                string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                int times = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);

                while (times > 0)
                {
                    // The sleep comes before the request, so even the first refund query waits 2
                    // seconds.
                    System.Threading.Thread.Sleep(2000);

                    Dictionary<string, string> dict = BaseParms();

                    Dictionary<string, string> dict1 = new Dictionary<string, string>();
                    dict1.Add("channelSerialNo", "F" + DateTime.Now.ToString("yyyyMMddHHmmss") + new Random().Next(0, 999));
                    dict1.Add("appCode", appCode);
                    dict1.Add("charset", "UTF-8");
                    dict1.Add("version", "1.0");
                    dict1.Add("signSn", signSn);
                    dict1.Add("deviceId", deviceId);
                    dict1.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    dict1.Add("algorithm", "SM3withSM2");

                    //业务数据
                    Dictionary<string, string> dict2 = new Dictionary<string, string>();
                    dict2.Add("ServiceType", "unified.trade.refundquery");
                    dict2.Add("MerchantNo", MerchantNo);
                    dict2.Add("Str", Guid.NewGuid().ToString("N"));
                    dict2.Add("OutRefundNo", order_id);
                    dict2.Add("OperNo", MerchantNo);
                    Dictionary<string, string> dictHead = new Dictionary<string, string>();
                    foreach (var item in dict1)
                    {
                        dictHead.Add(item.Key, item.Value);
                    }
                    foreach (var item in dict2)
                    {
                        dictHead.Add(item.Key, item.Value);
                    }

                    foreach (var item in dict)
                    {
                        dictHead.Add(item.Key, item.Value);
                    }
                    Dictionary<string, string> dict3 = new Dictionary<string, string>();
                    string ParamSrc = CQPaySign.getParamSrc(dictHead, out dict3);

                    dict1.Add("signature", CQPaySign.Getsignature(ParamSrc, sm2key, SM4_PRIVATE_KEY));

                    string payload = Newtonsoft.Json.JsonConvert.SerializeObject(dict3);

                    dict1.Add("payload", CQPaySign.Sign(payload, SM4_PRIVATE_KEY));

                    string reqHead = Newtonsoft.Json.JsonConvert.SerializeObject(dict1);
                    NoPay.Submit.Log("CQPay", order_id + "======退款查询请求报文：" + reqHead);
                    json = HttpHelper.HttpPost(url+ "/OP3136530102000100011800", reqHead);

                    NoPay.Submit.Log("CQPay", order_id + "======退款查询响应报文：" + json);
                    var _res = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(json);
                    if (string.IsNullOrWhiteSpace(_res?.payload))
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + _res?.message + "_"
                                           + _res?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        times = -1;

                    }
                    else
                    {
                        string _data = Sm4Sign.DecryptECB(new Sm4Sign(SM4_PRIVATE_KEY, Sm4CryptoEnum.DECRYPT, false, _res.payload));
                        NoPay.Submit.Log("CQPay", $"{order_id}======退款查询SM4解密报文：" + _data);
                        NORVADEX.Pay.EvroLin.CQPay.Model.refundInquireRelation _refundInquireRelation = Newtonsoft.Json.JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.CQPay.Model.refundInquireRelation>(_data);


                        // Any ResultCode other than "0" is final. Unlike Inquire, there is no
                        // pending state here.
                        if (_refundInquireRelation?.ResultCode == "0")
                        {
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

                            BODY = new XElement("RETURN_DATA");
                            doc.Root.Add(new XElement("BODY", BODY));
                            BODY.Add(new XElement("return_code", "SUCCESS"));
                            BODY.Add(new XElement("return_msg", ""));
                            BODY.Add(new XElement("order_id", order_id));
                            BODY.Add(new XElement("pay_detail", ""));
                            // pay_nd is filled from the gateway's RefundSourceId rather than from
                            // the caller.
                            BODY.Add(new XElement("pay_nd", _refundInquireRelation?.RefundSourceId));
                            BODY.Add(new XElement("money_type", "CNY"));
                            // When the gateway omits RefundAmt, the amount passed by the caller is
                            // reported instead.
                            BODY.Add(new XElement("money", (_refundInquireRelation?.RefundAmt == null ? money : _refundInquireRelation?.RefundAmt)));
                            BODY.Add(new XElement("pay_info", "重庆银行_退款查询"));
                            BODY.Add(new XElement("payment", GetPayType(_refundInquireRelation?.TranType)));
                            times = -1;
                        }
                        else
                        {
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款查询</TITLE><MESSAGE>查询失败:" + _refundInquireRelation?.message + "_" + _refundInquireRelation?.Code + ";"
                                          + _refundInquireRelation?.ErrMsg + "_" + _refundInquireRelation?.ErrorCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                            times = -1;
                        }

                    }
                }
            }
            catch (WebException e)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(doc.ToString());
            return xdoc;
        }

        /// <summary>
        /// Asks the gateway to reverse the payment identified by order_id, sent as TradeNo. Success
        /// fills the RETURN_DATA created at the start of the method. Any failure, network errors
        /// included, gives a failure document, because only the general catch is present.
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
            XElement BODY = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", BODY));
            string json = "";
            try
            {
                Dictionary<string, string> dict = BaseParms();

                Dictionary<string, string> dict1 = new Dictionary<string, string>();
                dict1.Add("channelSerialNo", "C" + DateTime.Now.ToString("yyyyMMddHHmmss") + new Random().Next(0, 999));
                dict1.Add("appCode", appCode);
                dict1.Add("charset", "UTF-8");
                dict1.Add("version", "1.0");
                dict1.Add("signSn", signSn);
                dict1.Add("deviceId", deviceId);
                dict1.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                dict1.Add("algorithm", "SM3withSM2");

                //业务数据
                Dictionary<string, string> dict2 = new Dictionary<string, string>();
                dict2.Add("ServiceType", "unified.micropay.reverse");
                dict2.Add("MerchantNo", MerchantNo);
                dict2.Add("Str", Guid.NewGuid().ToString("N"));
                dict2.Add("TradeNo", order_id);

                Dictionary<string, string> dictHead = new Dictionary<string, string>();
                foreach (var item in dict1)
                {
                    dictHead.Add(item.Key, item.Value);
                }
                foreach (var item in dict2)
                {
                    dictHead.Add(item.Key, item.Value);
                }
                foreach (var item in dict)
                {
                    dictHead.Add(item.Key, item.Value);
                }
                Dictionary<string, string> dict3 = new Dictionary<string, string>();
                string ParamSrc = CQPaySign.getParamSrc(dictHead, out dict3);

                dict1.Add("signature", CQPaySign.Getsignature(ParamSrc, sm2key, SM4_PRIVATE_KEY));

                string payload = Newtonsoft.Json.JsonConvert.SerializeObject(dict3);

                dict1.Add("payload", CQPaySign.Sign(payload, SM4_PRIVATE_KEY));

                string reqHead = Newtonsoft.Json.JsonConvert.SerializeObject(dict1);
                NoPay.Submit.Log("CQPay", $"{order_id}======撤销请求报文：" + reqHead);
                json = HttpHelper.HttpPost(url + "/OP3136530102000100011800", reqHead);

                NoPay.Submit.Log("CQPay", $"{order_id}======撤销应报文：" + json);
                var _res = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(json);
                if (string.IsNullOrWhiteSpace(_res?.payload))
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + _res?.message + "_"
                                           + _res?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                }
                else
                {
                    string _data = Sm4Sign.DecryptECB(new Sm4Sign(SM4_PRIVATE_KEY, Sm4CryptoEnum.DECRYPT, false, _res.payload));
                    NoPay.Submit.Log("CQPay", $"{order_id}======撤销应SM4解密报文：" + _data);
                    NORVADEX.Pay.EvroLin.CQPay.Model.cancelRelation _cancelRelation = Newtonsoft.Json.JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.CQPay.Model.cancelRelation>(_data);


                    // A null decrypted result fails this check and falls through to the failure
                    // document.
                    if (_cancelRelation?.ResultCode == "0")
                    {
                        // On this path doc was never replaced, so these elements go into the
                        // RETURN_DATA built at the top and attached to doc.
                        BODY.Add(new XElement("return_code", "SUCCESS"));
                        BODY.Add(new XElement("return_msg", ""));
                        BODY.Add(new XElement("order_id", order_id));
                        BODY.Add(new XElement("pay_nd", ""));
                        BODY.Add(new XElement("money_type", "CNY"));
                        BODY.Add(new XElement("pay_info", "重庆银行_撤销"));
                        BODY.Add(new XElement("payment", ""));
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销</TITLE><MESSAGE>撤销失败:" + _cancelRelation?.message + "_" + _cancelRelation?.Code + ";"
                                         + _cancelRelation?.ErrMsg + "；" + _cancelRelation?.ErrorCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                    }
                }
            }
            catch (Exception e)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + json) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(doc.ToString());
            return xdoc;
        }

        /// <summary>
        /// Maps the gateway's trade type code to a Chinese display label. Null or an unrecognised
        /// code gives the "other" label. isacronym then chooses the final form: with "0" and an
        /// unknown type, the result is the prefix followed by the "other" label.
        /// </summary>
        private string GetPayType(string payType)
        {
            string payFrom = "";
            switch (payType)
            {
                case "pay.weixin.micropay":
                    payFrom = "微信";
                    break;
                case "pay.alipay.micropay":
                    payFrom = "支付宝";
                    break;
                case "pay.unionpay.micropay":
                    payFrom = "云闪付";
                    break;
                case "pay.jdpay.micropay":
                    payFrom = "京东";
                    break;
                case "pay.qq.micropay":
                    payFrom = "QQ钱包";
                    break;
                case "pay.shiming.micropay":
                    payFrom = "会员卡";
                    break;
                case "pay.bestpay.micropay":
                    payFrom = "翼支付";
                    break;
                case "pay.decp.micropay":
                    payFrom = "数字人民币";
                    break;
                default:
                    payFrom = "其他";
                    break;
            }

            // "0" prefixes the label. This is also the constructor's default when the config sets
            // nothing.
            if (isacronym == "0")
            {
                return "重银"+payFrom;
            }
            else if (isacronym == "1")
            {
                return payFrom;
            }
            else if (isacronym == "2")
            {
                // "2" ignores the trade type and returns one fixed name for every payment.
                return "重庆银行";
            }
            else
                return isacronym;
        }

    }
}
