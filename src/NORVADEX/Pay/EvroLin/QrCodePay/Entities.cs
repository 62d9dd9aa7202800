/*
 * Configuration and result shapes for a QR-code payment, nested inside Entities.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.QrCodePay
{ 
    public class Entities
    {
        public Entities() { }
        public class MerInfo
        {
            public string DeviceId { get; set; }
            public string MerId { get; set; }
            public string Key { get; set; }
            public string PassWord { get; set; }
        }

        /// <summary>
        /// Holds a default url, merid, key and password plus MerList, a list of per-device merchant
        /// entries of type MerInfo.
        /// </summary>
        public class Config
        {
            public string url { get; set; }
            public string merid { get; set; }
            public string key { get; set; }
            public string password { get; set; }
            public List<MerInfo> MerList { get; set; }
        }

        /// <summary>
        /// Result fields kept as strings, including return_code, return_msg, pay_nd and order_id.
        /// </summary>
        public class ResultInfo
        {
            public string company { get; set; }
            public string payment { get; set; }
            public string return_code { get; set; }
            public string return_msg { get; set; }
            public string pay_nd { get; set; }
            public string order_id { get; set; }
        }
    }
}
