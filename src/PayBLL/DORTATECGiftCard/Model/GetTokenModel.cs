using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace PayBLL.DORTATECGiftCard.Model
{
    /// <summary>
    ///     接口返回通用类
    /// </summary>
    public class BaseResponse
    {
        /// <summary>
        ///     返回码
        /// </summary>
        public int code { get; set; }

        /// <summary>
        ///     返回描述
        /// </summary>
        public string msg { get; set; }
    }

    #region 获取TOKEN

    /// <summary>
    ///     获取token请求参数
    /// </summary>
    public class GetTokenRequest
    {
        /// <summary>
        ///     登录账号个数必须小于30字符大小写识别
        /// </summary>
        public string account { get; set; }

        /// <summary>
        ///     登录密码个数必须小于30字符大小写识别
        /// </summary>
        public string password { get; set; }
    }

    /// <summary>
    ///     获取TOKEN响应
    /// </summary>
    public class GetTokenResponse : BaseResponse
    {
        /// <summary>
        ///     返回值
        /// </summary>
        public TokenData data { get; set; }
    }

    /// <summary>
    ///     token返回值
    /// </summary>
    public class TokenData
    {
        /// <summary>
        ///     唯一token
        /// </summary>
        public string token { get; set; }

        /// <summary>
        ///     有效时间戳 如果token不存在或者已经过期或者已被新token顶掉均提示用户重新登陆
        /// </summary>
        public long expirationTime { get; set; }
    }

    #endregion 获取TOKEN

    #region 支付下单

    /// <summary>
    ///     支付下单-上送参数
    /// </summary>
    public class OrderRequest
    {
        /// <summary>
        ///     签名 sing = Md5(posNo+appKey+wayCode+amount+timeStamp+nonce+sha256(appSecret))
        ///     nonce与timeStamp的前2位保持一致
        ///     timeStamp与nonce的后2位保持一致
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        ///     时间戳 （13位时间戳毫秒）
        /// </summary>
        public long timeStamp { get; set; }

        /// <summary>
        ///     收银机编号 对应门店号
        /// </summary>
        public string posNo { get; set; }

        /// <summary>
        ///     商户appID
        /// </summary>
        public string appKey { get; set; }

        /// <summary>
        ///     支付方式
        /// </summary>
        public string wayCode { get; set; }

        /// <summary>
        ///     支付金额 单位分
        /// </summary>
        public int amount { get; set; }

        /// <summary>
        ///     业务回调通知接口地址 异步回调地址
        /// </summary>
        public string notifyUrl { get; set; }

        /// <summary>
        ///     渠道扩展 否 现口碑无折扣调用支付宝门店信息接口扩展参数 支付宝需要调用门店信息接口获取支付宝的门店ID
        /// </summary>
        public object channelExtra { get; set; }

        /// <summary>
        ///     分账 0.不分账 2.分账
        /// </summary>
        public string divisionMode { get; set; }

        /// <summary>
        ///     订单备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        ///     商家订单流水号唯一标识
        /// </summary>
        public string mchGlideNo { get; set; }

        /// <summary>
        ///     随机字符串（与签名sign相同）
        /// </summary>
        public string nonce { get; set; }

        /// <summary>
        ///     公司编号
        /// </summary>
        public string companyNo { get; set; }

        /// <summary>
        ///     客户付款条码 微信、支付宝商家扫描条形码传该参数
        /// </summary>
        public string payCode { get; set; }

        /// <summary>
        ///     票务提供商编号 X3电/ 展网/短信兑换券 CQ重庆
        /// </summary>
        public string exchangeNo { get; set; }

        /// <summary>
        ///     收银员编号
        /// </summary>
        public string cashierNo { get; set; }

        /// <summary>
        ///     支付场景，目前有：OFFLINE（线下场景），INSIDE（园内场景）
        /// </summary>
        public string scene { get; set; }

        /// <summary>
        ///     门店交易场景信息
        /// </summary>
        public string sceneExtra { get; set; }
    }

    /// <summary>
    ///     分享的信息
    /// </summary>
    public class ShareTrack
    {
        /// <summary>
        ///     活动编号
        /// </summary>
        public string actionNo { get; set; }

        /// <summary>
        ///     分享商品编号
        /// </summary>
        public string commoNo { get; set; }

        /// <summary>
        ///     分享人手机号
        /// </summary>
        public string shareSum { get; set; }

        /// <summary>
        ///     拉新人手机号
        /// </summary>
        public string hortSum { get; set; }

        /// <summary>
        ///     卡小离手机号
        /// </summary>
        public string adjustSum { get; set; }
    }

    /// <summary>
    ///     支付渠道扩展参数
    /// </summary>
    public class CQChannelExtraRequest
    {
        /// <summary>
        ///     票种来源：10 非实名制，20 实名制
        /// </summary>
        public string tktSource { get; set; }
    }

    /// <summary>
    ///     退款渠道扩展参数
    /// </summary>
    public class CQChannelExtraRufund
    {
        /// <summary>
        ///     实体门票卡号
        /// </summary>
        public string cardNo { get; set; }
    }

    /// <summary>
    ///     支付下单-下单返回
    /// </summary>
    public class OrderResponse : BaseResponse
    {
        /// <summary>
        ///     返回值
        /// </summary>
        public OrderData data { get; set; }
    }

    /// <summary>
    ///     返回值
    /// </summary>
    public class OrderData
    {
        /// <summary>
        ///     支付调单号
        /// </summary>
        public string payOrderId { get; set; }

        /// <summary>
        ///     订单状态 0：订单生成 1：支付中 2：支付成功 3：退款中、4：退款成功 9：下单失败
        /// </summary>
        public int? state { get; set; }

        /// <summary>
        ///     商户订单流水号
        /// </summary>
        public string mchGlideNo { get; set; }

        /// <summary>
        ///     平台订单号
        /// </summary>
        public string platOrderNo { get; set; }

        /// <summary>
        ///     实际支付金额 单位分
        /// </summary>
        public int? actualAmount { get; set; }

        /// <summary>
        ///     折扣金额 单位分
        /// </summary>
        public int? discountAmount { get; set; }

        /// <summary>
        ///     支付金额 单位分
        /// </summary>
        public int? amount { get; set; }

        /// <summary>
        ///     折扣描述 例如：PERSONAL会员支付折扣 符合该折扣政策的每单折扣金额为实付金额*15%
        /// </summary>
        public string discountDesc { get; set; }

        /// <summary>
        ///     订单交易时间格式 yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string orderDate { get; set; }

        /// <summary>
        ///     渠道订单号
        /// </summary>
        public string channelOrderNo { get; set; }

        /// <summary>
        ///     支付渠道 支付宝、微信、银联等
        /// </summary>
        public string ifCode { get; set; }

        /// <summary>
        ///     支付方式
        /// </summary>
        public string wayCode { get; set; }

        /// <summary>
        ///     票务编号 X3电：点世城商0.01元测试票为200001
        /// </summary>
        public string exchangeNo { get; set; }

        /// <summary>
        ///     渠道用户标识，如微信open_id，支付宝账号
        /// </summary>
        public string channelUser { get; set; }

        /// <summary>
        ///     paymentList
        /// </summary>
        public List<PaymentInfo> paymentList { get; set; }
    }

    /// <summary>
    ///     多方支付明细
    /// </summary>
    public class PaymentInfo
    {
        /// <summary>
        ///     支付方式
        /// </summary>
        public string paymentType { get; set; }

        /// <summary>
        ///     支付流水号
        /// </summary>
        public string paymentNo { get; set; }

        /// <summary>
        ///     支付描述
        /// </summary>
        public string paymentName { get; set; }

        /// <summary>
        ///     支付金额（如果退款则为负数）
        /// </summary>
        public decimal paymentAmount { get; set; }
    }

    /// <summary>
    /// Turns order states into text via Description attributes.
    /// </summary>
    internal static class OrderStateEnumsExtensions
    {
        public static string GetDescription(this OrderStateEnums value)
        {
            // GetField finds nothing for a value with no named member, so the raw number is
            // returned.
            var field = value.GetType().GetField(value.ToString());
            if (field == null) return value.ToString();

            // A member without a Description attribute falls back to its name.
            var attr = (DescriptionAttribute) Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attr != null ? attr.Description : value.ToString();
        }

        /// <summary>
        ///     根据数值获取描述（兼容未知状态）
        /// </summary>
        public static string GetDescription(int state)
        {
            // Checked first so an undefined number, e.g. 7, gives "未知状态(7)" and not a bare number.
            if (Enum.IsDefined(typeof(OrderStateEnums), state))
                return ((OrderStateEnums) state).GetDescription();
            // Output text depends only on the int, so it also covers states the service adds
            // later.
            return $"未知状态({state})";
        }
    }

    /// <summary>
    ///     查询账户余额参数
    /// </summary>
    public class QueryBalanceRequest
    {
        /// <summary>
        ///     签名
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        ///     时间戳 （13位时间戳毫秒）
        /// </summary>
        public long timeStamp { get; set; }

        /// <summary>
        ///     商户appID
        /// </summary>
        public string appKey { get; set; }

        /// <summary>
        ///     随机字符串（与签名sign相同）
        /// </summary>
        public string nonce { get; set; }

        /// <summary>
        ///     公司编号
        /// </summary>
        public string companyNo { get; set; }

        /// <summary>
        ///     账户id 需要查询账户的支付调单号
        /// </summary>
        public string payCode { get; set; }

        /// <summary>
        ///     只管理后台要查询的账户类型和票务提供商查询才需要填写门店号
        /// </summary>
        public string posNo { get; set; }

        /// <summary>
        ///     账户类型枚举 OPERATING 经营账户，CHANNEL_CHARGE_FUND 渠道手续费账户，CHANNEL_SHARING_FUND 渠道分润账户，
        ///     TICKET_PROVIDER_CHARGE_FUND 票务提供商手续费账户，TICKET_PROVIDER_SHARING_FUND 票务提供商分润账户
        /// </summary>
        public string wayCode { get; set; }

        /// <summary>
        ///     票务提供商编号分账使用的信息 X3电/ 展网/短信兑换券 CQ重庆
        /// </summary>
        public int? tktSource { get; set; }
    }

    /// <summary>
    ///     查询账户余额返回参数
    /// </summary>
    public class QueryBalanceResponse : BaseResponse
    {
        /// <summary>
        ///     返回值
        /// </summary>
        public BalanceData data { get; set; }
    }

    /// <summary>
    ///     返回值
    /// </summary>
    public class BalanceData
    {
        /// <summary>
        ///     账户id 需要查询账户的支付调单号
        /// </summary>
        public string account { get; set; }

        /// <summary>
        ///     账户余额
        /// </summary>
        public decimal balance { get; set; }
    }

    #endregion 支付下单

    #region 支付查询-上送参数

    /// <summary>
    ///     支付查询-上送参数
    /// </summary>
    public class QueryRequest
    {
        /// <summary>
        ///     签名
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        ///     时间戳 （13位时间戳毫秒）
        /// </summary>
        public long timeStamp { get; set; }

        /// <summary>
        ///     收银机编号 对应门店号
        /// </summary>
        public string posNo { get; set; }

        /// <summary>
        ///     商户appID
        /// </summary>
        public string appKey { get; set; }

        /// <summary>
        ///     订单号 支付调单号
        /// </summary>
        public string orderId { get; set; }

        /// <summary>
        ///     订单类型 PAY:支付单 REFUND退款单
        /// </summary>
        public string orderType { get; set; }

        /// <summary>
        ///     商户订单流水号 商户订单流水号
        /// </summary>
        public string mchGlideNo { get; set; }

        /// <summary>
        ///     平台订单号 平台订单流水号
        /// </summary>
        public string platOrderNo { get; set; }

        /// <summary>
        ///     随机字符串（与签名sign相同）
        /// </summary>
        public string nonce { get; set; }

        /// <summary>
        ///     公司编号
        /// </summary>
        public string companyNo { get; set; }

        /// <summary>
        ///     wayCode
        /// </summary>
        public string wayCode { get; set; }

        /// <summary>
        ///     渠道订单号
        /// </summary>
        public string channelOrderNo { get; set; }
    }

    /// <summary>
    ///     支付查询响应
    /// </summary>
    public class QueryResponse : BaseResponse
    {
        /// <summary>
        ///     返回值
        /// </summary>
        public QueryData data { get; set; }
    }

    /// <summary>
    ///     返回值
    /// </summary>
    public class QueryData
    {
        /// <summary>
        ///     ifCode
        /// </summary>
        public string ifCode { get; set; }

        /// <summary>
        ///     支付方式
        /// </summary>
        public string wayCode { get; set; }

        /// <summary>
        ///     支付金额 单位分
        /// </summary>
        public int? amount { get; set; }

        /// <summary>
        ///     订单状态 0：订单生成 1：支付中 2：支付成功 3：退款中、4：退款成功 9：下单失败
        /// </summary>
        public int? state { get; set; }

        /// <summary>
        ///     渠道订单号 渠道订单号（支付宝、微信支付返回的订单号）
        /// </summary>
        public string channelOrderNo { get; set; }

        /// <summary>
        ///     商户订单流水号 商户订单流水号
        /// </summary>
        public string mchGlideNo { get; set; }

        /// <summary>
        ///     平台订单号 平台订单流水号
        /// </summary>
        public string platOrderNo { get; set; }

        /// <summary>
        ///     订单类型 PAY:支付单 REFUND退款单
        /// </summary>
        public string orderType { get; set; }

        /// <summary>
        ///     实际支付金额 单位分
        /// </summary>
        public int? actualAmount { get; set; }

        /// <summary>
        ///     折扣描述 折扣描述
        /// </summary>
        public string discountDesc { get; set; }

        /// <summary>
        ///     订单交易时间格式 yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string orderDate { get; set; }

        /// <summary>
        ///     折扣金额 单位分
        /// </summary>
        public int? discountAmount { get; set; }

        /// <summary>
        ///     票务编号 X3电：点世城商0.01元测试票为200001
        /// </summary>
        public string exchangeNo { get; set; }

        /// <summary>
        ///     调单号 调单号
        /// </summary>
        public string orderId { get; set; }

        /// <summary>
        ///     paymentList
        /// </summary>
        public List<PaymentInfo> paymentList { get; set; }
    }

    #endregion 支付查询-上送参数

    #region 刷新token

    /// <summary>
    ///     刷新token请求参数
    /// </summary>
    public class RefreshTokenRequest
    {
        /// <summary>
        ///     平台系统代码（X3电/ 展网/短信兑换券 CQ重庆）
        /// </summary>
        public string sysCode { get; set; }

        /// <summary>
        ///     商户appID
        /// </summary>
        public string appKey { get; set; }

        /// <summary>
        ///     时间戳
        /// </summary>
        public string timeStamp { get; set; }

        /// <summary>
        ///     随机字符串（与签名sign相同）
        /// </summary>
        public string nonce { get; set; }
    }

    #endregion 刷新token

    #region 下单退款

    /// <summary>
    ///     退款下单-上送参数
    /// </summary>
    public class RefundRequest
    {
        /// <summary>
        ///     签名
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        ///     时间戳 （13位时间戳毫秒）
        /// </summary>
        public long timeStamp { get; set; }

        /// <summary>
        ///     收银机编号 对应门店号
        /// </summary>
        public string posNo { get; set; }

        /// <summary>
        ///     商户appID
        /// </summary>
        public string appKey { get; set; }

        /// <summary>
        ///     商户订单流水号唯一标识
        /// </summary>
        public string mchGlideNo { get; set; }

        /// <summary>
        ///     随机字符串（与签名sign相同）
        /// </summary>
        public string nonce { get; set; }

        /// <summary>
        ///     公司编号
        /// </summary>
        public string companyNo { get; set; }

        /// <summary>
        ///     原支付单商家流水号
        /// </summary>
        public string oldMchGlideNo { get; set; }

        /// <summary>
        ///     原支付单调单号
        /// </summary>
        public string oldPayOrderId { get; set; }

        /// <summary>
        ///     WAYCODE_ALI 支付宝 WAYCODE_WECHAT微信WAYCODE_PERPETUATE永续卡 WAYCODE_WECHAT_ELEC_CARD
        ///     微信电子卡（功德码）WAYCODE_UNION银联
        /// </summary>
        public string wayCode { get; set; }

        /// <summary>
        ///     上送退款金额
        /// </summary>
        public int amount { get; set; }

        /// <summary>
        ///     原平台订单流水号
        /// </summary>
        public string oldPlatOrderNo { get; set; }

        /// <summary>
        ///     原渠道订单号
        /// </summary>
        public string oldChannelOrderNo { get; set; }

        /// <summary>
        ///     渠道订单号 证券编号 X3电/ 展网/短信兑换券 CQ重庆
        /// </summary>
        public string exchangeNo { get; set; }

        /// <summary>
        ///     业务回调通知接口地址 异步回调地址
        /// </summary>
        public string notifyUrl { get; set; }

        /// <summary>
        ///     收银员编号
        /// </summary>
        public string cashierNo { get; set; }

        /// <summary>
        ///     实体门票卡号 channelExtra
        /// </summary>
        public string channelExtra { get; set; }
    }

    /// <summary>
    ///     退款渠道扩展参数
    /// </summary>
    public class CQRefundChannelExtra
    {
        /// <summary>
        ///     实体门票卡号
        /// </summary>
        public string cardNo { get; set; }
    }

    /// <summary>
    ///     退款下单-返回值
    /// </summary>
    public class RefundResponse : BaseResponse
    {
        /// <summary>
        ///     返回值
        /// </summary>
        public RefundData data { get; set; }
    }

    /// <summary>
    ///     返回值
    /// </summary>
    public class RefundData
    {
        /// <summary>
        ///     退款金额 单位分 PLAT_ORDER_NOT_EXIST查询不到订单 PARAM_INVALID参数为空
        /// </summary>
        public int? amount { get; set; }

        /// <summary>
        ///     订单状态 0：订单生成 1：支付中 2：支付成功 3：退款中、4：退款成功 9：下单失败
        /// </summary>
        public int? state { get; set; }

        /// <summary>
        ///     渠道订单号
        /// </summary>
        public string channelOrderNo { get; set; }

        /// <summary>
        ///     商户订单流水号
        /// </summary>
        public string mchGlideNo { get; set; }

        /// <summary>
        ///     平台订单号
        /// </summary>
        public string platOrderNo { get; set; }

        /// <summary>
        ///     实际支付金额 单位分 0.00元
        /// </summary>
        public int? actualAmount { get; set; }

        /// <summary>
        ///     折扣金额 单位分 0.00元
        /// </summary>
        public int? discountAmount { get; set; }

        /// <summary>
        ///     票务编号
        /// </summary>
        public string exchangeNo { get; set; }

        /// <summary>
        ///     退款订单交易时间格式 yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string orderDate { get; set; }

        /// <summary>
        ///     退款单号
        /// </summary>
        public string refundOrderId { get; set; }

        /// <summary>
        ///     原支付调单号
        /// </summary>
        public string oldPayOrderId { get; set; }

        /// <summary>
        ///     ifCode
        /// </summary>
        public string ifCode { get; set; }

        /// <summary>
        ///     支付方式
        /// </summary>
        public string wayCode { get; set; }

        /// <summary>
        ///     paymentList
        /// </summary>
        public List<PaymentInfo> paymentList { get; set; }
    }

    #endregion 下单退款
}
