/*
 * Maps four configuration record types onto DynamoDB tables through the AWS SDK object-persistence
 * attributes: activity channel settings, activity transfer rules, per-account channel settings and
 * front-end machine settings. Each constructor sets the hash key IdKey to the same literal, so
 * every stored item of a type carries one hash key value and items are told apart by ID. ID is the
 * range key in the first three classes only. Mapped properties also carry a DynamoDBDataAt code
 * (S, N or BOOL) declared at the end of this file. Date values are tagged S, and enums are tagged
 * S or N depending on the property. The classes hold no logic beyond these key defaults.
 */
using Amazon.DynamoDBv2.DataModel;
using Common.Enums;
using System;
using System.ComponentModel;

namespace DynamoDB
{
    #region 中转表





    /// <summary>
    /// 2.活动渠道配置库
    /// </summary>
    [Serializable]
    [DynamoDBTable("ActChannelCfg")]
    public class ActChannelCfg
    {
        /// <summary>
        /// Presets the hash key so a new instance can be saved without the caller picking a
        /// partition value. Items built any other way, for example by the mapper from a query
        /// result, take IdKey from the stored data instead. Code that creates items must keep the
        /// same literal, or new items end up under a different hash key from the existing ones.
        /// </summary>
        public ActChannelCfg()
        {
            // The same literal appears in all four constructors in this file. Changing it in one
            // place separates that table's new items from its stored items and from the other
            // tables' convention.
            IdKey = "xl";
        }
        /// <summary>
        /// 
        /// </summary>
        [DynamoDBHashKey]
        [DynamoDBDataAt("S")]
        public string IdKey { get; set; }

        /// <summary>
        /// 主键编号
        /// </summary>
        [Description("主键编号")]
        [DynamoDBRangeKey]
        [DynamoDBDataAt("S")]
        public string ID { get; set; }
        /// <summary>
        /// 企业编号
        /// </summary>
        [Description("企业编号")]
        [DynamoDBDataAt("S")]
        public string CpnID { get; set; }
        /// <summary>
        /// 机构编号
        /// </summary>
        [Description("机构编号")]
        [DynamoDBDataAt("S")]
        public string OrgID { get; set; }
        /// <summary>
        /// 前置机主键号
        /// </summary>
        [Description("前置机主键号")]
        [DynamoDBDataAt("S")]
        public string PyMchinID { get; set; }

        /// <summary>
        /// 活动开始时间
        /// </summary>
        [Description("活动开始时间")]
        [DynamoDBDataAt("S")]
        public DateTime? ActStdt { get; set; }
        /// <summary>
        /// 活动结束时间
        /// </summary>
        [Description("活动结束时间")]
        [DynamoDBDataAt("S")]
        public DateTime? ActEdt { get; set; }
        /// <summary>
        /// 业务时间
        /// </summary>
        [Description("业务时间")]
        [DynamoDBDataAt("S")]
        public DateTime Dt { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        [Description("操作人")]
        [DynamoDBDataAt("S")]
        public string Operation { get; set; }
        /// <summary>
        /// 活动名称
        /// </summary>
        [Description("活动名称")]
        [DynamoDBDataAt("S")]
        public string ActName { get; set; }
        /// <summary>
        /// 活动类型
        /// </summary>
        [Description("活动类型")]
        [DynamoDBDataAt("N")]
        public Enum_ActPayType ActTyp { get; set; }


        /// <summary>
        /// 是否启用
        /// </summary>
        [Description("是否启用")]
        [DynamoDBDataAt("BOOL")]
        public bool IsEnable { get; set; }
        /// <summary>
        /// 逻辑删除
        /// </summary>
        [DisplayName("逻辑删除")]
        [DynamoDBDataAt("BOOL")]
        public bool IsDeleted { get; set; }

    }

    /// <summary>
    /// 3.活动渠道转账规则库
    /// </summary>
    [Serializable]
    [DynamoDBTable("ActChannelCfgRul")]
    public class ActChannelCfgRul
    {
        /// <summary>
        /// Uses the same fixed hash key as ActChannelCfg. A rule is tied to an activity only
        /// through the string ActID, not through the key schema, so finding the rules of one
        /// activity means filtering on ActID. PayTyp and PayChannel are enums tagged S, while
        /// LimitMny and LimitCyl are ints tagged N.
        /// </summary>
        public ActChannelCfgRul()
        {
            IdKey = "xl";
        }
        /// <summary>
        /// 
        /// </summary>
        [DynamoDBHashKey]
        [DynamoDBDataAt("S")]
        public string IdKey { get; set; }

        /// <summary>
        /// 主键编号
        /// </summary>
        [Description("主键编号")]
        [DynamoDBRangeKey]
        [DynamoDBDataAt("S")]
        public string ID { get; set; }

        /// <summary>
        /// 活动主键号
        /// </summary>
        [Description("活动主键号")]
        [DynamoDBDataAt("S")]
        public string ActID { get; set; }

