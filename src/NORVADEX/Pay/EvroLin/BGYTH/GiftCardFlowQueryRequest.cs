/*
 * Builds the request JObject for looking up a stored-value card transaction by its original bill
 * number, next to the shared appKey, methodVer and nonceStr fields; a null BillNo goes out as an
 * empty string.
 */
using Newtonsoft.Json.Linq;

namespace NORVADEX.Pay.EvroLin.BGYTH
{
    /// <summary>
    /// 储值卡流水查询请求参数
    /// </summary>
    public class GiftCardFlowQueryRequest
    {
        /// <summary>原交易的凭证单号</summary>
        public string BillNo { get; set; }

        public JObject ToJson(string appKey, string methodVer, string nonceStr)
        {
            return new JObject
            {
                ["appKey"] = appKey,
                ["methodVer"] = methodVer,
                ["nonceStr"] = nonceStr,
                ["billNo"] = BillNo ?? ""
            };
        }
    }
}
