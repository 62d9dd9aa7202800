/*
 * Sends payment, query, refund and one further request through ScrcuSdk, and writes each request
 * and response to the log. Every method builds the SDK from six credentials and points it at the
 * domain from the ScrcuDomainName setting. It then fills a HashMap, adds a devFpId parameter and
 * calls a path with VERSION. Quotes are stripped from the response header and body, and each is
 * parsed as a JSON object. HandlePay chains the sequence: after the payment it passes the same
 * credentials, order id and merchant number to HandleQueryOpenid and then HandleRefund. Nothing is
 * returned, so the outcome shows only in the log.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography;
using java.security;
using com.scrcu.opensdk;
using java.util;
using NORVADEX.Pay.EvroLin.NoPay;

namespace PayBLL.NXPay
{
    public class SubmitTest
    {
        private string isacronym;   //简称：这里为001
        private string apiurl;      //测试
        private string appId;  //应用ID
        private string appSecret;//应用秘钥
        private string mchtNo;   //商户号
        private string pubk ;               //公钥：这里为广州银联SDK公钥：MD5withRSA算法    
        private string signPubk;      //签名公钥
        private string appEPrikey; //应用的加密私钥
        private string appSPrikey; //应用的签名私钥
        private string openEPubKey;//开放平台加密公钥
        private string openSPubkey; //开放平台签名公钥


        /// <summary>
        /// Paths passed to sdk.call for payment, query and refund respectively.
        /// </summary>
        private string create_url = "/open-gate/qrcodepay/OPC321560202000100000000";
        private string query_url = "/open-gate/qrcodepay/OPC321560202000100000300";
        private string refund_url = "/open-gate/qrcodepay/OPC321560202000100000200";

        /// <summary>
        /// Version string sent with every sdk.call in this class.
        /// </summary>
        private string VERSION = "1.0.0";
        public SubmitTest()
        {

        }

        /// <summary>
        /// 线上环境配置是否正确
        /// </summary>
        public void HandleOnlinepay()
        {
            // The key strings are repeated in each method, so a change of credentials has to be
            // made in every copy. The domain comes from the ScrcuDomainName setting.
            string domainname = System.Configuration.ConfigurationManager.AppSettings["ScrcuDomainName"] ?? "https://open-test.scrcu.com.cn:9051";//域名
            string appId = "YOUR_APP_ID";//应用ID
            string appSecret = "YOUR_APP_SECRET"; //应用Secret
            string mchntId = "YOUR_MERCHANT_NO";//商户号
            string appEPriKey = "YOUR_APP_ENCRYPT_PRIVATE_KEY"; //应用加密私钥
            string appSPriKey = "YOUR_APP_SIGN_PRIVATE_KEY";//应用签名私钥
            string openEPubKey = "3A743B476533D137EAA130F266501CAAE6D0870B1CAF0934D1CA5566F90B763F5B11C4A57B402C102C956ADF0DFDA3BD91F2843C648EAF159A9B08C0C8ACF541";//开放平台加密公钥
            string openSPubkey = "7EAFB55A843DCBB33E07E4E59D3AF14216768CC0C8055985633AC753E29F9A5C07586CDBC9806CD31F66B17B12B07193B3C471C3A707C07E793D42B676AF80B1";//开放平台签名公钥

            
            // The keys go in the order open encryption key, app encryption key, open signing key,
            // app signing key, which is not the order the locals are declared in.
            ScrcuSdk sdk = ScrcuSdk.getInstance(appId, appSecret, openEPubKey, appEPriKey, openSPubkey, appSPriKey);
            sdk.setDomainName(domainname);

            HashMap reqParams = new HashMap();
            // The serial and settle date are fixed literals, while reqTime is a 14-digit local
            // timestamp in yyyyMMddHHmmss.
            reqParams.put("reqSsn", "POSTEST202203171106");    //商户请求唯一流水号 默认订单号
            reqParams.put("mchtNo", mchntId);                       //商户号
            reqParams.put("settleDate", "20200820");                //账单日期
            reqParams.put("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));                 //订单时间
            //客户端业务参数
            ScrcuRequest req = new ScrcuRequest(reqParams);
            // The log is written before devFpId is added through setRequestParam, so it shows only
            // the entries put into reqParams.
            Submit.Log("NXPay", "请求报文：" + JsonConvert.SerializeObject(reqParams));
            req.setRequestParam(req, "devFpId", "12345678900987654321123456789009");
            ScrcuResponse response = sdk.call("/open-gate/qrcodepay/OPC321560202000100000400", req, VERSION);
            // Leading and trailing quote characters are stripped so JObject.Parse gets the bare
            // JSON; Parse throws if what remains is not a JSON object.
            string bodystr = trimFirstAndLastChar(response.getBodyString(), "\"");
            string headerstr = trimFirstAndLastChar(response.getHeaderString(), "\"");
            Submit.Log("NXPay", "响应报文：" + "header:" + headerstr + ",body:" + bodystr);
            JObject jsonheader = JObject.Parse(headerstr);
            JObject jsonhbody = JObject.Parse(bodystr);

        }

        /// <summary>
        /// 线上支付
        /// </summary>
        /// <param name="token">动态支付信息码</param>
        /// <param name="orderid">商户唯一订单流水</param>
        public void HandlePay(string token,string orderid)
        {
            string domainname = System.Configuration.ConfigurationManager.AppSettings["ScrcuDomainName"] ?? "https://open-test.scrcu.com.cn:9051";//域名
            string appId = "YOUR_APP_ID";//应用ID
            string appSecret = "YOUR_APP_SECRET"; //应用Secret
            // A missing setting yields null and falls back to the literal; a setting that is
            // present but empty is used as it is.
            string appEPrikey = System.Configuration.ConfigurationManager.AppSettings["ScrcuAppEPriKey"] ?? "YOUR_APP_ENCRYPT_PRIVATE_KEY"; //应用加密私钥
            string appSPrikey = System.Configuration.ConfigurationManager.AppSettings["ScrcuAppSPriKey"] ?? "YOUR_APP_SIGN_PRIVATE_KEY";//应用签名私钥
            string openEPubKey = System.Configuration.ConfigurationManager.AppSettings["ScrcuOpenEPubKey"] ?? "3A743B476533D137EAA130F266501CAAE6D0870B1CAF0934D1CA5566F90B763F5B11C4A57B402C102C956ADF0DFDA3BD91F2843C648EAF159A9B08C0C8ACF541";//开放平台加密公钥
            string openSPubkey = System.Configuration.ConfigurationManager.AppSettings["ScrcuOpenSPubKey"] ?? "7EAFB55A843DCBB33E07E4E59D3AF14216768CC0C8055985633AC753E29F9A5C07586CDBC9806CD31F66B17B12B07193B3C471C3A707C07E793D42B676AF80B1";//开放平台签名公钥
            // This value is sent as mchtNo and is passed on as the merchant number to the query
            // and refund calls.
            string terminalOrderNo = "YOUR_TERMINAL_MERCHANT_NO";
            
            ScrcuSdk sdk = ScrcuSdk.getInstance(appId, appSecret, openEPubKey, appEPrikey, openSPubkey, appSPrikey);
            sdk.setDomainName(domainname);
            HashMap reqParams = new HashMap();

            // orderid becomes the payment's reqSsn. Query and refund refer back to it as
            // origReqSsn, so the same id must reach all three calls.
            reqParams.put("reqSsn",orderid);//商户请求唯一流水号(商户支付订单流水)
            reqParams.put("mchtNo", terminalOrderNo);                                 //商户号
            reqParams.put("token", token);                       //终端设备操作流水(客户买单支付标识)   --二维码条码
            reqParams.put("mchtTermId", "00000000");             //终端号
            reqParams.put("validTime", "600");                   //有效时间
            // HandleRefund sends the same 0.01, so changing one amount without the other makes the
            // refund differ from the payment.
            reqParams.put("orderAmt", "0.01");                    //订单金额
            reqParams.put("orderDesc", "测试");
            reqParams.put("notifyUrl", "http://testpay.test.cn/mvc/test.do");
            reqParams.put("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));//订单时间
            ScrcuRequest req = new ScrcuRequest(reqParams);
            Submit.Log("NXPay", " 支付请求报文："+JsonConvert.SerializeObject(reqParams));
            req.setRequestParam(req, "devFpId", "12345678900987654321123456789009");
            ScrcuResponse response = sdk.call(create_url, req, VERSION);
            string bodystr= trimFirstAndLastChar(response.getBodyString(),"\"");
            string headerstr = trimFirstAndLastChar(response.getHeaderString(), "\"");
            Submit.Log("NXPay", "支付响应报文："+ "header:"+headerstr+",body:"+bodystr);
            JObject jsonheader = JObject.Parse(headerstr);
            JObject jsonhbody = JObject.Parse(bodystr);


            //查询
            HandleQueryOpenid(appId, appSecret, appEPrikey, appSPrikey, openEPubKey, openSPubkey, orderid, terminalOrderNo);
             //退款
            HandleRefund(appId, appSecret, appEPrikey, appSPrikey, openEPubKey, openSPubkey, orderid, terminalOrderNo);

        }
        /// <summary>
        /// Asks for the status of the order orderid under merchant mchtNo, using credentials handed
        /// in by the caller; only the domain is read from configuration.
        /// </summary>
        public void HandleQueryOpenid(string appId, string appSecret,string appEPrikey,string appSPrikey,
        string openEPubKey,string openSPubkey,string orderid,string mchtNo)
        {
            string domainname = System.Configuration.ConfigurationManager.AppSettings["ScrcuDomainName"] ?? "https://open-test.scrcu.com.cn:9051";//域名
           
            ScrcuSdk sdk = ScrcuSdk.getInstance(appId, appSecret, openEPubKey, appEPrikey, openSPubkey, appSPrikey);
            sdk.setDomainName(domainname);

            HashMap reqParams = new HashMap();
            // The query gets its own serial: orderid plus two digits, each from Next(1, 9) and so
            // between 1 and 8, e.g. order A100 gives A10037.
            reqParams.put("reqSsn", orderid + new System.Random().Next(1, 9).ToString() + new System.Random().Next(1, 9).ToString());//商户请求唯一流水号 默认订单号
            reqParams.put("mchtNo", mchtNo);                       //商户号
            reqParams.put("origReqSsn", orderid);                //原请求订单流水号
            // origReqTime is the current date, so the query names the original order as placed on
            // the day the query runs.
            reqParams.put("origReqTime", DateTime.Now.ToString("yyyyMMdd"));                 //订单时间
            reqParams.put("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));                 //订单时间
            //客户端业务参数
            ScrcuRequest req = new ScrcuRequest(reqParams);
            Submit.Log("NXPay", "查询请求报文：" + JsonConvert.SerializeObject(reqParams));
            req.setRequestParam(req, "devFpId", "12345678900987654321123456789009");
            ScrcuResponse response = sdk.call(query_url, req, VERSION);
            string bodystr = trimFirstAndLastChar(response.getBodyString(), "\"");
            string headerstr = trimFirstAndLastChar(response.getHeaderString(), "\"");
            Submit.Log("NXPay", "查询响应报文：" + "header:" + headerstr + ",body:" + bodystr);
            JObject jsonheader = JObject.Parse(headerstr);
            JObject jsonhbody = JObject.Parse(bodystr);

        }

        /// <summary>
        /// Requests a refund of orderid, built like the query but carrying an amount and a
        /// description.
        /// </summary>
        public void HandleRefund(string appId, string appSecret, string appEPrikey, string appSPrikey,
      string openEPubKey, string openSPubkey, string orderid, string mchtNo)
        {
            string domainname = System.Configuration.ConfigurationManager.AppSettings["ScrcuDomainName"] ?? "https://open-test.scrcu.com.cn:9051";//域名

            ScrcuSdk sdk = ScrcuSdk.getInstance(appId, appSecret, openEPubKey, appEPrikey, openSPubkey, appSPrikey);
            sdk.setDomainName(domainname);

            HashMap reqParams = new HashMap();
            // The refund serial is orderid with rfd appended, e.g. A100 becomes A100rfd, so a
            // second refund for the same order would reuse that serial.
            reqParams.put("reqSsn", orderid + "rfd");//商户请求唯一流水号 默认订单号
            reqParams.put("mchtNo", mchtNo);                       //商户号
            reqParams.put("origReqSsn", orderid);                //原请求订单流水号
            reqParams.put("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));                 //订单时间
            reqParams.put("orderAmt", "0.01");                 //订单金额
            reqParams.put("orderDesc","退款" );                 //订单描述
            //客户端业务参数
            ScrcuRequest req = new ScrcuRequest(reqParams);
            Submit.Log("NXPay", "退款请求报文：" + JsonConvert.SerializeObject(reqParams));
            req.setRequestParam(req, "devFpId", "12345678900987654321123456789009");
            ScrcuResponse response = sdk.call(refund_url, req, VERSION);
            string bodystr = trimFirstAndLastChar(response.getBodyString(), "\"");
            string headerstr = trimFirstAndLastChar(response.getHeaderString(), "\"");
            Submit.Log("NXPay", "退款响应报文："+ "header:" + headerstr + ",body:" + bodystr);
            JObject jsonheader = JObject.Parse(headerstr);
            JObject jsonhbody = JObject.Parse(bodystr);

        }
        /// <summary>
        /// Repeatedly removes element from both ends of source until neither end holds it. For
        /// example, a quote, abc and a quote give abc, and two quotes on each side take two passes.
        /// The end test only matches when the last occurrence starts at the final character, which
        /// can hold only for a one-character element.
        /// </summary>
        public string trimFirstAndLastChar(string source, string element)
        {
            bool beginIndexExists = true;
            bool endIndexExists = true;
            do
            {
                //find beginIndex & endIndex
                int beginIndex = source.IndexOf(element) == 0 ? 1 : 0;
                // The Length > 0 guard is needed because on an empty string LastIndexOf gives -1,
                // and -1 + 1 would equal the length 0.
                int endIndex = source.Length > 0 && source.LastIndexOf(element) + 1 == source.Length ? source.LastIndexOf(element) : source.Length;
                //trimFirstAndLastChar
                source = source.Substring(beginIndex, Math.Max(endIndex - beginIndex, 0));
                beginIndexExists = (source.IndexOf(element) == 0);
                endIndexExists = source.Length > 0 && (source.LastIndexOf(element) + 1 == source.Length);
            } while (beginIndexExists || endIndexExists);

            // An empty source comes back empty; a null source throws at the first IndexOf.
            return source;
        }
        
    }
    
}
