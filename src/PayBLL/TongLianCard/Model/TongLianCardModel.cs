/*
 * Message shapes for a card payment service. Pay, query and refund requests share one envelope of
 * app, business, cashier and store identifiers plus SIGN_DATA, with the operation's own fields in
 * CUST_DATA. Each response adds RSP_DATA to the common BaseResponse header, and every RSP_DATA
 * type extends RspDataBase, so batch, trace, reference and amount fields are read the same way for
 * all three operations. TongLianCardConfig holds a default store setup and a list of per-store
 * entries; SelfCheck picks the entry for a given organ and device and hands it to
 * PayConfigHelper.CopyProperties together with the config itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PayBLL.TongLianCard.Model
{
    /// <summary>
    ///通联响应基类
    /// </summary>
    public class BaseResponse
    {
        public string APP_ID { get; set; }
        public string BUSINESS_ID { get; set; }
        /// <summary>
        /// RSP_CODE and RSP_DESC form the header's outcome; RSP_DATA carries the operation details,
        /// including REJCODE and REJCODE_CN, in the derived responses.
        /// </summary>
        public string RSP_CODE { get; set; }
        public string RSP_DESC { get; set; }
        public string ClOUD_MIS_TRX_SSN { get; set; }
        public string SIGN_DATA { get; set; }
    }

    /// <summary>
    /// 通联支付请求
    /// </summary>
    public class PayRequest
    {
        public string APP_ID { get; set; }
        public string BUSINESS_ID { get; set; }
        public string CASH_ID { get; set; }
        public string STORE_ID { get; set; }
        public string SIGN_DATA { get; set; }
        public string APP_PACKAGE_NM { get; set; }
        public string APP_CLASS_NM { get; set; }
        /// <summary>
        /// CUST_DATA holds the operation fields; QueryRequest and RefundRequest repeat this
        /// envelope with their own CUST_DATA types.
        /// </summary>
        public PayCustData CUST_DATA { get; set; }
    }

    public class PayCustData
    {
        public string BUSINESS_ID { get; set; }
        public string AMOUNT { get; set; }
        public string ORDER_NO { get; set; }
        public string ORIG_TRACE_NO { get; set; }
        public string MEMO { get; set; }
        public string QRCODE { get; set; }
        public string TRANS_CHECK { get; set; }
    }

    public class PayResponse:BaseResponse
    {
        public PayRspData RSP_DATA { get; set; }
    }

  


    #region 支付成功的返回
    public class PayRspData : RspDataBase
    {
        public string CUPS { get; set; }
        public string TRANS_TICKET_NO { get; set; }
        public string ORDER_NO { get; set; }
        public string CARDNO { get; set; }
        public string CARD_TYPE_IDENTY { get; set; }
        public string WILD_CARD_SIGN { get; set; }
        public string EXP_DATE { get; set; }
        public string TRANS_CHECK { get; set; }
        public string AUTH_NO { get; set; }
        public string SIGN { get; set; }
        public string CARDTYPE { get; set; }
        public string ISS_NO { get; set; }
        public string ISS_NAME { get; set; }
        public string MEMO { get; set; }
        public string DISC_AMOUNT { get; set; }
        public string ACTUALLY_AMOUNT { get; set; }
        public string OPER_NO { get; set; }
        /// <summary>
        /// BUS_INFO is typed as object, so whatever shape the response holds is kept without a
        /// fixed class; QueryCustData sends it as a string instead.
        /// </summary>
        public object BUS_INFO { get; set; }
        public string READ_CARD_TYPE { get; set; }
        public string SIGN_FLAG { get; set; }
        public string CHANNEL_MERCHANT_ID { get; set; }
    }
    #endregion

    #region 通联查询

    /// <summary>
    /// 查询请求
    /// </summary>
    public class QueryRequest
    {
        public string APP_ID { get; set; }
        public string BUSINESS_ID { get; set; }
        public string CASH_ID { get; set; }
        public string STORE_ID { get; set; }
        public string SIGN_DATA { get; set; }
        public string APP_PACKAGE_NM { get; set; }
        public string APP_CLASS_NM { get; set; }
        public QueryCustData CUST_DATA { get; set; }
    }

    public class BUS_INFO
    {
        public int IS_PRINT { get; set; }
    }

    public class QueryCustData
    {
        public string BUSINESS_ID { get; set; }
        public string ORDER_NO { get; set; }
        public string ORIG_DATE { get; set; }
        /// <summary>
        /// BUS_INFO is a string in the query request, so any structured value must be serialized to
        /// text before it is set.
        /// </summary>
        public string BUS_INFO { get; set; }
    }

    public class QueryResponse : BaseResponse
    {
        public QueryRspData RSP_DATA { get; set; }
    }
    #endregion

    #region 通联退款
    /// <summary>
    /// 退款请求
    /// </summary>
    public class RefundRequest
    {
        public string APP_ID { get; set; }
        public string BUSINESS_ID { get; set; }
        public string CASH_ID { get; set; }
        public string STORE_ID { get; set; }
        public string SIGN_DATA { get; set; }
        public string APP_PACKAGE_NM { get; set; }
        public string APP_CLASS_NM { get; set; }
        public RefundCustData CUST_DATA { get; set; }
    }

    public class RefundCustData
    {
        public string BUSINESS_ID { get; set; }
        public string AMOUNT { get; set; }
        public string ORIG_TRACE_NO { get; set; }
        public string ORIG_REF_NO { get; set; }
        public string ORIG_DATE { get; set; }
        public string MEMO { get; set; }
        public string VOID_ORDER_NO { get; set; }
        public string TRANS_CHECK { get; set; }
    }

    public class RefundResponse : BaseResponse
    {
        public RefundRspData RSP_DATA { get; set; }
    }

    public class QueryRspData : RspDataBase
    {

      
        
        public string TRANS_TICKET_NO { get; set; }
        public string ORDER_NO { get; set; }
        public string CARDNO { get; set; }
        public string CARD_TYPE_IDENTY { get; set; }
        public string WILD_CARD_SIGN { get; set; }
        public string ORIG_DATE { get; set; }
        public string SIGN { get; set; }
        public string SIGN_FLAG { get; set; }
        public string ISS_NO { get; set; }
        public string ISS_NAME { get; set; }
        public string OPER_NO { get; set; }

    }

    public class RefundRspData : RspDataBase
    {
        public string CUPS { get; set; }
        public string ORIG_TRACE_NO { get; set; }
        public string CARDNO { get; set; }
        public string ORIG_REF_NO { get; set; }
        public string ORIG_DATE { get; set; }
        public string EXP_DATE { get; set; }
        public string MEMO { get; set; }
        public string TRANS_CHECK { get; set; }
        public string ISS_NO { get; set; }
        public string ISS_NAME { get; set; }
        public string AUTH_NO { get; set; }
        public string CARD_TYPE_IDENTY { get; set; }
        public string WILD_CARD_SIGN { get; set; }
        public string CARDTYPE { get; set; }
        public string ACTUALLY_AMOUNT { get; set; }
        public string DISC_AMOUNT { get; set; }
        public string OPER_NO { get; set; }
        public object BUS_INFO { get; set; }
        public string READ_CARD_TYPE { get; set; }
        public string SIGN_FLAG { get; set; }
        public string SIGN { get; set; }
        public string TRANS_TICKET_NO { get; set; }

      
    }
    #endregion
    /// <summary>
    /// 响应数据基类
    /// </summary>
    public class RspDataBase
    {
        /// <summary>
        /// Fields shared by every RSP_DATA type; all are strings, so values such as AMOUNT, DATE
        /// and TIME need parsing before arithmetic or comparison.
        /// </summary>
        public string BUSINESS_ID { get; set; }
        public string TRANS_TICKET_NO { get; set; }
        public string REJCODE { get; set; }
        public string REJCODE_CN { get; set; }
        public string MERCH_ID { get; set; }
        public string TER_ID { get; set; }
        public string MERCH_NAME { get; set; }
        public string BATCH_NO { get; set; }
        public string TRACE_NO { get; set; }
        public string AMOUNT { get; set; }
        public string REF_NO { get; set; }
        public string DATE { get; set; }
        public string TIME { get; set; }
        public string PRINT_FLAG { get; set; }
        public string CARD_FEE { get; set; }
        public string TRANS_CHANNEL { get; set; }
        public string TRANSTYPE { get; set; }
        public string USDK_VERSION_CODE { get; set; }
    }

    /// <summary>
    /// 商户配置
    /// </summary>
    public class TongLianCardStoreInfo
    {
        /// <summary>
        /// rec_organ and rec_device are the keys SelfCheck matches on; a blank rec_device marks an
        /// entry that serves any device of that organ.
        /// </summary>
        public string rec_organ { get; set; }
        public string rec_device { get; set; }
        public string app_id { get; set; }
        public string cash_id { get; set; }
        public string store_id { get; set; }
        public string licence { get; set; }
    }

    /// <summary>
    /// 通联配置
    /// </summary>
    public class TongLianCardConfig : TongLianCardStoreInfo
    {
        /// <summary>
        /// url sits only on the config, so per-store entries in shps cannot carry their own
        /// endpoint.
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// shps may be null; SelfCheck then leaves the inherited default values untouched.
        /// </summary>
        public List<TongLianCardStoreInfo> shps { get; set; }

        public void SelfCheck(string recOrgan, string recDevice)
        {
            // Nothing is chosen when shps is null or recOrgan is null, empty or whitespace.
            if (shps != null && !string.IsNullOrWhiteSpace(recOrgan))
            {
                // Each entry in shps needs a non-null rec_organ, as Equals is called on it; the
                // match is case-sensitive and ordinal.
                var tmp = shps.Where(x => x.rec_organ.Equals(recOrgan));
                if (tmp.Count() > 0)
                {
                    // An exact device match wins; a null recDevice never matches here and falls
                    // through to the organ-wide entry.
                    var first = tmp.FirstOrDefault(x => x.rec_device != null && x.rec_device.Equals(recDevice));
                    if(first == null)
                    {
                        // Example: with entries (A, D1) and (A, blank), SelfCheck("A", "D1") picks
                        // the first, SelfCheck("A", "D2") falls back to the second, and
                        // SelfCheck("B", "D1") changes nothing.
                        first = tmp.FirstOrDefault(x => string.IsNullOrWhiteSpace(x.rec_device));
                    }

                    // With no exact or blank-device entry for the organ, the config keeps its own
                    // values; otherwise the chosen entry is passed first and this config second.
                    if (first != null)
                        Common.PayConfigHelper.CopyProperties(first, this);
                }
            }

        }
    }
}
