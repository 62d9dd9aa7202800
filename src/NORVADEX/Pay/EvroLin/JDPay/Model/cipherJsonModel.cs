/*
 * Decrypted inner payload shared by the pay, query, refund and close replies. Submit reads
 * resultCode first, then payStatus (PROCESSING, FINISH, CLOSE or REFUND), and copies tradeNo,
 * tradeRefundNo, piAmount and piType into its XML results. Amounts are 64-bit integers, except
 * merchantCouponAmount, which arrives as text. When the outer envelope fails, Submit builds one
 * holding only errCode and errCodeDes.
 */
using System;

namespace NORVADEX.Pay.EvroLin.JDPay.Model
{
    public  class cipherJsonModel
    {
        public String resultCode { get; set; }
        public String payStatus { get; set; }
        public String errCode { get; set; }
        public String errCodeDes { get; set; }
        public String merchantNo { get; set; }
        public String businessCode { get; set; }
        public String outTradeNo { get; set; }
        public String tradeNo { get; set; }
        public String currency { get; set; }
        public Int64  amount { get; set; }
        public Int64  piAmount { get; set; }
        public String merchantCouponAmount { get; set; }
        public Int64  couponAmount { get; set; }
        public String piType { get; set; }
        public String payFinishTime { get; set; }
        public String returnParams { get; set; }
        public String extMapStr { get; set; }
        public String tradeTime { get; set; }
        public String deadlineTime { get; set; }
        public String tradeRefundNo { get; set; }
        public String outRefundNo { get; set; }
    }
}
