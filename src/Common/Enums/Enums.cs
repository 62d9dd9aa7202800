/*
 * Defines numeric codes for payment method, transaction status, transaction type and a few
 * settings. Many members are aliases of one value, and each member carries a Description attribute
 * with its display text. AuthTypeHelper maps input strings to Enum_AuthType in two ways:
 * GetAuthType reads the number embedded in a payment code, and GetPayType infers the method from
 * the prefix and length of a scanned auth code. Both return None (0) for input they cannot read,
 * so 0 also means unrecognized.
 */
using System.ComponentModel;

namespace Common.Enums
{
    /// <summary>
    /// 支付方式：值为支付代码 Auth_type 第 8-10 位(如 0100061018 中的 018)，同一方式的不同写法为同值别名，应答用先写的名称(EnumHelper.GetName)
    /// </summary>
    public enum Enum_AuthType
    {
        /// <summary>
        /// None and 未知 share 0, which is the value of a default-initialized field and the result
        /// both helper methods give for unreadable input.
        /// </summary>
        [Description("未指定")]
        None = 0,
        [Description("未指定")]
        未知 = None,
        /// <summary>
        /// 微信
        /// </summary>
        [Description("微信")]
        WX = 1,
        /// <summary>
        /// Each alias is written as = WX rather than as a literal, so parsing any of these names
        /// (for example Enum.Parse with "WEIXIN") yields 1 and the group stays tied to one value.
        /// </summary>
        [Description("微信")]
        微信 = WX,
        [Description("微信")]
        微支付 = WX,
        [Description("微信")]
        WEIXIN = WX,
        [Description("微信")]
        WxBarCode = WX,
        [Description("微信")]
        付款码 = WX,
        [Description("微信")]
        扫码 = WX,
        /// <summary>
        /// 支付宝
        /// </summary>
        [Description("支付宝")]
        ALIPAY = 2,
        [Description("支付宝")]
        支付宝 = ALIPAY,
        [Description("支付宝")]
        正扫 = ALIPAY,
        /// <summary>
        /// 银联
        /// </summary>
        [Description("银联")]
        UPCPOS = 3,
        [Description("银联")]
        银联二维码 = UPCPOS,
        /// <summary>
        /// 京东
        /// </summary>
        [Description("京东")]
        JF = 4,
        [Description("京东")]
        京东买码付 = JF,
        /// <summary>
        /// 云闪付
        /// </summary>
        [Description("云闪付")]
        银联买码付 = 5,
        [Description("刷脸")]
        刷脸 = 6,
        /// <summary>
        /// WxScan (7) is a separate value from WX (1), so a comparison against WX does not match
        /// it.
        /// </summary>
        [Description("主扫")]
        WxScan = 7,
        [Description("主扫")]
        主扫 = WxScan,
        [Description("微信小程序")]
        Wx_MiniApp = 8,
        [Description("微信小程序")]
        Wx_Applet = Wx_MiniApp,
        [Description("微信小程序(轻)")]
        WxSmall = 9,
        [Description("微信Native")]
        WECHAT_NATIVE = 10,
        [Description("微信JSAPI")]
        WECHAT_JSAPI = 11,
        [Description("餐券")]
        餐券 = 12,
        [Description("线上桌牌码纯二维码")]
        线上桌牌码纯二维码 = 13,
        [Description("三方认证支付")]
        三方认证支付 = 14,
        [Description("中原通")]
        ZYT = 15,
        [Description("银联_百信联票务")]
        UPCPOS_BXLP = 16,
        [Description("百信联票务")]
        BXLP = 17,
        /// <summary>
        /// Values 18 to 20 have no member, but a cast in GetAuthType can still produce them, and
        /// Enum.IsDefined returns false for such results.
        /// </summary>
        [Description("财付通")]
        CFT = 21,
        [Description("券")]
        COUPON = 22
    }

