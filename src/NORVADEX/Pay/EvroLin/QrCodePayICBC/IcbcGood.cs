namespace NORVADEX.Pay.EvroLin.QrCodePayICBC
{
    /// <summary>
    /// One goods line of a bank QR-code order. quantity and price are whole integers, so the caller
    /// must express amounts in whole units. addninfo comes back unchanged in callbacks and queries.
    /// </summary>
    public class IcbcGood
    {
        /// <summary>
        /// 商品唯一标识ID
        /// </summary>
        public string goods_id { get; set; }
        /// <summary>
        /// 商品或支付单简要描述
        /// </summary>
        public string goods_name { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public int quantity { get; set; }
        /// <summary>
        /// 商品单价
        /// </summary>
        public int price { get; set; }
        /// <summary>
        /// 微信对应的商品唯一标识
        /// </summary>
        public string wxpay_goods_id { get; set; }
        /// <summary>
        /// 支付宝对应的商品唯一标识
        /// </summary>
        public string alipay_goods_id { get; set; }
        /// <summary>
        /// 商品种类
        /// </summary>
        public string goods_category { get; set; }
        /// <summary>
        /// 支付渠道自身的商品种类
        /// </summary>
        public string category { get; set; }
        /// <summary>
        /// 商品描述信息
        /// </summary>
        public string body { get; set; }
        /// <summary>
        /// 商品展示地址
        /// </summary>
        public string show_url { get; set; }

        /// <summary>
        /// 二维码附加信息,该字段会在回调和查询时原样返回
        /// </summary>
        public string addninfo { get; set; }
    }
}
