/*
 * Keeps one shared static list of IcbcConstants names for common request parameters, such as sign,
 * app id, timestamp and message id.
 */
using System.Collections.Generic;

namespace sdk_cop
{
	internal class HttpRequestParamsUtils
	{
		public static List<string> apiParamNames = new List<string>() { IcbcConstants.SIGN, IcbcConstants.APP_ID,
			IcbcConstants.SIGN_TYPE, IcbcConstants.CHARSET, IcbcConstants.FORMAT,
			IcbcConstants.ENCRYPT_TYPE, IcbcConstants.TIMESTAMP, IcbcConstants.MSG_ID };
	}
}
