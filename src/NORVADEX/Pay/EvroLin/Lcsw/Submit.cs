/*
 * Drives a payment provider's JSON API for barcode and face payment, face-payment credentials,
 * query, refund and cancellation, and reports each request's outcome as a WU_ROOT XmlDocument. The
 * constructor reads an encrypted configuration into fields that the request methods share. Each
 * request method resolves a terminal id and key with GetConfig, fills a string dictionary, signs
 * it last, posts it with HttpHelper and parses the reply into LcswReturnModel. On success,
 * BODY/RETURN_DATA holds return_code SUCCESS, and on failure a HEAD-only error document replaces
 * it. Pay and FacePay confirm results by polling Inquire, which finds the paying device through a
 * DataCache entry keyed by order_id plus "pay".
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.WeixinPay;
using NORVADEX.Pay.EvroLin.Lcsw.Model;
using System.Net.Http;
using Common;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.Lcsw
{
    /// <summary>
    /// 扫呗支付类
    /// </summary>
    public class Submit
    {
        #region 结构属性和字段
        /// <summary>
        /// Sent as merchant_no in every request. It is distinct from the out parameter of the same
        /// name in GetConfig, which receives a terminal id.
        /// </summary>
        private string merchantno { get; set; }//商户号
        /// <summary>
        /// Base address. Each request posts to url followed directly by one endpoint path, so a
        /// trailing slash in url produces a doubled slash.
        /// </summary>
        private string url { get; set; }//环境接口地址
        /// <summary>
        /// Default pay_ver for requests. GetPayVar overrides it per method from payVars, while
        /// WxFaceInfo sends its own fixed value instead.
        /// </summary>
        private string pay_ver { get; set; }//版本号
        private List<SubIDKey> subids { get; set; }//子商户秘钥
        /// <summary>
        /// Terminal entries that GetConfig searches. oran is compared with the organisation or the
        /// device depending on type, and in organisation mode the first entry doubles as the
        /// default.
        /// </summary>
        private List<ConfigKey> configkey { get; set; }//配置信息
        /// <summary>
        /// Sent as goods_tag by Pay only when item upload is switched on and the tag is not blank.
        /// </summary>
        private string goodstag { get; set; }//优惠标签
        /// <summary>
        /// Public and settable after construction. "0" selects lookup by organisation, and
        /// Inquire's device fallback applies only to "1".
        /// </summary>
        public string type { get; set; }//类型
        /// <summary>
        /// One endpoint path per operation: barcodepay for Pay, facepay for FacePay, faceinfo for
        /// WxFaceInfo, query for Inquire, plus refund and cancel.
        /// </summary>
        private string barcodepay = "/pay/110/barcodepay";//支付接口
        private string query = "/pay/110/query";
        private string refund = "/pay/110/refund";
        private string cancel = "/pay/110/cancel";
        private string faceinfo = "/pay/110/faceinfo";
        private string facepay = "/pay/110/facepay";
        private string getopenid = "/pay/110/authcodetoopenid";
        /// <summary>
        /// Only the exact trimmed value "1" turns item upload on for every order.
        /// PayRecordHelp.IsUpGoods can also turn it on for a single order.
        /// </summary>
        private string _isupload { get; set; }//是否上传单品
        /// <summary>
        /// Setting this after construction does not change the endpoint paths, because the
        /// constructor builds them once.
        /// </summary>
        public string urlPath { get; set; }//请求地址路径
        /// <summary>
        /// GetPayVar looks entries up by the names "pay", "Inquire", "Refund" and "Cancel". FacePay
        /// and WxFaceInfo do not consult this list.
        /// </summary>
        public List<PayVarModel> payVars { get; set; }//指定方法的接口版本号
        #endregion

        /// <summary>
        /// Loads the per-store terminal configuration from an encrypted file whose key is this
        /// machine's MAC address, so a file copied to another machine will not load. Any failure
        /// here, including malformed JSON in configkey, subidkey or payvars, surfaces only as a
        /// generic "加载配置出错" exception, and the original exception is dropped.
        /// </summary>
        public Submit(string filename, string rec_orgn)
        {
            XElement elements = null;
            try
            {
                // The child elements of the decrypted root are read by name below. A missing child
                // leaves its field null or gives it the default shown on that line.
                elements = Utils.FileEncrypt.DecryptFile(filename,
                    Common.GetSystemInfo.GetMacAddress());
                // When decryption yields null, every field keeps its default: the endpoint paths
                // stay at their "/pay/110/..." initial values, while merchantno, url, configkey
                // and type stay null.
                if (elements != null)
                {
                    // The ?. operator leaves merchantno null when the element is absent. A null
                    // value then goes out as merchant_no and is signed as an empty value.
                    merchantno = elements.Element("merchantno")?.Value.Trim();
                    // configkey holds a JSON array of objects with oran, terminal and key. Without
                    // it the list stays null, and GetConfig, which every request method calls,
                    // then throws inside that method's try block.
                    configkey = elements.Element("configkey") == null ? null : JsonConvert.DeserializeObject<List<ConfigKey>>(elements.Element("configkey").Value.Trim());
                    url = (elements.Element("url"))?.Value.Trim();
                    goodstag = elements.Element("goodstag")?.Value.Trim();
                    // The interface version defaults to "110" when the payver element is absent.
                    // It also serves as the default URL path segment and as the fallback in
                    // GetPayVar.
                    pay_ver = elements.Element("payver") == null ? "110" : elements.Element("payver").Value.Trim();//默认110
                    subids = elements.Element("subidkey") == null ? null : JsonConvert.DeserializeObject<List<SubIDKey>>(elements.Element("subidkey").Value.Trim());
                    // A missing or empty type element means "0", so terminals are looked up by
                    // organisation. Any other value switches GetConfig to lookup by cash-register
                    // device.
                    type = elements.Element("type") == null || elements.Element("type").Value == "" ? "0" : elements.Element("type").Value.Trim();
                    // The value is trimmed. Only "1" enables item upload for every order, and
                    // anything else, including "true", leaves it off unless the pay record asks
                    // for it.
                    _isupload = elements.Element("isupload") != null ? elements.Element("isupload").Value.Trim() : "0";
                    // The URL path segment can differ from pay_ver. For example, payver "110" with
                    // urlpath "200" gives "/pay/200/barcodepay" while requests still send pay_ver
                    // "110".
                    urlPath = elements.Element("urlpath") == null ? pay_ver : elements.Element("urlpath").Value.Trim();
                    // payvars is a JSON array of func/payVar pairs. For example,
                    // [{"func":"Refund","payVar":"100"}] makes refunds send pay_ver 100 while the
                    // other methods keep pay_ver.
                    payVars = elements.Element("payvars") == null ? null : JsonConvert.DeserializeObject<List<PayVarModel>>(elements.Element("payvars").Value.Trim());
                    // Every endpoint path is rebuilt from urlPath, so the hard-coded
                    // "/pay/110/..." initialisers only apply when the configuration file could not
                    // be read.
                    barcodepay = "/pay/" + urlPath + "/barcodepay";
                    query = "/pay/" + urlPath + "/query";
                    refund = "/pay/" + urlPath + "/refund";
                    cancel = "/pay/" + urlPath + "/cancel";
                    faceinfo = "/pay/" + urlPath + "/faceinfo";
                    facepay = "/pay/" + urlPath + "/facepay";
                    getopenid = "/pay/" + urlPath + "/authcodetoopenid";
                }
            }
            catch (Exception e)
            {
                throw new Exception("加载配置出错");
            }
        }

        /// <summary>
        /// Face payment. auth_code here is not a scanned code but a JSON object that is
        /// deserialized into PayAuthCode, and it carries the face code, out_trade_no and open_id.
        /// Only auth_type "8901"/"001"/"009" and "8902"/"002" get past the channel check.
        /// </summary>
        public XmlDocument FacePay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code,
        string rec_organ, string rec_device, string rec_man, string goods_info, string auth_type, ref PayRecord.PayRecord pr)
        {
            #region 定义基础xmlDom对象
            // The starting document has the success shape, with an empty HEAD and
            // BODY/RETURN_DATA. It is filled only when a payment is confirmed, and each failure
            // branch replaces doc entirely.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body_data = new XElement("RETURN_DATA");
            // doc2 is the XmlDocument form handed to callers. It is produced by reparsing doc's
            // text at each return point.
            XmlDocument doc2 = new XmlDocument();
            doc.Root.Add(new XElement("BODY", body_data));
            #endregion
            // result is declared outside try so that the catch can include whatever response text
            // arrived before the failure.
            string result = string.Empty;

            try
            {
                string type = string.Empty;
                // One local timestamp with 14 digits, year to second, serves both as terminal_time
                // and as the paytime argument to Inquire.
                string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                // Maps the checkout's channel code, or the 3-digit pay type of the account that
                // FaceInfo passes, to the provider's pay_type: "8901"/"001"/"009" (WxSmall)
                // becomes "010" and "8902"/"002" becomes "020". Any other value returns an error
                // document at once, before any configuration lookup or remote call.
                switch (auth_type)
                {
                    //微信
                    case "8901":
                    case "001":
                    case "009":
                        type = "010";
                        break;
                    //支付宝
                    case "8902":
                    case "002":
                        type = "020"; break;
                    default:
                        {
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付错误</TITLE><MESSAGE>未知支付渠道: " + auth_type + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString());
                            doc2.LoadXml(doc.ToString());
                            return doc2;
                        }
                }

                // auth_code must be JSON whose property names match PayAuthCode, including the
                // spelling out_trand_no. Malformed JSON throws into the catch. The literal null
                // gives a null faceInfo, which then throws in the catch's try block when its
                // fields are read.
                PayAuthCode faceInfo = JsonConvert.DeserializeObject<PayAuthCode>(auth_code);

                string terminalId = string.Empty;
                string key = string.Empty;
                // Resolves the terminal id and signing key for this organisation or device. It
                // throws when no matching device entry exists, and that exception ends up in the
                // catch block below as an internal-error document.
                GetConfig(rec_organ, rec_device, out terminalId, out key);
                // Written before the request, under the same key that Pay uses. Inquire's polling
                // for this order therefore resolves the same device and key.
                DataCache.SetCache(order_id + "pay", rec_device);
                //装载请求数据
                Dictionary<string, string> dic_pay = new Dictionary<string, string>()
                {
                    {"pay_ver",pay_ver},
                    {"pay_type",type},
                    {"service_id","016"},
                    {"merchant_no",merchantno},//商户号
                    {"terminal_trace",order_id},//终端跟踪号
                    {"terminal_time",time},//终端交易时间
                    {"terminal_id",terminalId},//终端设备号
                    {"auth_no",faceInfo.face_code},//授权码
                    {"out_trade_no",faceInfo.out_trand_no},//外部订单号
                    {"open_id",faceInfo.open_id},//支付平台（微信、支付宝）用户标识
                    {"total_fee",money.ToString()},//订单金额
                    {"terminal_ip", IPHelper.getIPAddrPubic()},
                };
                // The signature is computed over every entry already in the dictionary, so
                // key_sign has to be added last. Any field added after this line would not be
                // covered by the signature.
                dic_pay.Add("key_sign", SignHelper.Md5Encryption(dic_pay, key));
                // The logged request includes key_sign and every signed field.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "收银支付请求：" + JsonConvert.SerializeObject(dic_pay));
                // On a timeout or an HTTP error status this call throws, so the catch sees an
                // empty result.
                result = Lcsw.Model.HttpHelper.HttpPost(url + facepay, dic_pay);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "收银支付响应：" + result);
                // An empty body or the literal "null" deserializes to null, and reading
                // return_code then throws into the catch.
                LcswReturnModel rModel = JsonConvert.DeserializeObject<LcswReturnModel>(result);
                // return_code only says whether the request was accepted, and result_code carries
                // the payment outcome. Both must be "01" before the payment is confirmed with a
                // status query.
                if (rModel.return_code == "01")
                {
                    switch (rModel.result_code)
                    {
                        //支付成功
                        case "01":
                            //异常状态
                        case "03":
                            {
                                // Success ("01") and unknown state ("03") are both confirmed by
                                // polling the query interface up to 45 times. If the query does
                                // not report SUCCESS, its error document is returned unchanged.
                                XmlDocument doc3 = Inquire(order_id, rec_organ, 45, time);
                                #region 查询接口调用成功
                                XmlNode code = doc3.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_code");
                                // A missing return_code node counts as unconfirmed. This is the
                                // case in Inquire's error documents, whose BODY is empty.
                                if (code != null && code.InnerText == "SUCCESS")
                                {
                                    body_data.Add(new XElement("return_code", "SUCCESS"));
                                    body_data.Add(new XElement("MESSAGE", ""));
                                    // These values come from the face-pay reply, not from the
                                    // query reply. order_id is its terminal_trace and pay_nd is
                                    // its out_trade_no.
                                    body_data.Add(new XElement("order_id", rModel.terminal_trace));
                                    body_data.Add(new XElement("pay_nd", rModel.out_trade_no));
                                    body_data.Add(new XElement("money_type", "CNY"));
                                    body_data.Add(new XElement("money", rModel.total_fee));
                                    body_data.Add(new XElement("pay_info", "扫呗_支付"));
                                    //交易状态设置支付方式             
                                    body_data.Add(new XElement("payment", GetPayType(rModel.pay_type)));
                                }
                                #endregion
                                else
                                {
                                    // The query's own document goes back unchanged, so callers see
                                    // its 查询失败 or 查询内部错误 title rather than a payment error.
                                    return doc3;
                                }
                                break;
                            }
                        //支付失败
                        case "02":
                            {
                                // Result 02 is a definite failure. No query is made, and the
                                // provider's return_msg is shown.
                                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                                break;
                            }
                        default:
                            {
                                // Any result_code other than 01, 02 and 03 ends here, with the
                                // code itself in the message.
                                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付返回未知状态 :" + rModel.result_code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                                break;
                            }

                    }
                }
                else
                {
                    // A return_code other than 01 means the request was not accepted, and
                    // result_code is not examined.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>自助收银支付失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                }
            }
            catch (Exception E)
            {
                // Every failure, including network and JSON errors, is turned into a result
                // document rather than an exception. The raw response text is appended to the
                // message so the caller can see what the provider sent.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(E.Message + E.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString());
            }

            // Every path ends here except the channel-code rejection and an unconfirmed query,
            // both of which return their own documents.
            doc2.LoadXml(doc.ToString());
            return doc2;
        }

        /// <summary>
        /// Obtains the SDK credential (authinfo) that the face-payment device needs before a face
        /// payment can start. auth_code is passed through as rawdata without parsing.
        /// </summary>
        public XmlDocument WxFaceInfo(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code,
         string rec_organ, string rec_device, string rec_man, string goods_info, string auth_type)
        {
            #region 定义基础xmlDom对象
            // This uses the same success-shaped starting document as FacePay, and only a reply
            // with return_code and result_code both 01 fills it.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body_data = new XElement("RETURN_DATA");
            XmlDocument doc2 = new XmlDocument();
            doc.Root.Add(new XElement("BODY", body_data));
            #endregion
            string result = "";
            try
            {
                string type = string.Empty;
                // Only the 4-digit codes 8901 and 8902 are accepted here. The 3-digit codes that
                // FacePay maps are rejected with the unknown-channel error.
                switch (auth_type)
                {
                    //微信
                    case "8901":
                        type = "010";
                        break;
                    //支付宝
                    case "8902":
                        type = "020"; break;
                    default:
                        {
                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付错误</TITLE><MESSAGE>未知支付渠道: " + auth_type + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString());
                            doc2.LoadXml(doc.ToString());
                            return doc2;
                        }
                }

                string terminalId = string.Empty;
                string key = string.Empty;
                // No DataCache entry is written here, so a later Inquire does not learn this
                // device from this call.
                GetConfig(rec_organ, rec_device, out terminalId, out key);
                string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                // Each credential request gets its own fresh trace number, because it is not tied
                // to the checkout order id.
                string trace_no = Guid.NewGuid().ToString("N");
                //装载请求数据
                Dictionary<string, string> dic_pay = new Dictionary<string, string>()
                {
                    {"pay_ver","120"},
                    {"pay_type",type},
                    {"merchant_no",merchantno},//商户号
                    {"terminal_no",terminalId},//终端设备号
                    {"rawdata",auth_code},//原始授权码信息
                    { "trace_no" , trace_no},//交易凭证号
                    {"terminal_time",time},//终端交易时间
                    {"terminal_ip", IPHelper.getIPAddrPubic()},
                };
                // The request sends pay_ver 120 whatever payver or payvars say, and rawdata is
                // auth_code exactly as received. key_sign is added last and covers both.
                dic_pay.Add("key_sign", SignHelper.Md5Encryption(dic_pay, key));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "SDK调用凭证请求：" + JsonConvert.SerializeObject(dic_pay));
                // Posts to the faceinfo path, which follows urlPath like the other endpoints.
                result = Lcsw.Model.HttpHelper.HttpPost(url + faceinfo, dic_pay);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "SDK调用凭证响应：" + result);
                LcswReturnModel rModel = JsonConvert.DeserializeObject<LcswReturnModel>(result);
                if (rModel.return_code == "01")
                {
                    // Only result_code 01 succeeds. A 03 is not polled here and is reported as a
                    // failure.
                    if (rModel.result_code == "01")
                    {
                        body_data.Add(new XElement("return_code", "SUCCESS"));
                        body_data.Add(new XElement("MESSAGE", ""));
                        // terminal_trace and out_trade_no are copied when the reply carries them.
                        // A null value yields an empty element rather than an error.
                        body_data.Add(new XElement("order_id", rModel.terminal_trace));
                        body_data.Add(new XElement("pay_nd", rModel.out_trade_no));
                        body_data.Add(new XElement("money_type", "CNY"));
                        //sdk凭证
                        body_data.Add(new XElement("authinfo", rModel.authinfo));
                        body_data.Add(new XElement("pay_info", "扫呗_支付"));
                        // sub_mchid_info is passed back to the caller together with authinfo.
                        body_data.Add(new XElement("sub_mchid_info", rModel.sub_mchid_info));
                        //交易状态设置支付方式             
                        body_data.Add(new XElement("payment", GetPayType(rModel.pay_type)));
                    }
                    else
                    {
                        // Both failure branches produce the same 获取SDK凭证失败 text, so the message
                        // alone does not tell a rejected request from a failed result.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>获取SDK凭证失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                    }
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>获取SDK凭证失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                }

            }
            catch (Exception E)
            {

                // Exceptions, including an unknown device reported by GetConfig, become a 支付内部错误
                // document that holds the escaped messages and any response text.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(E.Message + E.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString());
            }

            doc2.LoadXml(doc.ToString());
            return doc2;
        }

        /// <summary>
        /// 获取终端配置信息
        /// </summary>
        /// <param name="rec_organ"></param>
        public void GetConfig(string rec_organ, string rec_device, out string merchantno, out string key)
        {
            // The out parameter merchantno shadows the field of the same name and receives
            // config.terminal. Callers pass their terminalId variable into it.
            if (type == "0")//按机构号取
            {
                // When several entries share an oran, the first one in the configured order wins.
                ConfigKey config = configkey.Where(x => x.oran == rec_organ).FirstOrDefault();
                // An unknown organisation falls back to the first configkey entry for both
                // terminal and key. For example, with entries for organisations A and B,
                // organisation C signs with A's terminal and key. An empty list makes
                // FirstOrDefault return null, and the fallback then throws.
                if (config != null)
                {
                    merchantno = config.terminal;
                    key = config.key;
                }
                else
                {
                    //取默认值
                    merchantno = configkey.FirstOrDefault().terminal;
                    key = configkey.FirstOrDefault().key;
                }
            }
            else
            {
                // Any type other than "0" lands here. oran then holds cash-register device
                // numbers, and they are matched against rec_device.
                ConfigKey config = configkey.Where(x => x.oran == rec_device).FirstOrDefault();
                if (config == null)
                {
                    // This mode has no default, so an unknown or null device fails the operation.
                    // The caller's catch turns the exception into an internal-error document.
                    throw new Exception(rec_device + "未找到当前收银机号配置,请检查!");
                }
                merchantno = config.terminal;
                key = config.key;
            }
        }

        /// <summary>
        /// 获取 funcName 的订单接口  版本号
        /// </summary>
        /// <param name="funcName"></param>
        /// <returns></returns>
        private string GetPayVar(string funcName)
        {
            // With no payvars configured, every method falls back to pay_ver.
            if (payVars != null && payVars.Count > 0)
            {
                // Matching ignores case, so func "INQUIRE" applies to Inquire. The first match
                // wins, and an entry whose func is null throws here.
                var payvar = payVars.FirstOrDefault(c => c.func.ToUpper() == funcName.ToUpper());
                if (payvar != null)
                {
                    return payvar.payVar;
                }
            }
            return pay_ver;
        }

        /// <summary>
        /// 条码支付
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="discountableMoney"></param>
        /// <param name="auth_code"></param>
        /// <returns></returns>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code,
         string rec_organ, string rec_device, string rec_man, string goods_info, string auth_type, ref PayRecord.PayRecord pr)
        {
            // Channels 8901, 8902 and 009 carry face-payment JSON in auth_code and are handed to
            // FacePay. Channels 001 and 002, which FacePay would also accept, stay on this barcode
            // path.
            if (auth_type == "8901" || auth_type == "8902" || auth_type == "009")
            {
                return FacePay(order_id, subject, money, discountableMoney, auth_code,
                rec_organ, rec_device, rec_man, goods_info, auth_type, ref pr);
            }

            #region 定义基础xmlDom对象
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body_data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body_data));
            #endregion
            string result = "";
            try
            {
                string terminalId = string.Empty;
                string key = string.Empty;
                // A failed lookup throws before any cache entry is written or any request is sent.
                GetConfig(rec_organ, rec_device, out terminalId, out key);
                // Records which device started this order so that a later Inquire for the same
                // order_id can resolve the same terminal and key. This is stored before the remote
                // call, so it is also present when the payment fails.
                DataCache.SetCache(order_id + "pay", rec_device);
                string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                // pay_type is sent as 000 and service_id 010 marks barcode payment. The wallet
                // actually used comes back in the reply's pay_type, which GetPayType turns into a
                // name.
                Dictionary<string, string> dic_pay = new Dictionary<string, string>()
                {
                    {"pay_ver",GetPayVar("pay")},
                    {"pay_type","000"},
                    {"service_id","010"},//扫码支付
                    {"merchant_no",merchantno},//商户号
                    {"terminal_id",terminalId},//终端设备号
                    {"terminal_trace",order_id},//终端跟踪号
                    {"terminal_time",time},//终端交易时间
                    {"auth_no",auth_code},//授权码
                    {"order_body",subject},//交易描述
                    {"total_fee",money.ToString()},//订单金额
                };
                //单品上传
                List<PostGoods> gpGoods = new List<PostGoods>();
                // At run time pr must be a PayRecordHelp, or this cast throws into the catch. The
                // Isup call that follows fills gpGoods through ref.
                string actGoods = ((PayRecord.PayRecordHelp)pr).ActGoods;
                //单品上传
                new Common.GoodSHelper().Isup(goods_info, actGoods, ref gpGoods);
                // Item details are sent only when the pay record or the configuration asks for
                // upload, and only when goods_info is not blank. goods_tag depends on the same
                // switch, but not on goods_info.
                if (((PayRecord.PayRecordHelp)pr).IsUpGoods || _isupload == "1")
                {
                    if (!string.IsNullOrWhiteSpace(goods_info))//单品优惠
                    {
                        var goodinfos = new List<GoodsInfo>();
                        // gpGoods is passed by ref, so Isup can leave it null. In that case an
                        // empty array is sent as goods_detail.
                        if (gpGoods != null)
                        {
                            // Each price is multiplied by 100 and rounded by Convert.ToInt32, so a
                            // price of 12.34 gives 1234.
                            gpGoods.ToList().ForEach(x =>
                                goodinfos.Add(new GoodsInfo
                                {
                                    goods_id = x.goods_id,
                                    goods_name = x.goods_name,
                                    quantity = Convert.ToInt32(x.quantity * 10000 / 10000),
                                    price = Convert.ToInt32(x.price * 100)
                                })
                            );
                        }

                        NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "单品优惠：" + JsonConvert.SerializeObject(goodinfos));
                        // goods_detail is itself a JSON string, so it appears as a string value
                        // inside the request body, and the signature covers that text.
                        dic_pay.Add("goods_detail", JsonConvert.SerializeObject(goodinfos));
                    }
                    if (!string.IsNullOrWhiteSpace(goodstag))
                    {
                        dic_pay.Add("goods_tag", goodstag);//微信优惠标记
                    }
                }
                // terminal_ip is added here, after the optional goods fields and before signing,
                // so that it is covered by key_sign.
                dic_pay.Add("terminal_ip", IPHelper.getIPAddrPubic());
                dic_pay.Add("key_sign", SignHelper.Md5Encryption(dic_pay, key));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "支付请求：" + JsonConvert.SerializeObject(dic_pay));
                // Posts to the barcodepay path. HTTP errors and timeouts throw into the catch
                // while result is still empty.
                result = Lcsw.Model.HttpHelper.HttpPost(url + barcodepay, dic_pay);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "支付响应：" + result);
                // An empty body deserializes to null, and the cache write below then throws into
                // the catch.
                LcswReturnModel rModel = JsonConvert.DeserializeObject<LcswReturnModel>(result);
                // The provider's order number is cached under "lcsw_" plus order_id as soon as a
                // response is parsed, whatever the return code.
                DataCache.SetCache("lcsw_" + order_id, rModel.out_trade_no);
                if (rModel.return_code == "01")
                {
                    switch (rModel.result_code)
                    {
                        //支付成功
                        case "01":
                        //异常状态
                        case "03":
                            {
                                // Up to 45 status queries confirm the payment, with a 1 to 2
                                // second wait between them. This call can therefore block the
                                // checkout for about a minute and a half.
                                XmlDocument doc3 = Inquire(order_id, rec_organ, 45, time);
                                #region 查询接口调用成功
                                XmlNode code = doc3.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_code");
                                if (code != null && code.InnerText == "SUCCESS")
                                {
                                    body_data.Add(new XElement("return_code", "SUCCESS"));
                                    body_data.Add(new XElement("MESSAGE", ""));
                                    // order_id and pay_nd are taken from the payment reply, not
                                    // from the query reply.
                                    body_data.Add(new XElement("order_id", rModel.terminal_trace));
                                    body_data.Add(new XElement("pay_nd", rModel.out_trade_no));
                                    body_data.Add(new XElement("money_type", "CNY"));
                                    body_data.Add(new XElement("money", rModel.total_fee));
                                    body_data.Add(new XElement("pay_info", "扫呗_支付"));
                                    //交易状态设置支付方式             
                                    body_data.Add(new XElement("payment", GetPayType(rModel.pay_type)));
                                }
                                #endregion
                                else
                                {
                                    // An unconfirmed query returns its own document unchanged. For
                                    // example, after all attempts the caller receives 查询失败:
                                    // 查询订单超过次数.
                                    return doc3;
                                }
                                break;
                            }
                        //支付失败
                        case "02":
                            {
                                // Result 02 is a definite failure and is not queried further.
                                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                                break;
                            }
                        // "99" is reported the same way as an ordinary payment failure.
                        case "99":
                            {
                                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                                break;
                            }

                        default:
                            {
                                // Result codes other than 01, 02, 03 and 99 report the code
                                // itself.
                                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付返回未知状态 :" + rModel.result_code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                                break;
                            }

                    }
                }
                else
                {
                    // A return_code other than 01 means the order was not placed, so result_code
                    // is ignored.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>下单失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                }
            }
            catch (Exception E)
            {
                // As in Inquire, the log receives the serialized exception rather than the error
                // document.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(E.Message + E.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", JsonConvert.SerializeObject(E));
            }
            // The XmlDocument is built once, from doc's final text, at this exit. The FacePay
            // hand-off and an unconfirmed query return before this point.
            XmlDocument doc2 = new XmlDocument();
            doc2.LoadXml(doc.ToString());
            return doc2;
        }

        /// <summary>
        /// 查询接口
        /// </summary>
        /// <param name="order_id"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string rec_organ, int lunxun = 1, string paytime = "")
        {
            // lunxun is the number of query attempts left. Each retry is a new recursive call that
            // rebuilds and re-signs the request. With the default of 1, a pending state fails at
            // once without waiting.
            XmlDocument xml = new XmlDocument();
            #region 定义基础xmlDom对象
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body_data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body_data));
            #endregion
            string result = "";
            try
            {
                string terminalId = string.Empty;
                string key = string.Empty;
                // Uses the device cached by Pay for this order. When nothing is cached and lookup
                // is by device, the first configkey entry's oran stands in as the device.
                string rec_device = DataCache.GetCache(order_id + "pay")?.ToString();
                // For type "0" the device is not needed. For types other than "0" and "1", a
                // missing cache entry leaves rec_device null, and GetConfig looks for that null
                // among the configured devices.
                if (string.IsNullOrEmpty(rec_device) && type == "1")
                {
                    rec_device = configkey.FirstOrDefault().oran;
                }
                GetConfig(rec_organ, rec_device, out terminalId, out key);
                // The query has its own new trace number. The order being asked about is
                // identified by pay_trace, which is set to order_id.
                string terminal_trace = System.Guid.NewGuid().ToString("N");
                string terminal_time = DateTime.Now.ToString("yyyyMMddHHmmss");
                 // service_id 020 marks a query. The order is named by pay_trace, pay_time carries
                 // the fixed text pay_trace_unique, and out_trade_no is sent empty, all signed as
                 // sent.
                 Dictionary<string, string> dic_pay = new Dictionary<string, string>()
                    {
                    {"pay_ver",GetPayVar("Inquire")},
                    {"pay_type","000"},
                    {"service_id","020"},//查询
                    {"merchant_no",merchantno},//商户号
                    {"terminal_id",terminalId},//终端设备号
                    {"terminal_trace",terminal_trace},//终端流水号
                    {"terminal_time",terminal_time},//发送时间
                    {"pay_trace",order_id},//支付跟踪号
                    {"pay_time","pay_trace_unique"},//支付交易时间
                    {"out_trade_no" ,""},//外部订单号
                   };
                dic_pay.Add("key_sign", SignHelper.Md5Encryption(dic_pay, key));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "查询请求：" + JsonConvert.SerializeObject(dic_pay));
                // Posts to the query path. A timeout here throws into the catch, and polling stops
                // at that level without a retry.
                result = Lcsw.Model.HttpHelper.HttpPost(url + query, dic_pay);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "查询响应：" + result);
                LcswReturnModel rModel = JsonConvert.DeserializeObject<LcswReturnModel>(result);


                if (rModel.return_code == "01")
                {
                    switch (rModel.result_code)
                    {
                        case "01": //01需要进一步根据trade_state字段判断交易状态
                            {
                                // With result_code "01", trade_state decides the outcome. It is
                                // compared in upper case, and a null trade_state throws and is
                                // reported as an internal query error.
                                switch (rModel.trade_state.ToUpper())
                                {
                                    case "SUCCESS": //支付成功
                                        // SUCCESS is the exact value that Pay and FacePay look for
                                        // at /WU_ROOT/BODY/RETURN_DATA/return_code.
                                        body_data.Add(new XElement("return_code", "SUCCESS"));
                                        body_data.Add(new XElement("MESSAGE", "支付成功"));
                                        body_data.Add(new XElement("payment", GetPayType(rModel.pay_type)));
                                        body_data.Add(new XElement("pay_nd", rModel.out_trade_no));
                                        body_data.Add(new XElement("pay_info", "扫呗_支付"));
                                        break;
                                    case "USERPAYING": //用户支付中
                                    case "NOTPAY":   //未支付，需要继续查询
                                        {
                                            // USERPAYING and NOTPAY wait 2 seconds and query again
                                            // until the attempts run out. For example, lunxun 45
                                            // allows up to 44 waits, about 88 seconds.
                                            lunxun--;
                                            // For example, lunxun 1 becomes 0 here and the query
                                            // fails at once, while 45 leaves 44 more attempts.
                                            if (lunxun == 0)
                                            {
                                                #region 超过查询次数
                                                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败: 查询订单超过次数,请重新查询确认订单状态</MESSAGE></HEAD><BODY/></WU_ROOT>");
                                                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                                                #endregion
                                            }
                                            else
                                            {
                                                #region
                                                System.Threading.Thread.Sleep(2000);
                                                // Retries leave out paytime and return the deeper
                                                // call's document directly, so only the last query's
                                                // outcome reaches the caller.
                                                return Inquire(order_id, rec_organ, lunxun);
                                                #endregion
                                            }
                                            break;
                                        }

                                    default:
                                        {
                                            string tradeMSg = string.Empty;
                                            // Terminal states such as REFUND, CLOSED, REVOKED,
                                            // NOPAY and PAYERROR each get a readable message, and
                                            // all of them end the polling as a failure.
                                            switch (rModel.trade_state.ToUpper())
                                            {
                                                case "REFUND": //转入退款
                                                    tradeMSg = "转入退款";
                                                    break;
                                                case "CLOSED": //已关闭【关闭订单】
                                                    tradeMSg = "已关闭";
                                                    break;
                                                case "REVOKED": //已撤销【终端撤销返回】
                                                    tradeMSg = "已撤销";
                                                    break;
                                                case "NOPAY": //未支付支付超时
                                                    tradeMSg = "未支付支付超时";
                                                    break;
                                                case "PAYERROR": //支付失败
                                                    tradeMSg = "支付失败";
                                                    break;
                                                default:
                                                    tradeMSg = "未知";
                                                    break;
                                            }
                                            #region
                                            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败 :" + tradeMSg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                                            WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                                            #endregion

                                            break;
                                        }
                                }

                                break;
                            }
                        //支付结果未知 查询次数
                        default:
                            {
                                // A result_code other than "01" is retried only when it is "03" or
                                // trade_state is NOTPAY, with a 1-second wait. Any other
                                // result_code fails immediately with the provider's message.
                                if (rModel.result_code == "03" || rModel.trade_state == "NOTPAY")
                                {
                                    //查询次数
                                    lunxun--;
                                    // This branch and the USERPAYING/NOTPAY branch draw from the
                                    // same lunxun count, so a mix of 03 results and pending states
                                    // shares one attempt budget.
                                    if (lunxun == 0)
                                    {
                                        #region 超过查询次数
                                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败: 查询订单超过次数,请重新查询确认订单状态</MESSAGE></HEAD><BODY/></WU_ROOT>");
                                        WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                                        #endregion
                                    }
                                    else
                                    {
                                        #region
                                        // Waits 1 second here, half the pause used for USERPAYING
                                        // and NOTPAY.
                                        System.Threading.Thread.Sleep(1000);
                                        return Inquire(order_id, rec_organ, lunxun);
                                        #endregion
                                    }
                                }
                                else
                                {
                                    // return_code 01 with another result_code, such as 02, fails
                                    // without a retry and shows return_msg.
                                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                                }
                                break;
                            }
                    }
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                }
            }
            catch (Exception E)
            {
                // Exceptions, including one from a null trade_state, become 查询内部错误. In a recursive
                // retry, this document is returned up through every level.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(E.Message + E.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", JsonConvert.SerializeObject(E));
            }
            xml.LoadXml(doc.ToString());
            return xml;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type,
            string rec_organ, string rec_device, string rec_man, string reason)
        {
            #region 定义基础xmlDom对象
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body_data = new XElement("RETURN_DATA");
            XmlDocument doc2 = new XmlDocument();
            doc.Root.Add(new XElement("BODY", body_data));
            #endregion
            string result = "";
            try
            {
                string terminalId = string.Empty;
                string key = string.Empty;
                // Unlike Inquire, Refund does not read the device cached by Pay. rec_device must
                // be supplied when lookup is by device.
                GetConfig(rec_organ, rec_device, out terminalId, out key);

                // Each refund request gets a new terminal_trace, so resending the same refund
                // produces a different trace. The payment is named only by pay_trace.
                string terminal_trace = System.Guid.NewGuid().ToString("N");
                string terminal_time = DateTime.Now.ToString("yyyyMMddHHmmss");
                // service_id 030 marks a refund. refund_fee is the int's plain text, so 150
                // becomes "150".
                Dictionary<string, string> dic_pay = new Dictionary<string, string>()
                {
                     {"pay_ver",GetPayVar("Refund")},
                    {"pay_type","000"},
                    {"service_id","030"},//退款
                    {"merchant_no",merchantno},//商户号
                    {"terminal_id",terminalId},//终端设备号
                    {"terminal_trace",terminal_trace},//终端流水号
                    {"terminal_time",terminal_time},//发送时间
                    {"pay_trace",order_id},//支付跟踪号
                    {"pay_time","pay_trace_unique"},//支付交易时间
                    {"refund_fee",refund_fee.ToString()},//退款金额
                    {"out_trade_no" ,""}//外部订单号
                    };
                // key_sign is added last so that the signature covers every field above it.
                dic_pay.Add("key_sign", SignHelper.Md5Encryption(dic_pay, key));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "退款请求：" + JsonConvert.SerializeObject(dic_pay));
                // Posts to the refund path. HTTP errors and timeouts end in the catch.
                result = Lcsw.Model.HttpHelper.HttpPost(url + refund, dic_pay);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "退款响应：" + result);
                LcswReturnModel rModel = JsonConvert.DeserializeObject<LcswReturnModel>(result);


                if (rModel.return_code == "01")
                {
                    // Only result_code 01 counts as refunded. A 03 is reported as a failure and is
                    // not queried.
                    if (rModel.result_code == "01")
                    {
                        body_data.Add(new XElement("return_code", "SUCCESS"));
                        body_data.Add(new XElement("MESSAGE", "退款成功"));
                        body_data.Add(new XElement("payment", GetPayType(rModel.pay_type)));
                        body_data.Add(new XElement("pay_nd", rModel.out_trade_no));
                        // refundno carries the provider's out_refund_no from the reply.
                        body_data.Add(new XElement("refundno", rModel.out_refund_no));//退款号
                        body_data.Add(new XElement("pay_info", "扫呗_支付"));
                    }
                    else
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                    }
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                }
            }
            catch (Exception E)
            {
                // Only the exception messages go into this document, without the response text.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(E.Message + E.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString());
            }
            doc2.LoadXml(doc.ToString());
            return doc2;
        }

        /// <summary>
        /// Cancels a payment identified by order_id through pay_trace. pay_nd, cancel_Id and money
        /// are not sent to the provider.
        /// </summary>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            #region 定义基础xmlDom对象
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body_data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", body_data));
            #endregion
            string result = "";
            try
            {
                string terminalId = string.Empty;
                string key = string.Empty;
                // As in Refund, the device comes from the caller and not from the DataCache entry
                // that Pay wrote.
                GetConfig(rec_organ, rec_device, out terminalId, out key);

                string terminal_trace = System.Guid.NewGuid().ToString("N");
                string terminal_time = DateTime.Now.ToString("yyyyMMddHHmmss");
                 // The request mirrors the query's fields, with service_id 040 for cancellation
                 // and the order named by pay_trace.
                 Dictionary<string, string> dic_pay = new Dictionary<string, string>()
                 {
                    {"pay_ver",GetPayVar("Cancel")},
                    {"pay_type","000"},
                    {"service_id","040"},//撤销
                    {"merchant_no",merchantno},//商户号
                    {"terminal_id",terminalId},//终端设备号
                    {"terminal_trace",terminal_trace},//终端流水号
                    {"terminal_time",terminal_time},//发送时间
                    {"pay_trace",order_id},//支付跟踪号
                    {"pay_time","pay_trace_unique"},//支付交易时间
                    {"out_trade_no" ,""}//外部订单号
                 };
                dic_pay.Add("key_sign", SignHelper.Md5Encryption(dic_pay, key));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "撤销请求：" + JsonConvert.SerializeObject(dic_pay));
                // Posts to the cancel path. HTTP errors and timeouts end in the catch.
                result = Lcsw.Model.HttpHelper.HttpPost(url + cancel, dic_pay);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("LcswPay", order_id + "退款响应：" + result);
                LcswReturnModel rModel = JsonConvert.DeserializeObject<LcswReturnModel>(result);


                if (rModel.return_code == "01")
                {
                    // Only result_code 01 counts as cancelled. Any other result is reported as a
                    // failure.
                    if (rModel.result_code == "01")
                    {
                        body_data.Add(new XElement("return_code", "SUCCESS"));
                        body_data.Add(new XElement("MESSAGE", "撤销成功"));
                        body_data.Add(new XElement("payment", GetPayType(rModel.pay_type)));
                        body_data.Add(new XElement("pay_nd", rModel.out_trade_no));
                        body_data.Add(new XElement("pay_info", "扫呗_支付"));
                    }
                    else
                    {
                        // A cancellation that the provider accepts but does not carry out is
                        // returned as an error without being written to the error log.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>撤销失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>撤销失败 :" + rModel.return_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString() + result);
                }
            }
            catch (Exception E)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(E.Message + E.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-LcswError", doc.ToString());
            }
            // The result is converted to an XmlDocument once, at this single exit.
            XmlDocument doc2 = new XmlDocument();
            doc2.LoadXml(doc.ToString());
            return doc2;
        }

        /// <summary>
        /// 支付交易方式
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            // Maps the provider's pay_type code to a display name. A null or unlisted code, for
            // example "000", gives 未知.
            string payment = "未知";
            switch (payType)
            {
                case "010":
                    payment = "微信";
                    break;
                case "020":
                    payment = "支付宝";
                    break;
                case "060":
                    payment = "QQ钱包";
                    break;
                case "080":
                    payment = "京东钱包";
                    break;
                case "090":
                    payment = "口碑";
                    break;
                case "100":
                    payment = "翼支付";
                    break;
                case "110":
                    payment = "银联二维码";
                    break;
                default:
                    payment = "未知";
                    break;
            }
            return payment;
        }
    }
}
