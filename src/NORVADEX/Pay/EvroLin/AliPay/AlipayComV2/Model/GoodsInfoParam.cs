namespace NORVADEX.Pay.EvroLin.AliPay.AlipayComV2.Model
{
    /// <summary>
    /// A goods line for Alipay V2. quantity and price are strings, so the caller must format the
    /// numbers before setting them.
    /// </summary>
    public class GoodsInfoParam
    {
        /// <summary>
        /// 本参数必须，设置商品的编号
        /// </summary>
        public string goodsId { get; set; }

        /// <summary>
        ///  本参数必须，设置商品的名称
        /// </summary>
        public string goodsName { get; set; }

        /// <summary>
        ///  本参数必须，设置商品的购买数量
        /// </summary>
        public string quantity { get; set; }

        /// <summary>
        ///  本参数必须，设置商品的单价
        ///  ps:一般情况下price为“现价”。
        ///  1、如果dishDetailDisplayFlag=T，则price应为折扣价；
        ///  2、如果dishDetailDisplayFlag=F，则price应为原价。
        /// </summary>
        public string price { get; set; }

        /// <summary>
        /// 本参数非必须，商品的类目，支付宝系统定义的统一标准，将会将该值作为订单中商品类目属性的值
        /// </summary>
        public string goodsCategory { get; set; }
    }
}
