/*
 * Calls two stored-value card endpoints under api_url: a balance query and a batch of balance
 * changes. Each method appends its endpoint path to api_url. It builds a BaseRequestVCard from
 * appID, secrectKey and the payload, and copies that object's appId, timestamp, nonce and sign
 * into the query string. It then hands the URL and the payload, as a JSON POST body, to
 * HttpLogHelper.ExecuteRequest under the log tag NorveRia. The three settings are fixed at
 * construction and shared by both calls.
 */
using Common;
using Common.Enums;
using PayBLL.NorveRia.Model;
using PayBLL._Base;
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.NorveRia
{
    /// <summary>
    /// 礼品卡API接口类
    /// </summary>
    public class Api
    {
        /// <summary>
        /// API接口URL
        /// </summary>
        private string api_url { get; set; }
        
        /// <summary>
        /// 应用ID
        /// </summary>
        private string appID { get; set; }
        
        /// <summary>
        /// 密钥
        /// </summary>
        private string secrectKey { get; set; }
        
        /// <summary>
        /// 构造函数 - 初始化API配置
        /// </summary>
        /// <param name="apiUrl">API接口URL</param>
        /// <param name="_appID">应用ID</param>
        /// <param name="_secrectKey">密钥</param>
        public Api(string apiUrl, string _appID, string _secrectKey)
        {
            api_url = apiUrl;
            appID = _appID;
            secrectKey = _secrectKey;
        }

        /// <summary>
        /// 查询储值卡余额
        /// </summary>
        /// <param name="request">查询参数</param>
        /// <returns>查询结果</returns>
        public VCardGetAmoResponse GetVCardAmo(VCardGetAmoRequest request)
        {
            // The path is appended as it stands, so api_url is taken without a trailing slash.
            string url = api_url + "/bh-crm/api/ThirdPartyVCard/GetAmo";
            
            // 构建带认证的请求URL
            var baseRequest = new BaseRequestVCard<VCardGetAmoRequest>(appID, secrectKey, request);
            // The authentication values produced by BaseRequestVCard go into the query string,
            // while the request object itself is sent separately as the JSON body.
            url = $"{url}?appId={baseRequest.appId}&timestamp={baseRequest.timestamp}&nonce={baseRequest.nonce}&sign={baseRequest.sign}";

            // Qcode from the request is passed as out_trade_no for the helper's logging. No
            // headers or token are added, so authentication rests on the query string alone.
            return HttpLogHelper.ExecuteRequest<VCardGetAmoRequest, VCardGetAmoResponse>(
                logTag: "NorveRia",
                operationName: "储值卡查询",
                out_trade_no: request.Qcode,
                url: url,
                requestData: request,
                headers: null,
                _token: null,
                method: HttpMethodEnums.POST,
                contentType: ContentType.application_json
            );
        }

        /// <summary>
        /// 储值卡交易增减 - 第三方平台生成交易接口
        /// </summary>
        /// <param name="requests">交易请求列表</param>
        /// <returns>交易结果</returns>
        public VCardRechargeResponse RechargeVCard(List<VCardRechargeRequest> requests)
        {
            string url = api_url + "/bh-crm/api/ThirdPartyVCard/RechargeVCard";
            
            // 构建带认证的请求URL
            var baseRequest = new BaseRequestVCard<List<VCardRechargeRequest>>(appID, secrectKey, requests);
            // Same signed query string as the balance call, but here the whole list is the payload
            // given to BaseRequestVCard.
            url = $"{url}?appId={baseRequest.appId}&timestamp={baseRequest.timestamp}&nonce={baseRequest.nonce}&sign={baseRequest.sign}";

            // 使用第一个请求的SaleNO作为业务单号，如果没有则使用默认值
            string busNo = requests != null && requests.Count > 0 ? requests[0].SaleNO : "Unknown";
            
            // busNo takes the SaleNO of the first item only: items with SaleNO "S1" and "S2" are
            // logged as S1. A null or empty list is logged as "Unknown" but is still posted.
            return HttpLogHelper.ExecuteRequest<List<VCardRechargeRequest>, VCardRechargeResponse>(
                logTag: "NorveRia",
                operationName: "储值卡增减",
                out_trade_no: busNo,
                url: url,
                requestData: requests,
                headers: null,
                _token: null,
                method: HttpMethodEnums.POST,
                contentType: ContentType.application_json
            );
        }
    }
}
