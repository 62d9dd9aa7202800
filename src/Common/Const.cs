namespace Common
{
    /// <summary>
    /// 常量
    /// </summary>
    public static class Const
    {
        /// <summary>
        /// 账户配置等本地加密用的 DES 密钥
        /// </summary>
        public const string DESKEY = "NvdxPay8";
        /// <summary>
        /// 订单库连接串(可由 mysqlconn 设置覆盖)
        /// </summary>
        public static string MySqlConstr = "Server=127.0.0.1;Port=3306;Database=payweb;Uid=payweb;Pwd=payweb;";
    }
}
