/*
 * Holds the per-call state for the pay, query and cancel flows of the payment request class, and
 * the two ways a query runs. The local route (WxPay) copies the request into a separate
 * InquireContext, a subclass instance that runs QueryOrderStatus under TipResult.RunWithTry and
 * returns whatever query record, channel account, file name and channel result it captured, packed
 * into a PayResponse. The remote route (WebPosPay) sends the key query fields as an HTTP GET to
 * the pay URL's Inquire action. CancelContext gathers the cancel request, its cancel and refund
 * records and the XML document for the cancel path.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using PayModel.Base;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace PayBLL
{
    /// <summary>
    /// 提交上下文：SubmitPay（支付）、查询、撤销各自的状态字段
    /// </summary>
    public partial class PayWebSubmit : PayBase
    {
        #region 支付上下文（SubmitPay）
        /// <summary>
        /// 收银请求（SubmitPay 读取的请求参数即本实例）
        /// </summary>
        internal PayWebSubmit ann { get { return this; } }
        /// <summary>支付流水</summary>
        internal PayRecord pr = new PayRecord();
        /// <summary>选定的商户支付账户</summary>
        internal DynamoDB.CpnActMchinRcd cpnMchinAcctRlt;
        /// <summary>渠道返回</summary>
        internal string result;
        /// <summary>传给渠道的支付方式（账户 PayTyp）</summary>
        internal string auth_type;
        /// <summary>授权码已限定支付方式时不走云端商品识别账户</summary>
        internal bool passAuth_type;
        /// <summary>账户</summary>
        internal string actid;
        /// <summary>结算卡</summary>
        internal string bancrd;
        #endregion

        #region 查询
        /// <summary>
        /// 本地/云端支付接口的返回
        /// </summary>
        public sealed class PayResponse
        {
            /// <summary>
            /// success is false whenever errermssage carries a failure payload; result may still
            /// hold the raw channel body on failure.
            /// </summary>
            public bool success;
            public string result;
            public string errermssage;
            public string filename;
            public PayModel.DBPayModel.CpnActMchinRcd cpnMchinAcctRlt;
            public QueryRecord PrQueryRecord;
        }

        /// <summary>
        /// 调用方平台
        /// </summary>
        public enum platform
        {
            /// <summary>线下收银（本前置机）</summary>
            ONILINEWUERP = 0,
        }

        /// <summary>
        /// 本机查询：按订单找回支付通道并向渠道查询（QueryOrderStatus）
        /// </summary>
        private PayResponse WxPay(string auth_type, string order_id, string pay_nd, string subject, int money, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, platform plat, string cpnId, string area, string terminal, string openid, string tradetype, string notifyUrl, string returnurl, string ip, string extensionData)
        {
            // The context is a new PayWebSubmit instance, so only values passed to the base
            // constructor or copied here, such as payRcdjson and IsOnline, are visible to
            // QueryOrderStatus.
            var context = new InquireContext(order_id, pay_nd, auth_type, rec_organ, rec_device, cpnId, area, this.Extparms, this.Ispolling)
            {
                Subject = subject,
                Money = money,
                Auth_code = auth_code,
                Rec_man = rec_man,
                Goods_info = goods_info,
                payRcdjson = this.payRcdjson,
                IsOnline = this.IsOnline,
            };
            return context.Run();
        }

        /// <summary>
        /// 云端查询：把查询转给支付接口（PayUrl）的 Inquire
        /// </summary>
        private PayResponse WebPosPay(string payUrl, string yun, string auth_type, string order_id, string pay_nd, string subject, int money, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string extparms, string cpnId, string area, string terminal, string tradetype, string notifyUrl, string returnurl, string ip, string extensionData)
        {
            var response = new PayResponse();
            try
            {
                // The sorted dictionary keeps the parameters in key order; every key is distinct
                // here, so Add cannot throw on a duplicate.
                var sortedSN = new SortedDictionary<string, string>();
                sortedSN.Add("order_id", order_id);
                sortedSN.Add("pay_nd", pay_nd);
                sortedSN.Add("auth_type", auth_type);
                sortedSN.Add("rec_organ", rec_organ);
                sortedSN.Add("cpnId", cpnId);
                sortedSN.Add("area", area);
                // payRcdjson is sent only when non-empty, so the remote side sees no such key
                // otherwise.
                if (!string.IsNullOrEmpty(this.payRcdjson)) sortedSN.Add("payRcdjson", this.payRcdjson);
                response.result = new HttpHander(payUrl).HttpGet(sortedSN, "Inquire");
                // Success means only that some body came back; the body is not parsed here.
                response.success = !string.IsNullOrEmpty(response.result);
                response.errermssage = response.success ? "" : new TipResult().SetResult(false, "支付接口无返回").Data;
            }
            catch (Exception ex)
            {
                response.success = false;
                // A null InnerException adds nothing to the text, since concatenating a null
                // string yields the outer message alone.
                response.errermssage = new TipResult().SetResult(false, ex.Message + ex.InnerException?.Message).Data;
            }
            return response;
        }

        /// <summary>
        /// 查询上下文：QueryOrderStatus 的状态（查询流水、通道、配置）
        /// </summary>
        private sealed partial class InquireContext : PayWebSubmit
        {
            /// <summary>
            /// Hides the inherited PayRecord field with a QueryRecord, so code in this context that
            /// uses pr works on the query record that Run hands back.
            /// </summary>
            private new QueryRecord pr = new QueryRecord();
            /// <summary>
            /// Hides the base account field with the DBPayModel type that PayResponse expects.
            /// </summary>
            private new PayModel.DBPayModel.CpnActMchinRcd cpnMchinAcctRlt;
            private string filename;
            private string ordertime = "";
            private bool isteturn;

            internal InquireContext(string order_id, string pay_nd, string auth_type, string rec_organ, string rec_device, string cpnId, string area, string extparms, bool islun)
                : base(order_id, pay_nd, auth_type, rec_organ, rec_device, cpnId, area, extparms, islun)
            {
            }

            internal PayResponse Run()
            {
                // Exceptions from QueryOrderStatus are caught by RunWithTry and reported through
                // tip, so Run itself returns a response rather than throwing.
                var tip = new TipResult().RunWithTry(QueryOrderStatus);
                // result, filename, account and record are returned even on failure, holding
                // whatever QueryOrderStatus had set before it stopped.
                return new PayResponse
                {
                    success = tip.Success,
                    // 失败时为失败报文（收银机按 XML 解析）
                    errermssage = tip.Success ? "" : tip.Data,
                    result = result,
                    filename = filename,
                    cpnMchinAcctRlt = cpnMchinAcctRlt,
                    PrQueryRecord = pr
                };
            }
        }
        #endregion

        #region 撤销
        /// <summary>
        /// 撤销上下文：请求、撤销/退款流水和渠道返回
        /// </summary>
        private sealed partial class CancelContext
        {
            internal sealed class CancelArgs
            {
                /// <summary>收银请求</summary>
                internal PayWebSubmit app;
                /// <summary>收银机原始终端号（加密字校验用）</summary>
                internal string reqRec_device;
                /// <summary>找回的支付通道</summary>
                internal PayModel.DBPayModel.CpnActMchinRcd cpnMchinAcctRlt;
            }
            /// <summary>
            /// The constructor fills only app and reqRec_device; cpnMchinAcctRlt stays null until
            /// the cancel flow assigns the found channel.
            /// </summary>
            internal readonly CancelArgs aps;
            internal CancelRecord pr;
            internal RefundRecord prRefund;
            internal string result = "";
            internal XmlDocument ls_xmlslm;
            internal bool isretun;

            /// <summary>
            /// The caller supplies the cancel and refund records and the XML document, and this
            /// context keeps those same references rather than creating its own.
            /// </summary>
            internal CancelContext(PayWebSubmit app, string reqRec_device, CancelRecord pr, RefundRecord prRefund, XmlDocument ls_xmlslm)
            {
                this.aps = new CancelArgs { app = app, reqRec_device = reqRec_device };
                this.pr = pr;
                this.prRefund = prRefund;
                this.ls_xmlslm = ls_xmlslm;
            }
        }
        #endregion
    }
}
