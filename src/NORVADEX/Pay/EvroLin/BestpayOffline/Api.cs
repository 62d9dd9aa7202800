/*
 * Signs and posts requests to the offline payment gateway for paying, querying a payment,
 * refunding, querying refunds and cancelling. The constructor stores the merchant settings and
 * loads an RSA certificate. Each public method builds a flat string dictionary of fields, appends
 * its own path to the configured base URL and hands both to SendRequest. SendRequest signs the
 * dictionary with the certificate's private key, posts it as form fields and returns the body.
 * Every method except Cancel deserializes that body into its response model. The certificate and
 * HttpClient belong to the instance and are reused by every call.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Linq;
using Newtonsoft.Json;
using Common;
using System.Web;
using NORVADEX.Pay.EvroLin.BestpayOffline.Model;

namespace NORVADEX.Pay.EvroLin.BestpayOffline
{
    /// <summary>
    /// 翼支付线下 API 请求类
    /// </summary>
    public class Api
    {
        /// <summary>
        /// These settings are fixed at construction and copied into request bodies; _terminalCode
        /// is sent only by AggregatePay.
        /// </summary>
        private readonly string _merchantNo;
        private readonly string _institutionCode;
        private readonly string _signMerchantNo;
        private readonly string _signType;
        private readonly string _terminalCode;
        /// <summary>
        /// Endpoint paths are appended by plain concatenation, so the base needs a trailing slash
        /// for base plus "aggregate/..." to form a valid URL.
        /// </summary>
        private readonly string _baseUrl;
        /// <summary>
        /// It is assigned in LoadCertificate rather than at declaration, so it is not readonly;
        /// Sign takes its RSA private key from it.
        /// </summary>
        private X509Certificate2 _cert;
        /// <summary>
        /// There is one client per instance with a 30-second timeout. A timeout or network fault
        /// surfaces from SendRequest wrapped in an AggregateException, because .Result is used.
        /// </summary>
        private readonly HttpClient _httpClient;

        public Api(string merchantNo, string institutionCode, string certPath, string certPassword, string signMerchantNo, string signType, string terminalCode, string baseUrl)
        {
            _merchantNo = merchantNo;
            _institutionCode = institutionCode;
            _signMerchantNo = signMerchantNo;
            _signType = signType;
            _terminalCode = terminalCode;
            _baseUrl = baseUrl;
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

            // Loading here means a bad path or password fails construction instead of the first
            // request.
            LoadCertificate(certPath, certPassword);
        }

        private void LoadCertificate(string certPath, string certPassword)
        {
            try
            {
                // The configured path is relative to the web application's physical root and is
                // joined to it by plain string concatenation. This requires HttpContext.Current,
                // so it only works while a request is being served.
                certPath = HttpContext.Current.Request.PhysicalApplicationPath + certPath;
                // MachineKeySet puts the private key in the machine key store rather than a user
                // profile. Exportable allows the key to be exported, and PersistKeySet keeps the
                // key after the certificate object is released.
                _cert = Common.DataCache.GetCertificate(certPath, certPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            }
            catch (Exception ex)
            {
                LoggerHelper.PayLog("BestpayOffline", "证书加载失败: " + ex.Message);
                // The failure is logged and then rethrown as a plain Exception that carries only
                // the message, so the original exception type and stack trace are not passed on.
                throw new Exception("翼支付证书加载失败: " + ex.Message);
            }
        }

        /// <summary>
        /// RSA 签名
        /// </summary>
        private string Sign(Dictionary<string, string> parameters)
        {
            // 按照 key 的 ASCII 码从小到大排序
            string plainText = string.Join("&", parameters
                .OrderBy(x => x.Key, StringComparer.Ordinal)
                .Where(x => x.Key != "sign" && !string.IsNullOrEmpty(x.Value))
                .Select(x => x.Key + "=" + x.Value));

            // The plain text keeps only entries whose value is non-empty and whose key is not
            // "sign", in ordinal key order. For example, {b=2, a=1, c=""} gives "a=1&b=2". Values
            // are not URL-encoded here.
            using (RSA rsa = _cert.GetRSAPrivateKey())
            {
                byte[] data = Encoding.UTF8.GetBytes(plainText);
                // Produces a Base64 SHA-256 signature with PKCS#1 v1.5 padding over the UTF-8
                // bytes of that text.
                byte[] signedData = rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return Convert.ToBase64String(signedData);
            }
        }

        private string SendRequest(string url, Dictionary<string, string> parameters, string name)
        {
            // The signature is written into the caller's dictionary, so both the log and the post
            // include it. Sign skips any existing "sign" key, so an earlier value does not change
            // the result.
            parameters["sign"] = Sign(parameters);

            // The JSON copy is used only for the debug log; the request itself is sent from the
            // dictionary as form fields.
            var reqParam = JsonConvert.SerializeObject(parameters);
            LoggerHelper.LogDebug("BestpayOffline", name + "----请求URL:" + url + " 参数:" + reqParam);

            var content = new FormUrlEncodedContent(parameters);
            // .Result blocks the calling thread until the reply arrives; Submit's callers catch
            // whatever this throws as Exception.
            var responseMessage = _httpClient.PostAsync(url, content).Result;
            // The body is read and returned as is, whatever the HTTP status; each caller
            // interprets it.
            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            LoggerHelper.LogDebug("BestpayOffline", name + "----响应:" + responseString);
            return responseString;
        }

        /// <summary>
        /// 线下聚合支付
        /// </summary>
        public AggregatePayResponse AggregatePay(string outTradeNo, long tradeAmt, string mediumNo, string subject, string operatorId = "01")
        {
            // Submit's auth_code arrives as mediumNo. subject is sent both as subject and as
            // goodsInfo, and the amount is sent as the long's plain digits with no scaling.
            string api = "aggregate/aggregatepay/offline/b2c/pay";
            string url = _baseUrl + api;

            // requestDate is the local time to the second; timeOut and version are fixed strings.
            var parameters = new Dictionary<string, string>
            {
                { "institutionCode", _institutionCode },
                { "merchantNo", _merchantNo },
                { "outTradeNo", outTradeNo },
                { "tradeAmt", tradeAmt.ToString() },
                { "mediumNo", mediumNo },
                { "subject", subject },
                { "timeOut", "3600" },
                { "version", "1.0.8" },
                { "requestDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { "operator", operatorId },
                { "terminalCode", _terminalCode },
                { "goodsInfo", subject },
                { "signType", _signType },
                { "signMerchantNo", _signMerchantNo }
            };

            // A body that is not JSON makes DeserializeObject throw, and an empty body yields
            // null, which Pay checks for.
            var resStr = SendRequest(url, parameters, "支付");
            return JsonConvert.DeserializeObject<AggregatePayResponse>(resStr);
        }

        /// <summary>
        /// 支付订单查询
        /// </summary>
        public TradeQueryResponse TradeQuery(string outTradeNo, DateTime tradeDate)
        {
            // Only the day of tradeDate matters: the format writes a literal 00:00:00, so any time
            // on a given day becomes that day at midnight.
            string api = "aggregate/aggregatepay/tradeQuery";
            string url = _baseUrl + api;

            var parameters = new Dictionary<string, string>
            {
                { "merchantNo", _merchantNo },
                { "institutionCode", _institutionCode },
                { "outTradeNo", outTradeNo },
                { "tradeDate", tradeDate.ToString("yyyy-MM-dd 00:00:00") },
                { "signType", _signType },
                { "signMerchantNo", _signMerchantNo }
            };

            var resStr = SendRequest(url, parameters, "查询");
            return JsonConvert.DeserializeObject<TradeQueryResponse>(resStr);
        }

        /// <summary>
        /// 线下退款
        /// </summary>
        public RefundResponse Refund(string outTradeNo, string outRequestNo, long refundAmt, string refundCause, DateTime originalTradeDate)
        {
            // originalTradeDate is sent as that day at midnight, while requestDate is the current
            // local time; operator is fixed at "01" here.
            string api = "o2o/aggregatePay/services/offlineRefund";
            string url = _baseUrl + api;

            var parameters = new Dictionary<string, string>
            {
                { "merchantNo", _merchantNo },
                { "institutionCode", _institutionCode },
                { "outTradeNo", outTradeNo },
                { "version", "1.6.0" },
                { "outRequestNo", outRequestNo },
                { "refundAmt", refundAmt.ToString() },
                { "requestDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { "originalTradeDate", originalTradeDate.ToString("yyyy-MM-dd 00:00:00") },
                { "refundCause", refundCause },
                { "operator", "01" },
                { "signType", _signType },
                { "signMerchantNo", _signMerchantNo }
            };

            var resStr = SendRequest(url, parameters, "退款");
            return JsonConvert.DeserializeObject<RefundResponse>(resStr);
        }

        /// <summary>
        /// 退款订单查询
        /// </summary>
        public RefundQueryResponse RefundQuery(string outTradeNo, DateTime originTradeDate)
        {
            // refundDate is always today at midnight. A refund made on an earlier day is therefore
            // queried with today's date, while the original trade day comes from the argument.
            string api = "aggregate/aggregatepay/refundQuery";
            string url = _baseUrl + api;

            var parameters = new Dictionary<string, string>
            {
                { "merchantNo", _merchantNo },
                { "institutionCode", _institutionCode },
                { "outTradeNo", outTradeNo },
                { "refundDate", DateTime.Now.ToString("yyyy-MM-dd 00:00:00") },
                { "originTradeDate", originTradeDate.ToString("yyyy-MM-dd 00:00:00") },
                { "signType", _signType },
                { "signMerchantNo", _signMerchantNo }
            };

            var resStr = SendRequest(url, parameters, "退款查询");
            return JsonConvert.DeserializeObject<RefundQueryResponse>(resStr);
        }

        /// <summary>
        /// 订单撤销
        /// </summary>
        public string Cancel(string outTradeNo, string requestOrderNo, string cancelReason = "用户取消")
        {
            // Unlike the other calls, this returns the raw response text without deserializing it;
            // requestOrderNo is whatever string the caller builds.
            string api = "o2o/aggregatePay/app/offlineCancel";
            string url = _baseUrl + api;

            var parameters = new Dictionary<string, string>
            {
                { "institutionCode", _institutionCode },
                { "merchantNo", _merchantNo },
                { "outTradeNo", outTradeNo },
                { "requestOrderNo", requestOrderNo },
                { "requestDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { "operator", "01" },
                { "cancelReason", cancelReason },
                { "signType", _signType },
                { "signMerchantNo", _signMerchantNo }
            };

            return SendRequest(url, parameters, "撤销");
        }
    }
}
