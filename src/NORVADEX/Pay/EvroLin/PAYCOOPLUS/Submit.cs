/*
 * Runs barcode payment, order query and refund against a gateway that signs its requests, and
 * returns each outcome as a WU_ROOT XML envelope. The constructor decrypts a per-machine settings
 * file and picks the merchant number for the store. Pay, Inquire and Refund each build the same
 * common parameters, sign the sorted key=value string from getParamSrc with an RSA-SHA256 private
 * key, post through HttpHelper.HttpPost and read data[0] of the reply. A SUCCESS status fills
 * RETURN_DATA with return_code SUCCESS; other outcomes set a HEAD MESSAGE with an empty BODY. Pay
 * hands pending or network-failed payments to Inquire, which polls for a final status.
 */
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using RSAClass;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Common;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PAYCOOPLUS.Model;
using NORVADEX.Pay.EvroLin.PayRecord;
using Utils;

namespace NORVADEX.Pay.EvroLin.PAYCOOPLUS
{
    /// <summary>
    /// sitemgr扣费请求类
    /// </summary>
    public class Submit
    {
        #region 字段
        /// <summary>
        /// Picks how GetPayType labels a payment. "0" is the default when the element is missing or
        /// empty. "1" and "2" are handled in GetPayType, and any other value is returned there as
        /// the label itself.
        /// </summary>
        private string isacronym { get; set; }
        private string APPID { get; set; }
        private string MerchantNo { get; set; }
        private string MY_PRIVATE_KEY { get; set; }
        private string url { get; set; }
        #endregion

