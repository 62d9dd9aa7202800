using System;
using System.Security.Cryptography;

namespace NORVADEX.Pay.EvroLin.QQPay.Model
{
    /// <summary>
    /// QQWap支付协议支付时数据类
    /// </summary>
    public class PostDataForPay : PostData
    {
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// 商品或支付单简要描述
        /// </summary>
        public string body { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; } = Guid.NewGuid().ToString();


        /// <summary>
        /// 附加数据
        /// </summary>
        public string attach { get; set; }


        /// <summary>
        /// 商户系统内部的订单号,32个字符内
        /// </summary>
        public string out_trade_no { get; set; }

        /// <summary>
        /// 设置标价币种
        /// </summary>
        public string fee_type { get; set; } = "CNY";


        /// <summary>
        /// 总金额
        /// </summary>
        public int total_fee { get; set; }

        /// <summary>
        /// 指定支付IP
        /// </summary>
        public string spbill_create_ip { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        public string trade_type { get; set; } = "MICROPAY";

        /// <summary>
        /// 设备号 
        /// </summary>
        public string device_info { get; set; }

        /// <summary>
        /// 授权码
        /// </summary>
        public string auth_code { get; set; }
        /// <summary>
        /// 指定支付方式
        /// </summary>
        public string limit_pay { get; set; }

        /// <summary>
        /// 订单优惠标记
        /// </summary>
        public string promotion_tag { get; set; }

        /// <summary>
        /// 接收通知的URL
        /// </summary>
        public string notify_url { get; set; }
    }
}
