/*
 * Builds signed XML requests for a remote payment API, sends them over HTTPS, and turns each reply
 * into a WU_ROOT/HEAD/BODY XmlDocument for callers. A static constructor reads weixinpay.config
 * once into static fields that every instance shares: endpoint, app and merchant ids, signing key,
 * certificate path and an organ-code map. Pay, Inquire and Refund each fill a WxPayData with their
 * own fields, then call Remote, which adds the account fields, a nonce and the MD5 signature
 * before posting. Each reply is then mapped through its return_code, result_code, err_code or
 * trade_state onto one of the caller-facing return codes.
 */
using NORVADEX.Pay.EvroLin.NoPay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Xml;
using System.Web;
using System.IO;

namespace NORVADEX.Pay.EvroLin.WeixinPay
{
    /*
     * 配置
     * <paytype name="微信支付">
     *  <uri>https://api.mch.weixin.qq.com/</uri>
     *  <appid>wx8888888888888888</appid>
     *  <mchid>1111111111</mchid>
     *  <ssl_key>xxxx</ssl_key>
     *  <sslcert>xxxx</sslcert>
     * <organs>
     *   <organ code="yyyy" area="001" />
     * </organs>
     * </paytype>
     */

    sealed class V1Helper
    {
        #region 属性

        /// <summary>
        /// Base address of the API. Remote appends a relative path such as "pay/micropay" to it
        /// with no separator, so the configured value needs its own trailing slash.
        /// </summary>
        static string _uri;
        static string _appid;
        /// <summary>
        /// Optional, like _sub_mchid. When either is empty, Remote leaves the matching field out of
        /// the request.
        /// </summary>
        static string _sub_appid;
        static string _mchid;
        static string _sub_mchid;
        /// <summary>
        /// Used as the signing secret. MakeSign appends it as "&amp;key=..." before hashing, so
        /// every signature depends on it.
        /// </summary>
        static string _ssl_key;
        /// <summary>
        /// Certificate file path relative to the application's physical path. It is loaded only for
        /// "secapi/" calls such as Refund.
        /// </summary>
        static string _sslcert;

        /// <summary>
        /// Maps an organ code to its configured area. Pay sends the area as goods_tag when the
        /// request's rec_organ is a key here.
        /// </summary>
        static Dictionary<string, string> _organs;

        #endregion

        /// <summary>
        /// Runs once per process, before the first use of V1Helper. Every field is set to an empty
        /// value first, so a missing or invalid config leaves empty credentials rather than null
        /// fields.
        /// </summary>
        static V1Helper()
        {
            _uri = string.Empty;
            _appid = string.Empty;
            _sub_appid = string.Empty;
            _mchid = string.Empty;
            _sub_mchid = string.Empty;
            _ssl_key = string.Empty;
            _sslcert = string.Empty;

            _organs = new Dictionary<string, string>();

            XElement config_element = null;
            try
            {
                // Any load or parse failure, including a missing file, returns early with all
                // fields still empty.
                config_element = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "weixinpay.config").Root;
            }
            catch (Exception)
            {
                return;
            }

            // All five required elements must exist and be non-blank after trimming. If any one
            // fails, none of the values are taken, so a partly filled config counts as no config
            // at all.
            if (config_element.Element("uri") == null || string.IsNullOrEmpty(config_element.Element("uri").Value.Trim()) ||
                config_element.Element("appid") == null || string.IsNullOrEmpty(config_element.Element("appid").Value.Trim()) ||
                config_element.Element("mchid") == null || string.IsNullOrEmpty(config_element.Element("mchid").Value.Trim()) ||
                config_element.Element("ssl_key") == null || string.IsNullOrEmpty(config_element.Element("ssl_key").Value.Trim()) ||
                config_element.Element("sslcert") == null || string.IsNullOrEmpty(config_element.Element("sslcert").Value.Trim())) return;

