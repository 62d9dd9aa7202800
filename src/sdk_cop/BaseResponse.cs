/*
 * Holds a returned payload with its signature, plus an empty IcbcResponse type.
 */
namespace sdk_cop
{
	public class BaseResJson
	{
		/*
		 * 返回数据
		 */
		public object response_biz_content { get; set; }

		/*
		 * 签名
		 */
		public string sign { get; set; }
	}

	public class BaseResponse : IcbcResponse
	{
	}
}
