using System;
using System.Text;

namespace dotNetBase
{
	/// <summary>
	/// Standard CRC-32 (reflected polynomial 0xEDB88320), as used by Result codes and resource
	/// facility numbers. The checksum of the bytes of "123456789" is 0xCBF43926.
	/// </summary>
	public class Crc32
	{
		private static uint[] mTable = MakeTable();
		private uint mCrc = 0xFFFFFFFF;

		/// <summary>
		/// Adds the bytes to the running checksum.
		/// </summary>
		public void Update(byte[] data)
		{
			foreach (byte b in data)
				mCrc = mTable[(mCrc ^ b) & 0xFF] ^ (mCrc >> 8);
		}

		/// <summary>
		/// The checksum of all the bytes added so far.
		/// </summary>
		public uint GetValue()
		{
			return mCrc ^ 0xFFFFFFFF;
		}

		/// <summary>
		/// The UTF-8 bytes of a string, to pass to Update.
		/// </summary>
		public static byte[] GetBytes(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}

		private static uint[] MakeTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
					c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
				table[i] = c;
			}
			return table;
		}
	}
}
