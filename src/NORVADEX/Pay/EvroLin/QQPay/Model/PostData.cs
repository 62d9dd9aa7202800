/*
 * Builds and sends signed requests to the payment gateway. GetSign makes an uppercase MD5
 * signature over the sorted non-empty parameters plus the secret, ToXml wraps the same parameters
 * in an <xml> document, and Post sends that XML and returns the raw reply. Callers sign first,
 * then add the sign entry, then serialize, so the signature covers every field except sign itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;

namespace NORVADEX.Pay.EvroLin.QQPay.Model
{
    /// <summary>
    /// QQWap支付协议数据类
    /// </summary>
    public class PostData
    {
        //公众账号ID
        public string appid { get; set; }
        //商户号
        public string mch_id { get; set; }

        /// <summary>
        /// 生成签名
        /// </summary>
        /// <returns></returns>
        public string GetSign(Dictionary<string, string> paramlst, string appsecret)
        {
            // Parameters are ordered by key with the default string comparer and empty values are
            // skipped. With appid=a1, mch_id=m1, body="" and secret S, the signed text is
            // "appid=a1&mch_id=m1&key=S", where the trailing & of stringA joins the key part.
            var sortObj = paramlst.OrderBy((objDic) => objDic.Key);
            var sb = new StringBuilder();
            foreach (var param in sortObj)
            {
                var key = param.Key;
                var value = param.Value;
                if (value == string.Empty) continue;
                sb.Append(key + "=" + value + '&');
            }

            var stringA = sb.ToString();
            var stringSignTemp = stringA + "key=" + appsecret;

            // Only the parameter string is logged; the secret is appended after it.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("QQPayDegParamsSign", stringA);

            return GetMD5(stringSignTemp).ToUpper();
        }

        /// <summary>
        /// 转xml
        /// </summary>
        /// <returns></returns>
        public string ToXml(Dictionary<string, string> paramlst)
        {
            var sb = new StringBuilder();
            foreach (var param in paramlst)
            {
                var key = param.Key;
                var value = param.Value;

                // Empty values are left out here just as in GetSign, so the XML carries the same
                // non-empty fields that were signed, plus sign.
                if (value == string.Empty) continue;

                // Only values are escaped; keys are written unchanged as element names.
                sb.Append(string.Format("<{0}>{1}</{0}>", key, System.Security.SecurityElement.Escape(value)));
            }
            return "<xml>" + sb.ToString() + "</xml>";
        }

        /// <summary>
        ///  MD5加密
        /// </summary>
        /// <param name="myString"></param>
        /// <returns></returns>
        public string GetMD5(string myString)
        {
            if (string.IsNullOrEmpty(myString)) return "";

            // The framework helper returns the MD5 hash as uppercase hex; null or empty input
            // returns an empty string instead.
            String presult = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(myString, "md5");

            if (presult.Length > 0)
            {
            }
            else
            {
                return "";
            }

            return presult;
        }

        public static readonly string Url_Refund = "https://api.qpay.qq.com/cgi-bin/pay/qpay_refund.cgi";
        public static readonly string Url_Refresh = "https://qpay.qq.com/cgi-bin/pay/qpay_order_query.cgi";
        public static readonly string Url_Micropay = "https://qpay.qq.com/cgi-bin/pay/qpay_micro_pay.cgi";

        /// <summary>
        /// 发起请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string Post(string url, string xml)
        {
            string result = "";

            HttpWebRequest _Request = (HttpWebRequest)WebRequest.Create(url);
            int timeoutSeconds = 20;

            try
            {
                timeoutSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            // The configured TimeOut is in seconds, and it is 20 when absent or invalid.
            _Request.Timeout = timeoutSeconds * 1000;
            _Request.Method = "POST";
            _Request.ContentType = "application/x-www-form-urlencoded";

            NoPay.Submit.Log("QQPayDegParams", xml);

            byte[] postData = Encoding.UTF8.GetBytes(xml);
            _Request.ContentLength = postData.Length;

            using (Stream s = _Request.GetRequestStream())
            {
                s.Write(postData, 0, postData.Length);
                s.Close();
            }

            // Errors are not caught here, so a failed connection or a non-success status surfaces
            // as an exception from GetResponse.
            using (StreamReader sr = new StreamReader(((HttpWebResponse)_Request.GetResponse()).GetResponseStream(), Encoding.UTF8))
            {
                result = sr.ReadToEnd();
            }

            return result;
        }
    }
}
