namespace NORVADEX.Pay.EvroLin.ChinaTM.Entity
{
    /// <summary>
    /// 银联天满配置
    /// </summary>
    public class Config
    {
        /// <summary>
        /// 接口地址
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// 接口版本，缺省 v2
        /// </summary>
        public string version { get; set; }
        public string AppId { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string mchntNoIn { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string termNoIn { get; set; }
        /// <summary>
        /// 0银联+类型 1类型 2银联天满支付
        /// </summary>
        public string isacronym { get; set; }
    }

    /// <summary>
    /// 门店与商户终端对应关系
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        public string mchntNoIn { get; set; }
        public string termNoIn { get; set; }
    }
}
