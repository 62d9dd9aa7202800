namespace NORVADEX.Pay.EvroLin.Platform.Model
{
    /// <summary>
    /// 门店 Code 与商户号 PID 的映射
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        public string PID { get; set; }
    }
}
