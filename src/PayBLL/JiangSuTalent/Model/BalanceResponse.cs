namespace PayBLL.JiangSuTalent.Model
{
    /// <summary>
    /// 甬行通余额查询请求参数
    /// </summary>
    public class UserBalanceRequest
    {
        /// <summary>甬行通用户账号</summary>
        public string userId { get; set; }
    }

    /// <summary>
    /// 甬行通余额查询结果
    /// </summary>
    public class UserBalanceData
    {
        /// <summary>可用余额，单位：分</summary>
        public int userBalance { get; set; }
    }
}
