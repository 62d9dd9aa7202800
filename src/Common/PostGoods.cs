/*
 * Defines a cashier line item read from goods_info JSON and a filter that keeps only the items
 * whose goods_id is in a list of activity codes. Isup parses both inputs, matches trimmed ids
 * against the set that ParseCodes builds, and appends matches to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Common
{
    /// <summary>
    /// 收银机商品信息(goods_info 的元素)
    /// </summary>
    public class PostGoods
    {
        /// <summary>
        /// 商品编码(条码)
        /// </summary>
        public string goods_id { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goods_name { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal quantity { get; set; }
        /// <summary>
        /// 单价(元)
        /// </summary>
        public decimal price { get; set; }
    }

    /// <summary>
    /// 活动商品
    /// </summary>
    public class GoodSHelper
    {
        /// <summary>
        /// 取出 goods_info 中属于活动商品(actgoods：条码列表，逗号/分号/竖线分隔或 JSON 数组)的商品放入 goods；有活动商品时返回 true
        /// </summary>
        public bool Isup(string goods_info, string actgoods, ref List<PostGoods> goods)
        {
            // goods is created if null and otherwise appended to, so items already in it count
            // toward the true result even when nothing new matches.
            if (goods == null)
            {
                goods = new List<PostGoods>();
            }
            if (string.IsNullOrWhiteSpace(goods_info) || string.IsNullOrWhiteSpace(actgoods))
            {
                return false;
            }
            List<PostGoods> all;
            try
            {
                // Invalid JSON returns false instead of throwing; a JSON null gives an empty list.
                all = JsonConvert.DeserializeObject<List<PostGoods>>(goods_info) ?? new List<PostGoods>();
            }
            catch (JsonException)
            {
                return false;
            }
            var codes = ParseCodes(actgoods);
            // Ids are trimmed before the lookup and matched case-sensitively; null items and empty
            // ids are skipped.
            foreach (var g in all.Where(g => g != null && !string.IsNullOrEmpty(g.goods_id) && codes.Contains(g.goods_id.Trim())))
            {
                goods.Add(g);
            }
            return goods.Count > 0;
        }

        private static HashSet<string> ParseCodes(string actgoods)
        {
            var text = actgoods.Trim();
            if (text.StartsWith("["))
            {
                try
                {
                    // Array elements may be numbers or strings; each is stringified and trimmed,
                    // e.g. [123," 456"] gives 123 and 456. If parsing fails, the text falls
                    // through to delimiter splitting.
                    return new HashSet<string>(JsonConvert.DeserializeObject<List<object>>(text).Where(x => x != null).Select(x => x.ToString().Trim()));
                }
                catch (JsonException)
                {
                }
            }
            // Splits on comma, semicolon, pipe, full-width comma and line breaks and drops empty
            // pieces, e.g. "a, b;;c" gives a, b and c.
            return new HashSet<string>(text.Split(new[] { ',', ';', '|', '，', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()));
        }
    }
}
