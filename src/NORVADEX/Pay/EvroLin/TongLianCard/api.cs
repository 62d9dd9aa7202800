/*
 * Sends card-payment operations (pay, same-day void, refund, query) to a gateway and returns typed
 * responses. Each public method signs its request, flattens it to a dictionary, posts it through
 * the logging HTTP helper to config.url plus "/api/v2/process", then checks the response signature
 * before parsing RSP_DATA. Request and response signatures are both MD5 hashes of APP_ID +
 * BUSINESS_ID + a JSON payload + config.licence, joined with no separators. A signature failure
 * throws, so callers only receive responses whose signature check passed.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using PayBLL.TongLianCard.Model;
using Common.Enums;

namespace NORVADEX.Pay.EvroLin.TongLianCard
{
    public class Api
    {
        /// <summary>
        /// Supplies the base url and the licence string, which is appended last to every hashed
        /// input, for both signing requests and verifying responses.
        /// </summary>
        TongLianCardConfig config { get; set; }
        public Api(TongLianCardConfig _config)
        {
            config = _config;
        }
        #region API

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PayResponse Pay(PayRequest request)
        {
            string url = config.url + "/api/v2/process";

            // The signature is set before GetDictionary so that SIGN_DATA is part of the posted
            // fields. Unlike the other operations, Pay signs whatever BUSINESS_ID the caller
            // already put on the request.
            request.SIGN_DATA = this.MD5(request);
            var requestDic = Common.DictionaryHelper.GetDictionary(request, false, true);
            // CUST_DATA is replaced with the same JSONTrim text that MD5 hashed, so the text the
            // gateway receives matches what was signed.
            requestDic["CUST_DATA"] = Common.Jsonhelper.JSONTrim(request.CUST_DATA);
            var result = PayBLL._Base.HttpLogHelper.ExecuteRequest<Dictionary<string, object>>("TongLianCard", "订单支付收款", request.CUST_DATA.ORDER_NO, url, requestDic);

            //检测签名
            if (!this.VerifyResponseSign(result))
            {
                throw new Exception("返回数据验签失败");
            }
            // The response must be verified before this point, because the signature covers the
            // raw RSP_DATA string that this step replaces with a parsed object.
            if (result.ContainsKey("RSP_DATA"))
            {
                var rpsDataStr = result["RSP_DATA"] as string;
                if (rpsDataStr != null)
                {
                    // If RSP_DATA is present but not a string, it stays as it is and is carried
                    // through the JSON round trip below.
                    result["RSP_DATA"] = JsonConvert.DeserializeObject<PayRspData>(rpsDataStr);
                }
            }
            // The dictionary is serialized and then deserialized to map its keys onto the typed
            // response. RSP_DATA now serializes as a nested object rather than a string.
            return JsonConvert.DeserializeObject<PayResponse>(JsonConvert.SerializeObject(result));
        }

        /// <summary>
        /// 当日退款（撤销）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public RefundResponse CancelRefund(RefundRequest request)
        {
            string url = config.url + "/api/v2/process";
            // Both the top-level BUSINESS_ID and the copy inside CUST_DATA must be set before MD5
            // runs. The signature hashes BUSINESS_ID and the CUST_DATA JSON, so changing either
            // one afterwards would invalidate it.
            request.BUSINESS_ID = "200100001";
            request.CUST_DATA.BUSINESS_ID = "200100001";
            request.SIGN_DATA = this.MD5(request);
            var requestDic = Common.DictionaryHelper.GetDictionary(request, false, true);
            requestDic["CUST_DATA"] = Common.Jsonhelper.JSONTrim(request.CUST_DATA);
            var result = PayBLL._Base.HttpLogHelper.ExecuteRequest<Dictionary<string, object>>("TongLianCard", "当日退款（撤销）", request.CUST_DATA.VOID_ORDER_NO, url, requestDic);

            //检测签名
            if (!this.VerifyResponseSign(result))
            {
                throw new Exception("返回数据验签失败");
            }
            if (result.ContainsKey("RSP_DATA"))
            {
                var rpsDataStr = result["RSP_DATA"] as string;
                if (rpsDataStr != null)
                {
                    result["RSP_DATA"] = JsonConvert.DeserializeObject<RefundRspData>(rpsDataStr);
                }
            }
            return JsonConvert.DeserializeObject<RefundResponse>(JsonConvert.SerializeObject(result));
        }

        /// <summary>
        /// 退款（退货）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public RefundResponse Refund(RefundRequest request)
        {
            string url = config.url + "/api/v2/process";
            request.BUSINESS_ID = "300100001";
            request.CUST_DATA.BUSINESS_ID = "300100001";
            request.SIGN_DATA = this.MD5(request);
            var requestDic = Common.DictionaryHelper.GetDictionary(request, false, true);
            requestDic["CUST_DATA"] = Common.Jsonhelper.JSONTrim(request.CUST_DATA);
            var result = PayBLL._Base.HttpLogHelper.ExecuteRequest<Dictionary<string, object>>("TongLianCard", "退货", request.CUST_DATA.VOID_ORDER_NO, url, requestDic);

            //检测签名
            if (!this.VerifyResponseSign(result))
            {
                throw new Exception("返回数据验签失败");
            }
            if (result.ContainsKey("RSP_DATA"))
            {
                var rpsDataStr = result["RSP_DATA"] as string;
                if (rpsDataStr != null)
                {
                    result["RSP_DATA"] = JsonConvert.DeserializeObject<RefundRspData>(rpsDataStr);
                }
            }
            return JsonConvert.DeserializeObject<RefundResponse>(JsonConvert.SerializeObject(result));
        }

        /// <summary>
        /// 支付查询
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public QueryResponse Query(QueryRequest request)
        {
            string url = config.url + "/api/v2/process";
            request.BUSINESS_ID = "600000002";
            request.CUST_DATA.BUSINESS_ID = "600000002";
            request.SIGN_DATA = this.MD5(request);
            var requestDic = Common.DictionaryHelper.GetDictionary(request, false, true);
            requestDic["CUST_DATA"] = Common.Jsonhelper.JSONTrim(request.CUST_DATA);
            var result = PayBLL._Base.HttpLogHelper.ExecuteRequest<Dictionary<string, object>>("TongLianCard", "支付查询-订单", request.CUST_DATA.ORDER_NO, url, requestDic);

            //检测签名
            if (!this.VerifyResponseSign(result))
            {
                throw new Exception("返回数据验签失败");
            }
            if (result.ContainsKey("RSP_DATA"))
            {
                var rpsDataStr = result["RSP_DATA"] as string;
                if (rpsDataStr != null)
                {
                    result["RSP_DATA"] = JsonConvert.DeserializeObject<QueryRspData>(rpsDataStr);
                }
            }
            return JsonConvert.DeserializeObject<QueryResponse>(JsonConvert.SerializeObject(result));
        }

        #endregion API

        #region MD5

        private string MD5(PayRequest _model)
        {
            return this.MD5(_model.APP_ID, _model.BUSINESS_ID, _model.CUST_DATA, config.licence);
        }

        private string MD5(RefundRequest _model)
        {
            return this.MD5(_model.APP_ID, _model.BUSINESS_ID, _model.CUST_DATA, config.licence);
        }

        private string MD5(QueryRequest _model)
        {
            return this.MD5(_model.APP_ID, _model.BUSINESS_ID, _model.CUST_DATA, config.licence);
        }

        private bool VerifyResponseSign(Dictionary<string, object> responseObj)
        {
            // An unsigned response passes only when it has no usable RSP_DATA: the key is missing,
            // null, or renders as an empty string. Any unsigned response that carries data fails.
            if (!responseObj.ContainsKey("SIGN_DATA") || responseObj["SIGN_DATA"] == null)
            {
                return !responseObj.ContainsKey("RSP_DATA") || responseObj["RSP_DATA"] == null || string.IsNullOrEmpty(responseObj["RSP_DATA"].ToString());
            }
            var responseSignData = responseObj["SIGN_DATA"].ToString();
            // Missing APP_ID, BUSINESS_ID or RSP_DATA keys each add an empty string to the hashed
            // text. For example, APP_ID "a" with no BUSINESS_ID and RSP_DATA "{}" hashes "a{}"
            // followed by the licence.
            var appId = responseObj.ContainsKey("APP_ID") ? responseObj["APP_ID"].ToString() : "";
            var businessId = responseObj.ContainsKey("BUSINESS_ID") ? responseObj["BUSINESS_ID"].ToString() : "";
            var rspData = responseObj.ContainsKey("RSP_DATA") ? responseObj["RSP_DATA"].ToString() : "";
            var sign = DESEncrypt.MD5Hash(appId + businessId + rspData + config.licence);
            // The comparison ignores case, so a signature returned in upper-case hex still matches
            // the hash computed here.
            return responseSignData.Equals(sign, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This is the shared signing routine for all three request overloads. It hashes the
        /// concatenation with no delimiters, so the field boundaries are not encoded in the hashed
        /// text.
        /// </summary>
        public string MD5(string appId, string businessId, object custData, string licence)
        {
            var cusDateJsonStr = Jsonhelper.JSONTrim(custData);
            return DESEncrypt.MD5Hash(appId + businessId + cusDateJsonStr + licence);
        }

        #endregion
    }
}
