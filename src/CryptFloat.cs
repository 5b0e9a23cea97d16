using System;

namespace QuavoNor
{
	/// <summary>
	/// 難読化float. The bits of the value are kept encrypted with a key of its own (CryptSimple).
	/// </summary>
	[Serializable]
	public class CryptFloat : ICryptType<float>
	{
		private const int SHIFT = 13;

		private int key;
		private int data;

		public CryptFloat()
		{
			this.key = Random.Shared.Next();
			this.value = 0f;
		}

		public float value
		{
			get { return BitConverter.Int32BitsToSingle(CryptSimple.DecryptInt(this.data, this.key, SHIFT)); }
			set { this.data = CryptSimple.EncryptInt(BitConverter.SingleToInt32Bits(value), this.key, SHIFT); }
		}
	}
}
