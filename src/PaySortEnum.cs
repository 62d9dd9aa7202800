/// <summary>
/// 排序方式
/// </summary>
public enum PaySortEnum
{

    /// <summary>
    /// asc:升序
    /// </summary>
    [System.ComponentModel.Description("asc")]
    Asc = 0,

    /// <summary>
    /// desc:降序
    /// </summary>
    [System.ComponentModel.Description("desc")]
    Desc = 1
}
