/*
 * Outer reply object that Submit parses from the string SignUtil returns; Submit treats code 200
 * as success and parses data as further JSON.
 */
namespace NORVADEX.Pay.EvroLin.ExternalPay.Model
{
    public class EncryptDataRoot
    {
        public int code

        {

            get;

            set;

        }

        public string flag

        {

            get;

            set;

        }

        public string message

        {

            get;

            set;

        }

        public string data

        {

            get;

            set;

        }


    }
}
