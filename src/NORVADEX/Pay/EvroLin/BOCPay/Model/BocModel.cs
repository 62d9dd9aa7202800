/*
 * Plain data classes that a signed JSON reply is read into, with four reply shapes: pay, query,
 * queryrefund and refundRelation. Each *Data wrapper pairs an rsp_biz_content object with a sign
 * string. The content object carries biz_state, rsp_code, rsp_msg, a shared rsp_head and a body
 * type of its own. Every leaf is a string, so amounts, states and times arrive as text, and any
 * numeric or JSON parsing happens in the caller. CodeRelation stands apart from the reply shapes
 * and links a Code to mer_ptc_id and appid.
 */
using System.Security.Cryptography;

namespace NORVADEX.Pay.EvroLin.BOCPay.Model
{
    /// <summary>
    /// Property names carry no mapping attributes, so each must match its JSON key exactly as
    /// written, snake_case included. A renamed property no longer binds and stays null.
    /// </summary>
    public class payResponseData
    {
        public payResponse rsp_biz_content { get; set; }
        /// <summary>
        /// The signature stays raw text beside rsp_biz_content, and nothing in these classes checks
        /// it against that content.
        /// </summary>
        public string sign { get; set; }
    }
    public class payResponse
    {
        public string biz_state { get; set; }//业务状态通用码 0：成功; 1：失败; 2：处理中或状态未知
        public string rsp_code { get; set; }// 响应码 响应码规则：A- 8-bit 数字序列串+“XXX”后三位;有一些固定的响应状态码 参考附件-响应码对照表
        public string rsp_msg { get; set; }//响应码对应信息说明 例如:处理成功
        /// <summary>
        /// rsp_body and rsp_head are nested objects that stay null when the reply omits them, so
        /// callers must check them before reading their fields.
        /// </summary>
        public payResponsebody rsp_body { get; set; }
        public rsp_head rsp_head { get; set; }
    }
    public class payResponsebody
    {
        public string pay_mer_tran_no { get; set; }//  payRequest原样返回
        public string total_amount { get; set; }//      payRequest原样返回
        public string trd_dsct_amount { get; set; }//  payRequest原样返回
        /// <summary>
        /// This is a nested object, but the JSON-looking values inside it are plain strings.
        /// </summary>
        public payResponseRequire_values require_values { get; set; }
        public string currency { get; set; }// 货币类型
        public string detail { get; set; }// 订单描述信息及商品优惠详情,如果存在非法字符请自行转义
        public string buyer_pay_amount { get; set; }//  实际支付金额
        public string sys_order_no { get; set; }// 系统订单号
        public string pay_dsct_amount { get; set; }//   总的付款方优惠金额
    }
    public class payResponseRequire_values
    {
        public string bank_tran_no { get; set; }//银行订单号,各个商户集成不同优惠卡计算的payment_info信息
        /// <summary>
        /// Because this is typed as string, the JSON in the example stays escaped text and needs a
        /// parse of its own to reach if_can_refund or the amounts.
        /// </summary>
        public string refund_info { get; set; }// "{\"if_can_refund\":\"0\",\"refund_amount\":\"0\",\"refund_cnt\":\"1\",\"can_refund_amt\":\"0\"}",
        public string payment_info { get; set; }// "0.00"
        /// <summary>
        /// Like refund_info, this holds JSON as a string, and it is not split into fields when the
        /// reply is bound.
        /// </summary>
        public string third_party { get; set; }//第三方参与方信息 fchoice实例值：{\"third_party_trans_time\":\"2021-07-06 10:42:11\",\"mer_pri_id\":\"1000000000000000026\"}
        public string third_party_tran_no { get; set; }//第三方返回的优惠订单号（目前第三方机构包含例如feichoice）该信息只有在存在第三方参与的情况下返回，其一般情况应为空。
    }

    /// <summary>
    /// All four reply shapes share this head, and all five fields are strings, response_time
    /// included, so no date parsing happens when the reply is bound.
    /// </summary>
    public class rsp_head
    {
        public string trans_code { get; set; }
        public string response_code { get; set; }
        public string response_status { get; set; }
        public string response_time { get; set; }
        public string response_msg { get; set; }
    }

    public class queryrefundResponseData
    {
        public queryrefundResponse rsp_biz_content { get; set; }
        public string sign { get; set; }

    }

    /// <summary>
    /// This has the same envelope fields as payResponse and differs only in its body type.
    /// </summary>
    public class queryrefundResponse
    {
        public string biz_state { get; set; }//业务状态通用码 0：成功; 1：失败; 2：处理中或状态未知
        public string rsp_code { get; set; }// 响应码 响应码规则：A- 8-bit 数字序列串+“XXX”后三位;有一些固定的响应状态码 参考附件-响应码对照表
        public string rsp_msg { get; set; }//响应码对应信息说明 例如:处理成功
        public queryrefundResponsebody rsp_body { get; set; }
        public rsp_head rsp_head { get; set; }
    }

