namespace PayModel.DTOPayModel
{
    /// <summary>
    /// 账户配置项(配置内容 JSON 的元素，生成 &lt;configuration&gt; 的一个节点)
    /// </summary>
    public class PayconfigDTO
    {
        /// <summary>
        /// 节点名
        /// </summary>
        public string Keyname { get; set; }
        /// <summary>
        /// 节点值
        /// </summary>
        public string Keyval { get; set; }
        /// <summary>
        /// 说明
        /// </summary>
        public string Comment { get; set; }
    }
}
