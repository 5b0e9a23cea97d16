using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


namespace QuavoNor
{
	/// <summary>
	/// Array whose elements are kept as CryptType wrappers; every read and write goes through an
	/// element's value.
	/// </summary>
	public class CryptArray<CryptType,ValueType> where CryptType:ICryptType<ValueType>,new()
	{
		private CryptType[] f_cryptValues;

		public CryptArray(ValueType[] values)
		{
			// A null input leaves the backing array unset, so Length, the indexers and enumeration
			// must not be used on that instance.
			if (values == null) return;

			int count = values.Length;

			f_cryptValues = new CryptType[count];

			for (int i = 0; i < count; ++i){
				// The new() constraint allows Activator.CreateInstance; each slot gets its own
				// instance.
				f_cryptValues[i] = Activator.CreateInstance<CryptType>();
				f_cryptValues[i].value = values[i];
			}
		}

		/// <summary>
		/// arrayのindexerアクセス
		/// </summary>
		/// <param name="i">I.</param>
		public ValueType this[int i]
		{
			get
			{
				return f_cryptValues[i].value;
			}
			set
			{
				f_cryptValues[i].value = value;
			}
		}

		public ValueType this[uint i]
		{
			get
			{
				return f_cryptValues[i].value;
			}
			set
			{
				f_cryptValues[i].value = value;
			}
		}

		/// <summary>
		/// Arrayと同じようにforeachできるように
		/// </summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<ValueType> GetEnumerator()
		{
			// A public GetEnumerator is enough for foreach; no interface is implemented.
			for (int i = 0, max = this.Length; i < max; i++){
				yield return f_cryptValues[i].value;
			}
		}

		/// <summary>
		/// 配列サイズ取得
		/// </summary>
		/// <value>The length.</value>
		public int Length
		{
			get
			{
				return f_cryptValues.Length;
			}
		}


		/// <summary>
		/// 指定配列へコピー
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="index">Index.</param>
		public void CopyTo(CryptArray<CryptType,ValueType> array,int index)
		{
			int nowIndex = 0;

			// Fills the target from index on, reading this array from position 0 onward, until
			// either array ends.
			for (int i = index,max = System.Math.Min(array.Length, index + f_cryptValues.Length); i < max; ++i) {
				array[i] = f_cryptValues[nowIndex++].value;
			}
		}
		
		/// <summary>
		/// 指定配列の値で設定
		/// </summary>
		/// <param name="array">Array.</param>
		public void SetArray(ValueType[] array)
		{
			if (array == null) return;

			for (int i = 0; i < array.Length;++i) {
				// Input values beyond this array's length are dropped after one warning; a shorter
				// input leaves the remaining slots unchanged.
				if (f_cryptValues.Length <= i) {
					Debug.LogWarning("array.Length is over range.");
					break;
				}

				f_cryptValues[i].value = array[i];
			}
		}
	}
}
