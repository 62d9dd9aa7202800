using Common.Enums;
using System;

namespace QuateRo.Domain.Model.Entities
{
    /// <summary>
    /// 订单记录(MariaDB 表 CpnHafYearOrders，建表见 src/DAL/CpnHafYearOrders.sql)
    /// </summary>
    public class CpnHafYearOrder
    {
        /// <summary>
        /// 主键
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 企业编号(ERP)
        /// </summary>
        public string CpnID { get; set; }
        /// <summary>
        /// 区域代码
        /// </summary>
        public string Area { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string PayID { get; set; }
        /// <summary>
        /// 账户
        /// </summary>
        public string Act { get; set; }
        /// <summary>
        /// 业务时间
        /// </summary>
        public DateTime Dt { get; set; }
        /// <summary>
        /// 支付方式(3 位编码)
        /// </summary>
        public string PayTyp { get; set; }
        /// <summary>
        /// 支付通道(5 位编码)
        /// </summary>
        public string PayChannel { get; set; }
        /// <summary>
        /// 机构
        /// </summary>
        public string OrgID { get; set; }
        /// <summary>
        /// 设备
        /// </summary>
        public string RecDevice { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string RecMan { get; set; }
        /// <summary>
        /// 渠道流水号
        /// </summary>
        public string TransID { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public Enum_PayStatuss Stt { get; set; }
        /// <summary>
        /// 交易类型
        /// </summary>
        public Enum_PayTyp Typ { get; set; }
        /// <summary>
        /// 支付代码
        /// </summary>
        public string Auth_type { get; set; }
        public string PID { get; set; }
        public string UID { get; set; }
        /// <summary>
        /// 金额(分)
        /// </summary>
        public string Price { get; set; }
        /// <summary>
        /// 金额(分)
        /// </summary>
        public int Amt { get; set; }
        /// <summary>
        /// 应答时间
        /// </summary>
        public DateTime ResDt { get; set; }
        /// <summary>
        /// 信息
        /// </summary>
        public string Msg { get; set; }
        /// <summary>
        /// 付款码
        /// </summary>
        public string AuthCode { get; set; }
        /// <summary>
        /// 前置机端口
        /// </summary>
        public string LocalPort { get; set; }
        public string IP { get; set; }
        /// <summary>
        /// 账户配置
        /// </summary>
        public string ActCfg { get; set; }
        public string Mac { get; set; }
    }
}
