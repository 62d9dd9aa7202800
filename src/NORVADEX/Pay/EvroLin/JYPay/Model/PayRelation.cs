/*
 * Carries payment data as plain settable properties with no behaviour. payResponse holds a payment
 * result's status, amounts, identifiers and reply code, and CodePay holds four further strings.
 * Neither class parses, validates or links its values, so any conversion is left to the code that
 * reads them.
 */
namespace NORVADEX.Pay.EvroLin.JYPay.Model
{
    public class payResponse
    {
        /// <summary>
        /// The only bool in payResponse; every other member, including isAsync, is a string.
        /// </summary>
        public bool password
        {
            set;
            get;
        }
        public string passwordUri
        {
            set;
            get;
        }
        public string deductionResult
        {
            set;
            get;
        }
        public string failureReason
        {
            set;
            get;
        }
        public string transactionToken
        {
            set;
            get;
        }
        public string transactionStatus
        {
            set;
            get;
        }
        public string transactionTime
        {
            set;
            get;
        }
        /// <summary>
        /// These amounts, like fee, balanceUsed and couponUsed, are text, so no unit or decimal
        /// handling happens in this class.
        /// </summary>
        public string totalAmount
        {
            set;
            get;
        }
        public string actualAmount
        {
            set;
            get;
        }
        public string balanceUsed
        {
            set;
            get;
        }
        public string couponUsed
        {
            set;
            get;
        }
        public string paymentMethod
        {
            set;
            get;
        }
        public string fee
        {
            set;
            get;
        }
        public string isAsync
        {
            set;
            get;
        }
        public string transactionId
        {
            set;
            get;
        }
        public string code
        {
            set;
            get;
        }
        public string msg
        {
            set;
            get;
        }
        public string responseTime
        {
            set;
            get;
        }
    }
    /// <summary>
    /// Holds no reference to payResponse; its four members are independent strings.
    /// </summary>
    public class CodePay
    {
        public string uri
        {
            set;
            get;
        }
        public string tk
        {
            set;
            get;
        }
        public string ex
        {
            set;
            get;
        }
        public string tc
        {
            set;
            get;
        }

    }
}
