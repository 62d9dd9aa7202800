/*
 * Holds only a string dictionary that its constructor creates empty; no other member reads or
 * fills it.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.WeiZhongPay
{
    public class WechatWallet
    {
        /// <summary>
        /// 微信钱包支付
        /// </summary>
        public WechatWallet()
        {
            dictionary = new Dictionary<string, string>();
        }

        private Dictionary<string, string> dictionary;
    }
}
