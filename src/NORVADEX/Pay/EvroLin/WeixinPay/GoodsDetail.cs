using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.WeixinPay
{
    public class GoodsDetail
    {
        /// <summary>
        /// Line items of one order; each GoodsInfo price is a whole number of fen.
        /// </summary>
        public List<GoodsInfo> goods_detail { get; set; }
    }
    /// <summary>
    /// 商品信息
    /// </summary>
    public class GoodsInfo
    {
        /// <summary>
        /// 商品的编号
        /// </summary>
        public string goods_id { get; set; }	//必填

        /// <summary>
        /// 商品名称
        /// </summary>
        public string goods_name { get; set; }	//必填


        /// <summary>
        ///  商品数量
        /// </summary>
        public int quantity { get; set; }        //必填

        /// <summary>
        /// 商品单价，单位为分
        /// </summary>
        public int price { get; set; }	        //必填

    }
    /// <summary>
    /// 商品信息
    /// </summary>
    public class YGoodsInfo
    {
        /// <summary>
        /// 商品的编号
        /// </summary>
        public string goods_id { get; set; }	//必填

        /// <summary>
        /// 商品名称
        /// </summary>
        public string goods_name { get; set; }	//必填


        /// <summary>
        ///  商品数量
        /// </summary>
        public decimal quantity { get; set; }        //必填

        /// <summary>
        /// 商品单价，单位为元
        /// </summary>
        public decimal price { get; set; }	        //必填

    }
}