    /// <summary>
    /// 交易状态，同一状态的不同写法为同值别名
    /// </summary>
    public enum Enum_PayStatuss
    {
        /// <summary>
        /// Statuses use the same alias scheme, for example SUCCESS, 成功 and Paied all equal 2, so
        /// comparing by value treats every spelling of a status as one.
        /// </summary>
        [Description("待支付")]
        Pending = 0,
        [Description("待支付")]
        UnPaid = Pending,
        [Description("待支付")]
        WAIT_BUYER_PAY = Pending,
        [Description("支付中")]
        支付中 = 1,
        [Description("支付中")]
        Paying = 支付中,
        [Description("支付中")]
        Paymenting = 支付中,
        [Description("支付中")]
        交易中 = 支付中,
        [Description("成功")]
        Success = 2,
        [Description("成功")]
        SUCCESS = Success,
        [Description("成功")]
        成功 = Success,
        [Description("成功")]
        支付成功 = Success,
        [Description("成功")]
        交易成功 = Success,
        [Description("成功")]
        PaidSucced = Success,
        [Description("成功")]
        Paysuccess = Success,
        [Description("成功")]
        Pay_SUCCESS = Success,
        [Description("成功")]
        Paied = Success,
        [Description("成功")]
        已付 = Success,
        [Description("成功")]
        Completed = Success,
        [Description("成功")]
        构建成功 = Success,
        [Description("失败")]
        FAIL = 3,
        [Description("失败")]
        Fail = FAIL,
        [Description("失败")]
        失败 = FAIL,
        [Description("失败")]
        支付失败 = FAIL,
        [Description("失败")]
        交易失败 = FAIL,
        [Description("异常")]
        Exception = 4,
        [Description("异常")]
        支付异常 = Exception,
        [Description("异常")]
        进入异常 = Exception,
        [Description("交易无效")]
        交易无效 = 5,
        [Description("已退款")]
        Refund = 6,
        [Description("已退款")]
        REFUND = Refund,
        [Description("已退款")]
        Refunded = Refund,
        [Description("已退款")]
        已退款 = Refund,
        [Description("已退款")]
        退款 = Refund,
        [Description("已退款")]
        退款成功 = Refund,
        [Description("退款中")]
        REFUNDING = 7,
        [Description("退款失败")]
        REFUNDFAIL = 8,
        [Description("已撤销")]
        Cancel = 9,
        [Description("已撤销")]
        CANCEL = Cancel,
        [Description("已撤销")]
        已撤销 = Cancel,
        [Description("撤销异常")]
        撤销異常 = 10,
        [Description("已关闭")]
        Closed = 11,
        [Description("已关闭")]
        已关闭 = Closed,
        [Description("未发送")]
        NOTSEND = 12,
        [Description("混合支付")]
        BLEND = 13,
        /// <summary>
        /// SUCCESS_FAIL (14) and BLEND (13) are distinct from Success (2), so a check for Success
        /// alone does not cover them.
        /// </summary>
        [Description("部分成功")]
        SUCCESS_FAIL = 14,
        [Description("未知")]
        UNKNOWN = 15
    }

    /// <summary>
    /// 交易类型
    /// </summary>
    public enum Enum_PayTyp
    {
        /// <summary>
        /// 空 (0) is what an unassigned Enum_PayTyp field holds.
        /// </summary>
        [Description("空")]
        空 = 0,
        [Description("被扫")]
        被扫 = 1,
        [Description("被扫")]
        _条码支付 = 被扫,
        [Description("正扫")]
        正扫 = 2,
        [Description("查询")]
        Query = 3,
        [Description("退款")]
        REFUND = 4,
        [Description("撤销")]
        撤销 = 5,
        [Description("刷卡撤销")]
        刷卡撤销 = 6
    }

    /// <summary>
    /// 活动类型
    /// </summary>
    public enum Enum_ActPayType
    {
        [Description("单品活动")]
        GoodInfo = 1,
        [Description("比例分配")]
        Percentage = 2
    }

