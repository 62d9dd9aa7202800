/*
 * Runs barcode payments, terminal payment orders, payment and refund queries, and refunds against
 * an HTTP JSON payment API, and turns each reply into a WU_ROOT XML envelope. The constructor
 * decrypts a configuration file and picks the merchant code, branch code and terminal number for
 * the given store or device. Every public call reads that state and builds a parameter dictionary.
 * It signs an ordinally sorted copy with the private key and posts the JSON. Both the request and
 * the reply are logged. A pending reply or a network failure during payment falls through to
 * Inquire or RefundInquire, which can poll repeatedly before giving up.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.Comm.goods;
using NORVADEX.Pay.EvroLin.JLPay.ModelV2;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.JLPay
{
    /// <summary>
    /// Holds one merchant's connection settings, which are filled once in the constructor and only
    /// read afterwards. Create a new instance for each store or device so that the credential
    /// lookup matches it.
    /// </summary>
    public class SubmitV2
    {
        /// <summary>
        /// 打印名称
        /// </summary>
        private string isacronym { get; set; }

        /// <summary>
        /// Merchant code sent as merCode in every request. It is first read from the top-level
        /// config element and then replaced by the matching CodeRelation entry when one is
        /// configured.
        /// </summary>
        private string mch_id { get; set; }

        /// <summary>
        /// Terminal number sent as terminalCode by PayPos; like mch_id, a matching CodeRelation
        /// entry overrides it.
        /// </summary>
        private string term_no { get; set; }

        /// <summary>
        /// 私钥字符串
        /// </summary>
        private string PRIVATE_KEY { get; set; }

        /// <summary>
        /// Read from the config file; none of the request paths here sends it.
        /// </summary>
        private string Termno_URL { get; set; }

        /// <summary>
        /// Branch code sent as braCode with payments and queries but not with refunds; a matching
        /// CodeRelation entry overrides the top-level value.
        /// </summary>
        public string braCode { get; set; }

        /// <summary>
        /// url
        /// </summary>
        private string url { get; set; }

        /// <summary>
        /// 1收银机 2门店
        /// </summary>
        private string ConfigType { get; set; }

        /// <summary>
        /// Payment-method flag passed to the constructor. The value "018" changes how the
        /// constructor looks up credentials and forces a fixed label in GetPayType.
        /// </summary>
        public string authtype { get; set; }

        /// <summary>
        /// 餐饮 金额由两部分组成  A 特殊 +  B全部
        /// 扣减部分 算A+B
        /// 正常退款算B
        /// </summary>
        public string Gds { get; set; }

        /// <summary>
        /// 搜集商户下所有的Gds 用于扣除
        /// </summary>
        private List<CodeRelation> CodeRelationList { get; set; }

        /// <summary>
        /// Upload switch read from config, defaulting to "0". When it is "1", Pay attaches goods
        /// data even if the pay record does not ask for it.
        /// </summary>
        public string _isupload { get; set; }
        #region 初始化数据
        /// <param name="recorgan">门店 </param>
        /// <param name="device">设备号</param>
        /// <param name="auth_type">多收款方式标识</param>
        /// <param name="filename">配置文件路径</param>
        public SubmitV2(string recorgan, string device, string auth_type, string filename)
        {
            // The XML root comes back null when decryption yields nothing, and then every setting
            // stays null except the ones given defaults below.
            XElement root = null;
            try
            {
                // Stored before the config is read so that GetPayType can see the flag even if
                // loading fails later.
                authtype = auth_type;
                // The file is decrypted with the machine's MAC address as the key input, so a file
                // prepared on another machine will not load here.
                root = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (root != null)
                {
                    // A missing or empty isacronym element falls back to "0", which GetPayType
                    // reads as brand prefix plus method name.
                    isacronym = root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value) ? "0" : root.Element("isacronym").Value.Trim();
                    //api地址
                    url = root.Element("url")?.Value;
                    mch_id = root.Element("mch_id")?.Value;
                    //私钥字符串
                    PRIVATE_KEY = root.Element("PRIVATE_KEY")?.Value;
                    //默认终端号
                    Termno_URL = root.Element("Termno_URL")?.Value;
                    term_no = root.Element("term_no")?.Value;
                    braCode = root.Element("braCode")?.Value;
                    ConfigType = root.Element("ConfigType")?.Value;
                    // Missing _isupload means "0", so goods are uploaded only when the pay record
                    // requests it.
                    _isupload = root.Element("_isupload") != null ? root.Element("_isupload").Value.Trim() : "0";
                    // Gds defaults to an empty string rather than null. Pay relies on this: an
                    // empty Gds together with _isupload "1" means every goods line is uploaded.
                    Gds = root.Element("Gds") != null ? root.Element("Gds").Value.Trim() : "";
                    // CodeRelation holds a JSON array of per-store or per-device credential
                    // entries. When the element is absent or blank, the top-level mch_id, term_no
                    // and braCode are kept as read.
                    var codeRelationJson = root.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(codeRelationJson))
                    {
                        var codeList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeRelation>>(codeRelationJson);
                        CodeRelation codeRelation = new CodeRelation();
                        // The key used to pick the entry depends on the mode. With auth_type "018"
                        // the device is matched against PosID. When ConfigType is "1" the device
                        // is matched against Code. Otherwise the store code recorgan is matched
                        // against Code. The first match wins, and no match throws.
                        if (auth_type == "018")
                        {
                            codeRelation = codeList.FirstOrDefault(x => x.PosID == device);
                            if (codeRelation == null)
                            {
                                throw new Exception("前置机未找到当前收银机 " + device + " 的商户配置信息,请检查支付配置");
                            }
                        }
                        else if (ConfigType == "1")
                        {
                            codeRelation = codeList.FirstOrDefault(x => x.Code == device);
                            if (codeRelation == null)
                            {
                                throw new Exception("前置机未找到当前收银机 " + device + " 的商户配置信息,请检查支付配置");
                            }
                        }
                        else
                        {
                            codeRelation = codeList.FirstOrDefault(x => x.Code == recorgan);
                            if (codeRelation == null)
                            {
                                throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                            }
                        }
                        // The chosen entry replaces all three credentials together, so a blank
                        // field in the entry overwrites a value read from the top-level config.
                        mch_id = codeRelation.mch_id;
                        term_no = codeRelation.term_no;
                        braCode = codeRelation.braCode;


                    }

                }
            }
            catch (Exception ex)
            {
                // Every failure, including a missing store or device entry, is rethrown as one
                // exception carrying the inner message. Construction therefore either fully
                // succeeds or throws.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }
        #endregion

        #region 收银机条码支付

        /// <summary>
        /// 收银机条码支付
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="auth_code"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <returns></returns>
        public System.Xml.XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Starts with an empty success-shaped envelope. Each outcome below replaces it with
            // its own complete document.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
            XElement xele = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", xele));
            var retMsg = "";
            XmlDocument doc = new XmlDocument();
            try
            {
                // money is an integer amount (the goods price is scaled by 100 below) and is sent
                // as a string. authCode is the code scanned from the customer.
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    { "authCode", auth_code },
                    { "merOrderNo", order_id },
                    { "amount", money.ToString() },
                    { "merCode", mch_id },
                    { "braCode", braCode },
                };

                //上传的商品信息
                var isUpload = false;
                // Goods data is attached when the pay record asks for it or when the config switch
                // _isupload is "1".
                var ActGoods = pr.ActGoods;
                if (pr.IsUpGoods || _isupload == "1")
                {
                    isUpload = true;
                }
                if (isUpload)
                {
                    // goods_info must be a JSON array of goods lines. A parse failure lands in the
                    // general catch and becomes an internal-error reply.
                    List<YGoodsInfo> erpGoods = Newtonsoft.Json.JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);
                    List<GoodsInfo> goodinfos = new List<GoodsInfo>();
                    erpGoods.ToList().ForEach(x =>
                    {
                        // && binds tighter than ||, so a line is kept if ActGoods contains its id
                        // or if Gds contains it. Gds is a string, so Contains is a substring test:
                        // Gds "A100,B200" keeps goods B200.
                        if (ActGoods != null && ActGoods.Contains(x.goods_id) || Gds != null && Gds.Contains(x.goods_id))
                        {
                            goodinfos.Add(new GoodsInfo()
                            {
                                goods_id = x.goods_id,
                                goods_name = x.goods_name,
                                quantity = Convert.ToInt32(x.quantity * 10000 / 10000),
                                price = Convert.ToInt32(x.price * 100)
                            });
                        }
                        else if (_isupload == "1" && string.IsNullOrEmpty(Gds))
                        {
                            goodinfos.Add(new GoodsInfo()
                            {
                                goods_id = x.goods_id,
                                goods_name = x.goods_name,
                                quantity = Convert.ToInt32(x.quantity * 10000 / 10000),
                                price = Convert.ToInt32(x.price * 100)
                            });
                        }
                    });
                    // cost_price is the full order amount, not the sum of the uploaded lines, so
                    // it can differ from the goods total when some lines were filtered out.
                    var goodsDetail = Newtonsoft.Json.JsonConvert.SerializeObject(new GoodsDetailJL()
                    {
                        cost_price = money,
                        goods_detail = goodinfos
                    });
                    dic.Add("goods_data", goodsDetail);
                }

                // The signature covers the parameters in ordinal key order, including goods_data
                // when present. sign is added afterwards, so it is never part of its own input.
                var signstr = getParamSrc(dic);
                dic.Add("sign", Sign(Newtonsoft.Json.JsonConvert.SerializeObject(signstr), PRIVATE_KEY, "UTF-8"));
                string bodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(dic);
                NoPay.Submit.Log("JLPayV2", order_id + "======支付请求报文：" + bodyStr);
                // Barcode payments post to /order/microPay under the configured base url.
                retMsg = HttpHelper.HttpPost(url + "/order/microPay", bodyStr, null, null);
                NoPay.Submit.Log("JLPayV2", order_id + "======支付响应报文：" + retMsg);
                payResponse payResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<payResponse>(retMsg);
                // Success needs both a top-level code of "0" and an order status of "00"; any
                // other combination is either polled or reported as failed.
                if (payResponse?.code == "0" && payResponse?.data?.status == "00")
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
                    xele = new XElement("RETURN_DATA");
                    xdoc.Root.Add(new XElement("BODY", xele));
                    xele.Add(new XElement("return_code", "SUCCESS"));
                    xele.Add(new XElement("return_msg", ""));
                    xele.Add(new XElement("order_id", order_id));
                    xele.Add(new XElement("pay_detail", ""));
                    xele.Add(new XElement("pay_nd", payResponse?.data?.orderNo));
                    xele.Add(new XElement("money_type", "CNY"));
                    xele.Add(new XElement("money", money.ToString()));
                    xele.Add(new XElement("pay_info", "嘉联_支付"));
                    // The payment label comes from the reply's tradeType, run through GetPayType,
                    // which also applies the isacronym and authtype rules.
                    xele.Add(new XElement("payment", GetPayType(payResponse?.data?.tradeType)));
                }
                else
                {
                    if (payResponse?.code == "0")
                    {
                        // Status "02" with code "0" means the outcome is not yet final. Inquire is
                        // called with isFor true, so it polls until success, a different status,
                        // or the polling count runs out.
                        if (payResponse?.data?.status == "02")
                        {
                            return Inquire(order_id, "", auth_type, "", true);
                        }
                    }
                    // The failure reply puts the message in HEAD and leaves BODY empty, unlike
                    // success, which fills RETURN_DATA. A null reply gives a message with empty
                    // text around the underscore.
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + payResponse?.msg + "_" + payResponse?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // When the request fails at the network level, whether the charge went through is
                // unknown, so the order is polled instead of being reported as failed.
                NoPay.Submit.Log("JLPayV2RSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                QueryRecord qr = new QueryRecord();
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape turns XML special characters in the error text and raw
                // reply into entities, so the concatenated document still parses.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + retMsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            // The XDocument is converted to the XmlDocument the callers expect by a string round
            // trip.
            doc.LoadXml(xdoc.ToString());
            return doc;
        }
        #endregion

        #region 收银机扫一扫支付

        /// <summary>
        /// 收银机扫一扫支付
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="auth_code"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <returns></returns>
        public System.Xml.XmlDocument PayPos(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
            XElement xele = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", xele));
            var retMsg = "";
            XmlDocument doc = new XmlDocument();
            try
            {
                // Unlike Pay, this request identifies the terminal by terminalCode instead of
                // sending a customer authCode, and it never carries goods data.
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    { "terminalCode", term_no },
                    { "merOrderNo", order_id },
                    { "amount", money.ToString() },
                    { "merCode", mch_id },
                    { "braCode", braCode },
                };
                var signstr = getParamSrc(dic);
                dic.Add("sign", Sign(Newtonsoft.Json.JsonConvert.SerializeObject(signstr), PRIVATE_KEY, "UTF-8"));
                string bodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(dic);
                NoPay.Submit.Log("JLPayV2", order_id + "======支付请求报文：" + bodyStr);
                // Terminal payment orders post to /createOrder. The reply is read with the same
                // response model and status rules as Pay.
                retMsg = HttpHelper.HttpPost(url + "/createOrder", bodyStr, null, null);
                NoPay.Submit.Log("JLPayV2", order_id + "======支付响应报文：" + retMsg);
                payResponse payResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<payResponse>(retMsg);
                // Success needs code "0" and status "00"; otherwise the reply is handled exactly
                // as in Pay.
                if (payResponse?.code == "0" && payResponse?.data?.status == "00")
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
                    xele = new XElement("RETURN_DATA");
                    xdoc.Root.Add(new XElement("BODY", xele));
                    xele.Add(new XElement("return_code", "SUCCESS"));
                    xele.Add(new XElement("return_msg", ""));
                    xele.Add(new XElement("order_id", order_id));
                    xele.Add(new XElement("pay_detail", ""));
                    xele.Add(new XElement("pay_nd", payResponse?.data?.orderNo));
                    xele.Add(new XElement("money_type", "CNY"));
                    xele.Add(new XElement("money", money.ToString()));
                    xele.Add(new XElement("pay_info", "嘉联_支付"));
                    xele.Add(new XElement("payment", GetPayType(payResponse?.data?.tradeType)));
                }
                else
                {
                    if (payResponse?.code == "0")
                    {
                        // A pending status "02" is polled through Inquire with isFor true, the
                        // same as for a barcode payment.
                        if (payResponse?.data?.status == "02")
                        {
                            return Inquire(order_id, "", auth_type, "", true);
                        }
                    }
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付</TITLE><MESSAGE>支付失败:" + payResponse?.msg + "_" + payResponse?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // A network failure is treated as an unknown outcome and polled, not reported as
                // failed.
                NoPay.Submit.Log("JLPayV2RSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                QueryRecord qr = new QueryRecord();
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + retMsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            doc.LoadXml(xdoc.ToString());
            return doc;
        }
        #endregion

        #region 收银机支付查询

        /// <summary>
        /// 收银机支付查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="auth_type"></param>
        /// <param name="pay_nd"></param>
        /// <param name="isFor"></param>
        /// <returns></returns>
        public System.Xml.XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
            XElement xele = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", xele));
            var retMsg = "";
            try
            {
                // With isFor false the loop queries once. With isFor true it runs up to the number
                // of rounds set in LMPollingTimes.
                int ncount = 1;
                if (isFor)
                {
                    var TimeNum = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // A missing or empty setting means 45 rounds. At 2000 ms per wait, that is up
                    // to about 90 seconds of sleeping when every reply stays at "02". A
                    // non-numeric setting throws and yields the internal-error reply.
                    ncount = Convert.ToInt32(string.IsNullOrEmpty(TimeNum) ? "45" : TimeNum);
                }
                //循环查询
                while (ncount > 0)
                {
                    // The query identifies the order by merOrderNo together with the merchant and
                    // branch codes, and is signed the same way as a payment.
                    Dictionary<string, string> dic = new Dictionary<string, string>
                        {
                            { "merOrderNo", order_id },
                            { "merCode", mch_id },
                            { "braCode", braCode },
                        };
                    var signstr = getParamSrc(dic);
                    dic.Add("sign", Sign(Newtonsoft.Json.JsonConvert.SerializeObject(signstr), PRIVATE_KEY, "UTF-8"));
                    string bodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(dic);
                    NoPay.Submit.Log("JLPayV2", order_id + "======查询请求报文：" + bodyStr);
                    // Payment queries and refund queries both post to /order/info; only the
                    // accepted status and orderType differ.
                    retMsg = HttpHelper.HttpPost(url + "/order/info", bodyStr, null, null);
                    NoPay.Submit.Log("JLPayV2", order_id + "======查询响应报文：" + retMsg);
                    queryResponse queryResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<queryResponse>(retMsg);
                    // A payment counts as successful only when status is "00" and orderType is
                    // "1". A refund record for the same number, with orderType "2", therefore ends
                    // in the failure branch.
                    if (queryResponse?.code == "0" && queryResponse?.data?.status == "00" && queryResponse?.data?.orderType == "1")
                    {
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
                        xele = new XElement("RETURN_DATA");
                        xdoc.Root.Add(new XElement("BODY", xele));
                        xele.Add(new XElement("return_code", "SUCCESS"));
                        xele.Add(new XElement("return_msg", ""));
                        xele.Add(new XElement("order_id", order_id));
                        xele.Add(new XElement("pay_detail", ""));
                        xele.Add(new XElement("pay_nd", queryResponse?.data?.orderNo));
                        xele.Add(new XElement("money_type", "CNY"));
                        // The reported money is the amount the server says was paid, not the
                        // amount the caller requested.
                        xele.Add(new XElement("money", queryResponse?.data?.amountPaid.ToString()));
                        xele.Add(new XElement("pay_info", "嘉联_查询"));
                        xele.Add(new XElement("payment", GetPayType(queryResponse?.data?.tradeType)));
                        // Setting -1 ends the loop on this round, whatever rounds were left.
                        ncount = -1;
                    }
                    else
                    {
                        if (queryResponse?.code == "0")
                        {
                            if (queryResponse?.data?.status == "02")
                            {
                                // Each pending reply uses up one round and leaves a failure
                                // document in place. If the rounds run out while still pending,
                                // that document is what is returned.
                                ncount--;
                                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponse?.msg + "_" + queryResponse?.code + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                                Thread.Sleep(2000);
                                // continue skips the final failure branch, so the next round
                                // queries again after the 2-second wait.
                                continue;
                            }
                        }
                        // Any other code or status ends polling at once with the server's msg and
                        // code in the message.
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponse?.msg + "_" + queryResponse?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        ncount = -1;
                    }
                }
            }
            catch (WebException ex)
            {
                // Unlike Pay, a network failure during a query is not retried; it ends the loop
                // and returns an error document that includes any reply text received.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + retMsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + retMsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(xdoc.ToString());
            return doc;
        }

        #endregion

        #region 收银机退款查询

        /// <summary>
        /// 收银机退款查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="auth_type"></param>
        /// <param name="pay_nd"></param>
        /// <returns></returns>
        public System.Xml.XmlDocument RefundInquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
            XElement xele = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", xele));
            var retMsg = "";
            try
            {
                // The polling count works as in Inquire: one round by default, or LMPollingTimes
                // rounds, default 45, when isFor is true.
                int ncount = 1;
                if (isFor)
                {
                    var TimeNum = ConfigurationManager.AppSettings["LMPollingTimes"];
                    ncount = Convert.ToInt32(string.IsNullOrEmpty(TimeNum) ? "45" : TimeNum);
                }
                //循环查询
                while (ncount > 0)
                {
                    // Refund callers pass the refund number as order_id, so merOrderNo here names
                    // the refund record rather than the original payment.
                    Dictionary<string, string> dic = new Dictionary<string, string>
                        {
                            { "merOrderNo", order_id },
                            { "merCode", mch_id },
                            { "braCode", braCode },
                        };
                    var signstr = getParamSrc(dic);
                    dic.Add("sign", Sign(Newtonsoft.Json.JsonConvert.SerializeObject(signstr), PRIVATE_KEY, "UTF-8"));
                    string bodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(dic);
                    NoPay.Submit.Log("JLPayV2", order_id + "======查询请求报文：" + bodyStr);
                    retMsg = HttpHelper.HttpPost(url + "/order/info", bodyStr, null, null);
                    NoPay.Submit.Log("JLPayV2", order_id + "======查询响应报文：" + retMsg);
                    queryResponse queryResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<queryResponse>(retMsg);
                    // A refund counts as done only for orderType "2" with status "04" or "05".
                    // Either status is reported as success.
                    if (queryResponse?.code == "0" && queryResponse?.data?.orderType == "2" && (queryResponse?.data?.status == "04" || queryResponse?.data?.status == "05"))
                    {
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
                        xele = new XElement("RETURN_DATA");
                        xdoc.Root.Add(new XElement("BODY", xele));
                        xele.Add(new XElement("return_code", "SUCCESS"));
                        xele.Add(new XElement("return_msg", ""));
                        xele.Add(new XElement("order_id", order_id));
                        xele.Add(new XElement("pay_detail", ""));
                        xele.Add(new XElement("pay_nd", queryResponse?.data?.orderNo));
                        xele.Add(new XElement("money_type", "CNY"));
                        xele.Add(new XElement("money", queryResponse?.data?.amountPaid.ToString()));
                        xele.Add(new XElement("pay_info", "嘉联_查询"));
                        xele.Add(new XElement("payment", GetPayType(queryResponse?.data?.tradeType)));
                        ncount = -1;
                    }
                    else if (queryResponse?.code == "0" && queryResponse?.data?.status == "02")
                    {
                        // With a pending "02", the round is used up and the method waits 2
                        // seconds. This wait happens even on the last round, so a single-round
                        // call still sleeps once before returning.
                        ncount--;
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponse?.msg + "_" + queryResponse?.code + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        // Any other reply ends the loop with the server's msg and code.
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponse?.msg + "_" + queryResponse?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        ncount = -1;
                    }
                }
            }
            catch (WebException ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + retMsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + retMsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(xdoc.ToString());
            return doc;
        }
        #endregion

        #region 收银机退款
        /// <summary>
        /// 收银机退款
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="refund_fee"></param>
        /// <param name="auth_type"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public System.Xml.XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
            XElement xele = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", xele));
            var retMsg = "";
            try
            {
                // When the refund cache reports this refund as already seen, no new refund is
                // sent. The method returns the polled query of this refund instead.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    //进入查询逻辑
                    return RefundInquire(refund_id, "", auth_type, "", true);
                }

                // The original order is oriMerOrderNo and the refund's own number is merOrderNo.
                // The amount sent is refund_fee, not the order total in money. No braCode is
                // included in this request.
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    { "oriMerOrderNo", order_id },
                    { "merOrderNo", refund_id },
                    { "amount",refund_fee.ToString() },
                    { "merCode", mch_id },
                };
                var signstr = getParamSrc(dic);
                dic.Add("sign", Sign(Newtonsoft.Json.JsonConvert.SerializeObject(signstr), PRIVATE_KEY, "UTF-8"));
                string bodyStr = Newtonsoft.Json.JsonConvert.SerializeObject(dic);
                NoPay.Submit.Log("JLPayV2", order_id + "======退款请求报文：" + bodyStr);

                // Refunds post to /order/refund with the same sorted-key signing as the other
                // requests.
                retMsg = HttpHelper.HttpPost(url + "/order/refund", bodyStr, null, null);

                NoPay.Submit.Log("JLPayV2", order_id + "======退款响应报文：" + retMsg);
                // An empty reply leaves the result unknown, so the refund is queried once by its
                // own number rather than reported as failed.
                if (string.IsNullOrEmpty(retMsg))
                {
                    return RefundInquire(refund_id, "", auth_type, "", false);
                }

                refundRelation refundRelation = Newtonsoft.Json.JsonConvert.DeserializeObject<refundRelation>(retMsg);
                // Status "04" or "05" with code "0" is success. The reported money is the amount
                // returned by the server.
                if (refundRelation?.code == "0" && (refundRelation?.data?.status == "04" || refundRelation?.data?.status == "05"))
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
                    xele = new XElement("RETURN_DATA");
                    xdoc.Root.Add(new XElement("BODY", xele));
                    xele.Add(new XElement("return_code", "SUCCESS"));
                    xele.Add(new XElement("return_msg", ""));
                    xele.Add(new XElement("order_id", order_id));
                    xele.Add(new XElement("pay_detail", ""));
                    xele.Add(new XElement("pay_nd", refundRelation?.data?.orderNo));
                    xele.Add(new XElement("money_type", "CNY"));
                    xele.Add(new XElement("money", refundRelation?.data?.amount.ToString()));
                    xele.Add(new XElement("pay_info", "嘉联_退款"));
                    xele.Add(new XElement("payment", GetPayType(refundRelation?.data?.tradeType)));
                }
                else
                {
                    // Pending status "02" is checked without requiring code "0" and leads to a
                    // single refund query, not a polling loop.
                    if (refundRelation?.data?.status == "02")
                    {
                        return RefundInquire(refund_id, "", auth_type, "", false);
                    }
                    // Any other reply becomes a refund failure carrying the server's msg and code.
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + refundRelation?.msg + "_" + refundRelation?.code + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // A network failure during a refund is reported as an error rather than queried,
                // so the caller must retry or query explicitly.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + retMsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + retMsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(xdoc.ToString());
            return doc;
        }



        #endregion

        #region 3.6 条码撤销
        /// <summary>
        /// 3.6 条码撤销
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <returns></returns>
        public System.Xml.XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
            XElement xele = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", xele));

            System.Xml.XmlDocument retDoc = new System.Xml.XmlDocument();
            retDoc.LoadXml(xdoc.ToString());
            return retDoc;
        }
        #endregion

        #region 其他方法
        #region 签名去空
        /// <param name="sArray"></param>
        /// <returns></returns>
        public static IDictionary<string, string> getParamSrc(Dictionary<string, string> sArray)
        {
            // Returns a copy with keys in ordinal order, which is the order the serializer then
            // writes when signing. For example, authCode, merOrderNo, amount, merCode and braCode
            // become amount, authCode, braCode, merCode, merOrderNo.
            IDictionary<string, string> dic = new Dictionary<string, string>();
            string[] arr = sArray.Keys.ToArray();
            // CompareOrdinal compares character codes, so uppercase sorts before lowercase:
            // merCode comes before merOrderNo because 'C' is below 'O'.
            Array.Sort(arr, (x, y) => { return string.CompareOrdinal(x, y); });
            foreach (string k in arr)
            {
                // Values are copied unchanged, including null or empty ones such as a missing
                // braCode. They are still part of the signed text.
                var value = sArray[k];
                dic.Add(k, value);
            }
            return dic;
        }
        #endregion

        #region 签名
        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="prestr"></param>
        /// <param name="key"></param>
        /// <param name="_input_charset"></param>
        /// <returns></returns>
        public static string Sign(string prestr, string key, string _input_charset)
        {
            // The signature string comes from RSAClass.RSAFromPkcs8.signWithRSASHA256, given the
            // JSON text, the configured key string and the charset name. Callers always pass
            // "UTF-8".
            return RSAClass.RSAFromPkcs8.signWithRSASHA256(prestr, key, _input_charset);

        }
        #endregion



        /// <summary>
        /// Maps the server's two-digit trade type to a method name; "07", null or any unlisted code
        /// becomes the generic "other" label. The final label then depends on authtype and
        /// isacronym.
        /// </summary>
        private string GetPayType(string payType)
        {
            string payname = "";
            switch (payType)
            {
                case "01":
                    payname = "银行卡借记卡";
                    break;
                case "02":
                    payname = "银行卡贷记卡";
                    break;
                case "03":
                    payname = "云闪付";
                    break;
                case "04":
                    payname = "QQ钱包";
                    break;
                case "05":
                    payname = "微信";
                    break;
                case "06":
                    payname = "支付宝";
                    break;
                case "08":
                    payname = "可伴";
                    break;
                case "09":
                    payname = "音信";
                    break;
                default:
                    payname = "其他";
                    break;
            }
            // The "018" payment-method flag overrides everything else and always returns one fixed
            // card label, whatever the trade type.
            if (authtype == "018")
            {
                return "嘉联刷卡";
            }
            // isacronym "0" puts the brand prefix before the method name, and "1" returns the
            // method name alone.
            if (isacronym == "0")
            {
                return "嘉联" + payname;
            }
            else if (isacronym == "1")
            {
                return payname;
            }
            else if (isacronym == "2")
            {
                // isacronym "2" hides the method behind one fixed brand label.
                return "嘉联支付";
            }
            else
            {
                // Any other isacronym value is itself printed as the label. Setting it to custom
                // text therefore shows that text for every payment.
                return isacronym;
            }
        }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public static string GetTimeStamp()
        {
            // Returns whole seconds since 1970-01-01 UTC as a decimal string. The fractional
            // seconds are rounded by Convert.ToInt64.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// KEY值写入TXT
        /// </summary>
        /// <param name="Key"></param>
        public void KeyTxtAdd(string Key, string filePathtext, bool isAdd = true)
        {
            try
            {
                // The name is relative to the application base directory, and ".txt" is always
                // appended, so "token" maps to token.txt next to the executable.
                string filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePathtext + ".txt");
                if (!File.Exists(filepath))
                {
                    // A new file is created and then written in full. With isAdd false, an
                    // existing file is left unchanged and the key is not stored.
                    File.Create(filepath).Close();
                    File.WriteAllText(filepath, Key);
                }
                else
                {
                    if (isAdd)
                    {
                        File.WriteAllText(filepath, Key);
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions from file access propagate to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// 读取TXT
        /// </summary>
        /// <param name="filePathtext"></param>
        /// <returns></returns>
        public string KeyTxtselect(string filePathtext)
        {
            try
            {
                string key_token = "";
                string filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePathtext + ".txt");
                if (File.Exists(filepath))
                {
                    // A missing file gives an empty string rather than an exception; an existing
                    // file is returned whole.
                    key_token = File.ReadAllText(filepath);
                }
                return key_token;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
