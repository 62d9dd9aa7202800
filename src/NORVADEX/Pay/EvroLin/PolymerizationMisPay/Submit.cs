/*
 * Sends pay, query, refund and cancel requests to a payment gateway and turns each JSON reply into
 * an XmlDocument rooted at WU_ROOT for the caller. The constructor loads merchant settings from an
 * encrypted config file and may swap in per-store or per-register codes, and every later request
 * shares these fields. Each call builds a string dictionary, signs it with the RSA private key,
 * logs it, posts it to url plus an endpoint path, then checks code and orderStatus. A status of
 * "0" means still processing and hands off to Inquire, which polls the query endpoint with 2
 * second sleeps until the order settles or the attempts run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Threading;
using NORVADEX.Pay.EvroLin.PolymerizationMisPay.Model;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.CodeDom;
using Common;
using System.Configuration;
using System.Net.Http;
namespace NORVADEX.Pay.EvroLin.PolymerizationMisPay
{
    /* 支付操作类 */
    public class Submit
    {
        /// <summary>
        /// Label mode from config, "0" when the element is missing or empty; it is copied into the
        /// payment element of every success reply and steers GetPayType.
        /// </summary>
        private string isacronym { get; set; }
        /// <summary>
        /// Gateway base address; each call appends its endpoint path, such as /misPay or
        /// /misOrderQuery.
        /// </summary>
        private string url { get; set; }

        /// <summary>
        /// RSA private key handed to AppUtil.signParam for every request signature.
        /// </summary>
        private string cusRsaPrivateKey { get; set; }

        /// <summary>
        /// Merchant code sent with every request; the constructor may replace it, and terminalCode,
        /// with the matching CodeRelation entry.
        /// </summary>
        private string merCode { get; set; }
        private string terminalCode { get; set; }
        private string braCode { get; set; }

        /// <summary>
        /// Chooses how CodeRelation entries are matched: "1" matches on the register code, any
        /// other value on the store code.
        /// </summary>
        private string ConfigType { get; set; }
        /// <summary>
        /// Settings are read once here and shared by all later calls; recorgan or device picks the
        /// CodeRelation entry depending on ConfigType.
        /// </summary>
        public Submit(string recorgan, string device, string filename)
        {
            XElement root = null;
            try
            {
                // Decryption is keyed by this machine's MAC address; if it returns null, every
                // setting stays null and no error is raised here.
                root = global::Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (root != null)
                {
                    // Example: an absent or empty isacronym element gives "0", while " 1 " gives
                    // "1" after Trim.
                    isacronym = (root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value)) ? "0": root.Element("isacronym").Value.Trim();
                    cusRsaPrivateKey = root.Element("cusRsaPrivateKey")?.Value.Trim();
                    merCode = root.Element("merCode")?.Value.Trim();
                    terminalCode = root.Element("terminalCode")?.Value.Trim();
                    braCode = root.Element("braCode")?.Value.Trim();

                    url = root.Element("url")?.Value.Trim();

                    // Unlike the other settings this read has no null check, so a config without
                    // ConfigType throws here and is reported through the catch below.
                    ConfigType = root.Element("ConfigType").Value;
                    string CodeRelation = root.Element("CodeRelation")?.Value.Trim();

                    // CodeRelation holds a JSON array of CodeRelation objects; when it is absent
                    // or empty, the top-level merCode and terminalCode are kept.
                    if (!string.IsNullOrEmpty(CodeRelation))
                    {
                        List<CodeRelation> codeRelation = JsonConvert.DeserializeObject<List<CodeRelation>>(CodeRelation);
                        CodeRelation relation = new CodeRelation();
                        //根据收银机获取码
                        if (ConfigType == "1")
                        {
                            // FirstOrDefault takes the first entry whose Code equals the register
                            // code, so with duplicate codes the later entries are ignored.
                            relation = codeRelation.FirstOrDefault(x => x.Code == device);
                            if (relation == null)
                            {
                                throw new Exception("前置机未找到当前收银机 " + device + " 的商户配置信息,请检查支付配置");
                            }
                        }
                        else
                        {
                            // Same lookup, keyed by the store code recorgan instead of the
                            // register.
                            relation = codeRelation.FirstOrDefault(x => x.Code == recorgan);
                            if (relation == null)
                            {
                                throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                            }
                        }

                        if (relation == null)
                        {
                            throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
                        }
                        // Only merCode and terminalCode come from the matched entry; braCode keeps
                        // its top-level value.
                        this.merCode = relation.merCode;
                        this.terminalCode = relation.terminalCode;
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner message, such as the not-found text above, is appended to the prefix
                // so the caller sees why loading failed.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }


        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="auth_type">支付方式</param>
        /// <param name="order_id">单号</param>
        /// <param name="subject">标题description</param>
        /// <param name="money">金额</param>
        /// <param name="discountableMoney">折扣金额</param>
        /// <param name="auth_code">条码</param>
        /// <param name="rec_organ">门店code</param>
        /// <param name="rec_device">收银机code</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="goods_info">商品</param>
        /// <param name="pr">支付记录</param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Starts from an empty success-shaped reply; each outcome below fills or replaces it
            // before the shared conversion at the end.
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            System.Xml.Linq.XElement RETURN_BODY = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_BODY));
            var responseXml = "";
            try
            {
                //封装请求参数
                Dictionary<string, string> contentBody = new Dictionary<string, string>();
                // The request carries rec_organ as braCode rather than the configured braCode
                // field.
                contentBody.Add("merCode", merCode);
                contentBody.Add("braCode", rec_organ);
                contentBody.Add("terminalCode", terminalCode);
                // money goes out unchanged as an integer string, so 1250 is sent as "1250".
                contentBody.Add("amount", money.ToString());
                contentBody.Add("merOrderNo", order_id);
                contentBody.Add("authCode", auth_code);
                contentBody.Add("signType", "RSA");
                // The signature is computed from the dictionary as it stands at this point, so
                // sign has to be the last entry added; anything added afterwards would not be
                // covered by it.
                contentBody.Add("sign", AppUtil.signParam(contentBody, cusRsaPrivateKey));

                // req is serialized only for the log; HttpPost below sends the dictionary itself.
                string req = Newtonsoft.Json.JsonConvert.SerializeObject(contentBody);

                NoPay.Submit.Log("PolymerizationMisPay", order_id + "======支付请求报文：" + req);

                //发送请求
                responseXml = HttpHelper.HttpPost(url + "/misPay", contentBody);

                // The raw reply is logged before parsing, so a reply that fails to parse still
                // leaves a trace.
                NoPay.Submit.Log("PolymerizationMisPay", order_id + "======支付响应报文：" + responseXml);

                // A reply that is not valid JSON throws and ends in the internal-error branch; a
                // reply that deserializes to null fails every ?. check and takes the failure
                // branch.
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<scanQrPayResponse>(responseXml);
                string tradeNo = response?.data?.orderNo;

                // Success needs both code "0" and orderStatus "1"; orderStatus "0" with code "0"
                // means still processing and returns a polling Inquire on merOrderNo instead.
                if (response?.code == "0" && response?.data?.orderStatus == "1")
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    RETURN_BODY = new XElement("RETURN_DATA");
                    doc.Root.Add(new XElement("BODY", RETURN_BODY));

                    RETURN_BODY.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_BODY.Add(new XElement("return_msg", ""));
                    RETURN_BODY.Add(new XElement("order_id", order_id));
                    RETURN_BODY.Add(new XElement("pay_nd", tradeNo));
                    RETURN_BODY.Add(new XElement("money_type", "CNY"));
                    // The reply reports the requested money, not an amount read back from the
                    // gateway; money 1250 gives <money>1250</money>.
                    RETURN_BODY.Add(new XElement("money", money));
                    RETURN_BODY.Add(new XElement("pay_info", "通联刷卡_支付"));
                    // payment carries the configured isacronym value, not a pay type name.
                    RETURN_BODY.Add(new XElement("payment", isacronym));

                }
                else if (response?.code == "0" && response?.data?.orderStatus == "0")
                {
                    //轮询查询
                    return Inquire(order_id, tradeNo, auth_type, rec_organ, true);
                }
                else
                {
                    // Failure goes into HEAD as TYPE, CODE 200, TITLE and MESSAGE with an empty
                    // BODY; only success replies carry RETURN_DATA with return_code SUCCESS, so
                    // CODE alone does not tell the two apart.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + response?.code + "；" + response?.msg + " " + response?.data?.errMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // On a network error the order is not reported as failed; its state is settled by
                // polling Inquire on merOrderNo, which needs no gateway number, hence the empty
                // pay_nd.
                NoPay.Submit.Log("PolymerizationMisPayRSA_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                QueryRecord queryRecord = new QueryRecord();
                return Inquire(order_id, "", auth_type, rec_organ, true);
            }
            catch (Exception ex)
            {
                // Other errors, such as invalid JSON, are escaped with SecurityElement.Escape and
                // include the raw response text.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseXml) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The XDocument becomes an XmlDocument by a round trip through its string form.
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(doc.ToString());
            return xd;
        }
        /// <summary>
        /// 查询 
        /// </summary>
        /// <param name="order_id">单号</param>
        /// <param name="pay_nd">流水号</param>
        /// <param name="auth_type">支付方式</param>
        /// <param name="rec_organ">门店code</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            // Returns the reply of the last attempt; with isFor false exactly one query is made.
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            System.Xml.Linq.XElement RETURN_BODY = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_BODY));
            string responseXml = "";
            try
            {
                int PollingTimes = 1;
                if (isFor)
                {
                    string time = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // With isFor true the attempt count comes from the LMPollingTimes app setting,
                    // 45 when unset or empty; a non-numeric value makes Convert.ToInt32 throw and
                    // ends in the internal-error reply.
                    PollingTimes = Convert.ToInt32(string.IsNullOrEmpty(time)? "45": time);
                }

                // The loop ends when attempts run out or a final answer sets PollingTimes to -1.
                while (PollingTimes > 0)
                {
                    // The dictionary is rebuilt on each attempt, so every request gets a fresh
                    // randomStr and a new signature.
                    Dictionary<string, string> contentBody = new Dictionary<string, string>();
                    contentBody.Add("merCode", merCode);
                    contentBody.Add("braCode", rec_organ);
                    // The order is found by merOrderNo only; for refund and cancel polls this is
                    // the refund or cancel id, not the original order number.
                    contentBody.Add("merOrderNo", order_id);
                    contentBody.Add("randomStr", GetNonceStr(20));
                    // The caller's public IP from IPHelper is part of the signed body.
                    contentBody.Add("ip", IPHelper.getIPAddrPubic());
                    contentBody.Add("signType", "RSA");
                    contentBody.Add("sign", AppUtil.signParam(contentBody, cusRsaPrivateKey));

                    string req = Newtonsoft.Json.JsonConvert.SerializeObject(contentBody);

                    NoPay.Submit.Log("PolymerizationMisPay", order_id + "======查询请求报文：" + req);
                    //发送请求
                    responseXml = HttpHelper.HttpPost(url + "/misOrderQuery", contentBody);
                    NoPay.Submit.Log("PolymerizationMisPay", order_id + "======查询响应报文：" + responseXml);

                    var response = Newtonsoft.Json.JsonConvert.DeserializeObject<orderQueryResponse>(responseXml);
                    string tradeNo = response?.data?.orderNo;

                    // On success the money element comes from the reply's actualAmount, unlike Pay
                    // and Refund, which echo the caller's amount.
                    if (response?.code == "0" && response?.data?.orderStatus == "1")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        RETURN_BODY = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", RETURN_BODY));
                        RETURN_BODY.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_BODY.Add(new XElement("return_msg", ""));
                        RETURN_BODY.Add(new XElement("order_id", order_id));
                        RETURN_BODY.Add(new XElement("pay_nd", tradeNo));
                        RETURN_BODY.Add(new XElement("money_type", "CNY"));
                        RETURN_BODY.Add(new XElement("money", response?.data?.actualAmount));
                        RETURN_BODY.Add(new XElement("pay_info", "通联刷卡_查询"));
                        RETURN_BODY.Add(new XElement("payment", isacronym));
                        // -1 stops the loop after this pass.
                        PollingTimes = -1;
                    }
                    else if (response?.code == "0" && response?.data?.orderStatus == "0")
                    {
                        // A pending reply writes this message, which becomes the result if no
                        // later attempt settles the order; with isFor false the single attempt
                        // ends here.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.data?.orderStatus + "；" + response?.data?.errMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        PollingTimes--;
                        // The sleep also runs after the final attempt. With the default 45
                        // attempts a pending order is waited on for at least 90 seconds of sleep
                        // in total.
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        // Any other code or status, a null reply included, is treated as final and
                        // stops polling at once.
                        PollingTimes = -1;
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + response?.msg + ";" + response?.code + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");

                    }
                }

            }
            catch (WebException ex)
            {
                // A network error during a query ends polling at once and is reported with the raw
                // response text, with no further attempts.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseXml) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseXml) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(doc.ToString());
            return xd;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">退款ID</param>
        /// <param name="order_id">原订单号</param>
        /// <param name="pay_nd">原流水交易</param>
        /// <param name="money">原订单金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="rec_organ">门店code</param>
        /// <param name="rec_device">收银机code</param>
        /// <param name="rec_man">操作员</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // doc holds the result and docxml is the one being built; the success path fills the
            // first RETURN_BODY, which stays attached because docxml is only replaced on failure.
            var doc = new XmlDocument();
            var docxml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            System.Xml.Linq.XElement RETURN_BODY = new XElement("RETURN_DATA");
            docxml.Root.Add(new XElement("BODY", RETURN_BODY));
            string responseXml = "";
            try
            {
                //封装请求参数
                Dictionary<string, string> contentBody = new Dictionary<string, string>();
                contentBody.Add("merCode", merCode);
                contentBody.Add("braCode", rec_organ);
                contentBody.Add("randomStr", GetNonceStr(20));
                contentBody.Add("terminalCode", terminalCode);
                // merOrderNo is the new refund id and oriMerOrderNo the order being refunded.
                contentBody.Add("merOrderNo", refund_id);
                contentBody.Add("oriMerOrderNo", order_id);
                // amount is the refund, so a refund of 500 on an order of 1250 sends "500".
                contentBody.Add("amount", refund_fee.ToString());
                contentBody.Add("signType", "RSA");
                contentBody.Add("sign", AppUtil.signParam(contentBody, cusRsaPrivateKey));
                string req = Newtonsoft.Json.JsonConvert.SerializeObject(contentBody);

                NoPay.Submit.Log("PolymerizationMisPay", order_id + "======退货请求报文：" + req);
                //发送请求
                responseXml = HttpHelper.HttpPost(url + "/misOrderRefund", contentBody);
                NoPay.Submit.Log("PolymerizationMisPay", order_id + "======退货响应报文：" + responseXml);

                // The refund reply is read with the payment response type; only code, msg and
                // data's orderNo, orderStatus and errMsg are used.
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<scanQrPayResponse>(responseXml);
                string tradeNo = response?.data?.orderNo;
                // A pending status polls Inquire by refund_id, so a settled reply then carries
                // refund_id as order_id and pay_info 通联刷卡_查询.
                if (response?.code == "0" && response?.data?.orderStatus == "1")
                {

                    RETURN_BODY.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_BODY.Add(new XElement("return_msg", ""));
                    RETURN_BODY.Add(new XElement("order_id", order_id));
                    RETURN_BODY.Add(new XElement("pay_nd", tradeNo));
                    RETURN_BODY.Add(new XElement("money_type", "CNY"));
                    // money reports the refunded amount refund_fee.
                    RETURN_BODY.Add(new XElement("money", refund_fee));
                    RETURN_BODY.Add(new XElement("pay_info", "通联刷卡_退款"));
                    RETURN_BODY.Add(new XElement("payment", isacronym));

                }
                else if (response?.code == "0" && response?.data?.orderStatus == "0")
                {
                    //轮询查询
                    return Inquire(refund_id, tradeNo, auth_type, rec_organ, true);
                }
                else
                {
                    docxml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + response?.code + "；" + response?.msg + " " + response?.data?.errMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                // A network error is reported as such; unlike Pay there is no fallback query.
                docxml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseXml) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                docxml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseXml) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The built XDocument is loaded into the result through its string form.
            doc.LoadXml(docxml.ToString());
            return doc;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="order_id">原订单号</param>
        /// <param name="rec_organ">门店code</param>
        /// <param name="rec_device">收银机code</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="cancel_Id">撤销ID（建议在原订单号后加_long，例如原订单号WU1234567890123456789012345_0000001234，撤销则传WU1234567890123456789012345_0000001234_long）</param>
        /// <returns></returns>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            // Builds the same request shape as Refund but posts to /misOrderCancel with the full
            // money as amount.
            var doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            System.Xml.Linq.XElement RETURN_BODY = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_BODY));
            string responseXml = "";
            try
            {
                //封装请求参数
                Dictionary<string, string> contentBody = new Dictionary<string, string>();
                contentBody.Add("merCode", merCode);
                contentBody.Add("braCode", rec_organ);
                contentBody.Add("randomStr", GetNonceStr(20));
                contentBody.Add("terminalCode", terminalCode);
                // cancel_Id becomes the new merOrderNo and order_id is the order being cancelled.
                contentBody.Add("merOrderNo", cancel_Id);
                contentBody.Add("oriMerOrderNo", order_id);
                contentBody.Add("amount", money.ToString());
                contentBody.Add("signType", "RSA");
                contentBody.Add("sign", AppUtil.signParam(contentBody, cusRsaPrivateKey));
                string req = Newtonsoft.Json.JsonConvert.SerializeObject(contentBody);

                NoPay.Submit.Log("PolymerizationMisPay", order_id + "======撤销请求报文：" + req);
                //发送请求
                responseXml = HttpHelper.HttpPost(url + "/misOrderCancel", contentBody);
                NoPay.Submit.Log("PolymerizationMisPay", order_id + "======撤销响应报文：" + responseXml);

                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<scanQrPayResponse>(responseXml);
                string tradeNo = response?.data?.orderNo;
                // A settled cancel reply has no money element; a pending one polls Inquire by
                // cancel_Id with an empty auth_type.
                if (response?.code == "0" && response?.data?.orderStatus == "1")
                {
                    RETURN_BODY.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_BODY.Add(new XElement("return_msg", ""));
                    RETURN_BODY.Add(new XElement("order_id", order_id));
                    RETURN_BODY.Add(new XElement("pay_nd", tradeNo));
                    RETURN_BODY.Add(new XElement("money_type", "CNY"));
                    RETURN_BODY.Add(new XElement("pay_info", "通联刷卡_撤销"));
                    RETURN_BODY.Add(new XElement("payment", isacronym));

                }
                else if (response?.code == "0" && response?.data?.orderStatus == "0")
                {
                    //轮询查询
                    return Inquire(cancel_Id, tradeNo, "", rec_organ, true);
                }
                else
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + response?.code + "；" + response?.msg + " " + response?.data?.errMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // There is no separate WebException branch, so network errors also come back
                // titled 撤销内部错误.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseXml) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(doc.ToString());
            return xd;
        }

        /// <summary>
        /// Maps a payTypeCode to a label in groups of three codes; codes not listed give 其他.
        /// </summary>
        private string GetPayType(string payType)
        {
            string type = "";
            switch (payType)
            {
                case "VSP551":
                case "VSP552":
                case "VSP553":
                    type = "银联";
                    break;
                case "VSP511":
                case "VSP512":
                case "VSP513":
                    type = "支付宝";
                    break;
                case "VSP501":
                case "VSP502":
                case "VSP503":
                    type = "微信";
                    break;
                case "VSP541":
                case "VSP542":
                case "VSP543":
                    type = "翼支付";
                    break;
                case "VSPL01":
                case "VSPL02":
                case "VSPL03":
                    type = "龙支付";
                    break;
                case "VSP611":
                case "VSP612":
                case "VSP613":
                    type = "数币";
                    break;
                case "VSP906":
                case "VSP907":
                case "VSP908":
                    type = "音信云";
                    break;
                default:
                    type = "其他";
                    break;
            }
            // Formats the label by isacronym: "0" prefixes 通联, "1" returns it bare, "2" returns
            // 通联支付 whatever the code, and any other value is itself returned; VSP512 with "0"
            // gives 通联支付宝.
            if (isacronym == "0")
            {
                return "通联" + type;
            }
            else if(isacronym == "1")
            {
                return type;
            }
            else if(isacronym == "2")
            {
                return "通联支付";
            }
            return isacronym;
        }
        /// <summary>
        /// Builds a lowercase alphanumeric string of lenth characters from a cryptographic RNG;
        /// lenth 0 yields an empty string.
        /// </summary>
        private string GetNonceStr(int lenth)
        {
            string str = "";
            char[] ArrChar = "0123456789abcdefghijklmnopqrstuvwxyz".ToCharArray();
            using (RandomNumberGenerator ran = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < lenth; i++)
                {
                    ran.GetBytes(buffer);
                    // Each character takes four random bytes read as a uint, modulo 36; a value of
                    // 100 gives 100 % 36 = 28, and index 28 is 's'.
                    str += ArrChar[BitConverter.ToUInt32(buffer, 0) % (uint)ArrChar.Length];

                }
            }
            return str;
        }

    }
}
