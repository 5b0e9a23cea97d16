/*
 * In Start, sets up the message system and popup, applies saved sound and graphics settings, hides
 * the share button, and then marks setup as complete in a static flag that other code can poll.
 */
using UnityEngine;

namespace QuavoNor
{
    public class Common : BaseBehaviour
    {
        [SerializeField] MsgSystem msgSysgem;

        /// <summary>
        /// Static, so it is shared by every instance and stays true after the first Start.
        /// </summary>
        static bool isSetup = false;

        public override void OnAwake()
        {
        }

        public override void OnStart()
        {
            // メッセージシステムの設定
            MessageObject.Set<MsgSystem>(msgSysgem);

            // ポップアップのセットアップ
            if(Popup.Instance)
                Popup.Instance.Setup();

            // データ上の設定とシステムを合わせる
            SystemSaveData saveData = Singleton<SaveSystem>.Instance.GetData();
            // Without save data, the sound, quality and blood-paint settings are left as they are.
            if (saveData != null)
            {
                // SE設定
                Sound.Instance.Param.Mute = !Singleton<SaveSystem>.Instance.GetData().SeEnable;

				// 描画品質設定
				Util.SetQualitySettings(saveData.GraphicsQuality ? GraphicsQuality.High.ToString() : GraphicsQuality.Low.ToString() );
            	// Blood painting is tied to the graphics quality setting.
            	GlobalData.BloodPaintEnable = saveData.GraphicsQuality;
            }

            // シェアボタンはデフォルトで非表示
            ShareButton.Instance.SetActive(false);

            isSetup = true;
        }

        /// <summary>
        /// セットアップ済みチェック
        /// ※ このコンポーネントが付与されているオブジェクトが一階層目にないといけない
        /// </summary>
        public static bool IsSetupCompleted()
        {
            return isSetup;
        }
    }
}
