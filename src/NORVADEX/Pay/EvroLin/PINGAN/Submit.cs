/*
 * Runs payments and refunds for the bank's scan-code channel and reports each outcome as an
 * XMLResult success or failure document. The constructor decrypts the config file and reads the
 * gateway URL and keys. If a CodeRelation JSON list is present, it replaces the merchant keys with
 * the entry for the current store, then builds the Api client that every call uses. Pay sends a
 * consume request and then confirms it through INQuery, which polls the query API. Refund sends
 * the refund and confirms it through RefnQuery. When a request fails with a network error, both
 * fall back to a query, because the bank may still have done the transaction. Amounts go out in
 * cents and come back converted to yuan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Utils;
using PayBLL._Base;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.PayRecord;
using System.Net;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using Common;

namespace NORVADEX.Pay.EvroLin.PINGAN
{
    public class Submit
    {
        //接口地址
        private string api_url { get; set; }
        /// <summary>
        /// The next five values first come from the config file; a matching store entry in
        /// CodeRelation overwrites them.
        /// </summary>
        private string merchantId { get; set; }
        private string terminalId { get; set; }
        private string instCode { get; set; }
        private string certId { get; set; }
        //签名密钥
        private string priKey { get; set; }
        private string pubKey { get; set; }
        /// <summary>
        /// Stays "0" only if the constructor is never reached. The constructor sets it to null when
        /// the element is missing, and GetPayType treats null and empty the same as "0".
        /// </summary>
        private string isacronym { get; set; } = "0";//是否开头带平安 0:带 1：不带 2：全是平安
        //客户类
        private Api api { get; set; }

        //2020年3月19日 启用根据机构编号匹配的商户秘钥
        private List<PNCodeRelation> CodeRelationList { get; set; }

        /// <summary>
        /// 实例化方法：初始化配置数据
        /// </summary>
        /// <param name="filename">配置文件路径</param>
        public Submit(string filename,string rec_organ)
        {
            try
            {
                // The config file is decrypted with the machine's MAC address as input, so the
                // result depends on the host the service runs on.
                XElement root = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (root != null)
                {
                    api_url = root.Element("url")?.Value.Trim();
                    merchantId = root.Element("merchantId")?.Value.Trim();
                    terminalId = root.Element("terminalId")?.Value.Trim();
                    instCode = root.Element("instCode")?.Value.Trim();
                    certId = root.Element("certId")?.Value.Trim();
                    priKey = root.Element("priKey")?.Value.Trim();
                    pubKey = root.Element("pubKey")?.Value.Trim();
                    isacronym = root.Element("isacronym")?.Value.Trim();

                    // First client, built from file values only; it is replaced at the store-entry
                    // step if one applies.
                    api = new Api(api_url, merchantId, terminalId, instCode, certId, priKey, pubKey);
                }
                //获取商户信息
                string CodeRelation = root.Element("CodeRelation")?.Value.Trim();
                if (!string.IsNullOrEmpty(CodeRelation))
                {
                    var CodeRelationList = JsonConvert.DeserializeObject<List<PNCodeRelation>>(CodeRelation);
                    this.CodeRelationList = CodeRelationList;

                    // The lookup is exact and case-sensitive on Code; with duplicates the first
                    // entry wins, and with no match construction fails.
                    PNCodeRelation mchkeysetting = CodeRelationList.FirstOrDefault(x => x.Code == rec_organ);
                    if (mchkeysetting == null)
                    {
                        throw new Exception("前置机未找到当前门店 " + rec_organ + " 的商户配置信息,请检查支付配置");
                    }
                    // Only these five values are replaced; api_url and instCode keep the file
                    // values for every store.
                    merchantId = mchkeysetting.merchantId;
                    terminalId = mchkeysetting.terminalId;
                    certId = mchkeysetting.certId;
                    priKey = mchkeysetting.priKey;
                    pubKey = mchkeysetting.pubKey;

                    api = new Api(api_url, merchantId, terminalId, instCode, certId, priKey, pubKey);
                }
                // Checked after any store override, so the effective values must be non-blank;
                // pubKey and isacronym are not required here.
                if (string.IsNullOrWhiteSpace(api_url) || string.IsNullOrWhiteSpace(merchantId) || string.IsNullOrWhiteSpace(terminalId) || string.IsNullOrWhiteSpace(instCode) || string.IsNullOrWhiteSpace(certId) || string.IsNullOrWhiteSpace(priKey))
                {
                    throw new Exception("平安银行-初始化异常：请检查配置文件！");
                }
            }
            catch (Exception e)
            {
                Log.Error2("PINGAN", "平安银行-构造函数初始异常：" + e.Message + "!");
                // Logged, then rethrown, so the caller cannot get a half-configured instance.
                throw;
            }
        }


        public System.Xml.XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_type, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Builds a 6-character MK from a GUID hash. For example, a hash of -123456789 gives
            // "123456" and a hash of 42 pads to "0000042" and gives "000042". Padding to 7 makes
            // Substring(1, 6) safe for any int.
            string MK = Guid.NewGuid().GetHashCode().ToString().PadLeft(7, '0').Substring(1, 6);
            try
            {
                string sIpAddress = "127.0.0.1";
                // Set before Consume so the record holds the MK even if the call fails with a
                // network exception.
                pr.MK = MK;
                // money is sent as whole cents in text, for example 1250 for 12.50; the order_id
                // goes out as the merchant order number.
                ConsumeResponse consumeResponse = api.Consume(MK, money.ToString(), auth_code, sIpAddress, order_id);
                // Even a success code is confirmed by a query (default queryNum 1, so at most two
                // attempts) and the reply is not trusted alone.
                if (consumeResponse.sRespCode == "00000000")
                {
                    return INQuery(order_id, null, rec_device, "pay", MK);
                }
                else if (consumeResponse.sRespCode == "TX000004" || consumeResponse.sRespCode == "AL000004" || consumeResponse.sRespCode == "YE000004" || consumeResponse.sRespCode.Contains("000025") || consumeResponse.sRespCode.Contains("000096") || consumeResponse.sRespCode.Contains("000098"))
                {
                    //基础,接口返回需要主动查询轮询Timer
                    string LMPollingTimes = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                    // The appSetting LMPollingTimes defaults to 45. With 45, INQuery can make up
                    // to 46 attempts with about one second between unsettled replies. A value that
                    // is not a number throws here and ends in the general catch below as a failure
                    // result.
                    int retryCount = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
                    return INQuery(order_id, null, rec_device, "pay", MK, retryCount);
                }
                else
                {
                    // Any other code fails at once and carries the bank's code and message.
                    return PayBLL._Base.XMLResult.Faild("支付失败,响应码:" + consumeResponse.sRespCode + ",信息:" + consumeResponse.sTransStateMsg, "远程错误");
                }
            }
            catch (WebException e)
            {
                Log.Error2("PINGAN", string.Format("{0}======支付请求网络异常：{1}，启动查询---"
                    , order_id, e.Status));
                try
                {
                    // A timeout or lost connection leaves the outcome unknown, so one query by MK
                    // decides it; errors thrown by the query still come back as a failure
                    // document.
                    return INQuery(order_id, null, rec_device, "pay", MK);
                }
                catch (Exception qe)
                {
                    return PayBLL._Base.XMLResult.Faild(qe.Message, "查询方法内部错误");
                }
            }
            catch (Exception ex)
            {
                Log.Error2("PINGAN", order_id + "======支付异常：" + ex.Message);
                return PayBLL._Base.XMLResult.Faild(ex.Message, "支付方法内部错误");
            }
        }


        public System.Xml.XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnID, string area, string payjson)
        {
            try
            {
                string MK = "";                //商户系统ID
                if (!string.IsNullOrEmpty(payjson))
                {
                    // MK is read from the stored pay JSON; without payjson the query goes out with
                    // an empty MK.
                    MK = JsonConvert.DeserializeObject<PayRcdjson>(payjson).Mk;
                }
                // Reuses the payment confirmation path with no device and the default single
                // retry.
                return INQuery(order_id, pay_nd, "", "pay", MK);
            }
            catch (Exception e)
            {
                return PayBLL._Base.XMLResult.Faild(e.Message, "查询方法内部错误");
            }
        }


        public System.Xml.XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason, string payRcdjson)
        {
            string MK = "";
            if (!string.IsNullOrEmpty(payRcdjson)) //商户系统ID
            {
                // Parsed outside the try, so malformed JSON reaches the caller as an exception and
                // not as a failure result.
                MK = JsonConvert.DeserializeObject<PayRcdjson>(payRcdjson).Mk;
            }
            try
            {
                string sTransDate = System.DateTime.Now.ToString("yyyyMMdd");
                // refund_fee is sent in cents with today's date as yyyyMMdd, the original channel
                // number pay_nd and refund_id as the new reference.
                BaseResponse refundResponse = api.Refund(refund_fee.ToString(), sTransDate, pay_nd, refund_id);
                if (refundResponse?.sRespCode == "00000000")
                {
                    // Confirmation looks up refund_id, so the success result reports the refund
                    // and not the original payment.
                    return RefnQuery(refund_id, pay_nd, rec_device, "refund", MK);
                }
                else
                {
                    return PayBLL._Base.XMLResult.Faild("退款失败,响应码:" + refundResponse.sRespCode + ",信息:" + refundResponse.sTransStateMsg, "远程错误");
                }
            }
            catch (WebException e)
            {
                Log.Error2("PINGAN", string.Format("{0}======退款请求网络异常：{1}，启动查询---"
                    , order_id, e.Status));
                try
                {
                    // The network fallback queries the original order_id through INQuery; the
                    // "refund" type only changes the wording of failure messages.
                    return INQuery(order_id, pay_nd, rec_device, "refund", MK);
                }
                catch (Exception qe)
                {
                    return PayBLL._Base.XMLResult.Faild(qe.Message, "查询方法内部错误");
                }
            }
            catch (Exception e)
            {
                return PayBLL._Base.XMLResult.Faild(e.Message, "退款方法内部错误");
            }
        }


        public System.Xml.XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            try
            {
                // Thrown and caught at once, so Cancel always returns a failure result.
                throw new Exception("还未开通");
            }
            catch (Exception e)
            {
                return PayBLL._Base.XMLResult.Faild(e.Message, "撤销内部错误");
            }
        }
        /// <summary>
        /// 查询方法INQuery 主动查询最终获取结果
        /// </summary>
        /// <param name="order_id">付款单号</param>
        /// <param name="pay_nd">退款单号</param>
        /// <param name="rec_device">物理机</param>
        /// <param name="ordertype">类型：pay==付款,refund==退款</param>
        /// <param name="ssn">mk</param>
        /// <returns></returns>
        private System.Xml.XmlDocument INQuery(string order_id, string pay_nd, string rec_device, string ordertype, string ssn, int queryNum = 1)
        {
            // Recursive poll. While queryNum > 0, a null reply or a state of "0" or "其他" waits one
            // second and tries again with queryNum - 1. An exception retries at once without
            // waiting. At 0 the last reply is judged as is. Success needs sRespCode "00000000" and
            // sOrgTransState "1".
            try
            {
                DateTime currentTime = DateTime.Now;
                string sTransDate = currentTime.ToString("yyyyMMddHHmmss");
                // The timestamp goes down to seconds, and the lookup key is the order_id plus the
                // MK passed as ssn.
                var queryResponse = api.Query(sTransDate, order_id, ssn);

                if (queryNum > 0)
                {
                    if (queryResponse == null || queryResponse?.sOrgTransState == "0" || queryResponse?.sOrgTransState == "其他")
                    {
                        System.Threading.Thread.Sleep(1000);
                        // queryNum -= 1 passes the decremented value; with the default 1 this
                        // second call runs with 0 and cannot loop again.
                        return INQuery(order_id, pay_nd, rec_device, ordertype, ssn, queryNum -= 1);
                    }
                }
                string ordertypemsg = ordertype == "pay" ? "支付" : "退款";
                if (queryResponse == null)
                {
                    return PayBLL._Base.XMLResult.Faild("查询接口调用失败，未获取到返回信息", "远程错误");
                }
                else if (queryResponse.sRespCode != "00000000")
                {
                    //业务请求返回错误
                    return PayBLL._Base.XMLResult.Faild(ordertypemsg + "失败,响应码:" + queryResponse.sRespCode + ",信息:" + queryResponse.sTransStateMsg, "远程错误");
                }

                // Any state other than "1" fails, including a state still pending after the
                // retries run out.
                if (queryResponse.sOrgTransState != "1")
                {
                    //查询结果支付失败
                    return PayBLL._Base.XMLResult.Faild(ordertypemsg + "失败,响应码:" + queryResponse.sRespCode + ",信息:" + queryResponse.sTransStateMsg + ",状态:" + queryResponse.sOrgTransState, "远程错误");
                }

                ordertypemsg = ordertype == "pay" ? "" : "退款";

                return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData
                {
                    MESSAGE = "",
                    order_id = order_id,
                    pay_detail = "",
                    pay_nd = queryResponse.sOrigChnOrderNo,
                    money_type = "CNY",
                    money = ConvertCentStringToYuan(queryResponse.sAmtTrans).ToString(),
                    pay_info = "平安银行",
                    payment = GetPayType(queryResponse.sTransMedia),
                }, "");
            }
            catch (Exception e)
            {
                if (queryNum > 0)
                {
                    // At 0 the exception is rethrown; Pay and Inquire turn it into a failure
                    // document.
                    return INQuery(order_id, pay_nd, rec_device, ordertype, ssn, queryNum -= 1);
                }
                throw;
            }
        }


        /// <summary>
        /// 退款查询 没有和查询方法合并
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="rec_device"></param>
        /// <param name="ordertype"></param>
        /// <param name="ssn"></param>
        /// <param name="queryNum"></param>
        /// <returns></returns>
        private System.Xml.XmlDocument RefnQuery(string refund_id, string pay_nd, string rec_device, string ordertype, string ssn, int queryNum = 1)
        {
            // Same polling rules as INQuery, but it looks up the refund by refund_id and reports
            // the refund's retrieval reference number as pay_nd.
            try
            {
                DateTime currentTime = DateTime.Now;
                string sTransDate = currentTime.ToString("yyyyMMddHHmmss");
                var queryResponse = api.Query(sTransDate, refund_id, ssn);

                if (queryNum > 0)
                {
                    if (queryResponse == null || queryResponse?.sOrgTransState == "0" || queryResponse?.sOrgTransState == "其他")
                    {
                        System.Threading.Thread.Sleep(1000);
                        return RefnQuery(refund_id, pay_nd, rec_device, ordertype, ssn, queryNum -= 1);
                    }
                }

                string ordertypemsg = ordertype == "pay" ? "支付" : "退款";

                if (queryResponse == null)
                {
                    return PayBLL._Base.XMLResult.Faild(ordertypemsg + "查询接口调用失败，未获取到返回信息", "远程错误");
                }
                else if (queryResponse.sRespCode != "00000000")
                {
                    //业务请求返回错误
                    return PayBLL._Base.XMLResult.Faild(ordertypemsg + "失败,响应码:" + queryResponse.sRespCode + ",信息:" + queryResponse.sTransStateMsg, "远程错误");
                }

                // A refund counts as done only when the query reports state "1".
                if (queryResponse.sOrgTransState != "1")
                {
                    //查询结果支付失败
                    return PayBLL._Base.XMLResult.Faild(ordertypemsg + "失败,响应码:" + queryResponse.sRespCode + ",信息:" + queryResponse.sTransStateMsg + ",状态:" + queryResponse.sOrgTransState, "远程错误");
                }

                ordertypemsg = ordertype == "pay" ? "" : "退款";

                return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData
                {
                    MESSAGE = "",
                    order_id = refund_id,
                    pay_detail = "",
                    //结果主动返回的 退款单号
                    pay_nd = queryResponse.sOrgRetrivlRefNum,
                    money_type = "CNY",
                    money = ConvertCentStringToYuan(queryResponse.sAmtTrans).ToString(),
                    pay_info = "平安银行" + ordertypemsg,
                    payment = GetPayType(queryResponse.sTransMedia),
                }, "");
            }
            catch (Exception e)
            {
                if (queryNum > 0)
                {
                    // Retries without a sleep, the same as INQuery; once the count reaches 0 the
                    // exception goes back to the caller.
                    return RefnQuery(refund_id, pay_nd, rec_device, ordertype, ssn, queryNum -= 1);
                }
                throw;
            }
        }


        /// <summary>
        /// Maps the transaction media code to a label, then isacronym picks the form. "0", null or
        /// empty puts the bank's short name before the label. "1" gives the bare label and "2" a
        /// fixed bank name. Any other value is returned verbatim as the label, so it can be set to
        /// a custom text.
        /// </summary>
        private string GetPayType(string payType)
        {
            string msg = "";
            switch (payType)
            {
                case "02":
                    msg = "微信";
                    break;
                case "03":
                    msg = "支付宝";
                    break;
                case "04":
                    msg = "银联";
                    break;
                default:
                    msg = "其他";
                    break;
            }
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "平安" + msg;
            }
            else if (isacronym == "1")
            {
                return msg;
            }
            else if (isacronym == "2")
            {
                return "平安银行";
            }
            else
            {
                return isacronym;
            }
        }


        /// <summary>
        /// 将字符串类型（单位：分）转换为decimal类型的单位为元，如果没有小数点 将后两位作为小数点
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static decimal ConvertCentStringToYuan(string input)
        {

            // Null or whitespace gives 0 and raises no error.
            if (string.IsNullOrWhiteSpace(input)) return 0;
            // 去掉空格和可能的逗号等干扰字符
            string trimmed = input.Trim().Replace(",", "").Trim();

            // Any sign, decimal point or letter makes the input 0, so "-5" and "1.5" both return
            // 0.
            if (string.IsNullOrEmpty(trimmed) || !trimmed.All(c => char.IsDigit(c)))
                return 0;

            // 去除前导 0，但不能除光全部 0
            string normalized = trimmed.TrimStart('0');
            // An all-zero input such as "000" would trim to empty, so it is reset to "0".
            if (string.IsNullOrEmpty(normalized)) normalized = "0";

            // 转为 decimal 类型并除以 100
            return (decimal.Parse(normalized) / 100m);
        }
    }
}
