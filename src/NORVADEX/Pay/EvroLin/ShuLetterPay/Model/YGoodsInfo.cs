namespace NORVADEX.Pay.EvroLin.ShuLetterPay.Model
{
    /// <summary>
    /// 有优惠券的时候有此实体类
    /// </summary>
    public class YGoodsInfo
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string goods_id { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goods_name { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal quantity { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public decimal price { get; set; }
    }
}
