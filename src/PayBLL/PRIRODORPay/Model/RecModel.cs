/*
 * Reconciliation bundle: an Act string, a CpnId string, a list of OthpayRecord entities and a list
 * of strings.
 */
using System.Collections.Generic;
using QuateRo.Domain.Model.Entities;

namespace PayBLL.PRIRODORPay.Model
{
    /// <summary>
    /// 对账SDK
    /// </summary>
    public class RecModel
    {
        public string Act { get; set; }
        public string CpnId { get; set; }
        public List<OthpayRecord> Rcdata { get; set; }
        public List<string> BcPaydata { get; set; }
    }

}
