namespace NORVADEX.Pay.EvroLin.RALVAREN.Model
{
    /// <summary>
    /// 代码对照表
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 终端代码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 通讯设备号
        /// </summary>
        public string countno { get; set; }
    }
}
