namespace PayBLL.JLPayV5.Model
{
    /// <summary>
    /// 聚财平台v5接口返回错误码
    /// </summary>
    public static class RetCodes
    {
        /// <summary>
        /// 请求成功
        /// </summary>
        public const string Success = "00";

        /// <summary>
        /// 请求成功长码
        /// </summary>
        public const string SuccessLong = "00000";

        /// <summary>
        /// 判断是否表示业务成功
        /// </summary>
        /// <param name="retCode">接口返回的RetCode</param>
        /// <returns>true当成功</returns>
        public static bool IsSuccess(string retCode)
        {
            // Null, empty or whitespace codes count as failure, so a missing code is never treated
            // as success.
            if (string.IsNullOrWhiteSpace(retCode))
            {
                return false;
            }

            // Trimming lets padded codes match; for example " 00 " and "00000" are both success,
            // while "0" and "000" are not.
            var code = retCode.Trim();
            return code == Success || code == SuccessLong;
        }
    }
}
