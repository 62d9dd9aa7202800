namespace NORVADEX.Pay.EvroLin.PINGAN
{
    /// <summary>
    /// Common response header fields shared by every reply type; sRespCode "00000000" is the only
    /// value the checkout code treats as accepted.
    /// </summary>
    public class BaseResponse
    {
        /// <summary>
        /// 交易类别 报文头 "transClass":"402"
        /// </summary>
        public string sTransClass { get; set; }
        /// <summary>
        /// 响应码 报文头 "sRespCode":"00000000"
        /// </summary>
        public string sRespCode { get; set; }
        /// <summary>
        /// 步骤响应—sRespCode 交易响应码描述比如成功或者失败报文头 "sTransStateMsg":"交易成功"
        /// </summary>
        public string sTransStateMsg { get; set; }
        #region 加密

        /// <summary>
        /// 加密标识 Y 为加密，N为不加密
        /// </summary>
        public string sEncryptFlag { get; set; }
        /// <summary>
        /// 证书序列号 加密的话 shangl.cer 证书的序列号
        /// </summary>
        public string sSigncertID { get; set; }
        /// <summary>
        /// 签名数据 加密的话
        /// </summary>
        public string sSignature { get; set; }
        #endregion
    }
}
