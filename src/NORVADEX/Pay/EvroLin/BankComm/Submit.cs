/*
 * Sends payment, query and refund requests to a bank digital-currency wallet API and turns each
 * reply into the WU_ROOT XML document callers expect. The constructor loads the app id, RSA keys,
 * merchant id and base URL from an encrypted file. Every request then takes the same path: common
 * fields from BaseParms, a biz_content JSON made of BaseParmsBiz's req_head plus a per-operation
 * req_body, an RSA-SHA256 signature over the ordered fields, an HTTP call, and deserialisation
 * into BankReponse. Pay and Refund send their order and then poll the order-query endpoint while
 * the state is pending; Inquire queries only once. On success RETURN_DATA is filled; a failure
 * replaces the whole document with a HEAD that carries TITLE and MESSAGE.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.PayRecord;
using Utils;
using Common;
using PayModel;

using NORVADEX.Pay.EvroLin.NoPay;
using sdk_cop;
using BankComm.sdk_cop;
using Newtonsoft.Json;
using PayBody = BankComm.sdk_cop.CodeUtil;
using ReqHead = BankComm.sdk_cop.CodeUtil;
using RefundBody = BankComm.sdk_cop.Refund;
using QueryBody = BankComm.sdk_cop.Query;
using System.Threading;
using System.Security.Cryptography.X509Certificates;

using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using System.Configuration;
using System.Net;

namespace NORVADEX.Pay.EvroLin.BankComm
{
    //交通银行数字货币
    public class Submit
    {
        #region 变量

        /// <summary>
        /// 应用ID
        /// </summary>
        private string appid { get; set; }

        /// <summary>
        /// 网关公钥
        /// </summary>
        private string APIGW_PUBLIC_KEY { get; set; }

        /// <summary>
        /// 应用号私钥
        /// </summary>
        private string MY_PRIVATE_KEY { get; set; }

        /// <summary>
        /// API地址(从配置文件中读取)
        /// </summary>
        private string api_url { get; set; }

        /// <summary>
        /// Merchant number placed in every req_body (payment, refund and query), alongside the app
        /// id that goes in the outer fields.
        /// </summary>
        private string mcht_id{ get; set; }

        private string isacronym{ get; set; }

        #endregion

        /// <summary>
        /// 从配置文件拿商户号、密钥
        /// </summary>
        /// <param name="filename">配置文件</param>
        /// <param name="rec_organ">机构</param>
        public Submit(string filename, string rec_organ)
        {

            XElement xele = null;
            try
            {
                // The file is decrypted with the local MAC address from GetSystemInfo as the
                // second argument. If DecryptFile returns null, no exception is raised here and
                // every setting stays null.
                xele = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (xele != null)
                {
                    // A missing element gives null through ?. for these three fields, whereas url
                    // falls back to "", so api_url + Method then becomes just the method path.
                    this.appid = xele.Element("appid")?.Value.Trim();
                    this.APIGW_PUBLIC_KEY = xele.Element("APIGW_PUBLIC_KEY")?.Value.Trim();
                    this.MY_PRIVATE_KEY = xele.Element("MY_PRIVATE_KEY")?.Value.Trim();
                    this.mcht_id = xele.Element("mcht_id")?.Value.Trim();
                    this.api_url = xele.Element("url") != null ? xele.Element("url").Value.Trim() : "";
                    // Falls back to "1" when the element is absent or empty. A whitespace-only
                    // value is not empty before Trim, so "  " ends up as "" rather than "1".
                    this.isacronym = xele.Element("isacronym") == null || string.IsNullOrEmpty(xele.Element("isacronym").Value)? "1" : xele.Element("isacronym").Value.Trim();
                }
            }
            catch (Exception ex)
            {
                // Any failure, decryption included, is rethrown as CustomException with the outer
                // and inner messages appended to the text.
                throw new CommonPayModel.CustomException("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }
        /*
* 受理
*/
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string authCode, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Skeleton for the success case: an empty HEAD and a BODY/RETURN_DATA for the branches
            // below to fill. Every failure branch discards it and parses a whole new document.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));
            string sProduct_ID = "";
            try
            {
                //下单
                string Method = "/api/walletpay/misPayOrder/v1";
                Dictionary<string, string> param = this.BaseParms();
                Dictionary<string, object> bizModel = this.BaseParmsBiz();
                // money goes in as its integer string, for example 1250 becomes "1250". It sits
                // next to the two fixed codes, the merchant id, authCode and order_id.
                bizModel.Add("req_body", new PayBody(money+"","156","05",this.mcht_id,authCode,order_id));

                // biz_content is sent as a single JSON string that holds req_head and req_body, so
                // the signature covers it as one value.
                param.Add("biz_content", JsonConvert.SerializeObject(bizModel));
                //请求参数排序
                string singstr = WebUtilsBankComm.buildOrderedSignStr(Method, param);
                NoPay.Submit.Log("BankComm", order_id + "======支付代签字符串：" + singstr);

                // The signature is computed before "sign" is added to param, so the signed text
                // holds the method path and all the other fields but not the signature itself.
                // Adding sign earlier would change the signed string.
                string sign = RSAClass.RSAFromPkcs8.signWithRSASHA256(singstr, MY_PRIVATE_KEY, "UTF-8");
                param.Add("sign", sign);

                // A WebException that escapes this order call lands in the TIME_OUT branch below.
                string result = WebUtilsBankComm.GetResponseJson(api_url + Method, param, "UTF-8");
                NoPay.Submit.Log("BankComm", order_id + "======支付请求响应：" + result);
                BankReponse bankRes = JsonConvert.DeserializeObject<BankReponse>(result);
                if (bankRes.rsp_biz_content.rsp_head.response_code == "CIPP0004PY0000" || bankRes.rsp_biz_content.rsp_head.response_code == "CIPP0004PY0001")//处理中和成功
                {
                    //查询
                    BankReponse res = Query(order_id);
                    // Only txn_state "06" together with trans_state "N" counts as paid. Any other
                    // state, including "01"/"02" still left when polling runs out, is reported as
                    // 查询失败 with that state. On success pay_nd is the bank's sys_order_no and money
                    // is the bank's total_amount, not the amount that was sent.
                    if (res.rsp_biz_content.rsp_body.txn_state == "06"&&res.rsp_biz_content.rsp_body.trans_state=="N")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", res.rsp_biz_content.rsp_body.sys_order_no));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", res.rsp_biz_content.rsp_body.total_amount));
                        body.Add(new XElement("pay_info", "交行_查询"));
                        body.Add(new XElement("payment", "数字货币"));

                    }
                    else
                    {
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>订单状态：" + res.rsp_biz_content.rsp_body.txn_state + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }

                }
                else
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>三方返回错误：" + bankRes.rsp_biz_content.rsp_head.response_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {

                // Query rethrows its own errors as plain Exception, so a network failure during
                // polling arrives in the general catch below; only one from the order call reaches
                // this branch. The skeleton is kept and RETURN_DATA gets TIME_OUT with an empty
                // pay_nd.
                NoPay.Submit.Log("CmbPayBtoC", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                body.Add(new XElement("return_code", "TIME_OUT"));
                body.Add(new XElement("MESSAGE", "客户端网络异常,请检查服务器网络"));
                body.Add(new XElement("order_id", order_id));
                body.Add(new XElement("pay_nd", ""));
            }
            catch (Exception ex)
            {
                // Escape keeps characters such as < and & in the exception text from breaking the
                // XML that Parse builds. sProduct_ID is still "" here, so it adds nothing.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + sProduct_ID) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The XDocument is serialised to text and reloaded as the XmlDocument that callers
            // receive.
            XmlDocument rs = new XmlDocument();
            rs.LoadXml(xdoc.ToString());
            return rs;
        }
        /*
       * 查询
       */
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));
            string sProductID = "";
            try
            {
                // The argument order differs from the Alipay Inquire: order_id comes first.
                // QueryIN makes one request, so an order that is still pending is reported as 查询失败
                // with its state rather than being waited on.
                BankReponse res = QueryIN(order_id);
                if (res.rsp_biz_content.rsp_body.txn_state == "06" && res.rsp_biz_content.rsp_body.trans_state == "N")
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", ""));
                    body.Add(new XElement("order_id", order_id));
                    body.Add(new XElement("pay_nd", res.rsp_biz_content.rsp_body.sys_order_no));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", res.rsp_biz_content.rsp_body.total_amount));
                    body.Add(new XElement("pay_info", "交行_查询"));
                    body.Add(new XElement("payment", "数字货币"));

                }
                else
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>订单状态：" + res.rsp_biz_content.rsp_body.txn_state + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (WebException ex)
            {

                NoPay.Submit.Log("CmbPayBtoC", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                body.Add(new XElement("return_code", "TIME_OUT"));
                body.Add(new XElement("MESSAGE", "客户端网络异常,请检查服务器网络"));
                body.Add(new XElement("order_id", order_id));
                body.Add(new XElement("pay_nd", ""));
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + sProductID) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument rs = new XmlDocument();
            rs.LoadXml(xdoc.ToString());
            return rs;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">退款流水</param>
        /// <param name="order_id">原交易商户订单</param>
        /// <param name="pay_nd">原交易系统订单</param>
        /// <param name="money">原交易金额（最小单位）</param>
        /// <param name="refund_fee">退款金额</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));
            string sProductID = "";
            try
            {
                // The cache check takes the refund id, the merchant order and the bank order. When
                // it returns true, no new refund request is sent: the state is read back through
                // RefundQuery and returned straight away.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))//退款流水 原交易商户订单 原交易系统订单
                {
                    BankReponse resQ = RefundQuery(order_id);
                    // "04" and "05" (in refund and refunded, as the inline note says) succeed only
                    // with trans_state "N". money echoes the refund_fee argument, for example
                    // 12.50m gives "12.50", rather than an amount from the bank.
                    if (resQ.rsp_biz_content.rsp_body.txn_state == "04" || resQ.rsp_biz_content.rsp_body.txn_state == "05")//退款中和成功
                    {
                        if (resQ.rsp_biz_content.rsp_body.trans_state == "N")//N 正常
                        {
                            body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("MESSAGE", ""));
                            body.Add(new XElement("order_id", order_id));
                            body.Add(new XElement("pay_nd", resQ.rsp_biz_content.rsp_body.sys_order_no));
                            body.Add(new XElement("money_type", "CNY"));
                            body.Add(new XElement("money", refund_fee.ToString()));
                            body.Add(new XElement("pay_info", "交行_退款"));
                            body.Add(new XElement("payment", "数字货币"));
                        }
                        else { xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>订单状态：" + resQ.rsp_biz_content.rsp_body.txn_state + "</MESSAGE></HEAD><BODY/></WU_ROOT>"); }
                    }
                    else { xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>订单状态：" + resQ.rsp_biz_content.rsp_body.txn_state + "</MESSAGE></HEAD><BODY/></WU_ROOT>"); }
                    // This early return converts and returns by itself, skipping the shared
                    // conversion at the end of the method.
                    XmlDocument rss = new XmlDocument();
                    rss.LoadXml(xdoc.ToString());
                    return rss;
                }



                //下单
                string Method = "/api/walletpay/misRefund/v1";
                // A fresh dictionary is needed for each request, because "biz_content" and "sign"
                // are added with Add, and adding the same key twice would throw.
                Dictionary<string, string> param = this.BaseParms();
                Dictionary<string, object> bizModel = this.BaseParmsBiz();
                // refund_fee + "" keeps the decimal's scale, so 5m gives "5" and 5.00m gives
                // "5.00"; the request carries whichever form the caller passed.
                bizModel.Add("req_body", new RefundBody(order_id, refund_fee + "", "156", this.mcht_id, refund_id));

                param.Add("biz_content", JsonConvert.SerializeObject(bizModel));
                //请求参数排序
                string singstr = WebUtilsBankComm.buildOrderedSignStr(Method, param);
                NoPay.Submit.Log("BankComm", order_id + "======退款代签字符串：" + singstr);

                // As in Pay, the signature is made before "sign" is added so that it is not part
                // of the signed text.
                string sign = RSAClass.RSAFromPkcs8.signWithRSASHA256(singstr, MY_PRIVATE_KEY, "UTF-8");
                param.Add("sign", sign);

                string result = WebUtilsBankComm.GetResponseJson(api_url + Method, param, "UTF-8");
                NoPay.Submit.Log("BankComm", order_id + "======退款请求响应：" + result);
                BankReponse bankRes = JsonConvert.DeserializeObject<BankReponse>(result);
                // As in Pay, either accepted response code moves on to the refund query. Any other
                // code is reported as a failure with the bank's message.
                if (bankRes.rsp_biz_content.rsp_head.response_code == "CIPP0004PY0000" || bankRes.rsp_biz_content.rsp_head.response_code == "CIPP0004PY0001")//处理中和成功
                {
                    //查询
                    BankReponse res = RefundQuery(order_id);
                    // These are the same state rules as the cached branch above, so a repeated
                    // refund and a new one produce the same XML.
                    if (res.rsp_biz_content.rsp_body.txn_state == "04" || res.rsp_biz_content.rsp_body.txn_state == "05")//退款中和成功
                    {
                        if (res.rsp_biz_content.rsp_body.trans_state == "N")//N 正常
                        {
                            body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("MESSAGE", ""));
                            body.Add(new XElement("order_id", order_id));
                            body.Add(new XElement("pay_nd", res.rsp_biz_content.rsp_body.sys_order_no));
                            body.Add(new XElement("money_type", "CNY"));
                            body.Add(new XElement("money", refund_fee.ToString()));
                            body.Add(new XElement("pay_info", "交行_退款"));
                            body.Add(new XElement("payment", "数字货币"));
                           

                        }
                        else { xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>订单状态：" + res.rsp_biz_content.rsp_body.txn_state + "</MESSAGE></HEAD><BODY/></WU_ROOT>"); }
                    }
                    else { xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>订单状态：" + res.rsp_biz_content.rsp_body.txn_state + "</MESSAGE></HEAD><BODY/></WU_ROOT>"); }
                }
                else
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>三方返回错误：" + bankRes.rsp_biz_content.rsp_head.response_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (Exception ex)
            {
                // Refund has no WebException branch, so network failures also end up here as
                // 退款内部错误. The resulting document is also written to the error log.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + sProductID) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-BankComm", xdoc.ToString());
            }
            XmlDocument rs = new XmlDocument();
            rs.LoadXml(xdoc.ToString());
            return rs;
        }
        /*
* 撤销 不支持
*/
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd,string cancel_Id,int money )
        {
            // Sends no request: the returned document has an empty RETURN_DATA with no
            // return_code, and every argument is ignored.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));

            XmlDocument rs = new XmlDocument();
            rs.LoadXml(xdoc.ToString());
            return rs;
        }

        #region 通用


        /*
        * 查询关单
        */
        private BankReponse  Query( string order_id, string orderNum = "")
        {

            // LMPollingTimes comes from appSettings and defaults to 45 when missing or empty. A
            // non-numeric value makes Convert throw FormatException here, outside the try, so this
            // method's catch does not log it.
            string sPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
            int iPollingTimes = Convert.ToInt32(string.IsNullOrEmpty(sPollingTimes) ? "45" : sPollingTimes);
            BankReponse bankRes =new BankReponse();
            string CommandRefId = "";
            string ExternalRefNumber = "";
            string ErrorDescription = "";
            try
            {
               
                string Method = "/api/walletpay/misQueryOrder/v1";
                // The counter goes down once in the while test and once more in the pending
                // branch, so each pending reply uses two counts. With 45, requests run at counter
                // values 45, 43, …, 1, which is at most 23 requests with a 2-second sleep after
                // each pending one, about 46 seconds in all.
                while (iPollingTimes-- > 0)
                {
                    Dictionary<string, string> param = this.BaseParms();
                    Dictionary<string, object> bizModel = this.BaseParmsBiz();
                    // Query type "01" with the order id and merchant id. The whole request is
                    // rebuilt and signed again on each pass because BaseParms and BaseParmsBiz
                    // give a new timestamp and new ids every time.
                    bizModel.Add("req_body", new QueryBody("01", order_id + "", this.mcht_id));
                    param.Add("biz_content", JsonConvert.SerializeObject(bizModel));
                    //请求参数排序
                    string singstr = WebUtilsBankComm.buildOrderedSignStr(Method, param);
                    NoPay.Submit.Log("BankComm", order_id + "======查询代签字符串：" + singstr);
                    string sign = RSAClass.RSAFromPkcs8.signWithRSASHA256(singstr, MY_PRIVATE_KEY, "UTF-8");
                    param.Add("sign", sign);

                    string result = WebUtilsBankComm.GetResponseJson(api_url + Method, param, "UTF-8");
                    NoPay.Submit.Log("BankComm", order_id + "======查询请求响应：" + result);
                    bankRes = JsonConvert.DeserializeObject<BankReponse>(result);

                    // Setting the counter to -1 ends the loop on the next test. That happens on
                    // any response code other than the two accepted ones, and on any state other
                    // than the pending "01"/"02".
                    if (bankRes.rsp_biz_content.rsp_head.response_code == "CIPP0004PY0000"|| bankRes.rsp_biz_content.rsp_head.response_code == "CIPP0004PY0001")
                    {
                        if (bankRes.rsp_biz_content.rsp_body.txn_state == "01"|| bankRes.rsp_biz_content.rsp_body.txn_state == "02")//查询中 待付款
                        {
                            iPollingTimes = iPollingTimes - 1;
                            Thread.Sleep(2000);
                            continue;
                        }
                        else { iPollingTimes = -1; }
                    }
                    else { iPollingTimes = -1; }

                }
                // Returns the last response whatever its state. If polling runs out while the
                // order is still pending, the caller gets that pending response and has to check
                // txn_state itself.
                return bankRes;
            }
            catch (Exception ex)
            {
                // Logs the failure, then throws a new plain Exception that carries only the
                // message text, so callers never see the original exception type. CommandRefId,
                // ExternalRefNumber and ErrorDescription are still "" at this point.
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-BankComm", "查询异常" + ex.Message + CommandRefId + ExternalRefNumber + ErrorDescription);
                throw new Exception("查询异常" + ex.Message + CommandRefId);
            }
        }
        //实时
        private BankReponse QueryIN(string order_id, string orderNum = "")
        {

            // Starting at 1 allows exactly one request. A pending reply still goes through the
            // 2-second sleep, after which the counter is -1 and the loop ends.
            int iPollingTimes = 1;
            BankReponse bankRes = new BankReponse();
            string CommandRefId = "";
            string ExternalRefNumber = "";
            string ErrorDescription = "";
            try
            {

                string Method = "/api/walletpay/misQueryOrder/v1";
                while (iPollingTimes-- > 0)
                {
                    Dictionary<string, string> param = this.BaseParms();
                    Dictionary<string, object> bizModel = this.BaseParmsBiz();
                    bizModel.Add("req_body", new QueryBody("01", order_id + "", this.mcht_id));
                    param.Add("biz_content", JsonConvert.SerializeObject(bizModel));
                    //请求参数排序
                    string singstr = WebUtilsBankComm.buildOrderedSignStr(Method, param);
                    NoPay.Submit.Log("BankComm", order_id + "======查询代签字符串：" + singstr);
                    string sign = RSAClass.RSAFromPkcs8.signWithRSASHA256(singstr, MY_PRIVATE_KEY, "UTF-8");
                    param.Add("sign", sign);

                    string result = WebUtilsBankComm.GetResponseJson(api_url + Method, param, "UTF-8");
                    NoPay.Submit.Log("BankComm", order_id + "======查询请求响应：" + result);
                    bankRes = JsonConvert.DeserializeObject<BankReponse>(result);

                    if (bankRes.rsp_biz_content.rsp_head.response_code == "CIPP0004PY0000" || bankRes.rsp_biz_content.rsp_head.response_code == "CIPP0004PY0001")
                    {
                        if (bankRes.rsp_biz_content.rsp_body.txn_state == "01" || bankRes.rsp_biz_content.rsp_body.txn_state == "02")//查询中 待付款
                        {
                            iPollingTimes = iPollingTimes - 1;
                            Thread.Sleep(2000);
                            continue;
                        }
                        else { iPollingTimes = -1; }
                    }
                    else { iPollingTimes = -1; }

                }
                return bankRes;
            }
            catch (Exception ex)
            {
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-BankComm", "查询异常" + ex.Message + CommandRefId + ExternalRefNumber + ErrorDescription);
                throw new Exception("查询异常" + ex.Message + CommandRefId);
            }
        }
        //退款轮询
        private BankReponse RefundQuery(string order_id, string orderNum="")
        {
            // Refund polling reads its own RFDLMPollingTimes setting, with the same default of 45
            // and the same two-counts-per-pending-reply loop, so it also makes at most 23
            // requests.
            string sPollingTimes = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
            int iPollingTimes = Convert.ToInt32(string.IsNullOrEmpty(sPollingTimes) ? "45" : sPollingTimes);
            BankReponse bankRes = new BankReponse();
            string CommandRefId = "";
            string ExternalRefNumber = "";
            string ErrorDescription = "";
            try
            {

                // Uses the same query endpoint and query type "01" as the payment query; refund
                // progress is read from the same txn_state field.
                string Method = "/api/walletpay/misQueryOrder/v1";
                while (iPollingTimes-- > 0)
                {
                    Dictionary<string, string> param = this.BaseParms();
                    Dictionary<string, object> bizModel = this.BaseParmsBiz();
                    bizModel.Add("req_body", new QueryBody("01", order_id + "", this.mcht_id));
                    param.Add("biz_content", JsonConvert.SerializeObject(bizModel));
                    //请求参数排序
                    string singstr = WebUtilsBankComm.buildOrderedSignStr(Method, param);
                    NoPay.Submit.Log("BankComm", order_id + "======查询代签字符串：" + singstr);
                    string sign = RSAClass.RSAFromPkcs8.signWithRSASHA256(singstr, MY_PRIVATE_KEY, "UTF-8");
                    param.Add("sign", sign);

                    string result = WebUtilsBankComm.GetResponseJson(api_url + Method, param, "UTF-8");
                    NoPay.Submit.Log("BankComm", order_id + "======查询请求响应：" + result);
                    bankRes = JsonConvert.DeserializeObject<BankReponse>(result);

                    if (bankRes.rsp_biz_content.rsp_head.response_code == "CIPP0004PY0000"|| bankRes.rsp_biz_content.rsp_head.response_code == "CIPP0004PY0001")
                    {
                        if (bankRes.rsp_biz_content.rsp_body.txn_state == "01" || bankRes.rsp_biz_content.rsp_body.txn_state == "02")//查询中 待付款
                        {
                            iPollingTimes = iPollingTimes - 1;
                            Thread.Sleep(2000);
                            continue;
                        }
                        else { iPollingTimes = -1; }
                    }
                    else { iPollingTimes = -1; }
                   

                }
                return bankRes;
            }
            catch (Exception ex)
            {
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-BankComm", "查询异常" + ex.Message + CommandRefId + ExternalRefNumber + ErrorDescription);
                throw new Exception("查询异常" + ex.Message + CommandRefId);
            }
        }

        /// <summary>
        /// 请求参数
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> BaseParms()
        {
            // Outer fields common to all requests. timestamp uses local time in the format the API
            // expects, and msg_id is the 32 hex digits of a new GUID without hyphens, so every
            // request and every polling pass carries a distinct id.
            return new Dictionary<string, string>
            {
                 {"app_id",this.appid},
                 {"charset","UTF-8"},
                 {"fmt_type","json"},
                 {"timestamp",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")},//调用发出时间，取值范围：yyyy-MM-dd HH:mm:ss
                {"msg_id",Guid.NewGuid().ToString().Replace("-","")}//请求报文交易流水,Unique Id，确保每次请求唯一
            };
        }
        /// <summary>
        /// biz参数
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> BaseParmsBiz()
        {
            // req_head gets a yyyyMMddHHmmss time and a 28-character id: the first 27 hex digits
            // of a GUID followed by one random digit from 0 to 9.
            return new Dictionary<string, object>
            {
                {"req_head",new ReqHead(DateTime.Now.ToString("yyyyMMddHHmmss"),Guid.NewGuid().ToString().Replace("-","").Substring(0,27)+new Random().Next(10).ToString())}
            };
        }

        /// <summary>
        /// Maps "1" to "5" to display names. Any other value, null included, matches no case and
        /// returns "未知".
        /// </summary>
        private string GetPayType(string payType)
        {
            string sPayType = "未知";
            switch (payType)
            {
                case "1":
                    sPayType = "微信";
                    break;
                case "2":
                    sPayType = "支付宝";
                    break;
                case "3":
                    sPayType = "QQ钱包";
                    break;
                case "4":
                    sPayType = "银联";

                    break;
                case "5":
                    sPayType = "数字货币";
                    break;
            }
            return sPayType;
        }
        #endregion
    }
}
