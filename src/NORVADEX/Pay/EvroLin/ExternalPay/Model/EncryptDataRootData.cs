/*
 * Inner reply payload parsed from EncryptDataRoot.data; Submit branches on orderStatus (0 gives
 * SUCCESS, 3 leads to a query, others fail), outputs serverOrderNumber as pay_nd, and multiplies
 * transAccount by 100 for money.
 */
namespace NORVADEX.Pay.EvroLin.ExternalPay.Model
{
    public class EncryptDataRootData
    {
        public string channelId

        {

            get;

            set;

        }

        public string machinePayNumber

        {

            get;

            set;

        }

        public string serverTime

        {

            get;

            set;

        }

        public string serverOrderNumber

        {

            get;

            set;

        }

        public int orderStatus

        {

            get;

            set;

        }

        public decimal transAccount

        {

            get;

            set;

        }

        public string merchantNo

        {

            get;

            set;

        }

    }
}
