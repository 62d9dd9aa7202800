namespace NORVADEX.Pay.EvroLin.JHNSH
{
	/// <summary> 接口公共应答：errcode 为 0 时成功，data 为 AES 加密后的业务数据，sign 为应答签名 </summary>
	public class BaseResponse
	{
		public int errcode { get; set; }

		public string msg { get; set; }

		public string data { get; set; }

		public string sign { get; set; }

		public long timestamp { get; set; }
	}
}
