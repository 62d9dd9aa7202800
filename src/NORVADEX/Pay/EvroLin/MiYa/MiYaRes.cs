/*
 * Parses the fixed-width text reply from the native payment call by character position. The
 * constructor always reads the header: return code, order status, description, date and time. It
 * then maps known order statuses to a Chinese description, and only when the return code is
 * "000000" does it read the remaining fields from offset 146 onward. Submit builds one instance
 * from each decoded reply and copies its fields into the XML it returns.
 */
namespace NORVADEX.Pay.EvroLin.MiYa
{
    //报文反馈
    public class MiYaRes
    {
        #region 属性

        /// <summary>
        /// 返回码
        /// </summary>
        public string ReturnCode { get; set; }


        /// <summary>
        /// 订单状态
        /// </summary>
        public string OrderStatus { get; set; }


        /// <summary>
        /// 订单状态描述
        /// </summary>
        public string OrderStatusDescription { get; set; }


        /// <summary>
        /// 返回码描述
        /// </summary>
        public string ReturnDescription { get; set; }


        /// <summary>
        /// 交易日期：YYYYMMDD
        /// </summary>
        public string DateOfTransaction { get; set; }


        /// <summary>
        /// 交易时间：HHmmss
        /// </summary>
        public string TradingTime { get; set; }


        /// <summary>
        /// 交易金额：标准格式"0.01"，若余额为0.00返回"0"
        /// </summary>
        public string TransactionAmount { get; set; }


        /// <summary>
        /// 优惠金额，标准格式"0.01"
        /// </summary>
        public string MerchantPreferentialAmount { get; set; }


        /// <summary>
        /// 其他优惠金额，标准格式"0.01"
        /// </summary>
        public string OtherPreferentialAmount { get; set; }


        /// <summary>
        /// 客户支付账户e唯一标识（支付宝2088ID、微信OpenID）
        /// </summary>
        public string UsrId { get; set; }


        /// <summary>
        /// 客户支付渠道e账户（支付宝Email、微信昵称）
        /// </summary>
        public string UsrAccount { get; set; }


        /// <summary>
        /// 兑换渠道方订单编号
        /// </summary>
        public string TransactionNo { get; set; }


        /// <summary>
        /// 返回存储图片URL
        /// </summary>
        public string ImgUrl { get; set; }


        /// <summary>
        /// 第一条二维码内容
        /// </summary>
        public string ImgContent { get; set; }


        /// <summary>
        /// 返回小图片URL
        /// </summary>
        public string SmallImgUrl { get; set; }


        /// <summary>
        /// 收款渠道类型（1-微信、2-支付宝）;当交易码=10（已撤销）时该字段选填
        /// </summary>
        public string ToolType { get; set; }


        /// <summary>
        /// 折扣金额，标准格式"0.01"
        /// 若为折扣支付，则表示折扣金额；
        /// 若为膨胀支付，则表示膨胀金额
        /// </summary>
        public string Discount { get; set; }


        /// <summary>
        /// 订单金额，标准格式"0.01"
        /// </summary>
        public string OrderAmount { get; set; }


        /// <summary>
        /// 填充数据
        /// </summary>
        public string Spare { get; set; }


        /// <summary>
        /// 返回兑换平台：如Wechatpay，alipay等
        /// </summary>
        public string PaymentPlatform { get; set; }


        /// <summary>
        /// 商户会员账号
        /// </summary>
        public string MemberCrd { get; set; }


        /// <summary>
        /// 其他填充数据
        /// </summary>
        public string OtherSpare { get; set; }

        #endregion

        #region 自定义方法
        /// <summary>
        /// Leaves every field null. Submit uses the parsing constructor below.
        /// </summary>
        public MiYaRes() { }
        public MiYaRes(string Info)
        {
            // Offsets are character positions in the decoded string: 0–5 return code, 6–35 status,
            // 36–131 description, 132–139 date, 140–145 time. Info must be at least 146 characters
            // long or Substring throws ArgumentOutOfRangeException. Each value is trimmed of its
            // padding.
            this.ReturnCode = Info.Substring(0, 6).Trim();
            this.OrderStatus = Info.Substring(6, 30).Trim();
            this.ReturnDescription = Info.Substring(36, 96).Trim();
            this.DateOfTransaction = Info.Substring(132, 8).Trim();
            this.TradingTime = Info.Substring(140, 6).Trim();


            // Statuses other than these six leave OrderStatusDescription null. This mapping runs
            // whatever the return code is, so a failed call still gets a description if its status
            // field is filled.
            switch (OrderStatus)
            {
                case "PAYSUCCESS":
                    OrderStatusDescription = "支付成功";
                    break;
                case "PAYFAIL":
                    OrderStatusDescription = "付款失败(重新下单)";
                    break;
                case "REFUNDSUCCESS":
                    OrderStatusDescription = "退货成功";
                    break;
                case "REFUNDFAIL":
                    OrderStatusDescription = "退货失败";
                    break;
                case "CANCELSUCCESS":
                    OrderStatusDescription = "撤销成功";
                    break;
                case "CANCELFAIL":
                    OrderStatusDescription = "撤销失败";
                    break;
            }
            // Body fields are read only when the return code is "000000"; otherwise they stay
            // null. The fields follow each other without gaps: for example, TransactionAmount
            // spans 146+12=158, where MerchantPreferentialAmount starts, and so on up to
            // MemberCrd, which ends at 1249. Info therefore needs at least 1249 characters on this
            // path.
            if (this.ReturnCode == "000000")
            {
                this.TransactionAmount = Info.Substring(146, 12).Trim();
                this.MerchantPreferentialAmount = Info.Substring(158, 12).Trim();
                this.OtherPreferentialAmount = Info.Substring(170, 12).Trim();
                this.UsrId = Info.Substring(182, 30).Trim();
                this.UsrAccount = Info.Substring(212, 100).Trim();
                this.TransactionNo = Info.Substring(312, 64).Trim();
                this.ImgUrl = Info.Substring(376, 256).Trim();
                this.ImgContent = Info.Substring(632, 256).Trim();
                this.SmallImgUrl = Info.Substring(888, 256).Trim();
                // ToolType is a single character, which Submit maps to a payment name.
                this.ToolType = Info.Substring(1144, 1).Trim();
                this.Discount = Info.Substring(1145, 12).Trim();
                this.OrderAmount = Info.Substring(1157, 12).Trim();
                this.Spare = Info.Substring(1169, 36).Trim();
                this.PaymentPlatform = Info.Substring(1205, 20).Trim();
                this.MemberCrd = Info.Substring(1225, 24).Trim();
                // OtherSpare takes everything from offset 1249 to the end of Info, so its length
                // depends on the length of the decoded reply.
                this.OtherSpare = Info.Substring(1249).Trim();
            }
        }

        #endregion
    }
}
