/*
 * Refunds a receipt's original order in full through the channel that took the payment, using the
 * receipt's global code as the refund number. It then builds a payment record for the refund from
 * the original log and the channel's XML reply. The caller receives the reply, the built record,
 * the account id and its account configuration.
 */
using System;
using System.Configuration;
using System.Linq;
using Common.Enums;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace BLL
{
    /// <summary>
    /// 退款码：按小票原路全额退款
    /// </summary>
    public static class TicketManager
    {
        /// <summary>
        /// 小票原订单 orderid 经原支付通道全额退款（退款单号为小票全局码），返回渠道结果 XML；失败抛异常
        /// </summary>
        public static string QRcodeSkipWeChatrPay(string cpnId, string area, string global_code, string orderid, string auth_code, string market_id, out string msg, out PayRecord pr, out string actid, out string bancrd, out DynamoDB.CpnActMchinRcd cpnMchinAcctRlt)
        {
            msg = "";
            bancrd = "";
            var old = new PayBLL.PayLogHelper().ReadLocalPaylogs(orderid);
            if (old == null)
            {
                throw new Exception("未找到小票订单" + orderid + "的支付记录");
            }
            actid = old.PID;
            // When the IsOnline setting is unset, the value "0" is used to pick the account
            // configuration.
            string isOnline = string.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("IsOnline")) ? "0" : ConfigurationManager.AppSettings.Get("IsOnline");
            // This is left at its default when no configured account's Act equals the original
            // record's PID.
            cpnMchinAcctRlt = PayBLL.PayLogHelper.GetActCfg(cpnId, area, isOnline).cpnActMchinRcd.FirstOrDefault(a => a.Act == old.PID);
            // 加密字 -1：不校验
            string result = new PayBLL.PayWebSubmit(global_code, orderid, old.TransID, old.Amt, old.Amt, old.Auth_type, market_id, old.RecDevice, old.RecMan, "退款码退款", "-1", cpnId, area, "[]", true).Refund();
            pr = Common.ClassHelper.TransExpV2<PayRecord, PayRecord>.Trans(old);
            pr.AuthCode = auth_code;
            pr.RfundID = global_code;
            pr.RfundAmt = old.Amt;
            // The status is success only when return_code is exactly SUCCESS. A missing tag or a
            // reply that is not XML gives an empty string, and so a failed status.
            pr.Stt = BLL.Base.XMLHelper.GetParam(result, "return_code") == "SUCCESS" ? Enum_PayStatuss.成功 : Enum_PayStatuss.失败;
            msg = BLL.Base.XMLHelper.GetParam(result, "MESSAGE");
            return result;
        }
    }
}
