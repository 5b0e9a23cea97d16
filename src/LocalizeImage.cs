/*
 * Swaps an Image's sprite for the one listed for the current language. OnStart registers the
 * component with LanguageManager and applies once; OnDestroy unregisters it if the manager still
 * exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace QuavoNor
{
	/// <summary>
	/// ローカライズ可能な画像
	/// </summary>
	[RequireComponent(typeof(Image))]
	public class LocalizeImage : BaseBehaviour
	{
		private Image image;
		[System.Serializable]
		public class LanguageData
		{
			public SystemLanguage	Language;	// 対象言語
			public Sprite			ImageSouce;	// 対象画像
		}
		[SerializeField]
		private List<LanguageData>	dataList = new List<LanguageData>();
		/// <summary>
		/// ローカライズデータ取得
		/// </summary>
		/// <returns>The localize data.</returns>
		/// <param name="lang">Lang.</param>
		private LanguageData getLanguageData( SystemLanguage lang )
		{
			// Returns the first entry for the language, so later duplicates are never used.
			foreach( LanguageData data in dataList ){
				if( lang != data.Language )	continue ;
				return data;
			}
			return null;
		}
		/// <summary>
		/// STARTメソッド
		/// </summary>
		public override void OnStart()
		{
			SingletonBaseBehaviour<LanguageManager>.Instance.AddLocalizeImage( this );
			ApplyLocalizeData();
		}
		/// <summary>
		/// OnDestroyメソッド
		/// </summary>
		public override void OnDestroy()
		{
			if( null == SingletonBaseBehaviour<LanguageManager>.Instance )	return ;
			SingletonBaseBehaviour<LanguageManager>.Instance.RemoveLocalizeImage( this );
		}
		/// <summary>
		/// ローカライズ適用
		/// </summary>
		public void ApplyLocalizeData()
		{
			image = GetComponent<Image>();
			// With zero or one entries, the sprite set on the Image is left unchanged.
			if( 1 < dataList.Count ){
				LanguageData data = getLanguageData( SingletonBaseBehaviour<LanguageManager>.Instance.Language );
				if( null == data ){
					// Falls back to the LocalizeSet default language when the current one has no
					// entry.
					data = getLanguageData( BaseScriptableObject<LocalizeSet>.Entity.DefaultLanguage );
				}
				image.sprite = data.ImageSouce;
			}
		}
	}
}
