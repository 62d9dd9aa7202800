/*
 * Sends HTTP requests and defines the JSON reply shapes for payment queries and refunds. HttpPost
 * posts a UTF-8 form-encoded body, reads the reply and returns it serialized again through
 * PayResponse; it logs and rethrows any failure. HttpGet adds parms to the URL as a path segment
 * and returns the raw reply text. For https URLs it installs CheckValidationResult as the
 * process-wide certificate callback. Both read their timeout in seconds from the TimeOut app
 * setting and use 20 when it is missing or not an integer.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using Newtonsoft.Json;

namespace NORVADEX.Pay.EvroLin.YouLian
{
    /// <summary>
    /// 用于发起http请求
    /// </summary>
    public class HttpUtil
    {
        /// <summary>
        /// Matches the RemoteCertificateValidationCallback signature and accepts a server
        /// certificate exactly when the platform reported no SslPolicyErrors, so any chain or name
        /// error fails the request.
        /// </summary>
        public bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// post提交远程Http调用
        /// </summary>
        /// <param name="Url">调用的方法和服务地址信息</param>
        /// <param name="parms">请求参数</param>
        public string HttpPost(string Url, string parms)
        {
            try
            {
                string retString = "";
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Url);
                // int.Parse throws on a null or non-numeric TimeOut and the empty catch keeps 20
                // seconds; TimeOut "30" gives a Timeout of 30000 ms.
                int timeout = 20;
                try
                {
                    timeout = (int.Parse(ConfigurationManager.AppSettings.Get("TimeOut")));
                }
                catch (Exception)
                {

                }

                request.Timeout = timeout * 1000;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must be the byte count, not the character count: two CJK
                // characters encode to six UTF-8 bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(parms);
                request.ContentLength = bytes.Length;
                using (Stream writer = request.GetRequestStream())
                {
                    writer.Write(bytes, 0, bytes.Length);
                    writer.Close();
                }
                // The body is decoded as UTF-8 whatever charset the response headers declare.
                using (StreamReader sr = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream(), Encoding.UTF8))
                {
                    retString = sr.ReadToEnd();
                }
                // The round trip keeps only PayResponse properties. Unknown reply fields are
                // dropped, missing strings come back as null and missing numbers as 0, so an
                // absent paystatus reads 0, none of the documented 1, 2 or 3. Malformed JSON
                // throws into the catch.
                PayResponse response = JsonConvert.DeserializeObject<PayResponse>(retString);
                return JsonConvert.SerializeObject(response);
            }catch(Exception ex)
            {
                // Logs the message and any inner message under the YouLian log name before
                // rethrowing, so callers still receive the exception.
                NoPay.Submit.Log("YouLian", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                throw ex;
            }
        }
        /// <summary>
        /// get提交远程Http调用
        /// </summary>
        /// <param name="Url">调用的方法和服务地址信息</param>
        /// <param name="parms">请求参数</param>
        public string HttpGet(string Url, string parms)
        {
            //指示垃圾收集器回收垃圾        
            System.GC.Collect();
            //设置并发连接上线        
            System.Net.ServicePointManager.DefaultConnectionLimit = 200;
            // The callback is set on ServicePointManager, so it applies to every later HTTPS
            // request in the process, not just this one. http URLs leave whatever callback is
            // already set.
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            // parms becomes a path segment after a slash unless it is exactly empty: Url "a" with
            // parms "b" requests "a/b", and with "" requests "a".
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + ((parms == "") ? "" : "/") + parms);
            int timeout = 20;
            try
            {
                timeout = (int.Parse(ConfigurationManager.AppSettings.Get("TimeOut")));
            }
            catch (Exception)
            {

            }
            // The same TimeOut lookup as HttpPost, with the same 20-second fallback.
            request.Timeout = timeout * 1000;
            request.Method = "GET";
            request.ContentType = "application/json";
            Stream s = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            StreamReader reader = new StreamReader(s, Encoding.GetEncoding("utf-8"));
            // Returns the body text unchanged, without the PayResponse round trip that HttpPost
            // applies. Exceptions here are not logged.
            string result = reader.ReadToEnd();
            reader.Close();
            s.Close();
            return result;
        }
    }

    /// <summary>
    ///  订单状态查询接口，返回值
    /// </summary>
    public class PayResponse
    {
        /// <summary>
        /// 必填，10，微信特约商户号，非微信公众账号ID；支付宝线下扫码,填a_f2fpay,其余地方10042和43
        /// </summary>
        public string service { get; set; }
        /// <summary>
        /// 必填，18，请商户方保持唯一
        /// </summary>
        public string orderid { get; set; }
        /// <summary>
        /// 用户在友联支付系统中的订单号
        /// </summary>
        public string trade_no { get; set; }
        /// <summary>
        /// 2.3，支付金额，单位元
        /// </summary>
        public decimal paymoney { get; set; }
        /// <summary>
        /// 2.3（支付宝返回2位，微信返回3位），优惠后需要支付的金额,单位元;如未调用优惠服务，默认值等于paymoney
        /// </summary>
        public decimal pri_paymoney { get; set; }
        /// <summary>
        /// 开通实收模式必传，默认值与paymoney相同，requestType=T,
        /// </summary>
        public decimal receipt_amount { get; set; }
        /// <summary>
        /// 开通实收模式必传，默认值与paymoney相同，requestType=T,
        /// </summary>
        public decimal buyer_pay_amount { get; set; }
        /// <summary>
        /// 开通实收模式必传，默认值0.00
        /// </summary>
        public decimal point_amount { get; set; }
        /// <summary>
        /// 优惠券面额，如未调用优惠服务，则等于0.00，返回值，如发生部分退款，不随扣除；
        /// </summary>
        public decimal coupon_fee { get; set; }
        /// <summary>
        /// 支付宝返回时为支付者付款帐号；微信返回时为支付者appid对应opneid,
        /// 开通实收模式必传，requestType=T; 16-64
        /// </summary>
        public string buyer_account { get; set; }
        /// <summary>
        /// 必传，订单支付成功后返回，paystatus=1 时返回准确完整的支付成功时间，否则可能为空
        /// </summary>
        public string paytime { get; set; }
        /// <summary>
        /// [ame_type=“支付渠道”,amount=“支付金额,使用与订单总价一样的单位”,merchantContribute=“使用者付费价格,使用与客户支付价格一样的单位”,couponContribute=“第三方优惠费用,使用与客户支付价格一样的单位”],
        /// </summary>
        public string fund_bill_list { get; set; }
        /// <summary>
        /// 支付结果：1支付成功；2支付中；3支付失败；
        /// </summary>
        public int paystatus { get; set; }
        /// <summary>
        /// yyyyMMddHHmmss
        /// </summary>
        public string order_time { get; set; }
        /// <summary>
        /// 调用方订单号
        /// </summary>
        public string mch_orderid { get; set; }
        /// <summary>
        /// 参数版本 1.0，返回服务端支持的版本
        /// </summary>
        public string version { get; set; }
        public string charset { get; set; }
        public string message { get; set; }
        /// <summary>
        /// 响应状态
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// RSA
        /// </summary>
        public string sign_type { get; set; }
        /// <summary>
        /// 请求数据的数字签名
        /// </summary>
        public string sign { get; set; }
        /// <summary>
        /// 服务商优惠信息，当有服务商充值优惠参与时返回，当paystatus=1时有效
        /// </summary>
        public string storediscount { get; set; }

        /// <summary>
        /// Kept as a string, unlike the decimal amounts above, so HttpPost writes it back as a JSON
        /// string.
        /// </summary>
        public string refundmoney { get; set; }

    }

    /// <summary>
    ///  退款返回值
    /// </summary>
    public class RefundResponse
    {
        /// <summary>
        /// 必填，10，微信特约商户号，非微信公众账号ID；支付宝线下扫码,填a_f2fpay,其余地方10042和43
        /// </summary>
        public string service { get; set; }
        /// <summary>
        /// 必填，18，请商户方保持唯一
        /// </summary>
        public string orderid { get; set; }
        /// <summary>
        /// 退款单号
        /// </summary>
        public string refund_no { get; set; }
        /// <summary>
        /// 是否全额退款(Y-是 N-否)
        /// </summary>
        public string is_refund { get; set; }
        /// <summary>
        /// yyyyMMddHHmmss，可能为空，请检查退款结果
        /// </summary>
        public string refundtime { get; set; }
        /// <summary>
        /// 本次退款金额（单位为元，支持小数点后两位）,可能为空，请检查退款结果
        /// </summary>
        public string refundmoney { get; set; }
        /// <summary>
        /// 退款用户账号借贷标记
        /// </summary>
        public string buyer_account { get; set; }
        /// <summary>
        /// These reply fields share their names with PayResponse but are read only from refund
        /// replies; refundmoney in this class is a string as well.
        /// </summary>
        public string version { get; set; }
        public string charset { get; set; }
        public string message { get; set; }
        public string status { get; set; }
        public string sign_type { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
        /// <summary>
        /// string 16 调用方退款单号，如果是调用方预先生成，则返回的退款单号与预先生成的相同；如果是由友联支付生成，则该值为空串
        /// </summary>
        public string mch_refund_no { get; set; }
    }
}