        #region 扩展方法

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="recorgan">门店</param>
        /// <param name="filename">加密商户配置文件</param>
        public Submit(string recorgan, string filename)
        {
            XElement configInfo = null;
            try
            {
                // Decrypted with this machine's MAC address. A null result leaves every field
                // null, and nothing in this constructor throws for it.
                configInfo = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (configInfo != null)
                {
                    APPID = configInfo.Element("APPID")?.Value;
                    isacronym = configInfo.Element("isacronym") == null || string.IsNullOrEmpty(configInfo.Element("isacronym").Value) ? "0" : configInfo.Element("isacronym").Value.Trim();//是外卡isacronym=1
                    MerchantNo = configInfo.Element("MerchantNo")?.Value;
                    MY_PRIVATE_KEY = configInfo.Element("MY_PRIVATE_KEY")?.Value;
                    url = configInfo.Element("url")?.Value;

                    // CodeRelation holds a JSON list of Code/MerchantNo pairs. When it is present,
                    // the entry whose Code equals recorgan replaces the MerchantNo element:
                    // [{"Code":"S01","MerchantNo":"M9"}] with recorgan S01 gives M9. A store
                    // missing from the list, or an empty list, throws.
                    var codeRelationjson = configInfo.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(codeRelationjson))
                    {
                        var MerchInfo = JsonConvert.DeserializeObject<List<CodeRelation>>(codeRelationjson);
                        var currentMerchInfo = MerchInfo.FirstOrDefault(x => x.Code == recorgan);
                        if (currentMerchInfo == null)
                        {
                            throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }
                        MerchantNo = currentMerchInfo.MerchantNo;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a missing store, is rethrown as a new Exception that
                // carries only the messages. The original exception type and stack are not kept.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 微智付付款
        /// </summary>
        /// <param name="auth_type">付款方式</param>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">商品描述</param>
        /// <param name="money">支付金额(单位分)</param>
        /// <param name="auth_code">条码</param>
        /// <param name="rec_organ">门店</param>
        /// <param name="rec_device">设备</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="goods_info">条码参数包含这个条码可支持微信和支付宝两种支付方式</param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // The starting envelope. Every path in Pay replaces it or returns early, so callers
            // never receive its empty RETURN_DATA.
            XDocument xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var body = new XElement("RETURN_DATA");
            xRoot.Root.Add(new XElement("BODY", body));

            string responseContent = "";
            try
            {
                // These common parameters are shared with Inquire and Refund. The timestamp uses
                // local time, and every key added here is part of the signed string.
                Dictionary<string, string> paramsPOST = new Dictionary<string, string>();
                paramsPOST.Add("app_id", APPID);
                paramsPOST.Add("format", "JSON");
                paramsPOST.Add("charset", "UTF-8");
                paramsPOST.Add("sign_type", "RSA2");
                paramsPOST.Add("version", "2.0");
                paramsPOST.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                paramsPOST.Add("method", "paycloud.pay.barcodepay");
                paramsPOST.Add("merchant_no", MerchantNo);
                paramsPOST.Add("out_order_no", order_id);
                // money is in fen and is sent in yuan: 1250 gives "12.5" and 1200 gives "12". The
                // decimal separator follows the current culture.
                paramsPOST.Add("trans_amount", (Convert.ToDecimal(money) / 100).ToString());
                paramsPOST.Add("auth_code", auth_code);    //被扫支付的授权码
                paramsPOST.Add("description", "描述");

                // The signature covers every parameter above and is added afterward, so sign
                // itself is not in the signed string.
                string src = getParamSrc(paramsPOST);
                var sign = RSAFromPkcs8.signWithRSASHA256(src, MY_PRIVATE_KEY, "UTF-8");
                paramsPOST.Add("sign", sign);

                var poststr = JsonConvert.SerializeObject(paramsPOST);
                NoPay.Submit.Log("PAYCOOPLUS", order_id + "======支付请求报文：" + poststr);
                // poststr is what gets logged. The body actually sent is the form encoding of
                // paramsPOST, built inside HttpPost.
                responseContent = HttpHelper.HttpPost(url, poststr, paramsPOST);
                NoPay.Submit.Log("PAYCOOPLUS", order_id + "======支付响应报文：" + responseContent);
                PAYCOOPLUSResponse response = JsonConvert.DeserializeObject<PAYCOOPLUSResponse>(responseContent);

                // Any code other than "0" is a failure. msg is inserted without escaping, so a
                // null response, or a '<' or '&' in msg, makes this line throw, and the general
                // catch below builds the reply.
                if (response?.code != "0")
                {
                    xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                    + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + response?.code + "；" + response.msg
                    + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    // With code "0", only the first data element is read. A missing or empty data
                    // list throws here and ends in the general catch.
                    string status = response?.data[0]?.trans_status;
                    string trade_no = response?.data[0]?.trans_no; //返回的支付交易号
                    if (status == "SUCCESS")
                    {
                        // A fresh envelope is built. money is trans_amount in yuan as the gateway
                        // returned it, not the fen amount passed in.
                        xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        body = new XElement("RETURN_DATA");
                        xRoot.Root.Add(new XElement("BODY", body));
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("return_msg", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", trade_no));  //外部交易平台返回的支付交易号
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", response?.data[0]?.trans_amount));//总交易金额
                        body.Add(new XElement("pay_info", "微智付_支付"));
                        // The payment label depends on both payment_method and the isacronym mode.
                        body.Add(new XElement("payment", GetPayType(response?.data[0]?.payment_method)));//支付类型
                    }
                    else if (status == "PREORDER" || status == "USERPAYING" || status == "PROCESSING")
                    {
                        // Pending statuses go to Inquire with polling on, and its envelope is
                        // returned as this payment's result.
                        return Inquire(order_id, trade_no, auth_type, "", true);
                    }
                    else
                    {
                        xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                        + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + status + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭"
                                        + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }

            }
            catch (WebException e)
            {
                // A network failure leaves the payment outcome unknown, so the order is queried
                // with polling instead of being reported as failed.
                NoPay.Submit.Log("PAYCOOPLUSPayRSA_Echase", order_id + "======客户端网络异常：" + e.Message + e.InnerException?.Message);
                new PayRecord.QueryRecord();
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception e)
            {
                // The exception text and any response body are escaped with SecurityElement.Escape
                // so they cannot break the XML being parsed.
                xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                            + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + responseContent)
                                            + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The XDocument is reparsed from its text into an XmlDocument, the type every public
            // method returns.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xRoot.ToString());
            return xml;
        }
        /// <summary>
        /// 微智付查询订单
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">交易号</param>
        /// <param name="auth_type">付款方式</param>
        /// <param name="rec_organ">门店</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            // If LMPollingTimes is 0 or negative, the loop never runs and this envelope with an
            // empty RETURN_DATA is returned.
            XDocument xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var body = new XElement("RETURN_DATA");
            xRoot.Root.Add(new XElement("BODY", body));
            string responseContent = "";
            try
            {
                // One query by default. With isFor set, LMPollingTimes sets the number of
                // attempts: 45 when unset, and a non-numeric value throws into the general catch.
                // With the 2 s sleep, 45 attempts wait about 90 s plus request time.
                int times = 1;
                #region 查询配置
                if (isFor)
                {
                    var ConfigTimesString = ConfigurationManager.AppSettings["LMPollingTimes"];//循环次数
                    times = Convert.ToInt32(string.IsNullOrEmpty(ConfigTimesString) ? "45" : ConfigTimesString);
                }
                #endregion
                // times = -1 is the exit signal for final outcomes. Only pending statuses
                // decrement it, so the loop repeats only while the order stays pending.
                while (times > 0)
                {
                    // Parameters, timestamp and signature are rebuilt on every attempt, so each
                    // request carries a current timestamp.
                    Dictionary<string, string> paramsPOST = new Dictionary<string, string>();
                    paramsPOST.Add("app_id", APPID);
                    paramsPOST.Add("format", "JSON");
                    paramsPOST.Add("charset", "UTF-8");
                    paramsPOST.Add("sign_type", "RSA2");
                    paramsPOST.Add("version", "2.0");
                    paramsPOST.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    paramsPOST.Add("method", "paycloud.pay.orderquery");
                    paramsPOST.Add("merchant_no", MerchantNo);
                    paramsPOST.Add("out_order_no", order_id);

                    string src = getParamSrc(paramsPOST);
                    var sign = RSAFromPkcs8.signWithRSASHA256(src, MY_PRIVATE_KEY, "UTF-8");
                    paramsPOST.Add("sign", sign);

                    var poststr = JsonConvert.SerializeObject(paramsPOST);
                    NoPay.Submit.Log("PAYCOOPLUS", order_id + "======查询请求报文：" + poststr);
                    responseContent = HttpHelper.HttpPost(url, poststr, paramsPOST);
                    NoPay.Submit.Log("PAYCOOPLUS", order_id + "======查询响应报文：" + responseContent);
                    PAYCOOPLUSResponse response = JsonConvert.DeserializeObject<PAYCOOPLUSResponse>(responseContent);
                    // A non-zero code stops polling at once. As in Pay, a null response or an
                    // unescaped msg ends in the general catch.
                    if (response?.code != "0")
                    {
                        xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.code + "；" + response.msg
                                + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        times = -1;
                    }
                    else
                    {
                        string status = response?.data[0]?.trans_status;
                        string trade_no = response?.data[0]?.trans_no; //返回的支付交易号
                        if (status == "SUCCESS")
                        {
                            xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                            body = new XElement("RETURN_DATA");
                            xRoot.Root.Add(new XElement("BODY", body));
                            body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("return_msg", ""));
                            body.Add(new XElement("order_id", order_id));
                            body.Add(new XElement("pay_nd", trade_no));  //外部交易平台返回的支付交易号
                            body.Add(new XElement("money_type", "CNY"));
                            // Here money is customer_paid_amount, while Pay reports trans_amount.
                            body.Add(new XElement("money", response?.data[0]?.customer_paid_amount));//总交易金额
                            body.Add(new XElement("pay_info", "微智付_查询"));
                            body.Add(new XElement("payment", GetPayType(response?.data[0]?.payment_method)));
                            //指定次数内查询成功
                            times = -1;
                        }
                        else if (status == "PREORDER" || status == "USERPAYING" || status == "PROCESSING")
                        {
                            // The envelope set here is what the caller gets if attempts run out
                            // while the order is still pending. The 2 s sleep also runs after the
                            // last attempt.
                            times--;
                            xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                            + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + status + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭"
                            + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            System.Threading.Thread.Sleep(2000);//支付查询，2S后查询
                        }
                        else
                        {
                            xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                        + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + status + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭"
                                        + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            // A closed or failed status ends polling with this failure message.
                            times = -1;
                        }
                    }
                }

            }
            catch (WebException e)
            {
                // A network error on any attempt ends polling at once with this envelope; the
                // query is not retried.
                xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                            + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + responseContent)
                                            + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                            + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + responseContent)
                                            + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xRoot.ToString());
            return xml;
        }
        /// <summary>
        /// 微智付退款
        /// </summary>
        /// <param name="refund_id">退款编号</param>
        /// <param name="order_id">原订单号</param>
        /// <param name="pay_nd">原交易号</param>
        /// <param name="money">原订单金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">付款方式</param>
        /// <param name="rec_organ">门店</param>
        /// <param name="rec_device">设备</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="reason">退款原因</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // On SUCCESS this envelope's RETURN_DATA is filled in place, so unlike Pay and
            // Inquire, the success path keeps the initial document.
            XDocument xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var body = new XElement("RETURN_DATA");
            xRoot.Root.Add(new XElement("BODY", body));

