/*
 * Keeps request parameters as a list of name/value pairs. Add replaces any earlier pair with the
 * same name, Sort reorders the pairs by name, and GetParmarStr joins the pairs that have a value.
 * Without a prior Sort, the string keeps the order in which names were last added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NORVADEX.Pay.EvroLin.Ysepay.Utils
{
    /// <summary>
    /// 银盛请求参数集合：按加入顺序保存，Sort 后按参数名排序，GetParmarStr 拼接非空参数 key=value&amp;…
    /// </summary>
    public class PayDictionary : IEnumerable<KeyValuePair<string, string>>
    {
        private List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// 加入参数，同名参数覆盖
        /// </summary>
        public void Add(string key, string value)
        {
            // Removing first keeps names unique, so re-adding an existing name moves it to the end
            // of the list.
            items.RemoveAll(p => p.Key == key);
            items.Add(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>
        /// 按参数名排序
        /// </summary>
        public void Sort(PaySortEnum sort)
        {
            // Ordinal comparison orders by character code, so "B" sorts before "a".
            items = sort == PaySortEnum.Asc
                ? items.OrderBy(p => p.Key, StringComparer.Ordinal).ToList()
                : items.OrderByDescending(p => p.Key, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// 拼接参数串
        /// </summary>
        public string GetParmarStr()
        {
            // Null and empty values are dropped, so a=1, b="", c=3 gives "a=1&c=3".
            return string.Join("&", items.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value));
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
