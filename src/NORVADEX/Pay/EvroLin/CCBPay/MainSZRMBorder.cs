/*
 * Carries a payType and a payment name; the constructor presets payment to the digital-currency
 * label.
 */
using NORVADEX.Pay.EvroLin.BestPayV2.Entities;

namespace NORVADEX.Pay.EvroLin.CCBPay
{
    public class MainSZRMBorder
    {
        public MainSZRMBorder()
        {
            payment = "数字货币";
        }

        public string payType { get; set; }
        public string payment { get; set; }
    }
}
