/*
 * Plain data holder pairing an integer price with a list of goods entries, both exposed as
 * settable properties.
 */
using System.Collections.Generic;
using NORVADEX.Pay.EvroLin.Comm.goods;
namespace NORVADEX.Pay.EvroLin.JLPay
{
    public class GoodsDetailJL
    {

        /// <summary>
        /// 原价
        /// </summary>
        public int cost_price { get; set; }

        /// <summary>
        /// 商品详情
        /// </summary>
        public List<GoodsInfo> goods_detail { get; set; }

    }
}
