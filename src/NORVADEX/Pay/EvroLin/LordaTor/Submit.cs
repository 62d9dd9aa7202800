/*
 * Turns point-of-sale payment, card payment, order query, refund and balance requests into signed
 * calls on a LordaTor PaymentClient, and wraps each outcome in a WU_ROOT XmlDocument. The
 * constructor must run first. It decrypts a per-machine settings file and takes the merchant
 * credentials either from top-level elements or from a CodeRelation JSON list matched by store or
 * register code. It then builds the shared client that every request method uses. Each request
 * method fills a request object and signs it with md5Key through GenerateSign. It then logs the
 * request and the response, blocks on the async client call, and either adds SUCCESS fields under
 * BODY/RETURN_DATA or replaces the document with an error HEAD. Pay hands codes containing a colon
 * to CardPay, and CardPay answers network failures by polling Inquire.
 */
using LordaTor;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.LordaTor
{
    public class Submit
    {
        /// <summary>
        /// Created once at the end of the constructor from the resolved credentials. When the
        /// decrypted settings are null it stays null, and the later client call in each method then
        /// throws; the method's catch turns that into an error document.
        /// </summary>
        private PaymentClient client;
        private string shopChannel { get; set; }
        private string url { get; set; }
        /// <summary>
        /// Handed to PaymentClient only; this class signs requests with md5Key alone.
        /// </summary>
        private string aesSecret { get; set; }
        private string md5Key { get; set; }
        /// <summary>
        /// Read only inside the constructor, where it chooses whether CodeRelation entries are
        /// matched by register code or by store code.
        /// </summary>
        private string configType { get; set; }
        /// <summary>
        /// recorgan is the store code and device the register code; both matter only when a
        /// CodeRelation list is present. Any failure is rethrown as one exception, including a
        /// missing match or bad JSON. Its message joins the caught message and its inner message,
        /// so a misconfigured machine fails when the object is built, not on the first payment.
        /// </summary>
        public Submit(string recorgan, string device, string filename)
        {
            XElement myAppSettings = null;
            try
            {
                // Passes this machine's MAC address to the decryptor together with the file name.
                // A null result skips all setup below, leaving every credential unset, client null
                // and isacronym at its initial "1".
                myAppSettings = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (myAppSettings != null)
                {
                    shopChannel = myAppSettings.Element("shopChannel")?.Value;
                    aesSecret = myAppSettings.Element("aesSecret")?.Value;
                    md5Key = myAppSettings.Element("md5Key")?.Value;
                    url = myAppSettings.Element("url")?.Value;
                    // A missing or empty element gives "0"; otherwise the trimmed text is used.
                    // This overwrites the "1" field initializer and later decides what GetPayType
                    // writes into each success reply.
                    isacronym = myAppSettings.Element("isacronym") == null || string.IsNullOrEmpty(myAppSettings.Element("isacronym").Value) ? "0" : myAppSettings.Element("isacronym").Value.Trim();

                    // Uses the same default rule as isacronym. Only the exact value "1" switches
                    // matching to the register code; any other value, including the default "0",
                    // matches on the store code.
                    configType = myAppSettings.Element("configType") == null || string.IsNullOrEmpty(myAppSettings.Element("configType").Value) ? "0" : myAppSettings.Element("configType").Value.Trim();
                    // When present and non-empty, the JSON list overrides the three credentials
                    // read above, while url always comes from the top-level element. Example: with
                    // configType "0" and recorgan "S01", the entry whose Code is "S01" supplies
                    // shop_channel, aes_secret and md5_key.
                    string CodeRelation = myAppSettings.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(CodeRelation))
                    {
                        //需要重新取值
                        List<LordaTorCodeRelation> list = JsonConvert.DeserializeObject<List<LordaTorCodeRelation>>(CodeRelation);

                        LordaTorCodeRelation model = new LordaTorCodeRelation();
                        //configType 为1时 device对应code
                        if (configType == "1")
                        {
                            model = list.FirstOrDefault(x => x.Code == device);
                            if (model == null)
                            {
                                // Caught by the outer catch and rewrapped, so callers see the
                                // configuration-load prefix followed by this text and the register
                                // code that had no entry.
                                throw new Exception($"前置机未找到当前收银机 {device} 的商户配置信息,请检查支付配置");
                            }
                        }
                        else
                        {
                            model = list.FirstOrDefault(x => x.Code == recorgan);
                            if (model == null)
                            {
                                throw new Exception($"前置机未找到当前门店 {recorgan} 的商户配置信息,请检查支付配置");
                            }
                        }
                        shopChannel = model.shop_channel;
                        aesSecret = model.aes_secret;
                        md5Key = model.md5_key;
                    }
                    // Built with whatever values were resolved; the constructor does not check
                    // that any of them is non-empty.
                    client = new PaymentClient(shopChannel, aesSecret, md5Key, url);
                }
            }
            catch (Exception ee)
            {
                throw new Exception("加载配置出错,请检查" + ee.Message + ee.InnerException?.Message);
            }
        }

        /// <summary>
        /// Starts as "1" only until the constructor assigns it from settings. It keeps that value
        /// only when the decrypted settings are null.
        /// </summary>
        private string isacronym { get; set; } = "1";
        /// <summary>
        /// Round-trips the request through JSON into a dictionary, so the signed keys are the
        /// serialized property names. A null deserialization result falls back to an empty
        /// dictionary. Every caller assigns Sign from this result only after all other fields are
        /// set.
        /// </summary>
        private string GenerateSign(object request)
        {
            // 构建请求参数，根据实际请求参数对象转为字典
            string json = JsonConvert.SerializeObject(request);
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(json) ?? new Dictionary<string, object>();
            return CryptoHelper.GenerateSign(dic, md5Key);
        }
        /// <summary>
        /// Replaces every occurrence of the password in its JSON string form, quoted and escaped,
        /// with a quoted mask; for example 123456 is matched as "123456". Any other field whose
        /// value equals the password is masked too. An empty or null password leaves the JSON
        /// unchanged.
        /// </summary>
        private static string MaskPasswordForLog(object request, string password)
        {
            string json = JsonConvert.SerializeObject(request);
            if (string.IsNullOrEmpty(password))
            {
                return json;
            }
            return json.Replace(JsonConvert.SerializeObject(password), "\"******\"");
        }
        /// <summary>
        /// 正扫
        /// </summary>
        /// <param name="auth_type">0 主扫 1 反扫</param>
        /// <param name="order_id">订单编号</param>
        /// <param name="subject">交易说明</param>
        /// <param name="money">交易的金额，以分为单位</param>
        /// <param name="discountableMoney">可参与优惠金额，以分为单位，微信和支付宝必填 其他选填</param>
        /// <param name="auth_code">授权码信息，如果是扫码付款则是用户展现的付款码信息</param>
        /// <param name="rec_organ">门店号</param>
        /// <param name="rec_device">收银机号</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="goods_info">商品列表</param>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Success template: HEAD stays empty and results go into BODY/RETURN_DATA. Error
            // branches replace the whole document with one carrying TYPE, CODE, TITLE and MESSAGE
            // in HEAD and an empty BODY. The same pattern is used by the other request methods.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            //添加BODY子节点
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));
            string msg = "";
            try
            {
                // A colon marks a card number and password pair, such as cardNo:pwd, which CardPay
                // handles with its own request type and network fallback. Anything else is sent as
                // a scanned payment code. A null auth_code throws here and ends in the generic
                // error document.
                if (auth_code.Contains(":"))
                {
                    return CardPay(auth_type, order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, ref pr);
                }
                // money is in fen, and dividing it as a decimal gives yuan text in the current
                // culture. For example, 1234 becomes "12.34" and 100 becomes "1". Timestamp is
                // whole Unix seconds.
                var request = new ScanPayRequest
                {
                    StoreId = rec_organ,
                    PosId = rec_device,
                    OrderId = order_id,
                    Code = auth_code,
                    OrderPrice = (Convert.ToDecimal(money) / 100).ToString(),
                    Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString(),
                    Describe = subject,
                    BusiType = "00"
                };
                // Signed only after every other field is set; a field changed after this line
                // would not be covered by the Sign value computed here.
                request.Sign = this.GenerateSign(request);
                #region 记录日志
                NoPay.Submit.Log("LordaTor", $"{order_id}===========支付请求参数：{JsonConvert.SerializeObject(request)}");
                #endregion
                // The Result property blocks this thread and rethrows task failures wrapped in
                // AggregateException, so such failures reach the general catch below rather than
                // the WebException branch.
                var response = this.client.ScanPayAsync(request).Result;
                #region 记录日志
                NoPay.Submit.Log("LordaTor", $"{order_id}===========支付响应参数：{JsonConvert.SerializeObject(response)}");
                #endregion
                // Only Code "200" counts as success. The platform order id from Data.OrderId
                // becomes pay_nd, and money is echoed back in fen exactly as received.
                if (response.Code == "200")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("return_msg", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", response.Data.OrderId));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", money.ToString()));
                    body.Add(new XElement("pay_info", "海狸"));
                    body.Add(new XElement("payment", GetPayType()));
                }
                else
                {
                    // Error documents also carry CODE 200. They differ from success by the filled
                    // HEAD and by an empty BODY with no return_code.
                    xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>支付失败,三方接口报错:{response.Message}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                #region 记录日志
                // Logs and reports a network failure. Unlike CardPay, this path does not query the
                // order state afterwards.
                NoPay.Submit.Log("CQRCBRSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                #endregion
                PayRecord.QueryRecord query = new PayRecord.QueryRecord();
                // SecurityElement.Escape turns <, >, &, quotes and apostrophes into entities, so
                // exception text cannot break the Parse call.
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>客户端网络异常:{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The XDocument is serialized and loaded again so that callers receive a System.Xml
            // XmlDocument.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }
        /// <summary>
        /// 刷卡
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
        public XmlDocument CardPay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code,
            string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            //添加BODY子节点
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));
            string msg = "";
            try
            {
                //authcode
                string cardNo = "";
                string cardPwd = "";
                // Split keeps empty parts. So "1234:" gives an empty password, and "1234:ab:c"
                // gives password "ab" with "c" dropped. Without a colon both values stay empty,
                // though Pay routes only colon-bearing codes here.
                if (auth_code.Contains(":"))
                {
                    List<string> trackArreay = auth_code.Split(':').ToList();
                    cardNo = trackArreay[0];
                    cardPwd = trackArreay[1];
                }
                var request = new CardPayRequest
                {
                    StoreId = rec_organ,
                    PosId = rec_device,
                    OrderId = order_id,
                    CardNo = cardNo,
                    CardPwd = cardPwd,
                    OrderPrice = (Convert.ToDecimal(money) / 100).ToString(),
                    Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString(),
                    Describe = subject,
                    BusiType = "00"
                };
                request.Sign = this.GenerateSign(request);
                #region 记录日志
                // The password is masked only in this log line; the signed request sent below
                // still carries the real password.
                NoPay.Submit.Log("LordaTor", $"{order_id}===========刷卡支付请求参数：{MaskPasswordForLog(request, cardPwd)}");
                #endregion
                // GetAwaiter().GetResult() rethrows the original exception without wrapping it, so
                // a WebException or HttpRequestException from the client reaches the network
                // filter below.
                var response = client.CardPayAsync(request).GetAwaiter().GetResult();
                #region 记录日志
                NoPay.Submit.Log("LordaTor", $"{order_id}===========刷卡支付响应参数：{JsonConvert.SerializeObject(response)}");
                #endregion
                if (response.Code == "200")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("return_msg", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", response.Data.OrderId));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", money.ToString()));
                    // Card payments also report the remaining card balance taken from the
                    // response.
                    body.Add(new XElement("balance", response.Data.CardBalance));
                    body.Add(new XElement("pay_info", "海狸"));
                    body.Add(new XElement("payment", GetPayType()));
                }
                else
                {
                    xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>刷卡支付错误</TITLE><MESSAGE>支付失败,三方接口报错:{response.Message}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex) when (ex is WebException || ex is System.Net.Http.HttpRequestException)
            {
                #region 记录日志
                NoPay.Submit.Log("CQRCBRSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                #endregion
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>刷卡支付内部错误</TITLE><MESSAGE>客户端网络异常:{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                PayRecord.QueryRecord query = new PayRecord.QueryRecord();
                // After a network failure the charge may or may not have gone through, so the
                // order is polled by merchant order id with isFor set to true. That means
                // LMPollingTimes tries, 45 by default, two seconds apart. The query's document is
                // what gets returned, and the store id is passed empty.
                return this.Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>刷卡支付内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }

        /// <summary>
        /// 订单查询接口
        /// </summary>
        /// <param name="order_id">前置全局流+流水号+日期 订单编号</param>
        /// <param name="pay_nd">支付平台流水号 </param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false, int type = 0)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            //添加BODY子节点
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));
            string msg = "";
            try
            {
                // Without isFor, a single query is made. With it, the count comes from the
                // LMPollingTimes app setting, or 45 when that is unset or empty; 45 tries wait 44
                // times, about 88 seconds plus call time. A non-numeric setting throws and gives
                // the internal-error document. A count of 0 or less skips the loop and returns the
                // empty template.
                int pollCount = 1;
                if (isFor)
                {
                    string LMPollingTimes = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                    pollCount = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                }
                // A paid reply ends the loop; any other reply is retried every two seconds until
                // the count runs out, and the last failure reply is returned.
                for (int i = 1; i <= pollCount; i++)
                {
                    // A fresh timestamp and signature are made on every pass, so each retry is a
                    // newly signed request.
                    var request = new QueryOrderRequest
                    {
                        StoreId = rec_organ,
                        //订单号和订单id必填一个
                        OutOrderId = order_id,
                        Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString()
                    };
                    request.Sign = this.GenerateSign(request);
                    #region 记录日志
                    NoPay.Submit.Log("LordaTor", $"{order_id}===========查询请求参数：{JsonConvert.SerializeObject(request)}");
                    #endregion
                    var response = client.QueryOrderAsync(request).Result;
                    #region 记录日志
                    NoPay.Submit.Log("LordaTor", $"{order_id}===========查询响应参数：{JsonConvert.SerializeObject(response)}");
                    #endregion
                    // The && checks Code before Data is read, so a non-200 reply never touches
                    // Data. Only Status 12 together with Code "200" is treated as paid here.
                    if (response.Code == "200" && response.Data.Status == 12)
                    {
                        // Rebuilt from scratch because an earlier pass may already have replaced
                        // xdoc with an error document. The money field here is Data.OrderPrice as
                        // the platform returns it, not the fen amount used in Pay.
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        //添加BODY子节点
                        body = new XElement("RETURN_DATA");
                        xdoc.Root.Add(new XElement("BODY", body));
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("return_msg", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_detail", ""));
                        body.Add(new XElement("pay_nd", response.Data.OrderId));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", response.Data.OrderPrice));
                        body.Add(new XElement("pay_info", "海狸卡_查询"));
                        body.Add(new XElement("payment", GetPayType()));
                        // Setting the bound to -1 makes the loop condition false on the next
                        // check, ending polling without a break.
                        pollCount = -1;
                    }
                    else
                    {
                        xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:{response.Message}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // Skipping the wait after the last try lets the final failure return at
                        // once.
                        if (i < pollCount) System.Threading.Thread.Sleep(2000);
                    }
                }
            }
            catch (WebException ex)
            {
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">退款订单编号</param>
        /// <param name="order_id">原订单订单号</param>
        /// <param name="pay_nd">平台储值退款没用 微信退款时可用来区分是否小程序退</param>
        /// <param name="money">原交易金额，以分为单位</param>
        /// <param name="refund_fee">退款金额，以分为单位</param>
        /// <param name="auth_type">支付类型  退款时可用来区分是否小程序退</param>
        /// <param name="rec_organ">门店号</param>
        /// <param name="rec_device">收银机号</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="reason">退款原因</param>
        /// <param name="goods_info">商品列表，json数组</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason, string goods_info)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            //添加BODY子节点
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));
            string msg = "";
            try
            {
                // RefundOrderId carries refund_id. The amount is refund_fee converted from fen in
                // the same way as in Pay, for example 250 becomes "2.5".
                var request = new RefundRequest
                {
                    //交易的门店ID（平台由各渠道商统一分配）
                    StoreId = rec_organ,
                    //交易的终端ID（平台由各渠道商统一分配）
                    PosId = rec_device,
                    //商户交易流水订单号
                    OutOrderId = order_id,
                    //平台交易流水订单号(商户交易流水订单号和平台交易流水订单号二选一，两者与必填至少填一个)
                    RefundOrderId = refund_id,
                    //退款金额，以分为单位
                    RefundPrice = (Convert.ToDecimal(refund_fee) / 100).ToString(),
                    //交易时间（时间戳 Unix 时间戳, 以 1970 年 1 月 1 日为起点, 到交易时刻所经历的总秒数）
                    Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString()
                };
                request.Sign = this.GenerateSign(request);
                #region 记录日志
                NoPay.Submit.Log("LordaTor", $"{order_id}===========退款请求参数：{JsonConvert.SerializeObject(request)}");
                #endregion
                var response = client.RefundOrderAsync(request).Result;
                #region 记录日志
                NoPay.Submit.Log("LordaTor", $"{order_id}===========退款响应参数：{JsonConvert.SerializeObject(response)}");
                #endregion
                // Status 12 on the refund reply is final success. Any other status with Code "200"
                // triggers exactly one refund query, with no retry, before the result is decided.
                if (response.Code == "200" && response.Data.Status == 12)
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("return_msg", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", response.Data.RefundOrderId));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", response.Data.RefundPrice));
                    body.Add(new XElement("pay_info", "海狸_退款"));
                    body.Add(new XElement("payment", GetPayType()));
                }
                else if (response.Code == "200" && response.Data.Status != 12)
                {
                    //退款查询
                    var queryrequest = new QueryRefundRequest
                    {
                        //交易的门店ID（平台由各渠道商统一分配）
                        StoreId = rec_organ,
                        //外部的原订单ID
                        OutOrderId = order_id,
                        //退款订单ID（侧原路退单）
                        RefundOrderId = refund_id,
                        //交易时间（时间戳 Unix 时间戳, 以 1970 年 1 月 1 日为起点, 到交易时刻所经历的总秒数）
                        Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString()
                    };
                    queryrequest.Sign = this.GenerateSign(queryrequest);
                    #region 记录日志
                    NoPay.Submit.Log("LordaTor", $"{order_id}===========退款查询请求参数：{JsonConvert.SerializeObject(queryrequest)}");
                    #endregion
                    var queryresponse = client.QueryRefundOrderAsync(queryrequest).Result;
                    #region 记录日志
                    NoPay.Submit.Log("LordaTor", $"{order_id}===========退款查询响应参数：{JsonConvert.SerializeObject(queryresponse)}");
                    #endregion
                    if (queryresponse.Code == "200" && queryresponse.Data.Status == 12)
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("return_msg", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", queryresponse.Data.OutRefundOrderId));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", queryresponse.Data.RefundPrice));
                        body.Add(new XElement("pay_info", "海狸_退款查询"));
                        body.Add(new XElement("payment", GetPayType()));
                    }
                    else
                    {
                        xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款错误</TITLE><MESSAGE>退款失败,三方接口报错:{queryresponse.Message}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    // A non-200 refund reply fails straight away, without a refund query.
                    xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款错误</TITLE><MESSAGE>退款失败,三方接口报错:{response.Message}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }
        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="auth_type">1:反扫全流程撤销 2:小程序支付撤销</param>
        /// <param name="order_id">交易订单号</param>
        /// <param name="rec_organ">门店号</param>
        /// <param name="rec_device">收银机号</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="pay_nd">支付方设备上产生的订单号</param>
        /// <param name="cancel_Id">冲正ID</param>
        /// <param name="money">原交易金额,以分为单位，目前没用</param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man,
            string pay_nd, string cancel_Id, int money)
        {
            // Builds and returns the bare template with empty HEAD and RETURN_DATA; no client call
            // is made and no parameter is read.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }
        /// <summary>
        /// 余额查询
        /// </summary>
        /// <param name="order_id">交易订单号</param>
        /// <param name="rec_organ">门店号</param>
        /// <param name="CardId">卡号</param>
        /// <param name="OldPwd">密码</param>
        /// <returns></returns>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {

            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));
            string msg = "";
            try
            {
                // A colon-joined CardId overrides OldPwd: for example, "8800:123" gives card 8800
                // and password 123. Without a colon, OldPwd is used as passed.
                if (CardId.Contains(":"))
                {
                    List<string> trackArr = CardId.Split(':').ToList();
                    CardId = trackArr[0];
                    OldPwd = trackArr[1];
                }

                // PosId is filled from order_id here, not from a register code.
                var request = new QueryCardBalanceRequest
                {
                    StoreId = rec_organ,
                    PosId = order_id,
                    CardNo = CardId,
                    CardPwd = OldPwd,
                    Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString(),
                    BusiType = "00"
                };
                request.Sign = this.GenerateSign(request);
                #region 记录日志
                NoPay.Submit.Log("LordaTor", $"{order_id}===========余额查询请求参数：{MaskPasswordForLog(request, OldPwd)}");
                #endregion
                var response = client.QueryCardBalanceAsync(request).Result;
                #region 记录日志
                NoPay.Submit.Log("LordaTor", $"{order_id}===========余额查询响应参数：{JsonConvert.SerializeObject(response)}");
                #endregion
                // Only Code is checked. pay_nd echoes the card number and money is Data.Balance as
                // returned. This reply uses a MESSAGE element where the others use return_msg, and
                // payment is fixed text instead of GetPayType.
                if (response.Code == "200")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", CardId));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", response.Data.Balance));
                    body.Add(new XElement("pay_info", "海狸"));
                    body.Add(new XElement("payment", "海狸"));
                }
                else
                {
                    xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>余额错误</TITLE><MESSAGE>{response.Message}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // Every exception, network ones included, ends here, because this method has no
                // separate network branch.
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>余额查询内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }

        /// <summary>
        /// Gives whole seconds since the Unix epoch in UTC. Convert.ToInt64 rounds rather than
        /// truncates, so the result can be one more than ToUnixTimeSeconds: at 1.6 seconds past a
        /// second it gives 2 where the requests' timestamps give 1.
        /// </summary>
        public string GetTimeStamp()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds)
                .ToString();
        }

        #region 签名参出去
        //请求数据 根据字典排序的值
        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            // Keys are sorted ascending with the default culture-aware string comparer and joined
            // as key=value&, with the trailing & removed; for example, {b:2, a:1} gives "a=1&b=2".
            // An empty map makes Substring get length -1 and throw, and a null value throws at
            // ToString.
            var vDic = from objDic in paramsMap orderby objDic.Key ascending select objDic;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in vDic)
            {
                string key = kvp.Key;
                string value = kvp.Value.ToString();
                sb.Append(key + "=" + value + "&");
            }
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }
        /// <summary>
        /// 生成指定位数随机数
        /// </summary>
        /// <param name="lenth"></param>
        /// <returns></returns>
        private string GetNonceStr(int lenth)
        {
            // Each character is drawn from 36 symbols, the ten digits and the lowercase letters. A
            // length of 0 or less returns the empty string.
            string context = "";
            Random rand = new Random();
            char[] charContext = "0123456789abcdefghijklmnopqrstuvwxyz".ToCharArray();
            for (int i = 0; i < lenth; i++)
            {
                context += charContext[(rand.Next() % charContext.Length)];
            }
            return context;
        }
        #endregion
        #region 生成签名
        /// <summary>
        /// 生成签名
        /// </summary>
        /// <param name="dic">支付参数</param>
        /// <param name="key">商户密钥</param>
        /// <returns></returns>
        public static string GenerateRsaSign(Dictionary<string, string> dic, string key)
        {
            try
            {
                // Sorts the keys through SortedDictionary and skips the "sign" key and empty
                // values. It joins the rest as key=value with &, then returns the HMAC-SHA256 of
                // that UTF-8 text, keyed by the UTF-8 bytes of key, as 64 lowercase hex
                // characters. Example: {b:"2", a:"1", c:"", sign:"x"} signs "a=1&b=2". A null
                // dictionary or key throws inside and is rewrapped with the failure message.
                var orderedDic = new SortedDictionary<string, string>(dic);
                var stringBuilder = new System.Text.StringBuilder();

                foreach (var item in orderedDic)
                {
                    if (item.Key == "sign" || string.IsNullOrEmpty(item.Value))
                        continue;
                    stringBuilder.Append(item.Key + "=" + item.Value + "&");
                }
                // The guard leaves an all-skipped input as the empty string instead of removing a
                // character from an empty builder.
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Remove(stringBuilder.Length - 1, 1); // 去除最后一个 "&"
                }

                using (var hmacsha256 = new System.Security.Cryptography.HMACSHA256(System.Text.Encoding.UTF8.GetBytes(key)))
                {
                    var hashBytes = hmacsha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(stringBuilder.ToString()));
                    return BytesToHex(hashBytes);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("生成签名失败", ex);
            }
        }
        /// <summary>
        /// 将字节数组转换为十六进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static string BytesToHex(byte[] bytes)
        {
            // Writes two lowercase hex digits per byte, so 0x0A becomes "0a", and the builder is
            // sized to exactly twice the byte count.
            StringBuilder builder = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                builder.AppendFormat("{0:x2}", b);
            }
            return builder.ToString();
        }
        #endregion
        private string GetPayType()
        {
            // Only "2" maps to the fixed payment name. Any other value, including the default "0",
            // is returned verbatim as the payment field.
            if (isacronym == "2")
            {
                return "海狸支付";
            }
            else
            {
                return isacronym;
            }
        }
    }
}
