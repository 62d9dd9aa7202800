/*
 * Sends card and wallet payments, refunds and order queries to a remote gateway, and turns each
 * response into an XML result document. The constructor loads the configuration for the given file
 * and builds the Api client. Pay and Refund each save a small record of the MMdd date and the
 * device to a cache, keyed by order or refund id. The instance field orderDt carries that date
 * into later queries, which send it as ORIG_DATE. After a network exception, Pay and Refund fall
 * back to querying the order, waiting three seconds between tries while the gateway answers E0002.
 */
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using NORVADEX.Pay.EvroLin.PayRecord;
using System;
using System.Net;
using System.Xml;
using System.Threading;
using PayBLL._Base;
using Newtonsoft.Json;
using PayBLL.TongLianCard.Model;
using Common;
using Utility.StackExchangeRedis;

namespace NORVADEX.Pay.EvroLin.TongLianCard
{
    /// <summary>
    /// 通联云MIS支付 业务
    /// </summary>
    public class Submit
    {
        #region 字段

        /// <summary>
        /// 支付配置
        /// </summary>
        private TongLianCardConfig config { get; set; }

        /// <summary>
        /// Client for the gateway. It is created only when a configuration loads, and Pay, Refund
        /// and every query go through it.
        /// </summary>
        private Api api { get; set; }

        /// <summary>
        /// Holds MK_Info records under the keys that mkKey builds, so a later instance can recover
        /// the date of a transaction.
        /// </summary>
        private CsRedisHelper cache { get; set; }

        /// <summary>
        /// Order ids and refund ids share one key space, for example "A100" gives "mkkey_A100". A
        /// refund id equal to an order id would therefore overwrite that order's record.
        /// </summary>
        private string mkKey(string _orderID)
        {
            return "mkkey_" + _orderID;
        }

        /// <summary>
        /// Display name written to both pay_info and payment in every success result.
        /// </summary>
        private string payment = "通联云MIS";

        /// <summary>
        /// MMdd date of the transaction being queried, shared by all calls on this instance.
        /// QueryOrder reads the cache only while this is blank, so once it is set the same date is
        /// reused for later queries.
        /// </summary>
        private string orderDt = "";

        #endregion 字段

        #region 构造函数

        /// <summary>
        /// 构造
        /// </summary>
        public Submit(string filename, string rec_organ, string rec_device, string payRecJson)
        {
            try
            {
                cache = new CsRedisHelper(13);

                // payRecJson is the MK_Info that Pay stored on the pay record. Restoring it sets
                // the date for later queries and supplies the device when the caller passes none.
                if (!string.IsNullOrWhiteSpace(payRecJson))
                {
                    var mk = Newtonsoft.Json.JsonConvert.DeserializeObject<MK_Info>(payRecJson);
                    orderDt = mk.Dt;
                    if(string.IsNullOrWhiteSpace(rec_device))
                    {
                        rec_device = mk.RecDevice;
                    }
                }
                // SelfCheck is given the organ and the device, possibly restored above, before the
                // Api client is built from the configuration.
                config = PayConfigHelper.GetConfig<TongLianCardConfig>(filename);
                if (config != null)
                {
                    config.SelfCheck(rec_organ, rec_device);
                    api = new Api(config);
                }
                // The null-conditional also covers a missing configuration: config is null, api is
                // never created, and this exception is thrown.
                if (string.IsNullOrWhiteSpace(config?.app_id))
                {
                    throw new Exception("TongLianCard初始化异常：应用ID等信息获取失败！");
                }
                //配置异常检查
                if (string.IsNullOrWhiteSpace(config?.url) || string.IsNullOrWhiteSpace(config.licence))
                {
                    throw new Exception("TongLianCard初始化异常：请检查配置文件！");
                }
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown, so a failed constructor never yields an
                // instance.
                Log.Error2("TongLianCard", "构造函数初始异常：" + e.Message + "!");
                throw;
            }
        }

        # endregion

