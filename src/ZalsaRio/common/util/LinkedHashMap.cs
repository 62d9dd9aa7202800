using System.Collections.Generic;

namespace ZalsaRio.common.util
{
    /// <summary>
    /// 按插入顺序枚举的字典（签名报文的字段顺序依赖于此）。本 SDK 只添加和覆盖、从不删除键，
    /// 在这种用法下 Dictionary 的枚举顺序就是插入顺序，覆盖已有键时位置不变。
    /// </summary>
    public class LinkedHashMap<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
