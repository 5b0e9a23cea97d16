/*
 * Keeps a long in memory as two 32-bit halves, each encrypted through CryptSimple with its own
 * random key and a rotation of SHIFT bits. The setter splits and encrypts, and the getter decrypts
 * and joins.
 */
using System;

namespace QuavoNor
{
	/// <summary>
	/// 難読化long. Each half is kept encrypted with a key of its own (CryptSimple).
	/// </summary>
	[Serializable]
	public class CryptLong : ICryptType<long>
	{
		private const int SHIFT = 11;

		private int keyLow;
		private int keyHigh;
		private int dataLow;
		private int dataHigh;

		public CryptLong()
		{
			this.keyLow = Random.Shared.Next();
			this.keyHigh = Random.Shared.Next();
			this.value = 0;
		}

		public long value
		{
			get
			{
				uint low = (uint)CryptSimple.DecryptInt(this.dataLow, this.keyLow, SHIFT);
				uint high = (uint)CryptSimple.DecryptInt(this.dataHigh, this.keyHigh, SHIFT);
				// low is unsigned, so widening it to ulong adds no sign bits over the high word.
				return (long)(((ulong)high << 32) | low);
			}
			set
			{
				this.dataLow = CryptSimple.EncryptInt((int)(value & 0xFFFFFFFFL), this.keyLow, SHIFT);
				this.dataHigh = CryptSimple.EncryptInt((int)(value >> 32), this.keyHigh, SHIFT);
			}
		}
	}
}