        #region 通联云MIS提交方法
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">商品描述</param>
        /// <param name="money">交易金额</param>
        /// <param name="discountableMoney">打折金额</param>
        /// <param name="auth_code">授权码</param>
        /// <param name="rec_organ">机构</param>
        /// <param name="rec_device">设备</param>
        /// <param name="rec_man">操作员</param>
        /// <returns></returns>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            try
            {
                // The date keeps only month and day, for example 3 July gives "0703". No year is
                // stored.
                var mk = new MK_Info { Dt = DateTime.Now.ToString("MMdd"), RecDevice = rec_device };
                orderDt = mk.Dt;
                ((PayRecord.PayRecordHelp)pr).MK = Newtonsoft.Json.JsonConvert.SerializeObject(mk);
                cache.StringSet(mkKey(order_id), mk);

                // The pay business id is set in both the header and CUST_DATA. The amount is
                // zero-padded to 12 digits, so 1500 becomes "000000001500", and auth_code is sent
                // as ORIG_TRACE_NO.
                PayRequest request = new PayRequest()
                {
                    APP_ID = config.app_id,
                    BUSINESS_ID = "100000003",
                    CASH_ID = config.cash_id,
                    STORE_ID = config.store_id,
                    APP_PACKAGE_NM = "",
                    APP_CLASS_NM = "",
                    CUST_DATA = new PayCustData()
                    {
                        BUSINESS_ID = "100000003",
                        AMOUNT = money.ToString("D12"),
                        ORDER_NO = order_id,
                        MEMO = subject,
                        ORIG_TRACE_NO = auth_code
                    }
                };

                PayResponse response = api.Pay(request);
                // Pay uses the default count of 1, so an E0002 reply here is reported as a failure
                // and not retried.
                return this.ValidateResponse(order_id, response, response?.RSP_DATA, "支付");
            }
            catch (WebException e)
            {
                Log.Error2("TongLianCard", string.Format("{0}======支付请求网络异常：{1}", order_id, e.Status));
                try
                {
                    // After a network error the outcome of the payment is unknown, so the order is
                    // queried. A count of 3 allows at most three queries with two 3-second waits
                    // while the reply is E0002, then the last E0002 is reported as a failure.
                    return this.QueryOrder(order_id, 3);
                }
                catch (Exception ex)
                {
                    Log.Error2("TongLianCard", order_id + "======支付查询异常：" + ex.Message);
                    // The message joins the outer exception text with the inner one, if any.
                    return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "支付查询内部错误");
                }
            }
            catch (Exception e)
            {
                Log.Error2("TongLianCard", order_id + "======支付异常：" + e.Message);
                return XMLResult.Faild(e.Message + e.InnerException?.Message, "支付方法内部错误");
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">支付平台订单</param>
        /// <param name="auth_type">终端类型</param>
        /// <param name="rec_organ">设备型号</param>
        /// <param name="cpnID">产品号</param>
        /// <param name="area">区域</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnID, string area)
        {
            try
            {
                // Only order_id is used. The query is sent once, with whatever orderDt the
                // constructor or the cache provided.
                return this.QueryOrder(order_id, 1);
            }
            catch (Exception e)
            {
                return XMLResult.Faild(e.Message, "查询方法内部错误");
            }
        }

        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="refund_id">退款编号</param>
        /// <returns></returns>
        public QueryResponse InquireRefund(string refund_id)
        {
            try
            {
                // Refund stored a record under the refund id. Loading it switches orderDt to the
                // refund's date before querying with the refund id as ORDER_NO.
                var mk = cache.StringGet<MK_Info>(mkKey(refund_id));
                if (mk != null)
                {
                    orderDt = mk.Dt;
                }
                return this.QueryOrder(refund_id);
            }
            catch (Exception)
            {

            }
            // Any exception above is swallowed, so callers get null both for a failed call and for
            // a missing response.
            return null;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">退款编号</param>
        /// <param name="order_id">商户订单号</param>
        /// <param name="pay_nd">支付平台订单号</param>
        /// <param name="money">订单金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">终端类型</param>
        /// <param name="rec_organ">机构</param>
        /// <param name="rec_device">设备</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="reason">退款原因</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                // The original order is queried first with the current orderDt. Its REF_NO and
                // ORIG_DATE are needed to build the refund request.
                var queryOrder = this.QueryOrder(order_id);
                // The refund goes ahead only if the original transaction reports REJCODE "00".
                if (queryOrder == null || queryOrder.RSP_DATA == null || queryOrder.RSP_DATA.REJCODE != "00")
                {
                    return XMLResult.Faild("原交易订单查询失败", "远程错误-" + queryOrder.RSP_DESC);
                }

                // If this refund id already shows as successful, that result is returned and no
                // second refund is sent. This call may also change orderDt to the refund's cached
                // date.
                var queryRefund = this.InquireRefund(refund_id);

                if (queryRefund != null && queryRefund.RSP_DATA != null && queryRefund.RSP_DATA.REJCODE == "00")
                {
                    return this.ValidateResponse(order_id, queryRefund, queryRefund.RSP_DATA, "退款");
                }

                // The refund request quotes the original transaction's REF_NO and ORIG_DATE. It
                // sends refund_fee, padded to 12 digits, and uses refund_id as VOID_ORDER_NO.
                RefundRequest request = new RefundRequest()
                {
                    APP_ID = config.app_id,
                    BUSINESS_ID = "300100001",
                    CASH_ID = config.cash_id,
                    STORE_ID = config.store_id,
                    APP_PACKAGE_NM = "",
                    APP_CLASS_NM = "",
                    CUST_DATA = new RefundCustData()
                    {
                        BUSINESS_ID = "300100001",
                        AMOUNT = refund_fee.ToString("D12"),
                        ORIG_REF_NO = queryOrder.RSP_DATA.REF_NO,
                        ORIG_DATE = queryOrder.RSP_DATA.ORIG_DATE,
                        MEMO = reason,
                        VOID_ORDER_NO = refund_id
                    }
                };
                // The refund's date is cached under refund_id before sending, so a later query
                // after a network failure can recover it.
                var mk = new MK_Info { Dt = DateTime.Now.ToString("MMdd"), RecDevice = rec_device };
                cache.StringSet(mkKey(refund_id), mk);
                orderDt = mk.Dt;
                RefundResponse response = api.Refund(request);
                // The success result reports order_id, with the amount and ticket number taken
                // from the refund response.
                return this.ValidateResponse(order_id, response, response?.RSP_DATA, "退款");
            }
            catch (WebException e)
            {
                Log.Error2("TongLianCard", string.Format("{0}======退款请求网络异常：{1}", refund_id, e.Status));
                try
                {
                    // After a network error, the refund id is queried up to three times. The
                    // three-argument overload handles the E0002 waits itself.
                    return this.QueryOrder(refund_id, order_id, 3);
                }
                catch (Exception ex)
                {
                    Log.Error2("TongLianCard", refund_id + "======退款查询异常：" + ex.Message);
                    return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "退款查询内部错误");
                }
            }
            catch (Exception e)
            {
                Log.Error2("TongLianCard", refund_id + "======退款异常：" + e.Message);
                return XMLResult.Faild(e.Message, "退款方法内部错误");
            }
        }

        /// <summary>
        /// 撤消
        /// </summary>
        /// <param name="cancelId">撤消ID</param>
        /// <param name="orderId">撤消单号</param>
        /// <param name="pay_nd">支付平台订单号</param>
        /// <returns></returns>
        public XmlDocument Cancel(string cancelId, string orderId, string pay_nd)
        {
            try
            {
                // Always throws, so every call returns a failure document.
                throw new Exception("通联云MIS不支持撤销");
            }
            catch (WebException e)
            {
                Log.Error2("TongLianCard", string.Format("{0}======撤销请求网络异常：{1}", cancelId, e.Status));
                return this.QueryOrder(orderId, 3);
            }
            catch (Exception e)
            {
                Log.Error2("TongLianCard", cancelId + "======撤销异常：" + e.Message);
                return XMLResult.Faild(e.Message, "撤销内部错误");
            }
        }
        #endregion 通联云MIS提交方法

        #region 私有方法

        /// <summary>
        /// Builds and sends one query for ORDER_NO with ORIG_DATE set from orderDt and BUS_INFO set
        /// to IS_PRINT 0. If orderDt is blank and nothing is cached, ORIG_DATE is sent empty.
        /// </summary>
        private QueryResponse QueryOrder(string order_id)
        {
            if (string.IsNullOrWhiteSpace(orderDt))
            {
                var mk = cache.StringGet<MK_Info>(mkKey(order_id));
                if (mk != null)
                {
                    orderDt = mk.Dt;
                }
            }
            BUS_INFO businfo = new BUS_INFO()
            {
                IS_PRINT = 0
            };
            QueryRequest request = new QueryRequest()
            {
                APP_ID = config.app_id,
                BUSINESS_ID = "600000002",
                CASH_ID = config.cash_id,
                STORE_ID = config.store_id,
                APP_PACKAGE_NM = "",
                APP_CLASS_NM = "",
                CUST_DATA = new QueryCustData()
                {
                    BUSINESS_ID = "600000002",
                    ORDER_NO = order_id,
                    ORIG_DATE = orderDt,
                    BUS_INFO = Common.Jsonhelper.JSONTrim(businfo)
                }
            };
            return api.Query(request);
        }

        /// <summary>
        /// Runs one query and validates it. On E0002 with a count above 1, ValidateResponse calls
        /// back into this overload with the count reduced by one.
        /// </summary>
        private XmlDocument QueryOrder(string order_id, int queryCount = 1)
        {
            var response = this.QueryOrder(order_id);
            return this.ValidateResponse(order_id, response, response?.RSP_DATA, "查询", queryCount);
        }

        /// <summary>
        /// Retries E0002 replies here, so ValidateResponse only sees E0002 once the count has
        /// reached 1. It then reports a failure and never re-queries by order_id from this path.
        /// </summary>
        private XmlDocument QueryOrder(string refund_id, string order_id, int queryCount = 1)
        {
            var response = this.QueryOrder(refund_id);
            if (response != null && response.RSP_CODE == "E0002" && queryCount > 1)
            {
                Thread.Sleep(3000);
                return this.QueryOrder(refund_id, order_id, queryCount - 1);
            }
            return this.ValidateResponse(order_id, response, response?.RSP_DATA, "退款查询", queryCount);
        }

        #endregion

        #region 余额查询
        /// <summary>
        /// 余额查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="rec_organ">收发机构号</param>
        /// <param name="CardId">卡号或者付款码</param>
        /// <param name="OldPwd">支付密码</param>
        /// <returns></returns>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            try
            {
                // Always throws, so every call returns a failure document.
                throw new Exception("通联云MIS不支持余额查询");
            }
            catch (Exception e)
            {
                return XMLResult.Faild(e.Message + e.InnerException?.Message, "余额查询内部错误");
            }
        }
        #endregion

        #region 通用
        /// <summary>
        /// Success requires only a response, RSP_DATA, and REJCODE "00"; RSP_CODE is not checked on
        /// that path. Failures are then tested in this order: no response, E0002 retry, RSP_CODE
        /// other than Y0000, missing data, rejection. For example, Y0000 with REJCODE "51" gives
        /// "[51]" followed by REJCODE_CN.
        /// </summary>
        private XmlDocument ValidateResponse<T>(string order_id, BaseResponse response, T rspData, string operationName, int queryCount = 1) where T : RspDataBase
        {
            if (response != null && rspData != null && rspData.REJCODE == "00")
            {
                return XMLResult.Success(new XMLResData()
                {
                    MESSAGE = "",
                    order_id = order_id,
                    pay_detail = "",
                    pay_nd = rspData.TRANS_TICKET_NO,
                    money_type = "CNY",
                    money = GetMoney(rspData.AMOUNT),
                    pay_info = this.payment,
                    payment = this.payment,
                }, "");
            }
            if (response == null)
            {
                return XMLResult.Faild("未获取到" + operationName + "返回信息", "远程错误");
            }
            else if (response.RSP_CODE == "E0002" && queryCount > 1)
            {
                // The retry always queries by order_id with the "查询" label, whatever operation
                // produced the response. The count drops by one on each pass.
                Thread.Sleep(3000);
                queryCount--;
                return QueryOrder(order_id, queryCount);
            }
            else if (response.RSP_CODE != "Y0000")
            {
                return XMLResult.Faild("[" + response.RSP_CODE + "]" + response.RSP_DESC, "远程错误");
            }
            else if (rspData == null)
            {
                return XMLResult.Faild("[" + response.RSP_CODE + "]" + response.RSP_DESC + "，未获取到RSP_DATA", "远程错误");
            }
            else if (rspData.REJCODE != "00")
            {
                return XMLResult.Faild("[" + rspData.REJCODE + "]" + rspData.REJCODE_CN, "远程错误");
            }
            return XMLResult.Faild("查询失败", "远程错误");
        }

        /// <summary>
        /// Parses the gateway amount as an int and returns it without padding, so "000000001500"
        /// gives "1500". Text that is not numeric or does not fit an int throws.
        /// </summary>
        private string GetMoney(string _money)
        {
            int money = 0;
            if (int.TryParse(_money, out money))
            {
                return money.ToString();
            }
            throw new Exception("金额格式错误");
        }

        /// <summary>
        /// A blank code gives the bank-card name. Two wallet codes are matched without regard to
        /// case, and any other code is returned unchanged.
        /// </summary>
        private string GetPayTypeName(string cups)
        {
            if (string.IsNullOrEmpty(cups))
            {
                return "银行卡";
            }
            switch (cups.ToUpper())
            {
                case "ALP":
                    return "支付宝";
                case "WXP":
                    return "微信支付";
                default:
                    return cups;
            }
        }

        /// <summary>
        /// Maps RSP_CODE to a message and appends the gateway description in parentheses when there
        /// is one. Unknown codes are shown in brackets.
        /// </summary>
        private string GetRspCodeMessage(string rspCode, string rspDesc)
        {
            string desc = string.IsNullOrEmpty(rspDesc) ? "" : "(" + rspDesc + ")";
            switch (rspCode)
            {
                case "E0001":
                    return "云MIS服务调用失败" + desc;
                case "E0002":
                    return "云MIS APP有交易正在处理中" + desc;
                case "E0003":
                    return "参数错误" + desc;
                case "E0004":
                    return "签名验证失败" + desc;
                case "E0005":
                    return "终端未绑定，请检查终端配置" + desc;
                case "E0006":
                    return "终端离线，请检查终端网络连接" + desc;
                case "E0007":
                    return "业务类型不支持" + desc;
                case "E0008":
                    return "系统异常" + desc;
                case "E0009":
                    return "交易超时" + desc;
                case "E0010":
                    return "重复交易" + desc;
                default:
                    return "云MIS返回错误[" + rspCode + "]" + desc;
            }
        }

        /// <summary>
        /// Groups the same codes into error types. E0001, E0002 and any unknown code fall to the
        /// remote-error type.
        /// </summary>
        private string GetRspCodeErrorType(string rspCode)
        {
            switch (rspCode)
            {
                case "E0003":
                case "E0004":
                case "E0007":
                    return "参数错误";
                case "E0005":
                case "E0006":
                    return "终端错误";
                case "E0008":
                case "E0009":
                    return "系统错误";
                case "E0010":
                    return "重复交易";
                default:
                    return "远程错误";
            }
        }
        /// <summary>
        /// Maps REJCODE to a message, with several codes sharing one text. It also accepts "E0002",
        /// and unknown codes are shown in brackets.
        /// </summary>
        private string GetRejCodeMessage(string rejCode, string rejCodeCn)
        {
            string desc = string.IsNullOrEmpty(rejCodeCn) ? "" : "(" + rejCodeCn + ")";
            switch (rejCode)
            {
                case "51":
                    return "余额不足" + desc;
                case "55":
                    return "密码错误" + desc;
                case "75":
                    return "密码错误次数超限" + desc;
                case "14":
                    return "用户取消支付" + desc;
                case "03":
                    return "无效商户" + desc;
                case "04":
                case "33":
                case "34":
                case "36":
                case "41":
                case "43":
                    return "卡片异常，请联系发卡行" + desc;
                case "54":
                    return "该卡已过期" + desc;
                case "57":
                case "58":
                case "62":
                    return "不允许此卡交易" + desc;
                case "13":
                    return "无效金额" + desc;
                case "61":
                case "65":
                case "A6":
                    return "交易金额超限" + desc;
                case "64":
                    return "交易金额与原交易不匹配" + desc;
                case "12":
                    return "无效交易" + desc;
                case "25":
                    return "没有原始交易" + desc;
                case "68":
                case "96":
                case "98":
                    return "系统繁忙，请稍后重试" + desc;
                case "90":
                case "91":
                case "92":
                    return "系统维护中，请稍后重试" + desc;
                case "94":
                    return "重复交易" + desc;
                case "Z3":
                    return "原交易不存在" + desc;
                case "Z6":
                    return "原交易已撤销" + desc;
                case "Z7":
                    return "原交易已退货" + desc;
                case "Z8":
                    return "退货金额超限" + desc;
                case "E0002":
                    return "POS底层服务被占用" + desc;
                default:
                    return "交易失败[" + rejCode + "]" + desc;
            }
        }

        /// <summary>
        /// Groups rejection codes into error types. Codes not listed here, including "12", "25" and
        /// "E0002", fall to the generic type.
        /// </summary>
        private string GetRejCodeErrorType(string rejCode)
        {
            switch (rejCode)
            {
                case "51":
                case "55":
                case "75":
                    return "用户操作错误";
                case "14":
                    return "用户取消";
                case "03":
                case "04":
                case "33":
                case "34":
                case "36":
                case "41":
                case "43":
                case "54":
                case "57":
                case "58":
                case "62":
                    return "卡片错误";
                case "13":
                case "61":
                case "64":
                case "65":
                case "A6":
                    return "金额错误";
                case "94":
                    return "重复交易";
                case "Z3":
                case "Z6":
                case "Z7":
                case "Z8":
                    return "退款错误";
                case "68":
                case "90":
                case "91":
                case "92":
                case "96":
                case "98":
                    return "系统错误";
                default:
                    return "交易失败";
            }
        }
        #endregion 通用

        /// <summary>
        /// Serialized as JSON onto the pay record and into the cache. Dt is the MMdd date and
        /// RecDevice is the device.
        /// </summary>
        private class MK_Info
        {
            public string Dt { get; set; }

            public string RecDevice { get; set; }
        }
    }
}
