namespace PayBLL.JiangSuTalent.Model
{
    /// <summary>
    /// 甬行通公共响应
    /// </summary>
    public class BaseResponse<T>
    {
        /// <summary>响应码，true=成功、false=失败</summary>
        public bool success { get; set; }

        /// <summary>返回信息</summary>
        public string errorMessage { get; set; }

        /// <summary>返回数据，只有success=true时才有意义</summary>
        public T data { get; set; }
    }
}
