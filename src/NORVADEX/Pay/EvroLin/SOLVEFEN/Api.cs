/*
 * Client for a payment gateway's server-to-server API, with one method per operation: pay, query,
 * refund, refund query, reverse and close. Each method appends a fixed path to the base URL and
 * builds the sign string from the request. It signs that string with the merchant private key
 * through SignToolHelper and stores the signature in request.sign. Then it turns the request into
 * a dictionary and posts it through HttpLogHelper under a log label and an order key. The reply's
 * signature is checked with the reported public key before the dictionary is converted to the
 * typed response with a JSON round-trip, and a bad or missing signature throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using PayBLL._Base;
using PayBLL.SOLVEFEN.Model;

namespace NORVADEX.Pay.EvroLin.SOLVEFEN
{
    /// <summary>
    /// 银联api接口调用类
    /// </summary>
    public class Api
    {
        /// <summary>
        /// 接口api网关
        /// </summary>
        private string api_url { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        private string mch_id { get; set; }

        /// <summary>
        /// 商户私钥
        /// </summary>
        private string privateKey { get; set; }

        /// <summary>
        /// 报备公钥
        /// </summary>
        private String publicKey { get; set; }


        /// <summary>
        /// Values are stored as given; nothing is checked until a request is sent.
        /// </summary>
        public Api(string _apiUrl, string _mchId, string _privateKey, string _publicKey)
        {
            this.api_url = _apiUrl;
            this.mch_id = _mchId;
            this.privateKey = _privateKey;
            this.publicKey = _publicKey;
        }

        /// <summary>
        /// 条码支付
        /// </summary>
        public MicropayResponse Micropay(MicropayRequest request)
        {
            string url = api_url + "/xna/xnmcpp/server/payment/micropay";
            string _signString = GetSignString(request);
            // Signing must come before GetDictionary so the posted dictionary includes sign;
            // GetSignString skips any existing sign, so a value left over from an earlier call
            // does not change the result.
            request.sign = SignToolHelper.RSA256Sign_JavaStyle(_signString, this.privateKey);
            
            var dict = DictionaryHelper.GetDictionary(request);

            // The third argument is the key this call is logged under, here the merchant order
            // number.
            var data = HttpLogHelper.ExecuteRequest<Dictionary<string, object>>("SOLVEFEN", "提交付款码支付", request.out_trade_no, url, dict);

            //验签
            if (!VerifyResponseSign(data))
            {
                // Throwing here means a caller never receives data that failed verification.
                throw new Exception("返回数据验签失败");
            }

            // Serializing the dictionary and reading it back maps the loosely typed reply onto
            // MicropayResponse by property name.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<MicropayResponse>(Newtonsoft.Json.JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// 订单状态查询
        /// </summary>
        public OrderQueryResponse OrderQuery(OrderQueryRequest request)
        {

            string url = api_url + "/xna/xnmcpp/server/payment/orderquery";
            string _signString = GetSignString(request);
            request.sign = SignToolHelper.RSA256Sign_JavaStyle(_signString, this.privateKey);
            var dict = DictionaryHelper.GetDictionary(request);

            // ?? falls back to trade_no only when out_trade_no is null; an empty string is still
            // used as the key.
            var data = HttpLogHelper.ExecuteRequest<Dictionary<string, object>>("SOLVEFEN", "查询订单状态", request.out_trade_no ?? request.trade_no, url, dict);

            //验签
            if (!VerifyResponseSign(data))
            {
                throw new Exception("返回数据验签失败");
            }
            return Newtonsoft.Json.JsonConvert.DeserializeObject<OrderQueryResponse>(Newtonsoft.Json.JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// 退款申请
        /// </summary>
        public RefundResponse Refund(RefundRequest request)
        {
            string url = api_url + "/xna/xnmcpp/server/payment/refund";
            string _signString = GetSignString(request);
            request.sign = SignToolHelper.RSA256Sign_JavaStyle(_signString, this.privateKey);
            var dict = DictionaryHelper.GetDictionary(request);

            // Refunds are logged under out_refund_no, not under the original order.
            var data = HttpLogHelper.ExecuteRequest<Dictionary<string, object>>("SOLVEFEN", "退款申请", request.out_refund_no, url, dict);

            //验签
            if (!VerifyResponseSign(data))
            {
                throw new Exception("返回数据验签失败");
            }
            
            return Newtonsoft.Json.JsonConvert.DeserializeObject<RefundResponse>(Newtonsoft.Json.JsonConvert.SerializeObject(data));
        }


        /// <summary>
        /// 退款查询
        /// </summary>
        public RefundQueryResponse RefundQuery(RefundQueryRequest request)
        {
            string url = api_url + "/xna/xnmcpp/server/payment/refundquery";
            string _signString = GetSignString(request);
            request.sign = SignToolHelper.RSA256Sign_JavaStyle(_signString, this.privateKey);
            var dict = DictionaryHelper.GetDictionary(request);

            var data = HttpLogHelper.ExecuteRequest<Dictionary<string, object>>("SOLVEFEN", "退款查询", request.out_refund_no, url, dict);

            //验签
            if (!VerifyResponseSign(data))
            {
                throw new Exception("返回数据验签失败");
            }
            return Newtonsoft.Json.JsonConvert.DeserializeObject<RefundQueryResponse>(Newtonsoft.Json.JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// 撤销支付
        /// </summary>
        public ReverseResponse Reverse(ReverseRequest request)
        {
            string url = api_url + "/xna/xnmcpp/server/payment/reverse";
            string _signString = GetSignString(request);
            request.sign = SignToolHelper.RSA256Sign_JavaStyle(_signString, this.privateKey);
            var dict = DictionaryHelper.GetDictionary(request);

            // Reversals are logged under out_reverse_no.
            var data = HttpLogHelper.ExecuteRequest<Dictionary<string, object>>("SOLVEFEN", "撤销订单", request.out_reverse_no, url, dict);

            //验签
            if (!VerifyResponseSign(data))
            {
                throw new Exception("返回数据验签失败");
            }
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReverseResponse>(Newtonsoft.Json.JsonConvert.SerializeObject(data));
            
        }

        /// <summary>
        /// 订单关闭
        /// </summary>
        public CloseOrderResponse CloseOrder(CloseOrderRequest request)
        {
            string url = api_url + "/xna/xnmcpp/server/payment/closeorder";
            string _signString = GetSignString(request);
            request.sign = SignToolHelper.RSA256Sign_JavaStyle(_signString, this.privateKey);
            var dict = DictionaryHelper.GetDictionary(request);

            // The close request is logged under out_trade_no, or transaction_id when out_trade_no
            // is null.
            var data = HttpLogHelper.ExecuteRequest<Dictionary<string, object>>("SOLVEFEN", "关闭订单", request.out_trade_no ?? request.transaction_id, url, dict);

            //验签
            if (!VerifyResponseSign(data))
            {
                throw new Exception("返回数据验签失败");
            }
            return Newtonsoft.Json.JsonConvert.DeserializeObject<CloseOrderResponse>(Newtonsoft.Json.JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// 验签
        /// </summary>
        public bool VerifySign(string data, string sign)
        {
            // RSA with SHA-256 over the rebuilt string, checked with the reported public key and
            // not the merchant private key.
            return Common.SignToolHelper.RSAVerify(data, sign, this.publicKey, Common.Enums.HashAlgorithmType.SHA256);
        }

        /// <summary>
        /// 对响应参数进行验签
        /// </summary>
        public bool VerifyResponseSign(Dictionary<string, object> responseObj, bool includeComplexTypes = true)
        {
            // A reply with no sign entry, or a null one, counts as unverified, so the calling
            // method throws.
            if (responseObj == null || !responseObj.ContainsKey("sign") || responseObj["sign"] == null)
                return false;

            var sign = responseObj["sign"].ToString();
            // The verified string is rebuilt from the reply dictionary by the shared helper; every
            // caller here uses the default includeComplexTypes = true.
            var data = Common.SignToolHelper.GetSignString(responseObj,false,includeComplexTypes);

            return VerifySign(data, sign);
        }

        /// <summary>
        /// Example: {amount: 100, out_trade_no: "A1", body: "", sign: "x"} gives
        /// "amount=100&amp;out_trade_no=A1", because null and empty values and the sign key are
        /// dropped.
        /// </summary>
        private string GetSignString<T>(T obj)
        {
            var dict = Common.DictionaryHelper.GetDictionary(obj, true, false);

            // 按照dict的key排序dict
            dict = dict
                .Where(p => p.Value != null && !string.IsNullOrEmpty(p.Value.ToString()) && p.Key != "sign")
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .ToDictionary(p => p.Key, p => p.Value);
            // Values are joined raw with ToString and no URL encoding, so the gateway must rebuild
            // the same text byte for byte.
            return string.Join("&", dict.Select(p => p.Key + "=" + p.Value.ToString()));
        }

    }
}
