/*
 * Runs prepaid card pay, balance query, refund, cancel and payment query calls against a remote
 * gateway that takes signed JSON. The constructor decrypts a config file, using the local MAC
 * address as input, and may pick the terminal number for the current device or store from a code
 * relation list. Each operation builds a header dictionary (auth_id, channel, method, timestamp)
 * with a nested biz_content dictionary, sorts keys recursively, signs the compact JSON with the
 * private key, adds sign and sign_type, and posts through HttpHelper.HttpPost. The reply's errcode
 * selects between a RETURN_DATA success body and a HEAD error message, returned as a WU_ROOT
 * XmlDocument. A WebException during Pay hands off to Inquire, which then polls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Xml;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.BRIRIMEX.Model;
using Newtonsoft.Json;
using Utility;
using Utility.StackExchangeRedis;

namespace NORVADEX.Pay.EvroLin.BRIRIMEX
{
    /// <summary>
    /// 预付卡支付
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// 是否简称方式,1为简称,0为全称
        /// </summary>
        private string isacronym { get; set; } = "1";
        /// <summary>
        /// 商户业务类型:如果商户传入则进行商户业务类型合法性校验
        /// 如果传入的类型未在管理台进行配置商户业务类型信息则会交易拒绝
        /// </summary>
        private string business_format { get; set; }

        /// <summary>
        /// 商户代码
        /// </summary>
        private string operator_id_query { get; set; }
        /// <summary>
        /// 请求URL
        /// </summary>
        private string url { get; set; }
        /// <summary>
        /// 支付渠道
        /// </summary>
        public string channel { get; set; }
        /// <summary>
        /// 授权企业的ID
        /// </summary>
        private string auth_id { get; set; }
        /// <summary>
        /// 私钥
        /// </summary>
        private string Privatekey { get; set; }
        /// <summary>
        /// 请求类型 1：收银机 2：门店
        /// </summary>
        private string ConfigType { get; set; }
        /// <summary>
        /// 请求系统（示例值：POS）
        /// </summary>
        public string source_system { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string terminal_id { get; set; }

        /// <summary>
        /// Holds every entry deserialized from the CodeRelation config element. The constructor
        /// picks one entry from it to set terminal_id.
        /// </summary>
        private List<Model.CodeRelation> CodeRelationList { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="recorgan">门店编码</param>
        /// <param name="device">收银机ID</param>
        public Submit(string recorgan, string device, string filename)
        {
            // If decryption yields null, no setting is read and no exception is raised. isacronym
            // then keeps its default "1" and every other setting stays null.
            XElement RootElement = null;
            try
            {
                // The decrypted content is read as an XElement whose child elements carry the
                // settings. The MAC address from GetMacAddress is passed as the decryption input.
                RootElement = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (RootElement != null)
                {
                    // A missing or empty isacronym element gives "0", not the property default
                    // "1". Otherwise the trimmed text is kept, so " 2 " becomes "2".
                    isacronym = RootElement.Element("isacronym") == null || string.IsNullOrEmpty(RootElement.Element("isacronym")?.Value) ? "0" : RootElement.Element("isacronym").Value.Trim();
                    // Each setting uses ?.Value, so a missing element leaves the property null
                    // rather than throwing. A null that reaches biz_content is still signed and
                    // sent as a JSON null.
                    auth_id = RootElement.Element("auth_id")?.Value;
                    url = RootElement.Element("url")?.Value;
                    operator_id_query = RootElement.Element("operator_id")?.Value;
                    source_system = RootElement.Element("source_system")?.Value;
                    business_format = RootElement.Element("business_format")?.Value;
                    terminal_id = RootElement.Element("terminal_id")?.Value;
                    channel = RootElement.Element("channel")?.Value;
                    Privatekey = RootElement.Element("Privatekey")?.Value;
                    // Only the exact value "1" selects lookup by cash register. Any other value,
                    // including null, selects lookup by store.
                    ConfigType = RootElement.Element("ConfigType")?.Value;

                    // If the CodeRelation element is missing, the ?. operator skips the Trim call
                    // as well, so CodeRelationStr is null.
                    string CodeRelationStr = RootElement.Element("CodeRelation")?.Value.Trim();
                    // The mapping only runs when both the JSON text and device are non-empty.
                    // Otherwise terminal_id keeps the value read from the terminal_id element.
                    if (!string.IsNullOrEmpty(CodeRelationStr) && !string.IsNullOrEmpty(device))
                    {
                        // The text must be a JSON array of CodeRelation objects. Malformed JSON
                        // throws, and the catch below wraps that error.
                        var CodeRelation = JsonConvert.DeserializeObject<List<Model.CodeRelation>>(CodeRelationStr);
                        CodeRelationList = CodeRelation;

                        // This instance is always replaced by the FirstOrDefault result on
                        // whichever branch runs.
                        Model.CodeRelation dataModel = new Model.CodeRelation();
                        if (ConfigType == "1")
                        {
                            // Picks the first entry whose rec_device equals device exactly, using
                            // case-sensitive string equality. No match throws, and the catch below
                            // wraps the error.
                            dataModel = CodeRelation.FirstOrDefault(x => x.rec_device == device);
                            if (dataModel == null) throw new Exception("前置机未找到当前收银机 " + device + " 的商户配置信息,请检查支付配置");
                        }
                        else
                        {
                            // Picks the first entry whose orgid equals recorgan. This path also
                            // runs when ConfigType is missing.
                            dataModel = CodeRelation.FirstOrDefault(x => x.orgid == recorgan);
                            if (dataModel == null) throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }

                        // The mapped termNo overrides any terminal_id element value. It is sent as
                        // terminal_id in every later request from this instance.
                        terminal_id = dataModel.termNo;

                    }
                }
            }
            catch (Exception ex)
            {
                // Every load failure, including a missing mapping, becomes a new Exception whose
                // message joins the prefix, the original message and any inner message. The
                // original exception is not attached as InnerException.
                throw new Exception("[BRIRIMEX]-加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="auth_type">支付类型</param>
        /// <param name="order_id">商户订单号</param>
        /// <param name="subject">商品名称</param>
        /// <param name="money">总支付金额</param>
        /// <param name="auth_code">授权码</param>
        /// <param name="rec_organ">门店号</param>
        /// <param name="rec_device">机号</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="goods_info">商品明细JSON数组</param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Starting document. Every path below either rebuilds dom or returns Inquire's result
            // directly.
            XDocument dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            dom.Root.Add(new XElement("BODY", RETURN_DATA));
            string result = "";
            // This local hides the channel property for the rest of Pay. It starts as card payment
            // and switches to qrcode when no password is found.
            string channel = "upcard.card";
            try
            {
                string CardId = "";
                string pwd = "";
                // auth_code is "card|pwd" or "card:pwd", and '|' is checked first. For example
                // "6200123|8888" gives CardId "6200123" and pwd "8888". Only the first two
                // segments are used. A null auth_code throws here, and the generic catch handles
                // it.
                if (auth_code.Contains("|"))
                {
                    CardId = auth_code.Split('|')[0];
                    pwd = auth_code.Split('|')[1];
                }
                else if (auth_code.Contains(":"))
                {
                    CardId = auth_code.Split(':')[0];
                    pwd = auth_code.Split(':')[1];
                }
                // A code with no separator, or one with a trailing separator such as "6200123:",
                // leaves pwd empty and selects qrcode.
                if (string.IsNullOrEmpty(pwd))
                {
                    channel = "upcard.qrcode";
                }
                // Records the chosen channel on the payment record before any request is sent.
                pr.Msg = channel;
                //总请求参数
                Dictionary<string, object> Req = new Dictionary<string, object>
                {
                    {"auth_id",auth_id },
                    {"channel",channel },
                    {"method","pay" },
                    {"timestamp",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                };
                //请求参数
                Dictionary<string, object> CtentParams = new Dictionary<string, object>();
                // organ_code and operator_id come from the caller here. BalanceQuery uses a fixed
                // organ code and the configured operator instead.
                CtentParams.Add("organ_code", rec_organ);
                CtentParams.Add("business_format", business_format);
                CtentParams.Add("operator_id", rec_man);
                CtentParams.Add("source_system", source_system);
                CtentParams.Add("terminal_id", terminal_id);
                // With a password, the split card number and password are sent. Without one, the
                // whole auth_code goes as card_no.
                if (!string.IsNullOrEmpty(pwd))
                {
                    CtentParams.Add("card_no", CardId);
                    CtentParams.Add("card_pwd", pwd);
                }
                else
                {
                    // For auth_type "019", a colon-form code with an empty password, such as
                    // "6200123:", is rejected before any request. A pipe-form code with an empty
                    // password does not reach this check. pr.Msg has already been set to qrcode by
                    // this point.
                    if (auth_code.Contains(":") && auth_type == "019")
                    {
                        throw new Exception($"当前预付卡通道为刷卡交易,刷卡后必须输入密码");
                    }
                    // The raw auth_code, including any trailing separator, is sent as the card
                    // number.
                    CtentParams.Add("card_no", auth_code);
                }
                CtentParams.Add("order_id", order_id);
                // The amount is the integer money value as text. discountableMoney and goods_info
                // are not added to the request.
                CtentParams.Add("amount", money.ToString());
                CtentParams.Add("subject", "支付");
                // Storing biz_content as a SortedDictionary makes it serialize in key order, both
                // in the signed text and in the final body.
                Req.Add("biz_content", SortDictionary(CtentParams));

                // The signature covers the JSON of Req before sign and sign_type are added, so
                // those two fields are outside the signed text.
                string prestr = getParamSrc(Req);
                Req.Add("sign", Sign(prestr, Privatekey, "UTF-8"));
                Req.Add("sign_type", "SHA256WithRSA");

                // The body is re-sorted so that sign and sign_type also land in key order. Default
                // serializer settings keep nulls, as getParamSrc does.
                string data = JsonConvert.SerializeObject(SortDictionary(Req));
                // MK is "card|channel" for card payments and "auth_code|channel" otherwise. It is
                // set before the post, so the WebException path below can pass it to Inquire.
                // Refund and Inquire split this value on '|'.
                if (channel == "upcard.card")
                {
                    pr.MK = CardId + "|" + channel;
                }
                else
                {
                    pr.MK = auth_code + "|" + channel;
                }
                // Only the logged copy has card_pwd masked. The data that is sent is unchanged.
                NoPay.Submit.Log("BRIRIMEX", order_id + "======支付请求报文：" + MaskCardPwd(data));
                // HttpPost returns "" for an HTTP error status or any non-web exception. It throws
                // WebException for timeouts and connection failures, which the catch below
                // handles.
                result = HttpHelper.HttpPost(url, data, null);
                NoPay.Submit.Log("BRIRIMEX", order_id + "======支付响应报文：" + result);



                // A null deserialized reply fails the errcode check through ?. and falls to the
                // failure document.
                payResponse presult = JsonConvert.DeserializeObject<payResponse>(result);
                // Only errcode "0" counts as success. Any other value, or a missing one, produces
                // the HEAD error document.
                if (presult?.errcode == "0")
                {
                    // Rebuilds a fresh document so the success body starts from an empty
                    // RETURN_DATA.
                    dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    RETURN_DATA = new XElement("RETURN_DATA");
                    dom.Root.Add(new XElement("BODY", RETURN_DATA));

                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("return_msg", ""));//返回信息 
                    RETURN_DATA.Add(new XElement("order_id", order_id));//返回订单号
                    RETURN_DATA.Add(new XElement("pay_detail", ""));
                    // cardface holds the split card number. For qrcode payments it is empty.
                    RETURN_DATA.Add(new XElement("cardface", CardId));
                    RETURN_DATA.Add(new XElement("pay_nd", presult?.response?.trade_id));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));//人民币
                    // The paid amount is left empty. Inquire fills it from total_amount instead.
                    RETURN_DATA.Add(new XElement("money", ""));//支付成功金额
                    RETURN_DATA.Add(new XElement("pay_info", "示例预付卡_支付"));
                    RETURN_DATA.Add(new XElement("payment", "预付卡"));
                    try
                    {
                        // The balance is the sum of cardBalance over every cardData entry. A
                        // failure here is only logged, and the payment still returns SUCCESS
                        // without a balance element.
                        if (presult?.original_response?.info?.cardData != null)
                        {
                            RETURN_DATA.Add(new XElement("balance", Convert.ToDecimal(presult?.original_response?.info?.cardData.Sum(x => x.cardBalance))));
                        }
                    }
                    catch (Exception)
                    {
                        NoPay.Submit.Log("XYYFKRSA_Echase", order_id + "======余额异常：" + result);
                        //继续执行后续流程
                    }
                }
                else
                {
                    // Every error document in this class sets CODE to 200, so callers must tell
                    // success apart by BODY/RETURN_DATA/return_code, not by CODE.
                    dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + presult?.errmsg + "_；" + presult?.errcode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // A WebException here means no HTTP status came back, so the payment outcome is
                // unknown. The order is resolved by polling Inquire with isFor true instead of
                // reporting failure.
                NoPay.Submit.Log("XYYFKRSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                QueryRecord qrd = new QueryRecord();
                // Inquire takes the channel from Mk's second segment, so the channel argument
                // passed here has no effect. pay_nd is empty because no trade id is known yet.
                return Inquire(order_id, "", auth_type, rec_organ, rec_man, channel, JsonConvert.SerializeObject(new PayRcdjson
                {
                    EA = Common.Enums.Enum_AuthType.主扫,
                    EC = Common.Enums.Enum_ChannelType.招商银行支付,
                    Dt = DateTime.Now.ToString("yyyy-MM-dd"),
                    AC = "",
                    Mk = pr.MK
                }), true);

            }
            catch (Exception ex)
            {
                // The error text joins the exception message, any inner message and the raw reply.
                // It is escaped with SecurityElement.Escape so it stays well-formed XML.
                dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                // Logs the whole error document under the order id.
                NoPay.Submit.Log("XYYFKRSA_Echase", string.Format("{0}======{1}", order_id, dom));
            }
            // Converts to XmlDocument by serializing the XDocument and loading the string back.
            XmlDocument DomResult = new XmlDocument();
            DomResult.LoadXml(dom.ToString());
            return DomResult;
        }
        /// <summary>
        /// 卡余额查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            // On success the RETURN_DATA element is filled in place rather than rebuilt.
            XDocument dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            dom.Root.Add(new XElement("BODY", RETURN_DATA));
            string result = "";
            try
            {

                // A password embedded in CardId after '|' or ':' overrides OldPwd. Otherwise
                // OldPwd is used with the full CardId.
                string CardId_ = CardId;
                string pwd_ = OldPwd;
                if (CardId.Contains("|"))
                {
                    CardId_ = CardId.Split('|')[0];
                    pwd_ = CardId.Split('|')[1];
                }
                else if (CardId.Contains(":"))
                {
                    CardId_ = CardId.Split(':')[0];
                    pwd_ = CardId.Split(':')[1];
                }
                // With no local here, this assigns the instance channel property, so the change
                // persists for later calls on the same object. Without a password, the property
                // keeps its configured or earlier value.
                if (!string.IsNullOrEmpty(pwd_))
                {
                    channel = "upcard.card";
                }
                //总请求参数
                Dictionary<string, object> Req = new Dictionary<string, object>
                {
                    {"auth_id",auth_id },
                    {"channel",channel },
                    {"method","infoQuery" },
                    {"timestamp",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                };
                //请求参数
                Dictionary<string, object> CtentParams = new Dictionary<string, object>();
                // organ_code is a fixed literal and operator_id comes from the configured
                // operator_id. The rec_organ argument is not sent.
                CtentParams.Add("organ_code", "1110");
                CtentParams.Add("business_format", business_format);
                CtentParams.Add("operator_id", operator_id_query);
                CtentParams.Add("source_system", source_system);
                CtentParams.Add("terminal_id", terminal_id);
                CtentParams.Add("card_no", CardId_);
                // card_pwd is added only when a password exists, and it is masked in the log
                // below.
                if (!string.IsNullOrEmpty(pwd_))
                {
                    CtentParams.Add("card_pwd", pwd_);
                }


                Req.Add("biz_content", SortDictionary(CtentParams));

                string prestr = getParamSrc(Req);
                Req.Add("sign", Sign(prestr, Privatekey, "UTF-8"));
                Req.Add("sign_type", "SHA256WithRSA");

                string data = JsonConvert.SerializeObject(SortDictionary(Req));
                NoPay.Submit.Log("BRIRIMEX", order_id + "======查询余额请求报文：" + MaskCardPwd(data));
                result = HttpHelper.HttpPost(url, data, null);
                NoPay.Submit.Log("BRIRIMEX", order_id + "======查询余额响应报文：" + result);
                // Balance replies use the payResponsecard model, which carries response.balance.
                payResponsecard presult = JsonConvert.DeserializeObject<payResponsecard>(result);
                if (presult?.errcode == "0")
                {
                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", "")); //返回信息
                    RETURN_DATA.Add(new XElement("order_id", order_id));//返回订单号
                    // pay_nd echoes the CardId argument exactly as passed.
                    RETURN_DATA.Add(new XElement("pay_nd", CardId));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));//人民币
                    // The gateway balance is divided by 100, so 12345 becomes 123.45. A null
                    // response object throws here, and the catch below handles it.
                    RETURN_DATA.Add(new XElement("money", Convert.ToDecimal(presult?.response.balance) / 100));
                    RETURN_DATA.Add(new XElement("pay_info", "示例预付卡"));
                    RETURN_DATA.Add(new XElement("payment", "预付卡"));
                }
                else
                {
                    // On failure the raw reply text is used as MESSAGE, not errmsg and errcode.
                    dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>" + result + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // Handles any failure, including network errors. Unlike Pay, there is no retry.
                dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>余额查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument DomResult = new XmlDocument();
            DomResult.LoadXml(dom.ToString());
            return DomResult;
        }
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="refund_fee"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason, string channel, string payRcdjson)
        {
            XDocument dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            dom.Root.Add(new XElement("BODY", RETURN_DATA));
            string result = "";
            try
            {

                // payRcdjson must deserialize to a record whose Mk is "card|channel", as Pay
                // writes it. An Mk without '|' is refused below.
                PayRcdjson dt = JsonConvert.DeserializeObject<PayRcdjson>(payRcdjson);
                string CardId = "";
                if (dt.Mk.Contains("|"))
                {
                    // The channel argument is overwritten by the channel stored at pay time.
                    channel = dt.Mk.Split('|')[1];
                    CardId = dt.Mk.Split('|')[0];
                    // For card payments, reason must contain the card number before '=' once
                    // "-card;" is stripped. For example "-card;6200123=1" gives key "6200123",
                    // which must equal the stored card number or the refund is refused.
                    if (dt.Mk.Contains("upcard.card"))
                    {
                        string key = reason.Replace("-card;", "").Split('=')[0];
                        if (key != CardId)
                        {
                            throw new Exception($"退款卡号校验失败，当前卡号:{key},非该订单卡号:{CardId},不允许退款");
                        }
                    }
                }
                else
                {
                    throw new Exception($"渠道获取失败,不允许退款");
                }
                //总请求参数
                Dictionary<string, object> Req = new Dictionary<string, object>
                {
                    {"auth_id",auth_id },
                    {"channel",channel },
                    {"method","refund" },
                    {"timestamp",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                };
                //请求参数
                Dictionary<string, object> CtentParams = new Dictionary<string, object>();
                CtentParams.Add("business_format", business_format);
                // trade_id is the gateway trade id from the original payment. amount is
                // refund_fee, while money only appears in the result document.
                CtentParams.Add("organ_code", rec_organ);
                CtentParams.Add("operator_id", rec_man);
                CtentParams.Add("source_system", source_system);
                CtentParams.Add("terminal_id", terminal_id);
                CtentParams.Add("order_id", order_id);
                CtentParams.Add("trade_id", pay_nd);
                CtentParams.Add("card_no", CardId);
                CtentParams.Add("amount", refund_fee.ToString());
                Req.Add("biz_content", SortDictionary(CtentParams));

                string prestr = getParamSrc(Req);
                Req.Add("sign", Sign(prestr, Privatekey, "UTF-8"));
                Req.Add("sign_type", "SHA256WithRSA");

                string data = JsonConvert.SerializeObject(SortDictionary(Req));
                // Refund requests carry no card_pwd, so the body is logged unmasked.
                NoPay.Submit.Log("BRIRIMEX", refund_id + "======退款请求报文：" + data);
                result = HttpHelper.HttpPost(url, data, null);
                NoPay.Submit.Log("BRIRIMEX", refund_id + "======退款响应报文：" + result);
                payResponse presult = JsonConvert.DeserializeObject<payResponse>(result);
                if (presult?.errcode == "0")
                {
                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("return_msg", ""));//返回信息 
                    RETURN_DATA.Add(new XElement("order_id", order_id));//返回订单号
                    RETURN_DATA.Add(new XElement("pay_detail", ""));
                    RETURN_DATA.Add(new XElement("pay_nd", presult?.response?.trade_id));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));//人民币
                    // money echoes the money argument, not the refunded refund_fee.
                    RETURN_DATA.Add(new XElement("money", money));
                    RETURN_DATA.Add(new XElement("pay_info", "示例预付卡_退款"));
                    RETURN_DATA.Add(new XElement("payment", "预付卡"));
                }
                else
                {
                    dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + presult?.errmsg + "_；" + presult?.errcode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // A network failure is reported as an error document. It is neither retried nor
                // followed by a query.
                dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument DomResult = new XmlDocument();
            DomResult.LoadXml(dom.ToString());
            return DomResult;
        }
        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money, string channel)
        {
            XDocument dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            dom.Root.Add(new XElement("BODY", RETURN_DATA));
            string result = "";
            try
            {
                //总请求参数
                Dictionary<string, object> Req = new Dictionary<string, object>
                {
                    {"auth_id",auth_id },
                    {"channel",channel },
                    {"method","cancel" },
                    {"timestamp",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                };
                //请求参数
                Dictionary<string, object> CtentParams = new Dictionary<string, object>();
                // The channel comes straight from the argument, with no lookup in a stored record.
                CtentParams.Add("business_format", business_format);
                CtentParams.Add("organ_code", rec_organ);
                CtentParams.Add("operator_id", rec_man);
                CtentParams.Add("source_system", source_system);
                CtentParams.Add("terminal_id", terminal_id);
                // The gateway receives cancel_Id as order_id and an empty card_no. The original
                // trade is identified by pay_nd.
                CtentParams.Add("order_id", cancel_Id);
                CtentParams.Add("trade_id", pay_nd);
                CtentParams.Add("card_no", "");
                Req.Add("biz_content", SortDictionary(CtentParams));

                string prestr = getParamSrc(Req);
                Req.Add("sign", Sign(prestr, Privatekey, "UTF-8"));
                Req.Add("sign_type", "SHA256WithRSA");

                string data = JsonConvert.SerializeObject(SortDictionary(Req));
                NoPay.Submit.Log("BRIRIMEX", order_id + "======退款请求报文：" + data);
                result = HttpHelper.HttpPost(url, data, null);
                NoPay.Submit.Log("BRIRIMEX", order_id + "======退款响应报文：" + result);

                payResponse presult = JsonConvert.DeserializeObject<payResponse>(result);
                if (presult?.errcode == "0")
                {
                    // Rebuilds a fresh document before filling the success body.
                    dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    RETURN_DATA = new XElement("RETURN_DATA");
                    dom.Root.Add(new XElement("BODY", RETURN_DATA));

                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("return_msg", ""));//返回信息 
                    RETURN_DATA.Add(new XElement("order_id", order_id));//返回订单号
                    RETURN_DATA.Add(new XElement("pay_detail", ""));
                    RETURN_DATA.Add(new XElement("pay_nd", presult?.response?.trade_id));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));//人民币
                    // money echoes the caller's argument.
                    RETURN_DATA.Add(new XElement("money", money));
                    RETURN_DATA.Add(new XElement("pay_info", "示例预付卡_撤销"));
                    RETURN_DATA.Add(new XElement("payment", "预付卡"));
                }
                else
                {
                    dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销</TITLE><MESSAGE>撤销失败:" + presult?.errmsg + "_；" + presult?.errcode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // Handles every failure, network errors included, with a single error document.
                dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument DomResult = new XmlDocument();
            DomResult.LoadXml(dom.ToString());
            return DomResult;
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_man"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string rec_man, string channel, string payRcdjson, bool isFor = false)
        {
            XDocument dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            dom.Root.Add(new XElement("BODY", RETURN_DATA));
            string result = "";

            try
            {
                // The channel argument is always replaced, first by the card default and then by
                // Mk's second segment.
                channel = "upcard.card";
                PayRcdjson dt = JsonConvert.DeserializeObject<PayRcdjson>(payRcdjson);
                // A record without '|' is rejected with the same message Refund uses.
                if (dt.Mk.Contains("|"))
                {
                    channel = dt.Mk.Split('|')[1];
                    string CardId = dt.Mk.Split('|')[0];
                }
                else
                {
                    throw new Exception($"渠道获取失败,不允许退款");
                }
                // One attempt by default. With isFor, the LMPollingTimes app setting is used, or
                // 45 if it is blank. A non-numeric setting throws, and the generic catch handles
                // it.
                int pollingTimes = 1;
                if (isFor)
                {
                    string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                    pollingTimes = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }

                // Reads the key order_id + "_CQRCB" through the Redis helper created with 13. The
                // timestamp built when it is blank is kept only in a local variable.
                if (string.IsNullOrWhiteSpace(new CsRedisHelper(13).StringGet(order_id + "_CQRCB")))
                {
                    string CQRCB = DateTime.Now.ToString("yyyyMMddHHmmss");
                }
                // Success sets the counter to -1 to end the loop. With 45 attempts, up to 45
                // queries run with 44 two-second waits between them, about 88 seconds of sleep.
                while (pollingTimes > 0)
                {
                    #region 轮询订单
                    // Req is rebuilt on every pass, so each attempt carries a fresh timestamp and
                    // signature.
                    Dictionary<string, object> Req = new Dictionary<string, object>
                    {
                        {"auth_id",auth_id },
                        {"channel",channel },
                        {"method","payQuery" },
                        {"timestamp",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                    };
                    //请求参数
                    Dictionary<string, object> CtentParams = new Dictionary<string, object>();
                    CtentParams.Add("business_format", business_format);
                    CtentParams.Add("organ_code", rec_organ);
                    CtentParams.Add("operator_id", rec_man);
                    CtentParams.Add("source_system", source_system);
                    CtentParams.Add("terminal_id", terminal_id);
                    // The query is keyed by order_id alone. pay_nd is not sent.
                    CtentParams.Add("order_id", order_id);
                    Req.Add("biz_content", SortDictionary(CtentParams));

                    string prestr = getParamSrc(Req);
                    Req.Add("sign", Sign(prestr, Privatekey, "UTF-8"));
                    Req.Add("sign_type", "SHA256WithRSA");

                    string data = JsonConvert.SerializeObject(SortDictionary(Req));
                    NoPay.Submit.Log("BRIRIMEX", order_id + "======查询请求报文：" + data);
                    result = HttpHelper.HttpPost(url, data, null);
                    NoPay.Submit.Log("BRIRIMEX", order_id + "======查询响应报文：" + result);

                    payResponse presult = JsonConvert.DeserializeObject<payResponse>(result);
                    if (presult?.errcode == "0")
                    {
                        dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        RETURN_DATA = new XElement("RETURN_DATA");
                        dom.Root.Add(new XElement("BODY", RETURN_DATA));

                        RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_DATA.Add(new XElement("return_msg", ""));//返回信息 
                        RETURN_DATA.Add(new XElement("order_id", order_id));//返回订单号
                        RETURN_DATA.Add(new XElement("pay_detail", ""));
                        RETURN_DATA.Add(new XElement("pay_nd", presult?.response?.trade_id));
                        RETURN_DATA.Add(new XElement("money_type", "CNY"));//人民币
                        // Unlike Pay, the amount here is the gateway's total_amount.
                        RETURN_DATA.Add(new XElement("money", presult?.response?.total_amount));//支付成功金额
                        RETURN_DATA.Add(new XElement("pay_info", "示例预付卡_查询"));
                        RETURN_DATA.Add(new XElement("payment", "预付卡"));
                        pollingTimes = -1;
                    }
                    else
                    {
                        // Each failed attempt overwrites dom, so running out of attempts returns
                        // the last failure message.
                        dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + presult?.errmsg + "；" + presult?.errcode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // Decrements first and sleeps only when attempts remain, so the last
                        // failure returns without a wait.
                        if (--pollingTimes > 0) System.Threading.Thread.Sleep(2000);

                    }
                    #endregion
                }

            }
            catch (WebException ex)
            {
                // A WebException from HttpPost ends polling at once, even when attempts remain.
                dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            catch (Exception ex)
            {
                dom = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument DomResult = new XmlDocument();
            DomResult.LoadXml(dom.ToString());
            return DomResult;
        }

        /// <summary>
        /// Joins key-sorted pairs as "k=v&amp;" and drops the final '&amp;', so {b:2, a:1} gives
        /// "a=1&amp;b=2". An empty map throws on the Substring call, and a null value throws on
        /// ToString.
        /// </summary>
        public static string getParamSrcs(Dictionary<string, object> paramsMap)
        {
            IOrderedEnumerable<KeyValuePair<string, object>> vs = from objDic in (IEnumerable<KeyValuePair<string, object>>)paramsMap
                                                                  orderby objDic.Key
                                                                  select objDic;
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, object> kvp in vs)
            {
                string k = kvp.Key;
                string v = kvp.Value.ToString();

                builder.Append(k + "=" + v + "&");
            }
            string prestr = builder.ToString();
            prestr = prestr.Substring(0, prestr.Length - 1);
            return prestr;
        }

        /// <summary>
        /// SortedDictionary orders keys with the default string comparer, so the OrderBy pass does
        /// not decide the final order. Each value passes through SortObject, so nested dictionaries
        /// are sorted too.
        /// </summary>
        public static SortedDictionary<string, object> SortDictionary(Dictionary<string, object> dict)
        {
            SortedDictionary<string, object> sortedDict = new SortedDictionary<string, object>();

            foreach (var item in dict.OrderBy(x => x.Key))
            {
                // 如果value是对象，递归排序
                sortedDict[item.Key] = SortObject(item.Value);
            }

            return sortedDict;
        }
        /// <summary>
        /// Recursively sorts nested dictionaries and collections. Values of any other type,
        /// including typed lists and SortedDictionary, are returned unchanged.
        /// </summary>
        private static object SortObject(object obj)
        {
            // A null value stays null, so it is still serialized as a JSON null.
            if (obj == null) return null;

            if (obj is Dictionary<string, object> dict)
            {
                return SortDictionary(dict);
            }

            if (obj is List<object> list)
            {
                // Lists and arrays keep their element order. Only dictionary-like elements inside
                // them are re-sorted.
                return list.Select(SortObject).ToList();
            }

            if (obj is object[] array)
            {
                return array.Select(SortObject).ToArray();
            }

            if (obj is Newtonsoft.Json.Linq.JObject jObject)
            {
                // 转为 Dictionary 再排序
                var dictResult = jObject.ToObject<Dictionary<string, object>>();
                // Newtonsoft leaves nested objects inside the converted dictionary as JObject or
                // JArray, and the recursive pass sorts those.
                return SortDictionary(dictResult);
            }

            if (obj is Newtonsoft.Json.Linq.JArray jArray)
            {
                // 递归排序每个元素
                return jArray.Select(item => SortObject(item)).ToList();
            }

            // Strings, numbers and other primitives pass through unchanged.
            return obj;
        }
        public static string getParamSrc(Dictionary<string, object> dict)
        {
            // Produces compact JSON with nulls kept. This exact text is what Sign receives, so any
            // change to formatting or key order changes the signature.
            return JsonConvert.SerializeObject(SortDictionary(dict), Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });
        }
        /// <summary>
        /// Passes the text, the configured private key and the charset name to the RSAFromPkcs8
        /// helper. Requests mark the result with sign_type SHA256WithRSA.
        /// </summary>
        public static string Sign(string prestr, string key, string _input_charset) => RSAClass.RSAFromPkcs8.signWithRSASHA256(prestr, key, _input_charset);
        /// <summary>
        /// Parses a separate copy of the body and replaces biz_content.card_pwd with asterisks when
        /// present. Without that field it only re-serializes the body compactly, and text that is
        /// not JSON throws.
        /// </summary>
        private static string MaskCardPwd(string data)
        {
            var obj = Newtonsoft.Json.Linq.JObject.Parse(data);
            if (obj.SelectToken("biz_content.card_pwd") is Newtonsoft.Json.Linq.JValue pwd)
            {
                pwd.Value = "******";
            }
            return obj.ToString(Newtonsoft.Json.Formatting.None);
        }
        /// <summary>
        /// "0", "1" and "2" map to fixed labels. Any other isacronym value is returned as the label
        /// itself.
        /// </summary>
        private string GetPayType(string payType)
        {
            string shortName = "乾元恒福";
            if (isacronym == "0")
                return "示例" + shortName;
            else if (isacronym == "1")
                return shortName;
            else if (isacronym == "2")
                return "示例预付卡";
            else
                return isacronym;
        }

    }
}
