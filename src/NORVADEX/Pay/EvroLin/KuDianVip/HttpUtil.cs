/*
 * Gives the current Unix time in whole seconds as a decimal string, used as request timestamps.
 */
using System;

namespace NORVADEX.Pay.EvroLin.KuDianVip
{
    public class HttpUtil
    {
        /// <summary>
        /// 10 位时间戳(秒)
        /// </summary>
        public string GetTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 rounds to the nearest second rather than truncating, so 12.6 seconds
            // gives "13".
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }
    }
}