    public class queryrefundResponsebody
    {
        public string tran_state_msg { get; set; }// 交易状态对应描述
        public string order_status { get; set; }//订单状态：0: 支付失败; 1: 支付成功,已出交易,付款人未支付; 2: 退款成功; 3: 已确认收货;
        public string mer_memo { get; set; }// 商户单后附加信息
        /// <summary>
        /// When the system omits the field, as its note allows, the property reads as null rather
        /// than "0.00".
        /// </summary>
        public string done_refund_amount { get; set; }//  已退款金额，有则返回，单位：人民币,“元”为单位，小数点最后两位表示"分"，如为0.00，则系统不返回该域。
        public string total_amount { get; set; }//  交易总金额 参考货币代码表
        public string refund_amount { get; set; }//本次退款申请金额。退款请求中，原交易小票上标明支持退款金额大于0的交易，本次需要退款金额不得大于支持退款金额。
        public string tran_state { get; set; }// 最后交易状态 参考附件-交易状态对照表
        public string currency { get; set; }//  货币类型
        public string tran_content { get; set; }//  订单摘要。
        public string tran_state_code { get; set; }// 交易状态代码 参考附件-交易状态对照表
        public string pay_dsct_amount { get; set; }//  总的付款方优惠金额
    }
    public class queryResponseData
    {
        public queryResponse rsp_biz_content { get; set; }
        public string sign { get; set; }
    }
    public class queryResponse
    {
        public string biz_state { get; set; }//业务状态通用码 0：成功; 1：失败; 2：处理中或状态未知
        public string rsp_code { get; set; }// 响应码 响应码规则：A- 8-bit 数字序列串+“XXX”后三位;有一些固定的响应状态码 参考附件-响应码对照表
        public string rsp_msg { get; set; }//响应码对应信息说明 例如:处理成功
        public queryResponsebody rsp_body { get; set; }
        public rsp_head rsp_head { get; set; }
    }
    public class queryResponsebody
    {
        public string mer_memo { get; set; }//支付请求备注中携带的微商户订单号
        public string trd_dsct_amount { get; set; }// 总的优惠金额
        public queryResponseRequire_values require_values { get; set; }
        public string tran_state { get; set; }//付款方交易状态，参考上面状态码对照表
        public string currency { get; set; }//货币类型
        public string buyer_pay_amount { get; set; }//实际支付金额
        public string tran_state_code { get; set; }//退款交易状态代码
        public string tran_state_msg { get; set; }//退款交易状态描述
        public string pay_mer_tran_no { get; set; }//商户订单号
        public string sys_order_no { get; set; }//系统订单号
        public string total_amount { get; set; }//交易总金额
        public string refunded_amt { get; set; }//总退款金额
        public string tran_content { get; set; }//订单摘要
        public string pay_dsct_amount { get; set; }//总的付款方优惠金额
        public string order_status { get; set; }//订单状态：0: 支付失败;1: 支付成功,已出交易,付款人未支付;2: 退款成功; 3: 已确认收货;4: 确认收货失败，系统自动退款
    }
    /// <summary>
    /// This is a narrower twin of payResponseRequire_values, with only bank_tran_no and
    /// third_party.
    /// </summary>
    public class queryResponseRequire_values
    {
        public string bank_tran_no { get; set; }//银行订单号
        public string third_party { get; set; }//第三方参与方信息 fchoice实例值：{\"third_party_trans_time\":\"2021-07-06 10:42:11\",\"mer_pri_id\":\"1000000000000000026\"}
    }
    public class refundRelationData
    {
        public refundRelation rsp_biz_content { get; set; }
        public string sign { get; set; }
    }
    /// <summary>
    /// This has the same envelope fields as the other reply shapes, with refundRelationbody as its
    /// body.
    /// </summary>
    public class refundRelation
    {
        public string biz_state { get; set; }//业务状态通用码 0：成功; 1：失败; 2：处理中或状态未知
        public string rsp_code { get; set; }// 响应码 响应码规则：A- 8-bit 数字序列串+“XXX”后三位;有一些固定的响应状态码 参考附件-响应码对照表
        public string rsp_msg { get; set; }//响应码对应信息说明 例如:处理成功
        public refundRelationbody rsp_body { get; set; }
        public rsp_head rsp_head { get; set; }
    }
    public class refundRelationbody
    {
        public string done_refund_amount { get; set; }//已退款金额
        public string total_amount { get; set; }//交易总金额
        public string refund_amount { get; set; }//请求退款金额
        public string currency { get; set; }//货币类型
        public string channel_type { get; set; }//支付方式
        public string refund_order_no { get; set; }//退款订单号
        public string sys_order_no { get; set; }//系统订单号
        public string pay_dsct_amount { get; set; }//总的付款方优惠金额
    }
    /// <summary>
    /// No reply wrapper here refers to this class, and its three strings are independent of one
    /// another.
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        public string mer_ptc_id { get; set; }
        public string appid { get; set; }
    }
}
