namespace NORVADEX.Pay.EvroLin.ShuLetterPay.Model
{
    /// <summary>
    /// 有优惠券的时候有此实体类
    /// </summary>
    public class goodsDetail
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string goodsNo { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public string goodsNum { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public string goodsPrice { get; set; }
        /// <summary>
        /// 商品描述
        /// </summary>
        public string goodsBody { get; set; }
    }
}
