/*
 * Nested response shape for a certificate lookup. data carries its own error_code and description
 * plus one certificate. extra carries a second error_code, a sub_error_code, their descriptions, a
 * logid and a now value. A certificate groups its code and encrypted_code, status, expiry,
 * amounts, sku and verify record.
 */
namespace NORVADEX.Pay.EvroLin.Witeoff.Model
{
    public class QueryAmount
    {
        /// <summary>
        /// All five amounts are declared as int, so they hold whole numbers only.
        /// </summary>
        public int original_amount { get; set; }
        public int pay_amount { get; set; }
        public int merchant_ticket_amount { get; set; }
        public int payment_discount_amount { get; set; }
        public int coupon_pay_amount { get; set; }
    }
    public class QuerySku
    {
        public string sku_id { get; set; }
        public string title { get; set; }
        public string third_sku_id { get; set; }
        public string account_id { get; set; }
        public int market_price { get; set; }
        public int sold_start_time { get; set; }
    }
    public class Verify
    {
        public string can_cancel { get; set; }
        public string certificate_id { get; set; }
        public string verifier_unique_id { get; set; }
        public string verify_id { get; set; }
        /// <summary>
        /// verify_time, verify_type and the other time fields in this file (sold_start_time,
        /// expire_time, now) are all int, so every time value is held as a 32-bit whole number.
        /// </summary>
        public int verify_time { get; set; }
        public int verify_type { get; set; }
    }
    public class Certificate
    {
        public string encrypted_code { get; set; }
        public int status { get; set; }
        public QueryAmount amount { get; set; }
        public QuerySku sku { get; set; }
        public int expire_time { get; set; }
        public string code { get; set; }
        public Verify verify { get; set; }
    }
    public class QueryData
    {
        public int error_code { get; set; }
        public string description { get; set; }
        public Certificate certificate { get; set; }
    }
    public class QueryExtra
    {
        public int error_code { get; set; }
        public string description { get; set; }
        /// <summary>
        /// sub_error_code and sub_description sit beside error_code and description, so a failure
        /// can carry two levels of code and text.
        /// </summary>
        public int sub_error_code { get; set; }
        public string sub_description { get; set; }
        public string logid { get; set; }
        public int now { get; set; }
    }
    public class QueryRoot
    {
        public QueryData data { get; set; }
        public QueryExtra extra { get; set; }
    }
}
