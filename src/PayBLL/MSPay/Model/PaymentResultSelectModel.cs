namespace PayBLL.MSPay.Model
{
    /// <summary>
    /// 本行支付统一返回 msg
    /// </summary>

    public class paymentResultSelectNewStr
    {
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
        /// <summary>
        /// 返回体
        /// </summary>
        public string body { get; set; }
    }



    /// <summary>
    /// body body里面的业务数据
    /// <example>
    /// <code>
    /// 例子：
    /// {
    /// "body": {
    /// "actualPayAmt": "20160623102235",
    /// "amount": "0.01",
    /// "bankOrderNo": "3856382894938",
    /// "bankTradeNo": "666666821000000349458",
    /// "batchNo": "000003",
    /// "cardName": "银联借记卡",
    /// "cardNo": "546926******6013",
    /// "cardType": "5",
    /// "cbCode": "2014042800000842",
    /// "centerInfo": "",
    /// "centerSeqId": "160622121145978018003378",
    /// "cupTermId": "22270223",
    /// "cupTsamNo": "0513",
    /// "fee": "0.02",
    /// "merchantName": "示例商户",
    /// "merchantSeq": "1166227513",
    /// "mobile": "",
    /// "orderInfo": "支付成功",
    /// "redInfo": "",
    /// "refNo": "60622209201200000078",
    /// "remark": "订单描述",
    /// "tradeStatus": "4",
    /// "tradeType": "Y",
    /// "voucherNo": "200002"
    /// },
    /// "sign":"76BCC1DA9B2DE5BE5DF13E3B273D9361A8C17BF92F5E97C499FCDE4E3079505F"
    /// }
    /// </code>
    /// </example>
    /// </summary>
    public class paymentResultSelectNew
    {
        /// <summary>
        /// 上传成功后返回的流水号(例如：通过微信扫码支付的支付结果通知)
        /// </summary>
        public string mchSeqNo { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string merchantName { get; set; }
        /// <summary>
        /// 客户交易流水号
        /// </summary>
        public string merchantSeq { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public string amount { get; set; }
        /// <summary>
        /// 交易状态信息说明
        /// </summary>
        public string orderInfo { get; set; }
        /// <summary>
        /// 凭证号
        /// </summary>
        public string voucherNo { get; set; }
        /// <summary>
        /// 银行交易流水号 
        /// </summary>
        public string bankTradeNo { get; set; }
        /// <summary>
        /// 0 :处理中
        /// 1: 交易成功
        /// 2: 交易失败
        /// 3: 交易取消
        /// 4: 已退货
        /// </summary>
        public string tradeStatus { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 多样化支付参考号（本行支付项目独有字段）
        /// </summary>
        public string refNo { get; set; }
        /// <summary>
        /// 交易批次号（本行支付项目独有字段，如：000001）
        /// </summary>
        public string batchNo { get; set; }
        /// <summary>
        /// 银行卡类型（本行支付项目独有字段，1：借记卡 2：准贷记卡 3：贷记卡 4：银联IC借记卡 5：银联IC准贷记卡 6：银联IC贷记卡 9：其他）
        /// </summary>
        public string cardType { get; set; }
        /// <summary>
        /// 卡号（本行支付项目独有字段，请屏蔽部分内容，如：623096******0000）
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 发卡行行号（本行支付项目独有字段）
        /// </summary>
        public string cbCode { get; set; }
        /// <summary>
        /// 发卡行名称（本行支付项目独有字段）
        /// </summary>
        public string cardName { get; set; }
        /// <summary>
        /// 手续费（本行支付项目独有字段）
        /// </summary>
        public string fee { get; set; }
        /// <summary>
        /// 银联交易类型（本行支付项目独有字段，G：消费  比如：条码支付扫外卡，扫码交易交易成功，则（G：消费））
        /// </summary>
        public string tradeType { get; set; }
        /// <summary>
        /// 银联终端号（本行支付项目独有字段）
        /// </summary>
        public string cupTermId { get; set; }
        /// <summary>
        /// 银联商户号（本行支付项目独有字段）
        /// </summary>
        public string cupTsamNo { get; set; }
        /// <summary>
        /// 银联中心返回（本行支付项目独有字段）
        /// </summary>
        public string centerInfo { get; set; }
        /// <summary>
        /// 银联中心流水号（本行支付项目独有字段）
        /// </summary>
        public string centerSeqId { get; set; }
        /// <summary>
        /// 银行订单号（本行支付项目独有字段）
        /// </summary>
        public string bankOrderNo { get; set; }
        /// <summary>
        /// 银联预约信息（本行支付项目独有字段如：保留域透传字段，订单中携带的预约信息  备注：返回格式为{商户号}，{订单号}，{支付订单生成时间}）
        /// </summary>
        public string corpReserve { get; set; }
        /// <summary>
        /// 银联优惠信息（本行支付项目独有字段）
        /// </summary>
        public string redInfo { get; set; }
        /// <summary>
        /// 交易日期
        /// </summary>
        public string tranDate { get; set; }
        /// <summary>
        /// 交易时间
        /// </summary>
        public string tranTime { get; set; }
        /// <summary>
        /// 实际支付金额
        /// </summary>
        public string actualPayAmt { get; set; }
    }
}
