using System.Collections.Generic;

namespace PayModel
{
    /// <summary>
    /// 企业区域的账户配置(云端 ActVerification 返回，DES 加密后存 Redis 13 库，键为 企业_区域)
    /// </summary>
    public class ActCfg
    {
        /// <summary>
        /// 企业编号
        /// </summary>
        public string CpnId { get; set; }
        /// <summary>
        /// ERP 企业编号
        /// </summary>
        public string ERPCpnId { get; set; }
        /// <summary>
        /// 区域代码
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// 退款/撤销加密 key
        /// </summary>
        public string Deskey { get; set; }
        /// <summary>
        /// 前置机账户
        /// </summary>
        public List<DynamoDB.CpnActMchinRcd> cpnActMchinRcd { get; set; } = new List<DynamoDB.CpnActMchinRcd>();
        /// <summary>
        /// 渠道活动
        /// </summary>
        public List<DynamoDB.ActChannelCfg> actChannelCfg { get; set; } = new List<DynamoDB.ActChannelCfg>();
        /// <summary>
        /// 渠道活动规则
        /// </summary>
        public List<DynamoDB.ActChannelCfgRul> actChannelCfgRul { get; set; } = new List<DynamoDB.ActChannelCfgRul>();
        /// <summary>
        /// 账户结算卡
        /// </summary>
        public List<ActBank> ActBanks { get; set; } = new List<ActBank>();
    }

    /// <summary>
    /// 账户结算卡
    /// </summary>
    public class ActBank
    {
        /// <summary>
        /// 账户
        /// </summary>
        public string Act { get; set; }
        /// <summary>
        /// 结算卡号
        /// </summary>
        public string BankCrd { get; set; }
    }

    /// <summary>
    /// 前置机(企业、区域)
    /// </summary>
    public class PayMachineRcdACT
    {
        public string CpnId { get; set; }
        /// <summary>
        /// 区域代码
        /// </summary>
        public string Port { get; set; }
    }

    /// <summary>
    /// 前置机端口记录
    /// </summary>
    public class PayMachineRcd
    {
        public string CpnId { get; set; }
        /// <summary>
        /// 区域代码
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// 本机端口
        /// </summary>
        public string Localport { get; set; }
        /// <summary>
        /// 程序目录
        /// </summary>
        public string Path { get; set; }
    }

    /// <summary>
    /// 渠道处理结果
    /// </summary>
    public class ResultInfo
    {
        /// <summary>
        /// 渠道名称
        /// </summary>
        public string company { get; set; }
        public string return_code { get; set; }
        public string return_msg { get; set; }
        public string order_id { get; set; }
        public string pay_nd { get; set; }
        public string payment { get; set; }
    }
}
