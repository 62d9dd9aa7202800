/*
 * Reads payment settings from an encrypted file, sends pay, query and refund calls as signed
 * requests, and answers each call with an XmlDocument. That document has the shape WU_ROOT/HEAD
 * plus BODY/RETURN_DATA, which holds return_code, MESSAGE and, on success, pay_nd. The constructor
 * decrypts the file with the machine's MAC address and keeps workKey, DirectApi and cashid, and
 * every signature made later uses that workKey. The three Baidu methods share one instance
 * dictionary and the ico field. Each adds its fields in a fixed order, signs the joined values
 * with BuildRequestStr and MD5Encrypt, and checks replies with BuildCheckSign. WeiZhongPay instead
 * signs a sorted parameter set with WXMD5.MakeSign and posts it through HttpUtil.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.WeiZhongPay
{
    public class BaiduWallet
    {
        /// <summary>
        /// 百度钱包
        /// </summary>
        public BaiduWallet(string filename)
        {
            dictionary = new Dictionary<string, string>();
            XElement xElement = null;
            try
            {
                // Decryption uses the MAC address from Common.GetSystemInfo as its key; any
                // exception it raises ends the constructor early, leaving key, url and cashid
                // null.
                xElement = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception)
            {
                return;
            }

            // All three elements must exist and be non-blank after trimming; if any one fails, the
            // constructor returns with none of the three fields set, even those that were present.
            if (xElement.Element("DirectApi") == null || string.IsNullOrEmpty(xElement.Element("DirectApi").Value.Trim()) ||
                xElement.Element("workKey") == null || string.IsNullOrEmpty(xElement.Element("workKey").Value.Trim()) ||
                xElement.Element("cashid") == null || string.IsNullOrEmpty(xElement.Element("cashid").Value.Trim()))
            {
                return;
            }
            // Values are stored trimmed: workKey signs every request in this class, DirectApi is
            // the base address for WeiZhongPay, and cashid is sent as a WeiZhongPay parameter.
            key = xElement.Element("workKey").Value.Trim();
            url = xElement.Element("DirectApi").Value.Trim();
            cashid = xElement.Element("cashid").Value.Trim();
        }

        /// <summary>
        /// Parameter list shared by the Baidu methods; its enumeration order is the order of the
        /// values in the signed string, and checkCode is added only after the signature over the
        /// earlier entries is made.
        /// </summary>
        private Dictionary<string, string> dictionary;
        /// <summary>
        /// Set from authType by the Baidu methods and kept between calls on the same instance.
        /// </summary>
        private string ico;
        private string key;
        private string url;
        private string cashid;

        ///<summary>
        /// 百度钱包交易
        ///</summary>
        public XmlDocument BaiduPay(string deviceId, string psersonId, string operateType, long money, string authCodeId, string checkCode, string authType)
        {

            // authType must be non-null because Contains is called on it below. The reply skeleton
            // is built first, so every branch only adds children to RETURN_DATA and then converts
            // the XDocument to an XmlDocument by reparsing its text.
            XDocument xXmlXDocument = null;
            xXmlXDocument = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            xXmlXDocument.Root.Add(new XElement("BODY", data));
            #region 支付宝，微信，百度
            // The checks run in this order, so when authType holds more than one code, the last
            // match wins ("77" over "99" over "88"). The "ico" entry below gets ico, or "baidu"
            // when authType holds none of these codes.
            if (authType.Contains("88"))
            {
                ico = "baidu";
            }
            if (authType.Contains("99"))
            {
                ico = "sign";
            }
            if (authType.Contains("77"))
            {
                ico = "zhifubao";
            }
            #endregion
            // ico is a field, so when authType holds none of the codes it keeps whatever an
            // earlier call on this instance set; "baidu" is used only while ico is still null.
            dictionary.Add("ico", ico ?? "baidu");
            dictionary.Add("deviceId", deviceId);
            dictionary.Add("psersonId", psersonId);
            dictionary.Add("operateType", operateType);
            // money goes in as its plain integer text, for example 1500 becomes "1500"; no unit
            // conversion happens here, unlike in WeiZhongPay.
            dictionary.Add("money", money.ToString());
            dictionary.Add("authCodeId", authCodeId);

            // The signature covers the six values in the order added, for example
            // "{baidu|D1|P1|1|1500|A1|}" followed by the workKey, hashed by MD5Encrypt; checkCode
            // is added afterwards, so it is not part of its own input.
            string sign = MD5Encrypt(BuildRequestStr(dictionary) + key);
            dictionary.Add("checkCode", sign);

            string senddata = BuildRequestStr(dictionary);
            string source = string.Empty.Remove(0, 1);
            string[] paraKey = source.Remove(source.Length - 1, 1).Split(new Char[] { '|' });
            // Reply fields are read by position: field 0 is a status code with "0" meaning
            // success, field 1 goes out as pay_nd, and the last field is a signature over all the
            // others.
            if (paraKey[0] == "0")
            {
                // Recomputes the signature over every field but the last with BuildCheckSign and
                // the same workKey; a mismatch is reported as FAIL with a sign-check message and
                // no pay_nd.
                if (paraKey[paraKey.Length - 1] != BuildCheckSign(paraKey, key))
                {
                    data.Add(new XElement("return_code", "FAIL"));
                    data.Add(new XElement("MESSAGE", string.Format("sign校验失败")));
                    XmlDocument xXmlDoc = new XmlDocument();
                    xXmlDoc.LoadXml(xXmlXDocument.ToString());
                    return xXmlDoc;
                }
                data.Add(new XElement("return_code", "SUCCESS"));
                // pay_nd is taken from the second reply field.
                data.Add(new XElement("pay_nd", paraKey[1]));
                data.Add(new XElement("MESSAGE", string.Format("交易成功")));
                XmlDocument xXmlDoc2 = new XmlDocument();
                xXmlDoc2.LoadXml(xXmlXDocument.ToString());
                return xXmlDoc2;
            }
            else
            {
                // Any status other than "0" is a plain failure; the status value itself is not
                // passed back.
                data.Add(new XElement("return_code", "FAIL"));
                data.Add(new XElement("MESSAGE", string.Format("交易失败")));
                XmlDocument xXmlDoc = new XmlDocument();
                xXmlDoc.LoadXml(xXmlXDocument.ToString());
                return xXmlDoc;
            }

        }

        ///<summary>
        /// 百度钱包查询
        ///</summary>
        public XmlDocument BaiduInquire(string deviceId, string psersonId, string operateType, string orderid, string checkCode, string authType)
        {

            // Follows the same build, sign and check sequence as BaiduPay, but signs orderid in
            // place of money and authCodeId and recognises one more status.
            XDocument xXmlXDocument = null;
            xXmlXDocument = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            xXmlXDocument.Root.Add(new XElement("BODY", data));
            #region 支付宝，微信，百度
            if (authType.Contains("88"))
            {
                ico = "baidu";
            }
            if (authType.Contains("99"))
            {
                ico = "sign";
            }
            if (authType.Contains("77"))
            {
                ico = "zhifubao";
            }
            #endregion
            dictionary.Add("ico", ico ?? "baidu");
            dictionary.Add("deviceId", deviceId);
            dictionary.Add("psersonId", psersonId);
            dictionary.Add("operateType", operateType);
            dictionary.Add("orderid", orderid);

            // Five values are signed here, in this order: ico, deviceId, psersonId, operateType
            // and orderid.
            string sign = MD5Encrypt(BuildRequestStr(dictionary) + key);
            dictionary.Add("checkCode", sign);

            string senddata = BuildRequestStr(dictionary);
            string source = string.Empty.Remove(0, 1);
            string[] paraKey = source.Remove(source.Length - 1, 1).Split(new Char[] { '|' });
            if (paraKey[0] == "0")
            {
                if (paraKey[paraKey.Length - 1] != BuildCheckSign(paraKey, key))
                {
                    data.Add(new XElement("return_code", "FAIL"));
                    data.Add(new XElement("MESSAGE", string.Format("sign校验失败")));
                    XmlDocument xXmlDoc = new XmlDocument();
                    xXmlDoc.LoadXml(xXmlXDocument.ToString());
                    return xXmlDoc;
                }
                data.Add(new XElement("return_code", "SUCCESS"));
                data.Add(new XElement("pay_nd", paraKey[1]));
                data.Add(new XElement("MESSAGE", string.Format("查询成功")));
                XmlDocument xXmlDoc2 = new XmlDocument();
                xXmlDoc2.LoadXml(xXmlXDocument.ToString());
                return xXmlDoc2;
            }
            else if (paraKey[0] == "3")
            {
                // Status "3" means the payment is still in progress. This branch returns USER with
                // pay_nd and does not run the signature check that the "0" branch performs.
                data.Add(new XElement("return_code", "USER"));
                data.Add(new XElement("pay_nd", paraKey[1]));
                data.Add(new XElement("MESSAGE", string.Format("正在支付")));
                XmlDocument xXmlDoc2 = new XmlDocument();
                xXmlDoc2.LoadXml(xXmlXDocument.ToString());
                return xXmlDoc2;
            }
            else
            {
                data.Add(new XElement("return_code", "FAIL"));
                data.Add(new XElement("MESSAGE", string.Format("交易失败")));
                XmlDocument xXmlDoc = new XmlDocument();
                xXmlDoc.LoadXml(xXmlXDocument.ToString());
                return xXmlDoc;
            }

        }

        ///<summary>
        /// 百度钱包退款
        ///</summary>
        public XmlDocument BaiduRefund(string deviceId, string psersonId, string operateType, string orderid, string authType)
        {

            // Uses the same sequence and the same five signed values as BaiduInquire. Only status
            // "0" counts, giving a refund-success message; every other status, including "3",
            // gives a refund-failure message.
            XDocument xXmlXDocument = null;
            xXmlXDocument = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            xXmlXDocument.Root.Add(new XElement("BODY", data));
            #region 支付宝，微信，百度
            if (authType.Contains("88"))
            {
                ico = "baidu";
            }
            if (authType.Contains("99"))
            {
                ico = "sign";
            }
            if (authType.Contains("77"))
            {
                ico = "zhifubao";
            }
            #endregion
            dictionary.Add("ico", ico ?? "baidu");
            dictionary.Add("deviceId", deviceId);
            dictionary.Add("psersonId", psersonId);
            dictionary.Add("operateType", operateType);
            dictionary.Add("orderid", orderid);

            string sign = MD5Encrypt(BuildRequestStr(dictionary) + key);
            dictionary.Add("checkCode", sign);

            string senddata = BuildRequestStr(dictionary);
            string source = string.Empty.Remove(0, 1);
            string[] paraKey = source.Remove(source.Length - 1, 1).Split(new Char[] { '|' });
            if (paraKey[0] == "0")
            {
                if (paraKey[paraKey.Length - 1] != BuildCheckSign(paraKey, key))
                {
                    data.Add(new XElement("return_code", "FAIL"));
                    data.Add(new XElement("MESSAGE", string.Format("sign校验失败")));
                    XmlDocument xXmlDoc = new XmlDocument();
                    xXmlDoc.LoadXml(xXmlXDocument.ToString());
                    return xXmlDoc;
                }
                data.Add(new XElement("return_code", "SUCCESS"));
                data.Add(new XElement("pay_nd", paraKey[1]));
                data.Add(new XElement("MESSAGE", string.Format("退款成功")));
                XmlDocument xXmlDoc2 = new XmlDocument();
                xXmlDoc2.LoadXml(xXmlXDocument.ToString());
                return xXmlDoc2;
            }
            else
            {
                data.Add(new XElement("return_code", "FAIL"));
                data.Add(new XElement("MESSAGE", string.Format("退款失败")));
                XmlDocument xXmlDoc = new XmlDocument();
                xXmlDoc.LoadXml(xXmlXDocument.ToString());
                return xXmlDoc;
            }

        }

        /// <summary>
        /// Joins only the values, in the dictionary's enumeration order, each followed by '|', and
        /// wraps the result in braces. Keys are ignored, and a null or empty value adds just the
        /// bar, so the values "baidu", "" and "5" give "{baidu||5|}".
        /// </summary>
        private string BuildRequestStr(Dictionary<string, string> dictionary)
        {
            string prestr = "{";
            foreach (var item in dictionary)
            {
                if (string.IsNullOrEmpty(item.Value))
                    prestr += "|";
                else
                    prestr += item.Value + "|";
            }
            prestr.TrimEnd('|');
            prestr += "}";

            return prestr;
        }

        /// <summary>
        /// 拼接
        /// </summary>
        private string BuildCheckSign(string[] list, string key)
        {

            // Keys are just the indexes 0, 1, ... because BuildRequestStr reads only the values.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            // The loop stops before the last element, which is the signature being checked; for
            // ["0","N1","S"] the hashed input is "{0|N1|}" followed by the key.
            for (int i = 0; i < list.Length - 1; i++)
            {
                dictionary.Add(i.ToString(), list[i]);
            }
            string data = BuildRequestStr(dictionary);
            data += key;
            return MD5Encrypt(data);
        }

        /// <summary>
        /// MD5加密
        /// </summary>
        public string MD5Encrypt(string strText)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(strText));
            // BitConverter gives dash-separated uppercase pairs such as "0A-1B-..."; dropping the
            // dashes leaves 32 uppercase hex characters, the same case WXMD5.MakeSign produces.
            return System.BitConverter.ToString(result).Replace("-", "");
        }

        #region 支付
        /// <summary>
        /// 微众支付
        /// </summary>
        public XmlDocument WeiZhongPay(string authCode, long money)
        {
            // Everything after the skeleton runs inside the try. Any failure, such as a null
            // cashid or authCode rejected by WXMD5.ToUrl, a network error or an unreadable reply,
            // returns EXCEPTION with the exception message.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            try
            {
                // The sorted dictionary fixes the key order auth_code, cashid, total_amount that
                // WXMD5.ToUrl signs.
                SortedDictionary<string, object> m_values = new SortedDictionary<string, object>();
                // money is in cents, so 1234 becomes 12.34; the double is later turned into text
                // with the current culture, both for the signature and for the form body.
                double total_amount = Convert.ToDouble(money) / 100;
                m_values.Add("cashid", cashid);
                m_values.Add("auth_code", authCode);
                m_values.Add("total_amount", total_amount);
                var sign = WXMD5.MakeSign(m_values, key);
                // sign is added after signing, and ToUrl skips that key anyway. HttpUtil then
                // posts all four fields in sorted order, for example
                // auth_code=A&cashid=C&sign=...&total_amount=12.34.
                m_values.Add("sign", sign);
                // The logged JSON holds the four posted fields, not the workKey.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("WeZhongPayLog", JsonConvert.SerializeObject(m_values));
                string requestUrl = string.Format("{0}/api/AuthCodePay/BarCodePay", url);
                Encoding code = Encoding.GetEncoding("UTF-8");
                // No timeout, user agent or cookies are passed, so HttpUtil's defaults apply; the
                // response body is read as UTF-8.
                var responseStr = new StreamReader(HttpUtil.CreatePostHttpResponse(requestUrl, m_values, null, null, code, null).GetResponseStream(), code).ReadToEnd();

                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("WeZhongPayLog", responseStr);

                ResponseEntity response = JsonConvert.DeserializeObject<ResponseEntity>(responseStr);
                // Result 0 is success; Error becomes MESSAGE in both branches, and pay_nd is
                // Data.out_trade_no.
                if (response.Result == 0)
                {
                    data.Add(new XElement("return_code", "SUCCESS"));
                    data.Add(new XElement("MESSAGE", response.Error));
                    data.Add(new XElement("pay_nd", response.Data.out_trade_no));
                    XmlDocument returndocxml = new XmlDocument();
                    returndocxml.LoadXml(doc.ToString());
                    return returndocxml;
                }
                else
                {
                    data.Add(new XElement("return_code", "FAIL"));
                    data.Add(new XElement("MESSAGE", response.Error));
                    XmlDocument returndocxml = new XmlDocument();
                    returndocxml.LoadXml(doc.ToString());
                    return returndocxml;
                }

            }
            catch (Exception e)
            {
                data.Add(new XElement("return_code", "EXCEPTION"));
                data.Add(new XElement("MESSAGE", string.Format(e.Message)));
                XmlDocument returndocxml = new XmlDocument();
                returndocxml.LoadXml(doc.ToString());
                return returndocxml;
            }

        }

        #endregion

        #region 退款
        /// <summary>
        /// 微众退款
        /// </summary>
        public XmlDocument WeiZhongRefund()
        {
            // Sends no request: always answers FAIL with a message that this payment method does
            // not support refunds.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            data.Add(new XElement("return_code", "FAIL"));
            data.Add(new XElement("MESSAGE", "该支付方式暂不支持退款"));
            XmlDocument returndocxml = new XmlDocument();
            returndocxml.LoadXml(doc.ToString());
            return returndocxml;
        }
        #endregion

        #region 查询
        /// <summary>
        /// 微众查询
        /// </summary>
        public XmlDocument WeiZhongSerch()
        {
            // Sends no request: always answers FAIL with a message that this payment method does
            // not support queries.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", data));
            data.Add(new XElement("return_code", "FAIL"));
            data.Add(new XElement("MESSAGE", "该支付方式暂不支持查询"));
            XmlDocument returndocxml = new XmlDocument();
            returndocxml.LoadXml(doc.ToString());
            return returndocxml;
        }
        #endregion

        #region 返回json模型
        /// <summary>
        /// 返回模型
        /// </summary>
        public class ResponseEntity
        {
            /// <summary>
            /// WeiZhongPay treats 0 as success and any other value as failure.
            /// </summary>
            public int Result { get; set; }

            /// <summary>
            /// Passed through as MESSAGE for success and failure alike.
            /// </summary>
            public string Error { get; set; }


            /// <summary>
            /// Starts as an empty Detial, so a reply that lacks a Data member still gives a
            /// non-null object whose fields are null.
            /// </summary>
            public Detial Data { get; set; } = new Detial();


        }
        /// <summary>
        /// WeiZhongPay reads only out_trade_no from this, as pay_nd.
        /// </summary>
        public class Detial
        {

            /// <summary>
            /// 商户单号
            /// </summary>
            public string out_trade_no { get; set; }
            /// <summary>
            /// 微众单号
            /// </summary>
            public string trade_no { get; set; }
            /// <summary>
            /// 订单金额
            /// </summary>
            public string total_fee { get; set; }

        }
        #endregion
    }
}
