/*
 * JSON data shapes for the remote certificate prepare, verify, query, cancel and token calls, plus
 * two records kept locally. Submit.Prepare turns PrepareRoot data into a Certificates list and
 * hands it to the cashier encrypted. Submit.Pay decrypts that list, verifies the codes and saves a
 * VerifyRootCache list. Refund and Inquire later read that list back. Integer amounts from the
 * remote side are in fen; the decimal market_price on Certificates is in yuan.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.DouYin.Model
{
    /// <summary>
    /// 门店与抖音门店(poi_id)对应关系
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// Submit's constructor compares Code with the rec_organ it is given and, on a match, uses
        /// this poi_id as the store id sent with every verification.
        /// </summary>
        public string Code { get; set; }
        public string poi_id { get; set; }
    }

    /// <summary>
    /// 收银机传来的券信息（验券准备结果，DES加密Base64），核销时使用
    /// </summary>
    public class Certificates
    {
        /// <summary>
        /// Prepare copies the single verify_token of the prepare response into every entry, and Pay
        /// sends the value from the first entry it uses.
        /// </summary>
        public string verify_token { get; set; }
        public string encrypted_code { get; set; }
        public string title { get; set; }
        public string certificate_id { get; set; }
        /// <summary>
        /// 券原价（元）
        /// </summary>
        public decimal market_price { get; set; }
        /// <summary>
        /// start_time and expire_time are filled only in the display list that Prepare returns, as
        /// UTC text in "yyyy-MM-dd HH:mm:ss" form; the encrypted list leaves them null.
        /// </summary>
        public string start_time { get; set; }
        public string expire_time { get; set; }
        /// <summary>
        /// 券类型 1团购 2套餐 3次卡 7预约 8权益券
        /// </summary>
        public int groupon_type { get; set; }
        /// <summary>
        /// 本地订单号
        /// </summary>
        public string orderid { get; set; }
    }

    /// <summary>
    /// 接口返回 data 公共部分
    /// </summary>
    public class DouYinData
    {
        /// <summary>
        /// Prepare and Pay accept a response only when error_code is 0 and description is exactly
        /// "success"; Inquire, InquireH and Refund check error_code alone.
        /// </summary>
        public int error_code { get; set; }
        public string description { get; set; }
    }

    #region 验券准备 / 撤销
    /// <summary>
    /// Refund also parses cancel responses with this type, reading only data.error_code and
    /// data.description.
    /// </summary>
    public class PrepareRoot
    {
        public PrepareData data { get; set; }
    }

    public class PrepareData : DouYinData
    {
        public string verify_token { get; set; }
        public List<PrepareCertificate> certificates { get; set; }
    }

    public class PrepareCertificate
    {
        public string encrypted_code { get; set; }
        public string certificate_id { get; set; }
        public int start_time { get; set; }
        public int expire_time { get; set; }
        public CertificateSku sku { get; set; }
        public CertificateAmount amount { get; set; }
        public BookInfo book_info { get; set; }
        /// <summary>
        /// Prepare reads time_card only when the first certificate's groupon_type is 3, and
        /// benefit_Card_Info only when it is 8, in both cases from the first certificate alone.
        /// </summary>
        public TimeCard time_card { get; set; }
        public BenefitCardInfo benefit_Card_Info { get; set; }
    }

    public class CertificateSku
    {
        public string sku_id { get; set; }
        public int groupon_type { get; set; }
        /// <summary>
        /// 原价（分）
        /// </summary>
        public int market_price { get; set; }
    }

    /// <summary>
    /// 券金额（分）
    /// </summary>
    public class CertificateAmount
    {
        public int list_market_amount { get; set; }
        public int pay_amount { get; set; }
        public int coupon_pay_amount { get; set; }
        /// <summary>
        /// Kept as text; Prepare parses it with Convert.ToDecimal, and a value that fails to parse
        /// resets its running discount total to 0.
        /// </summary>
        public string platform_discount_amount { get; set; }
    }

    /// <summary>
    /// 预约信息
    /// </summary>
    public class BookInfo
    {
        /// <summary>
        /// For type 7 with booking info, book_product_number replaces the computed count, and
        /// verify_amount becomes the coupon amount when it is positive.
        /// </summary>
        public int book_product_number { get; set; }
        public int verify_amount { get; set; }
    }

    /// <summary>
    /// 次卡信息
    /// </summary>
    public class TimeCard
    {
        public List<SerialAmount> serial_amount_list { get; set; }
    }

    public class SerialAmount
    {
        public Time_cardAmount amount { get; set; }
    }

    /// <summary>
    /// 次卡金额（分）
    /// </summary>
    public class Time_cardAmount
    {
        public int list_market_amount { get; set; }
        public int coupon_pay_amount { get; set; }
        public int platform_discount_amount { get; set; }
    }

    /// <summary>
    /// 权益券信息
    /// </summary>
    public class BenefitCardInfo
    {
        public BenefitLeftAmount left_amount { get; set; }
    }

    public class BenefitLeftAmount
    {
        /// <summary>
        /// For type 8, total_amount sets the money shown and principal_amount sets the coupon
        /// amount; both are fen and are divided by 100 on output.
        /// </summary>
        public long total_amount { get; set; }
        public long principal_amount { get; set; }
    }
    #endregion

    #region 验券
    public class VerifyRoot
    {
        public VerifyData data { get; set; }
    }

    public class VerifyData : DouYinData
    {
        public List<VerifyResult> verify_results { get; set; }
    }

    public class VerifyResult
    {
        /// <summary>
        /// 0 成功
        /// </summary>
        public int result { get; set; }
        public string msg { get; set; }
        public string certificate_id { get; set; }
        public string verify_id { get; set; }
        public string order_id { get; set; }
        public string origin_code { get; set; }
        public VerifyAmountInfo verify_amount_info { get; set; }
    }

    public class VerifyAmountInfo
    {
        public BenefitAmount benefit_amount { get; set; }
    }

    public class BenefitAmount
    {
        /// <summary>
        /// Pay echoes these as principal_amount and benefit_amount for type 8, taken from the first
        /// verify result only.
        /// </summary>
        public long principal_amount { get; set; }
        public long benefit_amount { get; set; }
    }

    /// <summary>
    /// 核销结果缓存（撤销、查询用）
    /// </summary>
    public class VerifyRootCache
    {
        /// <summary>
        /// Pay writes this list to the store under the order id plus "rfd" and, as JSON, into the
        /// payment record. Refund reads verify_id and certificate_id from it. Inquire reads
        /// encrypted_codes and groupon_type from the first entry.
        /// </summary>
        public string verify_id { get; set; }
        public string certificate_id { get; set; }
        public int groupon_type { get; set; }
        /// <summary>
        /// Holds every verified code joined with commas; all entries from one Pay call carry the
        /// same string.
        /// </summary>
        public string encrypted_codes { get; set; }
        public string order_id { get; set; }
        public string origin_code { get; set; }
    }
    #endregion

    #region 券查询
    public class QueryRoot
    {
        public QueryData data { get; set; }
    }

    public class QueryData : DouYinData
    {
        public QueryCertificate certificate { get; set; }
    }

    public class QueryCertificate
    {
        /// <summary>
        /// 2 已核销
        /// </summary>
        public int status { get; set; }
        public QueryVerify verify { get; set; }
        public CertificateSku sku { get; set; }
    }

    public class QueryVerify
    {
        public string verify_id { get; set; }
        public string certificate_id { get; set; }
    }
    #endregion

    /// <summary>
    /// client_token 返回
    /// </summary>
    public class DouyinModel
    {
        public string message { get; set; }
        public DouyinTokenData data { get; set; }
    }

    public class DouyinTokenData : DouYinData
    {
        public string access_token { get; set; }
    }
}
