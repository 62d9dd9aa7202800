/*
 * Sends refund and reversal requests to a merchant payment API over HTTPS with a client
 * certificate, using credentials read per device from an XML config file. Each request follows one
 * path: fill a SortedDictionary, add account fields and a GUID nonce, sign with MakeSign,
 * serialize with ToXml, send with Post, then parse with FromXml, which checks the reply signature
 * when return_code is SUCCESS. The XmlDocument Refund wraps this path and turns its outcome, or
 * any exception, into a WU_ROOT document. Keys are added to the caller's dictionary with Add, so a
 * dictionary can be sent only once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin;
using System.Web;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace NORVADEX.Pay.EvroLin.RefundSpecial
{
    public class Main
    {

        /// <summary>
        /// The file name is the application base directory plus WeiXinRefund, the device and
        /// .config; a missing element throws NullReferenceException and a non-integer reportlevenl
        /// or loglevenl makes int.Parse throw. MCHID is not read here and keeps its initial value.
        /// </summary>
        public Main(string device)
        {
            XElement xeTemp = null;
            //读取配置文件
            xeTemp = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "WeiXinRefund" + device + ".config").Root;

            this.APPID = xeTemp.Element("appid").Value.Trim();
            this.KEY = xeTemp.Element("ssl_key").Value.Trim();
            this.SSLCERT_PATH = xeTemp.Element("sslcert").Value.Trim();
            this.SSLCERT_PASSWORD = xeTemp.Element("sslcertpassword").Value.Trim();
            this.IP = xeTemp.Element("ip").Value.Trim();
            this.REPORT_LEVENL = int.Parse(xeTemp.Element("reportlevenl").Value.Trim());
            this.LOG_LEVENL = int.Parse(xeTemp.Element("loglevenl").Value.Trim());
            this.SubAPPID = xeTemp.Element("sub_appid").Value.Trim();
            this.SubMCHID = xeTemp.Element("sub_mchid").Value.Trim();
        }

        /// <summary>
        /// Keeps outside code from creating an instance without loading a device config.
        /// </summary>
        private Main() { }

        public string MCHID { get; set; } = "YOUR_MCH_ID";

        public string APPID { get; set; }

        public string KEY { get; set; }

        public string SSLCERT_PATH { get; set; }

        public string SSLCERT_PASSWORD { get; set; }

        public string IP { get; set; }

        public int REPORT_LEVENL { get; set; }

        public int LOG_LEVENL { get; set; }

        /// <summary>
        /// 服务商公众账户ID	
        /// </summary>
        public string SubAPPID { get; set; }
        /// <summary>
        /// 子商户号
        /// </summary>
        public string SubMCHID { get; set; }

        /// <summary> 
        /// 退款
        /// </summary> 
        /// <param name="refund_id">退款流水号</param> 
        /// <param name="order_id">原订单单号</param> 
        /// <param name="money">原支付总金额</param> 
        /// <param name="refund_fee">申请退款金额</param> 
        /// <param name="rec_organ">操作机构号</param> 
        /// <param name="rec_device">操作设备号</param> 
        /// <param name="rec_man">操作员号</param> 
        /// <returns></returns> 
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee,  string rec_organ, string rec_device, string rec_man, string reason)
        {
            //生成参数

            XDocument xd = null;

            XmlDocument doc = new XmlDocument();
            try
            {
                //变量定义
                SortedDictionary<string, object> dictionary = new SortedDictionary<string, object>();
                // A non-empty pay_nd is sent as transaction_id; otherwise order_id goes as
                // out_trade_no, so exactly one of the two identifiers is sent.
                if (!string.IsNullOrEmpty(pay_nd))
                {
                    dictionary.Add("transaction_id", pay_nd);
                } else
                {
                    dictionary.Add("out_trade_no", order_id);
                }
                // money and refund_fee are int, so ToXml writes them as bare numbers rather than
                // in CDATA.
                dictionary.Add("total_fee", money);
                dictionary.Add("refund_fee", refund_fee);
                dictionary.Add("out_refund_no", refund_id);
                //添加终端用户ID
                dictionary.Add("op_user_id", rec_man);
                // This overload runs the whole sign, post and parse path; a missing setting,
                // network error, bad reply signature or missing reply field throws and lands in
                // the catch below.
                var result = Refund(dictionary, 20);

                Submit.Log("RefundByDeviceNo", JsonConvert.SerializeObject(result));
                // Success needs both the transport-level return_code and the business result_code;
                // if either key is missing the indexer throws KeyNotFoundException.
                if (result["return_code"].ToString() == "SUCCESS" && result["result_code"].ToString() == "SUCCESS")
                {
                    // The success document echoes the caller's money and refund_fee and takes
                    // pay_nd from the reply's transaction_id, so the reply must carry that field.
                    xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    XElement body = new XElement("RETURN_DATA");
                    xd.Root.Add(new XElement("BODY", body));
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("MESSAGE", ""));
                    body.Add(new XElement("pay_nd", result["transaction_id"].ToString()));
                    body.Add(new XElement("payment", "微信"));
                    body.Add(new XElement("money_type", "CNY"));
                    body.Add(new XElement("money", money));
                    body.Add(new XElement("refund_fee", refund_fee));

                    body.Add(new XElement("refund_info", ""));
                } else
                {
                    xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>" + result["return_code"].ToString()  + "</TITLE><MESSAGE>" + result["return_msg"].ToString() + result["err_code_des"]?.ToString() + "</MESSAGE></HEAD><BODY /></WU_ROOT>");
                }
                // The XDocument becomes an XmlDocument by serializing it to text and parsing that
                // text again.
                doc.LoadXml(xd.ToString());
                return doc;
            }
            catch (Exception ee)
            {
                // The exception message is escaped with SecurityElement.Escape so characters such
                // as < or & cannot break the parsed XML.
                xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>Micropay API interface call failure, return_msg :" + System.Security.SecurityElement.Escape(ee.Message) + "</MESSAGE></HEAD><BODY /></WU_ROOT>");
                doc.LoadXml(xd.ToString());
                return doc;
            }

        }

        private bool Cancel(string out_trade_no, out string funmessage, int depth = 0)
        {
            funmessage = string.Empty;
            // Attempts at depth 0 through 10 each send a reversal, so at most 11 requests go out
            // before depth 11 returns false with depth > max.
            if (depth > 10)
            {
                funmessage = "depth > max";
                return false;
            }
            // A new dictionary is built on every attempt because Reverse adds appid, nonce_str and
            // sign with Add, which would throw on a reused one.
            SortedDictionary<string, object> dictionary = new SortedDictionary<string, object>();
            dictionary.Add("out_trade_no", out_trade_no);
            var result = Reverse(dictionary);
            if (result["return_code"].ToString() != "SUCCESS")
            {
                funmessage = (result["return_msg"].ToString());
                return false;
            }

            // True only when the business result succeeded and no recall was asked for.
            if (result["result_code"].ToString() == "SUCCESS" && result["recall"].ToString() == "N")
            {
                return true;
            }

            // recall Y retries the reversal whatever result_code says; the caller sees the
            // funmessage of the last attempt.
            if (result["recall"].ToString() == "Y")
            {
                return Cancel(out_trade_no, out funmessage, depth: depth + 1);
            }

            // A failed result with recall N returns false.
            return false;
        }

        /// <summary>
        /// 撤销订单
        /// </summary>
        /// <param name="inputObj"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public SortedDictionary<string, object> Reverse(SortedDictionary<string, object> inputObj, int timeOut = 6)
        {
            // Reverse always uses this fixed endpoint, while Refund can be redirected through
            // configuration.
            string url = "https://api.mch.weixin.qq.com/secapi/pay/reverse";
            //检测必填参数
            if (!inputObj.ContainsKey("out_trade_no") && !inputObj.ContainsKey("transaction_id"))
            {
                throw new Exception("撤销订单API接口中，参数out_trade_no和transaction_id必须填写一个！");
            }

            // Account fields are added after the caller's fields; if the caller already set any of
            // them, Add throws ArgumentException.
            inputObj.Add("appid", APPID);
            inputObj.Add("mch_id", MCHID);

            inputObj.Add("sub_appid", SubAPPID);
            inputObj.Add("sub_mch_id", SubMCHID);

            // The nonce is a GUID's 32 hex digits without dashes, different on every call.
            inputObj.Add("nonce_str", System.Guid.NewGuid().ToString().Replace("-", ""));
            // sign is computed before it is added, and ToUrl skips the sign key anyway, so the
            // signature never covers itself.
            inputObj.Add("sign", MakeSign(inputObj));
            string xml = ToXml(inputObj);

            // isUseCert true makes Post attach the configured client certificate.
            var response = Post(xml, url, true, timeOut);
            return FromXml(response);
        }

        /// <summary>
        /// 申请退款
        /// </summary>
        /// <returns></returns>
        public SortedDictionary<string, object> Refund(SortedDictionary<string, object> inputObj, int timeOut = 6)
        {
            // The RefundSpecialUrl app setting overrides the endpoint; when it is absent the
            // indexer gives null and the default URL is used.
            string url = System.Configuration.ConfigurationManager.AppSettings["RefundSpecialUrl"] ?? "https://api.mch.weixin.qq.com/secapi/pay/refund";
            //检测必填参数
            if (!inputObj.ContainsKey("out_trade_no") && !inputObj.ContainsKey("transaction_id"))
            {
                // The checks run in order and the first missing field throws, so a request lacking
                // several fields reports only one.
                throw new Exception("退款申请接口中，out_trade_no、transaction_id至少填一个！");
            }
            else if (!inputObj.ContainsKey("out_refund_no"))
            {
                throw new Exception("退款申请接口中，缺少必填参数out_refund_no！");
            }
            else if (!inputObj.ContainsKey("total_fee"))
            {
                throw new Exception("退款申请接口中，缺少必填参数total_fee！");
            }
            else if (!inputObj.ContainsKey("refund_fee"))
            {
                throw new Exception("退款申请接口中，缺少必填参数refund_fee！");
            }
            else if (!inputObj.ContainsKey("op_user_id"))
            {
                throw new Exception("退款申请接口中，缺少必填参数op_user_id！");
            }

            inputObj.Add("appid", APPID);
            inputObj.Add("mch_id", MCHID);
            inputObj.Add("sub_appid", SubAPPID);
            inputObj.Add("sub_mch_id", SubMCHID);
            inputObj.Add("nonce_str", System.Guid.NewGuid().ToString().Replace("-", ""));
            // As in Reverse, every field including appid and sub_mch_id is in place before the
            // signature is computed over them.
            inputObj.Add("sign", MakeSign(inputObj));
            string xml = ToXml(inputObj);

            var response = Post(xml, url, true, timeOut);
            return FromXml(response);
        }

        /// <summary>
        /// 生成签名
        /// </summary>
        /// <returns></returns>
        public string MakeSign(SortedDictionary<string, object> dictionary)
        {
            //转url格式
            string str = ToUrl(dictionary);
            //在string后加入API KEY
            str += "&key=" + KEY;
            //MD5加密
            var md5 = MD5.Create();
            // The signed text is the ToUrl output plus &key= and KEY, hashed as UTF-8:
            // {total_fee=1, out_refund_no=R1} with key K hashes
            // out_refund_no=R1&total_fee=1&key=K, and the 32-character lowercase hex is then
            // upper-cased.
            var bs = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            var sb = new StringBuilder();
            foreach (byte b in bs)
            {
                sb.Append(b.ToString("x2"));
            }
            //所有字符转为大写
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// 生成URL串
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public string ToUrl(SortedDictionary<string, object> dictionary)
        {
            string buff = "";
            foreach (KeyValuePair<string, object> pair in dictionary)
            {
                // A null value throws rather than being skipped, while an empty string value and
                // the sign key are left out, so they do not affect the signature.
                if (pair.Value == null)
                {
                    throw new Exception("WxPayData内部含有值为null的字段!");
                }

                if (pair.Key != "sign" && pair.Value.ToString() != "")
                {
                    buff += pair.Key + "=" + pair.Value + "&";
                }
            }
            // Trim removes the trailing separator; keys arrive in the SortedDictionary's comparer
            // order, which is the order the signature depends on.
            buff = buff.Trim('&');
            return buff;
        }

        /// <summary>
        /// 生成XML格式字符串
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public string ToXml(SortedDictionary<string, object> dictionary)
        {
            // An empty dictionary throws instead of producing <xml></xml>.
            if (dictionary.Count == 0)
            {
                throw new Exception("WxPayData数据为空!");
            }
            string xml = "<xml>";
            foreach (KeyValuePair<string, object> pair in dictionary)
            {
                //字段值不能为null，会影响后续流程
                if (pair.Value == null)
                {
                    throw new Exception("WxPayData内部含有值为null的字段!");
                }
                // Only int and string are accepted: ints are written bare, strings go inside CDATA
                // so markup characters need no escaping, and any other type, even long or decimal,
                // throws.
                if (pair.Value.GetType() == typeof(int))
                {
                    xml += "<" + pair.Key + ">" + pair.Value + "</" + pair.Key + ">";
                }
                else if (pair.Value.GetType() == typeof(string))
                {
                    xml += "<" + pair.Key + ">" + "<![CDATA[" + pair.Value + "]]>" + "</" + pair.Key + ">";
                }
                else
                {
                    throw new Exception("WxPayData字段数据类型错误!");
                }
            }
            xml += "</xml>";
            return xml;
        }

        /// <summary>
        /// Accepts the server certificate only when no SSL policy error was reported; Post installs
        /// it for https URLs.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        public string Post(string xml, string url, bool isUseCert, int timeout)
        {
            string result = "";//返回结果

            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                //本站点使用的最大并发TCP连接数
                System.Net.ServicePointManager.DefaultConnectionLimit = 200;

                //验证服务器证书回调自动验证
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // ServicePointManager settings are global, so the limit of 200 and this
                    // callback apply to every request in the process.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback
                            = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }

                /***************************************************************
                * 下面设置HttpWebRequest的相关属性
                * ************************************************************/
                request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "POST";
                int nTimeOutSecs = 20;
                try
                {
                    // The request timeout comes from the TimeOut setting in seconds and defaults
                    // to 20 when the setting is missing or not an integer.
                    nTimeOutSecs = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                request.Timeout = nTimeOutSecs * 1000; //设置连接超时时间
                request.ContentType = "text/xml";

                byte[] data = System.Text.Encoding.UTF8.GetBytes(xml);
                // ContentLength is the UTF-8 byte count, not the character count, and is set
                // before the request stream is opened.
                request.ContentLength = data.Length;

                if (isUseCert)
                {
                    // The certificate path is relative to the current ASP.NET request's physical
                    // application path, so this works only while an HttpContext is present;
                    // otherwise the NullReferenceException is rethrown as a plain Exception.
                    X509Certificate2 cert = Common.DataCache.GetCertificate(HttpContext.Current.Request.PhysicalApplicationPath + SSLCERT_PATH, this.SSLCERT_PASSWORD,
                        X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);

                    request.ClientCertificates.Add(cert);
                }

                //往服务器写入数据
                Stream reqStream = request.GetRequestStream();
                reqStream.Write(data, 0, data.Length);
                reqStream.Close();

                //获取服务器返回
                response = (HttpWebResponse)request.GetResponse();

                //获取HTTP返回值
                Stream stream = response.GetResponseStream();
                StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                result = sr.ReadToEnd().Trim();
                sr.Close();

            }
            catch (Exception ex)
            {
                // The new Exception's message is the whole ToString of the original, stack trace
                // included, and the original exception type is lost.
                throw new Exception(ex.ToString());
            }
            finally
            {
                //关闭连接和流
                if (response != null)
                {
                    response.Close();
                }

                if (request != null)
                {
                    // finally closes the response and aborts the request whether the call
                    // succeeded or threw.
                    request.Abort();
                }
            }
            return result;
        }

        /// <summary>
        /// 转换字典
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public SortedDictionary<string, object> FromXml(string xml)
        {
            SortedDictionary<string, object> m_values = new SortedDictionary<string, object>();
            if (string.IsNullOrEmpty(xml))
            {
                throw new Exception("将空的xml串转换为WxPayData不合法!");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            // Each child of the document's first node becomes an entry keyed by element name with
            // its inner text, so all values are strings; a non-element child makes the cast throw,
            // and a repeated name makes Add throw.
            foreach (XmlNode xn in xmlDoc.FirstChild.ChildNodes)
            {
                XmlElement xe = (XmlElement)xn;
                m_values.Add(xe.Name, xe.InnerText);
            }

            // Replies whose return_code is not SUCCESS are returned without a signature check; a
            // reply lacking return_code throws KeyNotFoundException.
            if (m_values["return_code"].ToString() != "SUCCESS")
            {
                return m_values;
            }
            CheckSign(m_values);//验证签名,不通过会抛异常
            return m_values;
        }

        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public bool CheckSign(SortedDictionary<string, object> dictionary)
        {
            // A missing or empty sign throws; the method never returns false.
            if (!dictionary.ContainsKey("sign"))
            {
                throw new Exception("WxPayData签名存在但不合法!");
            }
            else if (dictionary["sign"] == null || dictionary["sign"].ToString() == "")
            {
                throw new Exception("WxPayData签名存在但不合法!");
            }
            string returnSign = dictionary["sign"].ToString();
            //内部再次生成sign
            string calSign = MakeSign(dictionary);
            if (calSign == returnSign)
            {
                return true;
            }
            throw new Exception("WxPayData签名验证错误!");
        }


    }
}
