/*
 * Holds a Vector3 as three ints: each component is multiplied by 1000, truncated to int and passed
 * through CryptSimple.EncryptInt with a random key chosen per construction. Every read decrypts
 * and divides back, so precision is limited to thousandths.
 */
using UnityEngine;

namespace QuavoNor
{
	public struct CryptVector3
	{
		public CryptVector3(float x = 0,float y = 0,float z = 0)
		{
			f_key = Random.Range(0,int.MaxValue);
			// The cast truncates toward zero: x = 1.23456 is stored as 1234 and reads back as
			// 1.234. Magnitudes above about 2.1 million cannot be represented after scaling.
			f_x = CryptSimple.EncryptInt((int)(x * RATE),f_key,5);
			f_y = CryptSimple.EncryptInt((int)(y * RATE),f_key,5);
			f_z = CryptSimple.EncryptInt((int)(z * RATE),f_key,5);
		}

		public Vector3 value
		{
			get
			{
				// RATE is a float, so the division keeps the fraction instead of doing integer
				// division.
				return new Vector3(CryptSimple.DecryptInt(f_x,f_key,5) / RATE,CryptSimple.DecryptInt(f_y,f_key,5) / RATE,CryptSimple.DecryptInt(f_z,f_key,5) / RATE);
			}
			set
			{
				f_x = CryptSimple.EncryptInt((int)(value.x * RATE),f_key,5);
				f_y = CryptSimple.EncryptInt((int)(value.y * RATE),f_key,5);
				f_z = CryptSimple.EncryptInt((int)(value.z * RATE),f_key,5);
			}
		}

		public float x
		{
			get
			{
				return  CryptSimple.DecryptInt(f_x,f_key,5) / RATE;
			}
			set
			{
				f_x = CryptSimple.EncryptInt((int)(value * RATE),f_key,5);
			}
		}

		public float y
		{
			get
			{
				return CryptSimple.DecryptInt(f_y,f_key,5) / RATE;
			}
			set
			{
				f_y = CryptSimple.EncryptInt((int)(value * RATE),f_key,5);
			}
		}

		public float z
		{
			get
			{
				return CryptSimple.DecryptInt(f_z,f_key,5) / RATE;
			}
			set
			{
				f_z = CryptSimple.EncryptInt((int)(value * RATE),f_key,5);
			}
		}

		private const float RATE = 1000f;

		private int f_x;

		private int f_y;

		private int f_z;

		private int f_key;
	}
}
