/*
 * Holds the inputs for a stored-value card calculation and builds the request JObject from them
 * plus the shared appKey, methodVer and nonceStr fields.
 */
using Newtonsoft.Json.Linq;

namespace NORVADEX.Pay.EvroLin.BGYTH
{
    /// <summary>
    /// 储值卡计算请求参数
    /// </summary>
    public class GiftCardCalculateRequest
    {
        /// <summary>储值卡密码</summary>
        public string GCode { get; set; }
        /// <summary>交易金额</summary>
        public string TradeAmt { get; set; }
        /// <summary>加密储值卡卡号</summary>
        public string CardEcp { get; set; }
        /// <summary>储值卡条形码</summary>
        public string QrCode { get; set; }
        /// <summary>会员卡号</summary>
        public string VipId { get; set; }

        public JObject ToJson(string appKey, string methodVer, string nonceStr)
        {
            var json = new JObject();
            json["appKey"] = appKey;
            json["methodVer"] = methodVer;
            json["nonceStr"] = nonceStr;
            json["gCode"] = GCode ?? "";
            json["tradeAmt"] = TradeAmt ?? "";
            // Card identifiers and member number are left out when null or empty, while gCode and
            // tradeAmt are written as "" when null; Sign treats both cases alike.
            if (!string.IsNullOrEmpty(CardEcp))
            {
                json["cardEcp"] = CardEcp;
            }
            if (!string.IsNullOrEmpty(QrCode))
            {
                json["qrCode"] = QrCode;
            }
            if (!string.IsNullOrEmpty(VipId))
            {
                json["vipId"] = VipId;
            }
            return json;
        }
    }
}
