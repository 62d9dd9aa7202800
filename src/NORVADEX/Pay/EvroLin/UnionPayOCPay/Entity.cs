/*
 * Defines the data shapes for the UnionPayOCPay code as classes nested inside Entity: a Config of
 * string settings, a four-field TokenModel, a ResultInfo, result shapes for pay, query, refund and
 * cancel, and the PayMent, PromotionList and GoodsList details. PayResult and SerchEntity each
 * hold a List<PromotionList>, and each PromotionList holds a List<GoodsList>, giving a two-level
 * discount breakdown. All members are public auto-properties with no validation or logic, so unset
 * strings and lists read as null and unset ints as 0. Most amounts are strings, while
 * merchantAllowance and the four PromotionList discount amounts are ints.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.UnionPayOCPay
{
    /// <summary>
    /// Entity holds no data of its own and only encloses the nested types, which are used as
    /// Entity.Config, Entity.PayResult and so on.
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// The constructor sets nothing, and the nested classes can be created without any Entity
        /// instance.
        /// </summary>
        public Entity()
        { 
        }
        /// <summary>
        /// 参数
        /// </summary>
        public class Config
        {
            /// <summary>
            /// 缩写
            /// </summary>
            public string isacronym
            {
                get; set;
            }

            /// <summary>
            /// Config has no constructor or checks, so any setting not assigned stays null and code
            /// reading it has to allow for that.
            /// </summary>
            public string mchntNoIn
            {
                get; set;
            }
            public string url
            {
                get; set;
            }
            public string termNoIn
            {
                get; set;
            }
            /// <summary>
            /// 公众号
            /// </summary>
            public string AppId
            {
                get; set;
            }

            /// <summary>
            /// Key, Secretkey and publicKey are kept as plain strings here; this class does no
            /// conversion to the byte arrays that RSAUtil's methods take.
            /// </summary>
            public string Key
            {
                get; set;
            }
            public string version
            {
                get; set;
            }

            /// <summary>
            /// 秘钥
            /// </summary>
            public string Secretkey
            {
                get; set;
            }

            public string userinfourl
            {
                get; set;
            }

            /// <summary>
            /// 公钥
            /// </summary>
            public string publicKey
            {
                get; set;
            }

            /// <summary>
            /// 入库类型
            /// </summary>
            public string ConfigType
            {
                get; set;
            }

        }

        /// <summary>
        /// Token返回实体
        /// </summary>
        public class TokenModel
        {
            /// <summary>
            /// All four token values, timestamp included, are strings, and nothing here checks
            /// their format or fills them in.
            /// </summary>
            public string appId
            {
                get; set;
            }
            public string timestamp
            {
                get; set;
            }
            public string nonce
            {
                get; set;
            }
            public string signature
            {
                get; set;
            }

        }
    
        /// <summary>
        /// 用户信息实体
        /// </summary>
        public class ResultInfo
        {
            /// <summary>
            /// ResultInfo pairs the return_code and return_msg status fields with pay_detail and
            /// pay_goods_detail, the same two string fields that close PayResult and SerchEntity.
            /// </summary>
            public string company
            {
                get; set;
            }
            public string payment
            {
                get; set;
            }

            public string return_code
            {
                get; set;
            }
            public string return_msg
            {
                get; set;
            }

            public string pay_nd
            {
                get; set;
            }

            public string order_id
            {
                get; set;
            }

            public string pay_detail
            {
                get; set;
            }

            public string pay_goods_detail
            {
                get; set;
            }

        }


        /// <summary>
        /// 支付实体
        /// </summary>
        public class PayResult
        {
            /// <summary>
            /// errCode and errInfo open PayResult, SerchEntity, RefundEntity and CancelEntity
            /// alike, so a status check can read the same two properties on each of these four
            /// shapes.
            /// </summary>
            public string errCode
            {
                get; set;
            }
            public string errInfo
            {
                get; set;
            }
            public string transactionTime
            {
                get; set;
            }
            public string transactionDate
            {
                get; set;
            }
            public string settlementDate
            {
                get; set;
            }
            public string retrievalRefNum
            {
                get; set;
            }
            /// <summary>
            /// actualTransactionAmount, amount and discountAmount are strings, so comparing or
            /// adding them needs parsing first, and an unset one is null rather than 0.
            /// </summary>
            public string actualTransactionAmount
            {
                get; set;
            }

            public string amount
            {
                get; set;
            }

            public string orderId
            {
                get; set;
            }

            public string marketingAllianceDiscountInstruction
            {
                get; set;
            }

            public string thirdPartyDiscountInstrution
            {
                get; set;
            }

            public string thirdPartyName
            {
                get; set;
            }

            public string userId
            {
                get; set;
            }

            public string discountAmount
            {
                get; set;
            }
            public string repurchaseOrder
            {
                get; set;
            }

            /// <summary>
            /// The list is null until assigned, not empty, so iterating it without a null check
            /// throws when no promotion data was set.
            /// </summary>
            public List<PromotionList> promotionList
            {
                get; set;
            }

            /// <summary>
            /// Unlike the other amounts this is an int, so an unset value reads as 0 and can't be
            /// told apart from a real zero allowance.
            /// </summary>
            public int merchantAllowance
            {
                get; set;
            }

            ////// <summary>
            /// 支付方式信息
            /// </summary>
            public string pay_detail
            {
                get; set;
            }

            /// <summary>
            /// 支付方式口令核销信息
            /// </summary>
            public string pay_goods_detail
            {
                get; set;
            }
        }

        /// <summary>
        /// 查询实体
        /// </summary>
        public class SerchEntity
        {
            public string errCode
            {
                get; set;
            }
            public string errInfo
            {
                get; set;
            }
            /// <summary>
            /// SerchEntity repeats PayResult's actualTransactionAmount, discount-instruction,
            /// thirdPartyName, promotionList, merchantAllowance and pay_* fields; the two classes
            /// share no base type, so each declares these separately.
            /// </summary>
            public string originalTransactionTime
            {
                get; set;
            }
            public string queryResCode
            {
                get; set;
            }
            public string queryResDesc
            {
                get; set;
            }
            public string amount
            {
                get; set;
            }
            public string originalPayCode
            {
                get; set;
            }
            public string originalBatchNo
            {
                get; set;
            }
            public string originalSystemTraceNum
            {
                get; set;
            }
            public string origialRetrievalRefNum
            {
                get; set;
            }
            public string originalTransactionAmount
            {
                get; set;
            }
            public string refundAmonunt
            {
                get; set;
            }
            public string actualTransactionAmount
            {
                get; set;
            }
            public string marketingAllianceDiscountInstruction
            {
                get; set;
            }

            public string thirdPartyDiscountInstrution
            {
                get; set;
            }

            public string thirdPartyName
            {
                get; set;
            }

            /// <summary>
            /// As in PayResult, this list is null until assigned.
            /// </summary>
            public List<PromotionList> promotionList
            {
                get; set;
            }

            /// <summary>
            /// As in PayResult, an unset allowance reads as 0.
            /// </summary>
            public int merchantAllowance
            {
                get; set;
            }

            ////// <summary>
            /// 支付方式信息
            /// </summary>
            public string pay_detail
            {
                get; set;
            }

            /// <summary>
            /// 支付方式口令核销信息
            /// </summary>
            public string pay_goods_detail
            {
                get; set;
            }
        }

        /// <summary>
        /// 退款实体
        /// </summary>
        public class RefundEntity
        {
            /// <summary>
            /// RefundEntity and CancelEntity share the first six fields, errCode through
            /// retrievalRefNum, with PayResult; RefundEntity adds only thirdPartyName and
            /// CancelEntity only actualTransactionAmount.
            /// </summary>
            public string errCode
            {
                get; set;
            }
            public string errInfo
            {
                get; set;
            }
            public string transactionTime
            {
                get; set;
            }
            public string transactionDate
            {
                get; set;
            }
            public string settlementDate
            {
                get; set;
            }
            public string retrievalRefNum
            {
                get; set;
            }

            public string thirdPartyName
            {
                get; set;
            }
        }

        /// <summary>
        /// 取消实体
        /// </summary>
        public class CancelEntity
        {
            public string errCode
            {
                get; set;
            }
            public string errInfo
            {
                get; set;
            }
            public string transactionTime
            {
                get; set;
            }
            public string transactionDate
            {
                get; set;
            }
            public string settlementDate
            {
                get; set;
            }
            public string retrievalRefNum
            {
                get; set;
            }
            public string actualTransactionAmount
            {
                get; set;
            }
        }

        /// <summary>
        /// 支付方式信息
        /// </summary>
        public class PayMent
        {
            /// <summary>
            /// AuthType and PayName are strings with no default, so a new PayMent has both null.
            /// </summary>
            public string AuthType
            {
                get; set;
            }
            public string PayName
            {
                get; set;
            }
        }

        ////// <summary> 
        /// 优惠LIST
        /// </summary>
        public class PromotionList
        {
            /// <summary>
            /// Each entry describes one promotion, and its goodsList breaks the discount down by
            /// item, so per-item string amounts sit one level below these int totals.
            /// </summary>
            public string channelName
            {
                get; set;
            }

            public string discountId
            {
                get; set;
            }

            public string eventNo
            {
                get; set;
            }

            public string eventName
            {
                get; set;
            }

            public string discountScope
            {
                get; set;
            }

            /// <summary>
            /// The four promotion discount amounts are ints while GoodsList.discountAmount is a
            /// string, so matching item discounts against these totals requires parsing the item
            /// values.
            /// </summary>
            public int eventDiscountAmount
            {
                get; set;
            }

            public int platformDiscountAmount
            {
                get; set;
            }

            public int merchantDiscountAmount
            {
                get; set;
            }

            public int thirdPartyDiscountAmount
            {
                get; set;
            }

            /// <summary>
            /// goodsList is null until assigned, so code walking from promotions down to goods has
            /// to check both lists.
            /// </summary>
            public List<GoodsList> goodsList
            {
                get; set;
            }
        }

        ////// <summary>
        /// 商品LIST
        /// </summary>
        public class GoodsList
        {
            /// <summary>
            /// Every GoodsList field, goodsNumber and goodsPrice included, is a string, so
            /// quantities and prices need parsing before any arithmetic.
            /// </summary>
            public string goodsId
            {
                get; set;
            }

            public string discountAmount
            {
                get; set;
            }
            public string goodsNumber
            {
                get; set;
            }
            public string goodsPrice
            {
                get; set;
            }
            public string goodsRemark
            {
                get; set;
            }
        }
    }
}
