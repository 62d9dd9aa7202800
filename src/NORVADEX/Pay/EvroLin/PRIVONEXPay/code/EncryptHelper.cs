/*
 * Provides three helpers for a payment integration: an MD5 digest rendered as hex, a
 * signing-source builder that joins dictionary values in ordinal key order and appends a key, and
 * an HTTP POST client that sends text and returns the response body. QueryResult holds the string
 * fields of a transaction query reply. The helpers keep no fields of their own. HttpPost does
 * change process-wide ServicePointManager settings on every call, so those settings also apply to
 * other requests in the same process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Net.Security;
using System.Configuration;
using System.Threading;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.PRIVONEXPay.code
{

    #region MD5加密
    /// <summary>
    /// MD5加密
    /// </summary>
    public class EncryptHelper
    {
        /// <summary>
        /// Hashes the string's bytes in the runtime's default encoding, so for non-ASCII input the
        /// digest depends on that encoding; the result is always 32 hex characters.
        /// </summary>
        public static String Md5(String str)
        {
            //获取被加密对象的Byte数组
            Byte[] b = Encoding.Default.GetBytes(str);

            //Md5加密算法
            MD5 md = MD5.Create();
            //对象的Byte数组进行加密并返回加密后Byte数组
            Byte[] newB = md.ComputeHash(b);
            //将Byte数组转化为字符串的并返回结果
            StringBuilder sb = new StringBuilder();
            foreach (Byte bNew in newB)
            {
                // X2 gives two uppercase hex digits per byte, so the 16 digest bytes become 32
                // characters.
                sb.Append(bNew.ToString("X2"));
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Builds the text to be signed from the values only, with no key names or separators, in
        /// ordinal key order, followed by key. Example: {"b":"2","a":"1"} with key "K" sorts to a,
        /// b and returns "12K".
        /// </summary>
        public static string GetParamSrc(Dictionary<String, String> paramsMap, String key)
        {
            StringBuilder builder = new StringBuilder();
            string[] keys = paramsMap.Keys.ToArray();
            // Ordinal comparison sorts by character code regardless of culture, so "B" comes
            // before "a".
            Array.Sort(keys, string.CompareOrdinal);
            foreach (string str in keys)
            {
                // A null value appends nothing, so it reads the same as an empty one.
                builder.Append(paramsMap[str]);
            }
            return builder.ToString() + key;
        }

    }
    #endregion

    #region HTTP请求类
    /// <summary>
    /// http请求
    /// </summary>
    public class HttpUtil
    {
        /// <summary>
        /// Accepts a server certificate only when the platform's own validation reported no SSL
        /// policy errors.
        /// </summary>
        public bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// https请求
        /// </summary>
        /// <param name="Url">请求地址</param>
        /// <param name="parms">请求内容</param>
        /// <returns>请求返回</returns>
        public String HttpPost(String Url, String parms)
        {
            try
            {

                GC.Collect();
                // Process-wide: ServicePoint objects created after this allow up to 200 concurrent
                // connections per host, for every request and not only this one.
                ServicePointManager.DefaultConnectionLimit = 200;

                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback =
                            new RemoteCertificateValidationCallback(CheckValidationResult);
                }
                // The callback is static on ServicePointManager, so it is installed for all HTTPS
                // traffic in the process, whatever the scheme of Url.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);    //验证服务器证书回调
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Url);
                // Timeout in seconds: the TimeOut app setting when it parses as an integer,
                // otherwise 20. A missing or non-numeric setting is swallowed by the empty catch.
                int timeOut = 20;
                try
                {
                    timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {


                }
                // HttpWebRequest.Timeout is in milliseconds, so 20 becomes 20000.
                request.Timeout = timeOut * 1000;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";


                // The body is encoded as GB2312, while the reply is decoded as UTF-8 below. parms
                // is written as given, so it must already be form-encoded.
                StreamWriter sw = new StreamWriter(request.GetRequestStream(), Encoding.GetEncoding("gb2312"));
                //写入Post请求数据到server
                sw.Write(parms);
                // Closing the writer flushes the body and closes the request stream, which must
                // happen before GetResponse.
                sw.Close();
                // GetResponse throws WebException for non-success HTTP statuses, which lands in
                // the catch below.
                Stream s = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
                StreamReader sr = new StreamReader(s, Encoding.GetEncoding("utf-8"));
                String responseString = sr.ReadToEnd();
                sr.Close();
                s.Close();
                GC.Collect();
                return responseString;
            }
            catch (Exception ex)
            {
                // Logs the message and the inner message, then rethrows so callers still see the
                // failure.
                NoPay.Submit.Log($"PRIVONEXError", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                throw ex;
            }
        }
    }
    #endregion

    #region 查询结果类
    /// <summary>
    /// 查询结果类
    /// </summary>
    public class QueryResult
    {
        //返回码
        public String rsp_code { set; get; }

        //返回码描述
        public String rsp_msg { set; get; }

        //支付类型
        public String pay_type { set; get; }

        //商户订单号
        public String mech_order_no { set; get; }

        //系统订单号
        public String sys_order_no { set; get; }

        //商户号
        public String merch_id { set; get; }

        //门店号
        public String store_id { set; get; }

        //终端号
        public String term_id { set; get; }

        //终端序列号
        public String device_id { set; get; }

        //交易日期
        public String trade_date { set; get; }

        //交易时间
        public String trade_time { set; get; }

        //客户会员id
        public String cust_id { set; get; }

        //客户会员卡号
        public String card_no { set; get; }

        //订单金额
        public String order_amt { set; get; }

        //总优惠金额
        public String total_disc_amt { set; get; }

        //实际支付金额
        public String payment_amt { set; get; }

        //积分支付金额
        public String point_amt { set; get; }

        //电子现金支付金额
        public String ecoupon_amt { set; get; }

        //商家优惠金额
        public String mer_disc_amt { set; get; }

        //代金券支
        public String coupon_amt { set; get; }

        //银行优惠
        public String bank_disc_amt { set; get; }
    }
    #endregion

}
