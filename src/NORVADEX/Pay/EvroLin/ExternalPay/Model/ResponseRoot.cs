/*
 * Four-field envelope of channelId, merchantNo, signData and encryptData, the same keys
 * Submit.ReqParams puts in each outgoing request.
 */
namespace NORVADEX.Pay.EvroLin.ExternalPay.Model
{
    public class ResponseRoot
    {
        public string channelId

        {

            get;

            set;

        }

        public string merchantNo

        {

            get;

            set;

        }

        public string signData

        {

            get;

            set;

        }

        public string encryptData

        {

            get;

            set;

        }

    }
}
