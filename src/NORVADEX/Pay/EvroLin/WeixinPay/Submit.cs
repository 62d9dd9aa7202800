/*
 * Routes WeChat pay, query and refund requests. Only an auth_type of exactly "90001" reaches
 * V1Helper; any other value gets the NoPay.Submit.NoPay response for that type instead. Each call
 * creates a new helper, so no state is shared between calls.
 */
using System;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Xml;

namespace NORVADEX.Pay.EvroLin.WeixinPay
{
    /// <summary>
    /// 微信提交类
    /// </summary>
    public sealed class Submit
    {
        /// <summary>
        /// 微信支付
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            // Equals is an ordinal, case-sensitive comparison, and a null auth_type throws
            // NullReferenceException here.
            if (!auth_type.Equals("90001"))
            {
                return new NoPay.Submit().NoPay(auth_type);
            }
            // Every argument, auth_type included, is passed to V1Helper unchanged.
            return new V1Helper().Pay(auth_type, order_id, subject, money, auth_code, rec_organ, rec_device, rec_man, goods_info);
        }
        /// <summary>
        /// 微信查询
        /// </summary>
        public XmlDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ)
        {
            if (!auth_type.Equals("90001"))
            {
                return new NoPay.Submit().NoPay(auth_type);
            }
            return new V1Helper().Inquire(auth_type, order_id, pay_nd, rec_organ);
        }
        /// <summary>
        /// 微信退款
        /// </summary>
        public XmlDocument Refund(string auth_type, string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man, string reason)
        {
            if (!auth_type.Equals("90001"))
            {
                return new NoPay.Submit().NoPay(auth_type);
            }
            return new V1Helper().Refund(auth_type, refund_id, order_id, pay_nd, money, refund_fee, rec_organ, rec_device, rec_man, reason);
        }
    }
}
