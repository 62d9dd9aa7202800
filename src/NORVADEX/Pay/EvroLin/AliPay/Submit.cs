/*
 * Routes Alipay query and refund calls by auth_type. "9101" goes to AlipayComV1.Submit, "9102"
 * goes to the AlipayComV2 Submit in NORVADEX.Business.Pay.API, which is built with an empty string
 * argument, and every other value is answered by NoPay.Submit.NoPay. Both methods use that same
 * three-way split. Only the V2 path receives the ref record, so only that path can fill it in. The
 * XDocument from either backend is turned into the XmlDocument callers expect by serialising it to
 * text and loading it again.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.PayRecord;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace NORVADEX.Pay.EvroLin.AliPay
{
    public sealed class Submit
    {
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="rec_organ"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ, ref QueryRecord pr)
        {
            // auth_type must not be null, because Equals is called on it directly; a null value
            // throws NullReferenceException before any routing happens.
            if (!auth_type.Equals("9101") && !auth_type.Equals("9102"))
            {
                return new NoPay.Submit().NoPay(auth_type);
            }

            XDocument xdoc = auth_type.Equals("9101") ?
                new AlipayComV1.Submit().Inquire(auth_type, order_id, pay_nd, rec_organ) :
                new NORVADEX.Business.Pay.API.AlipayComV2.Submit("").Inquire(auth_type, order_id, pay_nd, rec_organ, ref pr);
            XmlDocument rs = new XmlDocument();
            rs.LoadXml(xdoc.ToString());
            return rs;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="refund_fee"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="reason"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Refund(string auth_type, string refund_id
            , string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man, string reason, ref RefundRecord pr)
        {
            if (!auth_type.Equals("9101") && !auth_type.Equals("9102"))
            {
                return new NoPay.Submit().NoPay(auth_type);
            }

            // The int amounts go unchanged to either backend. With "9101" the ref RefundRecord is
            // not passed on, so pr comes back as the caller supplied it.
            XDocument xdoc = auth_type.Equals("9101") ?
                new AlipayComV1.Submit().Refund(auth_type, refund_id, order_id, pay_nd, money, refund_fee, rec_organ, rec_device, rec_man, reason) :
                new NORVADEX.Business.Pay.API.AlipayComV2.Submit("").Refund(auth_type, refund_id, order_id, pay_nd, money, refund_fee, rec_organ, rec_device, rec_man, reason, ref pr);
            XmlDocument rs = new XmlDocument();
            rs.LoadXml(xdoc.ToString());
            return rs;
        }
    }
}
