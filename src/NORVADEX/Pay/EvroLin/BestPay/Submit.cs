using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static NORVADEX.Pay.EvroLin.PayXml;

namespace NORVADEX.Pay.EvroLin.BestPay
{
    /// <summary>
    /// 翼支付条码支付：表单提交，mac 为约定字段按顺序 KEY=value&amp; 拼接并加 KEY（数据密钥）做 MD5 转大写；
    /// 退款另带商户交易密码（payKey）。接口 barcode/placeOrder、query/queryOrder、refund/commonRefund，
    /// 应答 {success, result{transStatus A处理中 B成功 C失败, ourTransNo, transAmt}, errorCode, errorMsg}。
    /// 商户号与密钥按 收银机(MachineInfo) → 门店(CodeRelation) → 默认 取用。
    /// </summary>
    public class Submit
    {
        private string url { get; set; }
        private string merchantId { get; set; }
        private string dataKey { get; set; }
        private string payKey { get; set; }
        private string isacronym { get; set; } = "1";

        public Submit(string rec_organ, string rec_device, string filename)
        {
            try
            {
                XElement xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xe != null)
                {
                    isacronym = string.IsNullOrEmpty(xe.Element("isacronym")?.Value) ? "0" : xe.Element("isacronym").Value.Trim();
                    url = xe.Element("url")?.Value.Trim().TrimEnd('/');
                    merchantId = xe.Element("account")?.Value.Trim();
                    dataKey = xe.Element("dataKey")?.Value.Trim();
                    payKey = xe.Element("payKey")?.Value.Trim();
                    string machines = xe.Element("MachineInfo")?.Value.Trim();
                    MachineInfo machine = string.IsNullOrEmpty(machines) ? null
                        : JsonConvert.DeserializeObject<List<MachineInfo>>(machines)?.FirstOrDefault(x => x.organ == rec_device);
                    string share = xe.Element("CodeRelation")?.Value.Trim();
                    BestPayCodeRelation relation = string.IsNullOrEmpty(share) ? null
                        : JsonConvert.DeserializeObject<List<BestPayCodeRelation>>(share)?.FirstOrDefault(x => x.Code == rec_organ);
                    if (machine != null)
                    {
                        merchantId = machine.mcNo;
                        dataKey = machine.dKey;
                        payKey = machine.pKey;
                    }
                    else if (relation != null)
                    {
                        merchantId = relation.account;
                        dataKey = relation.dataKey;
                        payKey = relation.payKey;
                    }
                    else if (!string.IsNullOrEmpty(share))
                    {
                        throw new Exception($"前置机未找到当前门店 {rec_organ} 的商户配置信息,请检查支付配置");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 条码支付（金额单位分）
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            try
            {
                string orderDate = DateTime.Now.ToString("yyyyMMddHHmmss");
                var parms = new Dictionary<string, string>
                {
                    { "merchantId", merchantId },
                    { "barcode", auth_code },
                    { "orderNo", order_id },
                    { "orderReqNo", order_id },
                    { "channel", "05" },
                    { "busiType", "0000001" },
                    { "orderDate", orderDate },
                    { "orderAmt", money.ToString() },
                    { "productAmt", money.ToString() },
                    { "attachAmt", "0" },
                    { "goodsName", string.IsNullOrEmpty(subject) ? "消费" : subject },
                    { "storeId", rec_organ },
                    { "attach", rec_device }
                };
                parms.Add("mac", Mac("MERCHANTID", merchantId, "ORDERNO", order_id, "ORDERREQNO", order_id, "ORDERDATE", orderDate, "BARCODE", auth_code, "ORDERAMT", money.ToString()));
                JObject rsp = Request("/barcode/placeOrder", parms, order_id, "支付");
                string status = rsp["result"]?["transStatus"]?.ToString();
                if (IsOk(rsp) && status == "B")
                {
                    return Success(order_id, rsp["result"]?["ourTransNo"]?.ToString(), money.ToString(), GetPayType(), "翼支付_支付");
                }
                if (IsOk(rsp) && status == "A")
                {
                    return Inquire(auth_type, order_id, "", rec_organ, true);
                }
                return Fail("支付交易", "付款失败:" + Message(rsp));
            }
            catch (WebException ex)
            {
                NoPay.Submit.Log("BestPay", order_id + "======支付网络异常：" + ex.Message);
                return Inquire(auth_type, order_id, "", rec_organ, true);
            }
            catch (Exception ex)
            {
                return Fail("支付交易", "付款失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 查询；isFor 为 true 时按 LMPollingTimes 轮询处理中的订单
        /// </summary>
        public XmlDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ, bool isFor)
        {
            int times = 1;
            if (isFor)
            {
                int.TryParse(ConfigurationManager.AppSettings["LMPollingTimes"], out times);
                times = times <= 0 ? 10 : times;
            }
            string message = "";
            try
            {
                for (int i = 0; i < times; i++)
                {
                    if (i > 0)
                    {
                        System.Threading.Thread.Sleep(3000);
                    }
                    string orderDate = DateTime.Now.ToString("yyyyMMddHHmmss");
                    var parms = new Dictionary<string, string>
                    {
                        { "merchantId", merchantId },
                        { "orderNo", order_id },
                        { "orderReqNo", order_id },
                        { "orderDate", orderDate }
                    };
                    parms.Add("mac", Mac("MERCHANTID", merchantId, "ORDERNO", order_id, "ORDERREQNO", order_id, "ORDERDATE", orderDate));
                    JObject rsp = Request("/query/queryOrder", parms, order_id, "查询");
                    string status = rsp["result"]?["transStatus"]?.ToString();
                    if (IsOk(rsp) && status == "B")
                    {
                        return Success(order_id, rsp["result"]?["ourTransNo"]?.ToString(), rsp["result"]?["transAmt"]?.ToString(), GetPayType(), "翼支付_查询");
                    }
                    message = IsOk(rsp) ? "交易状态:" + status : Message(rsp);
                    if (!IsOk(rsp) || status != "A")
                    {
                        break;
                    }
                }
                return Fail("支付查询", "查询失败:" + message);
            }
            catch (Exception ex)
            {
                return Fail("支付查询", "查询失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 退款（金额单位分）
        /// </summary>
        public XmlDocument Refund(string auth_type, string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                string refundDate = DateTime.Now.ToString("yyyyMMddHHmmss");
                var parms = new Dictionary<string, string>
                {
                    { "merchantId", merchantId },
                    { "merchantPwd", payKey },
                    { "oldOrderNo", order_id },
                    { "oldOrderReqNo", order_id },
                    { "refundReqNo", refund_id },
                    { "refundReqDate", refundDate },
                    { "transAmt", refund_fee.ToString() },
                    { "channel", "05" }
                };
                parms.Add("mac", Mac("MERCHANTID", merchantId, "MERCHANTPWD", payKey, "OLDORDERNO", order_id, "OLDORDERREQNO", order_id,
                    "REFUNDREQNO", refund_id, "REFUNDREQDATE", refundDate, "TRANSAMT", refund_fee.ToString(), "LEDGERDETAIL", ""));
                JObject rsp = Request("/refund/commonRefund", parms, order_id, "退款");
                if (IsOk(rsp))
                {
                    return Success(refund_id, rsp["result"]?["ourTransNo"]?.ToString() ?? pay_nd, refund_fee.ToString(), GetPayType(), "翼支付_退款");
                }
                return Fail("退款交易", "退款失败:" + Message(rsp));
            }
            catch (Exception ex)
            {
                return Fail("退款交易", "退款失败:" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// mac：按给定顺序 NAME=value&amp; 拼接，末尾 KEY=数据密钥，MD5 大写
        /// </summary>
        private string Mac(params string[] pairs)
        {
            StringBuilder src = new StringBuilder();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                src.Append(pairs[i]).Append('=').Append(pairs[i + 1] ?? "").Append('&');
            }
            src.Append("KEY=").Append(dataKey);
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(src.ToString())).Select(b => b.ToString("X2")));
            }
        }

        private JObject Request(string path, Dictionary<string, string> parms, string order_id, string title)
        {
            string body = string.Join("&", parms.Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value ?? "", Encoding.UTF8)));
            NoPay.Submit.Log("BestPay", order_id + "======" + title + "请求报文：" + string.Join("&", parms.Where(x => x.Key != "merchantPwd").Select(x => x.Key + "=" + x.Value)));
            string text = Common.HttpHelper.PostText(url + path, body, "application/x-www-form-urlencoded;charset=UTF-8");
            NoPay.Submit.Log("BestPay", order_id + "======" + title + "响应报文：" + text);
            return JObject.Parse(text);
        }

        private static bool IsOk(JObject rsp)
        {
            return string.Equals(rsp?["success"]?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
        }

        private static string Message(JObject rsp)
        {
            return rsp?["errorCode"] + "；" + rsp?["errorMsg"];
        }

        /// <summary>
        /// isacronym "0"/"1" 翼支付，其他原样
        /// </summary>
        private string GetPayType()
        {
            return isacronym == "0" || isacronym == "1" || isacronym == "2" ? "翼支付" : isacronym;
        }
    }
}
