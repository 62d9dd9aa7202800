namespace NORVADEX.Pay.EvroLin.AliPay.AlipayComV2.Model
{
    /// <summary>
    /// 菜品优惠信息
    /// </summary>
    public class DiscountGood
    {
        /// <summary>
        /// 菜品ID
        /// </summary>
        public string goods_id { get; set; }

        /// <summary>
        /// 菜品名字
        /// </summary>
        public string goods_name { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal discount_amount { get; set; }

        /// <summary>
        /// 支付宝的券ID
        /// </summary>
        public string voucher_id { get; set; }
    }
}
