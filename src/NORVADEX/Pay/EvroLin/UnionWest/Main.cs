/*
 * Looks up member accounts from a short-lived code through two remote services. GetMemberByDynamic
 * form-posts the code with a truncated double-MD5 sign to Url. GetMemberByDynamicForZW sends a GET
 * to ZWurl with an MD5 signature built from org code, key and a Unix timestamp. Both return their
 * outcome as text from Helper.BuildResult, tagged with a company label and SUCCESS or ERROR. The
 * constructor overwrites the static org code, key and ZWurl from an encrypted per-machine file, so
 * every Main instance shares those values, while Url belongs to each instance.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Configuration;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.WeBankPay;
using PayModel;

namespace NORVADEX.Pay.EvroLin.UnionWest
{


    public class Main
    {
        /// <summary>
        /// Static, so the last constructor that loads a valid file sets these for all instances and
        /// later calls.
        /// </summary>
        private static string Org_code = "123456";//机构号 8位数字
        private static string Key = "123456789";//秘钥
        private static string ZWurl = "https://member.example/org/shop/api/members/query_by_captcha.json";
        /// <summary>
        /// Set only when the file passes the checks below, and may still be null because Url is not
        /// a required element. GetMemberByDynamic then passes null to WebRequest.Create, which
        /// throws inside its try and becomes an ERROR result.
        /// </summary>
        private string Url { get; set; }

        public Main(string filename)
        {
            XElement xmlInfo = null;
            try
            {
                xmlInfo = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception)
            {
                // A decryption failure leaves the static values as they were and Url null, without
                // logging.
                return;
            }
            // Org_code, Key and ZWurl must all exist and be non-blank. If any check fails, none of
            // the fields is changed.
            if (xmlInfo.Element("Org_code") == null || string.IsNullOrEmpty(xmlInfo.Element("Org_code").Value.Trim()) ||
                xmlInfo.Element("Key") == null || string.IsNullOrEmpty(xmlInfo.Element("Key").Value.Trim()) ||
                xmlInfo.Element("ZWurl") == null || string.IsNullOrEmpty(xmlInfo.Element("ZWurl").Value.Trim()))
            {
                return;
            }
            else
            {
                // The stored values are the raw element text. The Trim above is used only for the
                // blank check.
                Org_code = xmlInfo.Element("Org_code").Value;
                Key = xmlInfo.Element("Key").Value;
                ZWurl = xmlInfo.Element("ZWurl").Value;
                // The explicit string cast yields null when the Url element is missing, instead of
                // throwing.
                Url = (string)xmlInfo.Element("Url");
            }
        }

        /// <summary>
        /// 通过动态码取得会员账号
        /// </summary>
        /// <param name="code">动态码</param>
        /// <returns></returns>
        public string GetMemberByDynamic(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return Helper.BuildResult(new ResultInfo() { company = "UNIONWEST", return_code = "ERROR", return_msg = "动态码为空" });
            }
            var request = new Dictionary<string, string>();
            request.Add("Dynamic", code);
            // Sign is the double MD5 of the code with its last 3 hex characters cut off, so 32
            // characters become 29.
            request.Add("Sign", EncryptByMD5(code,true,3));
            try
            {
                // Pairs are joined as key=value with '&' and no URL-encoding, so the code is sent
                // exactly as given.
                JObject jsonResponse = JObject.Parse(PostMoths(Url, string.Join("&", request.Select(p => p.Key + "=" + p.Value).ToArray())));

                // Success needs Success true and ErrorCode 0. Data holds a JSON string that is
                // parsed a second time, and its Data and Tp fields are returned as 'Data|Tp'.
                if (Convert.ToBoolean(jsonResponse["Success"]) && Convert.ToInt32(jsonResponse["ErrorCode"]) == 0)
                {
                    JObject json = JObject.Parse(jsonResponse["Data"].ToString());
                    return Helper.BuildResult(new ResultInfo() { company = "UNIONWEST", return_code = "SUCCESS", return_msg = string.Format("{0}|{1}", json["Data"], json["Tp"]) });
                }
                else
                {
                    return Helper.BuildResult(new ResultInfo() { company = "UNIONWEST", return_code = "ERROR", return_msg = jsonResponse["Message"].ToString() });
                }
            }
            catch (Exception ex)
            {
                return Helper.BuildResult(new ResultInfo() { company = "UNIONWEST", return_code = "ERROR", return_msg = ex.Message });
            }
        }

        /// <summary>
        /// 通过动态码取得会员账号
        /// </summary>
        /// <param name="code">动态码</param>
        /// <returns></returns>
        public string GetMemberByDynamicForZW(string code,string date)
        {
            // date is parsed with the current culture and turned into seconds since the local-time
            // epoch. These parse and hash steps run outside the try, so a bad date throws to the
            // caller. The same number goes into the signature and the query string.
            int timespan = ConvertDateTimeInt(Convert.ToDateTime(date));
            // The signed text is 'Org_code&key=Key&timestamp=seconds', hashed to uppercase MD5
            // hex.
            string sign = EncryptByMD5(string.Format("{0}&key={1}&timestamp={2}", Org_code, Key, timespan));
            var test = JsonConvert.SerializeObject(new { org_code = Org_code, timestamp = timespan, sign = sign, puk = code });

            try
            {
                // sign and the code are URL-encoded. '?' is appended to ZWurl directly, so ZWurl
                // must not already carry a query string.
                string url = string.Format("{0}?timestamp={1}&sign={2}&captcha={3}", ZWurl, timespan, HttpUtility.UrlEncode(sign),HttpUtility.UrlEncode(code));
                string result = HttpGet(url, string.Empty);

                // The reply is classified by substring: error_code is checked before member_no,
                // and a reply with neither is returned raw as the error message.
                if (result.Contains("error_code"))
                {
                    JObject error = JObject.Parse(result);
                    return Helper.BuildResult(new ResultInfo() { company = "ZIWEI", return_code = "ERROR", return_msg = error["error_message"].ToString() });
                }
                else if (result.Contains("member_no"))
                {
                    JObject data = JObject.Parse(result);
                    return Helper.BuildResult(new ResultInfo() { company = "ZIWEI", return_code = "SUCCESS", return_msg = data["member_no"].ToString() });
                }
                else
                {
                    return Helper.BuildResult(new ResultInfo() { company = "ZIWEI", return_code = "ERROR", return_msg = result });
                }
            }
            catch (Exception ex)
            {
                return Helper.BuildResult(new ResultInfo() { company = "ZIWEI", return_code = "ERROR", return_msg = ex.Message });
            }
        }

        /// <summary>
        /// HttpGet
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="postDataStr"></param>
        /// <returns></returns>
        public static string HttpGet(string Url, string postDataStr)
        {
            // postDataStr is appended after '?' only when it is non-empty. The default timeout
            // here is 10 seconds, against 20 in PostMoths.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + (postDataStr == "" ? "" : "?") + postDataStr);
            request.Method = "GET";
            request.ContentType = "text/html;charset=utf-8";
            int timeOut = 10;
            try
            {
                timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));  
            }
            catch
            {}
            request.Timeout = timeOut * 1000;  
            // A non-success HTTP status throws WebException from GetResponse, which
            // GetMemberByDynamicForZW catches as an ERROR result.
            Stream myResponseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.UTF8);
            string retString = myStreamReader.ReadToEnd();
            myStreamReader.Close();
            myResponseStream.Close();
            return retString;
        }

        /// <summary>
        /// 时间转换为时间戳
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static int ConvertDateTimeInt(DateTime time)
        {
            // The epoch is taken as local midnight, so time must also be local. A local time one
            // hour after the epoch gives 3600.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return (int)(time - startTime).TotalSeconds;
        }

        public static string PostMoths(string url, string param)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            int timeOut = 20;
            try
            {
                timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            { }
            request.Timeout = timeOut * 1000;
            request.Method = "POST";
            // The form-encoded content type matches the key=value&... body that GetMemberByDynamic
            // builds.
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] payload = System.Text.Encoding.UTF8.GetBytes(param);
            request.ContentLength = payload.Length;
            Stream writer = request.GetRequestStream();
            writer.Write(payload, 0, payload.Length);
            writer.Close();
            writer.Dispose();
            WebResponse response = request.GetResponse();
            Stream sResponse = ((HttpWebResponse)response).GetResponseStream();
            string txt = "";
            string txtAll = "";
            using (StreamReader reader = new StreamReader(sResponse, Encoding.UTF8))
            {
                // The reply is read line by line and joined without line breaks, so a multi-line
                // body comes back as a single line.
                while ((txt = reader.ReadLine()) != null)
                {
                    txtAll += txt;
                }
            }
            return txtAll;
        }
        /// <summary>
        /// MD5加密字符串
        /// </summary>
        /// <param name="encryptStr">加密字符串</param>
        /// <returns></returns>
        public static string EncryptByMD5(string encryptStr)
        {
            if (string.IsNullOrEmpty(encryptStr))
                return "";
            // Returns the MD5 digest as 32 uppercase hex characters. An empty or null input
            // returns an empty string before any hashing.
            string pwd = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(encryptStr, "md5");
            if (pwd.Length > 0)
            {
                return pwd;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// MD5加密字符串
        /// </summary>
        /// <param name="encryptStr">待加密字符串</param>
        /// <param name="isDouble">是否进行两次加密</param>
        /// <returns></returns>
        public static string EncryptByMD5(string encryptStr, bool isDouble)
        {
            if (isDouble == false)
            {
                return EncryptByMD5(encryptStr);
            }
            else
            {
                // Double mode hashes the uppercase hex text of the first digest, not its raw
                // bytes.
                return EncryptByMD5(EncryptByMD5(encryptStr).ToUpper());
            }
        }

        /// <summary>
        /// Encrypt By Md5 并且截取指定长度
        /// </summary>
        /// <param name="encryptStr">被加密的字符串</param>
        /// <param name="isDouble">是否两次加密</param>
        /// <param name="length">截取长度，从0开始递减</param>
        /// <returns></returns>
        public static string EncryptByMD5(string encryptStr, bool isDouble, int length)
        {
            string result = EncryptByMD5(encryptStr, isDouble);
            // length counts characters removed from the end, not kept: 3 keeps the first 29 of 32.
            // Values outside 0 to 31 return the full hash.
            if (length > 31 || length < 0)
                return result;
            if (result.Length > 0)
            {
                return result.Substring(0, result.Length - length);
            }
            else
            {
                return "";
            }
        }

    }
}
