namespace NORVADEX.Pay.EvroLin.JLPay.Model
{
    /// <summary>
    /// 渠道数据所在的 Redis 库号
    /// </summary>
    public static class RedisDB
    {
        /// <summary>
        /// 终端号(加机后返回的 term_no)缓存库, 与账户配置同库
        /// </summary>
        public const int Term_no = 13;
    }
}
