/*
 * Holds HsPay data shapes as classes nested in Entity: institution and merchant numbers with a
 * key, a product row whose price is a string in cents, and a product detail with a double price
 * and quantity.
 */
namespace NORVADEX.Pay.EvroLin.HsPay
{
        /// <summary>
        /// Entity has only an empty constructor and no data of its own, so it serves as the
        /// container that qualifies the nested types, such as Entity.goodsInfo.
        /// </summary>
        public class Entity
        {
            public Entity()
            {
            }
            /// <summary>
            /// Groups the institution number, the merchant number and Key as three strings.
            /// </summary>
            public class Relations
            {
                //机构号
                public string organ { get; set; }

                //商户号
                public string mchntid { get; set; }

                public string Key { get; set; }
            }

            //封装商品列表

            public class goodsList
            {
                //商品条码
                public string goodsNum { get; set; }

                //商品名称

                public string goodsName { get; set; }

                //商品价格 单位：分                        
                public string price { get; set; }

                //商品编号

                public string goodsId { get; set; }

            }

            /// <summary>
            /// 商品详情
            /// </summary>
            public class goodsInfo
            {
                /// <summary>
                /// 商品编号
                /// </summary>
                public string goods_id { get; set; }

                /// <summary>
                /// 商品名称
                /// </summary>			
                public string goods_name { get; set; }

                /// <summary>
                /// 商品单价
                /// </summary>
                public double price { get; set; }

                /// <summary>
                /// 商品数量
                /// </summary>
                public double quantity { get; set; }
            }
        }

    
}
