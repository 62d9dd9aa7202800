namespace NORVADEX.Pay.EvroLin.TFBankPay.Model
{
    /// <summary>
    /// Refund result; refund_status is an int, while refund_fee stays a string as the gateway sends
    /// it.
    /// </summary>
    public class ResponseModelRefund
    {

        /// <summary>
        /// 交易流水号 21
        /// </summary>
        public string transaction_id { get; set; }

        /// <summary>
        /// 交易订单号
        /// </summary>
        public string out_trade_no { get; set; }

        /// <summary>
        /// 交易退款单号
        /// </summary>
        public string out_refund_no { get; set; }

        /// <summary>
        /// 交易退款流水号 21
        /// </summary>
        public string refund_id { get; set; }


        /// <summary>
        /// 退款金额
        /// </summary>
        public string refund_fee { get; set; }

        /// <summary>
        /// refund_status 交易退款状态 1-SUCCESS——退款成功 2-CLOSED——退款关闭 3-PROCESSING——退款处理中 4-ABNORMAL——退款异常
        /// </summary>
        public int refund_status { get; set; }
    }

    /// <summary>
    /// 撤销返回
    /// </summary>
    public class ResponseModelCancel
    {

        /// <summary>
        /// 交易流水号 21
        /// </summary>
        public string transaction_id { get; set; }


        /// <summary>
        /// trans_channel
        /// </summary>
        public string trans_channel { get; set; }

        /// <summary>
        /// 交易金额
        /// </summary>
        public string total_fee { get; set; }

        /// <summary>
        /// 0-创建成功,1-交易成功,2-创建失败,3-扣款失败,4-已撤销,9-交易关闭,5-交易不存在
        /// </summary>
        public int trade_state { get; set; }

        /// <summary>
        /// retry
        /// </summary>
        public string retry { get; set; }


        /// <summary>
        /// error_info
        /// </summary>
        public string error_info { get; set; }

    }

    /// <summary>
    /// Pay response from the bank gateway. Amounts and trade_state are kept as strings, so callers
    /// compare text and parse amounts themselves.
    /// </summary>
    public class ResposeModel
    {
        /// <summary>
        /// 交易返回码
        /// </summary>

        public string retCode { get; set; }

        /// <summary>
        /// 交易返回信息
        /// </summary>

        public string retMsg { get; set; }

        /// <summary>
        /// 交易返回详细信息
        /// </summary>

        public string retMsgDetail { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>

        public string returnSerNo { get; set; }

        /// <summary>
        /// 商编
        /// </summary>

        public string partner { get; set; }

        /// <summary>
        /// 特约商户编号 规则：1.间连商户使用此字段，直连商户不使用。因此，若用户间连商户，该字段必须填写。<br />
    /// 2.若为间连，比如接入方为XXXXX，V1商户号为TF000000000000001S1， 与之签约的腾付通商户编号是TF000000000000001。那么，在请求交易时，partner=TF000000000000001，subpartner= pl0206b5d5008c4e85a52ffb
        /// </summary>

        public string subpartner { get; set; }

        /// <summary>
        /// 交易订单号 长度：7-35
        /// </summary>

        public string out_trade_no { get; set; }

        /// <summary>
        /// 交易流水号
        /// </summary>

        public string transaction_id { get; set; }

        /// <summary>
        /// 交易订单状态 规则：0-创建成功;1-交易成功;2-创建失败;3-扣款失败;4-已撤销;9-交易关闭;5-交易不存在
        /// </summary>

        public string trade_state { get; set; }

        /// <summary>
        /// 交易渠道流水号 长度：不超过35
        /// </summary>

        public string trans_channel { get; set; }

        /// <summary>
        /// 交易总金额 格式：####.##，单位为元
        /// </summary>

        public string total_fee { get; set; }

        /// <summary>
        /// 币种
        /// </summary>
        public string fee_type { get; set; }

        /// <summary>
        /// 交易完成时间 时间格式：yyyymmddhh24miss
        /// </summary>

        public string time_end { get; set; }

        /// <summary>
        /// 反馈信息
        /// </summary>
        public string returnMsg { get; set; }


        /// <summary>
        /// 平台流水号
        /// </summary>
        public string pay_transno  { get; set; }

        /// <summary>
        /// 接口名称
        /// </summary>
        public string service { get; set; }


        /// <summary>
        /// 接口版本
        /// </summary>
        public string service_version { get; set; }


        /// <summary>
        /// 输入参数编码
        /// </summary>
        public string input_charset { get; set; }


        /// <summary>
        /// 签名方式 支持MD5、HMAC
        /// </summary>
        public string sign_type { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }


    /// <summary>
    /// Query response with the same fields as ResposeModel plus pay_info; keep the two in step when
    /// fields change.
    /// </summary>
    public class ResposeModelQuery
    {
        /// <summary>
        /// 交易返回码
        /// </summary>

        public string retCode { get; set; }

        /// <summary>
        /// 交易返回信息
        /// </summary>

        public string retMsg { get; set; }

        /// <summary>
        /// 交易返回详细信息
        /// </summary>

        public string retMsgDetail { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>

        public string returnSerNo { get; set; }

        /// <summary>
        /// 商编
        /// </summary>

        public string partner { get; set; }

        /// <summary>
        /// 特约商户编号 规则：1.间连商户使用此字段，直连商户不使用。因此，若用户间连商户，该字段必须填写。<br />
    /// 2.若为间连，比如接入方为XXXXX，V1商户号为TF000000000000001S1， 与之签约的腾付通商户编号是TF000000000000001。那么，在请求交易时，partner=TF000000000000001，subpartner= pl0206b5d5008c4e85a52ffb
        /// </summary>

        public string subpartner { get; set; }

        /// <summary>
        /// 交易订单号 长度：7-35
        /// </summary>

        public string out_trade_no { get; set; }

        /// <summary>
        /// 交易流水号
        /// </summary>

        public string transaction_id { get; set; }

        /// <summary>
        /// 交易订单状态 规则：0-创建成功;1-交易成功;2-创建失败;3-扣款失败;4-已撤销;9-交易关闭;5-交易不存在
        /// </summary>

        public string trade_state { get; set; }

        /// <summary>
        /// 交易渠道流水号 长度：不超过35
        /// </summary>

        public string trans_channel { get; set; }

        /// <summary>
        /// 交易总金额 格式：####.##，单位为元
        /// </summary>

        public string total_fee { get; set; }

        /// <summary>
        /// 币种
        /// </summary>
        public string fee_type { get; set; }

        /// <summary>
        /// 交易完成时间 时间格式：yyyymmddhh24miss
        /// </summary>

        public string time_end { get; set; }

        /// <summary>
        /// 反馈信息
        /// </summary>
        public string returnMsg { get; set; }


        /// <summary>
        /// 平台流水号
        /// </summary>
        public string pay_transno { get; set; }

        /// <summary>
        /// 接口名称
        /// </summary>
        public string service { get; set; }


        /// <summary>
        /// 接口版本
        /// </summary>
        public string service_version { get; set; }


        /// <summary>
        /// 输入参数编码
        /// </summary>
        public string input_charset { get; set; }


        /// <summary>
        /// 签名方式 支持MD5、HMAC
        /// </summary>
        public string sign_type { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// pay_info
        /// </summary>
        public string pay_info { get; set; }
    }
}
