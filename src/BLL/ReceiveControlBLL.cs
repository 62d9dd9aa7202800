/*
 * Finds a receipt's local payment log by its global code and checks that the log belongs to the
 * calling company. It then returns the receipt details, plus the refundable order id only when
 * that payment succeeded. Errors come back as a message string, and an empty string means the
 * lookup worked.
 */
using System;
using Common.Enums;

namespace BLL
{
    /// <summary>
    /// 小票（全局码）信息
    /// </summary>
    public class EnvGlobal
    {
        /// <summary>企业代码</summary>
        public string CpnId { get; set; }
        /// <summary>小票全局码</summary>
        public string GlobalCode { get; set; }
        /// <summary>小票对应的支付订单号</summary>
        public string OrderId { get; set; }
        /// <summary>门店（收款机构）</summary>
        public string MarketId { get; set; }
        /// <summary>支付金额（分）</summary>
        public int Amt { get; set; }
    }

    /// <summary>
    /// 退款码：小票控制
    /// </summary>
    public static class ReceiveControlBLL
    {
        /// <summary>
        /// 按小票全局码找回支付订单；只有支付成功的订单可退（否则 orderid 为空）
        /// </summary>
        /// <returns>错误信息，空为成功</returns>
        public static string GetCpnActDetail(string cpnId, string global_code, out EnvGlobal envglobal, out string orderid, out string market_id)
        {
            // The outputs are reset first, so every early error return leaves them null or empty.
            envglobal = null;
            orderid = "";
            market_id = "";
            if (string.IsNullOrEmpty(global_code))
            {
                return "未传递小票全局码";
            }
            var record = new PayBLL.PayLogHelper().ReadLocalPaylogs(global_code);
            if (record == null)
            {
                return "未找到小票" + global_code + "的支付记录";
            }
            // A record with no ERP company id is accepted for any company. Only a non-empty id
            // that differs from cpnId is rejected.
            if (!string.IsNullOrEmpty(record.ERPCpnId) && record.ERPCpnId != cpnId)
            {
                return "小票" + global_code + "不属于当前企业" + cpnId;
            }
            envglobal = new EnvGlobal { CpnId = cpnId, GlobalCode = global_code, OrderId = record.PayID, MarketId = record.OrgID, Amt = record.Amt };
            market_id = record.OrgID;
            // envglobal and market_id are filled even for payments that did not succeed. Callers
            // must therefore test orderid, not the return value, to learn whether a refund can go
            // ahead.
            if (record.Stt == Enum_PayStatuss.成功)
            {
                orderid = record.PayID;
            }
            return "";
        }
    }
}
