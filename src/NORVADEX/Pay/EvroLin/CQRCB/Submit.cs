/*
 * Talks to the CQRCB scan-to-pay gateway for payment, status query, refund and statement-file
 * download, and turns each reply into the WU_ROOT XmlDocument the caller expects. The constructor
 * must run first: it decrypts the config file and fills the appid, url, loctnNo, feeUnitCd and
 * Privatekey fields that every request reads. Each gateway call builds the same envelope, sorts it
 * with getParamSrc, signs it with Sign, sends bizInfo as the JSON body and the other fields as the
 * query string through HttpHelper.HttpPost. Pay and Refund do not decide the outcome themselves;
 * both end by calling Inquire. Pay and Refund also record a first-seen time in Redis under
 * "<id>_CQRCB", and Inquire sends that time as qryEndTm.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Utility.StackExchangeRedis;
using Utils;
using NORVADEX.Pay.EvroLin.CQRCB.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.CQRCB
{
    /// <summary>
    /// 重庆农商行扫码支付：支付、查询、退款、对账文件下载
    /// </summary>
    public class Submit
    {
        private string devcNo { get; set; }
        private string termNo { get; set; }
        
        /// <summary>
        /// These three values go into every envelope and bizInfo. When a CodeRelation list is
        /// configured, the constructor replaces them with the matching store's entry.
        /// </summary>
        private string loctnNo { get; set; }
        private string feeUnitCd { get; set; }
        private string url { get; set; }
        private string appid { get; set; }
        /// <summary>
        /// This key is passed to Sign for every request. It is read only from the top-level config
        /// element, so every store shares it, even when CodeRelation entries are present.
        /// </summary>
        private string Privatekey { get; set; }
        /// <summary>
        /// 代码映射
        /// </summary>
        private List<CodeRelation> CodeRelationList { get; set; }

        /// <summary>
        /// The initializer "1" applies only when the decrypted config is null. Once a config is
        /// loaded, a missing or empty isacronym element becomes "0", which turns on the prefix in
        /// GetPayType.
        /// </summary>
        private string isacronym { get; set; } = "1";//控制 微信 前是否增加 "重农"

        /// <summary>
        /// 构造函数，加载配置文件信息
        /// </summary>
        /// <param name="recorgan">门店号</param>
        /// <param name="filename">配置文件名称</param>
        /// <exception cref="Exception">当加载配置时发生异常，则抛出异常信息</exception>
        public Submit(string recorgan, string filename)
        {
            // Every failure in this block, including the missing-store exception thrown below, is
            // rethrown with "加载配置出错" in front of its message, so callers see one kind of error.
            XElement parm = null;
            try
            {
                //读取参数配置文件
                parm = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                // A null result skips all assignments, so every field stays null except isacronym.
                // Later requests then pass null values to getParamSrc and fail there.
                if (parm != null)
                {
                    isacronym = parm.Element("isacronym") == null || string.IsNullOrEmpty(parm.Element("isacronym").Value) ? "0" : parm.Element("isacronym").Value.Trim();
                    appid = parm.Element("appid")?.Value;
                    url = parm.Element("url")?.Value;
                    loctnNo = parm.Element("loctnNo")?.Value;
                    feeUnitCd = parm.Element("feeUnitCd")?.Value;
                    Privatekey = parm.Element("Privatekey")?.Value;
                    // The CodeRelation element holds a JSON array of per-store entries. The ?.
                    // means a missing element leaves the string null, and the shared top-level
                    // values stay in effect.
                    var CodeRelationString = parm.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(CodeRelationString))
                    {
                        var CodeRelationLists = JsonConvert.DeserializeObject<List<CodeRelation>>(CodeRelationString);
                        this.CodeRelationList = CodeRelationLists;
                        // Codes are matched with ==, so the match is exact and case-sensitive. If
                        // several entries share a code, FirstOrDefault takes the first one.
                        var CodeRelation = CodeRelationLists.FirstOrDefault(x => x.Code == recorgan);
                        if (CodeRelation == null)
                        {
                            throw new Exception($"前置机未找到当前门店 {recorgan} 的商户配置信息,请检查支付配置");
                        }
                        else
                        {
                            // Only appid, loctnNo and feeUnitCd are overridden. url and Privatekey
                            // keep the values read from the top-level elements.
                            appid = CodeRelation.appid;
                            loctnNo = CodeRelation.loctnNo;
                            feeUnitCd = CodeRelation.feeUnitCd;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }


        /// <summary>
        /// 支付接口,该接口提供所有扫码支付接口
        /// </summary>
        /// <param name="auth_type">授权码前两位代表类型</param>
        /// <param name="order_id">商户订单号</param>
        /// <param name="subject">订单标题</param>
        /// <param name="money">交易总金额(100为人民币1元)</param>
        /// <param name="discountableMoney">折扣金额(需卡密/代金券支付)</param>
        /// <param name="auth_code">授权码</param>
        /// <param name="rec_organ">门店号</param>
        /// <param name="rec_device">收银机号</param>
        /// <param name="rec_man">营业员</param>
        /// <param name="goods_info">商品信息</param>
        /// <param name="pr">支付记录</param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // This skeleton has an empty HEAD and a BODY/RETURN_DATA. Success paths rebuild it
            // from this string, while error paths replace the whole document with one whose HEAD
            // carries TYPE, CODE, TITLE and MESSAGE and whose BODY is empty.
            var xml = @"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>";
            var xDoc = XDocument.Parse(xml);
            var xBody = new XElement("RETURN_DATA"); xDoc.Root.Add(new XElement("BODY", xBody));
            var retString = "";

            try
            {
                // The time is written only when the key is empty, so a retried payment keeps its
                // first attempt time. Inquire later reads this value back as qryEndTm.
                if (string.IsNullOrWhiteSpace(new CsRedisHelper(13).StringGet(order_id + "_CQRCB")))
                {
                    new CsRedisHelper(13).StringSet(order_id + "_CQRCB", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                #region 拼接参数
                // These envelope fields are the same for every method except method and seq. Here
                // seq is the order id, so a resent payment reuses it.
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("appId", appid);
                parameters.Add("method", "PAYI1SM0001");
                parameters.Add("format", "JSON");
                parameters.Add("charSet", "UTF-8");
                parameters.Add("signType", "RSA2");
                parameters.Add("time", DateTime.Now.ToString("yyyyMMddHHmmss"));
                parameters.Add("ver", "0.0.1");
                parameters.Add("seq", order_id);//根据业务定义唯一
                #endregion

                #region 业务参数
                Dictionary<string, string> bizInfo = new Dictionary<string, string>();
                bizInfo.Add("txChnl", "76");//请求渠道：76
                bizInfo.Add("getTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                bizInfo.Add("loctnNo", loctnNo);

                bizInfo.Add("docId", order_id);
                bizInfo.Add("feeUnitCd", feeUnitCd);//提交收单平台的二级商户号，支付到这个商户下的账户中
                bizInfo.Add("devCode", auth_code);
                // noteAmt and txAmt both carry money unchanged, which is in fen (100 = 1 yuan) per
                // the parameter doc.
                bizInfo.Add("noteAmt", money.ToString());//支付的微信或者支付宝未扣除优惠的金额值为实际订单金额
                bizInfo.Add("txAmt", money.ToString());
                parameters.Add("bizInfo", JsonConvert.SerializeObject(bizInfo));
                #endregion
                // The signature covers every envelope field, including the serialized bizInfo. The
                // sign is added before bizInfo is removed, so sign travels in the query string
                // while bizInfo goes as the POST body.
                string resultPrestr = getParamSrc(parameters);
                parameters.Add("sign", Sign(resultPrestr, Privatekey, "UTF-8"));
                string requestJson = JsonConvert.SerializeObject(parameters);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("CQRCB", order_id + "======支付请求报文：" + requestJson);
                parameters.Remove("bizInfo");
                // HttpPost catches its own errors and returns "" in that case. Deserializing ""
                // gives a null queryResponses, so the ?. checks below fall through to the Inquire
                // call.
                retString = NORVADEX.Pay.EvroLin.CQRCB.HttpHelper.HttpPost(url, JsonConvert.SerializeObject(bizInfo), parameters);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("CQRCB", order_id + "======支付响应报文：" + retString);
                // bizInfo arrives as a JSON string nested inside the reply. It is parsed a second
                // time into bizInfoModel only when it is non-blank, so a missing bizInfo leaves
                // bizInfoModel null.
                queryResponse queryResponses = JsonConvert.DeserializeObject<queryResponse>(retString);
                if (!string.IsNullOrWhiteSpace(queryResponses?.bizInfo))
                {
                    queryResponses.bizInfoModel = JsonConvert.DeserializeObject<bizInfo>(queryResponses?.bizInfo);
                }
                // Only the pair code "00000000" with rspCode "000000" counts as an immediate
                // success. Any other reply, including a parse that yields null, goes to the
                // polling query below.
                if (queryResponses?.code == "00000000")
                {
                    if (queryResponses?.bizInfoModel?.rspCode == "000000")
                    {
                        xDoc = XDocument.Parse(xml);
                        xBody = new XElement("RETURN_DATA"); xDoc.Root.Add(new XElement("BODY", xBody));
                        xBody.Add(new XElement("return_code", "SUCCESS"));

                        xBody.Add(new XElement("return_msg", ""));
                        xBody.Add(new XElement("order_id", order_id));

                        xBody.Add(new XElement("pay_detail", ""));
                        // pay_nd is taken from the reply's oldTxId. Refund later sends this value
                        // back as oldTxSeqNo.
                        xBody.Add(new XElement("pay_nd", queryResponses?.bizInfoModel?.oldTxId));
                        xBody.Add(new XElement("money_type", "CNY"));
                        xBody.Add(new XElement("money", queryResponses?.bizInfoModel?.txAmt.ToString()));
                        xBody.Add(new XElement("pay_info", "重庆农商_支付"));
                        // Payment is mapped from the caller's auth_type here. Inquire instead maps
                        // the chanlNo returned by the gateway.
                        xBody.Add(new XElement("payment", GetPayType(auth_type)));
                        var okDoc = new XmlDocument();
                        okDoc.LoadXml(xDoc.ToString());
                        return okDoc;
                    }
                }
                // isFor true makes Inquire poll up to LMPollingTimes times (45 by default) while
                // the gateway reports rspCode "111111".
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (WebException webEx)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("CQRCBRSA_Echase", order_id + "======客户端网络异常：" + webEx.Message + webEx.InnerException?.Message);
                QueryRecord qr = new QueryRecord();
                // A network failure also ends in the polling query. The payment may have reached
                // the gateway even though no reply arrived.
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape turns <, >, &, quotes and apostrophes into entities, so
                // an exception text or a raw reply cannot break the XML parse. retString is
                // included so the raw gateway text is kept.
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + retString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            var xdcmt = new XmlDocument();
            xdcmt.LoadXml(xDoc.ToString());
            return xdcmt;
        }
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            var xml = @"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>";
            var xDoc = XDocument.Parse(xml);
            var xBody = new XElement("RETURN_DATA"); xDoc.Root.Add(new XElement("BODY", xBody));
            var retString = "";

            try
            {
                // With isFor false, times is 1 and exactly one query is sent. A non-numeric
                // LMPollingTimes value makes Convert.ToInt32 throw, which ends in the "查询内部错误"
                // document.
                int times = 1;
                if (isFor)
                {
                    string valueResult = ConfigurationManager.AppSettings["LMPollingTimes"];
                    times = Convert.ToInt32(string.IsNullOrEmpty(valueResult) ? "45" : valueResult);
                }
                // This reads the time Pay or Refund stored for this id. Without it, the current
                // time is sent as qryEndTm.
                string oldOrderTime = new CsRedisHelper(13).StringGet(order_id + "_CQRCB");
                if (string.IsNullOrWhiteSpace(oldOrderTime))
                {
                    oldOrderTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                }
                // Only the "111111" branch decrements times; success and every other reply break
                // out of the loop. With the default of 45 and a steady "111111", the loop makes 45
                // queries and sleeps 2 s after each, about 90 s. The last "111111" document is
                // returned. A setting of 0 or less skips the loop and returns the empty skeleton.
                while (times > 0)
                {
                    #region 拼接参数
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("appId", appid);
                    parameters.Add("method", "PAYI1SM0004");
                    parameters.Add("format", "JSON");
                    parameters.Add("charSet", "UTF-8");
                    parameters.Add("signType", "RSA2");
                    parameters.Add("time", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    parameters.Add("ver", "0.0.1");
                    // The query's own seq and docId are "Inquire" plus the id, so they differ from
                    // the payment's seq. The id being looked up goes in origTellerSeq.
                    parameters.Add("seq", "Inquire" + order_id);//根据业务定义唯一
                    #endregion

                    #region 业务参数
                    Dictionary<string, string> bizInfo = new Dictionary<string, string>();
                    bizInfo.Add("txChnl", "76");//请求渠道：76
                    bizInfo.Add("getTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    bizInfo.Add("loctnNo", loctnNo);

                    bizInfo.Add("docId", "Inquire" + order_id);
                    bizInfo.Add("feeUnitCd", feeUnitCd);//提交收单平台的二级商户号，支付到这个商户下的账户中
                    bizInfo.Add("origTellerSeq", order_id);
                    bizInfo.Add("qryEndTm", oldOrderTime);

                    parameters.Add("bizInfo", JsonConvert.SerializeObject(bizInfo));
                    #endregion

                    string resultPrestr = getParamSrc(parameters);
                    parameters.Add("sign", Sign(resultPrestr, Privatekey, "UTF-8"));
                    string requestJson = JsonConvert.SerializeObject(parameters);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("CQRCB", order_id + "======查询请求报文：" + requestJson);
                    parameters.Remove("bizInfo");
                    retString = NORVADEX.Pay.EvroLin.CQRCB.HttpHelper.HttpPost(url, JsonConvert.SerializeObject(bizInfo), parameters);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("CQRCB", order_id + "======查询响应报文：" + retString);
                    queryResponse queryResponses = JsonConvert.DeserializeObject<queryResponse>(retString);
                    if (!string.IsNullOrWhiteSpace(queryResponses?.bizInfo))
                    {
                        queryResponses.bizInfoModel = JsonConvert.DeserializeObject<bizInfo>(queryResponses?.bizInfo);
                    }
                    if (queryResponses?.code == "00000000")
                    {
                        if (queryResponses?.bizInfoModel?.rspCode == "000000")
                        {
                            xDoc = XDocument.Parse(xml);
                            xBody = new XElement("RETURN_DATA"); xDoc.Root.Add(new XElement("BODY", xBody));
                            xBody.Add(new XElement("return_code", "SUCCESS"));
                            xBody.Add(new XElement("return_msg", ""));
                            xBody.Add(new XElement("order_id", order_id));
                            xBody.Add(new XElement("pay_detail", ""));
                            xBody.Add(new XElement("pay_nd", queryResponses?.bizInfoModel?.oldTxId));
                            xBody.Add(new XElement("money_type", "CNY"));
                            xBody.Add(new XElement("money", queryResponses?.bizInfoModel?.txAmt.ToString()));
                            xBody.Add(new XElement("pay_info", "重庆农商_查询"));
                            // chanlNo from the reply picks the payment name. For example "002"
                            // gives "支付宝", or "重农支付宝" when isacronym is "0".
                            xBody.Add(new XElement("payment", GetPayType(queryResponses?.bizInfoModel?.chanlNo)));
                            // Setting times to -1 is redundant with the break, but it keeps the
                            // loop ended if the break is ever removed.
                            times = -1;
                            break;
                        }
                    }
                    if (queryResponses?.code == "00000000")
                    {
                        // A closed trade is retried rather than returned at once. This lets a
                        // payment that is still settling turn into a success on a later poll.
                        if (queryResponses?.bizInfoModel?.rspCode == "111111")     //交易关闭，包括主动取消，超时未支付关闭，交易失败关闭
                        {
                            times--;
                            xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponses?.msg + "_" + queryResponses?.bizInfoModel?.rspMsg + "；" + queryResponses?.code + "_" + queryResponses?.bizInfoModel?.rspCode + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            // Any other rspCode under a successful code ends polling at once with
                            // a failure document.
                            xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponses?.msg + "_" + queryResponses?.bizInfoModel?.rspMsg + "；" + queryResponses?.code + "_" + queryResponses?.bizInfoModel?.rspCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            break;
                        }
                    }
                    else
                    {
                        // A non-success code, or a null reply after HttpPost failed, also ends
                        // polling at once. The message then holds only separators and whatever
                        // fields exist.
                        xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + queryResponses?.msg + "_" + queryResponses?.bizInfoModel?.rspMsg + "；" + queryResponses?.code + "_" + queryResponses?.bizInfoModel?.rspCode + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        break;
                    }
                }
            }
            catch (WebException webEx)
            {
                // HttpPost catches its own exceptions, so this branch applies only to
                // WebExceptions raised elsewhere in the try block.
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(webEx.Message + webEx.InnerException?.Message + retString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + retString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            var xdcmt = new XmlDocument();
            xdcmt.LoadXml(xDoc.ToString());
            return xdcmt;
        }

        /// <summary>
        /// 退款接口
        /// </summary>
        /// <param name="refund_id">自定义退款单号</param>
        /// <param name="order_id">退款所对应的原支付订单号</param>
        /// <param name="pay_nd">支付方支付单号</param>
        /// <param name="money">交易总金额(100为人民币1元)</param>
        /// <param name="refund_fee">退款金额(100为人民币1元)</param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ">门店号</param>
        /// <param name="rec_device">收银机号</param>
        /// <param name="rec_man">营业员</param>
        /// <param name="reason">退款原因(目前只有16,31)</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            var xml = @"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>";
            var xDoc = XDocument.Parse(xml);
            var xBody = new XElement("RETURN_DATA"); xDoc.Root.Add(new XElement("BODY", xBody));
            var retString = "";

            try
            {
                //检测退款锁
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    // When GetRefundRedis reports the refund as already seen, no new refund is
                    // sent. The result comes from a single query on refund_id.
                    return Inquire(refund_id, "", auth_type, "", false);
                }

                // This is keyed by refund_id, not order_id. The Inquire call below reads it back
                // as qryEndTm for the refund.
                if (string.IsNullOrWhiteSpace(new CsRedisHelper(13).StringGet(refund_id + "_CQRCB")))
                {
                    new CsRedisHelper(13).StringSet(refund_id + "_CQRCB", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                #region 拼接参数
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("appId", appid);
                parameters.Add("method", "PAYI1SM0003");
                parameters.Add("format", "JSON");
                parameters.Add("charSet", "UTF-8");
                parameters.Add("signType", "RSA2");
                parameters.Add("time", DateTime.Now.ToString("yyyyMMddHHmmss"));
                parameters.Add("ver", "0.0.1");
                parameters.Add("seq", refund_id);//根据业务定义唯一
                #endregion

                #region 业务参数
                Dictionary<string, string> bizInfo = new Dictionary<string, string>();
                bizInfo.Add("txChnl","76");//请求渠道：76
                bizInfo.Add("getTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
                bizInfo.Add("loctnNo", loctnNo);

                bizInfo.Add("docId", refund_id);
                bizInfo.Add("feeUnitCd", feeUnitCd);//提交收单平台的二级商户号，支付到这个商户下的账户中
                // pay_nd is the oldTxId returned as pay_nd by Pay or Inquire. order_id identifies
                // the original payment.
                bizInfo.Add("oldTxSeqNo", pay_nd);//返回的支付渠道订单号
                bizInfo.Add("origTellerSeq", order_id);
                // Only refund_fee is sent, in fen. The money parameter is not used in the request.
                bizInfo.Add("noteAmt", refund_fee.ToString());//需要退款的金额，只支持全额退款，退款金额一定要和订单的交易的实际支付金额一致

                parameters.Add("bizInfo", JsonConvert.SerializeObject(bizInfo));
                #endregion


                string resultPrestr = getParamSrc(parameters);
                parameters.Add("sign", Sign(resultPrestr, Privatekey, "UTF-8"));
                string requestJson = JsonConvert.SerializeObject(parameters);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("CQRCB", order_id + "======退款请求报文：" + requestJson);
                parameters.Remove("bizInfo");
                // The refund reply is only logged, never parsed. The returned document comes
                // entirely from the query that follows.
                retString = NORVADEX.Pay.EvroLin.CQRCB.HttpHelper.HttpPost(url, JsonConvert.SerializeObject(bizInfo), parameters);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("CQRCB", order_id + "======退款响应报文：" + retString);
                // Querying refund_id with isFor false means a single status check. A refund still
                // pending ("111111") is returned as a failure document rather than polled.
                return Inquire(refund_id, "", auth_type, "", false);
            }
            catch (WebException webEx)
            {
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(webEx.Message + webEx.InnerException?.Message + retString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + retString) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            var xdcmt = new XmlDocument();
            xdcmt.LoadXml(xDoc.ToString());
            return xdcmt;
        }

        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            var xml = @"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>";
            var xDoc = XDocument.Parse(xml);
            var xBody = new XElement("RETURN_DATA"); xDoc.Root.Add(new XElement("BODY", xBody));
            var xdcmt = new XmlDocument();
            xdcmt.LoadXml(xDoc.ToString());
            return xdcmt;

        }
        public string GetAccountStatement()
        {
            // The same string encrypts the outgoing bizMsg and decrypts the reply's bizMsg, so
            // both calls must use this one value. Encrypt and Decrypt accept only a key of 16, 24
            // or 32 UTF-8 bytes.
            var textfpass = "0000000000000000";
            #region 拼接参数
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("appId", appid);
            parameters.Add("method", "PAYI1SM0019");
            parameters.Add("format", "JSON");
            parameters.Add("charSet", "UTF-8");
            parameters.Add("signType", "RSA2");
            parameters.Add("time", DateTime.Now.ToString("yyyyMMddHHmmss"));
            parameters.Add("ver", "0.0.1");
            // seq is a seconds timestamp, so two statement requests within the same second share a
            // seq.
            parameters.Add("seq", GetTimeStamp());//根据业务定义唯一
            #endregion

            #region 业务参数
            Dictionary<string, string> bizInfo = new Dictionary<string, string>();
            // The requested file name is built from the date three days before today.
            bizInfo.Add("attachFile", DateTime.Now.AddDays(-3).ToString("yyyyMMdd") + "_10007000_check.zip");
            // bizMsg is computed over the JSON that holds only attachFile, then added to the same
            // dictionary. The body therefore carries attachFile plus its encrypted copy.
            bizInfo.Add("bizMsg", RSASign(JsonConvert.SerializeObject(bizInfo), textfpass, "UTF-8"));
            parameters.Add("bizInfo", JsonConvert.SerializeObject(bizInfo));

            #endregion
                        
            string resultPrestr = getParamSrc(parameters);
            parameters.Add("sign", Sign(resultPrestr, Privatekey, "UTF-8"));
            string requestJson = JsonConvert.SerializeObject(parameters);
            // As in Pay, sign covers bizInfo before bizInfo is removed from the query-string
            // fields.
            parameters.Remove("bizInfo");
            string resultms = NORVADEX.Pay.EvroLin.CQRCB.HttpHelper.HttpPost(url, JsonConvert.SerializeObject(bizInfo), parameters);
            // There is no try block here, so a missing bizInfo, bad base64 or a failed decryption
            // throws to the caller. An empty reply from HttpPost deserializes to null and returns
            // "".
            AccountStatementResponse accountStatementResponse = JsonConvert.DeserializeObject<AccountStatementResponse>(resultms);
            if (accountStatementResponse?.code == "00000000")
            {
               // The reply's bizInfo is itself JSON whose bizMsg is AES ciphertext. Decrypting it
               // gives another JSON document with rspCode and data.
               string de= Decrypt(JsonConvert.DeserializeObject<bizInfoModel>(accountStatementResponse?.bizInfo).bizMsg, textfpass);
                bizMsgModel b = JsonConvert.DeserializeObject<bizMsgModel>(de);
                // On rspCode "000000", data is the base64 archive. It is written to disk and also
                // returned as base64 text.
                if(b?.rspCode== "000000")                {
                    string data = b?.data;
                    Base64StringToFile(data, DateTime.Now.AddDays(-1).ToString("yyyyMMdd") + "_10007000_check.zip");

                    return b?.data;
                }
                // For any other rspCode, the decrypted JSON is returned as-is, so the caller can
                // read the gateway's reason.
                return de;
            }
            return "";
        }
        public string GetAccountStatement2(int index)
        {
            // Files 1 through index-1 are requested. For example, index 3 fetches parts _01 and
            // _02, and index 1 or less sends nothing.
            for (int i = 1; i < index; i++)
            {
                var textfpass = "0000000000000000";
                #region 拼接参数
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("appId", appid);
                parameters.Add("method", "PAYI1SM0019");
                parameters.Add("format", "JSON");
                parameters.Add("charSet", "UTF-8");
                parameters.Add("signType", "RSA2");
                parameters.Add("time", DateTime.Now.ToString("yyyyMMddHHmmss"));
                parameters.Add("ver", "0.0.1");
                parameters.Add("seq", GetTimeStamp());//根据业务定义唯一
                // The "_0" prefix is literal, so i = 10 gives "_010.zip" rather than "_10.zip".
                string FileName = DateTime.Now.AddDays(-3).ToString("yyyyMMdd") + "_10007000" + string.Format("_0{0}.zip", i);

                #endregion

                #region 业务参数
                Dictionary<string, string> bizInfo = new Dictionary<string, string>();
                bizInfo.Add("attachFile", FileName);
                // Each part gets its own encrypted bizMsg because attachFile differs per
                // iteration.
                bizInfo.Add("bizMsg", RSASign(JsonConvert.SerializeObject(bizInfo), textfpass, "UTF-8"));
                parameters.Add("bizInfo", JsonConvert.SerializeObject(bizInfo));

                #endregion

                string resultPrestr = getParamSrc(parameters);
                parameters.Add("sign", Sign(resultPrestr, Privatekey, "UTF-8"));
                string requestJson = JsonConvert.SerializeObject(parameters);
                parameters.Remove("bizInfo");
                string resultms = NORVADEX.Pay.EvroLin.CQRCB.HttpHelper.HttpPost(url, JsonConvert.SerializeObject(bizInfo), parameters);
                AccountStatementResponse accountStatementResponse = JsonConvert.DeserializeObject<AccountStatementResponse>(resultms);
                // Failed parts are skipped silently and the loop moves on. The method returns ""
                // whatever happened, so only the saved files show which parts arrived.
                if (accountStatementResponse?.code == "00000000")
                {
                    string de = Decrypt(JsonConvert.DeserializeObject<bizInfoModel>(accountStatementResponse?.bizInfo).bizMsg, textfpass);
                    bizMsgModel b = JsonConvert.DeserializeObject<bizMsgModel>(de);
                    if (b?.rspCode == "000000")
                    {
                        
                        Base64StringToFile(b?.data, FileName);
                        
                    }
                  
                }
            }
            return "";
        }

        public bool Base64StringToFile(string base64String,string fileName)
        {
            bool isOk = false;
            try
            {
                //2 创建文件夹，保存文件           
                string Time = DateTime.Now.ToString("yyyyMMdd");//以当前日期生成1文件夹          
                // One folder per calendar day is used under a fixed base path.
                // Directory.CreateDirectory also creates missing parent folders.
                string foldername = "C:\\Users\\operator\\Desktop\\"+ Time;
                if (!Directory.Exists(foldername))
                {
                    Directory.CreateDirectory(foldername);
                }
                //3 Base64转字节流
                MemoryStream inputFileStream = new MemoryStream(Convert.FromBase64String(base64String.Trim().Substring(base64String.IndexOf(",") + 1)));
                //4 构建文件保存流，指定文件路径
                FileStream outputFileStream = new FileStream(foldername + "\\" + fileName,
                FileMode.Create, FileAccess.Write);
                //5 使用流操作文件
                byte[] datas = inputFileStream.ToArray();
                // The base64 text was cut after its first comma, so a "data:...;base64," prefix is
                // dropped. With no comma, IndexOf gives -1 and the whole string is decoded.
                // FileMode.Create replaces an existing file of the same name.
                outputFileStream.Write(datas, 0, datas.Length);
                outputFileStream.Close();
                // isOk becomes true only after the write and close succeed. Any exception,
                // including a null or malformed base64 string, is swallowed and false is returned.
                isOk = true;
            }
            catch (Exception ex)
            {
            }
                return isOk;
        }
        public static string RSASign(string prestr, string key, string _input_charset)
        {
           
            // In spite of its name, this returns Encrypt's AES ciphertext, not an RSA signature,
            // and the charset argument is not used.
            return Encrypt(prestr, key);
        }
        //解密函数

        public static string Decrypt(string cipherText, string key)
        {
            // The 16-byte IV is built exactly as in Encrypt, which is what lets this method
            // reverse Encrypt's output.
            byte[] iv = new byte[16];
            byte[] buffer = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                // Setting Key throws CryptographicException unless the UTF-8 bytes of key number
                // 16, 24 or 32. Aes.Create defaults to CBC with PKCS7 padding, so bad padding also
                // throws while reading.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using (MemoryStream memoryStream = new MemoryStream(buffer))
                {
                    using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, decryptor, CryptoStreamMode.Read))
                    { 
                        // StreamReader decodes the plaintext as UTF-8 by default, which matches
                        // the encoding StreamWriter uses in Encrypt.
                        using (StreamReader streamReader = new StreamReader((Stream)cryptoStream))
                            return streamReader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="plainText">需要加密的大串字符</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public static string Encrypt(string plainText, string key)
        {
            byte[] iv = new byte[16];
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                // The key is the raw UTF-8 bytes of the string, with no hashing. A 16-character
                // ASCII key gives AES-128.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter((Stream)cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        // The bytes are read only after the StreamWriter is disposed. Disposing it
                        // closes the CryptoStream, which writes the final padded block; reading
                        // earlier would lose it. MemoryStream.ToArray still works on a closed
                        // stream.
                        array = memoryStream.ToArray();
                    }
                }
            }

            // PKCS7 padding always adds 1 to 16 bytes. A 5-byte plaintext gives one 16-byte block
            // (24 base64 characters), and a 16-byte plaintext gives 32 bytes (44 characters).
            return Convert.ToBase64String(array);
        }
        /// <summary>
        /// 10位时间戳(秒)
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 rounds to the nearest whole second, with halves going to the even
            // number, instead of truncating. 1700000000.5 gives "1700000000", and 1700000001.5
            // gives "1700000002".
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }
        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="paramsMap"></param>
        /// <returns></returns>
        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            // Keys are sorted with the default string comparer, so "appId" comes before "bizInfo",
            // "charSet" and "sign". The sorted order is what the signature depends on.
            var vDic = from objDic in paramsMap orderby objDic.Key ascending select objDic;
            StringBuilder str = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in vDic)
            {
                string pkey = kv.Key;
                // A null value throws NullReferenceException here. Empty values are kept as
                // "key=", so they are part of the signed text.
                string pvalue = kv.Value.ToString();
                str.Append(pkey + "=" + pvalue + "&");
            }
            // This trims the trailing "&": {seq:"1", appId:"a"} gives "appId=a&seq=1". An empty
            // dictionary leaves an empty builder, and Substring(0, -1) then throws
            // ArgumentOutOfRangeException.
            return str.ToString().Substring(0, str.ToString().Length - 1);
        }
        public static string Sign(string prestr, string key, string _input_charset)
        {
           
            // The sorted string, the configured Privatekey and the charset name are handed to
            // RSAClass.RSAFromPkcs8.signWithRSASHA256, and its result becomes the "sign" field.
            return global::RSAClass.RSAFromPkcs8.signWithRSASHA256(prestr, key, _input_charset);
        }
        /// <summary>
        /// 获取支付方式
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            var retString = "";
            // Letter codes and numeric codes share the same mapping. Pay passes the caller's
            // auth_type, and Inquire passes the gateway's chanlNo. Unknown or null codes fall to
            // "其他".
            switch (payType)
            {
                case "WX":
                case "001":
                    retString = "微信";
                    break;
                case "AL":
                case "002":
                    retString = "支付宝";
                    break;
                case "UN":
                case "005":
                case "045":
                    retString = "银联";
                    break;
                default:
                    retString = "其他";
                    break;
            } 
            // "BH" returns its own name before any isacronym handling, so it never gets a prefix.
            if(payType == "BH")
            {
                return "农商行扫码";
            }
            // For example, "001" with isacronym "0" gives "重农微信", and with "1" it gives "微信".
            if(isacronym== "0")//开关控制
            {
                return "重农" + retString;
            }
            if (isacronym == "1")
            {
                return retString;
            }
            if (isacronym == "2")
            {
                return "重庆农商";
            }
            // For any isacronym value other than "0", "1" or "2", the configured text itself is
            // returned as the payment name, whatever the code was.
            return isacronym;
        }
    }
}
