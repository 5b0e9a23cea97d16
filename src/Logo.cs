/*
 * Logo scene flow, run as a coroutine. It waits for common setup, hides the letterbox, turns off
 * tap effects and plays the logo sound. It then starts the transition fade and waits for it to
 * finish, followed by a minimum display time. After that it stays until the wait time runs out or
 * a touch skips it, and then loads the Title scene asynchronously.
 */
using UnityEngine;
using System.Collections;
using QuavoNor;

namespace QuavoNor{
	
	/**
	 * ロゴ
	 */
	public class Logo : BaseBehaviour
	{
		//-----------------------------
		// エディタ調整用変数
		//-----------------------------
		[SerializeField]	private int		logoMinTime = 1;
		[SerializeField]	private bool	touchSkip   = true;
		[SerializeField]	private int		logoWaitTime = 2;

		/**
		 * 作成時処理
		 */
		override public void OnAwake()
		{
			Main.CheckLoadScene();
		}
		
		/**
		 * 開始時処理
		 */
		override public void OnStart()
		{
			base.StartCoroutine( updateMain() );
		}
			
		/**
		 * 更新処理
		 */
		public IEnumerator updateMain()
		{
			//Common側のセットアップ処理が完了するまで待ちます
			while( !Common.IsSetupCompleted() ){
				yield return null;
			}
			
			//レターボックスを非表示にする
			if( null != SingletonBaseBehaviour<LetterBox>.Instance ){
				SingletonBaseBehaviour<LetterBox>.Instance.SetActive(false);
			}
			//タッチエフェクトを抑止
			SingletonBaseBehaviour<TapEffect>.Instance.IsActive = false;
			
			//ロゴのサウンド再生を開始します
			AudioSource audio = SingletonBaseBehaviour<Sound>.Instance.PlaySE(Sound.SELabel.sys_ci);
			
			//次へ遷移する処理
			//ロゴ画面からタイトル画面へ遷移する、フェードアウト処理を開始します
			SingletonBaseBehaviour<Main>.Instance.Transition.FadeOut(SingletonBaseBehaviour<SystemConfig>.Instance.FadeTime);
			//フェードアウト処理が終わるまで待ちます
			while( SingletonBaseBehaviour<Main>.Instance.Transition.IsFade ){
				yield return null;
			}
			
			//最低限のロゴ表示時間経過するまで、ロゴ画面に留まります
			yield return new WaitForSeconds(logoMinTime);
			
			//ロゴ画面の表示時間を確定
			float endTime = Time.time + logoWaitTime;
			
			//表示時間が経過するか、タッチした段階で次へ進みます
			while(true){
				//残り表示時間を計算します
				float diff = endTime - Time.time;
				
				//表示時間経過していれば抜けます
				if( diff <= 0 ){
					break;
				}
				//タッチしたらロゴサウンドを止める
				if( touchSkip && TouchPanel.TouchState.Began == SingletonBaseBehaviour<TouchPanel>.Instance.GetTouchState(0) && Common.IsSetupCompleted()){
					// A skip fades the logo sound out over 0.3 seconds before leaving.
					SingletonBaseBehaviour<Sound>.Instance.StopSE(audio, 0.3f);
					break;
				}
				yield return null;
			}
			
			//タイトルに移行
			SingletonBaseBehaviour<SceneLoader>.Instance.ChangeSceneAsync("Title","Logo",true,null);
			
		}
	}
}
