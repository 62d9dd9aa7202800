/*
 * Plain property classes for a payment service's replies and codes. ResModel is the outer
 * envelope: a numeric code, a msg, a result string and its signature fields. ResultRoot holds one
 * payment's details, with a nested DiscountRoot for the discount breakdown. ResultRooFace carries
 * app and merchant ids with authinfo, and KuDianVipCode pairs a code with two device ids.
 */
namespace NORVADEX.Pay.EvroLin.KuDianVip.Model
{
    public class KuDianVipCode
    {
        public string Code { get; set; }


        /// <summary>
        /// 设备号-人脸-由设备生成
        /// </summary>
        public string device_face { get; set; }
        /// <summary>
        /// 设备号-联迪条码-由设备生成
        /// </summary>
        public string device_micr { get; set; }
    }

    public class ResModel
    {
        public int code { get; set; }

        public string msg { get; set; }

        /// <summary>
        /// result arrives as a plain string, so any structure inside it has to be parsed in a
        /// separate step.
        /// </summary>
        public string result { get; set; }

        public string sign { get; set; }

        public string sign_type { get; set; }
    }

    public class ResultRoot
    {
        public string auth_code { get; set; }

        public string pay_no { get; set; }

        public string payment { get; set; }

        /// <summary>
        /// status is an int here, while the fee fields around it are strings.
        /// </summary>
        public int status { get; set; }

        public string attach { get; set; }

        public string transaction_id { get; set; }
        public string channel_transaction_id { get; set; }

        public string fee { get; set; }

        public string origin_fee { get; set; }

        public string received_fee { get; set; }

        public string user_pay_fee { get; set; }

        /// <summary>
        /// A nested object whose discount amounts are whole ints rather than strings.
        /// </summary>
        public DiscountRoot discount { get; set; }

        public string pay_time { get; set; }

        public string pay_finish_time { get; set; }

        public string bank_type { get; set; }

        public string card_type { get; set; }

        public string refund_no { get; set; }

    }

    public class ResultRooFace
    {
        public string app_id { get; set; }

        public string mch_id { get; set; }

        public string sub_app_id { get; set; }

        public string sub_mch_id { get; set; }

        public string authinfo { get; set; }


    }


    public class DiscountRoot
    {
        /// <summary>
        /// 酷点官方介质优惠总金额，单位为分。
        /// </summary>
        public int mdiscount_fee { get; set; }
        /// <summary>
        /// 酷点官方y点优惠总金额，单位为分。
        /// </summary>
        public int ydiscount_fee { get; set; }
        /// <summary>
        /// 酷点官方卡券优惠总金额，单位为分。
        /// </summary>
        public int pdiscount_fee { get; set; }
        /// <summary>
        /// 本单其他介质，如酷点官方结合代金券、商户储值优惠金额。
        /// </summary>
        public int m_discount_fee { get; set; }
        /// <summary>
        /// 运营商付款优惠金额。
        ///针对联合营销模式，如本单使用了特定的ypoint红包，这里将有使用的明
        ///细金额。
        /// </summary>
        public int y_discount_fee { get; set; }
        /// <summary>
        /// 本单是通过的红包兑换，这有使用的红包类
        /// </summary>
        public int p_discount_fee { get; set; }
    }
}
