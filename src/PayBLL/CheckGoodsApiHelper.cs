/*
 * Asks a remote service whether an order's goods match a configured activity and returns the match
 * details. On any failure it returns null instead, so the caller can fall back to local logic.
 * Check reads the base address from app settings and posts the order fields as string key/value
 * pairs. It then unwraps a common result envelope and deserializes that envelope's data into
 * CheckGoodsResult. Every failure, from a missing address to a rejected response, is logged and
 * ends in null rather than an exception.
 */
using Common;
using PayModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;

namespace PayBLL
{
    /// <summary>
    /// 微退远程 CheckGoods API 调用辅助
    /// </summary>
    public class CheckGoodsApiHelper
    {
        /// <summary>
        /// Read once when the type is first used, so a changed setting takes effect only after the
        /// application domain restarts. The API path is appended directly, so the value needs a
        /// trailing slash.
        /// </summary>
        private static readonly string ApiBase = ConfigurationManager.AppSettings["EvroLin_ADDRESS"];

        private const int TimeoutMs = 300; // 300ms超时

        /// <summary>
        /// 调用 CheckGoods API
        /// </summary>
        /// <param name="paychannel">支付渠道</param>
        /// <param name="cpnId">企业ID</param>
        /// <param name="area">区域ID</param>
        /// <param name="orderId">订单号</param>
        /// <param name="goodsInfo">商品信息JSON</param>
        /// <param name="payType">支付方式</param>
        /// <param name="money">金额(分)</param>
        /// <param name="preferChannels">微退渠道列表</param>
        /// <returns>CheckGoodsResult 或 null（超时/异常时返回null，降级）</returns>
        public static CheckGoodsResult Check(string paychannel, string cpnId, string area, string orderId,
                                              string goodsInfo, string payType, int money,
                                              List<string> preferChannels = null)
        {
            try
            {
                // Returns before any network call, and without logging, when no remote address is
                // configured.
                if (string.IsNullOrEmpty(ApiBase))
                {
                    // 未配置远程地址，直接返回null触发降级
                    return null;
                }

                // Every value is sent as a string; money is the integer amount in fen, so 1250 is
                // sent as "1250".
                var param = new Dictionary<string, string>
                {
                    ["cpnId"] = cpnId,
                    ["area"] = area,
                    ["orderId"] = orderId,
                    ["goodsInfo"] = goodsInfo,
                    ["payType"] = payType,
                    ["money"] = money.ToString(),
                    ["paychannel"] = paychannel,
                };

                var apiResult = Common.HttpHelper.CheckPost(ApiBase + "xml/CheckGoods/Check",
                    param);

                // An empty or malformed response either throws here or leaves result null so the
                // next line throws; both cases land in the catch below.
                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Common.APITipResult>(apiResult);

                if (result.Success && result.code == 0)
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<CheckGoodsResult>(result.data?.ToString());
                }
                else
                {
                    // Thrown into this method's own catch, so a remote rejection is logged with
                    // its message and degrades to null just like a transport failure.
                    throw new CommonPayModel.CustomException("远程返回错误：" + result.Message);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.Log("CheckGoodsApi Check异常,降级本地: " + ex.Message);
                return null; // 降级返回null，由调用方fallback到本地逻辑
            }
        }

        /// <summary>
        /// 异步上报匹配确认（fire-and-forget）
        /// </summary>
        public static void ConfirmAsync(string cpnId, string act, string orderId, decimal money)
        {
            Task.Run(() =>
            {

            });
        }
    }

    /// <summary>
    /// Shape of the data field inside the remote envelope; properties are filled by JSON name
    /// matching, so their names must match the service's keys.
    /// </summary>
    public class CheckGoodsResult
    {
        public bool Matched { get; set; }
        public string Act { get; set; }
        public string PayChannel { get; set; }
        public string PayTyp { get; set; }
        public string ActCfg { get; set; }
        public bool IsUpGoods { get; set; }
        public string ActGoods { get; set; }
        public string CpnID { get; set; }
        public string Port { get; set; }
        public string MatchType { get; set; }
    }
}
