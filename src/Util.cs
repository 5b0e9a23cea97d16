using System.Collections.Generic;
using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// 汎用処理.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// ゲーム内の経過時間. Time.deltaTime scaled by GlobalData.GameSpeed; 0 while
		/// GlobalData.Pause is set.
		/// </summary>
		public static float DeltaTime
		{
			get
			{
				if (GlobalData.Pause)
				{
					return 0f;
				}
				return Time.deltaTime * GlobalData.GameSpeed;
			}
		}

		/// <summary>
		/// 画質設定を名前で切り替える. An unknown name leaves the quality level as it is.
		/// </summary>
		public static void SetQualitySettings(string qualityName)
		{
			string[] names = QualitySettings.names;
			for (int i = 0; i < names.Length; i++)
			{
				if (names[i] == qualityName)
				{
					QualitySettings.SetQualityLevel(i, true);
					return;
				}
			}
			Debug.LogWarning("quality level not found: " + qualityName);
		}

		/// <summary>xだけ差し替えたコピー.</summary>
		public static Vector2 SetVectorX(Vector2 v, float x)
		{
			v.x = x;
			return v;
		}

		/// <summary>yだけ差し替えたコピー.</summary>
		public static Vector2 SetVectorY(Vector2 v, float y)
		{
			v.y = y;
			return v;
		}

		/// <summary>
		/// 配列をその場でシャッフルする. Returns the same array.
		/// </summary>
		public static T[] ShuffleArray<T>(T[] array)
		{
			shuffle(array);
			return array;
		}

		/// <summary>
		/// 作業用配列つきの形. The shuffle is done in place, so work is not needed; returns array.
		/// </summary>
		public static T[] ShuffleArray<T>(T[] array, T[] work)
		{
			shuffle(array);
			return array;
		}

		/// <summary>
		/// リストをその場でシャッフルする. Returns the same list.
		/// </summary>
		public static List<T> ShuffleArray<T>(List<T> list)
		{
			shuffle(list);
			return list;
		}

		// Fisher-Yates (UnityEngine.Random).
		private static void shuffle<T>(IList<T> list)
		{
			for (int i = list.Count - 1; 0 < i; i--)
			{
				int j = Random.Range(0, i + 1);
				T tmp = list[i];
				list[i] = list[j];
				list[j] = tmp;
			}
		}
	}
}
