using System;

namespace QuavoNor
{
	/// <summary>
	/// 難読化int. The value is kept encrypted with a key of its own (CryptSimple).
	/// </summary>
	[Serializable]
	public class CryptInt : ICryptType<int>
	{
		private const int SHIFT = 7;

		private int key;
		private int data;

		public CryptInt()
		{
			this.key = Random.Shared.Next();
			this.value = 0;
		}

		public int value
		{
			get { return CryptSimple.DecryptInt(this.data, this.key, SHIFT); }
			set { this.data = CryptSimple.EncryptInt(value, this.key, SHIFT); }
		}
	}
}