            _uri = config_element.Element("uri").Value.Trim();
            _appid = config_element.Element("appid").Value.Trim();
            // sub_appid and sub_mchid are optional and fall back to empty strings.
            _sub_appid = config_element.Element("sub_appid") == null || string.IsNullOrEmpty(config_element.Element("sub_appid").Value.Trim()) ? string.Empty : config_element.Element("sub_appid").Value.Trim();
            _mchid = config_element.Element("mchid").Value.Trim();
            _sub_mchid = config_element.Element("sub_mchid") == null || string.IsNullOrEmpty(config_element.Element("sub_mchid").Value.Trim()) ? string.Empty : config_element.Element("sub_mchid").Value.Trim();
            _ssl_key = config_element.Element("ssl_key").Value.Trim();
            _sslcert = config_element.Element("sslcert").Value.Trim();

            if (config_element.Element("organs") != null && config_element.Element("organs").Elements("organ").Count() > 0)
            {
                foreach (var organ in config_element.Element("organs").Elements("organ"))
                {
                    // Duplicate codes keep the first entry's area, and later organ elements with
                    // the same code are ignored. Each organ needs both code and area attributes,
                    // because their values are read directly.
                    if (!_organs.ContainsKey(organ.Attribute("code").Value.Trim()))
                    {
                        _organs.Add(organ.Attribute("code").Value.Trim(), organ.Attribute("area").Value.Trim());
                    }
                }
            }
        }

        /// <summary>
        /// Sends a payment request that uses an auth_code presented by the customer. If the call
        /// itself fails, the result is an error document with only HEAD filled in. Otherwise
        /// BODY/RETURN_DATA holds a return_code and MESSAGE, and on success also the order, the
        /// transaction id and the amount.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            WxPayData payData = new WxPayData();
            // rec_organ doubles as the device number sent in the request.
            payData.SetValue("device_info", rec_organ); //设备号（门店号或收银设备ID）
            payData.SetValue("body", subject);          //商品或支付单简要描述
            payData.SetValue("out_trade_no", order_id);	//商户订单号
            // money is stored as an int, so ToXml writes it without CDATA.
            payData.SetValue("total_fee", money);		//总金额
            payData.SetValue("fee_type", "CNY");		//货币类型 
            // Example: with a config organ code="S01" area="001" and rec_organ "S01", the request
            // carries goods_tag "001". Unknown codes send no goods_tag.
            if (_organs.ContainsKey(rec_organ))
            {
                payData.SetValue("goods_tag", _organs[rec_organ]);	//商品标记
            }
            payData.SetValue("auth_code", auth_code);	//授权码
            // Remote adds appid, mch_id, nonce_str and sign before posting. On a request exception
            // it returns a synthetic FAIL reply, so the return_code check below also covers
            // network errors.
            string result = Remote("pay/micropay", payData);

