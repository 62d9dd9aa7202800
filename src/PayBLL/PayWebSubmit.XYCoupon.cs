/*
 * Wraps five remote member and coupon operations: balance query, coupon verify, rollback, discount
 * calculation and coupon check. Each public method follows the same path. It logs its inputs,
 * starts a stopwatch, and runs a lambda through TipResult.RunWithTry. The lambda resolves the
 * account configuration with GetXYfilename, builds a new XYPay.Submit from it and keeps the
 * InnerXml of the reply. The method then returns that XML on success, or a fixed WU_ROOT error
 * envelope carrying tipResult.Message, and logs the outcome with the elapsed milliseconds.
 */
using System;
using System.Web;
using System.Web.Security;
using Common;
using Common.Enums;
using PayModel;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.NoPay;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Services;
using System.Security.Cryptography;
using PayBLL.AliPay;
using System.Net.Http.Headers;
using System.Net.Http;
using DynamoDB;
using LamicSdk;
using Microsoft.CSharp.RuntimeBinder;

namespace PayBLL
{
    public partial class PayWebSubmit : PayModel.Base.PayBase
    {
        /// <summary>
        /// Static, so every PayWebSubmit instance shares this one Random object instead of creating
        /// its own per call.
        /// </summary>
        private static readonly System.Random _random = new System.Random();

        #region 余额查询



        /// <summary>
        /// 会员余额查询
        /// </summary>
        public string XYBalanceQuery(string mobile)
        {
            // Written before any lookup or remote call, so an entry record exists even when the
            // work below fails.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYBalanceQuery_Params_InStr", "禾润会员余额查询--mobile:" + mobile);
            

            // Declared outside the lambda so the closure can receive it as GetXYfilename's out
            // argument; the method reads nothing from it afterwards.
            DynamoDB.CpnActMchinRcd cpnMchinAcctRlt = null;
            // Stopped right after RunWithTry returns, so the time logged as 支付时间 covers the
            // account lookup and the remote call but not building the error envelope or logging.
            System.Diagnostics.Stopwatch w_submit = new System.Diagnostics.Stopwatch();
            w_submit.Start();
            string return_result = "";
            // After this call the method relies on tipResult.Success and tipResult.Message to
            // choose between the remote XML and the error envelope.
            TipResult tipResult = new TipResult().RunWithTry((x) =>
            {
                // Set first so a lambda that runs to the end counts as success; return_result is
                // assigned only on the last statement, so any earlier throw leaves it as "".
                x.Success = true;
                System.Diagnostics.Stopwatch w_GetAct = new System.Diagnostics.Stopwatch();
                w_GetAct.Start();

                // The returned ActCfg string is what configures the XYPay client below; the record
                // itself goes no further.
                string actcfg_xyFilename = GetXYfilename(out cpnMchinAcctRlt);


                w_GetAct.Stop();
                // A fresh Submit is built for every request from the looked-up configuration, and
                // the reply document's InnerXml is returned to the caller unchanged.
                return_result = new PayBLL.XYPay.Submit(actcfg_xyFilename).BalanceQuery(mobile).InnerXml;

            });
            w_submit.Stop();
            string return_result_wuFormat = "";
            // For example, a successful query passes the remote XML straight through, while a
            // failure with Message "timeout" yields the envelope below with MESSAGE set to
            // timeout.
            if (tipResult.Success)
            {
                return_result_wuFormat = return_result;
            }
            else
            {
                // The failure reply keeps the WU_ROOT/BODY/HEAD shape with TYPE REMOTEACCESS, CODE
                // 200 and TITLE 系统错误, so callers parse success and failure through the same root;
                // only MESSAGE varies.
                return_result_wuFormat = "<WU_ROOT><BODY><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + tipResult.Message + "</MESSAGE></HEAD></BODY></WU_ROOT>";
            }

            // Logs both the returned string and tipResult.Message, so a failure's text appears
            // twice: inside the envelope and on its own line.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYBalanceQuery_Result_OutStr", "mobile:" + mobile + "---\n result:" + return_result_wuFormat + "\n" + tipResult.Message + "\n支付时间：" + w_submit.ElapsedMilliseconds.ToString());

            return return_result_wuFormat;
        }

