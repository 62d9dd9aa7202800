// 替身: 支付宝当面付 SDK (Com.Alipay.*) 的本项目用到的成员 — stand-in, not the vendor code
// 各业务构造器序列化为 biz_content，经 Aop.Api.DefaultAopClient 调用配置的网关。
using System;
using System.Collections.Generic;
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;
using Com.Alipay.Business;
using Com.Alipay.Domain;
using Com.Alipay.Model;
using Newtonsoft.Json;

namespace Com.Alipay
{
    public interface IAlipayTradeService
    {
        AlipayF2FPayResult tradePay(AlipayTradePayContentBuilder builder);
        AlipayF2FQueryResult tradeQuery(string outTradeNo);
        AlipayF2FRefundResult tradeRefund(AlipayTradeRefundContentBuilder builder);
        ZolozAuthenticationSmilepayInitializeResponse smilepayInitialize(string bizContent);
        ZolozAuthenticationCustomerFtokenQueryResponse ftokenQuery(ZolozAuthenticationCustomerFtokenQueryContentBuilder builder);
    }

    public static class F2FBiz
    {
        public static IAlipayTradeService CreateClientInstance(string serverUrl, string appId, string merchantPrivateKey, string version,
            string signType, string alipayPublicKey, string charset, string appAuthToken)
        {
            return new AlipayTradeImpl(serverUrl, appId, merchantPrivateKey, version, signType, alipayPublicKey, charset, appAuthToken);
        }
    }
}

namespace Com.Alipay.Model
{
    public enum ResultEnum
    {
        SUCCESS,
        FAILED,
        /// <summary>未得到应答（网络或配置异常）</summary>
        UNKNOWN
    }

    public class AlipayF2FPayResult
    {
        public ResultEnum Status { get; set; }
        public AlipayTradePayResponse response { get; set; }
    }

    public class AlipayF2FQueryResult
    {
        public ResultEnum Status { get; set; }
        public AlipayTradeQueryResponse response { get; set; }
    }

    public class AlipayF2FRefundResult
    {
        public ResultEnum Status { get; set; }
        public AlipayTradeRefundResponse response { get; set; }
    }

    public class GoodsInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public decimal quantity { get; set; }
        public decimal price { get; set; }
    }

    public class ExtendParams
    {
        public string sys_service_provider_id { get; set; }
    }
}

namespace Com.Alipay.Domain
{
    public class AlipayTradePayContentBuilder
    {
        public string out_trade_no { get; set; }
        public string scene { get; set; }
        public string auth_code { get; set; }
        public string seller_id { get; set; }
        public string total_amount { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
        public string operator_id { get; set; }
        public string store_id { get; set; }
        public string terminal_id { get; set; }
        public string timeout_express { get; set; }
        public string merchant_order_no { get; set; }
        public string terminal_params { get; set; }
        public List<string> query_options { get; set; }
        public ExtendParams extend_params { get; set; }
        public List<GoodsInfo> goods_detail { get; set; }
    }

    public class AlipayTradeRefundContentBuilder
    {
        public string out_trade_no { get; set; }
        public string trade_no { get; set; }
        public string out_request_no { get; set; }
        public string refund_amount { get; set; }
        public string refund_reason { get; set; }
    }

    public class ZolozAuthenticationCustomerFtokenQueryContentBuilder
    {
        public string ftoken { get; set; }
        public string biz_type { get; set; }
        public string zim_id { get; set; }
    }
}

namespace Com.Alipay.Business
{
    /// <summary>
    /// 当面付服务：每个调用一个开放平台请求；收到应答时 code 10000 为 SUCCESS、其余为 FAILED，
    /// 未收到应答（异常）时为 UNKNOWN 且 response 为空。
    /// </summary>
    public class AlipayTradeImpl : IAlipayTradeService
    {
        private readonly IAopClient client;
        private readonly string appAuthToken;

        public AlipayTradeImpl(string serverUrl, string appId, string merchantPrivateKey, string version,
            string signType, string alipayPublicKey, string charset, string appAuthToken)
        {
            client = new DefaultAopClient(serverUrl, appId, merchantPrivateKey, "json", version, signType, alipayPublicKey, charset, false);
            this.appAuthToken = appAuthToken;
        }

        private static string Json(object builder)
        {
            return JsonConvert.SerializeObject(builder, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        private T Call<T>(string method, string bizContent) where T : AopResponse
        {
            return client.Execute(new BizRequest<T>(method, bizContent), null, appAuthToken);
        }

        private static ResultEnum StatusOf(AopResponse rsp)
        {
            if (rsp == null) return ResultEnum.UNKNOWN;
            return rsp.Code == "10000" ? ResultEnum.SUCCESS : ResultEnum.FAILED;
        }

        public AlipayF2FPayResult tradePay(AlipayTradePayContentBuilder builder)
        {
            var result = new AlipayF2FPayResult();
            try { result.response = Call<AlipayTradePayResponse>("alipay.trade.pay", Json(builder)); }
            catch (Exception) { result.response = null; }
            // Any reply whose code is not 10000 becomes FAILED here, including 10003, which means
            // the payment is still waiting for the buyer. The vendor's tradePay does not stop
            // there: on 10003 it keeps querying the order until the order settles or its query
            // attempts run out.
            result.Status = StatusOf(result.response);
            return result;
        }

        /// <summary>按商户订单号查询，并要求返回资金明细、券明细与单品优惠。</summary>
        public AlipayF2FQueryResult tradeQuery(string outTradeNo)
        {
            var result = new AlipayF2FQueryResult();
            try
            {
                result.response = Call<AlipayTradeQueryResponse>("alipay.trade.query", Json(new
                {
                    out_trade_no = outTradeNo,
                    query_options = new[] { "fund_bill_list", "voucher_detail_list", "discount_goods_detail" }
                }));
            }
            catch (Exception) { result.response = null; }
            result.Status = StatusOf(result.response);
            return result;
        }

        public AlipayF2FRefundResult tradeRefund(AlipayTradeRefundContentBuilder builder)
        {
            var result = new AlipayF2FRefundResult();
            try { result.response = Call<AlipayTradeRefundResponse>("alipay.trade.refund", Json(builder)); }
            catch (Exception) { result.response = null; }
            result.Status = StatusOf(result.response);
            return result;
        }

        /// <summary>刷脸初始化；未得到应答时返回 null。</summary>
        public ZolozAuthenticationSmilepayInitializeResponse smilepayInitialize(string bizContent)
        {
            try { return Call<ZolozAuthenticationSmilepayInitializeResponse>("zoloz.authentication.smilepay.initialize", bizContent); }
            catch (Exception) { return null; }
        }

        /// <summary>刷脸 ftoken 查询；未得到应答时返回 null。</summary>
        public ZolozAuthenticationCustomerFtokenQueryResponse ftokenQuery(ZolozAuthenticationCustomerFtokenQueryContentBuilder builder)
        {
            try { return Call<ZolozAuthenticationCustomerFtokenQueryResponse>("zoloz.authentication.customer.ftoken.query", Json(builder)); }
            catch (Exception) { return null; }
        }

        private class BizRequest<T> : IAopRequest<T> where T : AopResponse
        {
            private readonly string method;
            private readonly string bizContent;

            public BizRequest(string method, string bizContent)
            {
                this.method = method;
                this.bizContent = bizContent;
            }

            public string GetApiName() { return method; }
            public IDictionary<string, string> GetParameters() { return new Dictionary<string, string> { { "biz_content", bizContent } }; }
        }
    }
}
