/*
 * Response<T> holds a code, two message fields and a payload of any type T. payResponseModel and
 * queryResponse are possible payloads. All their amounts are strings, except queryResponse's
 * decimal balance.
 */
namespace NORVADEX.Pay.EvroLin.HRZF.Model
{
    public class Response<T>
    {
        public string code { get; set; }
        public string message { get; set; }

        public T data { get; set; }

        public string msg { get; set; }

    }

    public class payResponseModel
    {

        public string orderNo { get; set; }
        public string merNo { get; set; }
        public string payAmount { get; set; }
        public string status { get; set; }
    }

    public class queryResponse
    {

        public string orderNo { get; set; }
        public string merNo { get; set; }
        public string payAmount { get; set; }
        public string status { get; set; }

        public decimal balance { get; set; }
    }
}
