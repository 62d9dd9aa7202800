/*
 * Wraps SwiftpassV2.Submit for callers that want text: each method fills the arguments it does not
 * take with empty strings or zero, calls the matching Submit method, and returns that document's
 * InnerXml.
 */
namespace NORVADEX.Pay.EvroLin.SwiftPass
{
    /// <summary>
    /// 威富通V2（MD5密钥）接口主程序：配置和交易都走SwiftpassV2.Submit，返回WU_ROOT报文文本
    /// </summary>
    public class MainV2
    {
        private readonly SwiftpassV2.Submit submit;

        /// <param name="filename">加密配置（mch_id、key、req_url、notify_url、version、isacronym）</param>
        public MainV2(string filename)
        {
            // All four methods share this one Submit built from the settings file.
            submit = new SwiftpassV2.Submit(filename);
        }

        /// <summary>
        /// 付款码支付
        /// </summary>
        /// <param name="money">支付金额（分）</param>
        public string pay(string order_id, string subject, int money, string auth_code, string rec_organ, string rec_man, string rec_device)
        {
            PayRecord.PayRecord pr = new PayRecord.PayRecord();
            // A new PayRecord is made per call, so any change Submit makes to it through ref is
            // discarded; discountableMoney is 0 and goods_info is empty.
            return submit.Pay(order_id, subject, money, 0, auth_code, rec_organ, rec_device, rec_man, "", ref pr).InnerXml;
        }

        /// <summary>
        /// 订单查询（单次）
        /// </summary>
        public string serch(string order_id, string pay_nd, ref PayRecord.QueryRecord pr)
        {
            return submit.Inquire(order_id, pay_nd, "", "", ref pr, false).InnerXml;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="money">原支付金额（分）</param>
        /// <param name="refund_fee">退款金额（分）</param>
        public string refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_man)
        {
            return submit.Refund(refund_id, order_id, pay_nd, money, refund_fee, "", "", "", rec_man, "").InnerXml;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        public string cancel(string order_id)
        {
            // Only order_id is passed through; the serial, store and amount are empty or 0.
            return submit.Cancel(order_id, "", "", "", "", "", 0).InnerXml;
        }
    }
}
