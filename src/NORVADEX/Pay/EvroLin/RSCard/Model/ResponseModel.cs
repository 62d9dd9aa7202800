using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.RSCard.Model
{
    /// <summary>
    /// 门店与商户对应关系（配置CodeRelation，JSON数组）
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 平台应用id
        /// </summary>
        public string appid { get; set; }
        /// <summary>
        /// 商户id
        /// </summary>
        public string merchantId { get; set; }
    }

    /// <summary>
    /// 接口返回外层结构：code为200时data有效
    /// </summary>
    public class DataResponse<T>
    {
        public string code { get; set; }
        public string msg { get; set; }
        public T data { get; set; }
    }

    /// <summary>
    /// 余额查询返回
    /// </summary>
    public class balanceResponse
    {
        public List<balanceInfo> balanceInfo { get; set; }
    }

    /// <summary>
    /// 卡余额信息
    /// </summary>
    public class balanceInfo
    {
        public string balance { get; set; }
    }

    /// <summary>
    /// 支付返回
    /// </summary>
    public class payResponse
    {
        public string tradeNo { get; set; }
        public string tradeStatus { get; set; }
        public string tradeStatusName { get; set; }
        public string balance { get; set; }
    }

    /// <summary>
    /// 支付查询返回
    /// </summary>
    public class queryResponse
    {
        public string tradeNo { get; set; }
        public string tradeStatus { get; set; }
        public string tradeStatusName { get; set; }
        public string totalAmount { get; set; }
    }

    /// <summary>
    /// 退款返回
    /// </summary>
    public class refundResponse
    {
        public string tradeNo { get; set; }
        public string refundStatus { get; set; }
        public string refundStatusName { get; set; }
    }

    /// <summary>
    /// 退款查询返回
    /// </summary>
    public class refundqueryResponse
    {
        public string outTradeNo { get; set; }
        public string tradeNo { get; set; }
        public string refundStatus { get; set; }
        public string refundStatusName { get; set; }
        public string refundAmount { get; set; }
    }
}
