/*
 * Sends signed JSON requests for payment, query and refund to the URL in the shared configuration,
 * and checks the signature on each reply. Each public method builds the same sorted parameter set
 * and signs its "&"-joined key=value text with the private key through Tools.SignatureFormatter.
 * It then adds that signature as "sign" and posts every entry as JSON through Tools.PostMoths. The
 * reply's response_biz_content is verified against its sign with the public key. A failed check
 * returns an XML failure document from Tools.BuildResult, and a passing check returns an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVADEX.Pay.EvroLin.IcbcPay
{
    /// <summary>
    /// 工商银行接口主程序
    /// </summary>
    public class Main
    {
        /// <summary>
        /// Static, so one configuration is shared by every Main instance and is filled by whichever
        /// constructor runs first.
        /// </summary>
        static Entities.Config config { get; set; }

        /// <summary>
        /// 初始化接口
        /// </summary>

        public Main()
        {
            // The null-coalescing keeps an existing configuration, so Tools.InitConfig runs only
            // while the static property is still null.
            config = config ?? Tools.InitConfig();
        }

        public string Pay(string OrderId, string AuthCode, int Money)
        {
            // A sorted dictionary fixes the order of the signed text: app_id, biz_content,
            // charset, format, msg_id, sign_type, timestamp, since each key starts with a
            // different letter.
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            dic.Add("app_id", config.App_Id);
            // Removing the hyphens from a new GUID gives a fresh 32-character hex message id for
            // each request.
            dic.Add("msg_id", Guid.NewGuid().ToString().Replace("-", ""));
            dic.Add("format", "json");
            dic.Add("charset", "UTF-8");
            dic.Add("sign_type", "RSAWithSha256");
            dic.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // Anonymous-type member names become the JSON keys (AuthCode, Mer_Id, OrderId, Money).
            // Money is sent as a string, and service and service_term carry the local eight-digit
            // date and six-digit time.
            dic.Add("biz_content", Newtonsoft.Json.JsonConvert.SerializeObject(new { AuthCode, config.Mer_Id, OrderId, Money = Money.ToString(), service = DateTime.Now.ToString("yyyyMMdd"), service_term = DateTime.Now.ToString("HHmmss") }));

            #region 签名
            // Entries with null or empty values are left out before joining, and values are not
            // escaped, giving text like "app_id=...&biz_content={...}&charset=UTF-8". The sign
            // entry does not exist yet, so it is outside the signed text.
            var Sign = Tools.SignatureFormatter(string.Join("&", dic.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value)), config.PrivateKey);
            // The signature is added only after signing, so it never covers itself.
            dic.Add("sign", Sign);
            string resStr = Tools.PostMoths(config.Url, Newtonsoft.Json.JsonConvert.SerializeObject(dic));
            //输出结果集
            Newtonsoft.Json.Linq.JObject info = Newtonsoft.Json.Linq.JObject.Parse(resStr);
            // A reply without response_biz_content or sign, or a body that is not JSON, makes
            // these lines throw, and nothing here catches the exception.
            Newtonsoft.Json.Linq.JObject biztext = Newtonsoft.Json.Linq.JObject.Parse(info["response_biz_content"].ToString());
            // Verification runs over the raw response_biz_content string exactly as received, not
            // over a re-serialized form.
            var flag = Tools.CheckSign(info["response_biz_content"].ToString(), config.PublicKey, info["sign"].ToString());//验签
            if (!flag)
            {
                return Tools.BuildResult(new Entities.ResultInfo { order_id = OrderId, pay_nd = "", company = "工商银行", return_code = "FAIL", return_msg = "验签未通过" });
            }
            else
            {
                // A verified reply yields an empty string, and the reply's content is not passed
                // back.
                return string.Empty;
            }
            #endregion
        }
        /// <summary>
        /// Follows the same build, sign, post and verify sequence as Pay, with only the business
        /// fields changed.
        /// </summary>
        public string Serch(string OrderId, string PayNd)
        {
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            dic.Add("app_id", config.App_Id);
            dic.Add("msg_id", Guid.NewGuid().ToString().Replace("-", ""));
            dic.Add("format", "json");
            dic.Add("charset", "UTF-8");
            dic.Add("sign_type", "RSAWithSha256");
            dic.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // The query body carries only the merchant id, order id and PayNd.
            dic.Add("biz_content", Newtonsoft.Json.JsonConvert.SerializeObject(new { config.Mer_Id, OrderId, PayNd }));

            #region 签名
            var Sign = Tools.SignatureFormatter(string.Join("&", dic.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value).ToArray()), config.PrivateKey);
            dic.Add("sign", Sign);
            string resStr = Tools.PostMoths(config.Url, Newtonsoft.Json.JsonConvert.SerializeObject(dic));
            //输出结果集
            Newtonsoft.Json.Linq.JObject info = Newtonsoft.Json.Linq.JObject.Parse(resStr);
            Newtonsoft.Json.Linq.JObject biztext = Newtonsoft.Json.Linq.JObject.Parse(info["response_biz_content"].ToString());
            var flag = Tools.CheckSign(info["response_biz_content"].ToString(), config.PublicKey, info["sign"].ToString());//验签
            if (!flag)
            {
                return Tools.BuildResult(new Entities.ResultInfo { order_id = OrderId, pay_nd = "", company = "工商银行", return_code = "FAIL", return_msg = "验签未通过" });
            }
            else
            {
                return string.Empty;
            }
            #endregion
        }
        /// <summary>
        /// Follows the same sequence as Pay, with a body that identifies the refund and the
        /// operator.
        /// </summary>
        public string Refund(string RefundId, string OrderId, string PayNd, int Money, string Operater)
        {
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            dic.Add("app_id", config.App_Id);
            dic.Add("msg_id", Guid.NewGuid().ToString().Replace("-", ""));
            dic.Add("format", "json");
            dic.Add("charset", "UTF-8");
            dic.Add("sign_type", "RSAWithSha256");
            dic.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // The refund amount is sent as a string, like the payment amount.
            dic.Add("biz_content", Newtonsoft.Json.JsonConvert.SerializeObject(new { config.Mer_Id, RefundId, OrderId, PayNd, Money = Money.ToString(), Operater }));

            #region 签名
            var Sign = Tools.SignatureFormatter(string.Join("&", dic.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value).ToArray()), config.PrivateKey);
            dic.Add("sign", Sign);
            string resStr = Tools.PostMoths(config.Url, Newtonsoft.Json.JsonConvert.SerializeObject(dic));
            //输出结果集
            Newtonsoft.Json.Linq.JObject info = Newtonsoft.Json.Linq.JObject.Parse(resStr);
            Newtonsoft.Json.Linq.JObject biztext = Newtonsoft.Json.Linq.JObject.Parse(info["response_biz_content"].ToString());
            var flag = Tools.CheckSign(info["response_biz_content"].ToString(), config.PublicKey, info["sign"].ToString());//验签
            if (!flag)
            {
                return Tools.BuildResult(new Entities.ResultInfo { order_id = OrderId, pay_nd = "", company = "工商银行", return_code = "FAIL", return_msg = "验签未通过" });
            }
            else
            {
                return string.Empty;
            }
            #endregion
        }
    }
}
