/*
 * Sends payment, query, cancel and refund requests to the gateway's back-end transaction service.
 * The Main constructor decrypts a configuration XML once into a static Config that every instance
 * shares. Pay, Serch, Cancel and Refund each build a field dictionary from that Config, sign it
 * with the certificate loaded through Tools, post it, verify the reply's signature, and map its
 * respCode into the result XML that Tools.BuildResult produces. Entities holds the result,
 * configuration and certificate shapes passed between these steps. AddPayRecord writes one
 * response dictionary into a callback record table over ODBC.
 */
using Org.BouncyCastle.X509;

using System;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Odbc;
using NORVADEX.Pay.EvroLin.XMEasyPay;
using NORVADEX.Pay.EvroLin.XMEasyPay.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using Org.BouncyCastle.Security;
using System.Web;
using Newtonsoft.Json;

namespace NORVADEX.Pay.EvroLin.UnionPay
{
    /// <summary>
    /// 扫码支付实体
    /// </summary>
    public class Entities
    {
        /// <summary>
        /// Tools.BuildResult writes these fields into the result XML. return_msg becomes the
        /// MESSAGE element, and unset fields come out as empty elements.
        /// </summary>
        public class ResultInfo
        {
            /// <summary>
            /// 支付商家
            /// </summary>
            public string company { get; set; }
            /// <summary>
            /// 付款方式
            /// </summary>
            public string payment { get; set; }
            /// <summary>
            /// 支付结果代码
            /// </summary>
            public string return_code { get; set; }
            /// <summary>
            /// 支付结果提示
            /// </summary>
            public string return_msg { get; set; }
            /// <summary>
            /// 交易凭证
            /// </summary>
            public string pay_nd { get; set; }
            /// <summary>
            /// 订单号（如果是本方，商户为订单号，如果是移动，商户为支付账号）
            /// </summary>
            public string order_id { get; set; }
        }

        /// <summary>
        /// 银联配置文件实体
        /// </summary>
        public class Config
        {
            /// <summary>
            /// Each property is read from the same-named element of the decrypted configuration
            /// file, trimmed. The Main constructor rejects the file if any of them is missing or
            /// blank.
            /// </summary>
            public string Version { get; set; }
            public string backUrl { get; set; }
            public string merId { get; set; }
            public string signMethod { get; set; }
            public string cerPath { get; set; }
            public string cerPassCode { get; set; }
            public string url { get; set; }
            /// <summary>
            /// 终端号
            /// </summary>
            public string termId { get; set; }
        }

        /// <summary>
        /// Returned by Tools.initSignCert. certId is the certificate's serial number in decimal,
        /// and it is also the key under which Tools caches the private key that Tools.Sign uses.
        /// </summary>
        public class Cert
        {
            public X509Certificate cert;  // 证书
            public string certId;         // 证书Id
        }

        public Entities()
        {}
    }
    public class Main
    {
        /// <summary>
        /// 银联配置文件
        /// </summary>
        private static Entities.Config config { get; set; }

