/*
 * Returns the whole seconds since the Unix epoch in UTC as a decimal string; the long cast drops
 * any fraction of a second.
 */
using System;

namespace NORVADEX.Pay.EvroLin.Ysepay.Utils
{
    public class HttpUtil
    {
        /// <summary>
        /// 当前Unix时间戳（秒）
        /// </summary>
        public string GetTimeStamp()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
        }
    }
}
