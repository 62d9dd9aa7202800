/*
 * Handles a pay request. It reads an optional payRcdjson from the query string or form, logs the
 * inputs and maps some Auth_type values to fixed codes. When Yun is "1" and a pay URL is
 * configured, the whole request goes to WebPosPay. Otherwise it goes to WxPay, the call is timed,
 * and the returned QueryRecord gets response time, status, message, config file name and pay
 * nodes. Both paths pass the result through AppendPaySwitch and log it unless Extparms is
 * "hb_unwest".
 */
using Common;
using Common.Enums;
using crypto;
using Newtonsoft.Json;
using PayModel.DBPayModel;
using System;
using System.Diagnostics;
using System.Xml;

using NORVADEX.Pay.EvroLin.PayRecord;

namespace PayBLL
{
    public partial class PayWebSubmit : PayModel.Base.PayBase
    {
        /// <summary>
        /// 刷卡支付
        /// </summary>
        /// <returns></returns>
        public override string Inquire()
        {
            // Any exception while reading the request, for example when there is no current HTTP
            // context, is swallowed and payRcdjson keeps its earlier value.
            try
            {
                // The query string wins, and the form is read only when the query value is null or
                // empty.
                if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.QueryString["payRcdjson"]))
                {
                    this.payRcdjson = System.Web.HttpContext.Current.Request.QueryString["payRcdjson"];
                }
                else if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Form["payRcdjson"]))
                {
                    this.payRcdjson = System.Web.HttpContext.Current.Request.Form["payRcdjson"];
                }
            }
            catch (Exception ex)
            {
            }
            // This line string is used only for the input log below.
            var inputstr = "Auth_type：" + Auth_type + "--orderid:" + OrderId + "--Pay_nd:" + Pay_nd + "--subject:" + Subject + "--money:" + Money + "--authcode:" + Auth_code + "--organ:" + Rec_organ + "--device:" + Rec_device + "--man:" + Rec_man + "--payRcdjson:" + payRcdjson
                + "--goodsinfo:" + Goods_info + "---Port:" + Area + "--CpnId:" + CpnId;

            // The same "hb_unwest" check also guards both result logs, so such calls are never
            // logged here.
            if (this.Extparms != "hb_unwest")
            {
                LoggerHelper.PayLog("Inquire_Params_InStr", inputstr);
            }

            // The match is on a substring anywhere in Auth_type, so for example "XX00124YY"
            // becomes "0100124018". The "00124" check runs first.
            if (Auth_type.Contains("00124"))
            {
                Auth_type = "0100124018";
            }
            else if (Auth_type.Contains("00126"))
            {
                Auth_type = "0100126018";
            }

            // Substring throws if Auth_type has fewer than two characters.
            var autype = Auth_type.Substring(0, 2);

            //添加支付配置文件名
            var filename = "";

            // The delegates below assign this. In the local path its PayChannel description is
            // added to the returned result.
            CpnActMchinRcd cpnmchinacctrlt = null;

            // A null PayUrl becomes empty, so the remote branch is skipped.
            var payUrl = CustomParameterHelper.PayUrl ?? "";

            // In the remote branch the whole request is forwarded and no QueryRecord is updated
            // here.
            if (Yun == "1" && !string.IsNullOrEmpty(payUrl))
            {
                var retrn_result = "";

                var stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start(); //  开始监视代码运行时间
                // A failure is reported by setting tip.Success to false. The message and data then
                // come from the response.
                var resultMess = new TipResult().RunWithTry(tip =>
                {
                    var response = WebPosPay(CustomParameterHelper.PayUrl, this.Yun, this.Auth_type, this.OrderId, this.Pay_nd, this.Subject, this.Money
                   , this.Auth_code, this.Rec_organ, this.Rec_device, this.Rec_man, this.Goods_info, this.Extparms, CpnId
                   , this.Area, Terminal, this.tradetype, this.NotifyURL, this.Returnurl, Ip, ExtensionData);
                    cpnmchinacctrlt = response.cpnMchinAcctRlt;
                    retrn_result = response.result;
                    if (!response.success)
                    {
                        // The response's result text is preferred as the failure message, and
                        // errermssage is used only when result is empty.
                        if (!string.IsNullOrEmpty(response.result))
                        {
                            tip.Success = false;
                            tip.Message = response.result;
                            tip.Data = response.result;
                        }
                        else
                        {
                            tip.Success = false;
                            tip.Message = response.errermssage;
                            tip.Data = response.errermssage;
                        }
                    }
                });
                stopwatch.Stop(); //  停止监视

                //非正常结果要处理下
                retrn_result = AppendPaySwitch(retrn_result, resultMess);

                if (this.Extparms != "hb_unwest")
                {
                    LoggerHelper.PayLog("Inquire_Result_OutStr_OnLine", "orderid:" + OrderId + "--Pay_nd" + Pay_nd + "--subject:" + Subject + "--money:" + Money + "--authcode:" + Auth_code + "--organ:" + Rec_organ + "--device:" + Rec_device + "--man:" + Rec_man
                         + "--goodsinfo:" + Goods_info + "---\n result:" + retrn_result + resultMess.Message);
                }

                return retrn_result;
            }

            var webresult = "";

            // The delegate fills these locals, and the code after the call reads them.
            QueryRecord queryRecord = null;
            XmlDocument doc = new XmlDocument();
            System.Diagnostics.Stopwatch stopwatchx = new System.Diagnostics.Stopwatch();
            stopwatchx.Start(); //  开始监视代码运行时间
            bool isteturn = false;
            string ordertime = "";

            string actid = "";
            string bancrd = "";

            var resultMessx = new TipResult().RunWithTry(tip =>
            {
                var webres = WxPay(this.Auth_type, this.OrderId, this.Pay_nd, this.Subject, this.Money, this.Auth_code
                    , this.Rec_organ, this.Rec_device, this.Rec_man, this.Goods_info, platform.ONILINEWUERP, CpnId, Area, Terminal,null,
                    tradetype, NotifyURL, Returnurl, Ip, ExtensionData);

                //商户银行账户匹配
                cpnmchinacctrlt = webres.cpnMchinAcctRlt;
                queryRecord = webres.PrQueryRecord;
                filename = webres.filename;
                webresult = webres.result;

                // A failure with a null result returns errermssage as data. Any other failure
                // returns the raw result as data with errermssage as the message.
                if (webres == null || (!webres.success && webres.result == null))
                {
                    tip.Success = false;
                    tip.Message = webres == null ? "" : webres.errermssage;
                    tip.Data = webres == null ? "" : webres.errermssage;
                    return;
                }
                else if (!webres.success) //其他错误
                {
                    tip.Success = false;
                    tip.Message = webres.errermssage;
                    tip.Data = webres.result;
                    return;
                }

                try
                {
                    // The activity_id and code nodes are read from the result. A parse error here
                    // is only logged and does not mark the call as failed.
                    actid = GetXmlNode(webres.result, "activity_id");
                    bancrd = GetXmlNode(webres.result, "code");
                }
                catch (Exception ex)
                {
                    LoggerHelper.PayLog("pay_info_Node", ex.ToString() + ex.StackTrace);
                }
            });
            stopwatchx.Stop(); //  停止监视

            // queryRecord is assigned inside the delegate; if WxPay throws before that assignment,
            // queryRecord is still null here and the record fields are skipped.
            if (queryRecord != null)
            {
                // ElapsedMilliseconds is a long, and Convert.ToInt32 throws if it exceeds
                // int.MaxValue.
                queryRecord.ResTimes = Convert.ToInt32(stopwatchx.ElapsedMilliseconds);
                //保存支付记录
                queryRecord.Stt = resultMessx.Success ? queryRecord.Stt : Enum_PayStatuss.Exception;
                // On success the message set by WxPay is kept, or the raw result is used when it
                // is empty. On failure the tip message is used.
                queryRecord.Msg = resultMessx.Success ? (String.IsNullOrEmpty(queryRecord.Msg) ? webresult : queryRecord.Msg) : resultMessx?.Message;
                queryRecord.ActCfg = filename;
            }

            var result = "";

            //增加cpnid商户号返回给调用方
            webresult = getresult(webresult, cpnmchinacctrlt == null ? null : EnumHelper.GetDescription(cpnmchinacctrlt.PayChannel), "", "", "");

            // On success the caller gets the result with the channel added, and its pay_info and
            // payment nodes are copied onto the record.
            if (resultMessx.Success) //没有异常
            {
                queryRecord.Payinfo = GetXmlNode(webresult, "pay_info");
                queryRecord.Payment = GetXmlNode(webresult, "payment");
                result = webresult;
            }
            else
            {
                // On failure the caller gets tip.Data, which holds errermssage or the raw result
                // depending on the failure case above.
                result = resultMessx.Data;
            }

            //非正常结果要处理下
            result = AppendPaySwitch(result, resultMessx);
            if (this.Extparms != "hb_unwest")
            {
                LoggerHelper.PayLog("Inquire_Result_OutStr", "orderid:" + OrderId + "--Pay_nd" + Pay_nd + "--subject:" + Subject + "--money:" + Money + "--authcode:" + Auth_code + "--organ:" + Rec_organ + "--device:" + Rec_device + "--man:" + Rec_man
                  + "--goodsinfo:" + Goods_info + "---\n result:" + result + resultMessx.Message);
            }

            // The result returned here has already passed through AppendPaySwitch, as in the
            // remote branch.
            return result;
        }
    }
}
