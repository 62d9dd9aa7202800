/*
 * Builds, signs and sends scan-code payment requests (consume, cancel, refund, query) to one
 * configured endpoint. Each public method fills a request with the fixed merchant, terminal and
 * institution identifiers plus fresh local-time stamps, then passes it to SendRequest. SendRequest
 * signs the compact JSON of every field except the signature with SM2 over an SM3 digest, posts
 * the signed fields through the shared HTTP helper and maps the reply onto the typed response.
 */
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.PINGAN
{
    /// <summary>
    /// Holds one merchant and terminal configuration. Every request reuses the same identifiers and
    /// signing key.
    /// </summary>
    public class Api
    {
        private string api_url { get; set; }
        private string merchantId { get; set; }
        private string terminalId { get; set; }
        private string instCode { get; set; }
        private string certId { get; set; }
        /// <summary>
        /// Hex string of the SM2 private scalar d, read as base 16 by SmUtil when signing.
        /// </summary>
        private string priKey { get; set; }
        private string pubKey { get; set; }

        /// <summary>
        /// Stores the arguments as given. Nothing is checked here, so a bad key only fails at the
        /// first signing call.
        /// </summary>
        public Api(string _apiUrl, string _merchantId, string _terminalId, string _instCode, string _certId, string _priKey, string _pubKey)
        {
            this.api_url = _apiUrl;
            this.merchantId = _merchantId;
            this.terminalId = _terminalId;
            this.instCode = _instCode;
            this.certId = _certId;
            this.priKey = _priKey;
            this.pubKey = _pubKey;
        }

        /// <summary>
        /// 系统跟踪号（HHmmss）
        /// </summary>
        /// <returns></returns>
        private string GenerateSSN()
        {
            // Uses local time to the second, so two calls within one second return the same value,
            // such as "093015".
            return DateTime.Now.ToString("HHmmss");
        }

        /// <summary>
        /// 交易时间（yyyyMMddHHmmss）
        /// </summary>
        /// <returns></returns>
        private string GenerateDateTime()
        {
            // Each call reads the clock again, so two calls in one request can differ if a second
            // boundary passes between them.
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        private string SignRequest(string jsonData)
        {
            var digest = SmUtil.GenerateSM3Digest(jsonData);
            // The upper-case hex digest is what gets signed, with certId as the SM2 user
            // identifier. The result is Base64 of the 64-byte r||s form.
            return SmUtil.SignSm3WithSm2(digest, this.certId, this.priKey);
        }

        /// <summary>
        /// 消费(扫码枪)
        /// </summary>
        /// <returns></returns>
        public ConsumeResponse Consume(string ssn, string amount, string authCode, string ip, string orderId)
        {
            // The caller supplies the terminal serial number here. The other methods generate
            // their own.
            ConsumeRequest request = new ConsumeRequest
            {
                sTransClass = "9901",
                sServiceDistinctCode = "01",
                sTransmsnDateTime = this.GenerateDateTime(),
                sTermSSN = ssn,
                sCardAccptrId = merchantId,
                sCardAccptrTermnlId = terminalId,
                sFwdInstIdCode = instCode,
                sAmtTrans = amount.PadLeft(12, '0'),
                sCurrcyCodeTrans = "156",
                sMchtIp = ip,
                sAuthCode = authCode,
                sOutOrderNo=orderId,
                sTranLogTraceNo = instCode + merchantId + terminalId + GenerateSSN()+ GenerateDateTime(),
                sEncryptFlag = "1",
                sSigncertID = this.certId
            };

            // orderId is passed only for logging by the HTTP helper.
            return this.SendRequest<ConsumeRequest, ConsumeResponse>(request, "消费", orderId);
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <returns></returns>
        public BaseResponse Cancel(string amount, string origDateTime, string origSSN, string retrivlRefNum, string authCode)
        {
            CancelRequest request = new CancelRequest
            {
                sTransClass = "9903",
                sServiceDistinctCode = "01",
                sTransmsnDateTime = this.GenerateDateTime(),
                sTermSSN = GenerateSSN(),
                sCardAccptrId = merchantId,
                sCardAccptrTermnlId = terminalId,
                sFwdInstIdCode = instCode,
                sAmtTrans = amount.PadLeft(12, '0'),
                sCurrcyCodeTrans = "156",
                sOrigDataElemts = origDateTime + origSSN,
                sRetrivlRefNum = retrivlRefNum,
                sAuthCode = authCode,
                sTranLogTraceNo = instCode + merchantId + terminalId + GenerateSSN() + GenerateDateTime(),
                sEncryptFlag = "1",
                sSigncertID = this.certId
            };

            return this.SendRequest<CancelRequest, BaseResponse>(request, "撤销", retrivlRefNum);
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <returns></returns>
        public BaseResponse Refund(string amount, string origDate, string retrivlRefNum, string order_id)
        {
            RefundRequest request = new RefundRequest
            {
                sTransClass = "9911",
                sServiceDistinctCode = "01",
                sTransmsnDateTime = this.GenerateDateTime(),
                sTermSSN = this.GenerateSSN(),
                sCardAccptrId = merchantId,
                sCardAccptrTermnlId = terminalId,
                sFwdInstIdCode = instCode,
                sAmtTrans = amount.PadLeft(12, '0'),
                sCurrcyCodeTrans = "156",
                sOrigDataElemts = origDate,
                sInquiryMod = "1",
                sTranLogTraceNo = instCode + merchantId + terminalId + GenerateSSN() + GenerateDateTime(),
                sEncryptFlag = "1",
                sSigncertID = this.certId,
                sChnOrderNo = retrivlRefNum,
                sOutOrderNo = order_id
            };

            return this.SendRequest<RefundRequest, BaseResponse>(request, "退款", order_id);
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public QueryResponse Query(string origDateTime, string orderid, string orderssn)
        {
            QueryRequest request = new QueryRequest
            {
                sTransClass = "9912",
                sServiceDistinctCode = "01",
                sTransmsnDateTime = this.GenerateDateTime(),
                sTermSSN = this.GenerateSSN(),
                sCardAccptrId = merchantId,
                sCardAccptrTermnlId = terminalId,
                sFwdInstIdCode = instCode,
                sOrigDataElemts = origDateTime + orderssn,
                sTranLogTraceNo = instCode + merchantId + terminalId + GenerateSSN() + GenerateDateTime(),
                sEncryptFlag = "1",
                sInquiryMod = "1",
                sOrgOutOrderNo = orderid,
                sSigncertID = this.certId
            };

            return this.SendRequest<QueryRequest, QueryResponse>(request, "查询", orderid);
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        private TResponse SendRequest<TRequest, TResponse>(TRequest request, string operationName, string orderId) where TRequest : BaseRequest where TResponse : BaseResponse
        {
            // Serialises first so the signature covers the same field names and values that are
            // sent.
            var obj = JObject.Parse(JsonConvert.SerializeObject(request));
            // Drops sSignature so that field is not part of the signed text.
            obj.Remove("sSignature");
            // Compact JSON with no whitespace. Any change to formatting or field order changes the
            // digest and the signature.
            var jsonData = obj.ToString(Formatting.None);
            // The signature is set on the request object after hashing, so the sent data carries
            // it alongside the signed fields.
            request.sSignature = this.SignRequest(jsonData);
            var data = Common.DictionaryHelper.GetDictionary(request, false, false);
            var responseData = PayBLL._Base.HttpLogHelper.ExecuteRequest<Dictionary<string, object>>("PINGAN", operationName, orderId, this.api_url, data);
            // The response dictionary is re-serialised and read back into TResponse, so fields are
            // matched by JSON name.
            return JsonConvert.DeserializeObject<TResponse>(JsonConvert.SerializeObject(responseData));
        }
    }

    /// <summary>
    /// Common fields of all requests. Subtypes add the transaction-specific fields, and SendRequest
    /// depends on this base for signing.
    /// </summary>
    public class BaseRequest
    {
        public string sTransClass { get; set; }
        public string sServiceDistinctCode { get; set; }
        public string sTransmsnDateTime { get; set; }
        public string sTermSSN { get; set; }
        public string sCardAccptrId { get; set; }
        public string sCardAccptrTermnlId { get; set; }
        public string sFwdInstIdCode { get; set; }
        public string sTranLogTraceNo { get; set; }
        public string sEncryptFlag { get; set; }
        public string sSigncertID { get; set; }
        /// <summary>
        /// Stays unset until SendRequest fills it after computing the signature over the other
        /// fields.
        /// </summary>
        public string sSignature { get; set; }
    }
}
