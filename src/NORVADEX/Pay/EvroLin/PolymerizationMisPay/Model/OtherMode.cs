using System;

namespace NORVADEX.Pay.EvroLin.PolymerizationMisPay.Model
{
    /// <summary>
    /// 支付
    /// </summary>
    public class orderCancelResponse
    {
        public String code { get; set; }
        public String msg { get; set; }
        /// <summary>
        /// 支付业务数据
        /// </summary>
        public orderCancel data { get; set; }

    }

    /// <summary>
    /// 支付返回业务数据
    /// </summary>
    public class orderCancel 
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public String merCode { get; set; }
        /// <summary>
        /// 机构号
        /// </summary>
        public String braCode { get; set; }
        /// <summary>
        /// 网关平台流水号
        /// </summary>
        public String orderNo { get; set; }
        /// <summary>
        /// 渠道流水号
        /// </summary>
        public String chnlTrxId { get; set; }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public String merOrderNo { get; set; }
        /// <summary>
        /// 订单状态（0处理中（正在上送交易）、1支付、2退款、3支付退款、4预授权、5预授权撤销、9支付失败（网关未处理）、F支付撤销、H支付取消（未上送交易）、K支付超时取消（未上送交易0、L退款失败（网关未处理）、M退款取消（未上送交易））
        /// </summary>
        public String orderStatus { get; set; }
        /// <summary>
        /// 30表示主扫（聚合码），32表示被扫（聚合码）
        /// </summary>
        public String orderType { get; set; }
        /// <summary>
        /// 错误信息描述
        /// </summary>
        public String errMsg { get; set; }
        /// <summary>
        /// 支付方式（支付方式（VSP501：微信支付（付款码支付）VSP502：微信支付（扫码支付）VSP503：微信支付（公众号支付）VSP511：支付宝支付（付款码支付）VSP512：支付宝支付（扫码支付）VSP513：支付宝支付（公众号支付）VSP521：壹钱包支付（付款码支付）VSP522：壹钱包支付（扫码支付）VSP523：壹钱包支付（公众号支付）VSP531：银联二维码支付（付款码支付）VSP532：银联二维码支付（扫码支付）VSP533：银联二维码支付（公众号支付）VSP541：翼支付（付款码支付）VSP542：翼支付（扫码支付）VSP543：翼支付（公众号支付）VSP551：境外支付（付款码支付）VSP552：境外支付（扫码支付）VSP553：境外支付（公众号支付）VSP561：中行全球支付（付款码支付）VSP562：中行全球支付（扫码支付）VSP563：中行全球支付（公众号支付）VSPL01：龙支付（付款码支付）VSPL02：龙支付（扫码支付）VSPL03：龙支付（公众号支付）VSP611：数字货币（付款码支付）VSP612：数字货币（扫码支付）VSP613：数字货币（公众号支付）VSP621：数字钱包（付款码支付）VSP622：数字钱包（扫码支付）VSP623：数字钱包（公众号支付））
        /// </summary>
        public String payTypeCode { get; set; }
        public String payTypeName { get; set; }
        /// <summary>
        /// 支付完成时间
        /// </summary>
        public String payTime { get; set; }


