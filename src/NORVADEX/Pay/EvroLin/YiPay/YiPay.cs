using Newtonsoft.Json;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.YiPay.Model;

namespace NORVADEX.Pay.EvroLin.YiPay
{
    /// <summary>
    /// 易付通商品明细
    /// </summary>
    public class YiPayGoodsInfo
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string id { get; set; }
        /// <summary>
        ///  商品名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public int quantity { get; set; }
        /// <summary>
        /// 商品单价
        /// </summary>
        public int unitPrice { get; set; }
    }



    /// <summary>
    /// 微信交易商品明细
    /// </summary>
    public class WXGoodsInfo
    {
        /// <summary>
        /// 商品的编号
        /// </summary>
        public string goods_id { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goods_name { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public int quantity { get; set; }
        /// <summary>
        /// 商品总金额（不带千分符）
        /// </summary>
        public int price { get; set; }
    }

    /// <summary>
    /// 支付宝支持的商品明细
    /// </summary>
    public class AliPayGoodsInfo
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string goods_id { get; set; }
        /// <summary>
        /// 支付宝商品编码，自己不知道可以不填
        /// </summary>
        public string alipay_goods_id { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goods_name { get; set; }
        /// <summary>
        /// 订单中该商品的购物总数量,为1-10位正整数，不能小于或者等于0
        /// </summary>
        public decimal quantity { get; set; }
        /// <summary>
        /// 价格,包含符号,为整数,不能小于0或者大于10位
        /// </summary>
        public decimal price { get; set; }
        /// <summary>
        /// 商品种类，字符类型：可自定义
        /// </summary>
        public string goods_category { get; set; }
        /// <summary>
        /// 商品描述信息，请求中该字段为空或则不传此字段，则支付宝端交易列表里的商品描述信息字段显示为商品名称（注意不是订单标题）
        /// </summary>
        public string body
        {
            // Falls back to goods_name when no description was set, so the wallet never receives
            // an empty body.
            get
            {
                if (string.IsNullOrEmpty(_body))
                {
                    return goods_name;
                }
                else
                {
                    return _body;
                }
            }
            set { _body = value; }
        }
        /// <summary>
        /// Starts empty rather than null, so an unset body still reads as goods_name.
        /// </summary>
        private string _body = string.Empty;

    }

    /// <summary>
    /// 易付通商品信息列表
    /// </summary>
    public class GoodsDetail
    {
        /// <summary>
        /// The property name is the JSON key the gateway reads, so renaming it changes the
        /// serialized payload.
        /// </summary>
        public List<YiPayGoodsInfo> goods_detail { get; set; }
    }

    /// <summary>
    /// 支付宝商品信息列表
    /// </summary>
    public class AlipayGoodsDetail
    {
        /// <summary>
        /// Same goods_detail key as the other lists; only the item shape differs by wallet.
        /// </summary>
        public List<AliPayGoodsInfo> goods_detail { get; set; }
    }

    /// <summary>
    /// 微信支付交易单商品详情
    /// </summary>
    public class WxpayGoodsDetail
    {
        /// <summary>
        /// Item price here is the line total, not a unit price as in YiPayGoodsInfo.
        /// </summary>
        public List<WXGoodsInfo> goods_detail { get; set; }
    }    
}
