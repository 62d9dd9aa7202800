namespace PayBLL
{
    /// <summary>
    /// 前置机切换规则
    /// </summary>
    public class ActSwitchRule
    {
        /// <summary>
        /// 规则类型
        /// </summary>
        public string RuleType { get; set; }
        
        /// <summary>
        /// 规则名称
        /// </summary>
        public string RuleName { get; set; }
        
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnable { get; set; }
        
        /// <summary>
        /// 是否已删除
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}
