namespace NORVADEX.Pay.EvroLin.JLPay.ModelV2

{
    /// <summary>
    /// Has the same fields as Model.deviceResponse but is a distinct type. Values cannot be
    /// assigned between the two without copying each field.
    /// </summary>
    public class deviceResponse
    {
        /// <summary>
        /// 返回码
        /// </summary>
        public string ret_code
        {
            get;
            set;
        }

        /// <summary>
        /// 消息描述
        /// </summary>
        public string ret_msg
        {
            get;
            set;
        }

        /// <summary>
        /// 商户号
        /// </summary>
        public string merch_no
        {
            get;
            set;
        }

        /// <summary>
        /// 终端号
        /// </summary>
        public string term_no
        {
            get;
            set;
        }

        /// <summary>
        /// 回传设备号
        /// </summary>
        public string device_no
        {
            get;
            set;
        }
    }
}
