using Common;
using Newtonsoft.Json;
using PayModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace PayBLL
{

    /// <summary>
    /// Payment helpers backed by Redis database 13, where payment records and encrypted account
    /// configs are stored by key.
    /// </summary>
    public class PayLogHelper
    {
        /// <summary>
        /// 读取支付日志里面miidgroup不为null的数据
        /// </summary>
        /// <param name="orderid">订单号</param>
        /// <returns></returns>
        public PayRecord ReadLocalPaylogs(string orderid)
        {
            try
            {
                Stopwatch sty = new Stopwatch();
                sty.Start();
                Utility.StackExchangeRedis.CsRedisHelper cs = new Utility.StackExchangeRedis.CsRedisHelper(dbnum: 13);
                // Returns null when the order is missing or the read fails; callers must treat
                // null as "no record".
                PayRecord Recs = cs.StringGet<PayRecord>(orderid);

             
                sty.Stop();
                return Recs;


            }
            catch (Exception ex)
            {
                LoggerHelper.Log("ReadLocalPaylogs：", "读取本地支付日志异常：" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// 查mysql
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="cpnid"></param>
        /// <param name="area"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public PayModel.DBPayModel.CpnActMchinRcd RedActToMysql(string orderid, string cpnid, string area,ref string msg)
        {
            return null;
        }
        /// <summary>
        /// Sends at most one notice per Area per minute: the Area key acts as a throttle flag, and
        /// a null Area shares the empty-string key.
        /// </summary>
        public static void SendEmail(string titles, string extendmsg, PayRecordHelp ob)
        {
            if (DataCache.GetCache(ob.Area ?? "") == null)
            {
                // Throws when EvroLinUpLogAddress is unset, because Split is called on the setting
                // without a null check.
                var addrs = ConfigurationManager.AppSettings.Get("EvroLinUpLogAddress").Split(',').ToList();
                var address = addrs.FirstOrDefault();
                if (ConfigurationManager.AppSettings.Get("DEBUG") == "true")
                {

                    address = addrs.FirstOrDefault();
                }
                else
                {
                    address = "https://payapi.example/";//pay
                }

                var param = new Dictionary<string, string>();
                param.Add("CpnID",ob.CpnID);
                param.Add("Port", ob.Area);
                param.Add("Typ", "0");
                param.Add("Titles", titles);
                param.Add("ExtendMsg", extendmsg);
                var resmsg = Common.HttpHelper.Post(address + "xml/Offline/SendUpdateNotice", param);

                // The throttle flag is set after the post regardless of what the notice service
                // answered.
                DataCache.SetCache(ob.Area ?? "", "send", TimeSpan.FromMinutes(1));
            }

        }

        public static void SendEmailERROR(string subject, string contentmessage)
        {
            try
            {
                var values = new object[] { new { tag = "markdown", content = contentmessage + "<at id=all></at>\n" } };
                // The card object is serialized once here and then again inside the outer payload,
                // so the card field is sent as a JSON string.
                var card = JsonConvert.SerializeObject(new { config = new { wide_screen_mode = true }, header = new { title = new { tag = "plain_text", content = subject ?? "" }, template = "lark_md" }, elements = values });
                var valuesnew = new { msg_type = "interactive", card = card };

                var jsonTextnew = JsonConvert.SerializeObject(valuesnew);

                // Any failure is only logged; callers never see an alert that did not go out.
                FastPost("https://open.feishu.cn/open-apis/bot/v2/hook/YOUR_WEBHOOK_TOKEN", jsonTextnew, ContentType: "application/json");
            }
            catch (Exception ex)
            {
                Common.LoggerHelper.Log("飞书消息异常", "SendFsMessage飞书消息异常" + ex.Message + ex.InnerException?.Message + ",ip: " + Common.IPHelper.getIPAddr() + @"==================== ");
            }
        }

        /// <summary>
        /// Fire-and-forget POST: the response body is read and discarded, and every exception,
        /// including HTTP errors, is swallowed.
        /// </summary>
        public static void FastPost(string Url, string postDataStr, Dictionary<string, string> headervalue = null, string ContentType = "application/x-www-form-urlencoded")
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(postDataStr);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(Url);
                webRequest.Method = "POST";
                webRequest.ContentType = ContentType;
                // ContentLength must match the UTF-8 byte count, not the string length, or
                // multibyte text such as Chinese would be cut off.
                webRequest.ContentLength = bytes.Length;

                #region v1.2 add
                if (headervalue != null)
                {
                    foreach (KeyValuePair<string, string> kv in headervalue)
                    {
                        webRequest.Headers.Add(kv.Key, kv.Value);
                    }
                }
                #endregion

                Stream requestStream = webRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);

                requestStream.Close();
                Stream responseStream = null;
                try
                {
                    HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                    responseStream = webResponse.GetResponseStream();
                }
                catch (WebException webex)
                {
                    throw webex;
                }

                StreamReader sr = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
                string code = sr.ReadToEnd();
                sr.Close();
                responseStream.Close();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Stops and restarts the local Windows service named "Redis", blocking without a timeout
        /// until each state is reached; the process needs rights to control that service.
        /// </summary>
        public static string RedisOn()
        {
            // 设置要重启的服务名称
            string serviceName = "Redis";
            // 创建ServiceController实例
            ServiceController sc = new ServiceController(serviceName);
            try
            {
                // 停止Redis服务
                sc.Stop();
                // 等待服务停止
                sc.WaitForStatus(ServiceControllerStatus.Stopped);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RedisLog", "服务 " + serviceName + " 已停止。");
                // 启动Redis服务
                sc.Start();
                // 等待服务启动
                sc.WaitForStatus(ServiceControllerStatus.Running);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RedisLog", "服务 " + serviceName + " 已重启。");
                return "服务 " + serviceName + " 已重启。";
            }
            catch (InvalidOperationException ioe)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RedisLog", "无法访问服务: " + ioe.Message);
                return "无法访问服务: " + ioe.Message + ioe.InnerException?.Message;
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RedisLog", "发生错误: " + ex.Message);
                return "发生错误: " + ex.Message + ex.InnerException?.Message;
            }
        }
        public void UpdateOrderstate(string orderno, Common.Enums.Enum_PayStatuss payStatuss)
        {
        }
        /// <summary>
        /// Loads the DES-encrypted account config stored under the key "cpnid_port"; isonline "0"
        /// refreshes a missing entry through CheckAct, and any other value through CheckActNotMac.
        /// </summary>
        public static PayModel.ActCfg GetActCfg(string cpnid, string port, string isonline)
        {
            Stopwatch sty = new Stopwatch();
            sty.Start();
            PayModel.ActCfg actCfg = null;
            if (string.IsNullOrEmpty(cpnid) || string.IsNullOrEmpty(port))
            {
                throw new PayModel.CommonPayModel.CustomException("当前支付没有传递企业代码或者区域代码,无法进行支付,请联系收银机相关人员处理");
            }
            Utility.StackExchangeRedis.CsRedisHelper cs = new Utility.StackExchangeRedis.CsRedisHelper(dbnum: 13);
            // Read once here; when the key is missing the refresh below is expected to write it,
            // and the key is then read again.
            string json = cs.StringGet(cpnid + "_" + port);
            if (isonline == "0")
            {
                if (string.IsNullOrEmpty(json))
                {
                    AcctHelper acctHelper = new AcctHelper();
                    acctHelper.CheckAct(cpnid, port);

                    // If the refresh wrote nothing, the second read is empty as well and
                    // decryption or deserialization fails here.
                    actCfg = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.ActCfg>(
                        Common.DESEncrypt.DecryptByDES(
                            new Utility.StackExchangeRedis.CsRedisHelper(dbnum: 13).StringGet(cpnid + "_" + port),
                            Common.Const.DESKEY));
                }
                else
                {
                    actCfg = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.ActCfg>(
                        Common.DESEncrypt.DecryptByDES(json, Common.Const.DESKEY));

                    // Guards against a cached config belonging to another company or port; the
                    // freshly loaded branch does not run this check.
                    if (actCfg.Port != port || actCfg.ERPCpnId != cpnid)
                    {
                        throw new PayModel.CommonPayModel.CustomException("当前传递的企业编号或者区域代码不对 无法进行支付");
                    }
                }

            }
            else
            {
                if (string.IsNullOrEmpty(json))
                {
                    AcctHelper acctHelper = new AcctHelper();
                    acctHelper.CheckActNotMac(cpnid, port);

                    actCfg = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.ActCfg>(
                        Common.DESEncrypt.DecryptByDES(
                            new Utility.StackExchangeRedis.CsRedisHelper(dbnum: 13).StringGet(cpnid + "_" + port),
                            Common.Const.DESKEY));
                }
                else
                {
                    actCfg = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.ActCfg>(
                        Common.DESEncrypt.DecryptByDES(json, Common.Const.DESKEY));

                    if (actCfg.Port != port || actCfg.ERPCpnId != cpnid)
                    {
                        throw new PayModel.CommonPayModel.CustomException("当前传递的企业编号或者区域代码不对 无法进行支付");
                    }
                }
            }
            sty.Stop();
            return actCfg;
        }
    }
}
