namespace NORVADEX.Pay.EvroLin.Platform
{
    /// <summary>
    /// Common request header for platform calls. signature carries the signed data when isSign asks
    /// for signing.
    /// </summary>
    public class PlatCommQry
    {
        /// <summary>
        ///  接口版本号
        /// </summary>
        public string version
        {
            get;
            set;
        }

        /// <summary>
        /// 交易代码 
        /// </summary>
        public string txnCode
        {
            get;
            set;
        }

        /// <summary>
        /// 渠道编号
        /// </summary>
        public string channelID
        {
            get;
            set;
        }

        /// <summary>
        /// 平台编号  
        /// </summary>
        public string platformID
        {
            get;
            set;
        }

        /// <summary>
        /// 请求交易流水号 
        /// </summary>
        public string reqTraceID
        {
            get;
            set;
        }

        /// <summary>
        /// 请求日期时间  
        /// </summary>
        public string reqDate
        {
            get;
            set;
        }

        /// <summary>
        /// 请求预留域 
        /// </summary>
        public string reqReserved
        {
            get;
            set;
        }

        /// <summary>
        /// 证书机构加上序列号
        /// </summary>
        public string certNum
        {
            get;
            set;
        }

        /// <summary>
        /// 系统ID
        /// </summary>
        public string reqSysId
        {
            get;
            set;
        }

        /// <summary>
        /// 是否加签   1：加签     0：不加签
        /// </summary>
        public int isSign
        {
            // 1 means sign and 0 means no signing. No other values are described.
            get;
            set;
        }

        /// <summary>
        /// 签名数据    
        /// </summary>
        public string signature
        {
            get;
            set;
        }
    }
}
