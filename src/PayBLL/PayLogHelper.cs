/*
 * Reads and updates payment records and DES-encrypted account configs kept in Redis database 13,
 * sends throttled update notices and chat alerts over HTTP, restarts a local Windows service, and
 * routes payment requests to channel submitters. The pay-code entry points convert amount strings
 * to integer fen with ToFen, build a PayWebSubmit and pass it to SubmitPay. SubmitPay copies the
 * record, account, card and account relation back into the caller's ref arguments whether or not
 * the submit succeeds. The face-payment entry points call the supplied faceInfo delegate through
 * FacePay, which turns an unsuccessful TipResult into an exception. GetActCfg requires both a
 * company code and a port, and asks AcctHelper to refresh the config when its Redis key is empty.
 */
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
                // A new helper is created on every call, pointed at database 13. UpdateOrderstate
                // writes order records to this database, and GetActCfg reads account configs from
                // it.
                Utility.StackExchangeRedis.CsRedisHelper cs = new Utility.StackExchangeRedis.CsRedisHelper(dbnum: 13);
                // Returns null when the order is missing or the read fails; callers must treat
                // null as "no record".
                PayRecord Recs = cs.StringGet<PayRecord>(orderid);

             
                sty.Stop();
                return Recs;


            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The inner exception and stack trace are
                // dropped.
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
            try
            {
                // The lookup is keyed by company, area and order number together, so the same
                // order number under another area is a different order.
                var order = new PayRecord().QueryOrderMyswl(cpnid, area, orderid);
                // An order that exists but has no account in Act is treated the same as a missing
                // one. In both cases msg is left unchanged, so callers cannot rely on msg to tell
                // the two apart.
                if (order == null || string.IsNullOrEmpty(order.Act))
                {
                    return null;
                }
                // The stored PayChannel text must match an Enum_ChannelType member name
                // (case-sensitive) or its number. Anything else, including null, makes Enum.Parse
                // throw, and control goes to the catch, which sets msg.
                return new PayModel.DBPayModel.CpnActMchinRcd
                {
                    PayTyp = order.PayTyp,
                    PayChannel = (Common.Enums.Enum_ChannelType)Enum.Parse(typeof(Common.Enums.Enum_ChannelType), order.PayChannel),
                    ActCfg = order.ActCfg,
                    Act = order.Act,
                    CpnID = order.CpnID
                };
            }
            catch (Exception ex)
            {
                // msg is how the caller learns the failure reason; on this path the method still
                // returns null.
                msg = ex.Message;
                LoggerHelper.Log("RedActToMysql：", "读取mysql订单异常：" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Sends at most one notice per Area per minute: the Area key acts as a throttle flag, and
        /// a null Area shares the empty-string key.
        /// </summary>
        public static void SendEmail(string titles, string extendmsg, PayRecordHelp ob)
        {
            // ob must not be null, since its Area is read before anything else. Example: two calls
            // for Area "A" within one minute send a single notice, while a call for Area "B" in
            // that same minute still sends, because each Area has its own cache key.
            if (DataCache.GetCache(ob.Area ?? "") == null)
            {
                // Throws when EvroLinUpLogAddress is unset, because Split is called on the setting
                // without a null check.
                var addrs = ConfigurationManager.AppSettings.Get("EvroLinUpLogAddress").Split(',').ToList();
                var address = addrs.FirstOrDefault();
                // The first configured address is used only when DEBUG is exactly the string
                // "true". Any other value, including an unset one, posts to the fixed pay API host
                // instead.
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
                // The receiving endpoint gets the Area under the name Port, and Typ is fixed at
                // "0" for every notice sent here.
                param.Add("Port", ob.Area);
                param.Add("Typ", "0");
                param.Add("Titles", titles);
                param.Add("ExtendMsg", extendmsg);
                // The base address must end with a slash, because the path is appended without
                // one. The response in resmsg is not inspected.
                var resmsg = Common.HttpHelper.Post(address + "xml/Offline/SendUpdateNotice", param);

                // The throttle flag is set after the post regardless of what the notice service
                // answered.
                DataCache.SetCache(ob.Area ?? "", "send", TimeSpan.FromMinutes(1));
            }

        }

        /// <summary>
        /// Posts an interactive card to a chat bot webhook. The at tag appended to the content
        /// addresses all members of the group, and the subject becomes the plain-text card title.
        /// </summary>
        public static void SendEmailERROR(string subject, string contentmessage)
        {
            try
            {
                // The markdown element holds the message body followed by a newline, so the
                // mention appears at the end of the text.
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
                // FastPost swallows its own errors, so this catch is reached only for failures
                // before the post, such as serialization. The log adds the inner exception text
                // and the local IP to show which machine failed.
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
                // Headers are added exactly as given. WebHeaderCollection.Add throws for
                // restricted headers such as Content-Type, and that exception is swallowed below,
                // so in that case the request is never sent.
                if (headervalue != null)
                {
                    foreach (KeyValuePair<string, string> kv in headervalue)
                    {
                        webRequest.Headers.Add(kv.Key, kv.Value);
                    }
                }
                #endregion

                // The whole body is written and the stream closed before GetResponse is called.
                Stream requestStream = webRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);

                requestStream.Close();
                Stream responseStream = null;
                try
                {
                    // HttpWebRequest raises a WebException for non-success status codes, so an
                    // error response never reaches the reader below.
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
            // Stop throws InvalidOperationException when the service does not exist or is already
            // stopped. That exception is caught below, and the service is then not started.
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
                // The same text is both logged and returned, so a caller can show it directly.
                return "服务 " + serviceName + " 已重启。";
            }
            catch (InvalidOperationException ioe)
            {
                // The returned text joins the message with the inner exception's message, which
                // may be empty when there is none.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RedisLog", "无法访问服务: " + ioe.Message);
                return "无法访问服务: " + ioe.Message + ioe.InnerException?.Message;
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RedisLog", "发生错误: " + ex.Message);
                return "发生错误: " + ex.Message + ex.InnerException?.Message;
            }
        }
        /// <summary>
        /// 更新 Redis 13 库里订单支付记录的状态（没有记录时不处理）
        /// </summary>
        public void UpdateOrderstate(string orderno, Common.Enums.Enum_PayStatuss payStatuss)
        {
            try
            {
                Utility.StackExchangeRedis.CsRedisHelper cs = new Utility.StackExchangeRedis.CsRedisHelper(dbnum: 13);
                PayRecord rec = cs.StringGet<PayRecord>(orderno);
                // A missing record is not recreated, so the status change is dropped without any
                // log entry.
                if (rec != null)
                {
                    rec.Stt = payStatuss;
                    // The record is stored again with a new expiry of 1 to 9 minutes, because
                    // Random.Next excludes its upper bound. After any status update the record
                    // therefore expires within that window, whatever lifetime it had before.
                    cs.StringSet<PayRecord>(orderno, rec, TimeSpan.FromMinutes(new Random().Next(1, 10)));
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.Log("UpdateOrderstate：", "更新订单状态异常：" + ex.Message);
            }
        }
        #region 支付
        /// <summary>
        /// 微信付款码支付：按请求选账户并调用渠道（SubmitPay），支付代码取 pr.Auth_type
        /// </summary>
        public static string QRcodeSkipWeChatrPay(string IsOnline, string Auth_code, string money, string discountableMoney, string Rec_organ, string Rec_device, string Rec_man, string Subject, string OrderId, string NotifyURL, string Goods_info, string CpnId, string Area, string vercertificate_count, ref string actid, ref string bancrd, ref PayRecord pr, string isasyn, ref DynamoDB.CpnActMchinRcd cpnMchinAcctRlt)
        {
            // Amounts arrive as strings in fen: ToFen turns "1250" into 1250 and "12.50" into 0. A
            // null isasyn is sent as "0", meaning synchronous in the PayWebSubmit call.
            var ann = new PayWebSubmit(pr.Auth_type, OrderId, Subject, ToFen(money), ToFen(discountableMoney), Auth_code, Rec_organ, Rec_device, Rec_man, Goods_info, CpnId, Area, isasyn ?? "0", vercertificate_count) { NotifyURL = NotifyURL, IsOnline = IsOnline };
            return SubmitPay(ann, ref actid, ref bancrd, ref pr, ref cpnMchinAcctRlt);
        }
        /// <summary>
        /// 支付宝付款码支付（可优惠金额即订单金额）
        /// </summary>
        public static string QRcodeSkipAliPay(string IsOnline, string Auth_code, string money, string Rec_organ, string Rec_device, string Rec_man, string Subject, string OrderId, string NotifyURL, string Goods_info, string CpnId, string Area, ref string actid, ref string bancrd, ref PayRecord pr, ref DynamoDB.CpnActMchinRcd cpnMchinAcctRlt)
        {
            var ann = new PayWebSubmit(pr.Auth_type, OrderId, Subject, ToFen(money), ToFen(money), Auth_code, Rec_organ, Rec_device, Rec_man, Goods_info, CpnId, Area) { NotifyURL = NotifyURL, IsOnline = IsOnline };
            return SubmitPay(ann, ref actid, ref bancrd, ref pr, ref cpnMchinAcctRlt);
        }
        /// <summary>
        /// 其余渠道支付；auth_type 为空时取 pr.Auth_type
        /// </summary>
        public static string PayResult(string IsOnline, string Auth_code, string OrderId, string money, string Rec_organ, string Rec_device, string discountableMoney, string Subject, string Goods_info, string Stall_rate, string auth_type, string NotifyURL, string extparms, string Rec_man, string CpnId, string Area, string isasyn, string paykey, string payRcdjson, string certificateID, string RichGoodsCode, ref PayRecord pr, ref DynamoDB.CpnActMchinRcd cpnMchinAcctRlt)
        {
            // An empty or null auth_type falls back to the pay code stored on pr. Extparms
            // receives "" for null, but Description receives extparms unchanged and so may be
            // null.
            var ann = new PayWebSubmit(string.IsNullOrEmpty(auth_type) ? pr.Auth_type : auth_type, OrderId, Subject, ToFen(money), ToFen(discountableMoney), Auth_code, Rec_organ, Rec_device, Rec_man, Goods_info, CpnId, Area, isasyn ?? "0")
            {
                NotifyURL = NotifyURL,
                Stall_rate = Stall_rate,
                Extparms = extparms ?? "",
                Description = extparms,
                paykey = paykey,
                payRcdjson = payRcdjson,
                certificateID = certificateID,
                RichGoodsCode = RichGoodsCode,
                IsOnline = IsOnline
            };
            // Locals stand in for the account and card ref outputs, so this entry point does not
            // hand them back to its caller.
            string actid = "", bancrd = "";
            return SubmitPay(ann, ref actid, ref bancrd, ref pr, ref cpnMchinAcctRlt);
        }
        /// <summary>
        /// 在支付上下文里提交渠道支付，带回支付流水、账户和结算卡（失败时也带回，供记录与熔断）
        /// </summary>
        private static string SubmitPay(PayWebSubmit ann, ref string actid, ref string bancrd, ref PayRecord pr, ref DynamoDB.CpnActMchinRcd cpnMchinAcctRlt)
        {
            // A null pr is replaced with a new record so the submitter always has one to fill in.
            // The caller's pr then receives that new record in the finally block.
            ann.pr = pr ?? new PayRecord();
            try
            {
                return ann.SubmitPay();
            }
            finally
            {
                // Running in finally means the outputs are copied even when SubmitPay throws, and
                // the exception then continues to the caller unchanged.
                pr = ann.pr;
                cpnMchinAcctRlt = ann.cpnMchinAcctRlt;
                actid = ann.actid;
                bancrd = ann.bancrd;
            }
        }
        private static int ToFen(string money)
        {
            int fen;
            // Example: "300" gives 300, while "3.00", "", null or a value above int.MaxValue all
            // give 0 instead of an error.
            return int.TryParse(money, out fen) ? fen : 0;
        }
        #endregion
        #region 刷脸
        /// <summary>
        /// 微信刷脸（isFace=false 为静默刷脸），支付代码取 pr.Auth_type
        /// </summary>
        public static string FaceCodeWeChatPay(string IsOnline, string Auth_code, string OrderId, string money, string discountableMoney, string Subject, string Goods_info, string Rec_organ, string Rec_device, string Rec_man, Func<string, string, int, int, string, string, string, string, string, string, TipResult> faceInfo, bool isFace, string CpnId, string Area, ref PayRecord pr, ref DynamoDB.CpnActMchinRcd cpnMchinAcctRlt)
        {
            Common.LoggerHelper.PayLog("FaceCodeWeChatPay", "orderid:" + OrderId + (isFace ? "--刷脸" : "--静默刷脸"));
            // Both face modes take the same FacePay call; isFace only changes the log line above.
            return FacePay(faceInfo, OrderId, Subject, money, discountableMoney, Auth_code, Rec_organ, Rec_device, Rec_man, Goods_info, pr);
        }
        /// <summary>
        /// 支付宝刷脸
        /// </summary>
        public static string FaceCodeAliPay(string IsOnline, string Auth_code, string OrderId, string money, string Subject, string Goods_info, string Rec_organ, string Rec_device, string Rec_man, Func<string, string, int, int, string, string, string, string, string, string, TipResult> faceInfo, string CpnId, string Area, ref PayRecord pr, ref DynamoDB.CpnActMchinRcd cpnMchinAcctRlt)
        {
            return FacePay(faceInfo, OrderId, Subject, money, money, Auth_code, Rec_organ, Rec_device, Rec_man, Goods_info, pr);
        }
        /// <summary>
        /// 银联刷脸
        /// </summary>
        public static string FaceCodeSZUnPay(string IsOnline, string Auth_code, string OrderId, string money, string Subject, string Goods_info, string Rec_organ, string Rec_device, string Rec_man, Func<string, string, int, int, string, string, string, string, string, string, TipResult> faceInfo, string CpnId, string Area, ref PayRecord pr, ref DynamoDB.CpnActMchinRcd cpnMchinAcctRlt)
        {
            return FacePay(faceInfo, OrderId, Subject, money, money, Auth_code, Rec_organ, Rec_device, Rec_man, Goods_info, pr);
        }
        /// <summary>
        /// 其余渠道刷脸
        /// </summary>
        public static string FaceCodePay(string IsOnline, string Auth_code, string OrderId, string money, string Subject, string Goods_info, string Rec_organ, string Rec_device, string Rec_man, Func<string, string, int, int, string, string, string, string, string, string, TipResult> faceInfo, string CpnId, string Area, ref PayRecord pr, ref DynamoDB.CpnActMchinRcd cpnMchinAcctRlt)
        {
            return FacePay(faceInfo, OrderId, Subject, money, money, Auth_code, Rec_organ, Rec_device, Rec_man, Goods_info, pr);
        }
        /// <summary>
        /// 调用刷脸支付（PayWebSubmit.FaceInfo），返回渠道结果；失败抛出其信息
        /// </summary>
        private static string FacePay(Func<string, string, int, int, string, string, string, string, string, string, TipResult> faceInfo, string OrderId, string Subject, string money, string discountableMoney, string Auth_code, string Rec_organ, string Rec_device, string Rec_man, string Goods_info, PayRecord pr)
        {
            // The delegate receives amounts already converted to fen and the pay code from
            // pr.Auth_type. Unlike SubmitPay, this method has no fallback for a null pr.
            TipResult tip = faceInfo(OrderId, Subject, ToFen(money), ToFen(discountableMoney), pr.Auth_type, Auth_code, Rec_organ, Rec_device, Rec_man, Goods_info);
            if (!tip.Success)
            {
                // A failed result becomes a plain Exception carrying only the result's Message.
                // Exceptions thrown inside the delegate propagate with their own type.
                throw new Exception(tip.Message);
            }
            return tip.Data;
        }
        #endregion
        /// <summary>
        /// Loads the DES-encrypted account config stored under the key "cpnid_port"; isonline "0"
        /// refreshes a missing entry through CheckAct, and any other value through CheckActNotMac.
        /// </summary>
        public static PayModel.ActCfg GetActCfg(string cpnid, string port, string isonline)
        {
            Stopwatch sty = new Stopwatch();
            sty.Start();
            PayModel.ActCfg actCfg = null;
            // Both codes are checked before Redis is touched, so an empty value fails fast with a
            // CustomException.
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
                    // CheckAct is expected to write the encrypted config under the same
                    // "cpnid_port" key that is read again on the next line.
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
                    // The stored value must decrypt with the shared DESKEY into the JSON of an
                    // ActCfg. A corrupt entry throws here, and this method does not catch it.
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
                // This branch follows the same read, refresh and check sequence as the branch
                // above, differing only in which AcctHelper refresh it calls.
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

                    // The comparison is exact and case-sensitive: a request with port "A01" is
                    // rejected against a stored "a01".
                    if (actCfg.Port != port || actCfg.ERPCpnId != cpnid)
                    {
                        throw new PayModel.CommonPayModel.CustomException("当前传递的企业编号或者区域代码不对 无法进行支付");
                    }
                }
            }
            sty.Stop();
            // Nothing in this method is caught, so Redis, refresh, decryption and mismatch
            // failures all reach the caller.
            return actCfg;
        }
    }
}
