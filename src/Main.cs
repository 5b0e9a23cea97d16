/*
 * Manages the resident Main scene. CheckLoadScene adds it additively when it is absent. OnStart
 * sets up the store, then starts a coroutine that waits for Common and the MsgSystem messages
 * before it applies the saved language.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuavoNor
{
	/// <summary>
	/// 常駐シーン（Main）の管理
	/// 各シーンは OnAwake で CheckLoadScene を呼び、常駐シーンがなければ追加で読み込む
	/// </summary>
	public class Main : SingletonBaseBehaviour<Main>
	{
		private static readonly string SCENE_NAME = "Main";

		// シーン遷移のフェード
		[SerializeField]
		private Fade transition;

		public Fade Transition { get { return this.transition; } }

		/// <summary>
		/// 常駐シーンが読み込まれていなければ読み込む
		/// </summary>
		public static void CheckLoadScene()
		{
			// The name matches only when a scene named Main is already loaded, so a second
			// additive load is skipped.
			if (SceneManager.GetSceneByName(SCENE_NAME).name == SCENE_NAME)
			{
				return;
			}
			SceneManager.LoadScene(SCENE_NAME, LoadSceneMode.Additive);
		}

		public override void OnStart()
		{
			// 課金システムの初期化（起動時に一度）
			SingletonBaseBehaviour<StoreSystem>.Instance.Setup();

			base.StartCoroutine(this.setupLanguage());
		}

		/// <summary>
		/// 保存されている言語を適用する（メッセージにない言語はデフォルト言語）
		/// </summary>
		private IEnumerator setupLanguage()
		{
			// メッセージの登録は Common が行う
			while (!Common.IsSetupCompleted() || null == MessageObject.Entity<MsgSystem>())
			{
				yield return null;
			}

			// The saved language is an int cast to SystemLanguage. A language with no message
			// sheet falls back to LocalizeSet's DefaultLanguage.
			SystemLanguage language = (SystemLanguage)Singleton<SaveSystem>.Instance.GetData().Language;
			if (!MessageObject.Entity<MsgSystem>().HasSheet(language))
			{
				language = BaseScriptableObject<LocalizeSet>.Entity.DefaultLanguage;
			}

			SingletonBaseBehaviour<LanguageManager>.Instance.Language = language;
			SingletonBaseBehaviour<LanguageManager>.Instance.ApplyLanguage();
		}
	}
}
