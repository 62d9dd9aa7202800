/*
 * Converts between 32-bit unsigned integers and four bytes in big-endian order, most significant
 * byte first; for example, the bytes 01 02 03 04 read as 0x01020304.
 */
namespace ZalsaRio.common.util
{
	public static class Pack
	{
		public static uint BigEndianToInt(byte[] bs, int off)
		{
			uint num = (uint)((int)bs[off++] << 24);
			num |= (uint)(((int)bs[off++] & 0xFF) << 16);
			num |= (uint)((int)bs[off++] & 0xFF) << 8;
			return num | ((uint)bs[off] & 0xFFu);
		}

		/// <summary>
		/// Writes each value at offset 4 × index, so bs needs at least 4 × ns.Length bytes.
		/// </summary>
		public static void IntToBigEndian(uint[] ns, byte[] bs)
		{
			if (ns == null)
			{
				throw new global::System.ArgumentNullException("ns");
			}
			int index = 0;
			int offset = 0;
			while (index < ns.Length)
			{
				Pack.IntToBigEndian(ns[index], bs, offset);
				index++;
				offset += 4;
			}
		}

		public static void IntToBigEndian(uint n, byte[] bs, int off)
		{
			bs[off++] = (byte)(n >> 24);
			bs[off++] = (byte)(n >> 16);
			bs[off++] = (byte)(n >> 8);
			bs[off] = (byte)n;
		}
	}
}