            XElement ele = XDocument.Parse(result).Root;
            XDocument doc = null;
            // A non-SUCCESS return_code means the call itself failed. The reply's return_msg goes
            // into HEAD/MESSAGE, and BODY is left empty with no return_code.
            if (!ele.Element("return_code").Value.Trim().Equals("SUCCESS"))
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>" + ele.Element("return_msg").Value + "</MESSAGE></HEAD><BODY /></WU_ROOT>");
            }
            else
            {
                // A successful call gets an empty HEAD and a BODY whose RETURN_DATA is filled in
                // below, whatever the business result.
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                XElement body_element = new XElement("RETURN_DATA");
                doc.Root.Add(new XElement("BODY", body_element));
                // A business failure is either a result_code other than SUCCESS or any err_code
                // present. The err_code text is then translated into the caller's codes: for
                // example, AUTHCODEEXPIRE becomes AUTH_CODE_ERROR and NOTENOUGH becomes
                // INSUFFICIENT_BALANCE.
                if (!ele.Element("result_code").Value.Trim().Equals("SUCCESS") || ele.Element("err_code") != null)
                {
                    if (ele.Element("err_code").Value.Trim().Equals("PARAM_ERROR") || ele.Element("err_code").Value.Trim().Equals("LACK_PARAMS"))
                    {
                        body_element.Add(new XElement("return_code", "PARAM_ERROR"));
                    }
                    else if (ele.Element("err_code").Value.Trim().Equals("SIGNERROR"))
                    {
                        body_element.Add(new XElement("return_code", "SIGN_ERROR"));
                    }
                    else if (ele.Element("err_code").Value.Trim().Equals("NOAUTH"))
                    {
                        body_element.Add(new XElement("return_code", "NO_AUTH"));
                    }
                    else if (ele.Element("err_code").Value.Trim().Equals("ORDERPAID"))
                    {
                        body_element.Add(new XElement("return_code", "ORDER_PAID"));
                    }
                    else if (ele.Element("err_code").Value.Trim().Equals("AUTHCODEEXPIRE") || ele.Element("err_code").Value.Trim().Equals("AUTH_CODE_ERROR") || ele.Element("err_code").Value.Trim().Equals("AUTH_CODE_INVALID"))
                    {
                        body_element.Add(new XElement("return_code", "AUTH_CODE_ERROR"));
                    }
                    else if (ele.Element("err_code").Value.Trim().Equals("NOTENOUGH"))
                    {
                        body_element.Add(new XElement("return_code", "INSUFFICIENT_BALANCE"));
                    }
                    else if (ele.Element("err_code").Value.Trim().Equals("ORDERCLOSED"))
                    {
                        body_element.Add(new XElement("return_code", "ORDER_CLOSED"));
                    }
                    else if (ele.Element("err_code").Value.Trim().Equals("ORDERREVERSED"))
                    {
                        body_element.Add(new XElement("return_code", "ORDER_REVERSED"));
                    }
                    else if (ele.Element("err_code").Value.Trim().Equals("USERPAYING"))
                    {
                        // USERPAYING adds an empty pay_nd, so the field exists even though no
                        // transaction id is known yet.
                        body_element.Add(new XElement("return_code", "USER_PAYING"));
                        body_element.Add(new XElement("pay_nd", "")); 
                    }
                    else
                    {
                        // Any err_code not listed above collapses to SYSTEM_ERROR. The original
                        // detail survives only through err_code_des in MESSAGE.
                        body_element.Add(new XElement("return_code", "SYSTEM_ERROR"));
                    }
                }
                else
                {
                    body_element.Add(new XElement("return_code", "SUCCESS"));
                }
                // MESSAGE is added in both outcomes and is empty when the reply has no
                // err_code_des.
                body_element.Add(new XElement("MESSAGE", ele.Element("err_code_des") != null ? ele.Element("err_code_des").Value : ""));
                // This is the failure test above, inverted, so amount fields appear only on full
                // success. On errors the body holds just return_code, MESSAGE and possibly pay_nd.
                if (ele.Element("result_code").Value.Trim().Equals("SUCCESS") && ele.Element("err_code") == null)
                {
                    body_element.Add(new XElement("order_id", order_id));
                    // pay_nd carries the reply's transaction_id. Refund accepts this value as its
                    // pay_nd to identify the payment.
                    body_element.Add(new XElement("pay_nd", ele.Element("transaction_id").Value));
                    body_element.Add(new XElement("money_type", "CNY"));
                    // money is the total_fee echoed by the reply, not the money argument.
                    body_element.Add(new XElement("money", ele.Element("total_fee").Value));
                    body_element.Add(new XElement("pay_info", ""));
                }
            }

            // Converts the LINQ document to an XmlDocument by serializing it and parsing the text
            // again.
            XmlDocument retDoc = new XmlDocument();
            retDoc.LoadXml(doc.ToString());
            return retDoc;
        }
        /// <summary>
        /// Queries an order's state by out_trade_no alone. pay_nd is not sent and is only echoed
        /// back on success.
        /// </summary>
        public XmlDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ)
        {
            WxPayData payData = new WxPayData();
            payData.SetValue("out_trade_no", order_id);	//商户订单号
            string result = Remote("pay/orderquery", payData);

            XElement ele = XDocument.Parse(result).Root;
            XDocument doc = null;
            if (!ele.Element("return_code").Value.Trim().Equals("SUCCESS"))
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>" + ele.Element("return_msg").Value + "</MESSAGE></HEAD><BODY /></WU_ROOT>");
            }
            else
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                XElement body_element = new XElement("RETURN_DATA");
                doc.Root.Add(new XElement("BODY", body_element));
                // Here a business failure is decided by result_code alone. Only ORDERNOTEXIST gets
                // its own code, and every other err_code becomes SYSTEM_ERROR.
                if (!ele.Element("result_code").Value.Trim().Equals("SUCCESS"))
                {
                    if (ele.Element("err_code").Value.Trim().Equals("ORDERNOTEXIST"))
                    {
                        body_element.Add(new XElement("return_code", "ORDER_NOTEXIST"));
                    }
                    else
                    {
                        body_element.Add(new XElement("return_code", "SYSTEM_ERROR"));
                    }
                }
                else if (ele.Element("trade_state").Value.Trim().Equals("SUCCESS"))
                {
                    // With result_code SUCCESS, trade_state decides the outcome. REFUND and
                    // REVOKED are both reported as ORDER_REVERSED, and any state not tested here
                    // maps to SYSTEM_ERROR.
                    body_element.Add(new XElement("return_code", "SUCCESS"));
                }
                else if (ele.Element("trade_state").Value.Trim().Equals("USERPAYING"))
                {
                    body_element.Add(new XElement("return_code", "USER_PAYING"));
                    body_element.Add(new XElement("pay_nd", ""));    
                }
                else if (ele.Element("trade_state").Value.Trim().Equals("REFUND") || ele.Element("trade_state").Value.Trim().Equals("REVOKED"))
                {
                    body_element.Add(new XElement("return_code", "ORDER_REVERSED"));
                }
                else if (ele.Element("trade_state").Value.Trim().Equals("CLOSED"))
                {
                    body_element.Add(new XElement("return_code", "ORDER_CLOSED"));
                }
                else
                {
                    body_element.Add(new XElement("return_code", "SYSTEM_ERROR"));
                }
                body_element.Add(new XElement("MESSAGE", ele.Element("err_code_des") != null ? ele.Element("err_code_des").Value : ""));
                // Amounts are added only when the order is paid. pay_nd here is the caller's own
                // argument, not a value from the reply.
                if (ele.Element("result_code").Value.Trim().Equals("SUCCESS") && ele.Element("trade_state").Value.Trim().Equals("SUCCESS"))
                {
                    body_element.Add(new XElement("order_id", order_id));
                    body_element.Add(new XElement("pay_nd", pay_nd));
                    body_element.Add(new XElement("money_type", "CNY"));
                    body_element.Add(new XElement("money", ele.Element("total_fee").Value));
                    body_element.Add(new XElement("pay_info", ""));
                }
            }

            XmlDocument retDoc = new XmlDocument();
            retDoc.LoadXml(doc.ToString());
            return retDoc;	
        }
        /// <summary>
        /// Requests a refund of refund_fee out of an original total of money, both in the same
        /// integer units as Pay's money. The "secapi/" path makes Remote attach the client
        /// certificate.
        /// </summary>
        public XmlDocument Refund(string auth_type, string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man, string reason)
        {
            WxPayData payData = new WxPayData();
            payData.SetValue("device_info", rec_organ); //设备号（门店号或收银设备ID）
            // A non-empty pay_nd identifies the payment by transaction_id. Only when pay_nd is
            // null or empty is out_trade_no sent instead, and never both.
            if (!string.IsNullOrEmpty(pay_nd))
            {
                payData.SetValue("transaction_id", pay_nd); //微信支付单号
            }
            else
            {
                payData.SetValue("out_trade_no", order_id);	//商户订单号
            }
            payData.SetValue("out_refund_no", refund_id);	//商户退款单号
            payData.SetValue("total_fee", money);		//总金额
            payData.SetValue("refund_fee", refund_fee);	//退款金额
            payData.SetValue("refund_fee_type", "CNY");		//退款货币类型 
            // rec_man is sent as the operator id.
            payData.SetValue("op_user_id", rec_man);		//操作员
            string result = Remote("secapi/pay/refund", payData);

            XElement ele = XDocument.Parse(result).Root;
            XDocument doc = null;
            if (!ele.Element("return_code").Value.Trim().Equals("SUCCESS"))
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>" + ele.Element("return_msg").Value + "</MESSAGE></HEAD><BODY /></WU_ROOT>");
            }
            else
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                XElement body_element = new XElement("RETURN_DATA");
                doc.Root.Add(new XElement("BODY", body_element));
                // Uses the same failure test as Pay with a shorter code list: PARAM_ERROR,
                // SIGNERROR and NOTENOUGH are mapped, and everything else becomes SYSTEM_ERROR.
                if (!ele.Element("result_code").Value.Trim().Equals("SUCCESS") || ele.Element("err_code") != null)
                {
                    if (ele.Element("err_code").Value.Trim().Equals("PARAM_ERROR"))
                    {
                        body_element.Add(new XElement("return_code", "PARAM_ERROR"));
                    }
                    else if (ele.Element("err_code").Value.Trim().Equals("SIGNERROR"))
                    {
                        body_element.Add(new XElement("return_code", "SIGN_ERROR"));
                    }
                    else if (ele.Element("err_code").Value.Trim().Equals("NOTENOUGH"))
                    {
                        body_element.Add(new XElement("return_code", "INSUFFICIENT_BALANCE"));
                    }
                    else
                    {
                        body_element.Add(new XElement("return_code", "SYSTEM_ERROR"));
                    }
                }
                else
                {
                    body_element.Add(new XElement("return_code", "SUCCESS"));
                }
                body_element.Add(new XElement("MESSAGE", ele.Element("err_code_des") != null ? ele.Element("err_code_des").Value : ""));
                if (ele.Element("result_code").Value.Trim().Equals("SUCCESS") && ele.Element("err_code") == null)
                {
                    // On success, pay_nd holds the merchant refund number, money is the original
                    // total passed in, and refund_fee comes from the reply. Example: money 1000
                    // and refund_fee 300 yield money 1000 and whatever refund_fee the reply
                    // reports.
                    body_element.Add(new XElement("pay_nd", refund_id));
                    body_element.Add(new XElement("money_type", "CNY"));
                    body_element.Add(new XElement("money", money));
                    body_element.Add(new XElement("refund_fee", ele.Element("refund_fee").Value));
                    body_element.Add(new XElement("refund_info", ""));
                }
            }

            XmlDocument retDoc = new XmlDocument();
            retDoc.LoadXml(doc.ToString());
            return retDoc;
        }


        /// <summary>
        /// Completes and sends a request. The account fields, nonce and signature are added to
        /// payData in that order; the XML is then logged and posted, and the trimmed reply text is
        /// returned. Exceptions while building, sending or reading the HTTP request become a FAIL
        /// reply carrying the exception message in return_msg.
        /// </summary>
        private string Remote(string address, WxPayData payData)
        {
            payData.SetValue("appid", _appid);	//公众账号ID
            if (!string.IsNullOrEmpty(_sub_appid))
            {
                payData.SetValue("sub_appid", _sub_appid);	//公众账号ID
            }
            payData.SetValue("mch_id", _mchid);  //商户号
            if (!string.IsNullOrEmpty(_sub_mchid))
            {
                payData.SetValue("sub_mch_id", _sub_mchid);  //商户号
            }
            // A GUID with its dashes removed gives a 32-character hex nonce that differs on every
            // call.
            payData.SetValue("nonce_str", Guid.NewGuid().ToString().Replace("-", ""));	//随机字符串
            // sign must be the last field set. MakeSign covers every other non-empty field and
            // ToUrl skips "sign" itself, so any SetValue after this line would leave the signature
            // stale.
            payData.SetValue("sign", payData.MakeSign());	//签名
            NoPay.Submit.Log("WeixinPay", payData.ToXml());
            // These ServicePointManager settings are process-wide, so they also apply to other
            // HTTP traffic in the same application domain. The callback is reassigned on every
            // call.
            ServicePointManager.DefaultConnectionLimit = 200;
            ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                request = WebRequest.Create(_uri + address) as HttpWebRequest;
                request.Method = "POST";
                // Timeout is in milliseconds, so 10 seconds here. A timeout surfaces as an
                // exception and becomes the FAIL reply.
                request.Timeout = 10 * 1000;
                request.ContentType = "text/xml";

                // The body is the same ToXml output that was signed and logged, encoded as UTF-8.
                // ContentLength must be the byte count, which differs from the character count for
                // non-ASCII text.
                byte[] postBytes = Encoding.UTF8.GetBytes(payData.ToXml());
                request.ContentLength = postBytes.Length;

                // Only secapi endpoints, such as refund, get the client certificate. The path is
                // built from HttpContext.Current, so this branch depends on a live web request
                // context.
                if (address.StartsWith("secapi/"))
                {
                    // 设置https验证方式
                    var certificate = Common.DataCache.GetCertificate(HttpContext.Current.Request.PhysicalApplicationPath + _sslcert, _mchid, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                    request.ClientCertificates.Add(certificate);
                }

                Stream postStream = request.GetRequestStream();
                postStream.Write(postBytes, 0, postBytes.Length);
                postStream.Close();

                // GetResponse throws for HTTP error statuses as well as for timeouts, and both
                // land in the catch below.
                response = request.GetResponse() as HttpWebResponse;

                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                string result = reader.ReadToEnd().Trim();
                reader.Close();

                NoPay.Submit.Log("WeixinPay", result);

                return result;
            }
            catch (Exception ex)
            {
                // The logged copy puts the text under MESSAGE, while the returned copy uses
                // return_msg, which is the element callers read on failure.
                NoPay.Submit.Log("WeixinPay", "<xml><return_code><![CDATA[FAIL]]></return_code><MESSAGE><![CDATA[远程服务器无响应" + ex.Message + "]]></MESSAGE></xml>");
                return "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[远程服务器无响应" + ex.Message + "]]></return_msg></xml>";
            }
            finally
            {
                // Runs on both the success and failure paths, releasing the response and the
                // request whichever was created.
                if (response != null)
                {
                    response.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }
            }
        }

        /// <summary>
        /// Accepts the server certificate only when the platform reports no SSL policy errors.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// 微信专用xml格式类
        /// </summary>
        private class WxPayData
        {
            /// <summary>
            /// SortedDictionary keeps keys in sorted order. ToXml and ToUrl therefore emit fields
            /// in a stable order, which the signature string depends on.
            /// </summary>
            private SortedDictionary<string, object> m_values = new SortedDictionary<string, object>();

            internal WxPayData()
            {
            }

            /**
            * 设置某个字段的值
            * @param key 字段名
            * @param value 字段值
            */
            public void SetValue(string key, object value)
            {
                // Setting an existing key overwrites it, so Remote's account fields replace any
                // same-named field a caller set.
                m_values[key] = value;
            }

            /**
            * 生成微信专用字符串格式
            * @return string
            */
            public string ToXml()
            {
                string str_xml = "<xml>";
                foreach (KeyValuePair<string, object> pair in m_values)
                {
                    // Ints are written bare and strings are wrapped in CDATA. Values of any other
                    // type are left out of the XML but still reach ToUrl through ToString.
                    if (pair.Value.GetType() == typeof(int))
                    {
                        str_xml += "<" + pair.Key + ">" + pair.Value + "</" + pair.Key + ">";
                    }
                    else if (pair.Value.GetType() == typeof(string))
                    {
                        str_xml += "<" + pair.Key + "><![CDATA[" + pair.Value + "]]></" + pair.Key + ">";
                    }
                }
                str_xml += "</xml>";
                return str_xml;
            }

            /**
            * 转换为供url请求的地址
            * @return string
            */
            public string ToUrl()
            {
                string str_url = "";
                foreach (KeyValuePair<string, object> pair in m_values)
                {
                    // Empty values and the sign field itself are excluded. An empty device_info is
                    // therefore not signed, although ToXml still sends it.
                    if (pair.Key != "sign" && pair.Value.ToString() != "")
                    {
                        str_url += pair.Key + "=" + pair.Value + "&";
                    }
                }
                //去掉最后一个&  
                str_url = str_url.Trim('&');
                // Example: the fields appid="A", body="" and total_fee=100 become
                // "appid=A&total_fee=100".
                return str_url;
            }

            /**
            * 转换为供MD5加密前的字符串
            * @return string
            */
            public string MakeSign()
            {
                //转url格式
                string str_url = ToUrl();
                //在string最后拼接上key
                str_url += "&key=" + V1Helper._ssl_key;
                //MD5加密
                MD5 md5 = MD5.Create();
                // The signature is the uppercase hex MD5 of the ToUrl string plus "&key=" and the
                // configured key. Example: "appid=A&total_fee=100&key=K" hashes to 16 bytes, which
                // become 32 hex characters.
                var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(str_url));
                StringBuilder builder = new StringBuilder();
                foreach (var b in bytes)
                {
                    // "x2" writes two lowercase hex digits per byte, padding with a leading zero,
                    // so the string is always 32 characters before ToUpper.
                    builder.Append(b.ToString("x2"));
                }
                //所有字符转为大写  
                return builder.ToString().ToUpper();
            }
        }
    }
}
