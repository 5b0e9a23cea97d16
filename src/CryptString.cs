using System;

namespace QuavoNor
{
	/// <summary>
	/// 難読化string. The characters are kept XORed with a key of its own; null stays null.
	/// </summary>
	[Serializable]
	public class CryptString : ICryptType<string>
	{
		private char key;
		private char[] data;

		public CryptString()
		{
			this.key = (char)Random.Shared.Next(1, char.MaxValue);
			this.data = null;
		}

		public string value
		{
			get
			{
				if (this.data == null)
				{
					return null;
				}
				char[] plain = new char[this.data.Length];
				for (int i = 0; i < plain.Length; i++)
				{
					plain[i] = (char)(this.data[i] ^ this.key);
				}
				return new string(plain);
			}
			set
			{
				if (value == null)
				{
					this.data = null;
					return;
				}
				this.data = new char[value.Length];
				for (int i = 0; i < value.Length; i++)
				{
					this.data[i] = (char)(value[i] ^ this.key);
				}
			}
		}
	}
}
