namespace NORVADEX.Pay.EvroLin.ZYBank
{
    /// <summary>
    /// 商品列表
    /// </summary>
    public class TradeGoods
    {
        /// <summary>
        /// 商品id 可以不传
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 商品名称 必传
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 商品单价（单位：分） 必传
        /// </summary>
        public int Price { get; set; }

        /// <summary>
        /// 商品数量 必传
        /// </summary>
        public double Quantity { get; set; }

    }
}