        /// <summary>
        /// 优惠券核销
        /// </summary>
        /// <param name="code">优惠券号码</param>
        /// <param name="transaction_id">交易流水号</param>
        /// <param name="use_discount">使用优惠券金额</param>
        /// <param name="operat">操作员</param>
        /// <param name="organ">机构</param>
        public string XYCouponVerify(string code, string transaction_id, int use_discount,  string operat ,string organ)
        {
            // The entry log records code, amount, transaction id and operator; organ is passed on
            // to the remote call but not logged.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYCouponVerify_Params_InStr", "禾润优惠券核销--code:" + code + "--use_discount:" + use_discount.ToString() + "--transaction_id:" + transaction_id + "--operat:" + operat);


            DynamoDB.CpnActMchinRcd cpnMchinAcctRlt = null;
            System.Diagnostics.Stopwatch w_submit = new System.Diagnostics.Stopwatch();
            w_submit.Start();
            string return_result = "";
            // Same lookup, call and fallback sequence as XYBalanceQuery; only the remote operation
            // and the logged fields differ.
            TipResult tipResult = new TipResult().RunWithTry((x) =>
            {
                x.Success = true; // 初始化为成功，后一部分操作执行失败时置为false
                System.Diagnostics.Stopwatch w_GetAct = new System.Diagnostics.Stopwatch();
                w_GetAct.Start();

                string actcfg_xyFilename = GetXYfilename(out cpnMchinAcctRlt);


                w_GetAct.Stop();
                // use_discount is forwarded as the int received; no range or sign check is made at
                // this level.
                return_result = new PayBLL.XYPay.Submit(actcfg_xyFilename).CouponVerify(code, transaction_id, use_discount,operat,organ).InnerXml;

            });
            w_submit.Stop();
            string return_result_wuFormat = "";
            if (tipResult.Success)
            {
                return_result_wuFormat = return_result;
            }
            else
            {
                return_result_wuFormat = "<WU_ROOT><BODY><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + tipResult.Message + "</MESSAGE></HEAD></BODY></WU_ROOT>";
            }

            // Repeats the input fields next to the result so a single log line ties a verification
            // reply to its coupon and transaction.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYCouponVerify_Result_OutStr", "code:" + code + "--use_discount:" + use_discount.ToString() + "--transaction_id:" + transaction_id + "--operat:" + operat + "---\n result:" + return_result_wuFormat + "\n" + tipResult.Message + "\n支付时间：" + w_submit.ElapsedMilliseconds.ToString());

            return return_result_wuFormat;
        }

        /// <summary>
        /// 优惠券撤销/冲正
        /// 
        /// </summary>
        /// <param name="code">优惠券号码</param>
        /// <param name="operat">操作员</param>
        public string XYCouponRollback(string code, string operat)
        {
            // A rollback identifies the coupon only by code and operator; it takes no amount or
            // transaction id.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYCouponRollback_Params_InStr", "禾润优惠券核销--code:" + code + "--operat:" + operat);


            DynamoDB.CpnActMchinRcd cpnMchinAcctRlt = null;
            System.Diagnostics.Stopwatch w_submit = new System.Diagnostics.Stopwatch();
            w_submit.Start();
            string return_result = "";
            TipResult tipResult = new TipResult().RunWithTry((x) =>
            {
                x.Success = true; // 初始化为成功，后一部分操作执行失败时置为false
                System.Diagnostics.Stopwatch w_GetAct = new System.Diagnostics.Stopwatch();
                w_GetAct.Start();

                string actcfg_xyFilename = GetXYfilename(out cpnMchinAcctRlt);


                w_GetAct.Stop();
                // Same per-request client construction; the rollback reply is returned as received
                // when no exception occurs.
                return_result = new PayBLL.XYPay.Submit(actcfg_xyFilename).CouponRollback(code, operat).InnerXml;

            });
            w_submit.Stop();
            string return_result_wuFormat = "";
            if (tipResult.Success)
            {
                return_result_wuFormat = return_result;
            }
            else
            {
                return_result_wuFormat = "<WU_ROOT><BODY><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + tipResult.Message + "</MESSAGE></HEAD></BODY></WU_ROOT>";
            }

            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYCouponRollback_Result_OutStr", "--code:" + code + "--operat:" + operat + "---\n result:" + return_result_wuFormat + "\n" + tipResult.Message + "\n支付时间：" + w_submit.ElapsedMilliseconds.ToString());

            return return_result_wuFormat;
        }

