using Common.Enums;
using System;
using System.ComponentModel;

namespace QuateRo.Domain.Model.Entities
{
    /// <summary>
    /// 第三方支付记录
    /// </summary>
    [Serializable]
    public class OthpayRecord
    {
        #region 扩展支付方法字段

        /// <summary>
        /// 企业代码
        /// </summary>
        [DisplayName("企业代码")]
        public string CpnID { get; set; } = string.Empty;
        /// <summary>
        /// ERP主控表CPNID
        /// </summary>
        [DisplayName("ERPCpnId")]
        public virtual string ERPCpnId { get; set; } = string.Empty;
        /// <summary>
        /// 门店号
        /// </summary>
        [DisplayName("门店号")]
        public string OrgID { get; set; } = string.Empty;
        /// <summary>
        /// 收银员
        /// </summary>
        [DisplayName("收银员")]
        public string RecMan { get; set; } = string.Empty;
        /// <summary>
        /// 收银机
        /// </summary>
        [DisplayName("收银机")]
        public string RecDevice { get; set; } = string.Empty;
        /// <summary>
        /// 支付方式
        /// </summary>
        [DisplayName("支付方式")]
        public string PayTyp { get; set; } = string.Empty;
        /// <summary>
        /// 收款帐号
        /// </summary>
        [DisplayName("收款帐号")]
        public string PID { get; set; } = string.Empty;
        /// <summary>
        /// 买方帐号
        /// </summary>
        [DisplayName("买方帐号")]
        public string UID { get; set; } = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>
        [DisplayName("交易备注")]
        public string Msg { get; set; } = string.Empty;
        /// <summary>
        /// Each instance gets a new GUID ID. Unlike PayRecordHelp, this type leaves H, ReqDt and Dt
        /// unset, so they keep their default values.
        /// </summary>
        public OthpayRecord()
        {
            ID = Guid.NewGuid().ToString();
        }

        #endregion
        #region 属性
        /// <summary>
        /// 
        /// </summary>
        public virtual string Idkey { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public virtual string ID { get; set; }
        /// <summary>
        /// 交易时间所属小时
        /// </summary>
        [DisplayName("交易时间所属小时")]
        public int? H { get; set; }

        /// <summary>
        /// 商户订单号
        /// </summary>
        [DisplayName("商户订单号")]
        public string PayID { get; set; }
        /// <summary>
        /// 第三方单据号
        /// </summary>
        [DisplayName("第三方单据号")]
        public string TransID { get; set; }
        /// <summary>
        /// 支付通道
        /// </summary>
        [DisplayName("支付通道")]
        public string PayChannel { get; set; }
        /// <summary>
        /// 交易状态(0-待支付 1-已支付 2-已退款 3-已撤销
        /// </summary>
        [DisplayName("交易状态(0-待支付 1-已支付 2-已退款 3-已撤销 ")]
        public int Stt { get; set; }
        /// <summary>
        /// 交易类型[0-支付 1-查询 2-撤销 3-退款]
        /// </summary>
        [DisplayName("交易类型[0-支付 1-查询 2-撤销 3-退款]")]
        public int Typ { get; set; }
        /// <summary>
        /// 通道代码
        /// </summary>
        [DisplayName("通道代码")]
        public string Auth_type { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        [DisplayName("交易金额")]
        public int Price { get; set; }
        /// <summary>
        /// 折扣金额
        /// </summary>
        [DisplayName("折扣金额")]
        public int Disc { get; set; }
        /// <summary>
        /// 减免金额（单元：分）
        /// </summary>
        [DisplayName("减免金额（单元：分）")]
        public int DerAmt { get; set; }
        /// <summary>
        /// 实付金额
        /// </summary>
        [DisplayName("实付金额")]
        public int Amt { get; set; }
        /// <summary>
        /// 商户承担金额（单元：分）
        /// </summary>
        [DisplayName("商户承担金额（单元：分）")]
        public int CpnAmt { get; set; }
        /// <summary>
        /// 第三方承担金额（单元：分）
        /// </summary>
        [DisplayName("第三方承担金额（单元：分）")]
        public int OthAmt { get; set; }
        /// <summary>
        /// 支付平台承担金额（单元：分）
        /// </summary>
        [DisplayName("支付平台承担金额（单元：分）")]
        public int WuAmt { get; set; }
        /// <summary>
        /// 退款单号
        /// </summary>
        [DisplayName("退款单号")]
        public string RfundID { get; set; }
        /// <summary>
        /// 退款金额
        /// </summary>
        [DisplayName("退款金额")]
        public int RfundAmt { get; set; }
        /// <summary>
        /// 撤销单号
        /// </summary>
        [DisplayName("撤销单号")]
        public string RvokID { get; set; }
        /// <summary>
        /// 撤销金额(全额撤销)
        /// </summary>
        [DisplayName("撤销金额(全额撤销)")]
        public int CancelMoney { get; set; }
        /// <summary>
        /// 请求时间
        /// </summary>
        [DisplayName("请求时间")]
        public DateTime ReqDt { get; set; }
        /// <summary>
        /// 业务日期
        /// </summary>
        [DisplayName("业务日期")]
        public DateTime Dt { get; set; }
        /// <summary>
        /// 响应完成时间
        /// </summary>
        [DisplayName("响应完成时间")]
        public virtual DateTime ResDt { get; set; }
        /// <summary>
        /// 响应时长
        /// </summary>
        [DisplayName("响应时长")]
        public int ResTimes { get; set; }
        /// <summary>
        /// 参与平台活动
        /// </summary>
        [DisplayName("参与平台活动")]
        public virtual int IsLkdrw { get; set; }
        /// <summary>
        /// 活动编号
        /// </summary>
        [DisplayName("活动编号")]
        public virtual int BllNo { get; set; }
        /// <summary>
        /// 奖品池序号
        /// </summary>
        [DisplayName("奖品池序号")]
        public virtual int Rdx { get; set; }
        /// <summary>
        /// 支付耗时备注
        /// </summary>
        [DisplayName("支付耗时备注")]
        public string PayDt { get; set; }
        /// <summary>
        /// 区域
        /// </summary>
        public virtual string Area { get; set; }
        /// <summary>
        /// 客户端扫码结果
        /// </summary>
        public virtual string AuthCode { get; set; }

        /// <summary>
        /// 支付账户配置信息
        /// </summary>
        public virtual string ActCfg { get; set; }
        /// <summary>
        /// 订单的商品信息包
        /// </summary>
        [DisplayName("单品信息")]
        public string GodsInfo { get; set; }
        /// <summary>
        /// 付款类型(0-刷卡,1-刷脸)
        /// </summary>
        [DisplayName("付款类型(0-刷卡,1-刷脸)")]
        public int AuthTyp { get; set; }
        /// <summary>
        /// 前置机端口
        /// </summary>
        public virtual string LocalPort { get; set; }
        /// <summary>
        /// 前置机IP
        /// </summary>
        public virtual string IP { get; set; }
        /// <summary>
        /// 前置机Mac地址
        /// </summary>
        public virtual string Mac { get; set; }
        /// <summary>
        /// 是否SKU上传
        /// </summary>
        public virtual bool IsUpGoods { get; set; }
        /// <summary>
        /// 上传的商品
        /// </summary>
        public virtual string ActGoods { get; set; }
        /// <summary>
        /// 交易金额（除去服务费的最终金额）
        /// </summary>
        public virtual int ServiceCharge { get; set; }

        #endregion
    }
}
