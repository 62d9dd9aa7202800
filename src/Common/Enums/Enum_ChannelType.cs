/*
 * Lists payment channels as integer codes. Each code has a first member followed by alias members
 * that are assigned that member, and every member of a code carries the same DescriptionAttribute
 * text. EnumHelper reads these by reflection. GetDescription returns the shared text whichever
 * alias Enum.GetName reports. GetName returns the first equal field reflection lists, which in
 * declaration order is the group's first member. GetValueToString pads the number, for example 61
 * to "061" with EnumType.Int. Because aliases are equal values, comparisons, switch statements and
 * dictionary keys treat every alias of a code as the same channel.
 */
using System.ComponentModel;

namespace Common.Enums
{
    /// <summary>
    /// 支付通道：值为支付代码 Auth_type 第 3-7 位的通道编码(如 0100061018 中的 00061)。
    /// 同一通道在各处使用的不同写法为同值别名，Description 为通道名称。
    /// </summary>
    public enum Enum_ChannelType
    {
        /// <summary>
        /// 空 (00000，空)
        /// </summary>
        [Description("空")]
        空 = 0,
        /// <summary>
        /// Aliases are assigned the first member rather than a literal, so they always carry its
        /// number. With 0 here, default(Enum_ChannelType) and any unset field of this type equal 空,
        /// NONE and None at once. GetValueToString with EnumType.Int gives "000" for them.
        /// </summary>
        [Description("空")]
        NONE = 空,
        /// <summary>
        /// NONE and None differ only in letter case and share 0, so a case-insensitive Enum.Parse
        /// of "none" gives the same value whichever one it matches.
        /// </summary>
        [Description("空")]
        None = 空,
        /// <summary>
        /// 自动识别 (00001，自动)
        /// </summary>
        [Description("自动识别")]
        AUTO = 1,
        /// <summary>
        /// 微信支付 and 未知 both equal AUTO (1). GetDescription on either returns 自动识别, and GetName in
        /// declaration order returns "AUTO".
        /// </summary>
        [Description("自动识别")]
        微信支付 = AUTO,
        /// <summary>
        /// Value 1 renders as "001" through the EnumType.Int overload for all three names.
        /// </summary>
        [Description("自动识别")]
        未知 = AUTO,
        /// <summary>
        /// 农行一网通 (00002，AgricultureBank)
        /// </summary>
        [Description("农行一网通")]
        NHZF = 2,
        /// <summary>
        /// Five members share 2. A switch on this enum may use only one of them as a case label; a
        /// second case naming another alias is a duplicate-value compile error.
        /// </summary>
        [Description("农行一网通")]
        农业银行扫码支付_Casher = NHZF,
        /// <summary>
        /// Enum.Parse of any alias text, such as "农行一网通", returns 2. ToString on the result may
        /// print a different alias, so comparing stored names as strings can miss matches that
        /// comparing values finds.
        /// </summary>
        [Description("农行一网通")]
        农行一网通 = NHZF,
        [Description("农行一网通")]
        农行二维码退款 = NHZF,
        [Description("农行一网通")]
        农行移动 = NHZF,
        /// <summary>
        /// 宝盟 (00003，BMPPay)
        /// </summary>
        [Description("宝盟")]
        BMPPay = 3,
        /// <summary>
        /// BMP, 刷卡退款, 宝尊POS and 宝盟 all equal BMPPay (3); the EnumType.Int overload renders each as
        /// "003".
        /// </summary>
        [Description("宝盟")]
        BMP = BMPPay,
        [Description("宝盟")]
        刷卡退款 = BMPPay,
        [Description("宝盟")]
        宝尊POS = BMPPay,
        [Description("宝盟")]
        宝盟 = BMPPay,
        /// <summary>
        /// 宝盟RSA (00004，BMPPayRSA)
        /// </summary>
        [Description("宝盟RSA")]
        BMPPayRSA = 4,
        /// <summary>
        /// 建行直连退款 is in this group only because it is assigned BMPPayRSA (4). Group membership
        /// comes from the assignment alone, not from the text of a name.
        /// </summary>
        [Description("宝盟RSA")]
        BMPRSA = BMPPayRSA,
        [Description("宝盟RSA")]
        宝尊POS加密 = BMPPayRSA,
        [Description("宝盟RSA")]
        宝盟RSA = BMPPayRSA,
        [Description("宝盟RSA")]
        建行直连退款 = BMPPayRSA,
        /// <summary>
        /// 中行国际支付 (00005，BOCPay)
        /// </summary>
        [Description("中行国际支付")]
        BOCZF = 5,
        /// <summary>
        /// A new alias for 5 must be assigned BOCZF and copy the Description text 中行国际支付. That
        /// keeps GetDescription's result the same whichever alias Enum.GetName reports.
        /// </summary>
        [Description("中行国际支付")]
        中行国际支付 = BOCZF,
        [Description("中行国际支付")]
        中行退款 = BOCZF,
        [Description("中行国际支付")]
        宝尊支付 = BOCZF,
        /// <summary>
        /// 拜银智能 (00006，BYZNPos)
        /// </summary>
        [Description("拜银智能")]
        BYZNPos = 6,
        /// <summary>
        /// BYZNPos and BYZNPOS are separate identifiers only because C# names are case-sensitive;
        /// both hold 6.
        /// </summary>
        [Description("拜银智能")]
        BYZNPOS = BYZNPos,
        [Description("拜银智能")]
        华夏银行退款 = BYZNPos,
        [Description("拜银智能")]
        拜银智能 = BYZNPos,
        [Description("拜银智能")]
        辉煌智能 = BYZNPos,
        /// <summary>
        /// 交行金融付 (00007，BankComm)
        /// </summary>
        [Description("交行金融付")]
        BankComm = 7,
        /// <summary>
        /// SPDB is in the group for 7, while SPDBBANK further down equals SwiftPassSpdb (90).
        /// Similar names in this enum do not imply equal values.
        /// </summary>
        [Description("交行金融付")]
        SPDB = BankComm,
        [Description("交行金融付")]
        交行金融付 = BankComm,
        [Description("交行金融付")]
        交通退款 = BankComm,
        [Description("交行金融付")]
        交通银行 = BankComm,
        /// <summary>
        /// 翼支付 (00008，BestPay)
        /// </summary>
        [Description("翼支付")]
        BestPay = 8,
        /// <summary>
        /// Enum.GetNames returns every alias as its own entry, so a list built from names shows
        /// five entries that all map to 8.
        /// </summary>
        [Description("翼支付")]
        XYZF = BestPay,
        [Description("翼支付")]
        合利宝 = BestPay,
        [Description("翼支付")]
        翼付通退款 = BestPay,
        [Description("翼支付")]
        翼支付 = BestPay,
        /// <summary>
        /// 百富 (00009，BestPayYF)
        /// </summary>
        [Description("百富")]
        BESTPAYYF = 9,
        /// <summary>
        /// The aliases of 9 render as "009" through GetValueToString with EnumType.Int.
        /// </summary>
        [Description("百富")]
        百富 = BESTPAYYF,
        [Description("百富")]
        翼富 = BESTPAYYF,
        [Description("百富")]
        钱包天下退款 = BESTPAYYF,
        /// <summary>
        /// 翼支付数据中台 (00010，BestpayOffline)
        /// </summary>
        [Description("翼支付数据中台")]
        BestpayOffline = 10,
        /// <summary>
        /// Five names resolve to 10. A Dictionary keyed by this enum treats them as one key, so
        /// adding under a second alias overwrites through the indexer or throws through Add.
        /// </summary>
        [Description("翼支付数据中台")]
        BESTPAYSQB = BestpayOffline,
        [Description("翼支付数据中台")]
        bestpay线下扫码退款 = BestpayOffline,
        [Description("翼支付数据中台")]
        翼支付数据中台 = BestpayOffline,
        [Description("翼支付数据中台")]
        翼支付线下 = BestpayOffline,
        /// <summary>
        /// 建行村村 (00011，CCBCPAYMIS)
        /// </summary>
        [Description("建行村村")]
        CCBCPAYMIS = 11,
        /// <summary>
        /// For any of the four names holding 11, GetName returns "CCBCPAYMIS" and GetDescription
        /// returns 建行村村.
        /// </summary>
        [Description("建行村村")]
        建行e商通mis = CCBCPAYMIS,
        [Description("建行村村")]
        建行村村 = CCBCPAYMIS,
        [Description("建行村村")]
        微众直连退款 = CCBCPAYMIS,
        /// <summary>
        /// 建行龙支付 (00012，CCBPay)
        /// </summary>
        [Description("建行龙支付")]
        CCB = 12,
        /// <summary>
        /// 建设银行 here is 12, while 建设银行退款 in the TrustPay group is 54; each name's value comes only
        /// from its own assignment.
        /// </summary>
        [Description("建行龙支付")]
        建行支付退款 = CCB,
        [Description("建行龙支付")]
        建行龙支付 = CCB,
        [Description("建行龙支付")]
        建设银行 = CCB,
        /// <summary>
        /// 建行企业付 (00013，CCBQYF)
        /// </summary>
        [Description("建行企业付")]
        CCBQYF = 13,
        /// <summary>
        /// ZLF and the three 建行企业付 names equal CCBQYF (13), so an equality test against CCBQYF is
        /// true for every one of them.
        /// </summary>
        [Description("建行企业付")]
        ZLF = CCBQYF,
        [Description("建行企业付")]
        建行企业付 = CCBQYF,
        [Description("建行企业付")]
        建行企业付聚合 = CCBQYF,
        [Description("建行企业付")]
        建行企业付退款 = CCBQYF,
        /// <summary>
        /// 建行全渠道 (00014，CCBQYFSDK)
        /// </summary>
        [Description("建行全渠道")]
        DHSMF = 14,
        /// <summary>
        /// The first member for 14 is DHSMF, so GetName returns "DHSMF" even when given 建行全渠道 or
        /// 建行退款_福汽.
        /// </summary>
        [Description("建行全渠道")]
        建行全渠道 = DHSMF,
        [Description("建行全渠道")]
        建行退款_福汽 = DHSMF,
        /// <summary>
        /// 重庆农商行 (00016，CDRCB)
        /// </summary>
        [Description("重庆农商行")]
        CDRCB = 16,
        /// <summary>
        /// No member holds 15. Casting 15 to this enum still works, Enum.IsDefined reports false,
        /// and GetDescription and GetName both fall back to ToString, giving "15".
        /// </summary>
        [Description("重庆农商行")]
        成都农商银行 = CDRCB,
        /// <summary>
        /// 成都农商银行, 成都联动退款 and 重庆农商行 all resolve to CDRCB (16).
        /// </summary>
        [Description("重庆农商行")]
        成都联动退款 = CDRCB,
        [Description("重庆农商行")]
        重庆农商行 = CDRCB,
        /// <summary>
        /// 重庆银行 (00017，CQPay)
        /// </summary>
        [Description("重庆银行")]
        CQPay = 17,
        /// <summary>
        /// CQKMK, 储蓄卡退款, 商户付 and 重庆银行 all hold 17, which the EnumType.Int overload writes as "017".
        /// </summary>
        [Description("重庆银行")]
        CQKMK = CQPay,
        [Description("重庆银行")]
        储蓄卡退款 = CQPay,
        [Description("重庆银行")]
        商户付 = CQPay,
        [Description("重庆银行")]
        重庆银行 = CQPay,
        /// <summary>
        /// 公积金 (00018，CQRCB)
        /// </summary>
        [Description("公积金")]
        CHINAMOBILE = 18,
        /// <summary>
        /// CHINAMOBILE leads the group for 18, separate from ChinaMobilePay (21) a few entries
        /// later.
        /// </summary>
        [Description("公积金")]
        公积金 = CHINAMOBILE,
        [Description("公积金")]
        重庆农商行退款 = CHINAMOBILE,
        [Description("公积金")]
        重庆农村 = CHINAMOBILE,
        /// <summary>
        /// 移动和包 (00019，Cashsell)
        /// </summary>
        [Description("移动和包")]
        Cashsell = 19,
        /// <summary>
        /// CASHSELL and Cashsell differ only in case and both equal 19, so a case-insensitive parse
        /// of either spelling lands on the same value.
        /// </summary>
        [Description("移动和包")]
        CASHSELL = Cashsell,
        [Description("移动和包")]
        Cashsell退款 = Cashsell,
        [Description("移动和包")]
        移动和包 = Cashsell,
        /// <summary>
        /// 唯创龙 (00020，VellelixPosCard)
        /// </summary>
        [Description("唯创龙")]
        CrmPosCard = 20,
        /// <summary>
        /// Six members hold 20. GetDescription returns 唯创龙 for each, because every one carries that
        /// same attribute text.
        /// </summary>
        [Description("唯创龙")]
        WXA = CrmPosCard,
        [Description("唯创龙")]
        唯创龙 = CrmPosCard,
        [Description("唯创龙")]
        武腾NPOS卡 = CrmPosCard,
        [Description("唯创龙")]
        电子证书退款 = CrmPosCard,
        [Description("唯创龙")]
        银邮5347 = CrmPosCard,
        /// <summary>
        /// 移动支付 (00021，ChinaMobilePay)
        /// </summary>
        [Description("移动支付")]
        ChinaMobilePay = 21,
        /// <summary>
        /// CMPAY and the three Chinese-named aliases equal ChinaMobilePay (21), written "021" when
        /// padded to 3.
        /// </summary>
        [Description("移动支付")]
        CMPAY = ChinaMobilePay,
        [Description("移动支付")]
        中国移动 = ChinaMobilePay,
        [Description("移动支付")]
        中国移动退款 = ChinaMobilePay,
        [Description("移动支付")]
        移动支付 = ChinaMobilePay,
        /// <summary>
        /// 常规中金 (00022，ChinaTM)
        /// </summary>
        [Description("常规中金")]
        ChinaTM = 22,
        /// <summary>
        /// ChinaTM (22) and QYWPAYGift (120) both have descriptions starting with 常规中金, yet they
        /// are different values and so different channels.
        /// </summary>
        [Description("常规中金")]
        GWPAY = ChinaTM,
        [Description("常规中金")]
        常规中金 = ChinaTM,
        [Description("常规中金")]
        自动唤醒wappay退款 = ChinaTM,
        [Description("常规中金")]
        通莞 = ChinaTM,
        /// <summary>
        /// 中国银联钱包 (00023，ChinaUms)
        /// </summary>
        [Description("中国银联钱包")]
        ChinaUms = 23,
        /// <summary>
        /// ChinaUms here is 23, while CHINAUMS, differing only in case, is 104. A case-insensitive
        /// Enum.Parse of that spelling can resolve to either; the default case-sensitive parse
        /// picks exactly one.
        /// </summary>
        [Description("中国银联钱包")]
        中国银联钱包 = ChinaUms,
        [Description("中国银联钱包")]
        和包通联 = ChinaUms,
        [Description("中国银联钱包")]
        银联商务退款 = ChinaUms,
        /// <summary>
        /// 银联钱包 (00024，ChinaUmsv2)
        /// </summary>
        [Description("银联钱包")]
        ChinaUmsv2 = 24,
        /// <summary>
        /// 智盛通, 银联商务v2退款 and 银联钱包 equal ChinaUmsv2 (24), one code apart from ChinaUms.
        /// </summary>
        [Description("银联钱包")]
        智盛通 = ChinaUmsv2,
        [Description("银联钱包")]
        银联商务v2退款 = ChinaUmsv2,
        [Description("银联钱包")]
        银联钱包 = ChinaUmsv2,
        /// <summary>
        /// 云Pos (00025，CloudPos)
        /// </summary>
        [Description("云Pos")]
        CloudPos = 25,
        /// <summary>
        /// CLOUDPOS repeats CloudPos with different casing; GetName in declaration order reports
        /// "CloudPos" for all five members of 25.
        /// </summary>
        [Description("云Pos")]
        CLOUDPOS = CloudPos,
        [Description("云Pos")]
        云Pos = CloudPos,
        [Description("云Pos")]
        云平台退款 = CloudPos,
        [Description("云Pos")]
        云星河支付 = CloudPos,
        /// <summary>
        /// 招行银企 (00026，CmbPayBtoC)
        /// </summary>
        [Description("招行银企")]
        CmbPayBtoC = 26,
        /// <summary>
        /// All five members of 26 share the text 招行银企 and render as "026" under EnumType.Int.
        /// </summary>
        [Description("招行银企")]
        CMB_CMBCHINA = CmbPayBtoC,
        [Description("招行银企")]
        招商_招行掌银 = CmbPayBtoC,
        [Description("招行银企")]
        招行银企 = CmbPayBtoC,
        [Description("招行银企")]
        网联交易退款 = CmbPayBtoC,
        /// <summary>
        /// 中金 (00027，CmbcPay)
        /// </summary>
        [Description("中金")]
        CmbcPay = 27,
        /// <summary>
        /// CMBCHINA is 27, but CMB_CMBCHINA above is 26; a prefixed spelling is a separate member
        /// with its own value.
        /// </summary>
        [Description("中金")]
        CMBCHINA = CmbcPay,
        [Description("中金")]
        中金 = CmbcPay,
        [Description("中金")]
        招行API = CmbcPay,
        [Description("中金")]
        民生银行退款 = CmbcPay,
        /// <summary>
        /// 招商银行 (00028，CmbchinaPay)
        /// </summary>
        [Description("招商银行")]
        CmbchinaPay = 28,
        /// <summary>
        /// CCBBUSINESS belongs to 28 through its assignment to CmbchinaPay, while 招商银行支付 further
        /// down is 117.
        /// </summary>
        [Description("招商银行")]
        CCBBUSINESS = CmbchinaPay,
        [Description("招商银行")]
        应用外请求退款 = CmbchinaPay,
        [Description("招商银行")]
        招商银行 = CmbchinaPay,
        [Description("招商银行")]
        招行_招行一网通 = CmbchinaPay,
        /// <summary>
        /// 秦钱支付 (00029，Cynelin)
        /// </summary>
        [Description("秦钱支付")]
        Cynelin = 29,
        /// <summary>
        /// The four members of 29 all give "029" under EnumType.Int.
        /// </summary>
        [Description("秦钱支付")]
        秦钱支付 = Cynelin,
        [Description("秦钱支付")]
        钱方锁呗 = Cynelin,
        [Description("秦钱支付")]
        钱米支付 = Cynelin,
        /// <summary>
        /// 杜拉保 (00030，DoraBao)
        /// </summary>
        [Description("杜拉保")]
        DORABAO = 30,
        /// <summary>
        /// 哆啦宝, 多拉宝, 多拉宝退款 and 杜拉保 equal DORABAO (30), so their differing characters never produce
        /// different codes.
        /// </summary>
        [Description("杜拉保")]
        哆啦宝 = DORABAO,
        [Description("杜拉保")]
        多拉宝 = DORABAO,
        [Description("杜拉保")]
        多拉宝退款 = DORABAO,
        [Description("杜拉保")]
        杜拉保 = DORABAO,
        /// <summary>
        /// 联动escan (00031，ExternalPay)
        /// </summary>
        [Description("联动escan")]
        ExternalPay = 31,
        /// <summary>
        /// ZFB_XUETONG is in the group for 31, while ZFB_XTF further down belongs to TrustPay (54).
        /// </summary>
        [Description("联动escan")]
        ZFB_XUETONG = ExternalPay,
        [Description("联动escan")]
        招行逸码 = ExternalPay,
        [Description("联动escan")]
        联动escan = ExternalPay,
        /// <summary>
        /// 富友刷卡 (00032，FshowsPay)
        /// </summary>
        [Description("富友刷卡")]
        FshowsPay = 32,
        /// <summary>
        /// FshowsMiniAlipay equals FshowsPay (32) and has no code of its own; comparing it with
        /// FshowsPay yields true.
        /// </summary>
        [Description("富友刷卡")]
        FshowsMiniAlipay = FshowsPay,
        [Description("富友刷卡")]
        富友刷卡 = FshowsPay,
        [Description("富友刷卡")]
        小雨伞扫码退款 = FshowsPay,
        [Description("富友刷卡")]
        翰辉通付通 = FshowsPay,
        /// <summary>
        /// 富友新增 (00033，Fuiou)
        /// </summary>
        [Description("富友新增")]
        FUIOU = 33,
        /// <summary>
        /// GetName returns "FUIOU" for 33 rather than any of the Chinese aliases, since FUIOU is
        /// declared first.
        /// </summary>
        [Description("富友新增")]
        富友 = FUIOU,
        [Description("富友新增")]
        富友新增 = FUIOU,
        [Description("富友新增")]
        富友综合 = FUIOU,
        [Description("富友新增")]
        福卡退款 = FUIOU,
        /// <summary>
        /// 付呗 (00034，FwchuangPay)
        /// </summary>
        [Description("付呗")]
        FwchuangPay = 34,
        /// <summary>
        /// FwchuangAlipay shares 34 with FwchuangPay, and the shared Description makes
        /// GetDescription return 付呗 for every spelling.
        /// </summary>
        [Description("付呗")]
        FwchuangAlipay = FwchuangPay,
        [Description("付呗")]
        付呗 = FwchuangPay,
        [Description("付呗")]
        富汇付 = FwchuangPay,
        [Description("付呗")]
        锋网创退款 = FwchuangPay,
        /// <summary>
        /// 富卡 (00035，GFPay)
        /// </summary>
        [Description("富卡")]
        GFPay = 35,
        /// <summary>
        /// GFBANKPPC, 冠付, 富卡 and 广发退款 all hold 35, rendered "035" by the EnumType.Int overload.
        /// </summary>
        [Description("富卡")]
        GFBANKPPC = GFPay,
        [Description("富卡")]
        冠付 = GFPay,
        [Description("富卡")]
        富卡 = GFPay,
        [Description("富卡")]
        广发退款 = GFPay,
        /// <summary>
        /// 广电运通 (00036，GRGBankingPay)
        /// </summary>
        [Description("广电运通")]
        GRG = 36,
        /// <summary>
        /// GRG (36) is declared first; GRGTYPAY and the Chinese aliases carry the same number and
        /// the same description text.
        /// </summary>
        [Description("广电运通")]
        GRGTYPAY = GRG,
        [Description("广电运通")]
        广东广电通退款 = GRG,
        [Description("广电运通")]
        广电运通 = GRG,
        [Description("广电运通")]
        广电银通 = GRG,
        /// <summary>
        /// 光通新生 (00037，GTXYPay)
        /// </summary>
        [Description("光通新生")]
        GTXYPay = 37,
        /// <summary>
        /// GTXYZF and its siblings equal GTXYPay (37), which EnumType.Int renders as "037".
        /// </summary>
        [Description("光通新生")]
        GTXYZF = GTXYPay,
        [Description("光通新生")]
        光通新生 = GTXYPay,
        [Description("光通新生")]
        国通星驿 = GTXYPay,
        [Description("光通新生")]
        桂通信液退款 = GTXYPay,
        /// <summary>
        /// 瀚华安派 (00038，HHAPAY)
        /// </summary>
        [Description("瀚华安派")]
        HHAPAY = 38,
        /// <summary>
        /// HHAPAY (38) and HHAPAYV2 (39) are adjacent but separate codes; 荷花通联支付 is 38 while
        /// 荷花通联支付_V2 is 39.
        /// </summary>
        [Description("瀚华安派")]
        瀚华安派 = HHAPAY,
        [Description("瀚华安派")]
        畅捷联行号退款 = HHAPAY,
        [Description("瀚华安派")]
        荷花通联支付 = HHAPAY,
        /// <summary>
        /// 安派瀚华V2 (00039，HHAPAY SubmitV2)
        /// </summary>
        [Description("安派瀚华V2")]
        HHAPAYV2 = 39,
        /// <summary>
        /// THHF belongs to 39 only through its assignment to HHAPAYV2.
        /// </summary>
        [Description("安派瀚华V2")]
        THHF = HHAPAYV2,
        [Description("安派瀚华V2")]
        安派瀚华V2 = HHAPAYV2,
        [Description("安派瀚华V2")]
        畅捷币商联行号退款 = HHAPAYV2,
        [Description("安派瀚华V2")]
        荷花通联支付_V2 = HHAPAYV2,
        /// <summary>
        /// 农信扫码 (00040，HNNXPay)
        /// </summary>
        [Description("农信扫码")]
        HNNXPay = 40,
        /// <summary>
        /// HNNX and the three Chinese names equal HNNXPay (40); a switch may use only one of these
        /// five as a case label.
        /// </summary>
        [Description("农信扫码")]
        HNNX = HNNXPay,
        [Description("农信扫码")]
        农信扫码 = HNNXPay,
        [Description("农信扫码")]
        河南农信退款 = HNNXPay,
        [Description("农信扫码")]
        湖南农信 = HNNXPay,
        /// <summary>
        /// 海科 (00041，HZPay)
        /// </summary>
        [Description("海科")]
        HZPAY = 41,
        /// <summary>
        /// 杭州POS, 杭州银行退款 and 海科 resolve to HZPAY (41).
        /// </summary>
        [Description("海科")]
        杭州POS = HZPAY,
        [Description("海科")]
        杭州银行退款 = HZPAY,
        [Description("海科")]
        海科 = HZPAY,
        /// <summary>
        /// 汇收银 (00042，HsPay)
        /// </summary>
        [Description("汇收银")]
        HsPay = 42,
        /// <summary>
        /// HSSWIFTPASSPAY is in the group for 42, not with the SwiftPass members at 88 to 90.
        /// </summary>
        [Description("汇收银")]
        HSSWIFTPASSPAY = HsPay,
        [Description("汇收银")]
        HsPay退款 = HsPay,
        [Description("汇收银")]
        旌宇支付 = HsPay,
        [Description("汇收银")]
        汇收银 = HsPay,
        /// <summary>
        /// 交银跨境 (00043，JDDPay)
        /// </summary>
        [Description("交银跨境")]
        JDDPay = 43,
        /// <summary>
        /// JDF and 京东闪购退款 equal JDDPay (43), while JD and 京东 are 44; shared letters in names do not
        /// merge the two groups.
        /// </summary>
        [Description("交银跨境")]
        JDF = JDDPay,
        [Description("交银跨境")]
        交银跨境 = JDDPay,
        [Description("交银跨境")]
        京东闪购退款 = JDDPay,
        [Description("交银跨境")]
        嘉多多 = JDDPay,
        /// <summary>
        /// 京东 (00044，JDPay)
        /// </summary>
        [Description("京东")]
        JD = 44,
        /// <summary>
        /// 京东, 京东支付 and 京东退款_东八小邮差 all hold 44, written "044" when padded to 3.
        /// </summary>
        [Description("京东")]
        京东 = JD,
        [Description("京东")]
        京东支付 = JD,
        [Description("京东")]
        京东退款_东八小邮差 = JD,
        /// <summary>
        /// 进华农商 (00045，JHNSH)
        /// </summary>
        [Description("进华农商")]
        JHNSH = 45,
        /// <summary>
        /// The three aliases of JHNSH all carry 45 and the description 进华农商.
        /// </summary>
        [Description("进华农商")]
        嘉禾农商行刷卡退款 = JHNSH,
        [Description("进华农商")]
        济宁农商 = JHNSH,
        [Description("进华农商")]
        进华农商 = JHNSH,
        /// <summary>
        /// 嘉联 (00046，JLPay)
        /// </summary>
        [Description("嘉联")]
        JLF = 46,
        /// <summary>
        /// JLF (46), JLF_V2 (47) and JLPayV5 (48) are three separate codes, and each alias is bound
        /// to exactly one of them.
        /// </summary>
        [Description("嘉联")]
        嘉联 = JLF,
        [Description("嘉联")]
        嘉联支付 = JLF,
        [Description("嘉联")]
        快钱退款 = JLF,
        /// <summary>
        /// 嘉联EASY2PAY (00047，JLPay SubmitV2)
        /// </summary>
        [Description("嘉联EASY2PAY")]
        JLF_V2 = 47,
        /// <summary>
        /// 嘉联1 is an alias of JLF_V2 (47), not of JLF at 46.
        /// </summary>
        [Description("嘉联EASY2PAY")]
        嘉联1 = JLF_V2,
        [Description("嘉联EASY2PAY")]
        嘉联EASY2PAY = JLF_V2,
        [Description("嘉联EASY2PAY")]
        支付宝扫码退款v2 = JLF_V2,
        /// <summary>
        /// 嘉联近场EASYPAYMIS (00048，JLPayV5)
        /// </summary>
        [Description("嘉联近场EASYPAYMIS")]
        JLPayV5 = 48,
        /// <summary>
        /// JLF_V5 is an alias of JLPayV5 (48), so, unlike JLF_V2, it does not start a group of its
        /// own.
        /// </summary>
        [Description("嘉联近场EASYPAYMIS")]
        JLF_V5 = JLPayV5,
        [Description("嘉联近场EASYPAYMIS")]
        嘉联v5 = JLPayV5,
        [Description("嘉联近场EASYPAYMIS")]
        嘉联近场EASYPAYMIS = JLPayV5,
        [Description("嘉联近场EASYPAYMIS")]
        捷联退款 = JLPayV5,
        /// <summary>
        /// 景瀚 (00049，JPY)
        /// </summary>
        [Description("景瀚")]
        JINGPAY = 49,
        /// <summary>
        /// 加油卡, 景瀚 and 瑾亿前置机退款 resolve to JINGPAY (49).
        /// </summary>
        [Description("景瀚")]
        加油卡 = JINGPAY,
        [Description("景瀚")]
        景瀚 = JINGPAY,
        [Description("景瀚")]
        瑾亿前置机退款 = JINGPAY,
        /// <summary>
        /// 中邮信合 (00050，PRIRODORPay)
        /// </summary>
        [Description("中邮信合")]
        PRIRODORPay = 50,
        /// <summary>
        /// Six members share 50; PRIRODORPay is declared first and is what GetName reports for all
        /// of them.
        /// </summary>
        [Description("中邮信合")]
        ChmhPay = PRIRODORPay,
        [Description("中邮信合")]
        PRIRODOR = PRIRODORPay,
        [Description("中邮信合")]
        PRIRODORPay退款 = PRIRODORPay,
        [Description("中邮信合")]
        中邮信合 = PRIRODORPay,
        [Description("中邮信合")]
        拱墅邮政 = PRIRODORPay,
        /// <summary>
        /// 交银扫码 (00051，JXNSH)
        /// </summary>
        [Description("交银扫码")]
        JXNSH = 51,
        /// <summary>
        /// JXZF and the Chinese names equal JXNSH (51).
        /// </summary>
        [Description("交银扫码")]
        JXZF = JXNSH,
        [Description("交银扫码")]
        交银扫码 = JXNSH,
        [Description("交银扫码")]
        嘉兴农商行退款 = JXNSH,
        [Description("交银扫码")]
        江西农商 = JXNSH,
        /// <summary>
        /// 西亚会员券 (00052，XYPay)
        /// </summary>
        [Description("西亚会员券")]
        XYPay = 52,
        /// <summary>
        /// 江苏银行 (00053，JYPay)
        /// </summary>
        [Description("江苏银行")]
        JYPay = 53,
        /// <summary>
        /// XYPay just above has no aliases, so Enum.GetName and GetName both give "XYPay" for 52,
        /// while 53 has five names.
        /// </summary>
        [Description("江苏银行")]
        JYZF = JYPay,
        [Description("江苏银行")]
        嘉易支付 = JYPay,
        [Description("江苏银行")]
        建议卡退款 = JYPay,
        [Description("江苏银行")]
        江苏银行 = JYPay,
        /// <summary>
        /// 中信Mis (00054，TrustPay)
        /// </summary>
        [Description("中信Mis")]
        TrustPay = 54,
        /// <summary>
        /// TrustPAY differs from TrustPay only in case and both are 54, so a case-insensitive parse
        /// of either spelling is unambiguous.
        /// </summary>
        [Description("中信Mis")]
        TrustPAY = TrustPay,
        [Description("中信Mis")]
        ZFB_XTF = TrustPay,
        [Description("中信Mis")]
        中信Mis = TrustPay,
        [Description("中信Mis")]
        建设银行退款 = TrustPay,
        [Description("中信Mis")]
        真融宝 = TrustPay,
        /// <summary>
        /// 酷点VIP (00055，KuDianVip)
        /// </summary>
        [Description("酷点VIP")]
        KuDianVip = 55,
        /// <summary>
        /// KuDianVip's group has six members at 55; the bare name VIP parses to 55 as well.
        /// </summary>
        [Description("酷点VIP")]
        KuDianVip退款 = KuDianVip,
        [Description("酷点VIP")]
        VIP = KuDianVip,
        [Description("酷点VIP")]
        酷点 = KuDianVip,
        [Description("酷点VIP")]
        酷点VIP = KuDianVip,
        [Description("酷点VIP")]
        酷点会支付 = KuDianVip,
        /// <summary>
        /// 柳州订单式 (00056，LZBank)
        /// </summary>
        [Description("柳州订单式")]
        LZBank = 56,
        /// <summary>
        /// YZBank equals LZBank (56); the two names are different members, not different channels.
        /// </summary>
        [Description("柳州订单式")]
        YZBank = LZBank,
        [Description("柳州订单式")]
        兰州银行 = LZBank,
        [Description("柳州订单式")]
        柳州订单式 = LZBank,
        [Description("柳州订单式")]
        浙银退款 = LZBank,
        /// <summary>
        /// 拉米client (00057，Lamic)
        /// </summary>
        [Description("拉米client")]
        LAMIC = 57,
        /// <summary>
        /// 双乾支付退款, 拉米client and 理想国际 hold LAMIC's value, 57.
        /// </summary>
        [Description("拉米client")]
        双乾支付退款 = LAMIC,
        [Description("拉米client")]
        拉米client = LAMIC,
        [Description("拉米client")]
        理想国际 = LAMIC,
        /// <summary>
        /// 华兴通 (00058，HXTPay)
        /// </summary>
        [Description("华兴通")]
        HXTPay = 58,
        /// <summary>
        /// HXZF and four Chinese aliases resolve to HXTPay (58), rendered "058" by the EnumType.Int
        /// overload.
        /// </summary>
        [Description("华兴通")]
        HXZF = HXTPay,
        [Description("华兴通")]
        华兴通 = HXTPay,
        [Description("华兴通")]
        华讯通 = HXTPay,
        [Description("华兴通")]
        合信通退款 = HXTPay,
        [Description("华兴通")]
        汉星通 = HXTPay,
        /// <summary>
        /// 劳卡 (00059，Lcsw)
        /// </summary>
        [Description("劳卡")]
        LCSW = 59,
        /// <summary>
        /// The four members of 59 share the description 劳卡, with LCSW declared first.
        /// </summary>
        [Description("劳卡")]
        利楚扫呗退款 = LCSW,
        [Description("劳卡")]
        劳卡 = LCSW,
        [Description("劳卡")]
        连迅 = LCSW,
        [Description("劳卡")]
        随行付 = LCSW,
        /// <summary>
        /// 联拓富 (00060，Liantuofu)
        /// </summary>
        [Description("联拓富")]
        Liantuofu = 60,
        /// <summary>
        /// LTF equals Liantuofu (60), so GetName on LTF returns "Liantuofu".
        /// </summary>
        [Description("联拓富")]
        LTF = Liantuofu,
        [Description("联拓富")]
        联拓富 = Liantuofu,
        [Description("联拓富")]
        联拓富_商店宝 = Liantuofu,
        [Description("联拓富")]
        钱方扫码退款 = Liantuofu,
        /// <summary>
        /// 广州银商 (00061，UNBankMerchant)
        /// </summary>
        [Description("广州银商")]
        UNBankMerchant = 61,
        /// <summary>
        /// Every alias of 61 yields "061" from GetValueToString(value, 3).
        /// </summary>
        [Description("广州银商")]
        广州银商 = UNBankMerchant,
        [Description("广州银商")]
        联动商户号储值 = UNBankMerchant,
        [Description("广州银商")]
        联通退款 = UNBankMerchant,
        [Description("广州银商")]
        银联商务WIFI支付 = UNBankMerchant,
        /// <summary>
        /// 米收 (00062，MSPay)
        /// </summary>
        [Description("米收")]
        MSZF = 62,
        /// <summary>
        /// 母婴卡平台, 民商支付退款 and 米收 equal MSZF (62).
        /// </summary>
        [Description("米收")]
        母婴卡平台 = MSZF,
        [Description("米收")]
        民商支付退款 = MSZF,
        [Description("米收")]
        米收 = MSZF,
        /// <summary>
        /// 睿科共和 (00063，MeldeNo)
        /// </summary>
        [Description("睿科共和")]
        MeldeNo = 63,
        /// <summary>
        /// JFT and three Chinese aliases hold MeldeNo's value, 63.
        /// </summary>
        [Description("睿科共和")]
        JFT = MeldeNo,
        [Description("睿科共和")]
        亿邦动力银行前置退款 = MeldeNo,
        [Description("睿科共和")]
        睿科共和 = MeldeNo,
        [Description("睿科共和")]
        融科贵生 = MeldeNo,
        /// <summary>
        /// 米雅 (00064，MiYa)
        /// </summary>
        [Description("米雅")]
        MiYa = 64,
        /// <summary>
        /// MIYA and MiYa differ only in case and both equal 64.
        /// </summary>
        [Description("米雅")]
        MIYA = MiYa,
        [Description("米雅")]
        秒雅扫码退款 = MiYa,
        [Description("米雅")]
        米雅 = MiYa,
        [Description("米雅")]
        苏州米雅 = MiYa,
        /// <summary>
        /// 融通支付 (00065，IxdaNo)
        /// </summary>
        [Description("融通支付")]
        IxdaNo = 65,
        /// <summary>
        /// LSKQ and four more aliases belong to IxdaNo (65), six members in all.
        /// </summary>
        [Description("融通支付")]
        LSKQ = IxdaNo,
        [Description("融通支付")]
        力生礼券卡 = IxdaNo,
        [Description("融通支付")]
        立刷支付 = IxdaNo,
        [Description("融通支付")]
        融通支付 = IxdaNo,
        [Description("融通支付")]
        鑫沅退款 = IxdaNo,
        /// <summary>
        /// 拉卡拉 (00066，NORRIVELPay)
        /// </summary>
        [Description("拉卡拉")]
        NORRIVELPay = 66,
        /// <summary>
        /// LKLZF and the three Chinese names resolve to NORRIVELPay (66).
        /// </summary>
        [Description("拉卡拉")]
        LKLZF = NORRIVELPay,
        [Description("拉卡拉")]
        拉卡拉 = NORRIVELPay,
        [Description("拉卡拉")]
        拉卡拉退款 = NORRIVELPay,
        [Description("拉卡拉")]
        连商银企 = NORRIVELPay,
        /// <summary>
        /// 盛付通 (00067，NXPay)
        /// </summary>
        [Description("盛付通")]
        NXPay = 67,
        /// <summary>
        /// NX equals NXPay (67); GetDescription returns 盛付通 for every member of the group.
        /// </summary>
        [Description("盛付通")]
        NX = NXPay,
        [Description("盛付通")]
        农行扫似锦宝退款 = NXPay,
        [Description("盛付通")]
        百胜VPOS = NXPay,
        [Description("盛付通")]
        盛付通 = NXPay,
        /// <summary>
        /// 新汇付天下 (00068，NewBestPay)
        /// </summary>
        [Description("新汇付天下")]
        NewBestPay = 68,
        /// <summary>
        /// NEWBESTPAY and NewBestPay are both 68, separate from BestPay (8) and BestpayOffline
        /// (10).
        /// </summary>
        [Description("新汇付天下")]
        NEWBESTPAY = NewBestPay,
        [Description("新汇付天下")]
        新汇付天下 = NewBestPay,
        [Description("新汇付天下")]
        新翼支付退款 = NewBestPay,
        [Description("新汇付天下")]
        翼支付NEW = NewBestPay,
        /// <summary>
        /// 新绿网 (00069，NewGreen)
        /// </summary>
        [Description("新绿网")]
        NewGreen = 69,
        /// <summary>
        /// GREEN and the other aliases equal NewGreen (69).
        /// </summary>
        [Description("新绿网")]
        GREEN = NewGreen,
        [Description("新绿网")]
        NewGreen退款 = NewGreen,
        [Description("新绿网")]
        新绿网 = NewGreen,
        /// <summary>
        /// 新金融 (00070，PAYCOOPLUS)
        /// </summary>
        [Description("新金融")]
        PAYCOOPLUS = 70,
        /// <summary>
        /// PAYCOO and WXCOOLUP are 70 through PAYCOOPLUS, rendered "070" under EnumType.Int.
        /// </summary>
        [Description("新金融")]
        PAYCOO = PAYCOOPLUS,
        [Description("新金融")]
        PAYCOOPLUS退款 = PAYCOOPLUS,
        [Description("新金融")]
        WXCOOLUP = PAYCOOPLUS,
        [Description("新金融")]
        新金融 = PAYCOOPLUS,
        /// <summary>
        /// 平安 (00071，PINGAN)
        /// </summary>
        [Description("平安")]
        PINGAN = 71,
        /// <summary>
        /// 平安, 平安易通 and 平安退款 all hold PINGAN's value, 71.
        /// </summary>
        [Description("平安")]
        平安 = PINGAN,
        [Description("平安")]
        平安易通 = PINGAN,
        [Description("平安")]
        平安退款 = PINGAN,
        /// <summary>
        /// 兴业银码 (00072，PRIVONEXPay)
        /// </summary>
        [Description("兴业银码")]
        PRIVONEXPay = 72,
        /// <summary>
        /// WSPAY equals PRIVONEXPay (72).
        /// </summary>
        [Description("兴业银码")]
        WSPAY = PRIVONEXPay,
        [Description("兴业银码")]
        兴业银码 = PRIVONEXPay,
        [Description("兴业银码")]
        折扣饮户退款 = PRIVONEXPay,
        [Description("兴业银码")]
        西邮惠民 = PRIVONEXPay,
        /// <summary>
        /// 平台商户 (00073，Platform)
        /// </summary>
        [Description("平台商户")]
        Platform = 73,
        /// <summary>
        /// WXBSSAlipay is 73 through Platform, while WXBSS further down is 124.
        /// </summary>
        [Description("平台商户")]
        WXBSSAlipay = Platform,
        [Description("平台商户")]
        平台商户 = Platform,
        [Description("平台商户")]
        平台退款 = Platform,
        [Description("平台商户")]
        统统平台 = Platform,
        /// <summary>
        /// 普路通 (00074，PlutusPay)
        /// </summary>
        [Description("普路通")]
        PlutusPay = 74,
        /// <summary>
        /// PLUTUSPAY repeats PlutusPay with different casing at 74.
        /// </summary>
        [Description("普路通")]
        PLUTUSPAY = PlutusPay,
        [Description("普路通")]
        PlutusPay退款 = PlutusPay,
        [Description("普路通")]
        普罗图斯POS = PlutusPay,
        [Description("普路通")]
        普路通 = PlutusPay,
        /// <summary>
        /// 聚合Mis支付 (00075，PolymerizationMisPay)
        /// </summary>
        [Description("聚合Mis支付")]
        PolymerizationMisPay = 75,
        /// <summary>
        /// 聚合Mis支付 and 聚合new are 75, while 聚合 and 聚合支付 are 76; similar names fall on both sides.
        /// </summary>
        [Description("聚合Mis支付")]
        POLYMERFMIS = PolymerizationMisPay,
        [Description("聚合Mis支付")]
        聚合Mis支付 = PolymerizationMisPay,
        [Description("聚合Mis支付")]
        聚合new = PolymerizationMisPay,
        [Description("聚合Mis支付")]
        聚合支付创世红退款 = PolymerizationMisPay,
        /// <summary>
        /// 聚合支付 (00076，PolymerizationPay)
        /// </summary>
        [Description("聚合支付")]
        PolymerizationPay = 76,
        /// <summary>
        /// POLYMERF and the Chinese names equal PolymerizationPay (76).
        /// </summary>
        [Description("聚合支付")]
        POLYMERF = PolymerizationPay,
        [Description("聚合支付")]
        聚合 = PolymerizationPay,
        [Description("聚合支付")]
        聚合支付 = PolymerizationPay,
        [Description("聚合支付")]
        聚合支付退款 = PolymerizationPay,
        /// <summary>
        /// 亲加 (00077，QinGJPay)
        /// </summary>
        [Description("亲加")]
        QinGJPay = 77,
        /// <summary>
        /// QinGJ退款 and QingGJPAY are aliases of QinGJPay (77), despite the different spelling.
        /// </summary>
        [Description("亲加")]
        QinGJ退款 = QinGJPay,
        [Description("亲加")]
        QingGJPAY = QinGJPay,
        [Description("亲加")]
        亲加 = QinGJPay,
        [Description("亲加")]
        钱管家 = QinGJPay,
        /// <summary>
        /// 威富通话支付宝 (00078，QrCodePay)
        /// </summary>
        [Description("威富通话支付宝")]
        QrCodePay = 78,
        /// <summary>
        /// 工行二维码 is in this group at 78, while ICBC and 工商银行 are 79.
        /// </summary>
        [Description("威富通话支付宝")]
        QRCODEPAY = QrCodePay,
        [Description("威富通话支付宝")]
        二维码支付退款 = QrCodePay,
        [Description("威富通话支付宝")]
        威富通话支付宝 = QrCodePay,
        [Description("威富通话支付宝")]
        工行二维码 = QrCodePay,
        /// <summary>
        /// 工行下啦 (00079，QrCodePayICBC)
        /// </summary>
        [Description("工行下啦")]
        QrCodePayICBC = 79,
        /// <summary>
        /// ICBC, 工商银行 and the other aliases of QrCodePayICBC render as "079".
        /// </summary>
        [Description("工行下啦")]
        ICBC = QrCodePayICBC,
        [Description("工行下啦")]
        工商银行 = QrCodePayICBC,
        [Description("工行下啦")]
        工行下啦 = QrCodePayICBC,
        [Description("工行下啦")]
        工银退款收款邦 = QrCodePayICBC,
        /// <summary>
        /// 抖音支付 (00080，DouYin)
        /// </summary>
        [Description("抖音支付")]
        抖音支付 = 80,
        /// <summary>
        /// The first member for 80 has a Chinese name, so GetName returns "抖音支付" even for DYF.
        /// </summary>
        [Description("抖音支付")]
        DYF = 抖音支付,
        [Description("抖音支付")]
        抖音 = 抖音支付,
        [Description("抖音支付")]
        招行退款MIS = 抖音支付,
        [Description("抖音支付")]
        飞凡000 = 抖音支付,
        /// <summary>
        /// 北京长沙科技 (00081，RALVAREN)
        /// </summary>
        [Description("北京长沙科技")]
        RALVAREN = 81,
        /// <summary>
        /// BJCSFXM and three Chinese aliases hold RALVAREN's value, 81.
        /// </summary>
        [Description("北京长沙科技")]
        BJCSFXM = RALVAREN,
        [Description("北京长沙科技")]
        东莞长安退款 = RALVAREN,
        [Description("北京长沙科技")]
        北京长沙科技 = RALVAREN,
        [Description("北京长沙科技")]
        北银门户 = RALVAREN,
        /// <summary>
        /// 海尔收贝 (00082，SJPay)
        /// </summary>
        [Description("海尔收贝")]
        SJPay = 82,
        /// <summary>
        /// SJPay退款, SJSH, SJ支付 and 海尔收贝 all equal SJPay (82).
        /// </summary>
        [Description("海尔收贝")]
        SJPay退款 = SJPay,
        [Description("海尔收贝")]
        SJSH = SJPay,
        [Description("海尔收贝")]
        SJ支付 = SJPay,
        [Description("海尔收贝")]
        海尔收贝 = SJPay,
        /// <summary>
        /// 嘉盟PAYMIS (00083，SOLVEFEN)
        /// </summary>
        [Description("嘉盟PAYMIS")]
        SOLVEFEN = 83,
        /// <summary>
        /// JYHLBC and the Chinese aliases resolve to SOLVEFEN (83).
        /// </summary>
        [Description("嘉盟PAYMIS")]
        JYHLBC = SOLVEFEN,
        [Description("嘉盟PAYMIS")]
        嘉盟PAYMIS = SOLVEFEN,
        [Description("嘉盟PAYMIS")]
        嘉银MPPayV2退款 = SOLVEFEN,
        [Description("嘉盟PAYMIS")]
        建行移动支付平台 = SOLVEFEN,
        /// <summary>
        /// 随行信惠 (00084，SXXHPay)
        /// </summary>
        [Description("随行信惠")]
        SXXHPay = 84,
        /// <summary>
        /// SXXHZF and three Chinese names equal SXXHPay (84).
        /// </summary>
        [Description("随行信惠")]
        SXXHZF = SXXHPay,
        [Description("随行信惠")]
        眉山富友 = SXXHPay,
        [Description("随行信惠")]
        随行信惠 = SXXHPay,
        [Description("随行信惠")]
        随行嘻嘻退款 = SXXHPay,
        /// <summary>
        /// 数银传输 (00085，ShuLetterPay)
        /// </summary>
        [Description("数银传输")]
        ShuLetterPay = 85,
        /// <summary>
        /// ShuLetter2 equals ShuLetterPay (85), but ShuLetter, declared later, is 91 with another
        /// description, so the numeric suffix does not track the value.
        /// </summary>
        [Description("数银传输")]
        ShuLetter2 = ShuLetterPay,
        [Description("数银传输")]
        信合民生通退款 = ShuLetterPay,
        [Description("数银传输")]
        商联网络支付 = ShuLetterPay,
        [Description("数银传输")]
        数银传输 = ShuLetterPay,
        /// <summary>
        /// 快手支付 (00086，DouYin 2)
        /// </summary>
        [Description("快手支付")]
        快手支付 = 86,
        /// <summary>
        /// Six members share 86, led by 快手支付; 聚合快手支付 further down is 135.
        /// </summary>
        [Description("快手支付")]
        ALIPAYZLF = 快手支付,
        [Description("快手支付")]
        图灵 = 快手支付,
        [Description("快手支付")]
        抖店 = 快手支付,
        [Description("快手支付")]
        抖音团购 = 快手支付,
        [Description("快手支付")]
        招行退款小程序支付MIS = 快手支付,
        /// <summary>
        /// 美团点评 (00087，MeiTuandianping)
        /// </summary>
        [Description("美团点评")]
        MTDP = 87,
        /// <summary>
        /// MTDP (87) and 美团点评V2 (103) are separate codes.
        /// </summary>
        [Description("美团点评")]
        美团点评 = MTDP,
        [Description("美团点评")]
        美团点评微信退款 = MTDP,
        /// <summary>
        /// 付通 (00088，SwiftPass MainV2)
        /// </summary>
        [Description("付通")]
        SwiftPassMixed = 88,
        /// <summary>
        /// 付通 and the two 威富通 aliases equal SwiftPassMixed (88).
        /// </summary>
        [Description("付通")]
        付通 = SwiftPassMixed,
        [Description("付通")]
        威富通v2退款 = SwiftPassMixed,
        [Description("付通")]
        威富通支付直连 = SwiftPassMixed,
        /// <summary>
        /// 银联刷脸 (00089，SwiftPass SwiftPassPay)
        /// </summary>
        [Description("银联刷脸")]
        SwiftPassPay = 89,
        /// <summary>
        /// DD畅乐付 is 89, while DD畅乐付_浙江农信_API is 90.
        /// </summary>
        [Description("银联刷脸")]
        DD畅乐付 = SwiftPassPay,
        [Description("银联刷脸")]
        MYT = SwiftPassPay,
        [Description("银联刷脸")]
        SWIFTPASS = SwiftPassPay,
        [Description("银联刷脸")]
        威富通退款 = SwiftPassPay,
        [Description("银联刷脸")]
        银联刷脸 = SwiftPassPay,
        /// <summary>
        /// 浦发刷脸 (00090，SwiftPassSpdb)
        /// </summary>
        [Description("浦发刷脸")]
        SwiftPassSpdb = 90,
        /// <summary>
        /// SPDBBANK and the Chinese names equal SwiftPassSpdb (90).
        /// </summary>
        [Description("浦发刷脸")]
        DD畅乐付_浙江农信_API = SwiftPassSpdb,
        [Description("浦发刷脸")]
        SPDBBANK = SwiftPassSpdb,
        [Description("浦发刷脸")]
        威富通浦发退款 = SwiftPassSpdb,
        [Description("浦发刷脸")]
        浦发刷脸 = SwiftPassSpdb,
        /// <summary>
        /// 威富通MIS (00091，SwiftpassV2)
        /// </summary>
        [Description("威富通MIS")]
        ShuLetter = 91,
        /// <summary>
        /// ShuLetter leads the group for 91. No member holds 92, so the next group starts at 93.
        /// </summary>
        [Description("威富通MIS")]
        威富通MIS = ShuLetter,
        [Description("威富通MIS")]
        威富通V2 = ShuLetter,
        [Description("威富通MIS")]
        随行付全民付退款 = ShuLetter,
        /// <summary>
        /// 泰富 (00093，TFBankPay)
        /// </summary>
        [Description("泰富")]
        TFBankPay = 93,
        /// <summary>
        /// TFBANK and its siblings equal TFBankPay (93), written "093" when padded to 3.
        /// </summary>
        [Description("泰富")]
        TFBANK = TFBankPay,
        [Description("泰富")]
        农行直连退款 = TFBankPay,
        [Description("泰富")]
        徽众支付 = TFBankPay,
        [Description("泰富")]
        泰富 = TFBankPay,
        /// <summary>
        /// 天翔支付 (00094，TQPay)
        /// </summary>
        [Description("天翔支付")]
        TQPay = 94,
        /// <summary>
        /// XFTG and three Chinese names resolve to TQPay (94).
        /// </summary>
        [Description("天翔支付")]
        XFTG = TQPay,
        [Description("天翔支付")]
        天翔支付 = TQPay,
        [Description("天翔支付")]
        天阤防API = TQPay,
        [Description("天翔支付")]
        工行扫似锦宝退款 = TQPay,
        /// <summary>
        /// 搏盾 (00095，TaiMi)
        /// </summary>
        [Description("搏盾")]
        TMZF = 95,
        /// <summary>
        /// 太米退款, 安钱包, 搏盾 and 钛觅微信支付 are aliases of TMZF (95).
        /// </summary>
        [Description("搏盾")]
        太米退款 = TMZF,
        [Description("搏盾")]
        安钱包 = TMZF,
        [Description("搏盾")]
        搏盾 = TMZF,
        [Description("搏盾")]
        钛觅微信支付 = TMZF,
        /// <summary>
        /// 通联CARDMIS (00096，TongLianCard)
        /// </summary>
        [Description("通联CARDMIS")]
        TongLianCard = 96,
        /// <summary>
        /// TLCARD and the Chinese names hold TongLianCard's value, 96.
        /// </summary>
        [Description("通联CARDMIS")]
        TLCARD = TongLianCard,
        [Description("通联CARDMIS")]
        通联CARDMIS = TongLianCard,
        [Description("通联CARDMIS")]
        通联储值卡退款 = TongLianCard,
        [Description("通联CARDMIS")]
        通联支付 = TongLianCard,
        /// <summary>
        /// 联通支付 (00097，UnicomPay)
        /// </summary>
        [Description("联通支付")]
        UnicomPay = 97,
        /// <summary>
        /// CHINACUC equals UnicomPay (97), and 联通沃支付 and 联通沃支付退款 are also 97.
        /// </summary>
        [Description("联通支付")]
        CHINACUC = UnicomPay,
        [Description("联通支付")]
        联通支付 = UnicomPay,
        [Description("联通支付")]
        联通沃支付 = UnicomPay,
        [Description("联通支付")]
        联通沃支付退款 = UnicomPay,
        /// <summary>
        /// 联通无感支付 (00098，UnicomPay UnicomCertificate)
        /// </summary>
        [Description("联通无感支付")]
        联通无感支付 = 98,
        /// <summary>
        /// The group for 98 has a single alias, so only two names can be reported for it.
        /// </summary>
        [Description("联通无感支付")]
        和多利接口桂享宝 = 联通无感支付,
        /// <summary>
        /// 统统付_罗工 (00099，UnifiedAP)
        /// </summary>
        [Description("统统付_罗工")]
        AP = 99,
        /// <summary>
        /// AP (99) is the last two-digit code and gives "099" under EnumType.Int; from 100 onward
        /// no padding is added.
        /// </summary>
        [Description("统统付_罗工")]
        统统付_罗工 = AP,
        [Description("统统付_罗工")]
        银旗付退款 = AP,
        /// <summary>
        /// 融三江 (00100，RSCard)
        /// </summary>
        [Description("融三江")]
        RSCard = 100,
        /// <summary>
        /// JIANGSUCARD and four Chinese names equal RSCard (100), six members in all.
        /// </summary>
        [Description("融三江")]
        JIANGSUCARD = RSCard,
        [Description("融三江")]
        消费卡退款 = RSCard,
        [Description("融三江")]
        融三江 = RSCard,
        [Description("融三江")]
        融数微信和支付宝 = RSCard,
        [Description("融三江")]
        软商支付 = RSCard,
        /// <summary>
        /// 金泰LIS (00101，WeixinPay)
        /// </summary>
        [Description("金泰LIS")]
        WECHAT = 101,
        /// <summary>
        /// Seven members hold 101, so ALIPAY equals WECHAT. The member named 自动识别 is also 101, with
        /// the description 金泰LIS; AUTO (1) is the one whose description reads 自动识别.
        /// </summary>
        [Description("金泰LIS")]
        ALIPAY = WECHAT,
        [Description("金泰LIS")]
        威富通 = WECHAT,
        [Description("金泰LIS")]
        微信活动扫码 = WECHAT,
        [Description("金泰LIS")]
        自动识别 = WECHAT,
        [Description("金泰LIS")]
        金泰LIS = WECHAT,
        [Description("金泰LIS")]
        阿里支付宝支付 = WECHAT,
        /// <summary>
        /// 美团点评V1 (00103，MeiTuandianping SubmitV2)
        /// </summary>
        [Description("美团点评V1")]
        美团点评V2 = 103,
        /// <summary>
        /// The first member for 103 is 美团点评V2, but every member carries the text 美团点评V1. GetName
        /// therefore gives "美团点评V2" while GetDescription gives 美团点评V1. No member holds 102.
        /// </summary>
        [Description("美团点评V1")]
        MTDPV2 = 美团点评V2,
        [Description("美团点评V1")]
        微小宝待定退款 = 美团点评V2,
        [Description("美团点评V1")]
        美团点评V1 = 美团点评V2,
        [Description("美团点评V1")]
        美团点评接口版 = 美团点评V2,
        /// <summary>
        /// 云闪付 (00104，UnionPay)
        /// </summary>
        [Description("云闪付")]
        CHINAUMS = 104,
        /// <summary>
        /// 乐联, 云闪付, 银联支付退款 and 随行付银联 equal CHINAUMS (104).
        /// </summary>
        [Description("云闪付")]
        乐联 = CHINAUMS,
        [Description("云闪付")]
        云闪付 = CHINAUMS,
        [Description("云闪付")]
        银联支付退款 = CHINAUMS,
        [Description("云闪付")]
        随行付银联 = CHINAUMS,
        /// <summary>
        /// 联动优势 (00105，UnionPayOCPay)
        /// </summary>
        [Description("联动优势")]
        UMSZF = 105,
        /// <summary>
        /// 联动优势, 银商 and 银联OC退款 are UMSZF (105). 联通西柚卡 after them stands alone at 106, so both name
        /// lookups agree there.
        /// </summary>
        [Description("联动优势")]
        联动优势 = UMSZF,
        [Description("联动优势")]
        银商 = UMSZF,
        [Description("联动优势")]
        银联OC退款 = UMSZF,
        /// <summary>
        /// 联通西柚卡 (00106，UnionWest)
        /// </summary>
        [Description("联通西柚卡")]
        联通西柚卡 = 106,
        /// <summary>
        /// 微众 (00107，WeBankPay)
        /// </summary>
        [Description("微众")]
        WEBANKPAY = 107,
        /// <summary>
        /// WEBANKPAY has six members at 107; 微众支付 is 118 and 微众直连退款 is 11.
        /// </summary>
        [Description("微众")]
        微众 = WEBANKPAY,
        [Description("微众")]
        微众WEPAY = WEBANKPAY,
        [Description("微众")]
        微众卡 = WEBANKPAY,
        [Description("微众")]
        微众银行微信 = WEBANKPAY,
        [Description("微众")]
        微众银行退款 = WEBANKPAY,
        /// <summary>
        /// 度小满 (00108，WeiZhongPay)
        /// </summary>
        [Description("度小满")]
        WeiZhongPay = 108,
        /// <summary>
        /// WeiZhongpay differs from WeiZhongPay only in case; both hold 108.
        /// </summary>
        [Description("度小满")]
        WeiZhongpay = WeiZhongPay,
        [Description("度小满")]
        度小满 = WeiZhongPay,
        [Description("度小满")]
        百度钱包 = WeiZhongPay,
        [Description("度小满")]
        百度钱包退款 = WeiZhongPay,
        /// <summary>
        /// 汇付 (00109，WxPay)
        /// </summary>
        [Description("汇付")]
        SybWxPay = 109,
        /// <summary>
        /// WX and 微信JS退款 are 109 through SybWxPay, separate from WECHAT at 101.
        /// </summary>
        [Description("汇付")]
        WX = SybWxPay,
        [Description("汇付")]
        商银信 = SybWxPay,
        [Description("汇付")]
        微信JS退款 = SybWxPay,
        [Description("汇付")]
        汇付 = SybWxPay,
        /// <summary>
        /// 魔笛 (00110，XFPay)
        /// </summary>
        [Description("魔笛")]
        XFPay = 110,
        /// <summary>
        /// XFT and three Chinese names equal XFPay (110).
        /// </summary>
        [Description("魔笛")]
        XFT = XFPay,
        [Description("魔笛")]
        畅兴支付 = XFPay,
        [Description("魔笛")]
        讯飞支付退款 = XFPay,
        [Description("魔笛")]
        魔笛 = XFPay,
        /// <summary>
        /// 首单易 (00111，XMEasyPay)
        /// </summary>
        [Description("首单易")]
        XMEASYPAY = 111,
        /// <summary>
        /// The four aliases of XMEASYPAY all render as "111".
        /// </summary>
        [Description("首单易")]
        厦门易付退款 = XMEASYPAY,
        [Description("首单易")]
        厦门网企 = XMEASYPAY,
        [Description("首单易")]
        福建厦门充值 = XMEASYPAY,
        [Description("首单易")]
        首单易 = XMEASYPAY,
        /// <summary>
        /// 新大陆阴阳盒子 (00112，XYNS)
        /// </summary>
        [Description("新大陆阴阳盒子")]
        XYNS = 112,
        /// <summary>
        /// 兴业数金全员退款, 新大陆阴阳盒子 and 讯宁 resolve to XYNS (112). No member holds 113.
        /// </summary>
        [Description("新大陆阴阳盒子")]
        兴业数金全员退款 = XYNS,
        [Description("新大陆阴阳盒子")]
        新大陆阴阳盒子 = XYNS,
        [Description("新大陆阴阳盒子")]
        讯宁 = XYNS,
        /// <summary>
        /// 抵消券 (00114，Witeoff)
        /// </summary>
        [Description("抵消券")]
        唯一码支付 = 114,
        /// <summary>
        /// 抵消券 and 收银机 are aliases of 唯一码支付 (114), whose description is 抵消券.
        /// </summary>
        [Description("抵消券")]
        抵消券 = 唯一码支付,
        [Description("抵消券")]
        收银机 = 唯一码支付,
        /// <summary>
        /// 兴业收钱吧 (00115，XYSQB)
        /// </summary>
        [Description("兴业收钱吧")]
        XYTLSQB = 115,
        /// <summary>
        /// XY升钱包支付 and three Chinese names equal XYTLSQB (115).
        /// </summary>
        [Description("兴业收钱吧")]
        XY升钱包支付 = XYTLSQB,
        [Description("兴业收钱吧")]
        个性化有礼平台 = XYTLSQB,
        [Description("兴业收钱吧")]
        兴业收钱吧 = XYTLSQB,
        [Description("兴业收钱吧")]
        兴业数金全响应退款 = XYTLSQB,
        /// <summary>
        /// 和融融 (00116，HRZF)
        /// </summary>
        [Description("和融融")]
        HRZF = 116,
        /// <summary>
        /// 和融融, 海软智付退款, 盒子支付 and 聚合码付 are HRZF (116).
        /// </summary>
        [Description("和融融")]
        和融融 = HRZF,
        [Description("和融融")]
        海软智付退款 = HRZF,
        [Description("和融融")]
        盒子支付 = HRZF,
        [Description("和融融")]
        聚合码付 = HRZF,
        /// <summary>
        /// 杏云账户 (00117，BRIRIMEX)
        /// </summary>
        [Description("杏云账户")]
        BRIRIMEX = 117,
        /// <summary>
        /// Six members hold 117, including 招商银行支付, which is not in the group for 28.
        /// </summary>
        [Description("杏云账户")]
        兴业银房卡 = BRIRIMEX,
        [Description("杏云账户")]
        小雨伞现金支付退款 = BRIRIMEX,
        [Description("杏云账户")]
        招商银行支付 = BRIRIMEX,
        [Description("杏云账户")]
        新迎宝日胜生活 = BRIRIMEX,
        [Description("杏云账户")]
        杏云账户 = BRIRIMEX,
        /// <summary>
        /// 银盛支付 (00118，Ysepay)
        /// </summary>
        [Description("银盛支付")]
        YSE = 118,
        /// <summary>
        /// 微众支付 is 118 through YSE, not 107.
        /// </summary>
        [Description("银盛支付")]
        微众支付 = YSE,
        [Description("银盛支付")]
        鈊融退款 = YSE,
        [Description("银盛支付")]
        银盛支付 = YSE,
        /// <summary>
        /// 海联支付 (00119，LordaTor)
        /// </summary>
        [Description("海联支付")]
        HAIL = 119,
        /// <summary>
        /// 海力支付, 海漓退款, 海联支付 and 珩华行 equal HAIL (119).
        /// </summary>
        [Description("海联支付")]
        海力支付 = HAIL,
        [Description("海联支付")]
        海漓退款 = HAIL,
        [Description("海联支付")]
        海联支付 = HAIL,
        [Description("海联支付")]
        珩华行 = HAIL,
        /// <summary>
        /// 常规中金渠道 (00120，NorveRia)
        /// </summary>
        [Description("常规中金渠道")]
        QYWPAYGift = 120,
        /// <summary>
        /// 常规中金渠道 and the two gift-card aliases are QYWPAYGift (120).
        /// </summary>
        [Description("常规中金渠道")]
        常规中金渠道 = QYWPAYGift,
        [Description("常规中金渠道")]
        金华银行礼品卡退款 = QYWPAYGift,
        [Description("常规中金渠道")]
        金和礼品卡 = QYWPAYGift,
        /// <summary>
        /// 优联卡劵 (00121，DORTATECGiftCard)
        /// </summary>
        [Description("优联卡劵")]
        DORTATECGiftCard = 121,
        /// <summary>
        /// Six members share 121. The next code is 124, since no member holds 122 or 123.
        /// </summary>
        [Description("优联卡劵")]
        GIFT = DORTATECGiftCard,
        [Description("优联卡劵")]
        优联卡劵 = DORTATECGiftCard,
        [Description("优联卡劵")]
        永辉里 = DORTATECGiftCard,
        [Description("优联卡劵")]
        银河数科礼品卡退款 = DORTATECGiftCard,
        [Description("优联卡劵")]
        雪瑞卡 = DORTATECGiftCard,
        /// <summary>
        /// 新乐山卡 (00124，RennonexPay)
        /// </summary>
        [Description("新乐山卡")]
        信乐莘 = 124,
        /// <summary>
        /// WXBSS and three Chinese names equal 信乐莘 (124), whose GetDescription result is 新乐山卡.
        /// </summary>
        [Description("新乐山卡")]
        WXBSS = 信乐莘,
        [Description("新乐山卡")]
        新乐山卡 = 信乐莘,
        [Description("新乐山卡")]
        星银支付 = 信乐莘,
        [Description("新乐山卡")]
        欣乐闪退款 = 信乐莘,
        /// <summary>
        /// 杉德 (00125，YApi)
        /// </summary>
        [Description("杉德")]
        YApi = 125,
        /// <summary>
        /// 杉德 is the only alias of YApi (125).
        /// </summary>
        [Description("杉德")]
        杉德 = YApi,
        /// <summary>
        /// 新乐山无卡 (00126，RennonexPay 2)
        /// </summary>
        [Description("新乐山无卡")]
        星银支付二维码 = 126,
        /// <summary>
        /// 星银支付 is 124 while 星银支付二维码 leads 126; WXIBSS and the others follow the latter.
        /// </summary>
        [Description("新乐山无卡")]
        WXIBSS = 星银支付二维码,
        [Description("新乐山无卡")]
        新乐山无卡 = 星银支付二维码,
        [Description("新乐山无卡")]
        欣乐闪0退款 = 星银支付二维码,
        /// <summary>
        /// 越秀支付 (00127，YNNX)
        /// </summary>
        [Description("越秀支付")]
        YNNX = 127,
        /// <summary>
        /// 云南农信, 越秀支付 and 银行退款_YNNX resolve to YNNX (127).
        /// </summary>
        [Description("越秀支付")]
        云南农信 = YNNX,
        [Description("越秀支付")]
        越秀支付 = YNNX,
        [Description("越秀支付")]
        银行退款_YNNX = YNNX,
        /// <summary>
        /// YY支付 (00128，YYPay)
        /// </summary>
        [Description("YY支付")]
        YYZF = 128,
        /// <summary>
        /// YYPay退款, YY支付 and 中国银联 equal YYZF (128).
        /// </summary>
        [Description("YY支付")]
        YYPay退款 = YYZF,
        [Description("YY支付")]
        YY支付 = YYZF,
        [Description("YY支付")]
        中国银联 = YYZF,
        /// <summary>
        /// 易办事 (00129，YiPay)
        /// </summary>
        [Description("易办事")]
        YiPay = 129,
        /// <summary>
        /// YIPAY differs from YiPay only in case; both are 129.
        /// </summary>
        [Description("易办事")]
        YIPAY = YiPay,
        [Description("易办事")]
        摩宝 = YiPay,
        [Description("易办事")]
        易付扫码退款 = YiPay,
        [Description("易办事")]
        易办事 = YiPay,
        /// <summary>
        /// 有啊支付 (00130，YouBabePay)
        /// </summary>
        [Description("有啊支付")]
        YouBabePay = 130,
        /// <summary>
        /// YOUBUBI and three more names equal YouBabePay (130).
        /// </summary>
        [Description("有啊支付")]
        YOUBUBI = YouBabePay,
        [Description("有啊支付")]
        YouBabe退款 = YouBabePay,
        [Description("有啊支付")]
        有啊支付 = YouBabePay,
        [Description("有啊支付")]
        有赞服务商 = YouBabePay,
        /// <summary>
        /// 悠联短名模式 (00131，YouLian)
        /// </summary>
        [Description("悠联短名模式")]
        YouLian = 131,
        /// <summary>
        /// 悠联短名模式, 邮联 and 银联退款 hold YouLian's value, 131.
        /// </summary>
        [Description("悠联短名模式")]
        悠联短名模式 = YouLian,
        [Description("悠联短名模式")]
        邮联 = YouLian,
        [Description("悠联短名模式")]
        银联退款 = YouLian,
        /// <summary>
        /// 备用收钱吧 (00132，BGYTH)
        /// </summary>
        [Description("备用收钱吧")]
        BGYPAY = 132,
        /// <summary>
        /// 乐钱包 and three Chinese names are aliases of BGYPAY (132).
        /// </summary>
        [Description("备用收钱吧")]
        乐钱包 = BGYPAY,
        [Description("备用收钱吧")]
        农行云闪付随机码退款 = BGYPAY,
        [Description("备用收钱吧")]
        冰果云提 = BGYPAY,
        [Description("备用收钱吧")]
        备用收钱吧 = BGYPAY,
        /// <summary>
        /// 众邦PAYMIS (00133，ZXYHPAY)
        /// </summary>
        [Description("众邦PAYMIS")]
        ZXYHPAY = 133,
        /// <summary>
        /// 三亚信虹退款, 中信嘉利富 and 众邦PAYMIS equal ZXYHPAY (133).
        /// </summary>
        [Description("众邦PAYMIS")]
        三亚信虹退款 = ZXYHPAY,
        [Description("众邦PAYMIS")]
        中信嘉利富 = ZXYHPAY,
        [Description("众邦PAYMIS")]
        众邦PAYMIS = ZXYHPAY,
        /// <summary>
        /// 浙江爱心券 (00134，GXHelpCoupon)
        /// </summary>
        [Description("浙江爱心券")]
        GXHCP = 134,
        [Description("浙江爱心券")]
        GXHELPCOUPON = GXHCP,
        /// <summary>
        /// Seven members share 134, including TLPayTicketBalanceQuery, and GetName returns "GXHCP"
        /// for all of them.
        /// </summary>
        [Description("浙江爱心券")]
        TLPayTicketBalanceQuery = GXHCP,
        [Description("浙江爱心券")]
        共享接管 = GXHCP,
        [Description("浙江爱心券")]
        国信E惠券 = GXHCP,
        [Description("浙江爱心券")]
        帮助券退款 = GXHCP,
        [Description("浙江爱心券")]
        浙江爱心券 = GXHCP,
        /// <summary>
        /// 聚合快手支付 (00135，DouYin 3)
        /// </summary>
        [Description("聚合快手支付")]
        聚合快手支付 = 135,
        /// <summary>
        /// WECHATZLF and four more names equal 聚合快手支付 (135); 图灵2 is here while 图灵 is 86.
        /// </summary>
        [Description("聚合快手支付")]
        WECHATZLF = 聚合快手支付,
        [Description("聚合快手支付")]
        图灵2 = 聚合快手支付,
        [Description("聚合快手支付")]
        抖音来客 = 聚合快手支付,
        [Description("聚合快手支付")]
        智能POS退款 = 聚合快手支付,
        [Description("聚合快手支付")]
        萤石 = 聚合快手支付,
        /// <summary>
        /// 江苏人才卡 (00136，JiangSuTalent)
        /// </summary>
        [Description("江苏人才卡")]
        JiangSuTalent = 136,
        /// <summary>
        /// JiangSuTalent's group has seven members at 136, rendered "136" under EnumType.Int.
        /// </summary>
        [Description("江苏人才卡")]
        CZJLPay = JiangSuTalent,
        [Description("江苏人才卡")]
        JSTALENT = JiangSuTalent,
        [Description("江苏人才卡")]
        江苏人才 = JiangSuTalent,
        [Description("江苏人才卡")]
        江苏人才卡 = JiangSuTalent,
        [Description("江苏人才卡")]
        江苏人才集团 = JiangSuTalent,
        [Description("江苏人才卡")]
        芯片卡退款 = JiangSuTalent,
        /// <summary>
        /// 众云 (00137，ZYBank)
        /// </summary>
        [Description("众云")]
        ZYBank = 137,
        /// <summary>
        /// ZYBANK repeats ZYBank with different casing at 137.
        /// </summary>
        [Description("众云")]
        ZYBANK = ZYBank,
        [Description("众云")]
        中原银行 = ZYBank,
        [Description("众云")]
        中原银行退款 = ZYBank,
        [Description("众云")]
        众云 = ZYBank,
        /// <summary>
        /// 长沙银行 (00138，ZalsaRioPay)
        /// </summary>
        [Description("长沙银行")]
        ZalsaRioPay = 138,
        /// <summary>
        /// HALEYZF and the two 长沙银行 names equal ZalsaRioPay (138).
        /// </summary>
        [Description("长沙银行")]
        HALEYZF = ZalsaRioPay,
        [Description("长沙银行")]
        长沙银行 = ZalsaRioPay,
        [Description("长沙银行")]
        长沙银行退款 = ZalsaRioPay,
        /// <summary>
        /// _51秒付 (00139，_51byodPay)
        /// </summary>
        [Description("_51秒付")]
        Byod51 = 139,
        /// <summary>
        /// Byod51 (139) is the highest code; it already fills three digits, and a code above 999
        /// would exceed three because PadLeft does not cut.
        /// </summary>
        [Description("_51秒付")]
        FwfeiyeAlipay = Byod51,
        [Description("_51秒付")]
        _51秒付 = Byod51,
        [Description("_51秒付")]
        五一买单 = Byod51,
        /// <summary>
        /// The last member has no trailing comma, so a member added after it needs a comma first.
        /// </summary>
        [Description("_51秒付")]
        五一扫码退款 = Byod51
    }
}