        /// <summary>
        /// 优惠券模拟计算
        /// 
        /// </summary>
        /// <param name="storeId">门店号</param>
        /// <param name="mobile">会员手机</param>
        /// <param name="verifyCode">会员身份验证码</param>
        /// <param name="goods">商品编号</param>
        public string XYgoodsCouponCal(string storeId, string mobile, string verifyCode, string goods)
        {
            // verifyCode is masked in both the entry and the result logs.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYgoodsCouponCal_Params_InStr", "禾润优惠券计算--storeId:" + storeId + "--mobile:" + mobile + "--verifyCode:" + "******" + "--goods:" + goods);


            // Follows the same pattern as the other methods: the record is filled by GetXYfilename
            // inside the lambda.
            DynamoDB.CpnActMchinRcd cpnMchinAcctRlt = null;
            System.Diagnostics.Stopwatch w_submit = new System.Diagnostics.Stopwatch();
            w_submit.Start();
            string return_result = "";
            TipResult tipResult = new TipResult().RunWithTry((x) =>
            {
                x.Success = true; // 初始化为成功，后一部分操作执行失败时置为false
                System.Diagnostics.Stopwatch w_GetAct = new System.Diagnostics.Stopwatch();
                w_GetAct.Start();

                string actcfg_xyFilename = GetXYfilename(out cpnMchinAcctRlt);


                w_GetAct.Stop();
                // verifyCode reaches the remote call unmasked; only the two log lines replace it
                // with asterisks.
                return_result = new PayBLL.XYPay.Submit(actcfg_xyFilename).XYgoodsCouponCalc(storeId, mobile,verifyCode, goods).InnerXml;

            });
            w_submit.Stop();
            string return_result_wuFormat = "";
            if (tipResult.Success)
            {
                return_result_wuFormat = return_result;
            }
            else
            {
                return_result_wuFormat = "<WU_ROOT><BODY><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + tipResult.Message + "</MESSAGE></HEAD></BODY></WU_ROOT>";
            }

            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYgoodsCouponCal_Result_OutStr", "--storeId:" + storeId + "--mobile:" + mobile + "--verifyCode:" + "******" + "--goods:" + goods + "---\n result:" + return_result_wuFormat + "\n" + tipResult.Message + "\n支付时间：" + w_submit.ElapsedMilliseconds.ToString());

            return return_result_wuFormat;
        }

        /// <summary>
        /// 优惠券校验
        /// </summary>
        /// <param name="code">优惠券号码</param>
        /// <param name="channel">渠道：0-线上，1-线下</param>
        public string XYCouponCheck(string code, int channel, string organ)
        {
            // Unlike the other methods, the log keys for this method use the XYCouponCouponCheck
            // prefix, so searches must use that exact text.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYCouponCouponCheck_Params_InStr", "禾润优惠券校验--code:" + code + "--channel:" + channel.ToString() + "--organ:" + organ);


            DynamoDB.CpnActMchinRcd cpnMchinAcctRlt = null;
            System.Diagnostics.Stopwatch w_submit = new System.Diagnostics.Stopwatch();
            w_submit.Start();
            string return_result = "";
            TipResult tipResult = new TipResult().RunWithTry((x) =>
            {
                x.Success = true; // 初始化为成功，后一部分操作执行失败时置为false
                System.Diagnostics.Stopwatch w_GetAct = new System.Diagnostics.Stopwatch();
                w_GetAct.Start();

                string actcfg_xyFilename = GetXYfilename(out cpnMchinAcctRlt);


                w_GetAct.Stop();
                // channel is forwarded as given; the doc comment lists 0 and 1, but nothing here
                // restricts other values.
                return_result = new PayBLL.XYPay.Submit(actcfg_xyFilename).CouponCheck(code, channel, organ).InnerXml;

            });
            w_submit.Stop();
            string return_result_wuFormat = "";
            if (tipResult.Success)
            {
                return_result_wuFormat = return_result;
            }
            else
            {
                return_result_wuFormat = "<WU_ROOT><BODY><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + tipResult.Message + "</MESSAGE></HEAD></BODY></WU_ROOT>";
            }

            // The result log omits organ, although the entry log includes it.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("XYCouponCouponCheck_Result_OutStr", "code:" + code + "--channel:" + channel.ToString() + "---\n result:" + return_result_wuFormat + "\n" + tipResult.Message + "\n支付时间：" + w_submit.ElapsedMilliseconds.ToString());

            return return_result_wuFormat;
        }
        /// <summary>
        /// Shared by all five operations: each resolves its account the same way, fixed to the
        /// XYPay channel, so none of them can target another channel.
        /// </summary>
        private string GetXYfilename(out DynamoDB.CpnActMchinRcd cpnMchinAcctRlt)
        {

            // 获取账户文件
            Enum_ChannelType channelType = Enum_ChannelType.XYPay;
            // The account is looked up by the XYPay channel together with the COUPON auth type.
            cpnMchinAcctRlt = GetCpnActMchinRcd(Enum_AuthType.COUPON, channelType);
            // If GetCpnActMchinRcd returns null, reading ActCfg throws inside the caller's
            // RunWithTry lambda, and the caller returns the error envelope instead of a remote
            // reply.
            return cpnMchinAcctRlt.ActCfg;
        }
        #endregion
    }
}
