/*
 * Token response shape: WiteoffModel wraps a message and a Data holding access_token, expires_in,
 * error_code, description, captcha and log_id.
 */
namespace NORVADEX.Pay.EvroLin.Witeoff.Model
{
    #region API调用凭证
    public class Data
    {

        public string access_token { get; set; }
        public string captcha { get; set; }
        public string desc_url { get; set; }
        public string description { get; set; }
        public int error_code { get; set; }
        public int expires_in { get; set; }
        public string log_id { get; set; }
    }

    public class WiteoffModel
    {
        public Data data { get; set; }
        public string message { get; set; }
    }
    #endregion
}
