using System;
using System.Collections.Generic;

namespace PayBLL.UNBankMerchant
{
    /// <summary>
    /// 卡片信息.
    /// </summary>
    public class CardsItem
    {
        /// <summary>
        /// 激活日期.
        /// </summary>
        public String activedDate { get; set; }
        /// <summary>
        /// 加挂失操作时间.
        /// </summary>
        public String addHotDate { get; set; }
        /// <summary>
        /// 账户余额.
        /// </summary>
        public String balance { get; set; }
        /// <summary>
        /// 卡公司名称.
        /// </summary>
        public String cardName { get; set; }
        /// <summary>
        /// 卡号.
        /// </summary>
        public String cardNo { get; set; }
        /// <summary>
        /// 关闭日期.
        /// </summary>
        public String closeDate { get; set; }
        /// <summary>
        /// 减挂失操作时间.
        /// </summary>
        public String deleteHotDate { get; set; }
        /// <summary>
        /// 有效期.
        /// </summary>
        public String expiredDate { get; set; }
        /// <summary>
        /// 挂失原因.
        /// </summary>
        public String hotReason { get; set; }
        /// <summary>
        /// 挂失原因名称.
        /// </summary>
        public String hotReasonName { get; set; }
        /// <summary>
        /// 发卡日期.
        /// </summary>
        public String issueDate { get; set; }
        /// <summary>
        /// 发卡公司创建者.
        /// </summary>
        public String issuerCreateUser { get; set; }
        /// <summary>
        /// 卡号类型编号.
        /// </summary>
        public String loyaltyClub { get; set; }
        /// <summary>
        /// 卡号类型名称.
        /// </summary>
        public String loyaltyClubName { get; set; }
        /// <summary>
        /// 密码重试次数.
        /// </summary>
        public String pinRetry { get; set; }
        /// <summary>
        /// 卡状态.
        /// </summary>
        public String status { get; set; }
        /// <summary>
        /// 卡状态名称.
        /// </summary>
        public String statusName { get; set; }
    }
    /// <summary>
    /// Result code and message of the card query; success is kept as text, not a bool.
    /// </summary>
    public class CodeMsg
    {
        public String code { get; set; }
        public String msg { get; set; }
        public String success { get; set; }
    }

    public class IbaData
    {
        /// <summary>
        /// 卡信息.
        /// </summary>
        public List<CardsItem> cards { get; set; }

        public CodeMsg codeMsg { get; set; }
    }

    /// <summary>
    /// Top level of the card information reply.
    /// </summary>
    public class CardInfoRoot
    {
        public IbaData ibaData { get; set; }
        /// <summary>
        /// 是否绑卡（0 – 未绑定，1 – 已绑定）.
        /// </summary>
        public String isCardBind { get; set; }
    }
}
