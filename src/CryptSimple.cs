namespace QuavoNor
{
	/// <summary>
	/// 簡易暗号化. EncryptInt rotates the bits left by shift and XORs the key; DecryptInt undoes it
	/// for the same key and shift.
	/// </summary>
	public static class CryptSimple
	{
		public static int EncryptInt(int value, int key, int shift)
		{
			return (int)(rotateLeft((uint)value, shift) ^ (uint)key);
		}

		public static int DecryptInt(int value, int key, int shift)
		{
			return (int)rotateLeft((uint)value ^ (uint)key, 32 - (shift & 31));
		}

		private static uint rotateLeft(uint value, int shift)
		{
			shift &= 31;
			if (shift == 0)
			{
				return value;
			}
			return (value << shift) | (value >> (32 - shift));
		}
	}
}