    /// <summary>
    /// HTTP 方法
    /// </summary>
    public enum HttpMethodEnums
    {
        /// <summary>
        /// POST is 0, so an unset HttpMethodEnums field means POST; Post is an alias of the same
        /// value.
        /// </summary>
        POST = 0,
        Post = POST,
        GET = 1
    }

    /// <summary>
    /// 礼品卡支付途径
    /// </summary>
    public enum WayCodeEnums
    {
        /// <summary>
        /// 实体卡
        /// </summary>
        P_CARD = 0,
        /// <summary>
        /// 餐券二维码
        /// </summary>
        CQ_QR = 1
    }

    /// <summary>
    /// 枚举取值方式
    /// </summary>
    public enum EnumType
    {
        /// <summary>
        /// 数值(3 位，左补 0)
        /// </summary>
        Int = 0,
        /// <summary>
        /// 名称
        /// </summary>
        String = 1
    }

    /// <summary>
    /// 签名摘要算法
    /// </summary>
    public enum HashAlgorithmType
    {
        /// <summary>
        /// SHA1 is 0 and therefore the default when no algorithm is assigned.
        /// </summary>
        SHA1 = 0,
        SHA256 = 1
    }

    /// <summary>
    /// 支付方式识别
    /// </summary>
    public static class AuthTypeHelper
    {
        /// <summary>
        /// 支付代码 Auth_type 的第 8-10 位对应的支付方式
        /// </summary>
        public static Enum_AuthType GetAuthType(string auth_type)
        {
            if (string.IsNullOrEmpty(auth_type))
            {
                return Enum_AuthType.None;
            }
            // Strings of 10 or more characters take the three characters at positions 8 to 10, for
            // example "0100061002" gives "002", which parses as 2 (ALIPAY); shorter strings are
            // parsed whole, so "5" gives 银联买码付.
            var code = auth_type.Length >= 10 ? auth_type.Substring(7, 3) : auth_type;
            int value;
            // The parsed number is cast without a range check, so "999" returns a value with no
            // named member; non-numeric text returns None.
            return int.TryParse(code, out value) ? (Enum_AuthType)value : Enum_AuthType.None;
        }

        /// <summary>
        /// 按付款码前缀识别支付方式
        /// </summary>
        public static Enum_AuthType GetPayType(string authCode)
        {
            if (string.IsNullOrEmpty(authCode))
            {
                return Enum_AuthType.None;
            }
            var len = authCode.Length;
            // p2 is the first two characters, or the whole string when it has one character; each
            // later list check appends a comma so p2 is compared against two-digit entries.
            var p2 = len >= 2 ? authCode.Substring(0, 2) : authCode;
            // Codes of at least 18 characters starting 10 to 19 return WEIXIN, which equals WX
            // (1); this test runs first.
            if (len >= 18 && "10,11,12,13,14,15,16,17,18,19,".IndexOf(p2 + ",") != -1)
            {
                return Enum_AuthType.WEIXIN;
            }
            // Alipay is chosen for codes of 16 to 24 characters starting 25 to 30, or for exactly
            // 35 characters starting with "fp"; for example, an 18-character code beginning "28"
            // lands here.
            if ((len > 15 && len < 25 && "25,26,27,28,29,30,".IndexOf(p2 + ",") != -1) || (len == 35 && authCode.StartsWith("fp")))
            {
                return Enum_AuthType.ALIPAY;
            }
            // A "62" prefix returns 银联二维码 (value 3) at any length.
            if (p2 == "62")
            {
                return Enum_AuthType.银联二维码;
            }
            // Exactly 18 characters starting 91, 92 or 93 return 京东买码付 (value 4).
            if (len == 18 && "91,92,93,".IndexOf(p2 + ",") != -1)
            {
                return Enum_AuthType.京东买码付;
            }
            // Any other input returns None, including a code starting "10" that is shorter than 18
            // characters.
            return Enum_AuthType.None;
        }
    }
}
