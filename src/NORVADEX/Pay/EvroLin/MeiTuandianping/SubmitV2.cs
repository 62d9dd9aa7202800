/*
 * Drives the coupon platform's receipt API for the cashier front end. The constructor reads an
 * encrypted per-machine XML config for the signing secret, developer id, shop details and auth
 * token, and may swap the token for a per-store one. Prepare, Pay, Refund and Inquire each take a
 * fresh BaseParms table, add a JSON "biz" payload, sign it, post it and map the reply into a
 * WU_ROOT XmlDocument. Prepare's certificate_code is the auth_code that Pay later decrypts. Pay
 * stores the consumed receipts in Redis under "MeiTuandianpingV2_" plus the order id, and Refund
 * and Inquire read that key back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.MeiTuandianping.ModelV2;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using Utility;
using Utility.StackExchangeRedis;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.MeiTuandianping
{
    /// <summary>
    /// 美团v2提交
    /// </summary>
    public class SubmitV2
    {
        /// <summary>
        /// 支付方式
        /// </summary>
        private string isacronym { get; set; }

        #region 共用字段

        /// <summary>
        /// Signing key. It is only passed to getSign and is never added to the parameter table, so
        /// it does not appear in logged requests.
        /// </summary>
        private string secret { get; set; }

       
        /// <summary>
        /// Sent as developerId in every request through BaseParms.
        /// </summary>
        private string developerId { get; set; }
        /// <summary>
        /// 门店编号
        /// </summary>
        private string eId { get; set; }      
        /// <summary>
        /// 门店名称
        /// </summary>
        private string eName { get; set; }
        /// <summary>
        ///美团应用授权token
        /// </summary>
        private string appAuthToken { get; set; }
        /// <summary>
        ///自动更换门店AppAuthToken 配置类型 Class/config 文件方式获取，SQL 数据库获取
        /// </summary>
        private string ConfigType { get; set; }

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="rec_organ"></param>
        /// <param name="Rec_device"></param>
        /// <param name="filename"></param>
        public SubmitV2(string rec_organ, string Rec_device, string filename)
        {
            XElement xml_config = null;
            try
            {
                // The file is decrypted with this machine's MAC address. If the result is null,
                // every field stays null and no exception is raised here; the failure only shows
                // later, when requests are signed and sent.
                xml_config = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xml_config != null)
                {
                    secret = xml_config.Element("secret")?.Value.Trim();
                    // A missing or empty isacronym becomes "0". GetPayType turns "0" into the
                    // default payment label and otherwise returns the configured text as the
                    // payment name.
                    isacronym = (xml_config.Element("isacronym") == null || string.IsNullOrEmpty(xml_config.Element("isacronym").Value)) ? "0" : xml_config.Element("isacronym").Value.Trim();
                    developerId = xml_config.Element("developerId")?.Value.Trim();
                    eId = xml_config.Element("eId")?.Value.Trim();
                    eName = xml_config.Element("eName")?.Value.Trim();
                    ConfigType = xml_config.Element("ConfigType")?.Value;
                    appAuthToken = xml_config.Element("appAuthToken")?.Value.Trim();
                    // CodeRelation is a JSON list of store-code-to-token entries. When it is
                    // present, the current store's accessToken replaces the appAuthToken read just
                    // above, so the per-store token wins over the shared one.
                    var coderelation = xml_config.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(coderelation))
                    {
                        var codeRelations = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeRelation>>(coderelation);
                        CodeRelation relation = new CodeRelation();                     
                            // Codes are compared with exact, case-sensitive string equality. If a
                            // store code appears twice, the first entry's token is used.
                            relation = codeRelations.FirstOrDefault(x => x.Code == rec_organ);
                        if (relation==null)
                        {
                            // A store missing from a non-empty CodeRelation list aborts
                            // construction, so no instance exists that could sign with the wrong
                            // token.
                            throw new Exception("前置机未找到当前门店 "+ rec_organ + " 的商户配置信息,请检查支付配置");
                        }                        
                        appAuthToken = relation.accessToken;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every constructor error, including malformed CodeRelation JSON, reaches the
                // caller with its original message.
                throw ex;
            }
        }

        /// <summary>
        /// 核销券验证
        /// </summary>
        /// <param name="order_id">当前交易号</param>
        /// <param name="subject">支付标注</param>
        /// <param name="money">支付金额</param>
        /// <param name="discountableMoney">可享受优惠金额</param>
        /// <param name="auth_code">系统授权码</param>
        /// <param name="rec_organ">门店编号</param>
        /// <param name="rec_device">设备编号</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="goods_info">核销加密信息</param>
        /// <param name="vercertificate_count">核销数量</param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string vercertificate_count, ref PayRecord.PayRecord pr)
        {
            // Reply skeleton: an empty HEAD plus BODY/RETURN_DATA, which only the success path
            // fills. Errors replace the whole document.
            XDocument retDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            retDoc.Root.Add(new XElement("BODY", returnData));
         
            try
            {
                try
                {
                    // This first parse only checks that auth_code decrypts and deserializes as a
                    // VerifyReq. Any failure is reported as a request to upgrade the cashier
                    // program, with the raw auth_code appended.
                    Newtonsoft.Json.JsonConvert.DeserializeObject<PayBLL.MeiTuandianping.Model.VerifyReq>(Common.DESEncrypt.DecryptBase64(auth_code));
                }
                catch (Exception)
                {
                    throw new Exception("收银核销接口调用有误,请升级收银机程序," + auth_code);
                }
            
                var queryParms = Newtonsoft.Json.JsonConvert.DeserializeObject<PayBLL.MeiTuandianping.Model.VerifyReq>(Common.DESEncrypt.DecryptBase64(auth_code));
                // The count encoded by Prepare is the default. A positive vercertificate_count
                // overrides it: a token with count 3 plus "1" consumes 1, while a blank or "0"
                // keeps 3. A non-numeric value throws and comes back as an error document.
                int count = queryParms.count;
                if (!string.IsNullOrWhiteSpace(vercertificate_count) && Convert.ToInt32(vercertificate_count) > 0)
                {
                    count = Convert.ToInt32(vercertificate_count);
                }
                // Each request needs its own table because biz and sign are added with
                // Hashtable.Add, which throws on keys that already exist.
                Hashtable ht = BaseParms();
                ///业务参数
                Dictionary<string, object> parmsJson = new Dictionary<string, object>();
                parmsJson.Add("receiptCode", queryParms.receipt_code);
                parmsJson.Add("count", count);
                // The cashier's order id is sent as requestId, so each consume call is tied to one
                // order.
                parmsJson.Add("requestId", order_id);
                parmsJson.Add("appShopAccountName", "示例商户");
                parmsJson.Add("appShopAccount", "示例商户");
                // The business fields travel as a single JSON string under "biz". The signature
                // therefore covers that string as one value.
                ht.Add("biz", Newtonsoft.Json.JsonConvert.SerializeObject(parmsJson));
                //这个做法的原因是因为每个接口参数都不同，不能写死
                string mysign = PayBLL.MeiTuandianping.MeituanMD5.getSign(secret, ht);
                ht.Add("sign", mysign);
                // LogParms masks the token before the table is written to the log.
                NoPay.Submit.Log("MeiTuandianpingV2", auth_code + " ======核销券请求报文：data:" + LogParms(ht));
                var result = new HttpUtil().HttpPost(ht, "https://api-open-cater.meituan.com/ddzh/tuangou/receipt/consume");
                NoPay.Submit.Log("MeiTuandianpingV2", auth_code + " ======核销券响应报文：" + result);
                var payResult = Newtonsoft.Json.JsonConvert.DeserializeObject<Consume>(result);
                if (payResult.code == "OP_SUCCESS")
                {
                    List<PayBLL.MeiTuandianping.Model.VerifyReqRFD> verifyReqRFDs = new List<PayBLL.MeiTuandianping.Model.VerifyReqRFD>();

                    // When count is above 1, one result is returned per consumed receipt. All of
                    // them are kept, so Refund can reverse each receipt separately.
                    payResult.data.result.ForEach(a =>
                    {
                        verifyReqRFDs.Add(new PayBLL.MeiTuandianping.Model.VerifyReqRFD {
                            dealId=a.dealId,
                            receipt_code=a.receiptCode
                        });
                    });

                    // The list of {dealId, receipt_code} pairs is keyed by order id. Refund reads
                    // this key to find what to reverse, and Inquire reads it to find what to
                    // query.
                    new CsRedisHelper(13).StringSet("MeiTuandianpingV2_" + order_id, Newtonsoft.Json.JsonConvert.SerializeObject(verifyReqRFDs));
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", order_id));
                    // pay_nd takes the first result's orderId. An empty result list makes this
                    // throw, and the catch turns that into an error reply.
                    returnData.Add(new XElement("pay_nd", payResult.data.result.FirstOrDefault().orderId));
                    returnData.Add(new XElement("money_type", "CNY"));
                    // money echoes the caller's amount rather than any price from the platform
                    // reply.
                    returnData.Add(new XElement("money", money));
                    returnData.Add(new XElement("pay_info", "美团_核销"));
                    returnData.Add(new XElement("payment", GetPayType()));
                }
                else
                {                    
                    // A non-success code becomes an exception, so platform rejections share the
                    // single error-reply path.
                    throw new Exception("核销失败：" + payResult.msg);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a platform rejection, becomes a HEAD-only reply with an
                // empty BODY; the message text is escaped before it is concatenated into the XML.
                retDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-DoraBao", retDoc.ToString());
            }
            // The XDocument is serialized and reparsed because callers receive an XmlDocument.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(retDoc.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// Checks a scanned receipt code without consuming it. It returns the amounts plus an
        /// encrypted certificate_code that the cashier passes back to Pay as auth_code.
        /// </summary>
        public XmlDocument Prepare(string auth_code)
        {
            XDocument retDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            retDoc.Root.Add(new XElement("BODY", returnData));

            try
            {

                // The biz payload for prepare contains only the receipt code.
                Hashtable ht = BaseParms();
                ///业务参数
                Dictionary<string, object> parmsJson = new Dictionary<string, object>();
                parmsJson.Add("receiptCode", auth_code);

                ht.Add("biz", Newtonsoft.Json.JsonConvert.SerializeObject(parmsJson));
                //这个做法的原因是因为每个接口参数都不同，不能写死
                string mysign = PayBLL.MeiTuandianping.MeituanMD5.getSign(secret, ht);
                ht.Add("sign", mysign);
                NoPay.Submit.Log("MeiTuandianpingV2", auth_code + " ======验券券准备请求报文：data:" + LogParms(ht));
                var result = new HttpUtil().HttpPost(ht, "https://api-open-cater.meituan.com/ddzh/tuangou/receipt/prepare");

                NoPay.Submit.Log("MeiTuandianpingV2", auth_code + " ======验券券准备响应报文：" + result);
                var prepareResult = Newtonsoft.Json.JsonConvert.DeserializeObject<Prepare>(result);
                // Any other code, or an unparseable reply, leads to the error document.
                if (prepareResult.code == "OP_SUCCESS")
                {
                    //受平台校验逻辑影响，skuId 应取返回参数中的 dealGroupId，不能用dealId
                    var verreq = new PayBLL.MeiTuandianping.Model.VerifyReq() {count=        prepareResult.data.count };
                    verreq.receipt_code = prepareResult?.data?.receiptCode;
                    // The encrypted token carries dealId as sku_id, while the visible sku_id
                    // element below is filled from dealGroupId.
                    verreq.sku_id = prepareResult.data?.dealId;

                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", ""));
                    returnData.Add(new XElement("pay_nd", ""));
                    returnData.Add(new XElement("money_type", "CNY"));
                 
                    // Market price is converted to decimal before multiplying, so the product is
                    // decimal. For example, 89 × count 2 gives 178.
                    returnData.Add(new XElement("money", Convert.ToDecimal(prepareResult.data.dealMarketPrice) * prepareResult.data.count));
              
                    // certificate_code is the VerifyReq (count, receipt_code, sku_id) as JSON,
                    // DES-encrypted and Base64-encoded. Pay decrypts it and takes count and
                    // receipt_code from it.
                    returnData.Add(new XElement("certificate_code", Common.DESEncrypt.EncryptBase64(Newtonsoft.Json.JsonConvert.SerializeObject(verreq))));
                    // pay_amount is the group-buy price times count, computed in double. For
                    // example, 44.5 × 2 gives 89.
                    returnData.Add(new XElement("pay_amount", prepareResult?.data?.dealPrice * prepareResult.data.count));
                    returnData.Add(new XElement("sku_id", prepareResult.data?.dealGroupId));
                    returnData.Add(new XElement("certificate_count", prepareResult.data.count));
                    returnData.Add(new XElement("pay_info", "美团_验券"));
                    returnData.Add(new XElement("payment", "美团券"));
                }
                else
                {
                    throw new Exception("当前无可用券信息,错误描述：" + prepareResult.msg);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this error text also appends the inner exception's
                // message, and the failure is not written to the error log.
                retDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(retDoc.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="OrderId">交易号</param>
        /// <param name="refund_id">退款单号</param>
        /// <param name="pay_nd">账单流水</param>
        /// <param name="money">退款金额，此处为以分为单位的整数</param>
        /// <param name="refund_amount">可退金额</param>
        /// <returns></returns>
        public XmlDocument Refund(string OrderId, string refund_id, string pay_nd, int money,decimal refund_amount)
        {
            // Reverses every receipt that Pay consumed for OrderId, using the list Pay stored in
            // Redis. The response echoes the money argument unchanged.
            XDocument retDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            retDoc.Root.Add(new XElement("BODY", returnData));
            try
            {
                // A missing or blank Redis entry is reported as the refund period having passed.
                // The same message appears when Pay never stored anything for this order id.
                string verreqStr = new CsRedisHelper(13).StringGet("MeiTuandianpingV2_" + OrderId);
                if (string.IsNullOrWhiteSpace(verreqStr))
                {
                    throw new Exception("退款失败：已过美团退款时间");
                }

               var rfds= Newtonsoft.Json.JsonConvert.DeserializeObject<List<PayBLL.MeiTuandianping.Model.VerifyReqRFD>>(verreqStr);
               
                string result = "";
                // Each receipt is sent as its own reverseconsume request, with its own base table,
                // timestamp and signature.
                rfds.ForEach(d=> {
                    
                    Hashtable ht = BaseParms();
                    ///业务参数                  
                    Dictionary<string, object> parmsJson = new Dictionary<string, object>();
                    // Unlike Pay, which sends fixed shop account values, this payload uses the
                    // configured store id and name.
                    parmsJson.Add("appShopAccount", eId);
                    parmsJson.Add("appShopAccountName", eName);     

                    parmsJson.Add("receiptCode", d.receipt_code);              
                    parmsJson.Add("dealId", d.dealId);    

                    ht.Add("biz", Newtonsoft.Json.JsonConvert.SerializeObject(parmsJson));
                    //这个做法的原因是因为每个接口参数都不同，不能写死
                    string mysign = PayBLL.MeiTuandianping.MeituanMD5.getSign(secret, ht);
                    ht.Add("sign", mysign);
                    NoPay.Submit.Log("MeiTuandianpingV2", OrderId + " ======撤销销券请求报文-"+d.receipt_code+"：data:" + LogParms(ht));
                    // result is overwritten on every pass, so after the loop it holds the response
                    // to the last receipt sent.
                    result = new HttpUtil().HttpPost(ht, "https://api-open-cater.meituan.com/ddzh/tuangou/receipt/reverseconsume");
                    //HTTP协议规定最大并发连接数为2s，要发起大于2个请求，最好间隔1秒钟以上
                    NoPay.Submit.Log("MeiTuandianpingV2", OrderId + " ======撤销销券响应报文-" + d.receipt_code + "：" + result);
                    if (rfds.Count()>1)
                    {
                        // With more than one receipt, the method sleeps 6 seconds after every
                        // request, including the last. Three receipts add 18 seconds to the call.
                        Thread.Sleep(6000);
                    }
                });

                
                // The success check below reads only the response held in result after the loop.
                var remoteResult = Newtonsoft.Json.JsonConvert.DeserializeObject<ReverseConsume>(result);
                if (remoteResult.code == "OP_SUCCESS")
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", OrderId));                    
                    returnData.Add(new XElement("pay_nd", ""));
                    returnData.Add(new XElement("money_type", "CNY"));
                    // money is echoed back exactly as the int argument.
                    returnData.Add(new XElement("money", money));                
                    returnData.Add(new XElement("pay_info", "美团_退款"));
                    returnData.Add(new XElement("payment", GetPayType()));
                }
                else
                {
                    throw new Exception("核销失败：" + remoteResult.msg);
                }

            }
            catch (Exception ex)
            {
                retDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-DoraBao", retDoc.ToString());
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(retDoc.ToString());
            return xmlDoc;
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="out_trade_no"></param>
        /// <param name="pay_no"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string out_trade_no, string pay_no)
        {
            // Looks up the consume record for an order through the receipt list that Pay stored in
            // Redis.
            XDocument retDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            retDoc.Root.Add(new XElement("BODY", returnData));
            try
            {
                string verreqStr = new CsRedisHelper(13).StringGet("MeiTuandianpingV2_" + out_trade_no);
                if (string.IsNullOrWhiteSpace(verreqStr))
                {
                    throw new Exception("查询失败：未查询到当前订单券码");
                }
                var rfds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PayBLL.MeiTuandianping.Model.VerifyReqRFD>>(verreqStr);
                Hashtable ht = BaseParms();
                ///业务参数           
                Dictionary<string, object> parmsJson = new Dictionary<string, object>();        
                // Only the first stored receipt is queried. An empty list sends a null
                // receiptCode.
                parmsJson.Add("receiptCode", rfds?.FirstOrDefault()?.receipt_code);              
                ht.Add("biz", Newtonsoft.Json.JsonConvert.SerializeObject(parmsJson));
                //这个做法的原因是因为每个接口参数都不同，不能写死
                string mysign = PayBLL.MeiTuandianping.MeituanMD5.getSign(secret, ht);
                ht.Add("sign", mysign);
                NoPay.Submit.Log("MeiTuandianpingV2", out_trade_no + " ======核销券查询请求报文：data:" + LogParms(ht));
                var result = new HttpUtil().HttpPost(ht, "https://api-open-cater.meituan.com/ddzh/tuangou/receipt/getconsumed");
                NoPay.Submit.Log("MeiTuandianpingV2", out_trade_no + " ======核销券查询响应报文：" + result);
                // The reply's data section is mapped into GetConsumedData.
                var remoteResult = Newtonsoft.Json.JsonConvert.DeserializeObject<GetConsumed>(result);
                if (remoteResult.code == "OP_SUCCESS")
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", out_trade_no));                    
                    returnData.Add(new XElement("pay_nd", ""));
                    returnData.Add(new XElement("money_type", "CNY"));
                    // money reports the group-buy price returned by the platform, not the amount
                    // originally charged.
                    returnData.Add(new XElement("money", remoteResult?.data?.dealPrice));                
                    returnData.Add(new XElement("pay_info", "美团_核销"));
                    returnData.Add(new XElement("payment", GetPayType()));
                }
                else
                {
                    throw new Exception("查询失败：" + remoteResult.msg);
                }

            }
            catch (Exception ex)
            {
                retDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-DoraBao", retDoc.ToString());
            }
            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.LoadXml(retDoc.ToString());
            return xmlDoc;
        }


        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="out_trade_no"></param>
        /// <param name="pay_nd"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            // Makes no remote call. It returns the skeleton with an empty RETURN_DATA and no
            // return_code element.
            XDocument retDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement returnData = new XElement("RETURN_DATA");
            retDoc.Root.Add(new XElement("BODY", returnData));
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(retDoc.ToString());
            return xmlDoc;
        }
        /// <summary>
        /// Builds the fields shared by every request, with a fresh timestamp on each call. Callers
        /// add biz and then sign, which is why the table is never reused.
        /// </summary>
        private Hashtable BaseParms()
        {
            Hashtable ht = new Hashtable()
            {
                { "appAuthToken", appAuthToken },
                { "timestamp", GetCurrentTimestamp() },
                { "charset", "utf-8" },
                { "businessId", 58 },
                { "developerId", developerId },    
                { "version", "2" }
            };
            return ht;
        }
        /// <summary>
        /// Clones the table so that masking appAuthToken for the log does not change the table that
        /// is actually sent. A shallow clone is enough because the entries are replaced, not
        /// modified.
        /// </summary>
        private static string LogParms(Hashtable ht)
        {
            Hashtable copy = (Hashtable)ht.Clone();
            if (copy.ContainsKey("appAuthToken"))
            {
                copy["appAuthToken"] = "***";
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(copy);
        }
        /// <summary>
        /// Milliseconds since the Unix epoch in UTC. For example, an instant 1.5 seconds after the
        /// epoch gives 1500.
        /// </summary>
        public static long GetCurrentTimestamp()
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            //TotalMilliseconds
            TimeSpan span = (DateTime.UtcNow - dateTime);
            return (long)span.TotalMilliseconds;
        }
        /// <summary>
        /// Builds the payment label for Pay, Refund and Inquire from the isacronym field set in the
        /// constructor.
        /// </summary>
        private string GetPayType()
        {
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "美团券";
            }
            else
            {
                return isacronym;
            }
        }


    }
}
