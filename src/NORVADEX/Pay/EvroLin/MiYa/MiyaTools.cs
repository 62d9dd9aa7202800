/*
 * Builds signed request parameters for a payment call and sends them over HTTP. GetSign sorts the
 * parameters, joins the non-empty ones, appends the secret and returns an uppercase MD5 digest.
 * ToXml wraps the parameters in elements under a named root, and Post sends that XML and returns
 * the reply text. The remaining classes are plain goods and discount records.
 */
namespace NORVADEX.Pay.EvroLin.MiYa
{
	using NORVADEX.Pay.EvroLin.NoPay;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Web.Security;
	using System.Configuration;

	public class MiYaTools
	{
		public string GetSign(Dictionary<string, string> paramlst, string appsecret)
		{
			// Sorting by key fixes the order the digest covers, so the same parameters give the
			// same signature whatever order the dictionary holds them in.
			IOrderedEnumerable<KeyValuePair<string, string>> source = from objDic in paramlst
			orderby objDic.Key
			select objDic;
			StringBuilder builder = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in source)
			{
				string key = pair.Key;
				string value = pair.Value;
				// Empty values are left out of the signed string, but a null value passes this
				// test and appends "key=&".
				if (value != string.Empty)
				{
					builder.Append(key + "=" + value + "&");
				}
			}
			// For {b="2", a="1"} and secret s this builds "&a=1&b=2&KEY=s".
			string text = "&" + builder.ToString() + "KEY=" + appsecret;
			// The logged copy masks the secret.
			NoPay.Submit.Log("QQPayDegParamsSign", "&" + builder.ToString() + "KEY=***");
			return GetMD5(text).ToUpper();
		}

		public string ToXml(Dictionary<string, string> paramlst, string jName)
		{
			StringBuilder builder = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in paramlst)
			{
				string key = pair.Key;
				string value = pair.Value;
				if (value != string.Empty)
				{
					// Values are XML-escaped, but keys and jName are inserted as given.
					builder.Append(string.Format("<{0}>{1}</{0}>", key, System.Security.SecurityElement.Escape(value)));
				}
			}
			return ("<" + jName + ">" + builder.ToString() + "</" + jName + ">");
		}

		private string GetMD5(string myString)
		{
			if (string.IsNullOrEmpty(myString))
			{
				return "";
			}
			string str = FormsAuthentication.HashPasswordForStoringInConfigFile(myString, "md5");
			if (str.Length <= 0)
			{
				return "";
			}
			return str;
		}

		public string Post(string url, string xml)
		{
			string str = "";
			StreamWriter writer = null;
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
			int timeout = 20;
			try
			{
				// A missing or non-numeric TimeOut setting leaves the 20-second default.
				timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
			}
			catch
			{
			}
			// Seconds become milliseconds, e.g. 20 gives 20000.
			webRequest.Timeout = timeout * 0x3e8;
			webRequest.Method = "POST";
			webRequest.ContentType = "text/xml";
			try
			{
				writer = new StreamWriter(webRequest.GetRequestStream());
				writer.Write(xml);
			}
			catch (Exception exception)
			{
				// A failure while writing returns the exception message in place of reply text.
				return exception.Message;
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}
			}
			// Errors while getting or reading the response are not caught here and reach the
			// caller.
			using (StreamReader reader = new StreamReader(webRequest.GetResponse().GetResponseStream()))
			{
				str = reader.ReadToEnd();
				reader.Close();
			}
			return str;
		}
	}

	public class PostGood
	{
		public string goods_id { get; set; }

		public string goods_name { get; set; }

		public string price { get; set; }

		public string quantity { get; set; }
	}

	public class MiyPostGood
	{
		public string goodsId { get; set; }

		public string goodsName { get; set; }

		public string price { get; set; }

		public int quantity { get; set; }
	}

	public class DiscountGood
	{
		public string goods_id { get; set; }

		public string goods_name { get; set; }

		public decimal discount_amount { get; set; }

		public string voucher_id { get; set; }
	}
}
