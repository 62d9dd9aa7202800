/*
 * Pairs a data-contract business-content class holding two string fields with a request class for
 * a statement detail query. The request sets its service URL in the constructor, uses POST without
 * encryption, and names its response and content types as strings resolved at runtime, so renaming
 * those classes means editing the strings.
 */
using System;
using System.Runtime.Serialization;

namespace sdk_cop
{
	/**
	* biz content
	*/
	[DataContract]
	public class CardbusinessMercintstatmentStatementdetailqueryRequestV1Biz : BizContent
	{
		[DataMember]
		private string IN;
		[DataMember]
		private string pub;

		public string getIN() {
			return IN;
		}
		public void setIN(string IN) {
			this.IN = IN;
		}

		public string getPUB() {
			return pub;
		}
		public void setPUB(string pub) {
			this.pub = pub;
		}
	}

	public class CardbusinessMercintstatmentStatementdetailqueryRequestV1 : AbstractIcbcRequest<BaseResponse>
	{
		public override Type getResponseClass() {
			// This overload returns null instead of throwing when the name does not resolve.
			return Type.GetType("sdk_cop.BaseResponse");
		}

		public CardbusinessMercintstatmentStatementdetailqueryRequestV1(){
			setServiceUrl("https://gw.open.icbc.com.cn/api/cardbusiness/mercintstatment/statementdetailquery/V1");
		}

		public override bool isNeedEncrypt() {
			return false;
		}

		public override string getMethod(){
			return "POST";
		}

		public override Type getBizContentClass(){
			// Throws if the type is missing and matches the name ignoring case.
			return Type.GetType("sdk_cop.CardbusinessMercintstatmentStatementdetailqueryRequestV1Biz", true, true);
		}

		[DataContract]
		public class QrcodePayRequestV2Biz : BizContent
		{
			[DataMember]
			private string mer_id;
		}
	}
}