            string responseContent = "";
            try
            {
                Dictionary<string, string> paramsPOST = new Dictionary<string, string>();
                paramsPOST.Add("app_id", APPID);
                paramsPOST.Add("format", "JSON");
                paramsPOST.Add("charset", "UTF-8");
                paramsPOST.Add("sign_type", "RSA2");
                paramsPOST.Add("version", "2.0");
                paramsPOST.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                paramsPOST.Add("method", "paycloud.pay.orderrefund");
                paramsPOST.Add("merchant_no", MerchantNo);
                paramsPOST.Add("out_order_no", order_id);
                paramsPOST.Add("out_refund_no", refund_id);
                paramsPOST.Add("orig_trans_no", pay_nd);    //原交易号
                // refund_fee is in fen, like Pay's money: 300 gives "3". out_refund_no identifies
                // this refund, and orig_trans_no links it to the original trade.
                paramsPOST.Add("refund_amount", (Convert.ToDecimal(refund_fee) / 100).ToString());

                string src = getParamSrc(paramsPOST);
                var sign = RSAFromPkcs8.signWithRSASHA256(src, MY_PRIVATE_KEY, "UTF-8");
                paramsPOST.Add("sign", sign);

                var poststr = JsonConvert.SerializeObject(paramsPOST);
                NoPay.Submit.Log("PAYCOOPLUS", order_id + "======退款请求报文：" + poststr);
                responseContent = HttpHelper.HttpPost(url, poststr, paramsPOST);
                NoPay.Submit.Log("PAYCOOPLUS", order_id + "======退款响应报文：" + responseContent);
                PAYCOOPLUSResponse response = JsonConvert.DeserializeObject<PAYCOOPLUSResponse>(responseContent);

                // Here msg is read with ?., so a null response yields a failure message instead of
                // an exception. msg is still inserted unescaped.
                if (response?.code != "0")
                {
                    xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                        + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款交易</TITLE><MESSAGE>退款失败:" + response?.code + "；" + response?.msg
                                        + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    string status = response?.data[0]?.trans_status;
                    // Refund returns pay_platform_trans_no as pay_nd, whereas Pay and Inquire
                    // return trans_no.
                    string trade_no = response?.data[0]?.pay_platform_trans_no;
                    if (status == "SUCCESS")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("return_msg", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", trade_no));  //外部交易平台返回的支付交易号
                        body.Add(new XElement("money_type", "CNY"));
                        // money echoes the requested refund in yuan, not an amount read from the
                        // response.
                        body.Add(new XElement("money", (Convert.ToDecimal(refund_fee) / 100).ToString()));
                        body.Add(new XElement("pay_info", "微智付_退款"));
                        body.Add(new XElement("payment", GetPayType(response?.data[0]?.payment_method)));
                    }
                    else if (status == "PREORDER" || status == "PROCESSING")
                    {
                        // Pending refunds are not polled; the caller is told to retry later.
                        // USERPAYING is not in this list, so it falls to the failure branch.
                        xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                        + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款处理中:" + status + ",请稍后重试"
                                        + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    {
                        xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                        + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + status + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭"
                                        + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
            }
            catch (WebException e)
            {
                xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                            + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + responseContent)
                                            + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception e)
            {
                xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                                            + "<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + responseContent)
                                            + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xRoot.ToString());
            return xml;
        }
        /// <summary>
        /// 微智付撤销
        /// </summary>
        /// <param name="auth_type">付款方式</param>
        /// <param name="order_id">原订单号</param>
        /// <param name="rec_organ">门店</param>
        /// <param name="rec_device">设备</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="pay_nd">原交易号</param>
        /// <param name="cancel_Id">撤销编号</param>
        /// <param name="money">金额</param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            // Sends no request. The caller gets the envelope with an empty RETURN_DATA and no
            // return_code.
            XDocument xRoot = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var body = new XElement("RETURN_DATA");
            xRoot.Root.Add(new XElement("BODY", body));

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xRoot.ToString());
            return xml;
        }

