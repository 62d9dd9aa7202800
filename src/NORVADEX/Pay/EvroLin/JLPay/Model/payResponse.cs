using System.Web;

namespace NORVADEX.Pay.EvroLin.JLPay.Model
{
   /// <summary>
   /// Payment reply in the old API form. All values stay strings and must be parsed before any
   /// arithmetic or date handling.
   /// </summary>
   public class payResponse
    {
        /// <summary>
        /// 返回码
        /// </summary>
        public string ret_code
        {
            get;
            set;
        }

        /// <summary>
        /// 返回描述
        /// </summary>
        public string ret_msg
        {
            get;
            set;
        }

        /// <summary>
        /// 签名sha1(status＋商户号＋终端号＋外部订单号＋交易订单号＋交易渠道单号＋消费金额＋商户密钥)
        /// </summary>
        public string sign
        {
            get;
            set;
        }

        /// <summary>
        /// 返回的订单状态
        /// </summary>
        public string status
        {
            get;
            set;
        }

        /// <summary>
        /// 交易流水号
        /// </summary>
        public string transaction_id
        {
            get;
            set;
        }

        /// <summary>
        /// 商户系统内部的订单号
        /// </summary>
        public string out_trade_no
        {
            get;
            set;
        }

        /// <summary>
        /// 交易渠道单号
        /// </summary>
        public string chn_transaction_id
        {
            get;
            set;
        }


        /// <summary>
        /// 消费金额 单位分
        /// </summary>
        public string total_fee
        {
            // The amount is in fen, so "1050" means 10.50 yuan.
            get;
            set;
        }

        /// <summary>
        /// 订单交易时间
        /// 格式：yyyy-MM-dd-HH:mm:ss
        /// </summary>
        public string order_time
        {
            // The format has a hyphen between date and time, so the pattern "yyyy-MM-dd HH:mm:ss"
            // will not parse these values.
            get;
            set;
        }

        /// <summary>
        /// 交易完成时间
        /// 格式：yyyy-MM-dd-HH:mm:ss
        /// </summary>
        public string trans_time
        {
            get;
            set;
        }

        /// <summary>
        /// 支付方式 :1000 WEIXIN, 2000 ALIPAY
        /// </summary>
        public string pay_type
        {
            get;
            set;
        }
    }
}
