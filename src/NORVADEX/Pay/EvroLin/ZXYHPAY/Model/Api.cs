/*
 * Sends payment, order query, refund and refund query requests to a bank gateway as flat XML and
 * maps the XML reply into a QueryResponse. Each public method builds a name/value map from its
 * request object and hands it to Call. Call drops empty values, adds the fixed protocol fields,
 * signs the sorted parameter string, posts it and parses the answer. Sign reads the PEM key file
 * and Verify reads the certificate on every call, so the instance holds only its constructor
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace NORVADEX.Pay.EvroLin.ZXYHPAY.Model
{
    /// <summary>
    /// 中信银行聚合支付网关客户端。
    /// 报文为 &lt;xml&gt; 键值（CDATA），sign_type=RSA_1_256：非空参数（除 sign）按名排序 key=value&amp;… 用商户私钥 SHA256withRSA 签名（Base64）；
    /// 应答用中信公钥证书验签。私钥文件为PEM，证书为PEM/DER，相对路径按站点根目录。
    /// </summary>
    public class Api
    {
        private readonly string _merchantNo, _baseUrl, _privateKeyPath, _publicCertPath, _citicPublicCert, _citicCertNo, _coSignCertNo, _coEncryptCertNo;

        public Api(string merchantNo, string baseUrl, string privateKeyPath, string publicCertPath, string citicPublicCert, string citicCertNo, string coSignCertNo, string coEncryptCertNo)
        {
            _merchantNo = merchantNo;
            _baseUrl = baseUrl;
            _privateKeyPath = privateKeyPath;
            _publicCertPath = publicCertPath;
            _citicPublicCert = citicPublicCert;
            _citicCertNo = citicCertNo;
            _coSignCertNo = coSignCertNo;
            _coEncryptCertNo = coEncryptCertNo;
        }

        /// <summary>
        /// 刷卡支付
        /// </summary>
        public QueryResponse TradeMicro(PaymentRequest request)
        {
            // TotalFee is sent as its integer string, so 1250 becomes "1250". String fields left
            // null or empty are dropped later in Call.
            return Call("unified.trade.micropay", new Dictionary<string, string>
            {
                { "out_trade_no", request.OutTradeNo },
                { "body", request.Body },
                { "total_fee", request.TotalFee.ToString() },
                { "mch_create_ip", request.MchCreateIp },
                { "auth_code", request.AuthCode },
                { "device_info", request.DeviceInfo },
                { "device_location", request.DeviceLocation },
                { "terminal_id", request.terminal_id }
            });
        }

        /// <summary>
        /// 订单查询
        /// </summary>
        public QueryResponse TradeQuery(QueryRequest request)
        {
            return Call("unified.trade.query", new Dictionary<string, string>
            {
                { "out_trade_no", request.OutTradeNo },
                { "transaction_id", request.TransactionId }
            });
        }

        /// <summary>
        /// 退款
        /// </summary>
        public QueryResponse TradeRefund(RefundRequest request)
        {
            return Call("unified.trade.refund", new Dictionary<string, string>
            {
                { "out_trade_no", request.OutTradeNo },
                { "transaction_id", request.TransactionId },
                { "out_refund_no", request.OutRefundNo },
                { "total_fee", request.TotalFee.ToString() },
                { "refund_fee", request.RefundFee.ToString() },
                { "op_user_id", request.OpUserId }
            });
        }

        /// <summary>
        /// 退款查询
        /// </summary>
        public QueryResponse TradeRefundQuery(RefundQueryRequest request)
        {
            return Call("unified.trade.refundquery", new Dictionary<string, string>
            {
                { "out_trade_no", request.OutTradeNo },
                { "transaction_id", request.TransactionId },
                { "out_refund_no", request.OutRefundNo }
            });
        }

        /// <summary>
        /// Returns Status "1" with a fixed message when a success reply carries a sign that fails
        /// verification. Otherwise it copies the reply fields, and any field the reply omits stays
        /// null.
        /// </summary>
        private QueryResponse Call(string service, Dictionary<string, string> parms)
        {
            // Ordinal sorted keys, together with the assignments that follow, mean the protocol
            // fields below always overwrite a same-named entry in parms.
            var data = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var p in parms.Where(p => !string.IsNullOrEmpty(p.Value)))
            {
                data[p.Key] = p.Value;
            }
            data["service"] = service;
            data["version"] = "2.0";
            data["charset"] = "UTF-8";
            data["sign_type"] = "RSA_1_256";
            data["mch_id"] = _merchantNo;
            // A fresh GUID in "N" format gives each request a distinct 32-character hex nonce.
            data["nonce_str"] = Guid.NewGuid().ToString("N");
            // The three certificate number fields are sent only when configured, so an empty
            // setting leaves them out of both the XML and the signed string.
            if (!string.IsNullOrEmpty(_coSignCertNo)) data["sign_cert_no"] = _coSignCertNo;
            if (!string.IsNullOrEmpty(_coEncryptCertNo)) data["encrypt_cert_no"] = _coEncryptCertNo;
            if (!string.IsNullOrEmpty(_citicCertNo)) data["platform_cert_no"] = _citicCertNo;
            // The signature must be computed after every other field is set. LinkString skips the
            // sign key, so the signature covers all other non-empty fields.
            data["sign"] = Sign(LinkString(data));

            // Every value is wrapped in CDATA, so characters such as & or < in body need no
            // escaping.
            var xml = new XElement("xml", data.Select(p => new XElement(p.Key, new XCData(p.Value))));
            NoPay.Submit.Log("ZXYHPAY", service + "请求：" + xml.ToString(SaveOptions.DisableFormatting));
            // Network and HTTP errors thrown by Post are not caught here and reach the caller of
            // the public method.
            string result = Post(_baseUrl, xml.ToString(SaveOptions.DisableFormatting));
            NoPay.Submit.Log("ZXYHPAY", service + "响应：" + result);

            // Only top-level child elements are read. ToDictionary throws if the reply repeats an
            // element name, and XElement.Parse throws if the reply is not XML.
            var res = XElement.Parse(result).Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
            Func<string, string> get = k => res.ContainsKey(k) ? res[k] : null;
            // Verification runs only when status is "0" and a sign element exists. The reply
            // string is rebuilt with the same LinkString rules, so the order of elements in the
            // reply does not matter.
            if (get("status") == "0" && res.ContainsKey("sign") && !Verify(LinkString(res), res["sign"]))
            {
                return new QueryResponse { Status = "1", Message = "应答验签失败" };
            }
            var response = new QueryResponse
            {
                Status = get("status"),
                Message = get("message"),
                ResultCode = get("result_code"),
                ErrCode = get("err_code"),
                ErrMsg = get("err_msg"),
                NeedQuery = get("need_query"),
                TradeState = get("trade_state"),
                TradeType = get("trade_type"),
                TransactionId = get("transaction_id"),
                TotalFee = get("total_fee")
            };
            // Refund details arrive as indexed fields, so refund_count "2" reads out_refund_no_0
            // and out_refund_no_1. A missing or non-numeric count leaves count at 0 and the Refund
            // list empty.
            int count;
            int.TryParse(get("refund_count"), out count);
            for (int i = 0; i < count; i++)
            {
                response.Refund.Add(new RefundInfo
                {
                    outRefundNo = get("out_refund_no_" + i),
                    refundId = get("refund_id_" + i),
                    refundFee = get("refund_fee_" + i),
                    refundStatus = get("refund_status_" + i)
                });
            }
            return response;
        }

        /// <summary>
        /// Builds the string that is signed or verified: non-empty pairs except sign, ordered by
        /// name with ordinal comparison and joined with &amp;. For example, {b:2, a:1, c:""} gives
        /// "a=1&amp;b=2".
        /// </summary>
        private static string LinkString(IDictionary<string, string> data)
        {
            return string.Join("&", data.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value))
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }

        /// <summary>
        /// Rooted paths pass through unchanged; relative ones are resolved from the application
        /// base directory.
        /// </summary>
        private static string FullPath(string path)
        {
            return Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        private string Sign(string content)
        {
            object pem;
            using (var reader = new StreamReader(FullPath(_privateKeyPath)))
            {
                pem = new PemReader(reader).ReadObject();
            }
            // When the PEM yields a key pair, its private half is used. Otherwise the object is
            // cast directly, which throws InvalidCastException if it is not a key parameter.
            AsymmetricKeyParameter key = pem is AsymmetricCipherKeyPair ? ((AsymmetricCipherKeyPair)pem).Private : (AsymmetricKeyParameter)pem;
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, key);
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        private bool Verify(string content, string sign)
        {
            // The bank certificate setting takes precedence; the other public certificate path is
            // used only when that setting is empty.
            string certFile = string.IsNullOrEmpty(_citicPublicCert) ? _publicCertPath : _citicPublicCert;
            X509Certificate cert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(FullPath(certFile)));
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(false, cert.GetPublicKey());
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            // FromBase64String throws on a malformed sign value instead of returning false.
            return signer.VerifySignature(Convert.FromBase64String(sign));
        }

        private static string Post(string url, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The timeout is read in seconds from the TimeOut app setting. It stays 20 when the
            // setting is missing or not an integer, and "30" gives 30000 ms.
            int timeout = 20;
            try
            {
                timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            request.Timeout = timeout * 1000;
            request.Method = "POST";
            request.ContentType = "text/xml;charset=UTF-8";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            // ContentLength is the UTF-8 byte count, not the character count, so Chinese text in
            // body counts three bytes per character.
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            // The reply body is decoded as UTF-8 whatever charset the server declares.
            using (StreamReader reader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
