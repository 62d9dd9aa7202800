namespace NORVADEX.Pay.EvroLin.WeBankPay.Entities
{
    /// <summary>
    /// 微众卡配置（由Helper.InitConfig从加密配置文件读取）
    /// </summary>
    public class Config
    {
        /// <summary>
        /// 合约号
        /// </summary>
        public string Contract_id { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string Merchant_no { get; set; }
        /// <summary>
        /// 签名盐值
        /// </summary>
        public string Webank_salt { get; set; }
        /// <summary>
        /// 接口地址
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 客户端证书(p12)路径
        /// </summary>
        public string P12Path { get; set; }
        /// <summary>
        /// 证书密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 机构与子商户对应关系（JSON数组：[{"Organ":"","subMer":""}]）
        /// </summary>
        public string SysOrgan { get; set; }
    }
}
