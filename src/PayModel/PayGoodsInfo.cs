using System;

namespace PayModel
{
    /// <summary>
    /// 收银机商品信息(goods_info 的元素)：数量、单价(元)，并给出整数数量与单价(分)
    /// </summary>
    public class PayGoodsInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal quantity { get; set; }
        /// <summary>
        /// 单价(元)
        /// </summary>
        public decimal price { get; set; }
        /// <summary>
        /// 整数数量
        /// </summary>
        public int quantity_int => Convert.ToInt32(Math.Round(quantity, MidpointRounding.AwayFromZero));
        /// <summary>
        /// 单价(分)
        /// </summary>
        public int price_int => Convert.ToInt32(Math.Round(price * 100, MidpointRounding.AwayFromZero));
    }
}
