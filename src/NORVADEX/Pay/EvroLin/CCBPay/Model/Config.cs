namespace NORVADEX.Pay.EvroLin.CCBPay.Model
{
    /// <summary>
    /// 建行支付配置（配置文件中同名节点）
    /// </summary>
    public class Config
    {
        /// <summary>
        /// 支付网关地址
        /// </summary>
        public string URL { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string MERCHANTID { get; set; }
        /// <summary>
        /// 柜台号
        /// </summary>
        public string POSID { get; set; }
        /// <summary>
        /// 分行号
        /// </summary>
        public string BRANCHID { get; set; }
        /// <summary>
        /// 商户公钥
        /// </summary>
        public string KEY { get; set; }
        /// <summary>
        /// 数字货币商户私钥
        /// </summary>
        public string SBKEY { get; set; }
        /// <summary>
        /// 门店/收银机与柜台对应关系（JSON）
        /// </summary>
        public string POSIDs { get; set; }
        /// <summary>
        /// POSIDs 匹配方式 0门店
        /// </summary>
        public string POSIDType { get; set; }
        /// <summary>
        /// 商户类型
        /// </summary>
        public string MERFLAG { get; set; }
        /// <summary>
        /// 集团商户号
        /// </summary>
        public string GROUPMCH { get; set; }
        public string GROUPMCHPOSD { get; set; }
        public string GROUPMCHBRANCHID { get; set; }
        public string GROUPMCHKEY { get; set; }
        public string GROUPMCHUSER_ID { get; set; }
        public string GROUPMCHPASSWORD { get; set; }
        /// <summary>
        /// 集团外联客户端端口
        /// </summary>
        public string GROUPMCHPort { get; set; }
        /// <summary>
        /// 外联客户端操作员
        /// </summary>
        public string USER_ID { get; set; }
        public string PASSWORD { get; set; }
        /// <summary>
        /// 外联客户端端口
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// 1 数字货币走商户私钥通道
        /// </summary>
        public string SBTYPE { get; set; }
        /// <summary>
        /// 付款码限制 0不限 1只限建行生活
        /// </summary>
        public string codetype { get; set; }
        public string isacronym { get; set; }
        /// <summary>
        /// 0 上送商品明细
        /// </summary>
        public string isupload { get; set; }
        /// <summary>
        /// 商品明细
        /// </summary>
        public string Gds { get; set; }
    }
}
