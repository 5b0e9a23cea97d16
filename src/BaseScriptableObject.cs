using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// Resourcesから読むデータアセットの基底.
	/// Entity is the loaded asset; when nothing is loaded yet it loads "ScriptableObjects/<type name>".
	/// </summary>
	public class BaseScriptableObject<T> : ScriptableObject where T : ScriptableObject
	{
		private static readonly string RESOURCES_DIR = "ScriptableObjects/";

		private static T entity;

		public static T Entity
		{
			get
			{
				if (entity == null)
				{
					Load(RESOURCES_DIR + typeof(T).Name);
				}
				return entity;
			}
		}

		/// <summary>
		/// 読み込み. Loads the asset at the Resources path and makes it the Entity.
		/// </summary>
		public static void Load(string path)
		{
			entity = Resources.Load<T>(path);
			if (entity == null)
			{
				Debug.LogError(typeof(T).Name + " not found: " + path);
			}
		}
	}
}
