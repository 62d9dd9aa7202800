/*
 * Goods list for payment requests: GoodsDetail wraps items, each with an id, a name, and a decimal
 * quantity and price.
 */
using System.Collections.Generic;

namespace PayBLL.CQPay.Model
{
    public class GoodsDetail
    {
        public List<goods_detail_model> goods_detail { get; set; }
    }

    public class goods_detail_model 
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public decimal quantity { get; set; }
        public decimal price { get; set; }
    } 
    

}
