/*
 * Holds the cashier's request parameters and declares the operations a payment channel must
 * implement. Each protected constructor fills only the fields its operation uses, leaving the rest
 * null or zero, and ends by recording company and area through SetCpn. Subclasses then read these
 * properties in Pay, Inquire, Refund and Cancel. The short GetPrepare overload forwards to the
 * full abstract one. Flow reports go through UpPayflow, which picks the cloud address from app
 * settings, posts, logs, and returns any exception as a failure string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace PayModel.Base
{
    /// <summary>
    /// 支付基类：收银机请求参数（支付、查询、退款、撤销四种构造）与各业务入口
    /// </summary>
    public abstract class PayBase
    {
        #region 请求参数
        /// <summary>支付代码（10位：2位类型+5位渠道+3位支付方式）</summary>
        public string Auth_type { get; set; }
        /// <summary>订单号</summary>
        public string OrderId { get; set; }
        /// <summary>标题</summary>
        public string Subject { get; set; }
        /// <summary>订单金额（分）</summary>
        public int Money { get; set; }
        /// <summary>可优惠金额（分）</summary>
        public int DiscountableMoney { get; set; }
        /// <summary>付款码</summary>
        public string Auth_code { get; set; }
        /// <summary>收款机构</summary>
        public string Rec_organ { get; set; }
        /// <summary>收款终端编号</summary>
        public string Rec_device { get; set; }
        /// <summary>操作人</summary>
        public string Rec_man { get; set; }
        /// <summary>商品信息</summary>
        public string Goods_info { get; set; }
        /// <summary>企业代码</summary>
        public string CpnId { get; set; }
        /// <summary>区域（端口）</summary>
        public string Area { get; set; }
        /// <summary>支付单号</summary>
        public string Pay_nd { get; set; }
        /// <summary>退款单号</summary>
        public string Refund_id { get; set; }
        /// <summary>退款金额（分）</summary>
        public int Refund_fee { get; set; }
        /// <summary>退款原因</summary>
        public string Reason { get; set; }
        /// <summary>退款/撤销加密字</summary>
        public string Rfkey { get; set; }
        /// <summary>撤销单号</summary>
        public string Cancel_Id { get; set; }
        /// <summary>核销券数量</summary>
        public string vercertificate_count { get; set; }
        /// <summary>通知地址</summary>
        public string NotifyURL { get; set; }
        /// <summary>分期费率</summary>
        public string Stall_rate { get; set; }
        /// <summary>富商品编码</summary>
        public string RichGoodsCode { get; set; }
        /// <summary>描述</summary>
        public string Description { get; set; }
        /// <summary>终端类型</summary>
        public string Terminal { get; set; }
        /// <summary>交易类型</summary>
        public string tradetype { get; set; }
        /// <summary>返回地址</summary>
        public string Returnurl { get; set; }
        /// <summary>客户端IP</summary>
        public string Ip { get; set; }
        /// <summary>扩展数据</summary>
        public string ExtensionData { get; set; }
        #endregion

        #region 构造
        /// <summary>
        /// Leaves every string null and every amount 0, for subclasses that set the properties
        /// themselves or take their data as method arguments, as FaceInfo does.
        /// </summary>
        protected PayBase()
        {
        }
        /// <summary>
        /// 支付
        /// </summary>
        protected PayBase(string auth_type, string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string cpnId, string area, string vercertificate_count)
        {
            // Pay request: query, refund and cancel fields such as Pay_nd, Refund_id and Cancel_Id
            // stay null.
            Auth_type = auth_type;
            OrderId = order_id;
            Subject = subject;
            Money = money;
            DiscountableMoney = discountableMoney;
            Auth_code = auth_code;
            Rec_organ = rec_organ;
            Rec_device = rec_device;
            Rec_man = rec_man;
            Goods_info = goods_info;
            // The this. prefix is required because the parameter has exactly the property's name;
            // without it the parameter would be assigned to itself and the property would stay
            // null.
            this.vercertificate_count = vercertificate_count;
            SetCpn(cpnId, area);
        }
        /// <summary>
        /// 查询
        /// </summary>
        protected PayBase(string order_id, string pay_nd, string auth_type, string rec_organ, string rec_device, string cpnId, string area)
        {
            // Query request: Money stays 0 and Rec_man stays null, so implementations cannot rely
            // on them here.
            OrderId = order_id;
            Pay_nd = pay_nd;
            Auth_type = auth_type;
            Rec_organ = rec_organ;
            Rec_device = rec_device;
            SetCpn(cpnId, area);
        }
        /// <summary>
        /// 退款
        /// </summary>
        protected PayBase(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason, string rfkey, string cpnId, string area, string goods_info)
        {
            // Refund request: its parameter order starts with refund_id and differs from the other
            // overloads, so arguments must match positions exactly. Money holds the original order
            // amount and Refund_fee the amount being refunded.
            Refund_id = refund_id;
            OrderId = order_id;
            Pay_nd = pay_nd;
            Money = money;
            Refund_fee = refund_fee;
            Auth_type = auth_type;
            Rec_organ = rec_organ;
            Rec_device = rec_device;
            Rec_man = rec_man;
            Reason = reason;
            Rfkey = rfkey;
            Goods_info = goods_info;
            SetCpn(cpnId, area);
        }
        /// <summary>
        /// 撤销
        /// </summary>
        protected PayBase(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money, string rfkey, string cpnId, string area)
        {
            // Cancel request: carries Rfkey like a refund, but Refund_fee stays 0 and Goods_info
            // stays null.
            Auth_type = auth_type;
            OrderId = order_id;
            Rec_organ = rec_organ;
            Rec_device = rec_device;
            Rec_man = rec_man;
            Pay_nd = pay_nd;
            Cancel_Id = cancel_Id;
            Money = money;
            Rfkey = rfkey;
            SetCpn(cpnId, area);
        }
        /// <summary>
        /// Shared last step of all four parameterised constructors; the values are stored without
        /// checks, so a null company or area passes through.
        /// </summary>
        private void SetCpn(string cpnId, string area)
        {
            CpnId = cpnId;
            Area = area;
        }
        #endregion

        #region 业务入口
        /// <summary>支付</summary>
        public abstract string Pay();
        /// <summary>按已选账户提交渠道支付</summary>
        public abstract string SubmitPay();
        /// <summary>查询</summary>
        public abstract string Inquire();
        /// <summary>退款</summary>
        public abstract string Refund();
        /// <summary>撤销</summary>
        public abstract string Cancel();
        /// <summary>刷脸支付</summary>
        public abstract string FaceInfo(string OrderId, string Subject, int Money, int DiscountableMoney, string Auth_type, string Auth_code, string Rec_organ, string Rec_device, string Rec_man, string Goods_info, string cpnId, string area);
        /// <summary>储值卡余额查询</summary>
        public abstract string BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd, string cpnId, string area, string auth_type = "84");
        /// <summary>准备支付（获取券）</summary>
        public abstract string GetPrepare(string auth_code, string auth_type, string rec_organ, string cpnId, string area, int money, string phone, string remrk);
        /// <summary>
        /// 准备支付（获取券）：收银机只传券码时，金额、手机号、备注为空
        /// </summary>
        public virtual string GetPrepare(string auth_code, string auth_type, string rec_organ, string cpnId, string area)
        {
            // The defaults are 0 and empty strings rather than null; because this method is
            // virtual, a subclass may replace this forwarding.
            return GetPrepare(auth_code, auth_type, rec_organ, cpnId, area, 0, "", "");
        }
        #endregion

        #region 交易流水上报
        /// <summary>
        /// 终端交易流水（一条）上报云端
        /// </summary>
        /// <param name="paydata">流水数据</param>
        /// <param name="CpnID">企业代码</param>
        public virtual string PayflowToClound(string paydata, string CpnID)
        {
            // The result, including a failure string from UpPayflow, is returned to the caller
            // unchanged.
            return UpPayflow("xml/PayLog/PayflowToClound", paydata, CpnID);
        }
        /// <summary>
        /// 终端交易流水（多条）上报云端
        /// </summary>
        public virtual string PayflowToCloundLst(string paydata, string CpnID)
        {
            // Differs from the single-record report only in the path; paydata is forwarded as-is,
            // whatever it holds.
            return UpPayflow("xml/PayLog/PayflowToCloundLst", paydata, CpnID);
        }
        /// <summary>
        /// 云端地址：DEBUG 时取 EvroLinUpLogAddress 第一个，否则取 EvroLinApiAddress（默认原地址）
        /// </summary>
        private static string UpPayflow(string path, string paydata, string CpnID)
        {
            // Config reading, posting and logging are all inside the try, so callers never receive
            // an exception, only a string that starts with the failure prefix.
            try
            {
                // DEBUG must equal "true" exactly, so "True" selects the production setting. In
                // DEBUG the list is split on commas and only its first entry is used, e.g. "a/,b/"
                // gives "a/"; a missing setting yields an empty address. The path is appended with
                // no separator, so the address needs a trailing slash.
                var address = ConfigurationManager.AppSettings.Get("DEBUG") == "true"
                    ? (ConfigurationManager.AppSettings.Get("EvroLinUpLogAddress") ?? "").Split(',').FirstOrDefault()
                    : (ConfigurationManager.AppSettings["EvroLinApiAddress"] ?? "http://payapi.example/");
                var param = new Dictionary<string, string>();
                param.Add("CpnID", CpnID);
                param.Add("paydata", paydata);
                var resmsg = Common.HttpHelper.Post(address + path, param);
                // Success and failure are both written to the same PayflowToClound log, with the
                // full paydata on success.
                Common.LoggerHelper.PayLog("PayflowToClound", "CpnID:" + CpnID + "--paydata:" + paydata + "---\n result:" + resmsg);
                return resmsg;
            }
            catch (Exception ex)
            {
                // InnerException?.Message is null when there is no inner exception, and string
                // concatenation treats that null as empty.
                Common.LoggerHelper.PayLog("PayflowToClound", "CpnID:" + CpnID + "--上报异常:" + ex.Message + ex.InnerException?.Message);
                return "上报失败:" + ex.Message + ex.InnerException?.Message;
            }
        }
        #endregion
    }
}
