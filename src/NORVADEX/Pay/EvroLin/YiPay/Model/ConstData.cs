/*
 * Builds request signatures and form posts for a payment gateway, and defines the classes that
 * describe its responses. GetSign sorts the parameters by key, appends the app secret and returns
 * an uppercase MD5 hex digest. Post sends a dictionary as a form body and returns the raw response
 * text. The two methods do not call each other, and both write to NoPay.Submit.Log. ResultBase
 * carries the result code shared by ResultMicroPay, ResultRefresh and ResultRefund, and
 * ResultMicroPay turns its trade state into text through EnumOperator.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using System.Security.Cryptography;
using NORVADEX.Pay.EvroLin.YiPay;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.YiPay.Model
{
    /// <summary>
    /// The instance methods keep no state, so one object can serve any number of sign and post
    /// calls; the endpoint addresses are static.
    /// </summary>
    public class PostData
    {
        /// <summary>
        /// 按键名升序排列后生成的排序字符串
        /// </summary>
        public string GetSign(Dictionary<string, string> paramlst, string appsecret)
        {
            //把集合按照键元素升序排序
            var oDic = paramlst.OrderBy(objDic => objDic.Key);

            // Each pair becomes key=value& in key order, and the secret is appended last with no
            // trailing ampersand. For {b:2, a:1} and secret s the source is a=1&b=2&appsecret=s,
            // and an empty dictionary yields just appsecret=s. Values are used exactly as given.
            StringBuilder sb = new StringBuilder();
            foreach (var item in oDic)
            {
                sb.Append(item.Key + "=" + item.Value + "&");
            }
            string signSource = sb.ToString() + "appsecret=" + appsecret;
            // The logged copy replaces the secret with asterisks, so the logged text differs from
            // the text that is hashed.
            NoPay.Submit.Log("YIPayDegParamsSign", sb.ToString() + "appsecret=***");
            // GetMD5 already returns uppercase hex, so the result is a 32-character uppercase hex
            // string.
            return GetMD5(signSource).ToUpper();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes. BitConverter gives pairs such as 0A-FF, and removing the dashes
        /// leaves a 32-character hex string.
        /// </summary>
        private string GetMD5(string myString)
        {
            var md5 = new MD5CryptoServiceProvider();
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(myString))).Replace("-", "");
        }

        public string Post(string url, Dictionary<string, string> dic)
        {
            string result = "";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // The timeout is in seconds. The TimeOut app setting overrides it, and a missing or
            // non-integer setting is swallowed by the empty catch, which leaves 20.
            int TimeOut = 20;
            try
            {
                TimeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {

            }

            // HttpWebRequest expects milliseconds, so a setting of 30 becomes 30000.
            req.Timeout = TimeOut * 1000;
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            StringBuilder builder = new StringBuilder();
            // i only suppresses the ampersand before the first pair. Pairs follow the dictionary's
            // enumeration order, unlike GetSign, which sorts them, and keys and values are written
            // as they are.
            int i = 0;
            foreach (var item in dic)
            {
                if (i > 0)
                    builder.Append("&");
                builder.AppendFormat("{0}={1}", item.Key, item.Value);
                i++;
            }
            NoPay.Submit.Log("YIPayDegParams", builder.ToString());
            byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
            // ContentLength is set before GetRequestStream and equals the UTF-8 byte count, not
            // the character count.
            req.ContentLength = data.Length;
            using (Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(data, 0, data.Length);
                reqStream.Close();
            }

            // GetResponse throws WebException for failure status codes and timeouts, so those
            // reach the caller as exceptions rather than as a result string.
            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            Stream stream = resp.GetResponseStream();
            //获取响应内容
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                // The body is read as UTF-8 and returned unparsed.
                result = reader.ReadToEnd();
            }

            return result;
        }

        /// <summary>
        /// 【支付模块】退款请求地址
        /// </summary>
        public static readonly string Url_Refund = "https://pay.sc.189.cn/haipay/refund";

        /// <summary>
        /// 【支付模块】对账查询地址
        /// </summary>
        public static readonly string Url_Refresh = "https://pay.sc.189.cn/haipay/refresh";

        /// <summary>
        /// 【支付模块】刷卡支付地址
        /// </summary>
        public static readonly string Url_Micropay = "https://pay.sc.189.cn/haipay/micropay";
        /// <summary>
        /// 【支付模块】扫码支付地址
        /// </summary>
        public static readonly string Url_BillOrder = "https://pay.sc.189.cn/haipay/bill-order";

        /// <summary>
        ///  上传设备信息地址
        /// </summary>
        public static readonly string device_binding = "https://pay.sc.189.cn/haipay/device-binding";

        /// <summary>
        /// Like the addresses above, this is fixed in code; only the timeout comes from
        /// configuration.
        /// </summary>
        public static readonly string device_list = "https://pay.sc.189.cn/haipay/device-list";
    }


    /// <summary>
    /// Shared response fields. code is compared as a string, and "0" means success according to
    /// GetCodeDescribe.
    /// </summary>
    public class ResultBase
    {
        /// <summary>
        /// 返回结果代码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 返回描述
        /// </summary>
        public string err_msg { get; set; }

        /// <summary>
        /// Maps a known code to its Chinese description; for example, "201" gives the
        /// signature-error text. A null or unlisted code falls through every case and returns an
        /// empty string, not err_msg.
        /// </summary>
        public string GetCodeDescribe()
        {
            string result = string.Empty;
            switch (code)
            {
                case "0":
                    result = "成功";
                    break;

                case "100":
                    result = "系统错误";
                    break;
                case "200":
                    result = "未被授权";
                    break;
                case "201":
                    result = "签名不正确";
                    break;
                case "202":
                    result = "功能未开通";
                    break;
                case "300":
                    result = "参数有误";
                    break;
                case "301":
                    result = "其它错误";
                    break;
                case "302":
                    result = "支付异常";
                    break;
                case "303":
                    result = "请求超时";
                    break;
                case "304":
                    result = "用户授权码不能为空";
                    break;
                case "305":
                    result = "支付方式有误";
                    break;
                case "306":
                    result = "支付金额不能为 0";
                    break;
                case "307":
                    result = "订单号必须唯一, 请更换后重试";
                    break;
                case "308":
                    result = "订单不存在";
                    break;
                case "309":
                    result = "昨日订单只能在今日 12 点后查询";
                    break;
                case "310":
                    result = "时间有误, 只能查看昨天及之前的订单";
                    break;
                case "311":
                    result = "APPID 有误";
                    break;
            }
            return result;
        }
    }



    /// <summary>
    /// 刷卡支付返回结果类
    /// </summary>
    public class ResultMicroPay : ResultBase
    {
        /// <summary>
        /// 易付通交易单号
        /// </summary>
        public string trade_id { get; set; }
        /// <summary>
        /// 支付完成时间
        /// </summary>
        public string pay_time { get; set; }
        /// <summary>
        /// 交易状态：1-已下单，2-已支付，4-交易成功，5-交易失败，8-退款中，9-已退款
        /// </summary>
        public string trade_state {get;set;}
        /// <summary>
        /// 支付类型1-展码2-扫码
        /// </summary>
        public string pay_type { get; set; }

        /// <summary>
        /// 设备总量（分页专用）
        /// </summary>
        public int totalCount { get; set; }

        /// <summary>
        /// 设备列表
        /// </summary>
        public List<deviceListRoot> deviceList { get; set; }

        /// <summary>
        /// Starts deviceList empty, so it can be enumerated without a null check unless something
        /// later assigns null.
        /// </summary>
        public ResultMicroPay()
        {
            this.deviceList = new List<deviceListRoot>();
        }


        /// <summary>
        /// 获取交易状态描述
        /// </summary>
        public string GetTradeStateDescribe()
        {
            // trade_state must hold an integer string, because int.Parse throws on null or other
            // text. A number not defined in TradeState falls back to TradeState.None, and that
            // member's description or name is returned.
            Enum tradeState = EnumOperator.GetEnumByID(typeof(TradeState), int.Parse(trade_state), TradeState.None);
            return EnumOperator.GetEnumDescription(tradeState);
        }
    }

    /// <summary>
    /// One device entry in ResultMicroPay.deviceList. bindingStatus is a plain int and is not
    /// mapped to any enum here.
    /// </summary>
    public class deviceListRoot
    {
        public int id { get; set; }
        public string deviceNum { get; set; }
        public string manufacturer { get; set; }
        public string deviceNo { get; set; }
        public string devicePutAddress { get; set; }
        /// <summary>
        /// 绑定状态，1.绑定成功，2.超过支行合作上限数量，3超过总社合作上限数量，4解绑成功，5超过解绑上限，6合作状态非法，7设备已绑定IOP,8设备已入库 VISA，9该设备之前是客户解绑
        /// </summary>
        public int bindingStatus { get; set; }

        public string devicePutDate { get; set; }

        public string createTime { get; set; }

        public string bindingTime { get; set; }
    }

    /// <summary>
    /// 交易查询支付返回类
    /// </summary>
    public class ResultRefresh : ResultMicroPay
    {
        /// <summary>
        /// 订单总金额，单位为分
        /// </summary>
        public int total_amount { get; set; }
        /// <summary>
        /// 已退款额度
        /// </summary>
        public int refund_amount { get; set; }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string out_trade_no { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public int discountable_amount { get; set; }
        /// <summary>
        /// 所有优惠信息
        /// </summary>
        public string discount_coupon { get; set; }
        /// <summary>
        /// 商品描述
        /// </summary>
        public string body { get; set; }
        /// <summary>
        /// 商品详细列表，使用Json格式，传输签名前请务必使用escape编码，示例：escape('[{“name”: “ipad”, "quantity":1,"price":528,"sku_id":“123“}]")
        /// </summary>
        public string detail { get; set; }
        /// <summary>
        /// 1-展码2-扫码
        /// </summary>
        public string pay_type { get; set; }
        /// <summary>
        /// 附加数据,会原样返回
        /// </summary>
        public string attach { get; set; }
        /// <summary>
        /// 备注信息留空，微信暂时不用传,其他行业自定。
        /// </summary>
        public string note { get; set; }
    }

    #region 退款


    /// <summary>
    /// 退款返回类
    /// </summary>
    public class ResultRefund : ResultBase
    {
        /// <summary>
        /// 易付通退款单号
        /// </summary>
        public string haipay_refund_id { get; set; }
        /// <summary>
        /// 退款完成时间
        /// </summary>
        public string refund_time { get; set; }
        /// <summary>
        /// 1-展码2-扫码
        /// </summary>
        public string pay_type { get; set; }
    }

    #endregion

}
