/*
 * Holds the inputs for a stored-value card update and builds its request JObject, starting with
 * the shared appKey, methodVer and nonceStr fields. gCode, amt, updateType and billNo are written
 * as empty strings when null. The card identifiers, store, register, original bill and remark
 * fields appear only when they have a value.
 */
using Newtonsoft.Json.Linq;

namespace NORVADEX.Pay.EvroLin.BGYTH
{
    /// <summary>
    /// 储值卡更新请求参数
    /// </summary>
    public class GiftCardUpdateRequest
    {
        /// <summary>储值卡密码</summary>
        public string GCode { get; set; }
        /// <summary>加密储值卡卡号</summary>
        public string CardEcp { get; set; }
        /// <summary>储值卡条形码</summary>
        public string QrCode { get; set; }
        /// <summary>会员卡号</summary>
        public string VipId { get; set; }
        /// <summary>金额</summary>
        public string Amt { get; set; }
        /// <summary>更新类型</summary>
        public string UpdateType { get; set; }
        /// <summary>门店编号</summary>
        public string BranId { get; set; }
        /// <summary>收银机编号</summary>
        public string PosNo { get; set; }
        /// <summary>原交易凭证单号</summary>
        public string OriBillNo { get; set; }
        /// <summary>小票流水号</summary>
        public string BillNo { get; set; }
        /// <summary>交易备注</summary>
        public string Rmk { get; set; }

        public JObject ToJson(string appKey, string methodVer, string nonceStr)
        {
            var json = new JObject();
            json["appKey"] = appKey;
            json["methodVer"] = methodVer;
            json["nonceStr"] = nonceStr;
            json["gCode"] = GCode ?? "";
            // Insertion order here sets the key order of the body that Post serializes, but not
            // the signature, because Sign sorts keys first.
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
            json["amt"] = Amt ?? "";
            json["updateType"] = UpdateType ?? "";
            if (!string.IsNullOrEmpty(BranId))
            {
                json["branId"] = BranId;
            }
            if (!string.IsNullOrEmpty(PosNo))
            {
                json["posNo"] = PosNo;
            }
            // Example: with OriBillNo null and BillNo "B1", the object has billNo "B1" and no
            // oriBillNo key.
            if (!string.IsNullOrEmpty(OriBillNo))
            {
                json["oriBillNo"] = OriBillNo;
            }
            json["billNo"] = BillNo ?? "";
            if (!string.IsNullOrEmpty(Rmk))
            {
                json["rmk"] = Rmk;
            }
            return json;
        }
    }
}
