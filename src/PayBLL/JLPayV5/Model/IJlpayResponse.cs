namespace PayBLL.JLPayV5.Model
{
    /// <summary>
    /// 网关应答的公共部分：ret_code 返回码（见 RetCodes），ret_msg 返回信息
    /// </summary>
    public interface IJlpayResponse
    {
        string ret_code { get; set; }

        string ret_msg { get; set; }
    }
}
