/*
 * Plain data types for a payment integration: terminal configuration plus goods and promotion
 * records, with quantities and amounts held as int.
 */
using System;
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.MeldeNo.code
{
    /// <summary>
    /// Holds the organisation, merchant and terminal identifiers together with the key text in
    /// pKey.
    /// </summary>
    public class ParamConfig
    {
        public String orgid { get; set; }
        public String merch_id { get; set; }
        public String term_id { get; set; }
        /// <summary>
        /// 公钥
        /// </summary>
        public String pKey { get; set; }
    }
    public class MeldeNoGood
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public int quantity { get; set; }

        public int price { get; set; }
    }
    /// <summary>
    /// A goods line inside a promotion, carrying a per-item discount_amount that MeldeNoGood lacks.
    /// </summary>
    public class Goods_detailItem
    {
        public string goods_id { get; set; }
        public int quantity { get; set; }

        public int price { get; set; }

        public int discount_amount { get; set; }

        public string goods_remark { get; set; }
    }

    /// <summary>
    /// Holds a promotion's amount alongside separate contribution fields and the goods lines it
    /// refers to.
    /// </summary>
    public class Promotion_detail
    {
        public string promotion_id { get; set; }
        public string name { get; set; }
        public string scope { get; set; }
        public string type { get; set; }
        public int amount { get; set; }

        public string activity_id { get; set; }

        public int wxpay_contribute { get; set; }

        public int merchant_contribute { get; set; }

        public int other_contribute { get; set; }

        public List<Goods_detailItem> goods_detail { get; set; }
    }
}
