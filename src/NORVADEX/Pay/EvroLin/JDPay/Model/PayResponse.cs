/*
 * Envelope of the gateway replies that Submit deserializes. success decides whether cipherJson is
 * decrypted; when it is false, errCode and errCodeDes carry the failure.
 */
using System;

namespace NORVADEX.Pay.EvroLin.JDPay.Model
{  
    public class PayResponse
    {
       
        public String merchantNo { get; set; }
        public String cipherJson { get; set; }
        public String sign { get; set; }
        public Boolean success { get; set; }
        public String errCode { get; set; }
        public String errCodeDes { get; set; }
        public String systemId { get; set; }
    }
}
