using System.Security.Cryptography.X509Certificates;

namespace NORVADEX.Pay.EvroLin.CmbchinaPay.Model
{
    public class RspData
    {
        #region 公共响应请求信息
        /// <summary>
        /// 交易日期时间	
        /// </summary>
        public string dateTime { get; set; }
        /// <summary>
        /// 清算日期
        /// </summary>
        public string settleDate { get; set; }
        /// <summary>
        /// 系统产品号	
        /// </summary>
        public string merch_prod { get; set; }
        /// <summary>
        /// 银行流水号	
        /// </summary>
        public string bankSerialNo { get; set; }
        /// <summary>
        /// 商户交易流水号	
        /// </summary>
        public string merchantSerialNo { get; set; }
        /// <summary>
        /// 交易返回码		
        /// </summary>
        public string rspCode { get; set; }
        /// <summary>
        /// 交易返回描述	
        /// </summary>
        public string rspMsg { get; set; }
        /// <summary>
        /// 卡协议号
        /// </summary>
        public string agrNo { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public string amount { get; set; }
        /// <summary>
        /// 补贴金额	
        /// </summary>
        public string discountAmount { get; set; }
        /// <summary>
        /// 用户身份标识类型	
        /// </summary>
        public string userPidType { get; set; }
        /// <summary>
        /// 用户身份标识Hash值	
        /// </summary>
        public string userPidHash { get; set; }
        /// <summary>
        /// 交易优惠标志	
        /// </summary>
        public string discountFlag { get; set; }
        /// <summary>
        /// 手续费用
        /// </summary>
        public string fee_amt { get; set; }
        /// <summary>
        /// 卡类型
        /// </summary>
        public string card_type { get; set; }
        #endregion

        #region 响应报文
        /// <summary>
        /// This is the outcome of the original transaction inside a query reply. rspCode only
        /// reports whether the query itself succeeded.
        /// </summary>
        public string origRspCode { get; set; }

        public string origRspMsg { get; set; }
        #endregion

    }
    /// <summary>
    /// This is the bank's reply envelope. rspData is null when the reply lacks it, which is why
    /// callers read it with ?.
    /// </summary>
    public class CmbchinaPayRoot
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// 字符集
        /// </summary>
        public string charset { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
        /// <summary>
        /// 签名方式
        /// 值SHA-256
        /// </summary>
        public string signType { get; set; }
        public RspData rspData { get; set; }
    }
    /// <summary>
    /// Holds what a later query or refund of an order needs: the charge date in yyyyMMdd format and
    /// the card agreement number.
    /// </summary>
    public class cachedata
    {
        public string dt
        {
            get; set;
        }

        public string agrNo
        {
            get; set;
        }
    }

    public class Data
    {
        public string AgrNo { get; set; }
    }

    /// <summary>
    /// Reply of the agreement-lookup service. Only Success and Data.AgrNo are checked.
    /// </summary>
    public class Root
    {
        public bool Success { get; set; }
        public int ErrorCode { get; set; }
        public string Message { get; set; }
        public Data Data { get; set; }
    }
}
