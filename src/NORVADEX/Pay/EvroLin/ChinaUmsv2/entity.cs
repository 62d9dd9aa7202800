using System;

using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.ChinaUmsv2
{
    /// <summary>
    /// Holds the configuration and reply shapes. The property names must match the JSON keys for
    /// Newtonsoft.Json to fill them.
    /// </summary>
    public class Entity
    {
        #region 交易商品详情
        /// <summary>
        /// price and quantity are decimal, so fractional quantities can be held.
        /// </summary>
        public class GoodsDetailInfo
        {
            /// <summary>
            /// 商品编码
            /// </summary>
            public string goods_Id { get; set; }
            /// <summary>
            /// 商品名称
            /// </summary>
            public string goods_Name { get; set; }
            /// <summary>
            /// 每件商品的金额
            /// </summary>
            public decimal price { get; set; }
            /// <summary>
            /// 商品件数
            /// </summary>
            public decimal quantity { get; set; }
        }
        #endregion
        /// <summary>
        /// 银联子商户
        /// </summary>
        public class UnionPayChildMer
        {
            /// <summary>
            /// 商户编号
            /// </summary>
            public string UMerchantCode { get; set; }


            /// <summary>
            /// 终端编号
            /// </summary>
            public string UTerminalCode { get; set; }


            /// <summary>
            /// 机构号
            /// </summary>
            public string UOrgan { get; set; }
        }
        /// <summary>
        /// Api配置信息
        /// </summary>
        public class Config
        {
            /// <summary>
            /// 商户号
            /// </summary>
            public string merchantCode { get; set; }

            /// <summary>
            /// 终端号
            /// </summary>
            public string terminalCode { get; set; }

            /// <summary>
            /// Api URL
            /// </summary>
            public string url { get; set; }

            /// <summary>
            /// Api 支付方式 msPay 被扫 wePay 主扫
            /// </summary>
            public string payMode { get; set; }

            /// <summary>
            /// appid
            /// </summary>
            public string AppId { get; set; }

            /// <summary>
            /// 密钥
            /// </summary>
            public string Key { get; set; }

            /// <summary>
            /// 通联子商户 默认为空
            /// </summary>
            public List<mer> mers { get; set; }
            /// <summary>
            /// 银联子商户列表
            /// </summary>
            public List<Entity.UnionPayChildMer> UMers { get; set; } 

            /// <summary>
            /// 支付类型 1 微信 2 支付宝
            /// </summary>
            public string type { get; set; }

            /// <summary>
            /// 码类型 1 静态码 2 动态码 动态码只有支付宝支持
            /// </summary>
            public string codetype { get; set; }

            /// <summary>
            /// 是否上送商品
            /// </summary>
            public string Isup { get; set; }

            /// <summary>
            /// 通联上送片码的商品编号
            /// </summary>
            public string ChimsGds { get; set; }

            /// <summary>
            /// 获取支持的支付
            /// </summary>
            public List<Entity.PayMent> PayMent { get; set; }

            /// <summary>
            /// Tools.Init sets this to "0" when the IsPy element is missing.
            /// </summary>
            public string IsPy { get; set; }
            /// <summary>
            /// 接口版本
            /// </summary>
            public string veriosn { get; set; }
            /// <summary>
            /// 材料费开关
            /// </summary>
            public string fjzty { get; set; }
            /// <summary>
            /// 辽宁的获取方式
            /// </summary>
            public string detailtyp { get; set; }
        }
        /// <summary>
        /// These are the parts that go into a request signature: appId, timestamp, nonce and the
        /// computed signature.
        /// </summary>
        public class TokenModel
        {
            /// <summary>
            /// AppId
            /// </summary>
            public string appId { get; set; }
            /// <summary>
            /// 时间戳
            /// </summary>
            public string timestamp { get; set; }
            /// <summary>
            /// 随机数
            /// </summary>
            public string nonce { get; set; }
            /// <summary>
            /// 生成秘钥串
            /// </summary>
            public string signature { get; set; }
        }
        /// <summary>
        /// 支付响应信息
        /// </summary>
        public class ResultInfo
        {
            /// <summary>
            /// 表示银行机构结果 
            /// </summary>
            public string company { get; set; }
            /// <summary>
            /// 表示支付宝
            /// </summary>
            public string payment { get; set; }

            /// <summary>
            /// 返回通信标识
            /// </summary>
            public string return_code { get; set; }

            /// <summary>
            ///  返回信息
            /// </summary>
            public string return_msg { get; set; }


            /// <summary>
            /// Tools.BuildResult writes this field into the pay_nd element.
            /// </summary>
            public string pay_nd { get; set; }

            /// <summary>
            /// Tools.BuildResult writes this field into the order_id element.
            /// </summary>
            public string order_id { get; set; }
            /// <summary>
            /// Neither this field nor pay_goods_detail is written by Tools.BuildResult.
            /// </summary>
            public string pay_detail { get; set; }
            public string pay_goods_detail { get; set; }
        }

        

        /// <summary>
        /// Most amounts here are strings, copied as received. merchantAllowance is an Int32, so a
        /// non-integer JSON value fails deserialisation.
        /// </summary>
        public class PayResult
        {
            /// <summary>
            /// 交易结果
            /// </summary>
            public string errCode { get; set; }

            /// <summary>
            /// 响应中文信息
            /// </summary>
            public string errInfo { get; set; }

            /// <summary>
            /// 交易时间
            /// </summary>
            public string transactionTime { get; set; }

            /// <summary>
            /// 交易日期
            /// </summary>
            public string transactionDate { get; set; }

            /// <summary>
            /// 清算日期
            /// </summary>
            public string settlementDate { get; set; }

            /// <summary>
            /// 交易参考号
            /// </summary>
            public string retrievalRefNum { get; set; }

            /// <summary>
            /// 实际交易金额
            /// </summary>
            public string actualTransactionAmount { get; set; }

            /// <summary>
            /// 总金额
            /// </summary>
            public string amount { get; set; }

            /// <summary>
            /// 通联订单号
            /// </summary>
            public string orderId { get; set; }

            /// <summary>
            /// 通联优惠信息
            /// </summary>
            public string marketingAllianceDiscountInstruction { get; set; }

            /// <summary>
            /// 三方优惠信息
            /// </summary>
            public string thirdPartyDiscountInstrution { get; set; }

            /// <summary>
            /// 三方标识
            /// </summary>
            public string thirdPartyName { get; set; }

            /// <summary>
            /// 用户账号
            /// </summary>
            public string userId { get; set; }

            /// <summary>
            /// 优惠总金额
            /// </summary>
            public string discountAmount { get; set; }
            /// <summary>
            /// 是否可以重复支付
            /// </summary>
            public string repurchaseOrder { get; set; }

            /// <summary>
            /// 促销记录
            /// </summary>
            public List<Entity.PromotionList> promotionList { get; set; }

            /// <summary>
            /// 商户贴现金额
            /// </summary>
            public Int32 merchantAllowance { get; set; }

        }

        /// <summary>
        /// 查询响应
        /// </summary>
        public class SerchEntity
        {
            /// <summary>
            /// 响应状态码
            /// </summary>
            public string errCode { get; set; }

            /// <summary>
            /// 响应中文信息
            /// </summary>
            public string errInfo { get; set; }

            /// <summary>
            /// 原始交易时间
            /// </summary>
            public string originalTransactionTime { get; set; }

            /// <summary>
            /// 交易查询状态码
            /// </summary>
            public string queryResCode { get; set; }

            /// <summary>
            /// 查询响应中文信息
            /// </summary>
            public string queryResDesc { get; set; }

            /// <summary>
            /// 原始交易通联交易识别码
            ///</summary>
            public string originalPayCode { get; set; }


            /// <summary>
            /// 原始交易批次号
            /// </summary>
            public string originalBatchNo { get; set; }

            /// <summary>
            /// 原始交易Trace号
            /// </summary>
            public string originalSystemTraceNum { get; set; }

            /// <summary>
            /// 原始交易参考号
            /// </summary>
            public string origialRetrievalRefNum { get; set; }

            /// <summary>
            /// 原始交易金额
            /// </summary>
            public string originalTransactionAmount { get; set; }

            /// <summary>
            /// 已退金额
            /// </summary>
            public string refundAmonunt { get; set; }


            /// <summary>
            /// 实际交易金额
            /// </summary>
            public string actualTransactionAmount { get; set; }


            /// <summary>
            /// 通联优惠信息
            /// </summary>
            public string marketingAllianceDiscountInstruction { get; set; }

            /// <summary>
            /// 三方优惠信息
            /// </summary>
            public string thirdPartyDiscountInstrution { get; set; }

            /// <summary>
            /// 三方名称
            /// </summary>
            public string thirdPartyName { get; set; }

            /// <summary>
            /// 总金额
            /// </summary>
            public string amount { get; set; }

            /// <summary>
            /// 促销信息
            /// </summary>
            public string promotionList { get; set; }

            /// <summary>
            /// 商户贴现金额
            /// </summary>
            public Int32 merchantAllowance { get; set; }
            /// <summary>
            /// These two fields are not reply keys named in this class's comments. Newtonsoft.Json
            /// leaves them null when the JSON lacks them.
            /// </summary>
            public string pay_detail { get; set; }
            public string pay_goods_detail { get; set; }
        }

        /// <summary>
        /// The refund reply carries no amount fields, only its result code and the references.
        /// </summary>
        public class RefundEntity
        {
            /// <summary>
            /// 交易结果
            /// </summary>
            public string errCode { get; set; }

            /// <summary>
            /// 响应中文信息
            /// </summary>
            public string errInfo { get; set; }

            /// <summary>
            /// 交易时间
            /// </summary>
            public string transactionTime { get; set; }

            /// <summary>
            /// 交易日期
            /// </summary>
            public string transactionDate { get; set; }

            /// <summary>
            /// 清算日期
            /// </summary>
            public string settlementDate { get; set; }

            /// <summary>
            /// 交易参考号
            /// </summary>
            public string retrievalRefNum { get; set; }
        }


        /// <summary>
        /// Unlike RefundEntity, this also carries actualTransactionAmount.
        /// </summary>
        public class CancelEntity
        {
            /// <summary>
            /// 交易结果
            /// </summary>
            public string errCode { get; set; }

            /// <summary>
            /// 响应中文信息
            /// </summary>
            public string errInfo { get; set; }

            /// <summary>
            /// 交易时间
            /// </summary>
            public string transactionTime { get; set; }

            /// <summary>
            /// 交易日期
            /// </summary>
            public string transactionDate { get; set; }

            /// <summary>
            /// 清算日期
            /// </summary>
            public string settlementDate { get; set; }

            /// <summary>
            /// 交易参考号
            /// </summary>
            public string retrievalRefNum { get; set; }

            /// <summary>
            /// 实际交易金额
            /// </summary>
            public string actualTransactionAmount { get; set; }
        }

        

      

        /// <summary>
        /// This is one element of the PayMent JSON array in the config file.
        /// </summary>
        public class PayMent
        {
            public string AuthType { get; set; }
            public string PayName { get; set; }
        }

        public class PromotionList
        {
            /// <summary>
            /// 渠道名称 WECHAT ALIPAY
            /// </summary>
            public string channelName { get; set; }

            /// <summary>
            /// The Int32 amounts below fail to deserialise if the reply sends decimals or values
            /// out of Int32 range.
            /// </summary>
            public string discountId { get; set; }
            /// <summary>
            /// 活动编号
            /// </summary>
            public string eventNo { get; set; }

            /// <summary>
            /// 活动名称
            /// </summary>
            public string eventName { get; set; }
            /// <summary>
            /// 优惠整体累减 
            /// </summary>
            public string discountScope { get; set; }

            /// <summary>
            /// 活动优惠金额
            /// </summary>
            public Int32 eventDiscountAmount { get; set; }

            /// <summary>
            /// 平台优惠金额
            /// </summary>
            public Int32 platformDiscountAmount { get; set; }
            /// <summary>
            /// 商家优惠金额
            /// </summary>
            public Int32 merchantDiscountAmount { get; set; }
            /// <summary>
            /// 渠道优惠金额
            /// </summary>
            public Int32 thirdPartyDiscountAmount { get; set; }
            /// <summary>
            /// 优惠商品信息
            /// </summary>
            public List<Entity.GoodsList> goodsList { get; set; }
        }
        /// <summary>
        /// All fields are strings, including the numbers, so callers parse them themselves.
        /// </summary>
        public class GoodsList
        {
            /// <summary>
            /// 商品ID
            /// </summary>
            public string goodsId { get; set; }
            /// <summary>
            /// 商品优惠金额
            /// </summary>
            public string discountAmount { get; set; }

            /// <summary>
            /// 商品购物数量
            /// </summary>
            public string goodsNumber { get; set; }

            /// <summary>
            /// 商品价格
            /// </summary>
            public string goodsPrice { get; set; }

            /// <summary>
            /// 商品备注
            /// </summary>
            public string goodsRemark { get; set; }
        }
    }
}
