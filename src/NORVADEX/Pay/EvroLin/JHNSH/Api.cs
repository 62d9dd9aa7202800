/*
 * Wraps one payment channel's HTTP API: each public method checks its request and hands it to
 * Execute. Execute serializes the request to JSON, AES-encrypts it with open_key, signs the
 * ciphertext with a timestamp, and POSTs open_id, timestamp, data and sign. It then checks the
 * response signature, maps a nonzero errcode to a failed ApiResult, and decrypts and deserializes
 * data into the typed result. An instance holds only its three trimmed, read-only settings and
 * builds a fresh cipher on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Common;
using Common.Enums;
using Newtonsoft.Json;
using PayBLL._Base;
using PayBLL.TaoTaoGu.Model;

namespace NORVADEX.Pay.EvroLin.JHNSH
{
	/// <summary> JHNSH 渠道 API </summary>
	public class Api
	{
		/// <summary>
		/// Channel tag passed to every logged request so log entries for this channel can be told
		/// apart.
		/// </summary>
		private static readonly string LogTag = Enum_ChannelType.JHNSH.ToString();

		private readonly string api_url;
		private readonly string open_id;
		/// <summary>
		/// open_key does two jobs: its UTF-8 bytes are the AES key, and it is appended, unsent, to
		/// the signature source in both directions.
		/// </summary>
		private readonly string open_key;

		public Api(string apiUrl, string openId, string openKey)
		{
			if (string.IsNullOrWhiteSpace(apiUrl))
			{
				throw new ArgumentException("接口地址不能为空", nameof(apiUrl));
			}
			if (string.IsNullOrWhiteSpace(openId))
			{
				throw new ArgumentException("open_id 不能为空", nameof(openId));
			}
			if (string.IsNullOrWhiteSpace(openKey))
			{
				throw new ArgumentException("open_key 不能为空", nameof(openKey));
			}
			// The byte count, not the character count, is checked on the trimmed value, so the
			// stored key always gives a 32-byte AES-256 key; a key with multi-byte characters
			// fails here even if it has 32 characters.
			if (Encoding.UTF8.GetByteCount(openKey.Trim()) != 32)
			{
				throw new ArgumentException("open_key 必须为32位字符串（对应 AES-256），当前：" + Encoding.UTF8.GetByteCount(openKey.Trim()) + "位", nameof(openKey));
			}
			this.api_url = apiUrl.Trim();
			this.open_id = openId.Trim();
			this.open_key = openKey.Trim();
		}

		/// <summary> 获取支付方式列表 /paylist </summary>
		public ApiResult<List<PayListData>> PayList(PayListRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}
			return Execute<List<PayListData>>("获取支付方式列表", open_id, "/paylist", request);
		}

		/// <summary> 商户下单 /payorder </summary>
		public ApiResult<OrderData> PayOrder(PayOrderRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}
			return Execute<OrderData>("支付", request.out_no, "/payorder", request);
		}

		/// <summary> 查询付款状态 /paystatus </summary>
		public ApiResult<OrderData> QueryPayStatus(PayStatusRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}
			// The merchant number is preferred for logging; the platform order number is used only
			// when out_no is blank. Both stay in the request body either way.
			string trackingNo = string.IsNullOrWhiteSpace(request.out_no) ? request.ord_no : request.out_no;
			return Execute<OrderData>("查询付款状态", trackingNo, "/paystatus", request);
		}

		/// <summary> 取消订单 /paycancel </summary>
		public ApiResult<CancelData> PayCancel(PayCancelRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}
			string trackingNo = string.IsNullOrWhiteSpace(request.out_no) ? request.ord_no : request.out_no;
			return Execute<CancelData>("取消订单", trackingNo, "/paycancel", request);
		}

		/// <summary> 发起退款 /payrefund </summary>
		public ApiResult<RefundData> PayRefund(PayRefundRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}
			return Execute<RefundData>("退款", request.refund_out_no, "/payrefund", request);
		}

		private ApiResult<TData> Execute<TData>(string operationName, string trackingNo, string path, object request)
		{
			string plainData = JsonConvert.SerializeObject(Common.DictionaryHelper.GetDictionary<object>(request, false, true));
			string encryptedData = AesEncrypt(plainData);
			string timestamp = GetUnixTimestampSeconds();
			// The signature covers the hex ciphertext, not the plain JSON, so the server can check
			// it before decrypting.
			string sign = BuildSign(encryptedData, timestamp);

			// 请求参数：open_id、timestamp、data、sign
			Dictionary<string, object> param = new Dictionary<string, object>
			{
				{"open_id", this.open_id},
				{"timestamp", timestamp},
				{"data", encryptedData},
				{"sign", sign},
			};

			// An HTTP error whose body still parses as a BaseResponse is treated like a normal
			// reply, so the server's errcode and msg reach the caller instead of a bare
			// WebException.
			BaseResponse response = ExecuteWithErrorBodyFallback(() => HttpLogHelper.ExecuteRequest<BaseResponse>(
				LogTag,
				operationName,
				trackingNo,
				BuildUrl(path),
				param,
				null,
				null,
				HttpMethodEnums.Post,
				ContentType.Json));

			if (response == null)
			{
				throw new Exception("接口未返回数据");
			}

			// Verification runs before the errcode check, so an error reply that carries data must
			// also be correctly signed. A reply with empty data skips verification.
			VerifyResponseSign(response);

			if (response.errcode != 0)
			{
				return ApiResult<TData>.Fail(response.errcode, response.msg);
			}

			if (string.IsNullOrWhiteSpace(response.data))
			{
				throw new Exception("接口返回数据为空");
			}

			// Decryption or JSON errors here propagate as exceptions rather than becoming a failed
			// ApiResult.
			TData responseData = JsonConvert.DeserializeObject<TData>(AesDecrypt(response.data));
			return ApiResult<TData>.Ok(responseData);
		}

		/// <summary> 根据入参/出参 data 加密后的密文生成签名 </summary>
		private string BuildSign(string cipherData, string timestamp)
		{
			// Ordinal sorting fixes the join order as data, open_id, open_key, timestamp, because
			// "open_id" sorts before "open_key" ('i' < 'k').
			SortedDictionary<string, string> dict = new SortedDictionary<string, string>(StringComparer.Ordinal)
			{
				{"open_id", open_id},
				{"timestamp", timestamp},
				{"data", cipherData},
				{"open_key", open_key},
			};

			string source = string.Join("&", dict.Select(kv => kv.Key + "=" + kv.Value));
			// SHA-1 gives 40 uppercase hex characters, which are lowercased before MD5. The final
			// MD5 hex is lowercased, giving 32 characters.
			return Md5(Sha1(source).ToLower()).ToLower();
		}

		private void VerifyResponseSign(BaseResponse response)
		{
			if (string.IsNullOrWhiteSpace(response.data))
			{
				return;
			}
			if (string.IsNullOrWhiteSpace(response.sign))
			{
				throw new Exception("验签错误");
			}

			// The response source joins in the order data, errcode, msg, open_key, timestamp. A
			// null msg signs as an empty string, and numbers use invariant formatting so the
			// locale cannot change the text.
			SortedDictionary<string, string> dict = new SortedDictionary<string, string>(StringComparer.Ordinal)
			{
				{"errcode", response.errcode.ToString(CultureInfo.InvariantCulture)},
				{"msg", response.msg ?? string.Empty},
				{"data", response.data},
				{"open_key", open_key},
				{"timestamp", response.timestamp.ToString(CultureInfo.InvariantCulture)},
			};

			string source = string.Join("&", dict.Select(kv => kv.Key + "=" + kv.Value));
			string expected = Md5(Sha1(source).ToLower()).ToLower();
			// The comparison ignores case, so an uppercase signature from the server still matches
			// the lowercase one computed here.
			if (!string.Equals(response.sign, expected, StringComparison.OrdinalIgnoreCase))
			{
				throw new Exception("验签错误");
			}
		}

		/// <summary> AES加密：取 open_key 的UTF8字节作为密钥（32字节→AES-256），ECB+PKCS7，输出大写Hex </summary>
		private string AesEncrypt(string plainText)
		{
			if (string.IsNullOrEmpty(plainText))
			{
				throw new ArgumentException("待加密报文不能为空", nameof(plainText));
			}
			using (RijndaelManaged rijndaelCipher = new RijndaelManaged())
			{
				rijndaelCipher.Key = Encoding.UTF8.GetBytes(open_key);
				rijndaelCipher.Mode = CipherMode.ECB;
				rijndaelCipher.Padding = PaddingMode.PKCS7;
				byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
				// PKCS7 pads to a multiple of 16 bytes, so 20 bytes of JSON become 32 cipher bytes
				// and 64 uppercase hex characters.
				return ByteToHexStr(rijndaelCipher.CreateEncryptor().TransformFinalBlock(plainBytes, 0, plainBytes.Length));
			}
		}

		/// <summary> AES解密：输入Hex，密钥取 open_key 的UTF8字节 </summary>
		private string AesDecrypt(string cipherText)
		{
			if (string.IsNullOrEmpty(cipherText))
			{
				throw new ArgumentException("待解密报文不能为空", nameof(cipherText));
			}
			using (RijndaelManaged rijndaelCipher = new RijndaelManaged())
			{
				rijndaelCipher.Key = Encoding.UTF8.GetBytes(open_key);
				rijndaelCipher.Mode = CipherMode.ECB;
				rijndaelCipher.Padding = PaddingMode.PKCS7;
				// The hex text must come from the same encoding as AesEncrypt produces; bad
				// padding or a wrong key throws from TransformFinalBlock.
				byte[] encryptedData = HexStrToByte(cipherText);
				byte[] plainBytes = rijndaelCipher.CreateDecryptor().TransformFinalBlock(encryptedData, 0, encryptedData.Length);
				return Encoding.UTF8.GetString(plainBytes);
			}
		}

		private string BuildUrl(string path)
		{
			// Exactly one slash joins the parts, so "a/" with "/paylist" and "a" with "paylist"
			// both give "a/paylist".
			return this.api_url.TrimEnd('/') + "/" + path.TrimStart('/');
		}

		/// <summary> 10位Unix时间戳（秒级，UTC） </summary>
		private static string GetUnixTimestampSeconds()
		{
			DateTime unixStart = new DateTime(1970, 1, 1);
			// Subtracting the epoch from UtcNow gives seconds since 1970 UTC, and the cast drops
			// the fraction, giving a 10-digit value for current dates.
			long timestamp = (long)(DateTime.UtcNow - unixStart).TotalSeconds;
			return timestamp.ToString(CultureInfo.InvariantCulture);
		}

		private static string ByteToHexStr(byte[] bytes)
		{
			StringBuilder builder = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
			{
				builder.Append(b.ToString("X2"));
			}
			return builder.ToString();
		}

		private static byte[] HexStrToByte(string str)
		{
			// An odd-length string silently drops its last character, and a non-hex pair makes
			// Convert.ToByte throw FormatException.
			byte[] buffer = new byte[str.Length / 2];
			for (int i = 0; i < buffer.Length; i++)
			{
				buffer[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
			}
			return buffer;
		}

		private static string Sha1(string str)
		{
			byte[] input = Encoding.UTF8.GetBytes(str);
			byte[] hash = SHA1.Create().ComputeHash(input);
			StringBuilder builder = new StringBuilder();
			foreach (byte b in hash)
			{
				builder.Append(b.ToString("X2"));
			}
			return builder.ToString();
		}

		private static string Md5(string str)
		{
			byte[] input = Encoding.UTF8.GetBytes(str);
			byte[] hash = MD5.Create().ComputeHash(input);
			StringBuilder builder = new StringBuilder();
			foreach (byte b in hash)
			{
				builder.Append(b.ToString("X2"));
			}
			return builder.ToString();
		}

		private static TResponse ExecuteWithErrorBodyFallback<TResponse>(Func<TResponse> requestAction)
		{
			try
			{
				return requestAction();
			}
			catch (System.Net.WebException ex)
			{
				// Only a body stored in the exception's Data under "ResponseBody" is used; without
				// one, the original exception is rethrown.
				string responseBody = ex.Data.Contains("ResponseBody") ? ex.Data["ResponseBody"] as string : null;
				if (!string.IsNullOrWhiteSpace(responseBody))
				{
					try
					{
						TResponse response = JsonConvert.DeserializeObject<TResponse>(responseBody);
						if (response != null)
						{
							return response;
						}
					}
					catch (Exception)
					{
					}
				}
				// A bare throw keeps the original stack trace when the body is missing, fails to
				// parse, or parses to null.
				throw;
			}
		}
	}
}
