namespace NORVADEX.Pay.EvroLin.ZYBank
{
    /// <summary>
    /// 付款
    /// </summary>
    public class TradePayment
    {
        /// <summary>
        /// 客户订单编号
        /// </summary>
        /// <example>yuuh12874qasp</example>
        public string ClientTradeId { get; set; }

        /// <summary>
        /// 客户端名称
        /// </summary>
        public string ClientName { get; set; }

        /// <summary>
        /// 客户端ip
        /// </summary>

        public string ClientIP { get; set; }

        /// <summary>
        /// 支付码，付款方提供并可以做相关验证
        /// </summary>
        public string Authcode { get; set; }
        
        /// <summary>
        /// 订单金额
        /// </summary>
        /// <example>999</example>
        public int Amount { get; set; }

        /// <summary>
        /// 订单主题
        /// </summary>
        /// <example>商城</example>
        public string Subject { get; set; }

        /// <summary>
        /// “不能使用优惠券”值可以为：bank_bland
        /// </summary>
        public string GoodsTag { get; set; }

        /// <summary>
        /// “商品数组”
        /// </summary>
        public TradeGoods[] GoodsList { get; set; }
    }
}
