/*
 * Gives the V2 names to the shared request, response and HTTP client classes through plain
 * inheritance, and passes the random-string and XML helpers straight through to SwiftPass.Utils.
 * It also holds the goods models. YGoodsInfo carries the cashier's goods with decimal quantity and
 * price. GoodsInfo carries whole-number values that Submit derives from YGoodsInfo, and
 * GoodsDetail wraps a list of them for JSON.
 */
using System.Collections;
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.SwiftpassV2.V2
{
    /// <summary>
    /// 威富通V2请求参数处理（MD5密钥签名），同Comm.goods.RequestHandler
    /// </summary>
    public class RequestHandler : Comm.goods.RequestHandler
    {
        /// <summary>
        /// Adds nothing of its own and hands httpContext straight to the base constructor.
        /// </summary>
        public RequestHandler(object httpContext) : base(httpContext)
        {
        }
    }

    /// <summary>
    /// 威富通V2应答处理（MD5密钥验签）
    /// </summary>
    public class ClientResponseHandler : Comm.goods.ClientResponseHandler
    {
    }

    /// <summary>
    /// 威富通V2通讯
    /// </summary>
    public class PayHttpClient : Comm.goods.PayHttpClient
    {
    }

    /// <summary>
    /// 随机串和XML报文
    /// </summary>
    public class SwiftpassV2Utils
    {
        public static string random()
        {
            return SwiftPass.Utils.random();
        }

        public static string toXml(Hashtable parameters)
        {
            return SwiftPass.Utils.toXml(parameters);
        }
    }

    /// <summary>
    /// 单品优惠商品详情（上送渠道）
    /// </summary>
    public class GoodsDetail
    {
        public List<GoodsInfo> goods_detail { get; set; }
    }

    /// <summary>
    /// 单品优惠商品（数量整数，单价为分）
    /// </summary>
    public class GoodsInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public int quantity { get; set; }
        /// <summary>
        /// Submit fills this as Convert.ToInt32(price * 100), so a price of 12.5 becomes 1250.
        /// </summary>
        public int price { get; set; }
    }

    /// <summary>
    /// 收银机上传的商品（单价为元）
    /// </summary>
    public class YGoodsInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        /// <summary>
        /// Submit turns this into an integer with Convert.ToInt32, which rounds half to even, so
        /// 2.5 becomes 2.
        /// </summary>
        public decimal quantity { get; set; }
        public decimal price { get; set; }
    }
}
