namespace PayBLL.TaoTaoGu.Model
{
    /// <summary>
    /// 接口返回参数
    /// </summary>
    /// <typeparam name="TData">返回数据模型</typeparam>
    public class ApiResult<TData>
    {
        /// <summary>
        /// Only Ok and Fail can build instances, which keeps Success tied to the factory used;
        /// ErrCode stays 0 on success.
        /// </summary>
        private ApiResult() { }

        /// <summary>
        /// 判断此次接口调用是否成功
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrCode { get; private set; }

        /// <summary>
        /// 描述信息
        /// </summary>
        public string Msg { get; private set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public TData Data { get; private set; }

        /// <summary>
        /// 获取成功返回的ApiResult
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ApiResult<TData> Ok(TData data)
        {
            // Data may be null here; Success alone marks the call as successful, and Msg stays
            // null.
            return new ApiResult<TData>()
            {
                Success = true,
                Data = data
            };
        }

        /// <summary>
        /// 获取失败返回的ApiResult
        /// </summary>
        /// <param name="errCode"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static ApiResult<TData> Fail(int errCode, string msg)
        {
            // A blank msg is replaced by a text containing errCode, so failed results always carry
            // a message, e.g. code 500 gives one ending in 500.
            return new ApiResult<TData>
            {
                Success = false,
                ErrCode = errCode,
                Msg = string.IsNullOrWhiteSpace(msg) ? $"接口返回错误码：{errCode}" : msg
            };
        }
    }
}
