/*
 * Shows an options window with a back button and toggles for sound and graphics quality, moving
 * through hide, open, wait and close phases. Open syncs the toggles from saved data, records them
 * and starts the In animation; when that animation state exits, OnRecieveStateExit enables control
 * and enters the wait phase. A back click sets a flag that phaseWait turns into Close, which saves
 * and applies only changed settings and starts the Out animation. The Out state exit returns the
 * window to the hide phase, where the object and canvas are turned off.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuavoNor
{
    /// <summary>
    /// Option window.
    /// </summary>
    public class OptionWindow : BasePhaseBehaviour,
                                IAnimationStateReciever
    {
        // State define.
        private const int PHASE_NONE = 0;
        private const int PHASE_HIDE = 1;
        private const int PHASE_OPEN = 2;
        private const int PHASE_WAIT = 3;
        private const int PHASE_CLOSE = 4;

        private static readonly string ANIM_PARAM = "State";
        private static readonly int ANIMSTATE_IN  = 1;
        private static readonly int ANIMSTATE_OUT = 2;

        [SerializeField]
        private Button  btnBack    = null;
        [SerializeField]
        private Toggle  tglSound   = null;
        [SerializeField]
        private Toggle tglGraphics = null;
        [SerializeField]
        private Canvas  parentCanvas = null;

        // Animator.
        private Animator        anim         = null;
        // Click back button flag.
        private bool            clickBackFlag = false;

        // Settings when opened.
        private bool beforeSound = false;
        /// <summary>
        /// Snapshot taken in Open; Close compares the saved data against these to decide whether to
        /// save and whether to change quality settings.
        /// </summary>
        private bool beforeGraphics = false;

        /// <summary>
        /// 起動.
        /// </summary>
        public override void OnAwake()
        {
            this.anim = this.GetComponent<Animator>();
            // Starts inactive and in the hide phase; Open is the entry point that shows the
            // window.
            this.gameObject.SetActive(false);

            this.ChangePhase(PHASE_HIDE);
        }

        /// <summary>
        /// 更新.
        /// </summary>
        public override void OnUpdate()
        {
            switch (this.GetCurrentPhase())
            {
            case PHASE_HIDE:
                this.phaseHide();
                break;
            case PHASE_OPEN:
                this.phaseOpen();
                break;
            case PHASE_WAIT:
                this.phaseWait();
                break;
            case PHASE_CLOSE:
                this.phaseClose();
                break;
            default:
                break;
            }
        }
        
        /// <summary>
        /// PHASE_HIDE状態での処理.
        /// </summary>
        private void phaseHide()
        {
            if (this.PhaseOnceCall())
            {
                // Reached only after the Out animation, because only its state exit moves the
                // phase from close to hide.
                this.gameObject.SetActive(false);
                this.parentCanvas.enabled = false;
            }
        }

        /// <summary>
        /// PHASE_OPEN状態での処理.
        /// </summary>
        private void phaseOpen()
        {

        }

        /// <summary>
        /// PHASE_WAIT状態での処理.
        /// </summary>
        private void phaseWait()
        {
            if (this.PhaseOnceCall())
            {
                // Cleared on entering the wait phase so a click left over from an earlier opening
                // cannot close the window at once.
                this.clickBackFlag = false;
                this.setControlEnable(true);
            }

            if (this.clickBackFlag)
            {
                // Called from the wait phase, so the IsOpen check inside Close passes.
                this.Close();
                return;
            }
        }

        /// <summary>
        /// PHASE_CLOSE状態での処理.
        /// </summary>
        private void phaseClose()
        {

        }

        /// <summary>
        /// ボタンの操作可否を設定.
        /// </summary>
        /// <param name="enable">ボタン操作可能ならtrue.</param>
        private void setControlEnable(bool enable)
        {
            // Only the back button is switched; the two toggles stay usable in every phase.
            this.btnBack.enabled = enable;
        }

        /// <summary>
        /// サウンドトグル切り替わり時.
        /// </summary>
        private void onSoundSwitch()
        {
            var enable				      = this.tglSound.isOn;

            // One toggle drives both the SE and BGM flags and the mute state, so Close compares
            // only SeEnable, which moves together with BgmEnable here.
            Singleton<SaveSystem>.Instance.GetData().SeEnable  = enable;
            Singleton<SaveSystem>.Instance.GetData().BgmEnable = enable;
            SingletonBaseBehaviour<Sound>.Instance.Param.Mute		 = !enable;

            SingletonBaseBehaviour<Sound>.Instance.PlaySE(Sound.SELabel.sys_select_on);
        }

        /// <summary>
        /// グラフィック切り替わり時.
        /// </summary>
        private void onGraphicsSwitch()
        {
            var enable                      = this.tglGraphics.isOn;

            // Quality is not applied here; Close applies it once, and only if it differs from the
            // value at opening.
            Singleton<SaveSystem>.Instance.GetData().GraphicsQuality = enable;
            GlobalData.BloodPaintEnable = enable;

            SingletonBaseBehaviour<Sound>.Instance.PlaySE(Sound.SELabel.sys_select_on);
        }
        
        /// <summary>
        /// 開く.
        /// </summary>
        public void Open()
        {
            this.parentCanvas.enabled = true;
            // レシーバー更新のため.
            this.gameObject.SetActive(true);

            CommonAnimationState.SetTarget(anim, this.gameObject);

            // ステータス反映.
            SystemSaveData saveData		= Singleton<SaveSystem>.Instance.GetData();

            // The sound toggle reflects SeEnable alone, since onSoundSwitch keeps BgmEnable equal
            // to it.
            this.tglSound.isOn      = saveData.SeEnable;
            this.tglGraphics.isOn   = saveData.GraphicsQuality;

            this.beforeSound = saveData.SeEnable;
            this.beforeGraphics = saveData.GraphicsQuality;

            // Button evnet.
            this.btnBack.onClick.RemoveAllListeners();
            this.btnBack.onClick.AddListener(() =>
            {
                // Disabling the button at once stops repeated clicks; the flag is acted on by
                // phaseWait in a later update.
                this.setControlEnable(false);
                this.clickBackFlag= true;
            });

            // Listeners are removed before adding so repeated Open calls do not stack handlers.
            this.tglSound.onValueChanged.RemoveAllListeners();
            this.tglSound.onValueChanged.AddListener(
                (value) => {
                    this.onSoundSwitch();
                }        
            );

            this.tglGraphics.onValueChanged.RemoveAllListeners();
            this.tglGraphics.onValueChanged.AddListener(
                (value) => {
                    this.onGraphicsSwitch();
                }
            );
            
            SingletonBaseBehaviour<Sound>.Instance.PlaySE(Sound.SELabel.sys_window_open);
            // The phase stays OPEN until the In state exit reaches OnRecieveStateExit.
            this.anim.SetInteger(ANIM_PARAM, ANIMSTATE_IN);
            
            this.ChangePhase(PHASE_OPEN);
        }
        
        /// <summary>
        /// 開いているかどうか.
        /// </summary>
        /// <returns>You can choose true when opening.</returns>
        public bool IsOpen()
        {
            // True only in the wait phase, so it is false while the open or close animation plays.
            return this.GetCurrentPhase() == PHASE_WAIT;
        }
        
        /// <summary>
        /// 閉じる.
        /// </summary>
        public void Close()
        {
            // Calls outside the wait phase, such as during the open animation or a second Close,
            // do nothing.
            if (!this.IsOpen())
            {
                return;
            }

            SingletonBaseBehaviour<Sound>.Instance.PlaySE(Sound.SELabel.sys_window_close);
            this.anim.SetInteger(ANIM_PARAM, ANIMSTATE_OUT);
            this.setControlEnable(false);

            //ユーザーが操作した場合のみ
            SystemSaveData saveData		= Singleton<SaveSystem>.Instance.GetData();
            // Example: toggling sound off and back on leaves SeEnable equal to beforeSound, so
            // nothing is saved.
            if (this.beforeSound != saveData.SeEnable ||
                this.beforeGraphics != saveData.GraphicsQuality)
            {
                Singleton<SaveSystem>.Instance.Save();
            }

            if (this.beforeGraphics != saveData.GraphicsQuality)
            {
                Util.SetQualitySettings(
                    saveData.GraphicsQuality
                        ? GraphicsQuality.High.ToString()
                        : GraphicsQuality.Low.ToString());
            }

            // The hide phase is entered only when the Out state exits.
            this.ChangePhase(PHASE_CLOSE);
        }
        
        /// <summary>
        /// 閉じているかどうか.
        /// </summary>
        public bool IsClosed()
        {
            return PHASE_HIDE == this.GetCurrentPhase();
        }

        public void OnRecieveStateExit(
            CommonAnimationState animState,
            Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            switch (animState.state) {
            case AnimationState.In:
                // The phase checks ignore In or Out exits that arrive when the window is not in
                // the matching phase.
                if (this.GetCurrentPhase() == PHASE_OPEN) {
                    this.setControlEnable(true);
                    this.ChangePhase(PHASE_WAIT);
                }
                break;
            case AnimationState.Out:
                if (this.GetCurrentPhase() == PHASE_CLOSE) {
                    this.ChangePhase(PHASE_HIDE);
                }
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// No action is needed on state enter or update; both handlers exist to complete
        /// IAnimationStateReciever.
        /// </summary>
        public void OnRecieveStateEnter(
            CommonAnimationState animState,
            Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
       
        public void OnRecieveStateUpdate(
            CommonAnimationState animState,
            Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
