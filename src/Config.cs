public class Config
{
    /// <summary>
    /// 私钥文件路径
    /// </summary>
    public string privatekey { get; set; }
    /// <summary>
    /// 平台公钥
    /// </summary>
    public string publickey { get; set; }
    /// <summary>
    /// 商户号
    /// </summary>
    public string merno { get; set; }
    /// <summary>
    /// 接口地址
    /// </summary>
    public string url { get; set; }
    public string DSN { get; set; }
    /// <summary>
    /// 是否回调
    /// </summary>
    public bool Iscallback { get; set; }
}
