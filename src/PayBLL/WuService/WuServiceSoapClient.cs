/*
 * Sends card transactions to a remote SOAP service. The constructor reads the endpoint and an
 * optional timeout from appSettings. VellelixPos sends the header string plus the four ref
 * strings, then writes the service's returned values back into those same arguments.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace PayBLL.WuService
{
    /// <summary>
    /// 卡服务（WuService）的SOAP客户端；服务地址取 appSettings 的 WuServiceUrl
    /// </summary>
    [WebServiceBinding(Name = "WuServiceSoap", Namespace = "http://tempuri.org/")]
    public class WuServiceSoapClient : SoapHttpClientProtocol
    {
        public WuServiceSoapClient()
        {
            this.Url = ConfigurationManager.AppSettings["WuServiceUrl"];
            int timeout;
            if (int.TryParse(ConfigurationManager.AppSettings["TimeOut"], out timeout))
            {
                // TimeOut is read as seconds, and Timeout expects milliseconds, so a setting of 30
                // becomes 30000. A missing or non-numeric setting keeps the default.
                this.Timeout = timeout * 1000;
            }
        }

        /// <summary>
        /// 卡交易：报文头、卡信息、账户信息均为加密串；返回0为成功，errmsg为错误说明
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/VellelixPos", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int VellelixPos(string hdrXml, ref string cardInfoXml, ref string accInfoXml, ref string integralInfo, ref string errmsg)
        {
            // Invoke returns the method's return value at index 0 and the ref parameters after it
            // in declared order, and the casts below rely on that order.
            object[] results = this.Invoke("VellelixPos", new object[] { hdrXml, cardInfoXml, accInfoXml, integralInfo, errmsg });
            cardInfoXml = (string)results[1];
            accInfoXml = (string)results[2];
            integralInfo = (string)results[3];
            errmsg = (string)results[4];
            return (int)results[0];
        }
    }
}
