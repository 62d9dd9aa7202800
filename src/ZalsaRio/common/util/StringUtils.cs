/*
 * Converts between bytes, UTF-8 text and hex strings, and renders BouncyCastle big integers as
 * fixed-width uppercase hex.
 */
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Math;

namespace ZalsaRio.common.util
{
	public static class StringUtils
	{
		public static string Bytes2Hex(byte[] bytes)
		{
			return BitConverter.ToString(bytes, 0).Replace("-", string.Empty).ToUpper();
		}

		/// <summary>
		/// Reads two characters per byte, so a trailing odd character is ignored and a non-hex pair
		/// throws FormatException; "0A1F" gives {0x0A, 0x1F}.
		/// </summary>
		public static byte[] Hex2Bytes(string hex)
		{
			byte[] result = new byte[hex.Length / 2];
			for (int i = 0; i < result.Length; i++)
			{
				int value = Convert.ToInt32(hex.Substring(i * 2, 2), 16);
				result[i] = (byte)value;
			}
			return result;
		}

		public static byte[] Str2Bytes(string str)
		{
			return Encoding.UTF8.GetBytes(str);
		}

		public static string Bytes2Str(byte[] bytes)
		{
			return Encoding.UTF8.GetString(bytes);
		}

		/// <summary>
		/// Pads the hex digits on the left with '0' (byte 48) up to length characters, or keeps
		/// only the last length digits when there are more; 255 with length 4 gives "00FF".
		/// </summary>
		public static string BigIntegerToHex(BigInteger bigInteger, int length)
		{
			byte[] result = new byte[length];
			byte[] hexBytes = StringUtils.Str2Bytes(bigInteger.ToString(16));
			for (int i = 0; i < length; i++)
			{
				int index = hexBytes.Length - i - 1;
				if (index < 0)
				{
					result[length - i - 1] = 48;
				}
				else
				{
					result[length - i - 1] = hexBytes[index];
				}
			}
			return StringUtils.Bytes2Str(result).ToUpper();
		}

		/// <summary>
		/// Skips any non-hex character. With an odd digit count the first byte holds a single
		/// digit, so "ABC" yields {0x0A, 0xBC}.
		/// </summary>
		public static byte[] FromHexString(string s)
		{
			char[] chars = s.ToUpper().ToCharArray();
			int count = chars.Count((char t) => (t >= '0' && t <= '9') || (t >= 'A' && t <= 'F'));
			byte[] result = new byte[(count + 1) >> 1];
			int position = count & 1;
			foreach (char c in chars)
			{
				if (c >= '0' && c <= '9')
				{
					result[position >> 1] <<= 4;
					result[position >> 1] |= (byte)(c - 48);
				}
				else
				{
					if (c < 'A' || c > 'F')
					{
						continue;
					}
					result[position >> 1] <<= 4;
					result[position >> 1] |= (byte)(c - 65 + 10);
				}
				position++;
			}
			return result;
		}
	}
}
