namespace PayBLL.JLPayV5.Model
{
    /// <summary>
    /// 聚财平台v5接口返回参数
    /// </summary>
    /// <typeparam name="TData">返回数据模型</typeparam>
    public class ApiResult<TData> where TData : class
    {
        /// <summary>
        /// The private constructor means instances come only from Ok or Fail, so Success always
        /// agrees with how the result was built.
        /// </summary>
        private ApiResult() { }

        /// <summary>
        /// 判断此次聚财平台v5接口调用是否成功
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// 错误码
        /// </summary>
        public string RetCode { get; private set; }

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
            // A success result leaves RetCode and Msg null; callers should test Success rather
            // than RetCode.
            return new ApiResult<TData>()
            {
                Success = true,
                Data = data
            };
        }

        /// <summary>
        /// 获取失败返回的AipResult
        /// </summary>
        /// <param name="retCode"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static ApiResult<TData> Fail(string retCode, string msg)
        {
            // Msg is never blank on failure: a null, empty or whitespace message becomes a text
            // carrying retCode, so a failure can still be shown.
            return new ApiResult<TData>
            {
                Success = false,
                RetCode = retCode,
                Msg = string.IsNullOrWhiteSpace(msg) ? $"接口返回错误码：{retCode}" : msg
            };
        }
    }
}
