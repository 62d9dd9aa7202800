/*
 * Carries out pay, status-query and refund requests against one payment gateway and reports each
 * outcome as an XmlDocument with a WU_ROOT/HEAD/BODY layout. The constructor decrypts a
 * per-machine config and picks the store's merchant identifiers. Each request is then a dictionary
 * signed by HZSign with the pfx certificate, serialized to JSON and sent through
 * HttpHelper.HttpPost. Pay registers the terminal through MispayActive, sends the payment, and
 * takes its answer from polling Inquire. A successful Inquire stores the original transaction time
 * in Redis database 13 under order_id + "_HZPay", and Refund reads it back, sending the current
 * time when that key is empty. Success fills RETURN_DATA; failures replace the document with a
 * HEAD holding TYPE, CODE, TITLE and MESSAGE.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.HZPay.Model;
using NORVADEX.Pay.EvroLin.PayRecord;
using Utility.StackExchangeRedis;
using Utils;
using static NORVADEX.Pay.EvroLin.NoPay.Submit;


namespace NORVADEX.Pay.EvroLin.HZPay
{
    public class Submit
    {
        #region 私有变量


        /// <summary>
        /// Gateway settings from the decrypted config. certId, merId and offlineNo can be replaced
        /// per store from CodeRelation, while url, certname and certpassword are shared by all
        /// stores.
        /// </summary>
        private string certId { get; set; }
        private string certname { get; set; }
        private string certpassword { get; set; }
        private string merId { get; set; }
        private string offlineNo { get; set; }
        private string url { get; set; }

        /// <summary>
        /// The store code padded to eight characters. It is sent as terminalId or termId, and as
        /// merName during terminal registration.
        /// </summary>
        private string terminalId { get; set; }


        private List<CodeRelation> CodeRelationList { get; set; }


        /// <summary>
        /// Selects the label style in GetPayType. This "1" only survives when DecryptFile returns
        /// null, because a loaded config without a non-empty isacronym element sets "0".
        /// </summary>
        private string isacronym { get; set; } = "1";
        #endregion


        #region 公共方法

        #region 构造函数

        /// <summary>
        /// Throws when the config cannot be read or has no CodeRelation entry for recorgan. If
        /// DecryptFile returns null instead, only terminalId is set.
        /// </summary>
        public Submit(string recorgan, string filename, string Rec_device)
        {
            XElement x = null;

            try
            {
                x = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (x != null)
                {
                    isacronym = x.Element("isacronym") == null || string.IsNullOrEmpty(x.Element("isacronym").Value) ? "0" : x.Element("isacronym").Value.Trim();
                    certId = x.Element("certId")?.Value;
                    url = x.Element("url")?.Value;
                    merId = x.Element("merId")?.Value;
                    certname = x.Element("certname")?.Value;
                    certpassword = x.Element("certpassword")?.Value;
                    offlineNo = x.Element("offlineNo")?.Value;
                    // CodeRelation holds a JSON array of per-store entries. When present, the
                    // first entry whose Code equals recorgan overrides the three identifiers, so
                    // the first match wins on duplicates. When it is missing or empty, the
                    // top-level certId, merId and offlineNo serve every store.
                    var CodeRelation = x.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(CodeRelation))
                    {
                        List<CodeRelation> models = JsonConvert.DeserializeObject<List<CodeRelation>>(CodeRelation);
                        this.CodeRelationList = models;
                        CodeRelation relation = models.FirstOrDefault(item => item.Code == recorgan);
                        if (relation == null)
                        {
                            // A configured list without this store is an error rather than a
                            // fallback to the top-level identifiers.
                            throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }
                        certId = relation.certId;
                        merId = relation.merId;
                        offlineNo = relation.offlineNo;

                    }

                }
                // Left-pads the store code with zeros to eight characters, so "1234" becomes
                // "00001234"; codes of eight or more characters are kept as they are. A null
                // recorgan fails here and is rewrapped below.
                terminalId = recorgan.PadLeft(8, '0');
            }
            catch (Exception ex)
            {
                // The rethrown message is the load-error prefix followed by the original and any
                // inner message.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }


        #endregion


        #region 终端上报

        /// <summary>
        /// Registers the terminal with the gateway; Pay calls this before every payment. It returns
        /// an empty string when the gateway accepts the terminal or reports it as already
        /// registered. The terminalId parameter, not the field, fills both terminalId and merName.
        /// auth_type here is the channel code chosen by Pay: "00", "01" or "02". Any other
        /// rejection throws with respMsg, which Pay turns into its internal-error reply.
        /// </summary>
        public string MispayActive(string terminalId, string auth_type)
        {
            string responseData = @"";

            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "encoding", "UTF-8" },
                { "sdkAppId", "201701" },
                { "certId", certId },
                { "txnType", "1000" },
                { "txnSubType", "100015" },
                { "aesWay", "04" },
                { "merId", merId },
                { "channelType", auth_type },
                { "operationId", "00"},
                { "terminalType", "11" },
                { "terminalState", "00" },
                { "txnOrderTime",  DateTime.Now.ToString("yyyyMMddHHmmss") },
                { "terminalAddress","示例省-示例市-示例区-示例大厦"},
                { "merName", terminalId },
                { "terminalId", terminalId },
                { "chnlType", "01" }
            };
            // Only channel "02", used by Pay's "005" branch, carries offlineNo.
            if (auth_type == "02")
            {
                parameters.Add("offlineNo", offlineNo);
            }
            // Signs with cert\ + certname under the application base directory. Signing happens
            // before signAture is added, so the signature covers every other non-empty field.
            string singStr = new HZSign().Sign(AppDomain.CurrentDomain.BaseDirectory + @"cert\" + certname, certpassword, parameters);
            parameters.Add("signAture", singStr);
            string encrypMessage = JsonConvert.SerializeObject(parameters);
            Log("HZPay", "======终端上报请求报文：" + encrypMessage);
            responseData = HttpHelper.HttpPost(url, encrypMessage, null);
            Log("HZPay", "======终端上报响应报文：" + responseData);
            MispayActiveResponse model = JsonConvert.DeserializeObject<MispayActiveResponse>(responseData);
            // A code other than "0000" is still accepted when respMsg equals or contains one of
            // the two already-registered messages. This lets a repeat registration of the same
            // terminal go through without blocking payment.
            if (model?.respCode != "0000")
            {
                if (model?.respMsg != "该终端已申请成功" && !model.respMsg.Contains("该终端号已存在"))
                {
                    Log("HZPay", "======终端上报失败报文：" + encrypMessage + responseData);
                    throw new Exception(model?.respMsg);
                }
            }
            return "";
        }

        #endregion 终端上报

        /// <summary>
        /// Supports auth_type "001", "002" and "005". Each branch registers the terminal with its
        /// own channel code and adds its own transaction-type fields before the shared fields are
        /// appended. The result never comes from the pay reply itself. It is the XmlDocument from
        /// polling Inquire, or an internal-error document when registration or signing fails, or
        /// when auth_type is unsupported.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, Int32 money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", returnData));

            string responseData = "";
            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "encoding", "UTF-8" },
                    { "sdkAppId", "201701" },
                    { "certId", this.certId},
                };
                //001--刷卡
                if (auth_type == "001")
                {
                    // Because registration runs first, a registration failure stops the payment
                    // before any pay request is sent.
                    MispayActive(terminalId, "01");
                    parameters.Add("txnType", "1006");
                    parameters.Add("txnSubType", "100608");
                    parameters.Add("txnAccType", "02");
                    parameters.Add("terminalId", terminalId);
                    parameters.Add("txnAuthCode", auth_code);
                }
                else if (auth_type == "002")
                {
                    MispayActive(terminalId, "00");
                    parameters.Add("txnType", "1007");
                    parameters.Add("txnSubType", "100701");
                    parameters.Add("txnAccType", "03");
                    parameters.Add("terminalId", terminalId);
                    parameters.Add("txnAuthCode", auth_code);
                }
                else if (auth_type == "005")
                {
                    MispayActive(terminalId, "02");
                    parameters.Add("txnType", "1027");
                    parameters.Add("txnSubType", "102701");
                    parameters.Add("txnAccType", "04");
                    // This branch names its fields termId and qrNo, where the other two branches
                    // use terminalId and txnAuthCode.
                    parameters.Add("termId", terminalId);
                    parameters.Add("qrNo", auth_code);
                }
                else
                {
                    throw new Exception("暂不支持当前支付方式");
                }
                parameters.Add("txnCcyType", "156");
                parameters.Add("aesWay", "04");
                parameters.Add("merId", this.merId);
                parameters.Add("txnOrderId", order_id);
                parameters.Add("txnOrderTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                parameters.Add("txnOrderBody", "支付");
                // money is sent as its integer string, e.g. 1250 becomes "1250".
                parameters.Add("txnAmt", money.ToString());

                parameters.Add("terminalType", "11");
                string singStr = new HZSign().Sign(AppDomain.CurrentDomain.BaseDirectory + @"cert\" + certname, certpassword, parameters);
                parameters.Add("signAture", singStr);
                string encrypMessage = JsonConvert.SerializeObject(parameters);
                Log("HZPay", order_id + "======支付请求报文：" + encrypMessage);
                responseData = HttpHelper.HttpPost(url, encrypMessage, null);
                Log("HZPay", order_id + "======支付响应报文：" + responseData);
                // The pay reply is only logged. Inquire with isFor=true polls until the order
                // succeeds or the attempts run out, so this call can block for about two seconds
                // per failed attempt.
                return Inquire(order_id, "", auth_type, "", true);

            }
            catch (System.Net.WebException ex)
            {
                // A network failure in the pay step still ends in the same polling query rather
                // than in an error reply.
                Log("CQRCBRSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                QueryRecord qr = new QueryRecord();
                return Inquire(order_id, "", auth_type, "", true);

            }
            catch (System.Exception ex)
            {
                Log("HZPay_Err", order_id + "======支付请求异常报文" + JsonConvert.SerializeObject(ex));
                // SecurityElement.Escape turns characters such as < and & into entities, so "a<b"
                // becomes "a&lt;b" and the concatenated text stays parseable.
                xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseData) + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }



        /// <summary>
        /// Queries the gateway for the state of the order or refund whose id is order_id. With
        /// isFor false it makes one attempt, as Refund uses it; with isFor true it polls, as Pay
        /// uses it. On success, pay_nd is taken from origRespTxnSsn, and Refund later expects that
        /// value back as its pay_nd.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", returnData));

            string responseData = "";
            try
            {
                int pollingTimes = 1;
                if (isFor)
                {
                    //获取配置文件中的轮询次数
                    string pollingTimesString = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // The attempt count comes from LMPollingTimes, or 45 when the setting is unset
                    // or empty. A non-numeric value throws and ends in the internal-error reply.
                    // Zero or a negative value skips the loop and returns the initial document,
                    // whose RETURN_DATA is empty and has no return_code.
                    pollingTimes = Convert.ToInt32(string.IsNullOrEmpty(pollingTimesString) ? "45" : pollingTimesString);
                }
                while (pollingTimes > 0)
                {
                    // Each attempt gets a new 32-character hex txnOrderId and a new timestamp, so
                    // every query is a separately signed request. origTxnOrderId carries the order
                    // being asked about.
                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        { "encoding", "UTF-8" },
                        { "sdkAppId", "201701" },
                        { "certId",this.certId},
                        {"txnType","1009"},
                        {"txnSubType","100900"},
                        {"merId",merId},
                        {"origTxnOrderId",order_id},
                        {"txnOrderId",Guid.NewGuid().ToString().Replace("-","")},
                        {"txnOrderTime",DateTime.Now.ToString("yyyyMMddHHmmss")},
                        {"terminalType","11" },
                    };
                    string singStr = new HZSign().Sign(AppDomain.CurrentDomain.BaseDirectory + @"cert\" + certname, certpassword, parameters);
                    parameters.Add("signAture", singStr);
                    string encrypMessage = JsonConvert.SerializeObject(parameters);
                    Log("HZPay", order_id + "======查询请求报文：" + encrypMessage);
                    responseData = HttpHelper.HttpPost(url, encrypMessage, null);
                    Log("HZPay", order_id + "======查询响应报文：" + responseData);
                    queryResponse model = JsonConvert.DeserializeObject<queryResponse>(responseData);
                    if (model?.respCode == "0000")
                    {
                        // && binds tighter than ||, so this accepts any of three
                        // origRespCode/orderStat pairs: "0000"/"00", "00"/"00" or "0001"/"01". The
                        // outer respCode must also be "0000".
                        if (model?.origRespCode == "0000" && model?.orderStat == "00" || (model?.origRespCode == "00" && model?.orderStat == "00" || (model?.origRespCode == "0001" && model?.orderStat == "01")))
                        {
                            // The reported amount is origSettleAmt for every txnType except
                            // "1027", which reports origTxnAmt instead.
                            string orig_txn_amt = model?.txnType != "1027" ? model?.origSettleAmt : model?.origTxnAmt;

                            // Only the first successful query stores origRespTxnTime, so later
                            // queries never overwrite the time that Refund sends.
                            if (string.IsNullOrWhiteSpace(new CsRedisHelper(13).StringGet(order_id + "_HZPay")))
                            {
                                new CsRedisHelper(13).StringSet(order_id + "_HZPay", model?.origRespTxnTime);
                            }
                            // The document is rebuilt so that a failure HEAD from an earlier
                            // attempt does not remain in the success reply.
                            xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                            returnData = new XElement("RETURN_DATA");
                            xdoc.Root.Add(new XElement("BODY", returnData));

                            returnData.Add(new XElement("return_code", "SUCCESS"));
                            returnData.Add(new XElement("return_msg", ""));
                            returnData.Add(new XElement("order_id", order_id));
                            returnData.Add(new XElement("pay_detail", ""));
                            returnData.Add(new XElement("pay_nd", model?.origRespTxnSsn));
                            returnData.Add(new XElement("money_type", "CNY"));
                            returnData.Add(new XElement("money", orig_txn_amt));
                            returnData.Add(new XElement("pay_info", "杭州银行_查询"));
                            returnData.Add(new XElement("payment", GetPayType(model?.txnType)));

                            // Setting -1 ends the loop at once instead of using up the remaining
                            // attempts.
                            pollingTimes = -1;
                        }
                        else
                        {
                            pollingTimes--;
                            // Each failed attempt replaces the reply with a failure HEAD, so when
                            // attempts run out the caller sees the last gateway messages.
                            xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + model?.respMsg + " " + model?.origRespMsg + "；" + model?.respCode + " " + model?.orderStat + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭" + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            // The pause follows every failed attempt, including the last. With the
                            // default 45 attempts, an order that never succeeds spends 45 × 2 s =
                            // 90 s sleeping, plus up to 45 request timeouts.
                            System.Threading.Thread.Sleep(2000);
                        }
                    }
                    else
                    {
                        pollingTimes--;
                        xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + model?.respMsg + " " + model?.origRespMsg + "；" + model?.respCode + " " + model?.orderStat + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭" + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        System.Threading.Thread.Sleep(2000);
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseData) + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (System.Exception ex)
            {
                Log("HZPay_Err", order_id + "======查询请求异常报文" + JsonConvert.SerializeObject(ex));
                xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseData) + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="money"></param>
        /// <param name="refund_fee"></param>
        /// <param name="rec_organ"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, Int32 refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" /></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", returnData));
            string responseData = "";
            try
            {
                #region 相同退款单号跳过调用接口
                if (RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    // When RefundCache reports this refund as already seen, no refund is sent.
                    // Instead, a single query by refund_id reports its state, since refund_id was
                    // the refund's own txnOrderId.
                    return Inquire(refund_id, pay_nd, auth_type, "", false);
                }
                #endregion 相同退款单号跳过调用接口
                // If Inquire never stored a time for this order, the current local time in
                // yyyyMMddHHmmss form is sent as origRespTxnTime.
                string orig_txn_time = new CsRedisHelper(13).StringGet(order_id + "_HZPay");
                orig_txn_time = string.IsNullOrWhiteSpace(orig_txn_time) ? DateTime.Now.ToString("yyyyMMddHHmmss") : orig_txn_time;
                // refund_id becomes this request's txnOrderId. pay_nd, the gateway serial returned
                // by Inquire, identifies the original payment together with order_id, and
                // refund_fee is the amount sent.
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "encoding", "UTF-8" },
                    { "sdkAppId", "201701" },
                    { "certId",this.certId},
                    {"txnType","1008"},
                    {"txnSubType","100800"},
                    {"aesWay","04"},
                    {"merId",merId},
                    {"txnOrderId",refund_id},
                    {"txnOrderTime",DateTime.Now.ToString("yyyyMMddHHmmss")},
                    { "origTxnOrderId", order_id },
                    { "txnAmt", refund_fee.ToString()},
                    { "txnCcyType", "156"},
                    {"origRespTxnSsn",pay_nd},
                    {"origRespTxnTime",orig_txn_time },
                };
                string singStr = new HZSign().Sign(AppDomain.CurrentDomain.BaseDirectory + @"cert\" + certname, certpassword, parameters);
                parameters.Add("signAture", singStr);
                string encrypMessage = JsonConvert.SerializeObject(parameters);
                Log("HZPay", order_id + "======退款请求报文：" + encrypMessage);
                responseData = HttpHelper.HttpPost(url, encrypMessage, null);
                Log("HZPay", order_id + "======退款响应报文：" + responseData);

                payResponse model = JsonConvert.DeserializeObject<payResponse>(responseData);
                // Refund has no polling. A respCode of "0000" is reported as success at once, with
                // refund_fee as the amount; any other code gives the failure reply.
                if (model?.respCode == "0000")
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("return_msg", ""));
                    returnData.Add(new XElement("order_id", order_id));
                    returnData.Add(new XElement("refund_id", refund_id));
                    returnData.Add(new XElement("pay_nd", pay_nd));
                    returnData.Add(new XElement("money_type", "CNY"));
                    returnData.Add(new XElement("money", refund_fee.ToString()));
                    returnData.Add(new XElement("pay_info", "杭州银行_退款"));
                }
                else
                {
                    Log("HZPay", order_id + "======退款失败：" + model?.respMsg);
                    xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>退款失败:" + model?.respMsg + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (System.Net.WebException ex)
            {
                xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseData) + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (System.Exception ex)
            {
                xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseData) + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }



        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="pay_nd"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, Int32 money)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", returnData));


            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xdoc.ToString());
            return xml;
        }


        /// <summary>
        /// 获取当前时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            // Gives whole seconds since the Unix epoch. Convert.ToInt64 rounds to the nearest
            // second rather than truncating.
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();

        }

        /// <summary>
        /// 获取签名前待签名字符串
        /// </summary>
        /// <param name="paramsMap"></param>
        /// <returns></returns>
        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            // Sorts with the default culture-sensitive string comparer, unlike the ordinal order
            // in HZSign.GetSignContent, and keeps empty values, so the two can give different
            // strings for the same map. Example: {b:"2", a:"1"} gives "a=1&b=2".
            var vDic = from objDic in paramsMap orderby objDic.Key ascending select objDic;
            StringBuilder str = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in vDic)
            {
                string pKey = kv.Key;
                string pValue = kv.Value.ToString();
                str.Append(pKey + "=" + pValue + "&");
            }
            // Drops the trailing '&'. An empty map leaves nothing to drop, so Substring(0, -1)
            // throws ArgumentOutOfRangeException.
            return str.ToString().Substring(0, str.ToString().Length - 1);
        }

        #endregion

        #region 私有方法
        /// <summary>
        /// Maps the three txnType codes it knows to display labels, and any other code to a generic
        /// label. The label is then shaped by isacronym: "0" adds a fixed prefix, "1" keeps it as
        /// is, "2" replaces it with one fixed name for every type, and any other value is returned
        /// itself. For example, isacronym "X" makes every payment read "X".
        /// </summary>
        private String GetPayType(string payType)
        {
            string res = "";
            switch (payType)
            {
                case "1006":
                    res = "微信";
                    break;
                case "1007":
                    res = "支付宝";
                    break;
                case "1027":
                    res = "云闪付";
                    break;
                default:
                    res = "其他";
                    break;
            }
            if (isacronym == "0")
            {
                return "杭银" + res;
            }
            else if (isacronym == "1")
            {
                return res;
            }
            else if (isacronym == "2")
            {
                return "杭州银行";
            }
            else
            {
                return isacronym;
            }
        }

        #endregion
    }
}
