/*
 * Pairs a device or store code with the merchant number to use for it; these entries are read from
 * the CodeRelation JSON list.
 */
using System;
namespace NORVADEX.Pay.EvroLin.BestpayOffline
{
    public class BestpayOfflineCodeRelation
    {
        public String Code { get; set; }
        public String MerchantNo { get; set; }
    }
}
