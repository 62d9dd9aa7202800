/*
 * Holds a refund reply: code and msg, encrypted random and sign strings, order and refund numbers,
 * amounts, and a time string.
 */
namespace NORVADEX.Pay.EvroLin.Liantuofu.Model
{
    public class Refund
    {
        public string code { get; set; }

        public string msg { get; set; }

        /// <summary>
        /// RSA公钥加密后的随机数字符串
        /// </summary>
        public string random { get; set; }

        /// <summary>
        /// RSA公钥加密后的第三方商户密钥signKey<br />
        /// 格式：encryptKey=${sgin(signKey+“#”+time)}&time=${time}
        /// </summary>
        public string sign { get; set; }

        public string outTradeNo { get; set; }

        public string refundNo { get; set; }

        /// <summary>
        /// refundAmount is a whole-number int, while refundFee is a double and can hold fractions.
        /// </summary>
        public int refundAmount { get; set; }

        public double refundFee { get; set; }

        public string time { get; set; }

    }
}
