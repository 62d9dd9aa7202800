namespace NORVADEX.Pay.EvroLin.YNNX.Model
{
    public class CodeRelation
    {
        /// <summary>
        /// 终端码
        /// </summary>
        public string Code
        {
            get; set;
        }
        /// <summary>
        /// 机构8位 
        /// </summary>
        public string temId
        {
            get; set;
        }
    }
    /// <summary>
    /// 商品信息（渠道商WAP支付）
    /// </summary>
    public class YGoodsInfo
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string goods_id
        {
            get; set;
        }
        /// <summary>
        /// goods_name
        /// </summary>
        public string goods_name
        {
            get; set;
        }
        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal quantity
        {
            get; set;
        }
        /// <summary>
        /// 商品价格
        /// </summary>
        public decimal price
        {
            get; set;
        }
    }
    /// <summary>
    /// 商品
    /// </summary>
    public class goodsDetail
    {
        /// <summary>
        /// 商品编码。可为空。与小票号码的组合为唯一
        /// </summary>
        public string goodsNo
        {
            get; set;
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName
        {
            get; set;
        }
        /// <summary>
        /// 商品数量。正整数 大于 0
        /// </summary>
        public string goodsNum
        {
            get; set;
        }
        /// <summary>
        /// 商品价格。单位为元，精确到小数点后第二位
        /// </summary>
        public string goodsPrice
        {
            get; set;
        }
        /// <summary>
        /// 商品描述
        /// </summary>
        public string goodsBody
        {
            get; set;
        }
    }
}
