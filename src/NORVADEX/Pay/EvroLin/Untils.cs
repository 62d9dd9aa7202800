/*
 * Classifies a scanned payment code by its first two characters and its length, and returns the
 * enum name for UnionPay, WeChat or Alipay, or an empty string when no rule matches or the code is
 * shorter than two characters.
 */
using Common;
using Common.Enums;

namespace NORVADEX.Pay.EvroLin
{
    /// <summary>
    /// 付款码工具
    /// </summary>
    public static class Untils
    {
        /// <summary>
        /// 按付款码前缀识别支付方式（与 PayWebSubmit.GetPayTyp 同规则）：银联 UPCPOS、微信 WX、支付宝 ALIPAY，识别不了为空串
        /// </summary>
        public static string GetTyp(string auth_code)
        {
            if (string.IsNullOrEmpty(auth_code) || auth_code.Length < 2)
            {
                return "";
            }
            string code2 = auth_code.Substring(0, 2);
            if (code2 == "01" || code2 == "00")
            {
                return Enum_AuthType.UPCPOS.GetName();
            }
            // The prefix lists are searched with a trailing comma, so "10," matches only that
            // exact two-character prefix. For example, an 18-character code that starts with "13"
            // returns WX, and a 20-character code that starts with "28" returns ALIPAY.
            if (auth_code.Length >= 18 && "10,11,12,13,14,15,16,17,18,19,".IndexOf(code2 + ",") != -1)
            {
                return Enum_AuthType.WX.GetName();
            }
            if (auth_code.Length > 15 && auth_code.Length < 25 && "25,26,27,28,29,30,".IndexOf(code2 + ",") != -1)
            {
                return Enum_AuthType.ALIPAY.GetName();
            }
            return "";
        }
    }
}
