/*
 * Plain settable holder pairing a Code with its certId, merId and offlineNo strings.
 */
namespace NORVADEX.Pay.EvroLin.HZPay.Model
{
    /// <summary>
    /// 杭州节点配置关系模型
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }

        public string certId { get; set; }

        public string merId { get; set; }

        public string offlineNo { get; set; }

    }
}
