/*
 * Maps a system-provider code to a seller member number.
 */
namespace NORVADEX.Pay.EvroLin.Ysepay.Model
{
    public class YsepayCodeRelation
    {
        //系统商编号
        public string Code { get; set; }
        //拉卡拉会员编号
        public string Seller_id { get; set; }
    }
}
