/*
 * Holds a response as plain data: five string fields (code, msg, psn, sign, total) and a list of
 * PayModel entries in data.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.PAYCOOPLUS.Model
{
    public class PAYCOOPLUSResponse
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string psn { get; set; }
        public string sign { get; set; }
        /// <summary>
        /// total is text, like every other scalar here, so nothing in this class parses it.
        /// </summary>
        public string total {get;set;}
        public List<PayModel> data { get; set; }
    }
}
