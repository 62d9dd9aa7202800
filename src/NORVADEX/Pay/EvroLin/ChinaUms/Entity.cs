/*
 * Plain data holders with only auto-properties and no logic, so every reference member starts as
 * null and every numeric one as zero until a caller sets it. Config is the one class that gathers
 * others, holding lists of mer, UnionPayChildMer and PayMent entries beside its string settings.
 * PayResult and SerchEntity each carry a list of PromotionList, and each PromotionList carries a
 * list of GoodsList, giving a three-level tree. Most amounts and dates are typed as string; only
 * the few int and decimal members noted below are numeric.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.ChinaUms {
    /// <summary>
    /// Top-level, unlike the other classes, so it is named without the Entity prefix; it has the
    /// same three string members as UnionPayChildMer under different property names, and
    /// Config.mers holds a list of it.
    /// </summary>
    public class mer
    {
        public string merchantCode { get; set; }
        public string terminalCode { get; set; }
        public string organ { get; set; }

    }
    /// <summary>
    /// Acts only as an outer scope: its nested classes are referred to as Entity.Config,
    /// Entity.PayResult and so on, and Entity itself has no members of its own.
    /// </summary>
    public class Entity
    {
        public class GoodsDetailInfo
        {
            public string goods_Id { get; set; }
            public string goods_Name { get; set; }
            /// <summary>
            /// Price and quantity are decimal here, while the matching GoodsList members are
            /// strings, so moving data between the two needs an explicit conversion.
            /// </summary>
            public decimal price { get; set; }
            public decimal quantity { get; set; }
        }

        public class UnionPayChildMer
        {
            public string UMerchantCode { get; set; }
            public string UTerminalCode { get; set; }
            public string UOrgan { get; set; }
        }
        public class Config
        {
            public string merchantCode { get; set; }
            public string terminalCode { get; set; }
            public string url { get; set; }
            public string payMode { get; set; }
            public string AppId { get; set; }
            public string Key { get; set; }
            /// <summary>
            /// Both lists start as null, so code reading mers or UMers from a Config that never set
            /// them must check before iterating.
            /// </summary>
            public List<mer> mers { get; set; }
            public List<UnionPayChildMer> UMers { get; set; }
            public string type { get; set; }
            public string codetype { get; set; }
            public string Isup { get; set; }
            public string ChimsGds { get; set; }
            /// <summary>
            /// The property shares its name with the nested PayMent type; in a type argument only
            /// types are looked up, so List&lt;PayMent&gt; still means a list of Entity.PayMent.
            /// </summary>
            public List<PayMent> PayMent { get; set; }
            public string IsPy { get; set; }
            public string version { get; set; }
            public string detailtyp { get; set; }
            public string longitude { get; set; }
            public string latitude { get; set; }
            public string IP { get; set; }
        }

        public class TokenModel
        {
            public string appId { get; set; }
            public string timestamp { get; set; }
            public string nonce { get; set; }
            public string signature { get; set; } 
        }


        public class ResultInfo
        {
            public string company { get; set; }
            public string payment { get; set; }
            public string return_code { get; set; }
            public string return_msg { get; set; }
            public string pay_nd { get; set; }
            public string order_id { get; set; }
            public string pay_detail { get; set; }
            public string pay_goods_detail { get; set; }

        }


        public class PayResult
        {
            public string errCode { get; set; }
            public string errInfo { get; set; }
            public string transactionTime { get; set; }
            public string transactionDate { get; set; }
            public string settlementDate { get; set; }
            public string retrievalRefNum { get; set; }
            public string actualTransactionAmount { get; set; }
            public string amount { get; set; }
            public string orderId { get; set; }
            public string marketingAllianceDiscountInstruction { get; set; }
            public string thirdPartyDiscountInstrution { get; set; }
            public string thirdPartyName { get; set; }
            public string userId { get; set; }
            public string discountAmount { get; set; }
            public string repurchaseOrder { get; set; }
            public List<PromotionList> promotionList { get; set; }
            /// <summary>
            /// Typed int rather than string like the other amounts, so it reads as 0, not null,
            /// when never set.
            /// </summary>
            public int merchantAllowance { get; set; }
            public string pay_detail { get; set; }
            public string pay_goods_detail { get; set; }
        }

        /// <summary>
        /// Shares the amount, discount, promotion and pay_detail members with PayResult but adds
        /// order-status, query-result and original-transaction members; it does not carry
        /// transactionTime or retrievalRefNum.
        /// </summary>
        public class SerchEntity
        {
            public string errCode { get; set; }
            public string orderStatus { get; set; }
            public string errInfo { get; set; }
            public string originalTransactionTime { get; set; }
            public string queryResCode { get; set; }
            public string queryResDesc { get; set; }
            public string amount { get; set; }
            public string originalPayCode { get; set; }
            public string originalBatchNo { get; set; }
            public string originalSystemTraceNum { get; set; }
            public string origialRetrievalRefNum { get; set; }
            public string originalTransactionAmount { get; set; }
            public string refundAmonunt { get; set; }
            public string actualTransactionAmount { get; set; }
            public string marketingAllianceDiscountInstruction { get; set; }
            public string thirdPartyDiscountInstrution { get; set; }
            public string thirdPartyName { get; set; }
            public List<PromotionList> promotionList { get; set; }
            public int merchantAllowance { get; set; }
            public string pay_detail { get; set; }
            public string pay_goods_detail { get; set; }

        }

        /// <summary>
        /// RefundEntity and CancelEntity share their first six members; they differ only in that
        /// this one ends with thirdPartyName and CancelEntity with actualTransactionAmount.
        /// </summary>
        public class RefundEntity
        {
            public string errCode { get; set; }
            public string errInfo { get; set; }
            public string transactionTime { get; set; }
            public string transactionDate { get; set; }
            public string settlementDate { get; set; }
            public string retrievalRefNum { get; set; }
            public string thirdPartyName { get; set; }
        }


        public class CancelEntity
        {
            public string errCode { get; set; }
            public string errInfo { get; set; }
            public string transactionTime { get; set; }
            public string transactionDate { get; set; }
            public string settlementDate { get; set; }
            public string retrievalRefNum { get; set; }
            public string actualTransactionAmount { get; set; }

        }

        public class PayMent
        {
            /// <summary>
            /// 认证类型
            /// </summary>
            public string AuthType { get; set; }

            /// <summary>
            /// 支付名称
            /// </summary>
            public string PayName { get; set; }
        }

        public class PromotionList
        {
            public string channelName { get; set; }
            public string discountId { get; set; }
            public string eventNo { get; set; }
            public string eventName { get; set; }
            public string discountScope { get; set; }
            /// <summary>
            /// The four discount amounts are int, whereas GoodsList.discountAmount is a string, so
            /// totals across the two levels need conversion.
            /// </summary>
            public int eventDiscountAmount { get; set; }
            public int platformDiscountAmount { get; set; }
            public int merchantDiscountAmount { get; set; }
            public int thirdPartyDiscountAmount { get; set; }
            public List<GoodsList> goodsList { get; set; }
        }
        public class GoodsList
        {
            public string goodsId { get; set; }
            public string discountAmount { get; set; }
            public string goodsNumber { get; set; }
            public string goodsPrice { get; set; }
            public string goodsRemark { get; set; }
        }
    }
}
