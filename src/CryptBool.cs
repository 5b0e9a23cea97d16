using System;

namespace QuavoNor
{
	/// <summary>
	/// 難読化bool. Kept as an encrypted int (CryptSimple): any odd plain value is true.
	/// </summary>
	[Serializable]
	public class CryptBool : ICryptType<bool>
	{
		private const int SHIFT = 3;

		private int key;
		private int data;

		public CryptBool()
		{
			this.key = Random.Shared.Next();
			this.value = false;
		}

		public bool value
		{
			get { return (CryptSimple.DecryptInt(this.data, this.key, SHIFT) & 1) != 0; }
			set { this.data = CryptSimple.EncryptInt(value ? 1 : 0, this.key, SHIFT); }
		}
	}
}
