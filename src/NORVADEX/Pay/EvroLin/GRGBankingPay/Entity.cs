namespace NORVADEX.Pay.EvroLin.GRGBankingPay
{
    /// <summary>
    /// 配置实体
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// 收银机与运通终端对应关系（配置 Relations 节点的 JSON 数组）
        /// </summary>
        public class Relations
        {
            /// <summary>
            /// 收银机号
            /// </summary>
            public string device { get; set; }
            /// <summary>
            /// 终端号
            /// </summary>
            public string acTermCode { get; set; }
            /// <summary>
            /// 签到附加数据（终端主密钥）
            /// </summary>
            public string acAddition { get; set; }
        }
    }
}
