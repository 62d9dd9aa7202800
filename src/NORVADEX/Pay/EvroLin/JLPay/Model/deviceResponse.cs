/*
 * Holds a device reply: return code and message, merchant number, terminal number and echoed
 * device number. All five are plain strings with public setters and no parsing or checks, so each
 * keeps whatever text was assigned.
 */
using System.Web;

namespace NORVADEX.Pay.EvroLin.JLPay.Model
{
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
