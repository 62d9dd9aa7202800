namespace NORVADEX.Pay.EvroLin.MSPay.Model
{
    /// <summary>
    /// 医院编码、设备编码对应关系
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 医院编码
        /// </summary>
        public string Code
        {
            get;
            set;
        }

        /// <summary>
        /// 商户平台ID
        /// </summary>
        public string mer_ptc_id
        {
            get;
            set;
        }
    }
}
