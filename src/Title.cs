/*
 * Runs the title screen as a phase machine: scene init, then main, with a quit-confirmation
 * branch. OnUpdate dispatches on the current phase; PHASE_NONE and PHASE_NEXT have no handler, so
 * the screen idles in them. Scene init starts a coroutine that waits for setup and the fade, then
 * sets sceneInitEnd, which the phase polls before moving on; a tap then sets startFlag, which main
 * turns into the Menu scene load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
    /// <summary>
    /// タイトルシーンの演出制御
    /// </summary>
    public class Title : BasePhaseBehaviour
    {
        [SerializeField] private Button tapStartButton = null;
        [SerializeField] private Animator tapStartAnim = null;

        private const int PHASE_NONE = 0;			   //なにもしないフェーズ.
        private const int PHASE_SCENE_INIT = 1;
        private const int PHASE_MAIN = 2;
        private const int PHASE_APP_END = 3;
        private const int PHASE_NEXT = 4;

        private const int ANIMSTATE_TAP = 1;

        private bool sceneInitEnd = false;
        private bool startFlag = false;

        public override void OnAwake()
        {
            Main.CheckLoadScene();
        }

        public override void OnStart()
        {
            this.ChangePhase(PHASE_SCENE_INIT);
        }

        public override void OnUpdate()
        {
            switch (this.GetCurrentPhase())
            {
                case PHASE_SCENE_INIT: this.phaseSceneInit(); break;
                case PHASE_MAIN: this.phaseMain(); break;
                case PHASE_APP_END: this.phaseAppEnd(); break;
            }
        }

        /// <summary>
        /// シーン初期化.
        /// </summary>
		private void phaseSceneInit()
        {
            // The PhaseOnceCall branch starts the coroutine and returns; later frames only poll
            // sceneInitEnd.
            if (this.PhaseOnceCall())
            {
                this.sceneInitEnd = false;
                base.StartCoroutine(this.onSceneInit());
                return;
            }

            if (!this.sceneInitEnd)
            {
                return;
            }

			SaveSystem save = Singleton<SaveSystem>.Instance;
			// The banner is requested only when the save data does not mark ads as removed.
			if (!save.GetData_NoAd())
			{
				SingletonBaseBehaviour<AdManager>.Instance.RequestBanner();
			}

            this.ChangePhase(PHASE_MAIN);
        }

        public IEnumerator onSceneInit()
        {
            while (!Common.IsSetupCompleted())
            {
                yield return null;
            }

            this.startFlag = false;

            // LetterBox is optional and is touched only if an instance exists.
            if (null != SingletonBaseBehaviour<LetterBox>.Instance)
            {
                SingletonBaseBehaviour<LetterBox>.Instance.SetActive(true);
            }

			SingletonBaseBehaviour<ShareButton>.Instance.SetActive(true);

            SingletonBaseBehaviour<TapEffect>.Instance.IsActive = true;

            SingletonBaseBehaviour<Main>.Instance.Transition.FadeOut(SingletonBaseBehaviour<SystemConfig>.Instance.FadeTime);
            while (SingletonBaseBehaviour<Main>.Instance.Transition.IsFade)
            {
                yield return null;
            }

            // Setup completion is checked again after the fade, so sceneInitEnd cannot be set
            // before it.
            while (!Common.IsSetupCompleted())
            {
                yield return null;
            }

            // The listener is added only after the fade, so taps during the fade set nothing.
            this.tapStartButton.onClick.AddListener(() => { this.startFlag = true; });

            this.sceneInitEnd = true;
        }

        /// <summary>
        /// メイン処理.
        /// </summary>
        private void phaseMain()
        {
            if (PhaseOnceCall())
            {
                // startFlag is cleared on each entry, including a return from the quit popup.
                this.startFlag = false;

                SingletonBaseBehaviour<Sound>.Instance.PlayBGM(Sound.BGMLabel.Title);

				SingletonBaseBehaviour<ShareButton>.Instance.SetActive(true);
				SingletonBaseBehaviour<ShareButton>.Instance.SetControlEnable(true);

				tapStartButton.enabled = true;
            }

            // The back button takes priority over a tap in the same frame.
            if (Keypad.IsTriggerBackButon())
            {
                SingletonBaseBehaviour<ShareButton>.Instance.SetActive(false);
                tapStartButton.enabled = false;
                this.ChangePhase(PHASE_APP_END);
                return;
            }
            
            if (!this.startFlag)
            {
                return;
            }

			//ボタン押されて反応できないようにする
			SingletonBaseBehaviour<ShareButton>.Instance.SetControlEnable(false);

			SingletonBaseBehaviour<Sound>.Instance.PlaySE(Sound.SELabel.title_tap);

            tapStartAnim.SetInteger("State", ANIMSTATE_TAP);

            SingletonBaseBehaviour<SceneLoader>.Instance.ChangeSceneAsync("Menu", "Title", true);

            // PHASE_NEXT has no handler, so further taps cannot request the scene load twice.
            this.ChangePhase(PHASE_NEXT);

            return;
        }

        /// <summary>
        /// ゲーム終了フェーズ
        /// </summary>
        private void phaseAppEnd()
        {
            if (this.PhaseOnceCall())
            {
                SingletonBaseBehaviour<Popup>.Instance.Open(Popup.PopupType.QuitApp);
                return;
            }

            // Results other than Yes or No keep the popup polled every frame; No returns to main,
            // whose entry step re-enables the tap button and share button.
            switch (SingletonBaseBehaviour<Popup>.Instance.GetResult())
            {
                // Application.Quit does nothing inside the Unity editor, so there the title idles
                // in PHASE_NEXT.
                case Popup.ButtonType.Yes: Application.Quit(); this.ChangePhase(PHASE_NEXT); break;
                case Popup.ButtonType.No: this.ChangePhase(PHASE_MAIN); break;
            }
        }
    }
}