        public Main(string filename)
        {
            // config is static, so only the first successful construction reads a file. Later
            // instances reuse that configuration, even when they are given a different filename.
            if (config == null)
            {
                XElement xmlInfo = null;
                try
                {
                    // The file is decrypted with this machine's MAC address passed to the
                    // decryption routine.
                    xmlInfo = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                // All eight elements must exist and be non-blank after trimming. Otherwise the
                // constructor throws and config stays null, so the next construction reads the
                // file again.
                if (xmlInfo.Element("backUrl") == null || string.IsNullOrEmpty(xmlInfo.Element("backUrl").Value.Trim()) ||
                    xmlInfo.Element("cerPassCode") == null || string.IsNullOrEmpty(xmlInfo.Element("cerPassCode").Value.Trim()) ||
                    xmlInfo.Element("cerPath") == null || string.IsNullOrEmpty(xmlInfo.Element("cerPath").Value.Trim()) ||
                    xmlInfo.Element("merId") == null || string.IsNullOrEmpty(xmlInfo.Element("merId").Value.Trim()) ||
                    xmlInfo.Element("signMethod") == null || string.IsNullOrEmpty(xmlInfo.Element("signMethod").Value.Trim()) ||
                    xmlInfo.Element("Version") == null || string.IsNullOrEmpty(xmlInfo.Element("Version").Value.Trim()) ||
                    xmlInfo.Element("url") == null || string.IsNullOrEmpty(xmlInfo.Element("url").Value.Trim()) ||
                    xmlInfo.Element("termId") == null || string.IsNullOrEmpty(xmlInfo.Element("termId").Value.Trim()))
                {
                    throw new Exception("当前配置文件参数不齐全！");
                }
                else
                {
                    config = new Entities.Config();
                    config.backUrl = xmlInfo.Element("backUrl").Value.Trim();
                    config.cerPassCode = xmlInfo.Element("cerPassCode").Value.Trim();
                    config.cerPath = xmlInfo.Element("cerPath").Value.Trim();
                    config.merId = xmlInfo.Element("merId").Value.Trim();
                    config.signMethod = xmlInfo.Element("signMethod").Value.Trim();
                    config.Version = xmlInfo.Element("Version").Value.Trim();
                    config.url = xmlInfo.Element("url").Value.Trim();
                    config.termId = xmlInfo.Element("termId").Value.Trim();
                }
            }
        }

        /// <summary>
        /// 银联主扫交易
        /// </summary>
        /// <param name="authCode">授权码</param>
        /// <param name="orderNo">单号</param>
        /// <param name="money">金额 单位：分</param>
        /// <param name="deviceId">设备号</param>
        /// <returns></returns>
        public string Pay(string authCode, string orderNo, long money, string deviceId, string organ)
        {
            // Fixed codes for this transaction (txnType 01, txnSubType 06), plus merchant,
            // callback and terminal values from config. The same Config fields feed every request
            // in this class.
            var request = new Dictionary<string, string>();
            request.Add("version", config.Version); //版本号
            request.Add("encoding", "UTF-8"); //编码方式
            request.Add("signMethod", config.signMethod); //签名方法
            request.Add("txnType", "01"); //交易类型
            request.Add("txnSubType", "06"); // 交易子类
            request.Add("bizType", "000000"); //业务类型
            request.Add("channelType", "07"); // 渠道类型
            request.Add("backUrl", config.backUrl); //回调地址
            request.Add("accessType", "0"); // 接入类型
            request.Add("accType", "01");
            request.Add("currencyCode", "156");
            request.Add("merId", config.merId); // 商户代码
            request.Add("orderId", orderNo); // 商户订单号
            // Local clock time as 14 digits; Cancel and Refund set it the same way.
            request.Add("txnTime", DateTime.Now.ToString("yyyyMMddHHmmss")); // 交易时间
            // money is in fen and is sent as its plain decimal string, so 1250 goes out as
            // txnAmt=1250.
            request.Add("txnAmt", money.ToString()); // 交易金额
            request.Add("qrNo", authCode); // 二维码授权码
            request.Add("termId", config.termId);//终端号
            /**
             * 签名，主要用于验签
             */

            try
            {
                // initSignCert reads the pfx on every call and caches its private key under
                // certId. certId is added before Sign so the signature covers it. signature is
                // added last, because CreateLinkString leaves out only that key.
                Entities.Cert certificate = Tools.initSignCert(config.cerPath, config.cerPassCode);
                request.Add("certId", certificate.certId);
                string signature = Tools.Sign(request, certificate);
                request.Add("signature", signature); //设置签名

                // Logs the full signed request, signature included, under the UnionPayP log name.
                Submit.Log("UnionPayP", "request--" + JsonConvert.SerializeObject(request));

                //发送请求
                Dictionary<string, string> resData = Tools.Post(request, config.url + "/backTransReq.do", Encoding.UTF8);

                Submit.Log("UnionPayP", "response--" + JsonConvert.SerializeObject(resData));

                // Only replies that carry signMethod and signature are verified. Any other reply
                // goes to the else branch as FAIL with its respMsg.
                if (resData.ContainsKey("signMethod") && resData.ContainsKey("signature"))
                {
                    //解析响应数据，验证签名
                    bool isVaild = Tools.Validate(resData);
                    if (isVaild == false)
                    {
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = "验签错误" });
                    }
                    // respCode 00 means success, and queryId is returned as pay_nd so it can later
                    // be used in Serch, Cancel or Refund.
                    if (resData["respCode"] == "00")
                    {//返回交易成功
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "SUCCESS", return_msg = resData["respMsg"], pay_nd = resData["queryId"] });
                    }
                    else if (resData["respCode"] == "03" || resData["respCode"] == "05" || resData["respCode"] == "42" || resData["respCode"] == "74" || resData["respCode"] == "75")
                    {//USERPAYING -- 用户需要输入密码支付
                        // These five codes are reported as USER_PAYING together with pay_nd, so
                        // the caller can keep querying instead of treating the payment as failed.
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "USER_PAYING", return_msg = resData["respMsg"], pay_nd = resData["queryId"] });
                    }
                    else
                    {
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = resData["respMsg"] });
                    }
                }
                else
                {
                    return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = resData["respMsg"] });
                }
            }
            catch (Exception ex)
            {
                // Exceptions from certificate loading, signing or the HTTP post end up here. So
                // does a reply key the code reads but the reply lacks, since the dictionary
                // indexer throws. All of them come back as EXCEPTION with the exception message,
                // so Pay returns a result string rather than throwing.
                return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "EXCEPTION", return_msg = ex.Message });
            }
        }

        /// <summary>
        /// 主扫订单查询
        /// </summary>
        /// <param name="payNd">交易凭证</param>
        /// <param name="orderId">查询流水号</param>
        /// <returns></returns>
        public string Serch(string payNd, string orderId)
        {
            // The query request has no txnTime, txnAmt or backUrl; the transaction is identified
            // only by queryId.
            var request = new Dictionary<string, string>();

            request["version"] = config.Version;   //版本号 全渠道默认值
            request["encoding"] = "UTF-8";            //字符集编码 可以使用UTF-8或GBK两种方式
            request["signMethod"] = config.signMethod;          //签名方法 目前仅支持01-RSA方式证书加密
            request["txnType"] = "00";                //交易类型 00-默认
            request["txnSubType"] = "02";             //交易子类型
            request["bizType"] = "000000";            //业务类型 B2C网关支付，手机wap支付

            request["accessType"] = "0";              //接入类型，商户接入固定填0，不需修改
            request["channelType"] = "07";            //渠道类型，07-PC，08-手机
            // The orderId argument is what goes out as queryId, so callers pass the pay_nd
            // returned by Pay here.
            request["queryId"] = orderId;
            request["merId"] = config.merId;

            try
            {
                Entities.Cert certificate = Tools.initSignCert(config.cerPath, config.cerPassCode);
                request.Add("certId", certificate.certId);                // 证书ID
                string signature = Tools.Sign(request, certificate);
                request.Add("signature", signature);

                // Logs under UnionPayS, separately from payment traffic.
                Submit.Log("UnionPayS", JsonConvert.SerializeObject(request));

                Dictionary<string, string> resData = Tools.Post(request, config.url + "/queryTrans.do", Encoding.UTF8);

                Submit.Log("UnionPayS", JsonConvert.SerializeObject(resData));

                // Unlike Pay, a reply must also carry version before it is verified. Validate uses
                // version to choose between SHA-1 and SHA-256.
                if (resData.ContainsKey("signMethod") && resData.ContainsKey("signature") && resData.ContainsKey("version"))
                {
                    //解析响应数据，验证签名
                    bool isVaild = Tools.Validate(resData);
                    if (isVaild == false)
                    {
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = "验签错误" });
                    }
                    // Codes other than 00 and the five in-progress codes return FAIL here. After
                    // this check the chain below only separates success from USER_PAYING.
                    if (resData["respCode"] != "00" && !new[] { "03", "05", "42", "74", "75" }.Contains(resData["respCode"]))
                    {
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = resData["respMsg"] });
                    }
                    if (resData["respCode"] == "00")
                    {//返回交易成功
                        // On success pay_nd is taken from the reply's queryId, not from the
                        // request.
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "SUCCESS", return_msg = resData["respMsg"], pay_nd = resData["queryId"] });
                    }
                    else if (resData["respCode"] == "03" || resData["respCode"] == "05" || resData["respCode"] == "42" || resData["respCode"] == "74" || resData["respCode"] == "75")
                    {//USERPAYING -- 用户需要输入密码支付
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "USER_PAYING", return_msg = resData["respMsg"], pay_nd = resData["queryId"] });
                    }
                    else
                    {
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = resData["origRespMsg"] });
                    }
                }
                else
                {
                    return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = resData["respMsg"] });
                }
            }
            catch (Exception ex)
            {
                return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "EXCEPTION", return_msg = ex.Message });
            }
        }

        /// <summary>
        /// 主扫撤单
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="payNd"></param>
        /// <param name="money"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public string Cancel(string orderNo, string payNd, string oldOrderNo, long money, string deviceId)
        {
            // Cancels an earlier payment with txnType 31. origQryId carries the pay_nd that Pay
            // returned, orderId is this cancel request's own number, and txnAmt is the amount in
            // fen.
            var request = new Dictionary<string, string>();
            request["version"] = config.Version;   //版本号 全渠道默认值
            request["encoding"] = "UTF-8";            //字符集编码 可以使用UTF-8或GBK两种方式
            request["signMethod"] = config.signMethod;          //签名方法 目前仅支持01-RSA方式证书加密
            request["txnType"] = "31";                //交易类型 
            request["txnSubType"] = "00";             //交易子类型  默认00
            request["bizType"] = "000000";            //业务类型 B2C网关支付，手机wap支付
            request["channelType"] = "07";            //渠道类型，07-PC，08-手机
            request["backUrl"] = config.backUrl;      //后台通知地址，后台通知参数详见https://open.unionpay.com/ajweb/help/respCode/respCodeList.do?sp;?&apiservId=628&bizType=replenish.do?help/apidoc/wap_apidoc#

            //以下信息非特殊情况不需要改动
            request["accessType"] = "0";              //接入类型，商户接入固定填0，不需修改
            request["orderId"] = orderNo;
            request["merId"] = config.merId;

            request["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            request["txnAmt"] = money.ToString();
            request["origQryId"] = payNd;
            try
            {
                // Same signing order as Pay: certId first, then the signature over every other
                // field.
                Entities.Cert certificate = Tools.initSignCert(config.cerPath, config.cerPassCode);
                request.Add("certId", certificate.certId);
                string signature = Tools.Sign(request, certificate);
                request.Add("signature", signature);

                //发送请求
                Dictionary<string, string> resData = Tools.Post(request, config.url + "/backTransReq.do", Encoding.UTF8);

                // Unlike Pay and Serch, only respCode 00 counts here. Every other code, including
                // the in-progress ones, is reported as FAIL.
                if (resData.ContainsKey("signMethod") && resData.ContainsKey("signature") && resData.ContainsKey("version"))
                {
                    //解析响应数据，验证签名
                    bool isVaild = Tools.Validate(resData);
                    if (isVaild == false)
                    {
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = "验签错误" });
                    }
                    if (resData["respCode"] == "00")
                    {//返回交易成功
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "SUCCESS", return_msg = resData["respMsg"], pay_nd = resData["queryId"] });
                    }
                    else
                    {
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = resData["respMsg"] });
                    }
                }
                else
                {
                    return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = resData["respMsg"] });
                }
            }
            catch (Exception ex)
            {
                return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "EXCEPTION", return_msg = ex.Message });
            }
        }

        /// <summary>
        /// 主扫退款交易
        /// </summary>
        /// <param name="refundNo"></param>
        /// <param name="payNd"></param>
        /// <param name="money"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public string Refund(string refundNo, string payNd, string oldOrderNo, long money, string deviceId)
        {
            // Refunds an earlier payment with txnType 04. refundNo becomes this request's orderId,
            // payNd becomes origQryId, and money is the refund amount in fen, so 300 refunds 3.00.
            var request = new Dictionary<string, string>();

            //退款时间
            string txnTime = DateTime.Now.ToString("yyyyMMddHHmmss");
            //退款金额
            string txnAmt = money.ToString();

            request["version"] = config.Version;   //版本号 全渠道默认值
            request["encoding"] = "UTF-8";            //字符集编码 可以使用UTF-8或GBK两种方式
            request["signMethod"] = config.signMethod;          //签名方法 目前仅支持01-RSA方式证书加密
            request["txnType"] = "04";                //交易类型 
            request["txnSubType"] = "00";             //交易子类型  默认00
            request["bizType"] = "000000";            //业务类型 B2C网关支付，手机wap支付
            request["channelType"] = "07";            //渠道类型，07-PC，08-手机
            request["backUrl"] = config.backUrl;      //后台通知地址，后台通知参数详见https://open.unionpay.com/ajweb/help/respCode/respCodeList.do?sp;?&apiservId=628&bizType=replenish.do?help/apidoc/wap_apidoc#

            //以下信息非特殊情况不需要改动
            request["accessType"] = "0";              //接入类型，商户接入固定填0，不需修改
            request["orderId"] = refundNo;            //商户订单号
            request["merId"] = config.merId;        //商户号
            request["txnTime"] = txnTime;
            request["txnAmt"] = txnAmt;
            request["origQryId"] = payNd;
            try
            {
                // Certificate and signature are handled the same way as in Pay and Cancel.
                Entities.Cert certificate = Tools.initSignCert(config.cerPath, config.cerPassCode);
                request.Add("certId", certificate.certId);
                string signature = Tools.Sign(request, certificate);
                request.Add("signature", signature);

                //发送请求
                Dictionary<string, string> resData = Tools.Post(request, config.url + "/backTransReq.do", Encoding.UTF8);

                // The reply must carry signMethod, signature and version before Validate runs.
                // Then only respCode 00 is SUCCESS, with queryId returned as pay_nd.
                if (resData.ContainsKey("signMethod") && resData.ContainsKey("signature") && resData.ContainsKey("version"))
                {
                    //解析响应数据，验证签名
                    bool isVaild = Tools.Validate(resData);
                    if (isVaild == false)
                    {
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = "验签错误" });
                    }
                    if (resData["respCode"] == "00")
                    {//返回交易成功
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "SUCCESS", return_msg = resData["respMsg"], pay_nd = resData["queryId"] });
                    }
                    else
                    {
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = resData["respMsg"] });
                    }
                }
                else
                {
                    return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "FAIL", return_msg = resData["respMsg"] });
                }
            }
            catch (Exception ex)
            {
                // As in Pay, any exception becomes an EXCEPTION result instead of propagating to
                // the caller.
                return Tools.BuildResult(new Entities.ResultInfo() { company = "银联", return_code = "EXCEPTION", return_msg = ex.Message });
            }
        }

        /// <summary>
        /// Stores one row per gateway response. orderId, queryId, respCode and respMsg must be
        /// present in resData, or the indexer throws before anything is written. reqid is stored
        /// empty, the amount as 0, and the time by the database's getdate().
        /// </summary>
        public void AddPayRecord(Dictionary<string, string> resData)
        {
            string strSql = "insert into PayCallBack_Rcord(PayCompany,OrderId,TransId,ReqId,TransAmount,TransTime,TransResult,TransMessage,PayType)\r\n                             values('unionpay',:orderid,:transid,:reqid,:transamount,getdate(),:transresult,:transmessage,'unionpay')";
            // The parameters are added in the same order as their placeholders appear in the
            // statement.
            List<OdbcParameter> parameters = new List<OdbcParameter>();
            parameters.Add(new OdbcParameter("orderid", resData["orderId"]));
            parameters.Add(new OdbcParameter("transid", resData["queryId"]));
            parameters.Add(new OdbcParameter("reqid", ""));
            parameters.Add(new OdbcParameter("transamount", "0"));
            parameters.Add(new OdbcParameter("transresult", resData["respCode"]));
            parameters.Add(new OdbcParameter("transmessage", resData["respMsg"]));
            // The connection string comes from the ErpConnctionStr app setting.
            OdbcHelper.ExecuteNonQuery(ConfigurationManager.AppSettings["ErpConnctionStr"], System.Data.CommandType.Text, strSql, parameters.ToArray());
        }


    }
}
