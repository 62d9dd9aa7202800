using System.Collections.Generic;

namespace PayBLL.GXHelpCoupon.Model
{
    /// <summary>
    /// 会员可用卡余额查询请求模型
    /// </summary>
    public class CardBalanceQueryRequest
    {
        /// <summary>
        /// 会员手机号
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 支付码加密后的报文
        /// </summary>
        public string payCodeCiphertext { get; set; }
    }

    /// <summary>
    /// 可用卡余额返回数据
    /// </summary>
    public class CardBalanceData
    {
        /// <summary>
        /// 会员手机号
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 总可用额度，单位分
        /// </summary>
        public string availableAmount { get; set; }

        /// <summary>
        /// 各类卡额度明细
        /// </summary>
        public List<CardSummaryItem> cardSummary { get; set; }
    }

    /// <summary>
    /// 各类卡额度明细
    /// </summary>
    public class CardSummaryItem
    {
        /// <summary>
        /// 卡类型编码
        /// </summary>
        public string cardType { get; set; }

        /// <summary>
        /// 该卡可用额度，单位分
        /// </summary>
        public string availableAmount { get; set; }
    }
}
