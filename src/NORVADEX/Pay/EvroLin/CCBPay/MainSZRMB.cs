/*
 * Sends digital-currency payment, query, cancel and refund requests to the bank's gateways and
 * turns each reply into a result string through Tools.BuildResult. Pay, Serch and Cancel build a
 * key=value parameter string, encrypt it with makeCCBParam under the current SBKEY, post it with
 * Tools.PostMoths and then branch on fields of the JSON reply. Pay hands a "U" result to Serch,
 * which polls by calling itself every three seconds. Refund instead builds an XML TX document and
 * posts it through RefundHttp to a local client on config.Port. All methods share the config
 * loaded in the constructor and the count field, and Pay, Serch and Cancel may overwrite
 * config.POSID and config.SBKEY for the given organ before sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using CCB_B2CPay_Util;
using System.Net;
using System.IO;
using NORVADEX.Pay.EvroLin.BestPayV2.Entities;
using System.Configuration;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.NoPay;
using Newtonsoft.Json.Linq;
using NORVADEX.Pay.EvroLin.BestPayV2;

namespace NORVADEX.Pay.EvroLin.CCBPay
{
    public class MainSZRMB
    {
        /// <summary>
        /// Loaded once by Tools.Init. Pay, Serch and Cancel write the matched POSID and SBKEY back
        /// into it, so an override stays in place for later calls on the same instance until
        /// another match replaces it.
        /// </summary>
        private Model.Config config { get; set; }
        /// <summary>
        /// Poll counter for Serch. It is set to 1 in the constructor and only incremented, by both
        /// retry branches, so the ten-retry budget covers every query made on one instance.
        /// </summary>
        private int count { get; set; }

        public MainSZRMB(string filename)
        {
            count = 1;
            // Every request method reads MERCHANTID, POSID, BRANCHID and its key or credentials
            // from this config.
            config = Tools.Init(filename);
        }

        /// <summary>
        /// 静态交易的B2C全渠道交易
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="authCode"></param>
        /// <param name="money"></param>
        /// <param name="deviceId"></param>
        /// <param name="subject"></param>
        /// <param name="organ"></param>
        /// <returns></returns>
        public string Pay(string authType, string orderId, string authCode, int money, string deviceId, string subject, string organ)
        {
            string payment = "";
            #region 判断差错用多个pos
            // POSIDs holds a JSON list of CodeRelation entries. The first entry whose Code equals
            // organ supplies the POSID and SBKEY used below. With no match, or with POSIDs empty,
            // the values already in config are kept.
            if (!string.IsNullOrEmpty(config.POSIDs))
            {
                var POSIDLs = JsonConvert.DeserializeObject<List<CodeRelation>>(config.POSIDs);
                var POSID = POSIDLs.FirstOrDefault(x => x.Code == organ);
                if (POSID != null)
                {
                    config.POSID = POSID.POSID;
                    config.SBKEY = POSID.SBKEY;
                }
            }
            #endregion

            Dictionary<string, string> paramInput = new Dictionary<string, string>();
            paramInput.Add("MERCHANTID", config.MERCHANTID);//商户编号
            paramInput.Add("POSID", config.POSID);//POS号
            paramInput.Add("BRANCHID", config.BRANCHID);//分行号
            // money is in minor units and is sent in major units as text. For example, 1234
            // becomes 12.34 and 100 becomes 1.
            paramInput.Add("Ahn_TxnAmt", (Convert.ToDouble(money) / 100).ToString());//金额(元)
            paramInput.Add("TXCODE", "PAYPD0");//交易码
            paramInput.Add("Txn_Fcn_Type", "2");//交易标识  2：正交易，支持退货  
            paramInput.Add("QRCODE", authCode);//  二维码检验码  11-30  各数字不应有空格
            paramInput.Add("OnLn_Py_Txn_Ordr_ID", orderId);//商户订单号 
            paramInput.Add("ProductName", subject);//商品名称
            paramInput.Add("REMARK1", organ);//备注字段  如果为签约状态，40字符数据会返回到笔笔交易查询接口的Verified_Joint_Flag
            paramInput.Add("REMARK2", organ);

            // Pairs with a null or empty value are dropped before joining. An empty subject, for
            // example, leaves ProductName out of the encrypted string entirely.
            string strInput = string.Join("&", paramInput.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value));
            string resultPost = new CCBPayUtil().makeCCBParam(strInput, config.SBKEY);
            NoPay.Submit.Log("CBBPay", orderId + "支付报文加密：MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + resultPost);
            // The outer form carries MERCHANTID, POSID and BRANCHID in plain text next to the
            // encrypted ccbParam. The POS override above must therefore already be applied when
            // this line runs, so both parts agree.
            var resultOut = Tools.PostMoths("https://ch5.dcep.ccb.com/CCBIS/B2CMainPlat_00_PD_BEPAY?", "CCB_IBSVersion=V6&MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + resultPost);



            NoPay.Submit.Log("CBBPay", orderId + "支付响应：" + resultOut);
            // The reply is judged by RESULT. An empty RESULT with a non-empty ERRCODE, the value
            // N, or any unrecognised value all yield FAIL with ERRORMSG. Y yields SUCCESS, and U
            // switches to a status query.
            var json = JObject.Parse(resultOut);
            //发送到平台的加密串验签没通过
            if (string.IsNullOrEmpty(json["RESULT"].ToString()) && !string.IsNullOrEmpty(json["ERRCODE"].ToString()))
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "建行",
                    return_msg = json["ERRORMSG"].ToString(),
                    return_code = "FAIL",
                    order_id = orderId
                });
            }

            //平台返回文件支付失败
            if (json["RESULT"].ToString() == "N")
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "建行",
                    return_msg = json["ERRORMSG"].ToString(),
                    return_code = "FAIL",
                    order_id = orderId
                });
            }

            //平台返回文件支付成功
            if (json["RESULT"].ToString() == "Y")
            {
                // payment is still empty here, so with isacronym set to 2 GetPayType returns only
                // the company prefix. A success reached through Serch carries the digital-currency
                // suffix instead.
                return Tools.BuildResult(new ResultInfo()
                {
                    payment = GetPayType(payment),
                    company = "建行",
                    return_msg = "支付成功",
                    return_code = "SUCCESS",
                    order_id = orderId
                });
            }

            //平台返回文件异常挑转至查询
            if (json["RESULT"].ToString() == "U")
            {
                // The query runs with the same organ, so the same POS and key are chosen, and its
                // result string is returned as Pay's own.
                return Serch(authCode, orderId, authType, deviceId, organ);
            }

            return Tools.BuildResult(new ResultInfo()
            {
                company = "建行",
                return_msg = json["ERRORMSG"].ToString(),
                return_code = "FAIL",
                order_id = orderId
            });
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="authCode"></param>
        /// <param name="orderId"></param>
        /// <param name="authType"></param>
        /// <param name="deviceId"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public string Serch(string authCode, string orderId, string authType, string deviceId, string rec_organ)
        {
            // Label passed to GetPayType on success; it only affects the output when isacronym is
            // 2.
            string payment = "数币";
            #region 判断差错用多个pos
            if (!string.IsNullOrEmpty(config.POSIDs))
            {
                var POSIDLs = JsonConvert.DeserializeObject<List<CodeRelation>>(config.POSIDs);
                var POSID = POSIDLs.FirstOrDefault(x => x.Code == rec_organ);
                if (POSID != null)
                {
                    config.POSID = POSID.POSID;
                    config.SBKEY = POSID.SBKEY;
                }
            }
            #endregion


            // The try covers the HTTP call, so network failures reach the WebException retry below
            // instead of escaping.
            try
            {
                Dictionary<string, string> paramInput = new Dictionary<string, string>();
                paramInput.Add("MERCHANTID", config.MERCHANTID);
                paramInput.Add("POSID", config.POSID);//POS号
                paramInput.Add("BRANCHID", config.BRANCHID);//分行号
                paramInput.Add("TXCODE", "PDPCX0");//交易码
                paramInput.Add("Ordr_ID", orderId);//订单编号
                paramInput.Add("Txn_Fcn_Type", "2");
                paramInput.Add("SYS_TX_STATUS", "00");//为空或者为00是查正常，本次提交不返回00，只返回01，03，02，当为03表示ecp系统异常，为02表示交易需要继续轮询查询状态
                paramInput.Add("TERMINALID", "");
                paramInput.Add("VERSION", "");

                // TERMINALID and VERSION are empty, so the filter drops them and they never reach
                // the encrypted string.
                string strInput = string.Join("&", paramInput.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value));
                string resultPost = new CCBPayUtil().makeCCBParam(strInput, config.SBKEY);
                NoPay.Submit.Log("CBBPay", orderId + "查询报文加密：MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + resultPost);
                var resultOut = Tools.PostMoths("https://ch5.dcep.ccb.com/CCBIS/B2CMainPlat_00_PD_BEPAY?", "CCB_IBSVersion=V6&MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + resultPost);

                NoPay.Submit.Log("CBBPay", orderId + "查询响应：" + resultOut);
                JObject json = JObject.Parse(resultOut);
                //成功返回
                if (json["SUCCESS"]?.ToString() == "true")
                {
                    if (json["Detail_Grp"] != null)
                    {
                        //成功返回
                        if (json["Detail_Grp"][0]?["STATUSCODE"]?.ToString() == "00")
                        {
                            return Tools.BuildResult(new ResultInfo()
                            {
                                payment = GetPayType(payment),
                                company = "建行",
                                return_msg = "支付成功",
                                return_code = "SUCCESS",
                                order_id = orderId
                            });
                        }

                        //等待支付且交易次数没有超过10次
                        if (json["Detail_Grp"][0]["STATUSCODE"]?.ToString() == "02")
                        {
                            //查询10次都没查询成功方法
                            if (count <= 10)
                            {
                                // Trace on a fresh instance: count values 1 through 10 each pass
                                // the check, increment and sleep three seconds before querying
                                // again. After ten retries (about 30 seconds of sleep and eleven
                                // queries) count is 11 and USER_PAYING is returned. Each recursive
                                // call's result is passed up unchanged.
                                count++;
                                //查询先休息3秒
                                System.Threading.Thread.Sleep(3000);
                                return Serch(authCode, orderId, authType, deviceId, rec_organ);
                            }

                            // Hitting the limit reports the order as still paying rather than
                            // failed, which leaves the final outcome to a later query.
                            return Tools.BuildResult(new ResultInfo()
                            {
                                company = "建行",
                                return_msg = "等待支付",
                                return_code = "USER_PAYING",
                                order_id = orderId
                            });
                        }
                        // Any STATUSCODE other than 00 or 02 counts as failure, with the text
                        // taken from the top-level ERRORMSG.
                        return Tools.BuildResult(new ResultInfo()
                        {
                            company = "建行",
                            return_msg = json["ERRORMSG"].ToString(),
                            return_code = "FAIL",
                            order_id = orderId
                        });
                    }

                    // A successful reply without Detail_Grp is reported as order-not-found.
                    return Tools.BuildResult(new ResultInfo()
                    {
                        company = "建行",
                        return_msg = "订单不存在",
                        return_code = "FAIL",
                        order_id = orderId
                    });

                }

                // When SUCCESS is missing or not "true", the error text comes from ERRMSG, a
                // different key from the one read just above.
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "建行",
                    return_msg = json["ERRMSG"].ToString(),
                    return_code = "FAIL",
                    order_id = orderId
                });
            }
            catch (WebException)
            {
                // Network errors from PostMoths share the counter and the three-second wait with
                // status 02, so both kinds of retry together stay within ten.
                if (count <= 10)
                {
                    count++;
                    //查询先休息3秒
                    System.Threading.Thread.Sleep(3000);
                    return Serch(authCode, orderId, authType, deviceId, rec_organ);
                }
                // This result carries no order_id, unlike the other Serch results.
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "建行",
                    return_msg = "等待支付",
                    return_code = "USER_PAYING"
                });
            }
            catch (Exception ex)
            {
                // Other exceptions, such as a reply that is not valid JSON, propagate to the
                // caller.
                throw ex;
            }

        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="authCode"></param>
        /// <param name="orderId"></param>
        /// <param name="authType"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public string Cancel(string authCode, string orderId, string authType, string deviceId, string rec_orgn)
        {
            string payment = "";
            // authType selects the channel name later passed to GetPayType. Unknown codes leave it
            // empty, which only shows in the output when isacronym is 2.
            switch (authType)
            {
                case "010":
                    payment = "龙支付";
                    break;
                case "001":
                    payment = "微信";
                    break;
                case "002":
                    payment = "支付宝";
                    break;
                case "005":
                    payment = "银联";
                    break;
                default:
                    break;
            }
            #region 判断差错用多个pos
            // Same organ-based POS override as in Pay, keyed here by rec_orgn.
            if (!string.IsNullOrEmpty(config.POSIDs))
            {
                var POSIDLs = JsonConvert.DeserializeObject<List<CodeRelation>>(config.POSIDs);
                var POSID = POSIDLs.FirstOrDefault(x => x.Code == rec_orgn);
                if (POSID != null)
                {
                    config.POSID = POSID.POSID;
                    config.SBKEY = POSID.SBKEY;
                }
            }
            #endregion

            Dictionary<string, string> paramInput = new Dictionary<string, string>();
            paramInput.Add("MERFLAG", config.MERFLAG);//移动支付商户标志   ''
            paramInput.Add("MERCHANTID", config.MERCHANTID);//商户编号
            paramInput.Add("POSID", config.POSID);//POS号
            // When MERFLAG is 2, the POS number is also sent as both TERMNO1 and TERMNO2. An empty
            // MERFLAG is removed by the empty-value filter below.
            if (config.MERFLAG == "2")
            {
                paramInput.Add("TERMNO1", config.POSID);
                paramInput.Add("TERMNO2", config.POSID);
            }
            paramInput.Add("BRANCHID", config.BRANCHID);//分行号
            paramInput.Add("ORDERID", orderId);//订单号
            paramInput.Add("TXCODE", "PAY103");//交易码
            paramInput.Add("QRCODE", authCode);//  二维码检验码  11-30  各数字不应有空格

            string strInput = string.Join("&", paramInput.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value));
            string resultPost = new CCBPayUtil().makeCCBParam(strInput, config.SBKEY);
            NoPay.Submit.Log("CBBPay", "撤销报文：MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + resultPost);
            // Unlike Pay and Serch, this posts to config.URL and leaves out the CCB_IBSVersion
            // field.
            var resultOut = Tools.PostMoths(config.URL, "MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + resultPost);


            NoPay.Submit.Log("CBBPay", orderId + "撤销响应" + resultOut);
            var json = JObject.Parse(resultOut);
            //发送到平台的加密串验签没通过
            if (string.IsNullOrEmpty(json["RESULT"].ToString()) && !string.IsNullOrEmpty(json["ERRCODE"].ToString()))
            {
                // In every Cancel result, order_id is read from the reply's ORDERID rather than
                // the orderId argument, and error text comes from ERRMSG.
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "建行",
                    return_msg = json["ERRMSG"].ToString(),
                    return_code = "FAIL",
                    order_id = json["ORDERID"].ToString()
                });
            }

            //平台返回文件支付失败
            if (json["RESULT"].ToString() == "N")
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "建行",
                    return_msg = json["ERRMSG"].ToString(),
                    return_code = "FAIL",
                    order_id = json["ORDERID"].ToString()
                });
            }

            //平台返回文件支付成功
            if (json["RESULT"].ToString() == "Y")
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "建行",
                    payment = GetPayType(payment),
                    return_msg = "撤销成功",
                    return_code = "SUCCESS",
                    order_id = json["ORDERID"].ToString()
                });
            }

            // Any other RESULT, including U, is treated as a failed cancel with no follow-up
            // query.
            return Tools.BuildResult(new ResultInfo()
            {
                company = "建行",
                return_msg = "撤销失败",
                return_code = "FAIL",
                order_id = json["ORDERID"].ToString()
            });
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="refund_fee"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public string Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // Refund skips the POSIDs override. It authenticates with USER_ID and PASSWORD from
            // config instead of encrypting with SBKEY.
            string payment = "数币";


            XmlDocument doc = new XmlDocument();
            //  使用CreateXmlDeclaration方法添加描述,并使用AppendChild方法，将描述添加到XML文档中   
            XmlDeclaration xmldecl;
            // The declaration names GB2312, the same encoding RefundHttp uses to decode the reply.
            xmldecl = doc.CreateXmlDeclaration("1.0", "GB2312", "yes");
            doc.AppendChild(xmldecl);

            //  生成根节点   
            XmlElement root = doc.CreateElement("", "TX", "");
            doc.AppendChild(root);

            //  得到根节点(从XML中重新得到)   
            XmlNode nodeRoot = doc.SelectSingleNode("TX");

            Dictionary<string, string> paramInput = new Dictionary<string, string>();
            // The serial number is the local time to the second as 14 digits, so it changes at
            // most once per second.
            paramInput.Add("REQUEST_SN", DateTime.Now.ToString("yyyyMMddHHmmss"));//交易流水号
            paramInput.Add("CUST_ID", config.MERCHANTID);//客户号
            paramInput.Add("USER_ID", config.USER_ID);//操作员号
            paramInput.Add("PASSWORD", config.PASSWORD);//操作员密码
            paramInput.Add("TX_CODE", "5W1004");//交易码
            paramInput.Add("LANGUAGE", "CN");//网银的语言版本，现支持中文、英文，中文为CN，英文为US,分别表示中文网上银行的退款或英文网上银行的退款。
            // Each header entry becomes a child element of TX, named after its key with its value
            // as text.
            foreach (string key in paramInput.Keys)
            {
                XmlElement childNodes = doc.CreateElement(key);
                childNodes.InnerText = paramInput[key];
                nodeRoot.AppendChild(childNodes);
            }

            //填写交易信息
            XmlElement TX_INFO = doc.CreateElement("TX_INFO");
            var TX_INFOParam = new Dictionary<string, string>();
            // refund_fee is in minor units and is divided as a decimal. For example, 250 is sent
            // as 2.5 and 1999 as 19.99.
            TX_INFOParam.Add("MONEY", (Convert.ToDecimal(refund_fee) / 100).ToString());//退款使用的金额,可按币种指定退款金额，币种按币设场需设置为对应的币种代码
            TX_INFOParam.Add("ORDER", order_id);//待退货的订单号
            TX_INFOParam.Add("REFUND_CODE", refund_id);
            foreach (string key in TX_INFOParam.Keys)
            {
                XmlElement childNodes = doc.CreateElement(key);
                childNodes.InnerText = TX_INFOParam[key];
                TX_INFO.AppendChild(childNodes);
            }
            // TX_INFO is appended after the header fields, so the order under TX is header fields,
            // TX_INFO, SIGN_INFO, SIGNCERT.
            nodeRoot.AppendChild(TX_INFO);

            XmlElement SIGN_INFO = doc.CreateElement("SIGN_INFO");
            SIGN_INFO.InnerText = "";
            nodeRoot.AppendChild(SIGN_INFO);

            XmlElement SIGNCERT = doc.CreateElement("SIGNCERT");
            SIGNCERT.InnerText = "";
            nodeRoot.AppendChild(SIGNCERT);

            // requestXml is captured before masking. PASSWORD is then set to asterisks to produce
            // logXml and restored afterwards, so only the logged copy lacks the real password.
            string requestXml = doc.InnerXml;
            XmlNode passwordNode = nodeRoot.SelectSingleNode("PASSWORD");
            string password = passwordNode.InnerText;
            passwordNode.InnerText = "******";
            string logXml = doc.InnerXml;
            passwordNode.InnerText = password;
            string urlStr = "127.0.0.1";
            NoPay.Submit.Log("CBBPaySZRMB", order_id + "---退款请求：" + logXml);
            // The request goes to a client on the local host at config.Port. Exceptions from
            // RefundHttp are not caught here and reach the caller.
            string outString = RefundHttp(urlStr, config.Port, requestXml);
            // LoadXml replaces the request document with the reply, and //TX finds a TX element at
            // any depth.
            doc.LoadXml(outString);
            XmlNode nodeRoot1 = doc.SelectSingleNode("//TX");
            if (nodeRoot1 != null)
            {
                // Only RETURN_CODE 000000 counts as success. The full reply is logged only on the
                // failure paths.
                if (nodeRoot1.SelectSingleNode("RETURN_CODE").InnerText == "000000")
                {
                    return Tools.BuildResult(new ResultInfo()
                    {
                        company = "建行",
                        payment = GetPayType(payment),
                        return_msg = "退款成功",
                        return_code = "SUCCESS",
                        order_id = order_id
                    });
                }
                else
                {
                    // If RETURN_MSG is absent, the null concatenates as empty and the message ends
                    // at the comma.
                    string error_message = nodeRoot1.SelectSingleNode("RETURN_MSG")?.InnerText;
                    NoPay.Submit.Log("CBBPaySZRMB", order_id + "---退款响应：" + outString);

                    return Tools.BuildResult(new ResultInfo()
                    {
                        company = "建行",
                        return_msg = "退款失败," + error_message,
                        return_code = "FAIL",
                        order_id = order_id
                    });
                }
            }
            else
            {
                NoPay.Submit.Log("CBBPaySZRMB", order_id + "---退款响应：" + outString);

                return Tools.BuildResult(new ResultInfo()
                {
                    company = "建行",
                    return_msg = "退款失败",
                    return_code = "FAIL",
                    order_id = order_id
                });
            }
        }

        /// <summary>
        /// Posts requestXml as a requestXml= form field over HTTP to the given host and port. The
        /// timeout in seconds comes from the TimeOut app setting, default 20. Returns the reply
        /// decoded as GB2312 and trimmed.
        /// </summary>
        public static string RefundHttp(string urlStr, string port, string requestXml)
        {

            try
            {
                string post = "requestXml=" + requestXml;//拼接请求包

                string url = "http://" + urlStr + ":" + port;

                HttpWebRequest myReq = null;
                myReq = (HttpWebRequest)WebRequest.Create(url);
                myReq.Method = "POST";
                int waitTime = 20;
                try
                {
                    // A missing or non-numeric TimeOut makes Parse throw, and the empty catch
                    // keeps 20. For example, TimeOut=45 gives a 45000 ms timeout.
                    waitTime = Int32.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {

                }
                myReq.Timeout = waitTime * 1000;//超时时间20秒（可根据实际情况进行配置）
                myReq.ContentType = "text/xml";
                // The body is encoded as UTF-8 and ContentLength comes from the byte count, so
                // multi-byte characters in the XML are counted by their encoded length.
                byte[] postData = Encoding.UTF8.GetBytes(post);
                myReq.ContentLength = postData.Length;
                Stream newStream = myReq.GetRequestStream();
                newStream.Write(postData, 0, postData.Length);
                newStream.Close();

                // GetResponse throws WebException for HTTP error statuses and for connection
                // failures alike, and both become the fixed message below.
                HttpWebResponse HttpWResp = (HttpWebResponse)myReq.GetResponse();
                Stream myStream = HttpWResp.GetResponseStream();
                StreamReader reader = new StreamReader(myStream, Encoding.GetEncoding("GB2312"));
                return reader.ReadToEnd().Trim();
            }
            catch (WebException)
            {
                // Callers see a plain Exception with a fixed message asking them to check that the
                // local client platform is running.
                throw new Exception("无法链接到建行外联客户端平台,请检查外联平台是否启动");
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Maps config.isacronym to the payment label. 0 gives the full digital-currency name, 1
        /// the short form, and 2 the company prefix followed by payType. Any other value is
        /// returned as the label itself, so an isacronym of X yields X.
        /// </summary>
        private string GetPayType(string payType)
        {
            string payName = "";
            if (config.isacronym == "0")
            {
                payName = "数字货币";
            }
            else if (config.isacronym == "1")
            {
                return "数币";
            }
            else
            {
                if (config.isacronym == "2")
                {
                    return "建行" + payType;
                }
                else
                {
                    return config.isacronym;
                }

            }
            return payName;
        }
    }
}
