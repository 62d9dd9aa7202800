/// <summary>
/// 此文章应用于：一证通付临时二维码接口
/// Code 上述条码（可能为1或2种类型条码）
/// merchant 商户代号
/// token 通讯密钥（由双方约定商定）
/// </summary>
namespace NORVADEX.Pay.EvroLin.HXTPay.Model
{
    /// <summary>
    /// Holds the code and merchant details sent to the temporary QR interface; token is the shared
    /// key both sides agree on.
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        public string merchant { get; set; }
        public string token { get; set; }
        public string mk { get; set; }
    }
}
