namespace PayBLL.GXHelpCoupon.Model
{
    /// <summary>
    /// 订单商品明细
    /// </summary>
    public class OrderItem
    {
        /// <summary>
        /// 商品名称（最长64）
        /// </summary>
        public string productName { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int quantity { get; set; }

        /// <summary>
        /// 单价（元，两位小数）
        /// </summary>
        public string unitPrice { get; set; }

        /// <summary>
        /// 小计（元，两位小数）
        /// </summary>
        public string totalPrice { get; set; }
    }
}
