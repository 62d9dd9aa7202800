/*
 * Token reply from an auth call: code and msg, access and refresh tokens, expires_in and
 * remain_refresh_count as ints, then token type, scope and bid.
 */
namespace PayBLL.MeiTuandianping.Model
{
    public class TokenModel
    {
        public int code { get; set; }
        public string msg { get; set; }
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public int remain_refresh_count { get; set; }
        public string tokenType { get; set; }
        public string scope { get; set; }
        public string bid { get; set; }
        public string refresh_token { get; set; }
    }

    
}
