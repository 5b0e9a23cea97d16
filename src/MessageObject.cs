/*
 * Holds message text as per-language sheets and keeps one registered instance per concrete subtype
 * in a static dictionary. Set stores or replaces the instance under typeof(T). Entity looks it up
 * and gives null when nothing is registered. HasSheet tells whether a sheet named after a
 * SystemLanguage exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// メッセージデータ（言語ごとのシート）
	/// シートの name は SystemLanguage の名前、list の並びはラベル列挙の順
	/// </summary>
	public abstract class MessageObject : ScriptableObject
	{
		[Serializable]
		public class Item
		{
			public string	Text;
			public int		FontSize;	// 0 なら変更しない
		}

		[Serializable]
		public class Sheet
		{
			public string	name;
			public Item[]	list;
		}

		public Sheet[] sheets;

		// 型ごとに登録されたメッセージデータ
		private static Dictionary<Type, MessageObject> entityList = new Dictionary<Type, MessageObject>();

		/// <summary>
		/// メッセージデータを登録する
		/// </summary>
		public static void Set<T>(T obj) where T : MessageObject
		{
			entityList[typeof(T)] = obj;
		}

		/// <summary>
		/// 登録されたメッセージデータを取得する（未登録なら null）
		/// </summary>
		public static T Entity<T>() where T : MessageObject
		{
			MessageObject obj;
			if (!entityList.TryGetValue(typeof(T), out obj))
			{
				return null;
			}
			return obj as T;
		}

		/// <summary>
		/// 指定言語のシートがあるか
		/// </summary>
		public bool HasSheet(SystemLanguage language)
		{
			foreach (Sheet sheet in this.sheets)
			{
				// Sheets are matched by the enum member's name, so a sheet's name must be spelled
				// exactly like the SystemLanguage member, such as English.
				if (language.ToString() == sheet.name)
				{
					return true;
				}
			}
			return false;
		}

		// 列挙値の文字列情報を取得
		public abstract string GetEnumString(int enumNo);
		// 文字列の列挙情報を取得
		public abstract int GetEnumNo(string enumName);
		// 文字列から列挙子型を取得
		public abstract Enum GetEnum(string enumName);
	}
}
