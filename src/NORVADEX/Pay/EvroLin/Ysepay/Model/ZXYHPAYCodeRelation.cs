/*
 * Maps a system-provider code to the merchant number and terminal identifier it uses.
 */
namespace NORVADEX.Pay.EvroLin.Ysepay.Model
{
    public class ZXYHPAYCodeRelation
    {
        //系统商编号
        public string Code { get; set; }
        //设备编号
        public string MerchantNo { get; set; }
        //终端编号
        public string Terminal_id { get; set; }
    }
}
