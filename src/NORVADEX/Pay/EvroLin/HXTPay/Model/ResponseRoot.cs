using System;

namespace NORVADEX.Pay.EvroLin.HXTPay.Model
{
    public class ResponseRoot
    {
        /// <summary>
        /// Status code of the whole reply; data may be null when the call did not carry a result.
        /// </summary>
        public Int32 code { get; set; }
        public string msg { get; set; }
        public string request { get; set; }
        public string requestId { get; set; }
        /// <summary>
        /// Amounts inside are integers in fen, e.g. 1050 means 10.50.
        /// </summary>
        public Data data { get; set; }
    }

    /// <summary>
    /// 服务端响应body体的data项
    /// </summary>
    public class Data
    {
        /// <summary>
        /// 交易总金额(单位:分)
        /// </summary>
        public int amount { get; set; }
        /// <summary>
        /// 微信支付金额(单位:分)
        /// </summary>
        public int payment { get; set; }
        /// <summary>
        /// 优惠券使用金额(单位:分)
        /// </summary>
        public int coupon { get; set; }
        /// <summary>
        /// 来源标识="0"表示交易成功
        /// </summary>
        public int source { get; set; }
        /// <summary>
        /// 通联唯一标识
        /// </summary>
        public string serial { get; set; }
        /// <summary>
        /// 微信订单号
        /// </summary>
        public string platformSerial { get; set; }
        /// <summary>
        /// 交易状态
        /// </summary>
        public string tradeStatus { get; set; }
        /// <summary>
        /// 第三方储值卡卡号，微信储值卡，其他会员卡请参见对应的接入说明文档
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 卡余额
        /// </summary>
        public string balance { get; set; }
    }
}
