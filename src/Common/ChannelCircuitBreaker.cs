/*
 * Keeps circuit-breaker state in the process for each company, area and channel, so that routing
 * can skip channels that were tripped or ran slowly. Callers report outcomes through RecordSlow,
 * RecordSuccess and TripChannel, and filter candidates through GetAvailableChannels. The states
 * live in one shared concurrent dictionary, and every field access is locked on the State object.
 * This code never removes an entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Common.Enums;

namespace Common
{
    /// <summary>
    /// 渠道熔断：按 企业+区域+渠道 记录状态。
    /// 命中切换规则(TripChannel)或连续慢请求(RecordSlow)时熔断，熔断期内渠道不可用；
    /// 熔断期满后半开放行，下一次成功(RecordSuccess)恢复。
    /// </summary>
    public static class ChannelCircuitBreaker
    {
        /// <summary>
        /// 熔断时长
        /// </summary>
        public static readonly TimeSpan OpenDuration = TimeSpan.FromMinutes(5);
        /// <summary>
        /// 慢请求阈值(毫秒)
        /// </summary>
        public const long SlowThresholdMs = 10000;
        /// <summary>
        /// 统计窗口内连续慢请求次数达到该值即熔断
        /// </summary>
        public const int SlowTripCount = 3;
        /// <summary>
        /// 慢请求统计窗口
        /// </summary>
        public static readonly TimeSpan SlowWindow = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Mutable per-key state. Every method here reads or writes its fields only while holding a
        /// lock on the instance.
        /// </summary>
        private class State
        {
            /// <summary>
            /// Null means closed. A time in the past means half-open: the channel counts as
            /// available, and the next RecordSuccess clears the state.
            /// </summary>
            public DateTime? OpenUntil;
            public int SlowCount;
            public DateTime FirstSlow;
            public string Reason;
        }

        private static readonly ConcurrentDictionary<string, State> _states = new ConcurrentDictionary<string, State>();

        private static string Key(string cpnId, string area, Enum_ChannelType channel)
        {
            // The channel is written as its integer value, so company C1, area 01 and channel
            // value 3 give the key C1|01|3.
            return cpnId + "|" + area + "|" + (int)channel;
        }

        /// <summary>
        /// 渠道当前是否可用(未熔断或熔断已到期)
        /// </summary>
        public static bool IsChannelAvailable(string cpnId, string area, Enum_ChannelType channel)
        {
            State state;
            if (!_states.TryGetValue(Key(cpnId, area, channel), out state))
            {
                return true;
            }
            lock (state)
            {
                return !state.OpenUntil.HasValue || state.OpenUntil.Value <= DateTime.Now;
            }
        }

        /// <summary>
        /// 从候选渠道中取可用渠道(去重，保持顺序)
        /// </summary>
        public static List<Enum_ChannelType> GetAvailableChannels(string cpnId, string area, IEnumerable<Enum_ChannelType> channels)
        {
            if (channels == null)
            {
                return new List<Enum_ChannelType>();
            }
            // Distinct keeps the first occurrence of each channel, so the caller's priority order
            // survives the filter. Null input gives an empty list.
            return channels.Distinct().Where(c => IsChannelAvailable(cpnId, area, c)).ToList();
        }

        /// <summary>
        /// 成功：关闭熔断，清空慢请求计数
        /// </summary>
        public static void RecordSuccess(string cpnId, string area, Enum_ChannelType channel)
        {
            State state;
            if (_states.TryGetValue(Key(cpnId, area, channel), out state))
            {
                lock (state)
                {
                    // A success reported during the open period is ignored. The breaker only
                    // closes after the period has run out and a further success arrives.
                    if (state.OpenUntil.HasValue && state.OpenUntil.Value > DateTime.Now)
                    {
                        return;
                    }
                    state.OpenUntil = null;
                    state.SlowCount = 0;
                    state.Reason = null;
                }
            }
        }

        /// <summary>
        /// 熔断渠道(命中切换规则等)
        /// </summary>
        public static void TripChannel(string cpnId, string area, Enum_ChannelType channel, string localPort, string reason)
        {
            var state = _states.GetOrAdd(Key(cpnId, area, channel), k => new State());
            lock (state)
            {
                // A trip always overwrites the period, so tripping again pushes the block out to
                // five minutes from now.
                state.OpenUntil = DateTime.Now.Add(OpenDuration);
                state.SlowCount = 0;
                state.Reason = reason;
            }
            LoggerHelper.Log("CircuitBreaker", "[CircuitBreaker] TRIP | CpnId=" + cpnId + " | Area=" + area + " | Port=" + localPort + " | Channel=" + channel.GetDescription() + " | Reason=" + reason + " | Until=" + DateTime.Now.Add(OpenDuration).ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// 记录耗时：超过阈值计为慢请求，窗口内连续达到次数即熔断；正常耗时清零
        /// </summary>
        public static void RecordSlow(string cpnId, string area, Enum_ChannelType channel, long elapsedMs, string localPort)
        {
            var state = _states.GetOrAdd(Key(cpnId, area, channel), k => new State());
            bool trip = false;
            lock (state)
            {
                // Any request faster than 10000 ms resets the run, which is why the count tracks
                // consecutive slow requests.
                if (elapsedMs < SlowThresholdMs)
                {
                    state.SlowCount = 0;
                    return;
                }
                var now = DateTime.Now;
                // A new run starts when none is in progress or when its first slow request is more
                // than two minutes old. For example, slow requests at 0:00, 1:00 and 1:50 trip on
                // the third. Slow requests at 0:00, 1:00 and then 2:30 restart the count at 1.
                if (state.SlowCount == 0 || now - state.FirstSlow > SlowWindow)
                {
                    state.SlowCount = 0;
                    state.FirstSlow = now;
                }
                state.SlowCount++;
                trip = state.SlowCount >= SlowTripCount;
            }
            LoggerHelper.Log("CircuitBreaker", "[CircuitBreaker] SLOW | CpnId=" + cpnId + " | Area=" + area + " | Port=" + localPort + " | Channel=" + channel.GetDescription() + " | Elapsed=" + elapsedMs + "ms");
            // The trip happens after the lock is released. TripChannel locks the same state again
            // and sets SlowCount to zero, so the next run starts fresh.
            if (trip)
            {
                TripChannel(cpnId, area, channel, localPort, "连续慢请求" + SlowTripCount + "次");
            }
        }
    }
}
