/*
 * Holds the search inputs for a stored-value card balance query and builds the request JObject
 * with the shared appKey, methodVer and nonceStr fields; null inputs become empty strings, so both
 * search keys are present.
 */
using Newtonsoft.Json.Linq;

namespace NORVADEX.Pay.EvroLin.BGYTH
{
    /// <summary>
    /// 储值卡余额查询请求参数
    /// </summary>
    public class GiftCardBalanceQueryRequest
    {
        /// <summary>搜索参数</summary>
        public string SearchParam { get; set; }
        /// <summary>搜索类型</summary>
        public string SearchType { get; set; }

        public JObject ToJson(string appKey, string methodVer, string nonceStr)
        {
            return new JObject
            {
                ["appKey"] = appKey,
                ["methodVer"] = methodVer,
                ["nonceStr"] = nonceStr,
                ["searchParam"] = SearchParam ?? "",
                ["searchType"] = SearchType ?? ""
            };
        }
    }
}
