/*
 * Holds the fields of a cancellation reply, each a string with a get and set and no logic,
 * including a sign and nonce_str pair that this class never checks.
 */
namespace NORVADEX.Pay.EvroLin.JYPay.Model
{
    public class cancelRelation
    {
        public string code
        {
            //返回码
            set;
            get;
        }
        public string message
        {
            //返回信息
            set;
            get;
        }
        public string mch_id
        {
            //商户号
            set;
            get;
        }
        public string out_reverse_no
        {
            //外部撤销订单号
            set;
            get;
        }
        /// <summary>
        /// The property comments give yuan here but fen for queryResponse.total_fee, so one amount
        /// would read 1.50 here and 150 there.
        /// </summary>
        public string reverse_fee
        {
            //撤销金额单位元
            set;
            get;
        }
        public string trade_type
        {
            //类型
            set;
            get;
        }
        public string rrn
        {
            //交易单据号
            set;
            get;
        }
        public string recall
        {
            //撤销单据号
            set;
            get;
        }
        public string nonce_str
        {
            //随机校验码
            set;
            get;
        }
        public string sign
        {
            //签名
            set;
            get;
        }
    }
}
