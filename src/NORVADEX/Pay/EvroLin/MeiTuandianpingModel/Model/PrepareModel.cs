using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.MeiTuandianpingModel.Model
{
    /// <summary>
    /// 门店映射: Code 为门店号, open_shop_uuid 为点评门店标识
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        public string open_shop_uuid { get; set; }
    }

    /// <summary>
    /// 验券准备(receipt/prepare)应答; code 200 成功, 636 会话过期
    /// </summary>
    public class PrepareRoot
    {
        public int code { get; set; }
        public string msg { get; set; }
        public PrepareData data { get; set; }
    }

    public class PrepareData
    {
        /// <summary>
        /// 可验证张数
        /// </summary>
        public int count { get; set; }
        public string receipt_code { get; set; }
        public string deal_id { get; set; }
        /// <summary>
        /// 套餐市场价(元)
        /// </summary>
        public string deal_marketprice { get; set; }
        public List<PreparePaymentDetail> payment_detail { get; set; }
    }

    /// <summary>
    /// 支付明细: amount_type 金额类型, amount 金额(元)
    /// </summary>
    public class PreparePaymentDetail
    {
        public string amount_type { get; set; }
        public string amount { get; set; }
    }
}
