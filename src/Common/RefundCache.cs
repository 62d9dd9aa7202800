/*
 * Records refund requests in Redis database 13, keyed by refund id, so that a repeated request for
 * the same refund can be spotted. GetRefundRedis reads the stored entry and, when none applies,
 * writes a new pending entry that expires after one day.
 */
using System;
using Utility.StackExchangeRedis;

namespace Common
{
    /// <summary>
    /// 退款缓存(Redis 13 库，键为退款单号)
    /// </summary>
    public class RefundCache
    {
        public string order_id { get; set; }
        public string refud_id { get; set; }
        public string pay_nd { get; set; }
        public string pay_info { get; set; }
        public string payment { get; set; }
        /// <summary>
        /// 1 退款成功，0 已发起
        /// </summary>
        public int stt { get; set; }

        /// <summary>
        /// 退款单号是否已对该订单发起过：已发起返回 true(调用方改为查询，防止重复退款)；
        /// 未发起时记录本次发起(1 天)并返回 false
        /// </summary>
        public static bool GetRefundRedis(string refund_id, string order_id, string pay_nd)
        {
            if (string.IsNullOrEmpty(refund_id))
            {
                return false;
            }
            var redis = new CsRedisHelper(13);
            var cache = redis.StringGet<RefundCache>(refund_id);
            // An entry counts as a repeat if it has no order id or the same one; an entry stored
            // for a different order is overwritten below.
            if (cache != null && (string.IsNullOrEmpty(cache.order_id) || cache.order_id == order_id))
            {
                return true;
            }
            // The new entry has stt 0 and no pay_info or payment. After one day it expires, and
            // the same refund id is then treated as new.
            redis.StringSet(refund_id, new RefundCache
            {
                order_id = order_id,
                refud_id = refund_id,
                pay_nd = pay_nd,
                stt = 0
            }, TimeSpan.FromDays(1));
            return false;
        }
    }
}
