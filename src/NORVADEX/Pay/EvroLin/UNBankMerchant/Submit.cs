/*
 * Talks to a card-payment HTTP API and turns each JSON reply into a WU_ROOT XmlDocument. A Submit
 * first reads the endpoint, keys, merchant and terminal from an encrypted config file. Pay,
 * Inquire, Refund and BalanceQuery then build string parameter dictionaries, add an MD5 "mac" over
 * the values, POST them and map the reply. On success the fields go under BODY/RETURN_DATA; on
 * failure the whole document is replaced by a HEAD with TITLE and MESSAGE and an empty BODY. Pay
 * can hand off to Inquire, which polls through Query, and Refund can poll through RefundQuery.
 * Only the one-argument constructor loads privateKey, which BalanceQuery signs with, and only the
 * two-argument one applies per-organ overrides.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using PayBLL;
using PayBLL.UNBankMerchant;
using QuateRo.Domain.Model.Entities;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.UNBankMerchant;
using NORVADEX.Pay.EvroLin.UNBankMerchant.Model;
using NORVADEX.Pay.EvroLin.WeixinPay;

namespace NORVADEX.Pay.EvroLin.UNBankMerchant
{
    /// <summary>
    /// Holds one config snapshot per instance; every request method reads these fields but none of
    /// them writes back to them.
    /// </summary>
    public class Submit
    {
        #region payPropert
        private string isacronym { get; set; }
        /// <summary>
        /// Base URL: each endpoint path is appended to it, and the joined full URL is also one of
        /// the signed values.
        /// </summary>
        private string Api_url { get; set; }
        private string apiKey { get; set; }
        private string secretKey { get; set; }
        /// <summary>
        /// Sent as userId in refunds and as issuerId in balance queries, and it is the first
        /// component of the balance-query signature.
        /// </summary>
        private string issuerid { get; set; }

        /// <summary>
        /// 商家号
        /// </summary>
        private string merId { get; set; }
        /// <summary>
        /// 机具号
        /// </summary>
        private string termino { get; set; }
        /// <summary>
        /// 主扫创建地址
        /// </summary>
        private string create_url = "/culsite/culapp/unionPayCommon";

        /// <summary>
        /// 主扫查询地址
        /// </summary>
        private string query_url = "/culsite/culapp/unionPayCommonQuery";



        /// <summary>
        /// 退款地址
        /// </summary>
        private string refund_url = "/culsite/culapp/unionPayRefundCommon";


        /// <summary>
        /// 取消地址
        /// </summary>
        private string cancel_url = "";

        /// <summary>
        /// Set only by the one-argument constructor; BalanceQuery sends it as a parameter and uses
        /// it as the last signature component, so a Submit built with the two-argument constructor
        /// signs balance queries with null here.
        /// </summary>
        private string privateKey { get; set; }
        #endregion
        /// <summary>
        /// 每次支付都要实例化
        /// </summary>
        /// <param name="filename">请求配置</param>
        /// <param name="rec_organ"></param>
        public Submit(string filename, string rec_organ)
        {
            XElement CMBCHelper = null;
            try
            {
                // The decryption key passed is the MAC address from GetMacAddress. If DecryptFile
                // returns null, every field stays null and no exception is raised here.
                CMBCHelper = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (CMBCHelper != null)
                {
                    // The ?. short-circuits the whole chain, so a missing element yields null
                    // rather than throwing.
                    Api_url = CMBCHelper.Element("req_url")?.Value.Trim();
                    apiKey = CMBCHelper.Element("apiKey")?.Value.Trim();
                    secretKey = CMBCHelper.Element("secretKey")?.Value.Trim();
                    issuerid = CMBCHelper.Element("issuerid")?.Value.Trim();
                    merId = CMBCHelper.Element("merId")?.Value.Trim();
                    termino = CMBCHelper.Element("termino")?.Value.Trim();

                    // There is no ?. here, so a missing CodeRelation element throws, and the catch
                    // below wraps it as a config error. A JSON literal null gives a null list,
                    // which makes FirstOrDefault throw and is wrapped the same way.
                    var CodeRelationStr = CMBCHelper.Element("CodeRelation").Value.Trim();
                    var CodeRelations = JsonConvert.DeserializeObject<List<CodeRelation>>(CodeRelationStr);

                    // The first entry whose Code equals rec_organ replaces merId and termino. If
                    // nothing matches, the file-level defaults are kept. With duplicate codes, the
                    // earlier entry wins.
                    var CodeRelation = CodeRelations.FirstOrDefault(x => x.Code == rec_organ);
                    if (CodeRelation != null)
                    {
                        merId = CodeRelation.merId;
                        termino = CodeRelation.termino;
                    }
                }
            }
            catch (Exception ex)
            {
                // Joins the message of the original exception and of its inner exception into one
                // message.
                throw new Exception("配置文件初始化异常,请检查配置," + ex.Message + ex.InnerException?.Message);
            }


        }
        /// <summary>
        /// 获取支付记录时候要对象
        /// </summary>
        /// <param name="filename"></param>
        public Submit(string filename)
        {
            // Same load as above but adds privateKey and skips the CodeRelation lookup, so merId
            // and termino are always the file defaults.
            XElement CMBCHelper = null;
            try
            {
                CMBCHelper = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (CMBCHelper != null)
                {
                    Api_url = CMBCHelper.Element("req_url")?.Value.Trim();
                    apiKey = CMBCHelper.Element("apiKey")?.Value.Trim();
                    secretKey = CMBCHelper.Element("secretKey")?.Value.Trim();
                    privateKey = CMBCHelper.Element("privateKey")?.Value.Trim();
                    issuerid = CMBCHelper.Element("issuerid")?.Value.Trim();
                    merId = CMBCHelper.Element("merId")?.Value.Trim();
                    termino = CMBCHelper.Element("termino")?.Value.Trim();

                }
            }
            catch (Exception ex)
            {
                throw new Exception("配置文件初始化异常,请检查配置," + ex.Message + ex.InnerException?.Message);
            }

        }



        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">支付主题</param>
        /// <param name="money">支付金额</param>
        /// <param name="discountableMoney">折扣金额</param>
        /// <param name="auth_code">条码</param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info">商品信息</param>
        /// <returns></returns>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // The success skeleton; the failure paths below discard it and parse a fresh document.
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", xe));
            var Result = "";
            try
            {
                #region  上送商品信息,参数如下
                // A goods_info of JSON null yields a null list, which is sent as an empty
                // goods_info array.
                var GoodsInfoList = JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);
                var GoodsInfos = new List<GoodsInfo>();
                if (GoodsInfoList == null)
                {
                }
                else
                {
                    GoodsInfoList.ToList().ForEach(x =>
                    {
                        // Convert.ToInt32 rounds half to even. A quantity of 2.5 gives 2 and 3.5
                        // gives 4. A price of 12.34 becomes 1234 hundredths.
                        GoodsInfos.Add(new GoodsInfo
                        {
                            goods_sku = x.goods_id,
                            goods_num = Convert.ToInt32((x.quantity * 10000) / 10000),
                            goods_price = Convert.ToInt32(x.price * 100)
                        });
                    });
                }
                var goodsInfostr = Newtonsoft.Json.JsonConvert.SerializeObject(new GoodsDetail { goods_info = GoodsInfos });
                #endregion


                // Keeps the text after the first '|' (element 1, so anything after a second '|' is
                // dropped), then splits on ':' into account id and password. Example: "X|123:456"
                // gives auth_code "123:456", AccID "123" and payPassword "456"; "123" gives AccID
                // "123" and an empty password. A null auth_code throws and ends in the catch.
                var AccID = "";
                var payPassword = "";
                if (auth_code.Contains("|"))
                {
                    auth_code = auth_code.Split('|')[1];
                    if (auth_code.Contains(":"))
                    {
                        var arr = auth_code.Split(':');
                        AccID = arr[0];
                        payPassword = arr[1];
                    }
                    else
                    {
                        AccID = auth_code;
                    }
                }
                else
                {
                    if (auth_code.Contains(":"))
                    {
                        var arr = auth_code.Split(':');
                        AccID = arr[0];
                        payPassword = arr[1];
                    }
                    else
                    {
                        AccID = auth_code;
                    }

                }
                // Caches the account id under the order id for seven days.
                Common.DataCache.SetCache(order_id, AccID, TimeSpan.FromDays(7));
                #region 参数如下
                // Stores the prefix-stripped auth_code, including any ":password" part. Refund
                // later parses a stored AuthCode in this same format.
                pr.MK = auth_code;
                // totalAmount is money's default decimal text, for example 12.50m gives "12.50".
                // txndate and txntime come from two separate DateTime.Now reads in local time.
                var _params = new Dictionary<string, string>
                {
                    { "apikey",apiKey},
                    { "timestamp",GetTimeStamp()},
                    { "v","1"},
                    { "orderId",order_id},//外部订单号
                    { "totalAmount",money.ToString()},//交易金额
                    { "txndate",DateTime.Now.ToString("yyyyMMdd")},//交易日期
                    { "txntime",DateTime.Now.ToString("HHmmss")},//交易具体时间
                    { "merId",merId},//商户
                    { "terminal",termino}, //终端号
                    { "isPartConsume","N"},
                    { "goodsInfo",goodsInfostr},//商品详情
                    { "isCheckVoucherPassword","N"},
                    { "checkPwd","Y"},
                };

                // The voucher branch runs only when a non-empty password follows the ':'. "123:"
                // falls to the card branch, which sends tranId "123", the text before the first
                // ':'.
                if (auth_code.Contains(":") && !string.IsNullOrEmpty(payPassword))
                {
                    var redeemInfos = JsonConvert.SerializeObject(new List<object> {
                                 new {  voucherNo =payPassword ,cardNo = AccID,redeemAmount=money,signType="OFFLINE"}});
                    _params.Add("consumeType", "B");
                    _params.Add("redeemInfos", redeemInfos);
                }
                else
                {
                    _params.Add("consumeType", "A");//（A:卡消费,B:电子券现金抵用券）
                    _params.Add("tranId", auth_code.Split(':')[0]);//支付内容（条码号）
                }
                #endregion

                // Signature: only the values are collected (keys are not), plus the full URL and
                // secretKey. They are sorted ordinally, concatenated and MD5-hashed to lower-case
                // hex. Because of the sort, dictionary order does not matter: values "b", "A" and
                // "1" join as "1Ab". mac is added afterwards, so it is never part of its own
                // input.
                var sortlist = new List<string>();
                _params.ToList().ForEach(i => sortlist.Add(i.Value));
                sortlist.Add(Api_url + create_url);
                sortlist.Add(secretKey);
                var s = sortlist.ToArray();
                Array.Sort(s, string.CompareOrdinal);
                var key = Md5Hex(string.Join("", s));
                _params.Add("mac", key);
                // The secret key and any value carrying the voucher number are filtered out of the
                // logged list, but the endpoint URL and every other value are written to the log.
                NoPay.Submit.Log("UNBankMerchant", order_id + " 支付======请求报文：" + JsonConvert.SerializeObject(sortlist.Where(x => x != secretKey && (string.IsNullOrEmpty(payPassword) || x?.Contains(payPassword) != true))));
                Result = HtptHeleper.HttpPost(Api_url + create_url, _params);
                NoPay.Submit.Log("UNBankMerchant", order_id + " 支付======返回报文：" + Result);
                // An empty reply deserializes to null, so Root.code throws and the catch builds
                // the error document.
                var Root = JsonConvert.DeserializeObject<CardRoot>(Result);
                // money is the amount from the reply, not the requested one. balance is taken from
                // the cardData entry whose cardNo equals AccID and is left out when missing or
                // empty.
                if (Root.code == "00")
                {
                    xe.Add(new XElement("return_code", "SUCCESS"));
                    xe.Add(new XElement("MESSAGE", ""));
                    xe.Add(new XElement("order_id", order_id));
                    xe.Add(new XElement("pay_nd", Root.info.txnId));
                    xe.Add(new XElement("money_type", "CNY"));
                    xe.Add(new XElement("money", Root.info.orderAmount));
                    xe.Add(new XElement("pay_info", "银商_支付"));
                    xe.Add(new XElement("payment", "预付卡"));
                    string balance = Root.info?.cardData?.FirstOrDefault(a => a.cardNo == AccID)?.cardBalance;
                    if (!string.IsNullOrEmpty(balance))
                    {
                        xe.Add(new XElement("balance", Root.info?.cardData?.FirstOrDefault(a => a.cardNo == AccID)?.cardBalance));
                    }
                }
                else
                {
                    // On "PW", Pay returns Inquire's polled result outright, so this method's own
                    // document and pr fields from the reply are not used.
                    if (Root.code == "PW")

                    {
                        return Inquire(order_id, "", true);
                    }
                    // Replaces the skeleton with an error header carrying the service's msg.
                    xDoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,{Root.msg}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // The escaped message bundles the exception text, its full ToString and the raw
                // reply, so a parse failure still records what the service returned.
                xDoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付方法内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.ToString() + ex.InnerException?.Message + Result)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-UNBankMerchant", xDoc.ToString());
            }
            // Round-trips through a string to hand back an XmlDocument instead of the XDocument
            // built above.
            var doc = new XmlDocument();
            doc.LoadXml(xDoc.ToString());
            return doc;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="out_trade_no">订单号</param>
        /// <param name="pay_no"></param>
        /// <param name="isFor">是否循环</param>
        /// <returns></returns>
        public XmlDocument Inquire(string out_trade_no, string pay_no, bool isFor = false)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", xe));
            try
            {

                // Query returns the last reply it saw. Only code "00" with status "Y" counts as
                // paid; a reply still at status "P" after polling ends up in the failure branch.
                var result = Query(out_trade_no, isFor);
                if (result?.code == "00" && result.status == "Y")
                {
                    xe.Add(new XElement("return_code", "SUCCESS"));
                    xe.Add(new XElement("MESSAGE", ""));
                    xe.Add(new XElement("order_id", out_trade_no));
                    xe.Add(new XElement("pay_nd", result.txnId));
                    xe.Add(new XElement("money_type", "CNY"));
                    xe.Add(new XElement("money", result.orderAmount));
                    xe.Add(new XElement("pay_info", "银商_支付"));
                    xe.Add(new XElement("payment", "预付卡"));
                }
                else
                {
                    // A null result makes result.msg throw, and that surfaces as the
                    // internal-error document instead.
                    xDoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败,{result.msg}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询方法内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.ToString())}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-UNBankMerchant", xDoc.ToString());
            }
            var doc = new XmlDocument();
            doc.LoadXml(xDoc.ToString());
            return doc;
        }

        /// <summary>
        ///    退款
        /// </summary>
        /// <param name="out_trade_no">订单号</param>
        /// <param name="refund_id">退款单号</param>
        /// <param name="money">支付金额</param>
        /// <param name="refund_amount">退款金额</param>
        /// <returns></returns>
        public XmlDocument Refund(string out_trade_no, string refund_id, int money, decimal refund_amount, string CpnId, string Area, string payRcdjson)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", xe));
            var Result = "";

            // Looks for the original card data in three places in order: the local pay log, then
            // the order found by CpnId and Area, then the Mk in payRcdjson. All of this runs
            // outside the try, so exceptions here reach the caller rather than becoming an error
            // document.
            var PayRecord = new PayLogHelper().ReadLocalPaylogs(out_trade_no);

            if (PayRecord == null)
            {
                var CpnHafYearOrder = new AcctHelper().GetCpnHafYearOrderToEs(CpnId, Area, out_trade_no);
                if (CpnHafYearOrder == null)
                {
                    if (!string.IsNullOrEmpty(payRcdjson))
                    {
                        try
                        {
                            var rcdjson = JsonConvert.DeserializeObject<PayRecord.PayRcdjson>(payRcdjson);
                            // A payRcdjson that fails to deserialize is swallowed and leaves
                            // PayRecord null, so reading AuthCode below throws to the caller.
                            PayRecord = new PayRecord.PayRecord { AuthCode = rcdjson.Mk };
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        // Thrown only when no record, no order and no payRcdjson exist.
                        throw new Exception("当前订单已过退款期限");
                    }
                }
                else
                {
                    PayRecord = new PayRecord.PayRecord { AuthCode = CpnHafYearOrder.AuthCode };
                }

            }


            // Same '|' and ':' parsing as in Pay, applied to the stored AuthCode.
            var AccID = PayRecord.AuthCode;
            string cardNo = "";
            string payPassword = "";
            if (AccID.Contains("|"))
            {
                AccID = AccID.Split('|')[1];
                if (AccID.Contains(":"))
                {
                    var arr = AccID.Split(':');
                    cardNo = arr[0];
                    payPassword = arr[1];
                }
                else
                {
                    cardNo = AccID;
                }
            }
            else
            {
                if (AccID.Contains(":"))
                {
                    var arr = AccID.Split(':');
                    cardNo = arr[0];
                    payPassword = arr[1];
                }
                else
                {
                    cardNo = AccID;
                }

            }
            // refund_amount is in hundredths: 1250 becomes 12.5 both here and in totalAmount
            // below. Only cardNo is sent, not the password.
            var redeemInfos = JsonConvert.SerializeObject(new List<object> {
                             new {   cardNo = cardNo ,redeemAmount=refund_amount/100}});



            try
            {
                #region 参数如下
                var _params = new Dictionary<string, string>
            {
                { "apikey",apiKey},
                { "timestamp",GetTimeStamp()},
                { "v","1"},
                { "refundOrderId",refund_id},//退款订单号
                { "orderId",out_trade_no},//外部订单号
                { "totalAmount",(refund_amount/100).ToString()},//退款金额
                { "merId",merId},//商户
                { "terminal",termino}, //终端号
                { "userId",issuerid}
            };

                // Both branches of the condition together mean "no non-empty password". That case
                // sends iprfLevel C; a card with a password sends F plus refundInfos.
                if ((AccID.Contains(":") && string.IsNullOrEmpty(payPassword))
                || !AccID.Contains(":")
                )
                {
                    _params.Add("iprfLevel", "C");
                }
                else
                {
                    _params.Add("iprfLevel", "F");
                    _params.Add("refundInfos", redeemInfos);

                }
                #endregion
                // Same value-sorting signature as Pay, but over the refund URL.
                var sortlist = new List<string>();
                _params.ToList().ForEach(i => sortlist.Add(i.Value));
                sortlist.Add(Api_url + refund_url);
                sortlist.Add(secretKey);
                var s = sortlist.ToArray();
                Array.Sort(s, string.CompareOrdinal);
                var key = Md5Hex(string.Join("", s));
                _params.Add("mac", key);
                NoPay.Submit.Log("UNBankMerchant", out_trade_no + " 退款======请求报文：" + JsonConvert.SerializeObject(sortlist.Where(x => x != secretKey)));
                Result = HtptHeleper.HttpPost(Api_url + refund_url, _params);
                NoPay.Submit.Log("UNBankMerchant", out_trade_no + " 退款======返回报文：" + Result);
                var Root = JsonConvert.DeserializeObject<QueryRoot>(Result);
                if (Root.code == "PU")
                {
                    // 退款处理中：按退款查询作答，查到 00、Y 才算退款成功，否则带查询的信息答退款失败
                    var result = RefundQuery(out_trade_no, refund_id);
                    Root = result?.code == "00" && result.status == "Y" ? result : new QueryRoot { code = "PU", msg = result?.msg };
                }
                // money echoes the caller's integer argument, not an amount from the reply.
                if (Root.code == "00")
                {
                    xe.Add(new XElement("return_code", "SUCCESS"));
                    xe.Add(new XElement("MESSAGE", ""));
                    xe.Add(new XElement("order_id", out_trade_no));
                    xe.Add(new XElement("pay_nd", Root.txnId));
                    xe.Add(new XElement("money_type", "CNY"));
                    xe.Add(new XElement("money", money));
                    xe.Add(new XElement("pay_info", "银商_支付"));
                    xe.Add(new XElement("payment", "预付卡"));
                }
                else
                {
                    xDoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败,{Root.msg}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款方法内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.ToString())}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-UNBankMerchant", xDoc.ToString());
            }

            var doc = new XmlDocument();
            doc.LoadXml(xDoc.ToString());
            return doc;
        }

        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="out_trade_no"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            // Sends nothing: it returns the bare skeleton with an empty RETURN_DATA and no
            // return_code.
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", xe));
            var doc = new XmlDocument();
            doc.LoadXml(xDoc.ToString());
            return doc;
        }



        /// <summary>
        /// 余额查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement xe = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", xe));
            string Result = "";

            try
            {
                var isVerifyPassword = "N";





                // The card password and privateKey travel as request parameters as well as feeding
                // the signature.
                var _params = new Dictionary<string, string>
                {
                    { "apikey",apiKey},
                    { "timestamp",GetTimeStamp()},
                    { "privateKey",privateKey},
                    { "type","json"},
                    { "issuerId",issuerid},
                    { "cardNo",CardId},//卡号
                    { "cardPwd",OldPwd},//卡密码
                    { "isVerifyPassword",isVerifyPassword}
                };


                // This signature differs from the others. It uses a fixed order with no sort, no
                // URL, no apikey and no timestamp: issuerid + CardId + OldPwd + "N" + privateKey.
                // Example: "I", "C", "P" and key "K" hash "ICPNK".
                var sortlist = new List<string>();
                sortlist.Add(issuerid);
                sortlist.Add(CardId);
                sortlist.Add(OldPwd);
                sortlist.Add(isVerifyPassword);
                sortlist.Add(privateKey);
                var s = sortlist.ToArray();
                var key = Md5Hex(string.Join("", s));
                _params.Add("mac", key);
                // privateKey and the card password are filtered out of the logged list.
                NoPay.Submit.Log("UNBankMerchant", order_id + " 卡余额查询======请求报文：" + JsonConvert.SerializeObject(sortlist.Where(x => x != privateKey && x != OldPwd)));
                Result = HtptHeleper.HttpPost(Api_url + "/culsite/wechat/infoByAll/para", _params);
                NoPay.Submit.Log("UNBankMerchant", order_id + " 卡余额查询======返回报文：" + Result);
                var Root = JsonConvert.DeserializeObject<CardInfoRoot>(Result);
                // A bound card is refused by throwing, which the catch turns into the error
                // document.
                if (Root.isCardBind == "Y")
                {
                    throw new Exception($"当前卡号【{CardId}】已绑定电子卡,实卡消费功能取消,请使用电子二维码进行消费");
                }


                xe.Add(new XElement("return_code", "SUCCESS"));
                xe.Add(new XElement("MESSAGE", ""));
                xe.Add(new XElement("order_id", order_id));
                xe.Add(new XElement("pay_nd", order_id));
                xe.Add(new XElement("money_type", "CNY"));
                // Reports the first card's balance. An empty cards list throws and is caught.
                // pay_nd simply repeats order_id.
                xe.Add(new XElement("money", Root.ibaData.cards[0].balance));
                xe.Add(new XElement("pay_info", "银商_支付"));
                xe.Add(new XElement("payment", "预付卡"));

            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>余额查询内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.ToString() + ex.InnerException?.Message)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                // Logged under a different category from the other methods.
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", xDoc.ToString());
            }
            var doc = new XmlDocument();
            doc.LoadXml(xDoc.ToString());
            return doc;
        }
        #region 查询下



        /// <summary>
        /// 主扫查询
        /// </summary>
        /// <returns></returns>
        private QueryRoot Query(string orderNum = "", bool isFor = false)
        {
            // Without polling, one request is made. With isFor, the attempt count is
            // LMPollingTimes from appSettings, or 45 when it is absent. A non-numeric value throws
            // FormatException into the caller's catch. With 45 attempts all pending, the sleeps
            // alone total 90 seconds.
            int countFor = 1;
            if (isFor)
            {
                var LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                countFor = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
            }
            var Result = "";
            QueryRoot pResult = null;
            // The mac and timestamp are computed once, so every retry posts identical parameters.
            var _params = new Dictionary<string, string>
            {
                { "apikey",apiKey},
                { "timestamp",GetTimeStamp()},
                { "v","1"},
                { "orderId",orderNum},//商户订单
                { "merId",merId},
            };
            var sortlist = new List<string>();
            _params.ToList().ForEach(i => sortlist.Add(i.Value));
            sortlist.Add(Api_url + query_url);
            sortlist.Add(secretKey);
            var s = sortlist.ToArray();
            Array.Sort(s, string.CompareOrdinal);
            var key = Md5Hex(string.Join("", s));
            _params.Add("mac", key);
            NoPay.Submit.Log("UNBankMerchant", orderNum + " 查询======请求报文：" + JsonConvert.SerializeObject(sortlist.Where(x => x != secretKey)));
            // Post-decrement runs the body countFor times. Setting countFor to -1 exits after the
            // first reply that is not "00"/"P". A reply that is still pending after the last
            // attempt is returned as is, and a null reply throws to the caller.
            while (countFor-- > 0)
            {
                Result = HtptHeleper.HttpPost(Api_url + query_url, _params);
                NoPay.Submit.Log("UNBankMerchant", orderNum + " 查询======返回报文：" + Result);
                pResult = JsonConvert.DeserializeObject<QueryRoot>(Result);
                if (pResult.code == "00" && pResult.status == "P")
                {
                    System.Threading.Thread.Sleep(2000);
                }
                else
                {
                    countFor = -1;
                }
            }
            return pResult;
        }



        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="orderNum"></param>
        /// <param name="rfdorderNum"></param>
        /// <returns></returns>
        private QueryRoot RefundQuery(string orderNum, string rfdorderNum)
        {
            // Always polls. The count comes from RFDLMPollingTimes, with a default of 45 and the
            // same 2-second sleep per pending reply. It is only called from inside Refund's try.
            var RFDLMPollingTimes = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
            int countFor = Convert.ToInt32(string.IsNullOrEmpty(RFDLMPollingTimes) ? "45" : RFDLMPollingTimes);

            var Result = "";
            QueryRoot pResult = null;
            var _params = new Dictionary<string, string>
            {
                { "apikey",apiKey},
                { "timestamp",GetTimeStamp()},
                { "v","1"},
                { "orderId",orderNum},//原外部订单号
                { "refundOrderId",rfdorderNum},//退款订单号
                { "merId",merId},//商户代码
                { "terminal",termino}   //终端号

            };
            var sortlist = new List<string>();
            _params.ToList().ForEach(i => sortlist.Add(i.Value));
            // The refund-query path is a literal here rather than a field, and the same string is
            // signed and posted.
            sortlist.Add(Api_url + "/culsite/culapp/unionPayRefundCommonQuery");
            sortlist.Add(secretKey);
            var s = sortlist.ToArray();
            Array.Sort(s, string.CompareOrdinal);
            var key = Md5Hex(string.Join("", s));
            _params.Add("mac", key);
            NoPay.Submit.Log("UNBankMerchant", orderNum + " 退款查询======请求报文：" + JsonConvert.SerializeObject(sortlist.Where(x => x != secretKey)));
            while (countFor-- > 0)
            {
                Result = HtptHeleper.HttpPost(Api_url + "/culsite/culapp/unionPayRefundCommonQuery", _params);
                NoPay.Submit.Log("UNBankMerchant", orderNum + " 退款查询======返回报文：" + Result);
                pResult = JsonConvert.DeserializeObject<QueryRoot>(Result);
                if (pResult.code == "00" && pResult.status == "P")
                {
                    System.Threading.Thread.Sleep(2000);
                }
                else
                {
                    countFor = -1;
                }
            }
            return pResult;
        }

        #endregion

        /// <summary>
        /// 字符串MD5加密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string Md5Hex(string data)
        {
            // Produces two lower-case hex digits per byte, a 32-character string.
            var hash = new MD5CryptoServiceProvider();
            var bytes = hash.ComputeHash(Encoding.UTF8.GetBytes(data));
            StringBuilder sb = new StringBuilder();
            foreach (var item in bytes)
            {
                sb.Append(item.ToString("x2").ToLower());
            }
            return sb.ToString();
        }
        public string GetTimeStamp()
        {
            // Seconds since the Unix epoch in UTC. Convert.ToInt64 rounds fractional seconds, so
            // 100.6 seconds gives "101".
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

    }
}