        /// <summary>
        /// 规则值
        /// </summary>
        [Description("规则值")]
        [DynamoDBDataAt("S")]
        public string Rule { get; set; }
        /// <summary>
        /// 配置信息
        /// </summary>
        [Description("配置信息")]
        [DynamoDBDataAt("S")]
        public string ActCfg { get; set; }
        /// <summary>
        /// 规则名称
        /// </summary>
        [Description("规则名称")]
        [DynamoDBDataAt("S")]
        public string RulName { get; set; }
        /// <summary>
        /// 业务时间
        /// </summary>
        [Description("业务时间")]
        [DynamoDBDataAt("S")]
        public DateTime Dt { get; set; }
        /// <summary>
        /// 账户
        /// </summary>
        [Description("账户")]
        [DynamoDBDataAt("S")]
        public string Act { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        [Description("是否启用")]
        [DynamoDBDataAt("BOOL")]
        public bool IsEnable { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        [Description("支付方式")]
        [DynamoDBDataAt("S")]
        public Enum_AuthType PayTyp { get; set; }
        /// <summary>
        /// 支付通道
        /// </summary>
        [Description("支付通道")]
        [DynamoDBDataAt("S")]
        public Enum_ChannelType PayChannel { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [Description("备注")]
        [DynamoDBDataAt("S")]
        public string Rmrk { get; set; }
        /// <summary>
        /// 逻辑删除
        /// </summary>
        [DisplayName("逻辑删除")]
        [DynamoDBDataAt("BOOL")]
        public bool IsDeleted { get; set; }
        /// <summary>
        /// 上限金额
        /// </summary>
        [DisplayName("上限金额")]
        [DynamoDBDataAt("N")]
        public int LimitMny { get; set; }
        /// <summary>
        /// 上限金额周期
        /// </summary>
        [DisplayName("上限金额周期")]
        [DynamoDBDataAt("N")]
        public int LimitCyl { get; set; }
    }




    /// <summary>
    /// 6.项目渠道账户配置表
    /// </summary>
    [Serializable]
    [DynamoDBTable("CpnActMchinRcd")]
    public class CpnActMchinRcd
    {
        /// <summary>
        /// Same fixed-hash-key setup as the two classes above, with ID as the range key. Besides
        /// the account and channel fields it holds SKU upload settings (IsUpGoods, ActGoods) plus
        /// Price and RecDevice.
        /// </summary>
        public CpnActMchinRcd()
        {
            IdKey = "xl";
        }
        /// <summary>
        /// 
        /// </summary>
        [DynamoDBHashKey]
        [DynamoDBDataAt("S")]
        public string IdKey { get; set; }

        /// <summary>
        /// 主键编号
        /// </summary>
        [Description("主键编号")]
        [DynamoDBRangeKey]
        [DynamoDBDataAt("S")]
        public string ID { get; set; }
        /// <summary>
        /// 企业编号
        /// </summary>
        [Description("企业编号")]
        [DynamoDBDataAt("S")]
        public string CpnID { get; set; }

        /// <summary>
        /// 机构编号
        /// </summary>
        [Description("机构编号")]
        [DynamoDBDataAt("S")]
        public string OrgID { get; set; }
        /// <summary>
        /// 前置机主键号
        /// </summary>
        [Description("前置机主键号")]
        [DynamoDBDataAt("S")]
        public string PyMchinID { get; set; }
        /// <summary>
        /// 区域代码
        /// </summary>
        [Description("区域代码")]
        [DynamoDBDataAt("S")]
        public string Port { get; set; }
        /// <summary>
        /// 前置机MAC地址
        /// </summary>
        [Description("前置机MAC地址")]
        [DynamoDBDataAt("S")]
        public string MacAddr { get; set; }
        /// <summary>
        /// 业务时间
        /// </summary>
        [Description("业务时间")]
        [DynamoDBDataAt("S")]
        public DateTime Dt { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        [Description("操作人")]
        [DynamoDBDataAt("S")]
        public string Operation { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        [Description("是否启用")]
        [DynamoDBDataAt("BOOL")]
        public bool IsEnable { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        [Description("支付方式")]
        [DynamoDBDataAt("S")]
        public Enum_AuthType PayTyp { get; set; }
        /// <summary>
        /// 支付通道
        /// </summary>
        [Description("支付通道")]
        [DynamoDBDataAt("S")]
        public Enum_ChannelType PayChannel { get; set; }
        /// <summary>
        /// 前置机别名
        /// </summary>
        [Description("前置机别名")]
        [DynamoDBDataAt("S")]
        public string AlisNme { get; set; }
        /// <summary>
        /// 账户别名
        /// </summary>
        [Description("账户别名")]
        [DynamoDBDataAt("S")]
        public string ActNme { get; set; }
        /// <summary>
        /// 配置信息
        /// </summary>
        [Description("配置信息")]
        [DynamoDBDataAt("S")]
        public string ActCfg { get; set; }
        /// <summary>
        /// 账户
        /// </summary>
        [Description("账户")]
        [DynamoDBDataAt("S")]
        public string Act { get; set; }
        /// <summary>
        /// 逻辑删除
        /// </summary>
        [DisplayName("逻辑删除")]
        [DynamoDBDataAt("BOOL")]
        public bool IsDeleted { get; set; }
        /// <summary>
        /// 是否SKU上传
        /// </summary>
        [DynamoDBDataAt("BOOL")]
        public bool IsUpGoods { get; set; }
        /// <summary>
        /// 上传商品名称
        /// </summary>
        [DynamoDBDataAt("S")]
        public string ActGoods { get; set; }
        /// <summary>
        /// 单品价格
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// RecDevice, like Price just above it, carries no DynamoDBDataAt tag. IsUpGoods and
        /// ActGoods carry the tag but no Description caption, unlike the other stored properties in
        /// this class.
        /// </summary>
        public string RecDevice { get; set; }

    }

    /// <summary>
    /// 7.前置机配置表
    /// </summary>
    [Serializable]
    [DynamoDBTable("CpnPyMchinRct")]
    public class CpnPyMchinRct
    {
        /// <summary>
        /// In this class only IdKey is marked as a key. ID has no DynamoDBRangeKey attribute, so
        /// the key schema the mapper sees for this type is the hash key alone, with the same fixed
        /// value as the other tables. IsEmrgncy and Deskey exist only on this type.
        /// </summary>
        public CpnPyMchinRct()
        {
            IdKey = "xl";
        }

        /// <summary>
        /// 固定主键
        /// </summary>
        [DynamoDBHashKey]
        [DynamoDBDataAt("S")]
        public string IdKey { get; set; }
        /// <summary>
        /// 主键编号
        /// </summary>
        [Description("主键编号")]
        [DynamoDBDataAt("S")]
        public string ID { get; set; }

        /// <summary>
        /// 企业编号
        /// </summary>
        [Description("企业编号")]
        [DynamoDBDataAt("S")]
        public string CpnID { get; set; }

        /// <summary>
        /// 机构编号
        /// </summary>
        [Description("机构编号")]
        [DynamoDBDataAt("S")]
        public string OrgID { get; set; }
        /// <summary>
        /// 前置机端口号
        /// </summary>
        [Description("前置机端口号")]
        [DynamoDBDataAt("S")]
        public string Port { get; set; }
        /// <summary>
        /// 前置机MAC地址
        /// </summary>
        [Description("前置机MAC地址")]
        [DynamoDBDataAt("S")]
        public string MacAddr { get; set; }
        /// <summary>
        /// 业务时间
        /// </summary>
        [Description("业务时间")]
        [DynamoDBDataAt("S")]
        public DateTime Dt { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        [Description("操作人")]
        [DynamoDBDataAt("S")]
        public string Operation { get; set; }
        /// <summary>
        /// 前置机别名
        /// </summary>
        [Description("前置机别名")]
        [DynamoDBDataAt("S")]
        public string AlisNme { get; set; }
        /// <summary>
        /// 是否启用应急账户
        /// </summary>
        [Description("是否启用应急账户")]
        [DynamoDBDataAt("BOOL")]
        public bool IsEmrgncy { get; set; }
        /// <summary>
        /// 逻辑删除
        /// </summary>
        [DisplayName("逻辑删除")]
        [DynamoDBDataAt("BOOL")]
        public bool IsDeleted { get; set; }
        /// <summary>
        /// ERP退款加密key
        /// </summary>
        [DisplayName("ERP退款加密key")]
        [DynamoDBDataAt("S")]
        public string Deskey { get; set; }
    }
    #endregion

    /// <summary>
    /// Marker attribute that records a DynamoDB attribute-type code for a property. It is declared
    /// without AttributeUsage, so the C# defaults apply: any target, at most one instance per
    /// element, and it is inherited. Because the name lacks the Attribute suffix, it is applied by
    /// its full name, as in the classes above.
    /// </summary>
    public class DynamoDBDataAt : Attribute
    {
        /// <summary>
        /// Holds the code given to the constructor. The class exposes no public member to read it
        /// back, so other code can reach it only through reflection on this private property.
        /// </summary>
        string _name { get; set; }

        /// <summary>
        /// S(String); 
        /// BOOL(Boolean); 
        /// N(Number);
        /// SS(String Set); 
        /// B(Binary); 
        /// BS(Binary Set); 
        /// NS(Number Set); 
        /// </summary>
        /// <param name="name"></param>
        public DynamoDBDataAt(string name)
        {
            // Nothing checks the argument: null or a code missing from the list above is stored as
            // given.
            _name = name;
        }
    }
}
