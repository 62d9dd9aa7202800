namespace NORVADEX.Pay.EvroLin.JHPay.Model
{
    /// <summary>
    /// 字段必要性: M 必填, O 可选, C 条件必填; 后缀 E 表示该字段需加密
    /// </summary>
    public enum NecessaryEnum
    {
        M,
        O,
        C,
        ME,
        OE,
        CE
    }
}