        /// <summary>
        /// 随机数
        /// </summary>
        public String randomStr { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public String sign { get; set; }
    }
    public class orderQueryResponse
    {
        /// <summary>
        /// code "0" marks a handled request; the order outcome is in data.orderStatus.
        /// </summary>
        public String code { get; set; }
        public String msg { get; set; }
        /// <summary>
        /// 支付业务数据
        /// </summary>
        public orderQuery data { get; set; }

    }
    /// <summary>
    /// 支付返回业务数据（查询）
    /// </summary>
    public class orderQuery
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public String merCode { get; set; }
        /// <summary>
        /// 机构号
        /// </summary>
        public String braCode { get; set; }
        /// <summary>
        /// 网关平台流水号
        /// </summary>
        public String orderNo { get; set; }
        /// <summary>
        /// 渠道流水号
        /// </summary>
        public String chnlTrxId { get; set; }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public String merOrderNo { get; set; }
        /// <summary>
        /// 第三方返回的交易流水号
        /// </summary>
        public String fourthOrderNo { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary>
        public String orderStatus { get; set; }
        /// <summary>
        /// 30表示主扫（聚合码），32表示被扫（聚合码）
        /// </summary>
        public String orderType { get; set; }
        /// <summary>
        /// 错误信息描述
        /// </summary>
        public String errMsg { get; set; }
        /// <summary>
        /// 支付方式（支付方式（VSP501：微信支付（付款码支付）VSP502：微信支付（扫码支付）VSP503：微信支付（公众号支付）VSP511：支付宝支付（付款码支付）VSP512：支付宝支付（扫码支付）VSP513：支付宝支付（公众号支付）VSP521：壹钱包支付（付款码支付）VSP522：壹钱包支付（扫码支付）VSP523：壹钱包支付（公众号支付）VSP531：银联二维码支付（付款码支付）VSP532：银联二维码支付（扫码支付）VSP533：银联二维码支付（公众号支付）VSP541：翼支付（付款码支付）VSP542：翼支付（扫码支付）VSP543：翼支付（公众号支付）VSP551：境外支付（付款码支付）VSP552：境外支付（扫码支付）VSP553：境外支付（公众号支付）VSP561：中行全球支付（付款码支付）VSP562：中行全球支付（扫码支付）VSP563：中行全球支付（公众号支付）VSPL01：龙支付（付款码支付）VSPL02：龙支付（扫码支付）VSPL03：龙支付（公众号支付）VSP611：数字货币（付款码支付）VSP612：数字货币（扫码支付）VSP613：数字货币（公众号支付）VSP621：数字钱包（付款码支付）VSP622：数字钱包（扫码支付）VSP623：数字钱包（公众号支付））
        /// </summary>
        public String payTypeCode { get; set; }
        public String payTypeName { get; set; }
        /// <summary>
        /// 支付完成时间
        /// </summary>
        public String payTime { get; set; }


        /// <summary>
        /// 随机数
        /// </summary>
        public String randomStr { get; set; }
        /// <summary>
        /// 实付金额，包含平台补贴的优惠、商家设置的优惠；单位为分
        /// </summary>
        public String amount { get; set; }
        /// <summary>
        /// 补贴金额（兼容已删除的字段，将一直返回0）
        /// </summary>
        public String discountAmount { get; set; }
        /// <summary>
        /// 实收金额（兼容已删除的字段，将一直返回0）
        /// </summary>
        public String actualAmount { get; set; }
        /// <summary>
        /// 商家设置的优惠，扣减商户结算金额；单位为分
        /// </summary>
        public String merDiscountAmount { get; set; }
        /// <summary>
        /// 手续费（兼容已删除的字段，将一直返回0）
        /// </summary>
        public String fee { get; set; }
        /// <summary>
        /// 渠道返回数据：微信&公众号支付完成后，将返回用户标识openid，需要调用方保存（退款时需传入）
        /// </summary>
        public String chnlData { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public String sign { get; set; }
    }
    public class orderRefundResponse
    {
        public String code { get; set; }
        public String msg { get; set; }
        /// <summary>
        /// 支付业务数据
        /// </summary>
        public orderRefund data { get; set; }

    }
    /// <summary>
    /// 支付返回业务数据
    /// </summary>
    public class orderRefund 
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public String merCode { get; set; }
        /// <summary>
        /// 网关平台流水号
        /// </summary>
        public String orderNo { get; set; }
        /// <summary>
        /// 渠道流水号
        /// </summary>
        public String chnlTrxId { get; set; }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public String merOrderNo { get; set; }
        /// <summary>
        /// 第三方返回的交易流水号
        /// </summary>
        public String fourthOrderNo { get; set; }
        /// <summary>
        /// 订单状态（0处理中（正在上送交易）、1支付、2退款、3支付退款、4预授权、5预授权撤销、9支付失败（网关未处理）、F支付撤销、H支付取消（未上送交易）、K支付超时取消（未上送交易0、L退款失败（网关未处理）、M退款取消（未上送交易））
        /// </summary>
        public String orderStatus { get; set; }
        /// <summary>
        /// 30表示主扫（聚合码），32表示被扫（聚合码）
        /// </summary>
        public String orderType { get; set; }
        /// <summary>
        /// 错误信息描述
        /// </summary>
        public String errMsg { get; set; }
        /// <summary>
        /// 支付方式（支付方式（VSP501：微信支付（付款码支付）VSP502：微信支付（扫码支付）VSP503：微信支付（公众号支付）VSP511：支付宝支付（付款码支付）VSP512：支付宝支付（扫码支付）VSP513：支付宝支付（公众号支付）VSP521：壹钱包支付（付款码支付）VSP522：壹钱包支付（扫码支付）VSP523：壹钱包支付（公众号支付）VSP531：银联二维码支付（付款码支付）VSP532：银联二维码支付（扫码支付）VSP533：银联二维码支付（公众号支付）VSP541：翼支付（付款码支付）VSP542：翼支付（扫码支付）VSP543：翼支付（公众号支付）VSP551：境外支付（付款码支付）VSP552：境外支付（扫码支付）VSP553：境外支付（公众号支付）VSP561：中行全球支付（付款码支付）VSP562：中行全球支付（扫码支付）VSP563：中行全球支付（公众号支付）VSPL01：龙支付（付款码支付）VSPL02：龙支付（扫码支付）VSPL03：龙支付（公众号支付）VSP611：数字货币（付款码支付）VSP612：数字货币（扫码支付）VSP613：数字货币（公众号支付）VSP621：数字钱包（付款码支付）VSP622：数字钱包（扫码支付）VSP623：数字钱包（公众号支付））
        /// </summary>
        public String payTypeCode { get; set; }
        public String payTypeName { get; set; }
        /// <summary>
        /// 支付完成时间
        /// </summary>
        public String payTime { get; set; }


        /// <summary>
        /// 随机数
        /// </summary>
        public String randomStr { get; set; }

        /// <summary>
        /// 补贴金额（兼容已删除的字段，将一直返回0）
        /// </summary>
        public String discountAmount { get; set; }
        /// <summary>
        /// 实收金额（兼容已删除的字段，将一直返回0）
        /// </summary>
        public String actualAmount { get; set; }
        /// <summary>
        /// 商家设置的优惠，扣减商户结算金额；单位为分
        /// </summary>
        public String merDiscountAmount { get; set; }
        /// <summary>
        /// 手续费（兼容已删除的字段，将一直返回0）
        /// </summary>
        public String fee { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public String sign { get; set; }
    }

}
