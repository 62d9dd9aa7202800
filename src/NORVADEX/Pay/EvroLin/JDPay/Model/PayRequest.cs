/*
 * Envelope shape for a gateway request: merchant and system ids, an encrypted JSON payload and its
 * signature.
 */
using System;

namespace NORVADEX.Pay.EvroLin.JDPay.Model
{
    public class PayRequest
    {
        public String merchantNo { get; set; }
        public String cipherJson { get; set; }
        public String sign { get; set; }
        public String systemId { get; set; }
    }
}
