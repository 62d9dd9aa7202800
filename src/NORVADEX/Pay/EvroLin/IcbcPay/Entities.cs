/*
 * Plain setting and result shapes for a bank payment channel. Config holds the app id, merchant
 * id, endpoint and a key pair, all as strings. ResultInfo carries one payment outcome: the bank
 * serial in pay_nd beside the merchant's order_id, with a return code and message.
 */
namespace NORVADEX.Pay.EvroLin.IcbcPay
{
    public class Entities
    {
        public class Config
        {
            public string App_Id { get; set; }
            public string Mer_Id { get; set; }
            public string Url { get; set; }

            /// <summary>
            /// 私钥
            /// </summary>
            public string PrivateKey { get; set; }
            /// <summary>
            /// 公钥
            /// </summary>
            public string PublicKey { get; set; }
        }

        public  class ResultInfo
        {
            public string company { get; set; }
            public string payment { get; set; }    //支付方式
            public string return_code { get; set; }
            public string return_msg { get; set; }
            public string pay_nd { get; set; } //工行支付流水
            public string order_id { get; set; }
        }

    }

    
}
