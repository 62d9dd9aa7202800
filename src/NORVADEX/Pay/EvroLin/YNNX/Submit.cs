/*
 * Carries payment, query, refund and cancel operations to the YNNX gateway. Each operation starts
 * from BaseParams, adds its own fields, wraps them as {"request":{...}}, and signs that exact JSON
 * text with SM2 and the merchant private key. It posts the text through HtptHeleper with the cert
 * number, then verifies the reply text against the header signature with the platform public key.
 * Results come back in the WU_ROOT XML shape: success data under BODY/RETURN_DATA, failures as
 * HEAD TITLE and MESSAGE. Pending payments and refunds are polled through Query and RfdQuery, 2
 * seconds apart, so Pay, Inquire and Refund can block for a long time.
 */
using Common;
using Newtonsoft.Json;
using Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using NORVADEX.Pay.EvroLin.YNNX.Model;

namespace NORVADEX.Pay.EvroLin.YNNX
{
    /// <summary>
    /// 云南农信支付
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Endpoint that every operation posts to; the service key in the body selects the
        /// operation.
        /// </summary>
        private string req_url { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        private string merId
        {
            get; set;
        }

        /// <summary>
        /// 终端号
        /// </summary>
        private string temId
        {
            get; set;
        }
        /// <summary>
        /// 证书
        /// </summary>
        private string cert
        {
            // Sent as the cert header on each request when non-empty.
            get; set;
        }
        /// <summary>
        /// 是否上传E云
        /// </summary>
        private string isupload
        {
            get; set;
        }
        /// <summary>
        /// 平台公钥
        /// </summary>
        private string pubk { get; set; }

        /// <summary>
        /// 商户私钥
        /// </summary>
        private string prbk
        {
            // Hex private key scalar used by SM2Util.Sign for every request.
            get; set;
        }
        /// <summary>
        /// 支付类型是否显示为简写 0：原样输出 1：支付方式简写 2：显示农信简写
        /// </summary>
        private string isacronym
        {
            get; set;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="filename">密钥文件</param>
        /// <param name="rec_orgn">支行标准码</param>
        public Submit(string filename, string rec_orgn)
        {
            // A null decryption result is not treated as an error here; the fields then keep their
            // null defaults.
            XElement aetemp = null;
            try
            {
                aetemp = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (aetemp != null)
                {
                    merId = aetemp.Element("merId")?.Value.Trim();
                    temId = aetemp.Element("temId")?.Value.Trim();
                    req_url = aetemp.Element("req_url")?.Value.Trim();
                    cert = aetemp.Element("cert")?.Value.Trim();
                    pubk = aetemp.Element("pubk")?.Value.Trim();
                    prbk = aetemp.Element("prbk")?.Value.Trim();
                    // "0" when the element is missing or empty; otherwise the trimmed text, which
                    // GetPayType compares with "0", "1" and "2".
                    isacronym = aetemp.Element("isacronym")==null|| string.IsNullOrEmpty(aetemp.Element("isacronym").Value) ? "0" : aetemp.Element("isacronym").Value.Trim();
                }
            }
            catch (Exception ex)
            {
                // Any failure during loading, including decryption, is rethrown with the inner
                // message appended.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 支付接口
        /// </summary>
        /// <param name="auth_type">授权认证码支付方式</param>
        /// <param name="order_id">长度20，同一个商户（vtm_id）不可重复。</param>
        /// <param name="subject">说明。长度不超过20汉字，40字符。商户的订单信息可以通过该附加域下传，不推荐为空。</param>
        /// <param name="money">Number/Integer。订单金额。以分为单位，不能带小数点。</param>
        /// <param name="discountableMoney">优惠金额-大额交易作为是否支持折扣标识</param>
        /// <param name="auth_code">授权认证码。</param>
        /// <param name="rec_organ">支行标准行号。非法人使用，自查标准行号，为空时以80200代替。</param>
        /// <param name="rec_device">终端号</param>
        /// <param name="rec_man">柜员号</param>
        /// <param name="goods_info">商品名称</param>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            //构造操作成功返回报文
            XDocument doc = XDocument.Parse(@"<WU_ROOT>
                                                <HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" />
                                            </WU_ROOT>");
            // re_body is kept so success branches can add into it; failure branches replace doc,
            // leaving re_body detached.
            XElement re_body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", re_body));
            string responseStr = "";
            try
            {
                // BaseParams already holds service, seqNo, txnTime, merId, temId, versionName and
                // operatorName; Add throws on a duplicate key, so none of those may be added again
                // below.
                SortedDictionary<string, string> dicpay = BaseParams("PassiveScan");
                dicpay.Add("tradeNo", order_id);
                dicpay.Add("businessType", "001"//商品类型 固定
                );
                // Integer amount in fen, sent as a string.
                dicpay.Add("totalAmt", money.ToString());//交易金额
                dicpay.Add("totalNum", "1"); //暂定为1
                dicpay.Add("orderDesc", subject);//商品描述
                dicpay.Add("onlineFlag", "1");//联机标识 固定
                dicpay.Add("eventFlag", "0");//请求事件标识
                dicpay.Add("ccy", "156");//156-人民币
                dicpay.Add("authCode", auth_code);
                dicpay.Add("notifyUrl", "127.0.0.1");


                // Keys appear in the SortedDictionary's order, and that exact text is what gets
                // signed and sent.
                string str = JsonConvert.SerializeObject(new YNNXRequestRoot<SortedDictionary<string, string>>(dicpay));
                //生成sign：使用SM2sign方法
                string sign = SM2Util.Sign(str, prbk).ToUpper(); // 消息签名（使用私钥）
                NoPay.Submit.Log("YNNXPay", order_id + "======支付报文：" + str + ",ip:" + Common.IPHelper.GetPid());
                string Sign = "";
                // Sign receives the platform's reply signature from the response header.
                responseStr = HtptHeleper.HttpGet(req_url, str, ref Sign, sign, cert);
                NoPay.Submit.Log("YNNXPay", order_id + "======支付响应：" + responseStr + ",ip:" + Common.IPHelper.GetPid());
                // Any failure reading the reply, including a bad signature, a missing field, or an
                // exception from the pending branch, sends control to Inquire with polling instead
                // of reporting failure.
                try
                {
                    // Parsed before verification; a failed check below still aborts through the
                    // catch.
                    YNNXRoot resobj = JsonConvert.DeserializeObject<YNNXRoot>(responseStr);
                    // Verified over the raw reply text, not over a re-serialized object.
                    SM2Util.verifySign(responseStr, Sign, pubk);//客户端响应验签
                    if (resobj.response.code == "000000" && resobj.response.state == "1")
                    {
                        re_body.Add(new XElement("return_code", "SUCCESS"));
                        re_body.Add(new XElement("MESSAGE", ""));
                        re_body.Add(new XElement("order_id", order_id));
                        re_body.Add(new XElement("pay_nd", resobj.response.orderId));
                        re_body.Add(new XElement("money_type", "CNY"));
                        // totalAmt is used as returned, with no scaling; a null value becomes 0.
                        re_body.Add(new XElement("money", Convert.ToDecimal(resobj.response.totalAmt).ToString()));
                        re_body.Add(new XElement("pay_info", "云南农信_支付"));
                        re_body.Add(new XElement("payment", GetPayType(auth_type)));
                    }
                    else if (resobj.response.code == "000000" && resobj.response.state == "0")
                    {
                        // Accepted but pending: polls by order_id for up to LMPollingTimes
                        // attempts.
                        YNNXRoot queryResult = Query(order_id, resobj.response.orderId, true);
                        if (queryResult.response.code == "000000" && queryResult.response.state == "1")
                        {
                            re_body.Add(new XElement("return_code", "SUCCESS"));
                            re_body.Add(new XElement("MESSAGE", ""));
                            re_body.Add(new XElement("order_id", order_id));
                            re_body.Add(new XElement("pay_nd", queryResult.response.orderId));
                            re_body.Add(new XElement("money_type", "CNY"));
                            re_body.Add(new XElement("money", Convert.ToDecimal(queryResult.response.totalAmt).ToString()));
                            re_body.Add(new XElement("pay_info", "云南农信_支付"));
                            re_body.Add(new XElement("payment", GetPayType(auth_type)));

                        }
                        else
                        {
                            // The gateway's msg and subMsg are concatenated into the markup
                            // without escaping. If they contain < or &, Parse throws and the outer
                            // catch reports "支付内部错误".
                            doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + queryResult.response.msg + queryResult.response.subMsg + ",支付状态：0-受理中(待支付)，1-成功,2-失败，3-已关闭：" + queryResult.response.state + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            Log.Error2("MicroPay-YNNXPay", doc.ToString() + responseStr);
                        }
                    }
                    else
                    {
                        doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + resobj.response.msg + resobj.response.subMsg + ",支付状态：0-受理中(待支付)，1-成功,2-失败，3-已关闭：" + resobj.response.state + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Log.Error2("MicroPay-YNNXPay", doc.ToString() + responseStr);
                    }

                }
                catch (Exception)
                {
                    // Unreadable reply: the order is resolved by polling queries, and Inquire's
                    // document becomes the result.
                    return Inquire(order_id, "", auth_type, rec_organ, true);
                }
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape lets exception text with <, & or quotes still parse as
                // XML.
                doc = XDocument.Parse(@"<WU_ROOT>
                                                <HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
                                                    <TYPE>REMOTEACCESS</TYPE>
                                                    <CODE>200</CODE>
                                                    <TITLE>支付内部错误</TITLE>
                                                    <MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseStr) + @"</MESSAGE>
                                                </HEAD>
                                                <BODY />
                                              </WU_ROOT>");
                Log.Error2("MicroPay-YNNXPay", doc.ToString());
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(doc.ToString());
            return xmldoc;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">渠道流水号</param>
        /// <param name="auth_type">授权认证码方式</param>
        /// <param name="rec_organ">支行标准行号</param>
        /// <returns>返回当前银联码查询</returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            // isFor defaults to false, so a plain Inquire sends one query with no waiting.
            XDocument doc = XDocument.Parse(@"<WU_ROOT>
                                                <HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" />
                                            </WU_ROOT>");
            XElement re_body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", re_body));
            string responseStr = "";
            try
            {
                // Query swallows per-attempt errors. If every attempt failed, response is null,
                // reading code throws, and the catch reports an internal error; responseStr here
                // stays "".
                YNNXRoot queryResult = Query(order_id, pay_nd, isFor);
                if (queryResult.response.code == "000000" && queryResult.response.state == "1")
                {
                    re_body.Add(new XElement("return_code", "SUCCESS"));
                    re_body.Add(new XElement("MESSAGE", ""));
                    re_body.Add(new XElement("order_id", order_id));
                    re_body.Add(new XElement("pay_nd", queryResult.response.orderId));
                    re_body.Add(new XElement("money_type", "CNY"));
                    re_body.Add(new XElement("money", Convert.ToDecimal(queryResult.response.totalAmt).ToString()));
                    re_body.Add(new XElement("pay_info", "云南农信_查询"));
                    re_body.Add(new XElement("payment", GetPayType(auth_type)));

                }
                else
                {
                    // Any state other than "1", including "0" still pending after polling, is
                    // reported as a query failure with the state number in the message.
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>远程返回：" + queryResult.response.msg + queryResult.response.subMsg + ",支付状态：0-受理中(待支付)，1-成功,2-失败，3-已关闭：" + queryResult.response.state + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-YNNXPay", doc.ToString() + responseStr);
                }
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse(@"<WU_ROOT>
                                                <HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
                                                    <TYPE>REMOTEACCESS</TYPE>
                                                    <CODE>200</CODE>
                                                    <TITLE>查询内部错误</TITLE>
                                                    <MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseStr) + @"</MESSAGE>
                                                </HEAD>
                                                <BODY />
                                              </WU_ROOT>");
                Log.Error2("MicroPay-YNNXPay", doc.ToString());
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(doc.ToString());
            return xmldoc;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">退款号</param>
        /// <param name="order_id">原撤销订单号</param>
        /// <param name="pay_nd">渠道流水号</param>
        /// <param name="money">原交易金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">授权认证码支付方式</param>
        /// <param name="rec_organ">支行标准行号</param>
        /// <param name="rec_device">终端号</param>
        /// <param name="rec_man">柜员号</param>
        /// <param name="reason">退款原因。</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            //构造操作成功返回报文
            XDocument doc = XDocument.Parse(@"<WU_ROOT>
                                                <HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" />
                                            </WU_ROOT>");
            XElement re_body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", re_body));
            string responseStr = "";
            try
            {
                //退款重复申请，先查询退款结果
                if (RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    XmlDocument xmldocrfd = new XmlDocument();
                    // Previous application found: no new refund is sent. The earlier one is looked
                    // up by refund_id with RfdQuery, and this early return skips the apply
                    // request.
                    YNNXRoot rfdqueryResult = RfdQuery(refund_id, pay_nd);
                    if (rfdqueryResult.response.code == "000000" && rfdqueryResult.response.state == "1")
                    {
                        re_body.Add(new XElement("return_code", "SUCCESS"));
                        re_body.Add(new XElement("MESSAGE", ""));
                        re_body.Add(new XElement("order_id", order_id));
                        re_body.Add(new XElement("pay_nd", rfdqueryResult.response.orderId));
                        re_body.Add(new XElement("money_type", "CNY"));
                        re_body.Add(new XElement("money", Convert.ToDecimal(rfdqueryResult.response.totalAmt).ToString()));
                        re_body.Add(new XElement("pay_info", "云南农信_退款"));
                        re_body.Add(new XElement("payment", GetPayType(auth_type)));
                    }
                    else
                    {
                        doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>远程返回：" + rfdqueryResult.response.msg + rfdqueryResult.response.subMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Log.Error2("MicroPay-YNNXPay", doc.ToString());
                    }
                    xmldocrfd.LoadXml(doc.ToString());
                    return xmldocrfd;
                }
                // An empty tranCode makes BaseParams leave the tranCode key out.
                SortedDictionary<string, string> dicpay = BaseParams("RefundApply", "");
                dicpay.Add("tradeNo", refund_id);
                dicpay.Add("originTradeNo", order_id);
                dicpay.Add("orderId", pay_nd);
                // The refund amount, not the original money, is sent as totalAmt, in fen.
                dicpay.Add("totalAmt", refund_fee.ToString());//交易金额
                dicpay.Add("refundReason", reason);
                dicpay.Add("ccy", "156");
                dicpay.Add("notifyUrl", "127.0.0.1");

                string str = JsonConvert.SerializeObject(new YNNXRequestRoot<SortedDictionary<string, string>>(dicpay));
                //生成sign：使用SM2sign方法
                string sign = SM2Util.Sign(str, prbk).ToUpper(); // 消息签名
                NoPay.Submit.Log("YNNXPay", order_id + "======退款报文：" + str);
                string Sign = "";
                responseStr = HtptHeleper.HttpGet(req_url, str, ref Sign, sign, cert);
                NoPay.Submit.Log("YNNXPay", order_id + "======退款响应：" + responseStr);
                // Verification runs before parsing; a failure goes straight to the outer catch,
                // with no follow-up query as in Pay.
                SM2Util.verifySign(responseStr, Sign, pubk);//客户端响应验签
                YNNXRoot resobj = JsonConvert.DeserializeObject<YNNXRoot>(responseStr);
                // States "0" and "1" continue; any other code or state, such as 2 or 3, falls to
                // the failure branch.
                if (resobj.response.code == "000000" && (resobj.response.state == "0" || resobj.response.state == "1"))
                {
                    //受理中，需要查询
                    YNNXRoot queryResult = resobj.response.state == "1" ? resobj : RfdQuery(refund_id, pay_nd);
                    // State "1" reuses the apply reply; state "0" polls RfdQuery by refund_id for
                    // up to RFDLMPollingTimes attempts.
                    if (queryResult.response.code == "000000" && queryResult.response.state == "1")
                    {

                        re_body.Add(new XElement("return_code", "SUCCESS"));
                        re_body.Add(new XElement("MESSAGE", ""));
                        re_body.Add(new XElement("order_id", order_id));
                        // pay_nd and money come from the apply reply, even when the status came
                        // from RfdQuery.
                        re_body.Add(new XElement("pay_nd", resobj.response.orderId));
                        re_body.Add(new XElement("money_type", "CNY"));
                        re_body.Add(new XElement("money", Convert.ToDecimal(resobj.response.totalAmt).ToString()));
                        re_body.Add(new XElement("pay_info", "云南农信_退款"));
                        re_body.Add(new XElement("payment", GetPayType(auth_type)));
                    }
                    else
                    {
                        doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>远程返回：" + queryResult.response.msg + queryResult.response.subMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Log.Error2("MicroPay-YNNXPay", doc.ToString());
                    }
                }
                else
                {
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>远程返回：" + resobj.response.msg + resobj.response.subMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-YNNXPay", doc.ToString());
                }
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse(@"<WU_ROOT>
                                                <HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
                                                    <TYPE>REMOTEACCESS</TYPE>
                                                    <CODE>200</CODE>
                                                    <TITLE>退款内部错误</TITLE>
                                                    <MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseStr) + @"</MESSAGE>
                                                </HEAD>
                                                <BODY />
                                              </WU_ROOT>");
                Log.Error2("MicroPay-YNNXPay", doc.ToString());
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(doc.ToString());
            return xmldoc;
        }



        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="auth_type">授权认证码支付方式</param>
        /// <param name="order_id">原订单号</param>
        /// <param name="rec_organ">支行标准行号</param>
        /// <param name="rec_device">终端号</param>
        /// <param name="rec_man">柜员号</param>
        /// <param name="pay_nd">渠道流水号</param>
        /// <param name="cancel_Id">撤销订单号</param>
        /// <param name="money">撤销金额</param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            //构造操作成功返回报文
            XDocument doc = XDocument.Parse(@"<WU_ROOT>
                                                <HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" />
                                            </WU_ROOT>");
            XElement re_body = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", re_body));
            string responseStr = "";
            try
            {
                // Cancel sends one request and does not poll: only state "1" counts as success, so
                // a pending "0" is reported as failure.
                SortedDictionary<string, string> dicpay = BaseParams("RevokeOrder", "120123");
                dicpay.Add("tradeNo", cancel_Id);
                dicpay.Add("originTradeNo", order_id);
                dicpay.Add("orderId", pay_nd);
                // Amount in fen, as passed by the caller.
                dicpay.Add("totalAmt", money.ToString());
                string str = JsonConvert.SerializeObject(new YNNXRequestRoot<SortedDictionary<string, string>>(dicpay));
                //生成sign：使用SM2sign方法
                string sign = SM2Util.Sign(str, prbk).ToUpper(); // 消息签名
                NoPay.Submit.Log("YNNXPay", order_id + "======撤销报文：" + str);
                string Sign = "";
                responseStr = HtptHeleper.HttpGet(req_url, str, ref Sign, sign, cert);
                NoPay.Submit.Log("YNNXPay", order_id + "======撤销响应：" + responseStr);
                // A failed check throws to the outer catch, giving "撤销内部错误".
                SM2Util.verifySign(responseStr, Sign, pubk);//客户端响应验签
                YNNXRoot resobj = JsonConvert.DeserializeObject<YNNXRoot>(responseStr);
                if (resobj.response.code == "000000" && resobj.response.state == "1")
                {
                    re_body.Add(new XElement("return_code", "SUCCESS"));
                    re_body.Add(new XElement("MESSAGE", ""));
                    re_body.Add(new XElement("order_id", order_id));
                    re_body.Add(new XElement("pay_nd", resobj.response.orderId));
                    re_body.Add(new XElement("money_type", "CNY"));
                    re_body.Add(new XElement("money", Convert.ToDecimal(resobj.response.totalAmt).ToString()));
                    re_body.Add(new XElement("pay_info", "云南农信_撤销"));
                    re_body.Add(new XElement("payment", GetPayType(auth_type)));
                }
                else
                {
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>远程返回：" + resobj.response.msg + resobj.response.subMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-YNNXPay", doc.ToString());
                }
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse(@"<WU_ROOT>
                                                <HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
                                                    <TYPE>REMOTEACCESS</TYPE>
                                                    <CODE>200</CODE>
                                                    <TITLE>撤销内部错误</TITLE>
                                                    <MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseStr) + @"</MESSAGE>
                                                </HEAD>
                                                <BODY />
                                              </WU_ROOT>");
                Log.Error2("MicroPay-YNNXPay", doc.ToString());
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(doc.ToString());
            return xmldoc;
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="orderno"></param>
        /// <param name="origRespSsn"></param>
        /// <returns></returns>
        private YNNXRoot Query(string orderno, string origRespSsn, bool isFor = false)
        {
            string responseStr = "";
            // One attempt unless isFor is set; then LMPollingTimes decides, default 45, and
            // non-numeric text makes Convert.ToInt32 throw to the caller.
            int submitTimes = 1;

            if (isFor)
            {
                string times = ConfigurationManager.AppSettings["LMPollingTimes"];
                submitTimes = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
            }
            // Body and signature are built once, so every attempt resends identical bytes with the
            // same seqNo and txnTime.
            SortedDictionary<string, string> dicpay = BaseParams("QueryTrxState", "050003");
            dicpay.Add("tradeNo", orderno);
            string str = JsonConvert.SerializeObject(new YNNXRequestRoot<SortedDictionary<string, string>>(dicpay));
            //生成sign：使用SM2sign方法
            string sign = SM2Util.Sign(str, prbk).ToUpper(); // 消息签名
            YNNXRoot resobj = new YNNXRoot();
            try
            {
                // Runs at most submitTimes attempts; setting submitTimes to -1 ends the loop
                // early. With 45 attempts all pending, it sleeps 45 × 2 = 90 seconds, including
                // after the last attempt.
                while (submitTimes-- > 0)
                {
                    try
                    {
                        NoPay.Submit.Log("YNNXPay", orderno + "======查询报文：" + str + ",ip:" + Common.IPHelper.GetPid());
                        string Sign = "";
                        responseStr = HtptHeleper.HttpGet(req_url, str, ref Sign, sign, cert);
                        NoPay.Submit.Log("YNNXPay", orderno + "======查询响应：" + responseStr + ",ip:" + Common.IPHelper.GetPid());
                        SM2Util.verifySign(responseStr, Sign, pubk);//客户端响应验签
                        resobj = JsonConvert.DeserializeObject<YNNXRoot>(responseStr);
                        // Any state other than "0" ends polling, including 2, 3 or a null state.
                        if (resobj.response.state != "0")//状态：0受理中，1成功，2.失败，3.已关闭
                        {
                            submitTimes = -1;//停止查询
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(2000);
                        }
                    }
                    catch (Exception queyex)
                    {
                        // An attempt that throws is logged, followed by a 3-second wait, and still
                        // counts as one attempt; the last parsed reply, or an empty YNNXRoot with
                        // null response, is returned.
                        NoPay.Submit.Log("查询异常", "异常：" + queyex.InnerException?.Message + queyex.Message + orderno + "响应：" + responseStr);
                        System.Threading.Thread.Sleep(3000);

                    }

                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("查询异常", "异常：" + ex.InnerException?.Message + ex.Message + orderno + "响应：" + responseStr);
                // Only failures outside the per-attempt handling, such as logging, reach here and
                // are rethrown.
                throw ex;
            }
            return resobj;
        }
        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="orderno"></param>
        /// <param name="origRespSsn"></param>
        /// <returns></returns>
        private YNNXRoot RfdQuery(string orderno, string origRespSsn)
        {
            string responseStr = "";
            string times = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
            // RFDLMPollingTimes, default 10; at 2 seconds apart, up to about 20 seconds of
            // waiting.
            int submitTimes = Convert.ToInt32(string.IsNullOrEmpty(times) ? "10" : times);
            SortedDictionary<string, string> dicpay = BaseParams("RefundQuery", "050003");
            dicpay.Add("tradeNo", orderno);
            string str = JsonConvert.SerializeObject(new YNNXRequestRoot<SortedDictionary<string, string>>(dicpay));
            //生成sign：使用SM2sign方法
            string sign = SM2Util.Sign(str, prbk).ToUpper(); // 消息签名
            YNNXRoot resobj = new YNNXRoot();
            try
            {
                // Unlike Query there is no per-attempt catch: the first network, signature or
                // parse error ends polling and propagates to Refund's catch.
                while (submitTimes-- > 0)
                {
                    NoPay.Submit.Log("YNNXPay", orderno + "======退款查询报文：" + str);
                    string Sign = "";
                    responseStr = HtptHeleper.HttpGet(req_url, str, ref Sign, sign, cert);
                    NoPay.Submit.Log("YNNXPay", orderno + "======退款查询响应：" + responseStr);
                    SM2Util.verifySign(responseStr, Sign, pubk);//客户端响应验签
                    resobj = JsonConvert.DeserializeObject<YNNXRoot>(responseStr);
                    // Stops on any state other than "0"; when all attempts are pending, the last
                    // pending reply is returned.
                    if (resobj.response.state != "0")//状态：0受理中，1成功，2.失败，3.已关闭
                    {
                        submitTimes = -1;//停止查询
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(2000);
                    }
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("查询异常", "异常：" + ex.InnerException?.Message + ex.Message + orderno + "响应：" + responseStr);
                throw ex;
            }
            return resobj;
        }


        /// <summary>
        /// Each call yields a new dictionary with a fresh seqNo and the current time, so callers
        /// get one per request and add their own keys.
        /// </summary>
        public SortedDictionary<string, string> BaseParams(string service = "", string tranCode = "")
        {
            // SortedDictionary keeps keys sorted, so the serialized JSON lists them in that order.
            SortedDictionary<string, string> dicbase = new SortedDictionary<string, string>();
            dicbase.Add("service", service);
            if (!string.IsNullOrEmpty(tranCode)) { dicbase.Add("tranCode", tranCode); }
            // 32 hex characters from a new GUID, unique per call.
            dicbase.Add("seqNo", Guid.NewGuid().ToString().Replace("-", ""));//交易流水号
            // Local time to the second, e.g. 20240131235959 format.
            dicbase.Add("txnTime", DateTime.Now.ToString("yyyyMMddHHmmss"));//交易时间
            dicbase.Add("merId", merId);
            dicbase.Add("temId", temId);
            dicbase.Add("versionName", "生产");
            dicbase.Add("operatorName", "操作员1");//操作员

            return dicbase;
        }

        /// <summary>
        /// 获取支付类型
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            // Both the five-digit "420xx" and three-digit codes map to the same label; an unlisted
            // code leaves type empty.
            string type = "";
            switch (payType)
            {
                case "42001":
                case "001":
                    type = "微信";
                    break;
                case "42002":
                case "002":
                    type = "支付宝";
                    break;
                case "42003":
                case "003":
                    type = "银行卡";
                    break;
                case "42005":
                case "005":
                    type = "银联";
                    break;
            }

            // Default mode prefixes the bank label, so "42002" gives "农信支付宝", and an unknown code
            // gives "农信" alone.
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "农信" + type;
            }
            else if (isacronym == "1")
            {
                // Mode "1" returns only the method label, which is empty for unknown codes.
                return  type;
            }
            else if (isacronym == "2")
            {
                return "农信";
            }
            // Any other configured value is shown verbatim as the payment name.
            return isacronym;
        }
    }
}