        #endregion

        #region 功能方法

        /// <summary>
        /// 获取待签名字符串
        /// </summary>
        /// <param name="paramsMap"></param>
        /// <returns></returns>
        public static string getParamSrc(Dictionary<string, String> paramsMap)
        {
            // Keys are sorted with OrderBy's default, culture-sensitive string comparer and joined
            // as key=value pairs with '&', without URL-encoding: {method:"x", app_id:"a"} gives
            // "app_id=a&method=x". A null value becomes "k=". An empty dictionary makes Substring
            // throw, because the length would be -1.
            var sortParams = paramsMap.OrderBy(objDic => objDic.Key);
            StringBuilder content = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in sortParams)
            {
                string k = kvp.Key;
                string v = kvp.Value;
                content.Append(k + "=" + v + "&");
            }
            return content.ToString().Substring(0, content.ToString().Length - 1);
        }
        /// <summary>
        /// 付款方式
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            // Maps the gateway's payment_method code to a display name. Null and any unlisted
            // code, including dcep, become "其他".
            string payTypeName = "";
            switch (payType)
            {
                case "WECHATPAY": //微信支付
                    payTypeName = "微信";
                    break;
                case "ALIPAY": //支付宝支付
                    payTypeName = "支付宝";
                    break;
                case "UNIONPAY_QRCODE": //银联二维码支付
                    payTypeName = "银联二维码";
                    break;
                case "UNIONPAY": //银联卡支付
                    payTypeName = "银联卡";
                    break;
                case "E-CNY": //数字人民币支付
                    payTypeName = "数字人民币";
                    break;
                default:
                    payTypeName = "其他";
                    break;
            }
            // In mode "0" the name gets a fixed bank prefix: ALIPAY gives the prefix plus "支付宝".
            // The digital-currency codes are the exception: E-CNY stays "数字人民币" and dcep stays
            // "其他".
            if (isacronym == "0")
            {
                if (payType == "dcep" || payType == "E-CNY")//数字人民币特殊处理
                {
                    return payTypeName;
                }
                return "工行" + payTypeName;
            }
            else if (isacronym == "1")
            {
                // Mode "1" returns the name without any prefix.
                return payTypeName;
            }
            else if (isacronym == "2")
            {
                // Mode "2" ignores the payment method and always returns one fixed label.
                return "工行支付";
            }
            // Any other isacronym value is returned as the label itself.
            return isacronym;
        }
        #endregion
    }
}
