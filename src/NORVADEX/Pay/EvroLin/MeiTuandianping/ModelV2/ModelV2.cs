using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.MeiTuandianping.ModelV2
{
    /// <summary>
    /// Maps a store code to that store's access token; the constructor matches Code against
    /// rec_organ.
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        public string opBizCode { get; set; }
        public string opBizName { get; set; }
        public string accessToken { get; set; }
    }

    /// <summary>
    /// Reply of the consume call; code must equal "OP_SUCCESS" before data is read, since data may
    /// be absent on failure.
    /// </summary>
    public class Consume
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string traceId { get; set; }
        public ConsumeData data { get; set; }
    }
    public class ConsumeData
    {
        /// <summary>
        /// One entry per redeemed voucher; Pay caches each receiptCode with its dealId for later
        /// reversal.
        /// </summary>
        public List<ReceiptConsumeResult> result { get; set; }
    }

    public class ReceiptConsumeResult
    {
        public string orderId { get; set; }
        public string receiptCode { get; set; }
        public string dealId { get; set; }
        public string dealGroupId { get; set; }
        public string dealTitle { get; set; }
        public string productType { get; set; }
        public string productItemId { get; set; }
        /// <summary>
        /// Prices are doubles in yuan, not cents as the addition amounts are.
        /// </summary>
        public double dealPrice { get; set; }
        public double dealMarketPrice { get; set; }
        public string mobile { get; set; }
        public int bizType { get; set; }
        public string receiptEndDate { get; set; }
        public string productSnapshot { get; set; }
        public string flowId { get; set; }
        public string  MyProperty { get; set; }
        public bool tgTimesCardFlag { get; set; }
        public string purchaseToConsumeRatio { get; set; }
        public string timesCardUnitPrice { get; set; }
        public string platformAmount { get; set; }
        public string merchantAmount { get; set; }
        public List<PaymentDetailSub> paymentDetail { get; set; }
        public List<RadditionItemInfo> additionItemInfos { get; set; }
    }


    //{
    //  "code": "OP_SUCCESS",
    //  "msg": "处理成功",
    //  "traceId": "2020111015252101110002012850523",
    //  "data": {
    //    "count": 1,
    //    "receiptCode": "49276302-f315-443d-9023-fe6500fd7c6a",官方案例值
    //    "dealId": "11348201",
    //    "dealGroupId": "150",
    //    "dealTitle": "原味&加州&酱爆拼正餐套餐",
    //    "dealPrice": 44.5,
    //    "dealMarketPrice": 89,
    //    "bizType": 10,
    //    "receiptEndDate": "2020-12-12",
    //    "tgTimesCardFlag": false,
    //    "purchaseToConsumeRatio": "1.0",
    //    "timesCardUnitPrice": "89",
    //    "platformAmount": "0",
    //    "merchantAmount": "0",
    //    "productType": "NORMAL_PACKAGE",
    //    "productItemId": "1001",
    //    "thirdPartyProductId": "1",
    //    "paymentDetail": [
    //      {
    //        "paymentDetailId": "0",
    //        "amount": "200",
    //        "amountType": 2
    //      }
    //    ],
    //    "additionItemInfos": [
    //      {
    //        "serviceTitle": "配菜换购",
    //        "adjustedAmount": "20",
    //        "productId": "200",
    //        "addItemThirdPartyId": "1002"
    //      }
    //    ],
    //    "receiptInfoMap": {
    //      "adb6e463-7030-4abc-98f5-1cc3354b0337": {
    //        "receiptCode": "adb6e463-7030-4abc-98f5-1cc3354b0337",
    //        "dealId": "11235841",
    //        "dealGroupId": "155",
    //        "productItemId": "1001",
    //        "productType": 1,
    //        "dealTitle": "竹笋鸡丨人气金牌组合",
    //        "dealPrice": 26.9,
    //        "dealMarketPrice": 46.9,
    //        "bizType": 10,
    //        "receiptEndDate": "2021-01-19"
    //      }
    //    }
    //  }
    //}
    public class Prepare
    {        
        public string code { get; set; }
        public string msg { get; set; }
        public string traceId { get; set; }
        public PrepareData data { get; set; }
    }
    /// <summary>
    /// Data of the prepare reply; count is the number of uses checked and is documented as never
    /// zero.
    /// </summary>
    public class PrepareData
    {
        /// <summary>
        /// 本次验券次数，不为0
        /// </summary>
        public int count { get; set; }
        /// <summary>
        /// 券码
        /// </summary>
        public string receiptCode { get; set; }
        /// <summary>
        /// 平台传入的合作方产品线商品线
        /// </summary>
        public string dealId { get; set; }
        /// <summary>
        /// 商品组合标签
        /// </summary>
        public string dealGroupId { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string dealTitle { get; set; }
        /// <summary>
        /// 团购价格
        /// </summary>
        public double dealPrice { get; set; }
        /// <summary>
        /// 商品的市场价
        /// </summary>
        public double dealMarketPrice { get; set; }
        /// <summary>
        /// 团购券预留手机号
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 团购券的业务类型
        /// </summary>
        public int bizType { get; set; }
        /// <summary>
        /// 消费码过期时间，非必选
        /// </summary>
        public string receiptEndDate { get; set; }
        public bool tgTimesCardFlag { get; set; }
        public string purchaseToConsumeRatio { get; set; }
        public string timesCardUnitPrice { get; set; }
        /// <summary>
        /// 平台承担部分的交易额，
        /// </summary>
        public string platformAmount { get; set; }
        /// <summary>
        /// 商家承担部分的交易额
        /// </summary>
        public string merchantAmount { get; set; }
        /// <summary>
        /// NORMAL_PACKAGE：常规套餐;COMBINATION_PACKAGE：分组选择套餐，商家套餐类型必选；为空则为非套餐
        /// </summary>
        public string productType { get; set; }
        /// <summary>
        /// 若商家绑定过套餐属性，则 研发若提供指定页面选择套餐菜品的功能，请保存每个套餐菜品的合作方ID
        /// </summary>
        public string productItemId { get; set; }
        /// <summary>
        /// Present in the sample prepare reply; not read anywhere in the shown code.
        /// </summary>
        public string thirdPartyProductId { get; set; }
        /// <summary>
        /// 三级售价明细展示
        /// </summary>
        public List<PaymentDetailSub> paymentDetail { get; set; }
        /// <summary>
        /// 加购优惠明细数据，非必选
        /// </summary>
        public List<RadditionItemInfo> additionItemInfos { get; set; }
        /// <summary>
        /// 多张消费码一起验券时，本sub的receiptCode=也就是此map的key（其他字段也一样）
        /// </summary>
        public HashMap receiptInfoMap { get; set; }
    }

    public class PaymentDetailSub
    {      
        public string paymentDetailId { get; set; }
        /// <summary>
        /// Amount is kept as text, as in the sample replies.
        /// </summary>
        public string amount { get; set; }
        public int amountType { get; set; }
    }
    public class RadditionItemInfo
    {
        /// <summary>
        /// 加购优惠页面展示Title
        /// </summary>
        public string serviceTitle { get; set; }
        /// <summary>
        /// 退款扣除金额，单位为分
        /// </summary>
        public string adjustedAmount { get; set; }
        /// <summary>
        /// 直購&時效活動-商品Id
        /// </summary>
        public string productId { get; set; }
        /// <summary>
        /// 加购信息第三方信息
        /// </summary>
        public string addItemThirdPartyId { get; set; }
    }

    /// <summary>
    /// Entries keyed by receipt code; the single key and value properties are not filled from the reply.
    /// </summary>
    public class HashMap : Dictionary<string, ReceiptPrepareResult>
    {
        public string key { get; set; }
        public ReceiptPrepareResult value { get; set; }
    }
    public class ReceiptPrepareResult
    {
        /// <summary>
        /// 券码
        /// </summary>
        public string receiptCode { get; set; }
        /// <summary>
        /// 平台传入的合作方产品线商品线
        /// </summary>
        public string dealId { get; set; }
        /// <summary>
        /// 商品组合标签
        /// </summary>
        public string dealGroupId { get; set; }
        public string productItemId { get; set; }
        /// <summary>
        /// productType is an int here but a string in PrepareData, matching the two sample replies
        /// where it is 1 and "NORMAL_PACKAGE".
        /// </summary>
        public int productType { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string dealTitle { get; set; }
        /// <summary>
        /// 团购价格
        /// </summary>
        public double dealPrice { get; set; }
        /// <summary>
        /// 商品的市场价
        /// </summary>
        public double dealMarketPrice { get; set; }
        /// <summary>
        /// 团购券的业务类型
        /// </summary>
        public int bizType { get; set; }
        /// <summary>
        /// 消费码过期时间，非必选
        /// </summary>
        public string receiptEndDate { get; set; }
        /// <summary>
        /// 团购券预留手机号
        /// </summary>
        public string mobile { get; set; }
    }


    //{
    //  "code": "OP_SUCCESS",
    //  "msg": "处理成功",
    //  "traceId": "2021011914243701100045988070541",
    //  "data": {
    //    "receiptCode": "1024699db-0b23-43fc-8bc5-0fb88e892a99",
    //    "dealId": "11215524",
    //    "dealGroupId": "155",
    //    "productType": 1,
    //    "productItemId": "1001",
    //    "dealTitle": "竹笋鸡丨人气金牌组合",
    //    "dealPrice": 26.9,
    //    "dealMarketPrice": 46.9,
    //    "orderShopPromoAmount": 0,
    //    "verifyAccount": "1",
    //    "verifyChannel": "1",
    //    "verifyTime": "2021-01-19 14:24:38",
    //    "orderShopPromoDetails": [
    //      {
    //        "promoAmount": 0,
    //        "promoType": 1,
    //        "desc": "黄金会员"
    //      }
    //    ],
    //    "additionItemInfos": [
    //      {
    //        "serviceTitle": "配菜换购",
    //        "adjustedAmount": "20",
    //        "productId": "200",
    //        "addItemThirdPartyId": "1002"
    //      }
    //    ],
    //    "bizType": 10
    //  }
    //}
    public class GetConsumed
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string traceId { get; set; }
        public GetConsumedData data { get; set; }
    }
    /// <summary>
    /// Data of the getconsumed reply; Inquire reads only dealPrice from it.
    /// </summary>
    public class GetConsumedData
    {
        /// <summary>
        /// 券码
        /// </summary>
        public string receiptCode { get; set; }
        /// <summary>
        /// 平台传入的合作方产品线商品线
        /// </summary>
        public string dealId { get; set; }
        /// <summary>
        /// 商品组合标签，搜索SKUID的时候搜这个字段
        /// </summary>
        public string dealGroupId { get; set; }
        public int productType { get; set; }
        public string productItemId { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string dealTitle { get; set; }
        /// <summary>
        /// 团购价格
        /// </summary>
        public double dealPrice { get; set; }
        /// <summary>
        /// 商品的市场价
        /// </summary>
        public double dealMarketPrice { get; set; }
        /// <summary>
        /// 订单级商家优惠金额
        /// </summary>
        public double orderShopPromoAmount { get; set; }
        /// <summary>
        /// 核销门店ID
        /// </summary>
        public string verifyAccount { get; set; }
        /// <summary>
        /// 核销渠道 
        /// </summary>
        public string verifyChannel { get; set; }
        /// <summary>
        /// 核销时间
        /// </summary>
        public string verifyTime { get; set; }
        /// <summary>
        /// 团购券的业务类型
        /// </summary>
        public int bizType { get; set; }
        /// <summary>
        /// 订单级商家优惠明细信息
        /// </summary>
        public List<ReceiptShopPromo> orderShopPromoDetails { get; set; }
        /// <summary>
        /// 加购优惠明细数据，非必选
        /// </summary>
        public List<RadditionItemInfo> additionItemInfos { get; set; }
    }
 
    public class ReceiptShopPromo
    {
        /// <summary>
        /// 商家优惠金额
        /// </summary>
        public double promoAmount { get; set; }
        /// <summary>
        /// 商家优惠类型
        /// </summary>
        public int promoType { get; set; }
        /// <summary>
        /// 商家优惠描述
        /// </summary>
        public string desc { get; set; }
    }

    /// <summary>
    /// Reply of the reverse-consume call; Refund checks only its code and msg.
    /// </summary>
    public class ReverseConsume
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string traceId { get; set; }
        public ReverseConsumeData data { get; set; }
    }
    public class ReverseConsumeData
    {
        public List<ReceiptConsumeResult> result { get; set; }
    }
}
