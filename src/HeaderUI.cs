using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuavoNor
{
    /// <summary>
    /// ヘッダーUI.
    /// </summary>
    public class HeaderUI : SingletonBaseBehaviour<HeaderUI>,
                            IAnimationStateReciever
    {
        // Animation state : Hide.
        private const int ANIMSTATE_HIDE = 0;
        // Animation state : Fade in.
        private const int ANIMSTATE_IN   = 1;
        // Animation state : Fade out.
        private const int ANIMSTATE_OUT  = 2;

        // Idle animation name.
        private const string IDLE_ANIM_NAME = "GameAnm_Coin(Idle)";

        // Parent canvas.
        [SerializeField]
        private Canvas parentCanvas = null;
        // ローラー.
        [SerializeField]
        private Button rollerButton = null;
        // ボタン操作禁止を表示させるカバー.
        [SerializeField]
        private GameObject buttonCover = null;
        // Coinアニメーター.
        [SerializeField]
        private Animator coinAnimator = null;
        // Coin表示テキスト.
        [SerializeField]
        private Text coinText = null;
        // Coin耐久時間.
        [SerializeField]
        private float coinWaitTime = 2f;
        // Coinカウントアップ時間.
        [SerializeField]
        private float countUpTime = 0.5f;

        // Coin Amount.
        private int coinCount = 0;
        // Coroutine of update coin.
        private Coroutine crCoinUpdate = null;
        // Wait coin animation flag.
        private bool waitCoinAnim = false;
        // Wait coin hide flag.
        private bool waitCoinHide = false;

        /// <summary>
        /// 起動.
        /// </summary>
        public override void OnAwake()
        {
            this.coinCount    = 0;
            this.crCoinUpdate = null;

            this.coinText.text = "0";
        }
        
        /// <summary>
        /// 開始.
        /// </summary>
        public override void OnStart()
        {
        }
        
        /// <summary>
        /// 更新.
        /// </summary>
        public override void OnUpdate()
        {

        }
        
        /// <summary>
        /// 解放.
        /// </summary>
        public override void OnDestroy()
        {
            // Stops the count-up coroutine so it cannot touch the text or animator after this
            // object is destroyed.
            if (null != this.crCoinUpdate) {
                this.StopCoroutine(this.crCoinUpdate);
                this.crCoinUpdate = null;
            }
        }

        /// <summary>
        /// 画面表示設定.
        /// </summary>
        /// <param name="enable">有効ならtrue.</param>
        public void SetVisible(bool enable)
        {
            if (null == this.parentCanvas) {
                return;
            }

            this.parentCanvas.enabled = enable;
        }

        /// <summary>
        /// Roll可否設定.
        /// </summary>
        /// <param name="enable">Roll操作可否.</param>
        public void SetRollerEnable(bool enable)
        {
            this.rollerButton.interactable = enable;
        }

        /// <summary>
        /// ヘッダー操作可否設定.
        /// </summary>
        /// <param name="enable">操作可否.</param>
        public void SetControlEnable(bool enable)
        {
            // The cover blocks input when it is active, so enable=true hides it.
            this.buttonCover.SetActive(!enable);
        }

        /// <summary>
        /// Roll物理演算開始イベント設定.
        /// </summary>
        /// <param name="action">設定する関数.</param>
        public void SetRollerPlayEvent(UnityAction action)
        {
            // Replaces the handler instead of adding to it, so calling this again never stacks up
            // several roll actions.
            this.rollerButton.onClick.RemoveAllListeners();
            this.rollerButton.onClick.AddListener(action);
        }
        
        /// <summary>
        /// Add addCoin.
        /// </summary>
        /// <param name="value">Additional coin amount.</param>
        public void AddCoin(int value)
        {
            this.coinCount += value;

            // Skip when exists coroutine.
            if (null != this.crCoinUpdate) {
                // Only one counter coroutine runs at a time; the running loop sees the new total
                // through coinCount, so this call only needs to add to it.
                return;
            }

            // The handle is cleared at the end of the coroutine, which lets the next AddCoin start
            // a new show-and-hide cycle.
            this.crCoinUpdate = StartCoroutine(this.onUpdateCoinCounter());
        }
        
        /// <summary>
        /// Coinのカウントアップを反映する.
        /// </summary>
        /// <returns>コルーチン.</returns>
        private IEnumerator onUpdateCoinCounter()
        {
            this.coinAnimator.gameObject.SetActive(true);

            // The header must be the receiver of the animator's state callbacks, because
            // waitCoinAnim is only cleared from OnRecieveStateExit.
            CommonAnimationState.SetTarget(
                this.coinAnimator, this.gameObject);

            this.coinAnimator.SetInteger("State", ANIMSTATE_IN);
            this.waitCoinAnim = true;
            this.waitCoinHide = false;

            // Count up start.
            CoinCounter.Instance.SetCoin(
                this.coinCount, true,this.countUpTime);
            // Snapshot of the total being counted to; a later AddCoin, even during the fade-in,
            // makes it differ from coinCount and restarts the count-up.
            int currentCoin = this.coinCount;
            
            float waitTime = 0f;
            
            // Wait for the fade-in to end (state exit for In) while still showing the counter's
            // current value each frame.
            while (this.waitCoinAnim) {
                this.coinText.text = CoinCounter.Instance.GetCoin().ToString();
                yield return null;
            }

            while (true) {
                this.coinText.text = CoinCounter.Instance.GetCoin().ToString();

                // When coins arrive mid-display, go back to the shown state and count up again.
                // This also cancels a fade-out in progress by clearing waitCoinHide.
                if (currentCoin != this.coinCount)
                {
                    this.coinAnimator.SetInteger("State", ANIMSTATE_IN);
                    this.coinAnimator.Play(IDLE_ANIM_NAME);

                    // 値の変化があった場合、リセットして上下の入れ替え演出.
                    CoinCounter.Instance.SetCoin(
                this.coinCount, true,this.countUpTime);
                    currentCoin = this.coinCount;
                    // The hide timer starts again from zero, so the header stays up for
                    // coinWaitTime after the last change.
                    waitTime = 0;
                    this.waitCoinAnim = false;
                    this.waitCoinHide = false;
                    yield return null;
                }

                // The idle time only builds up after the count-up animation has ended. For
                // example, with coinWaitTime 2 the header hides about 2 seconds after the number
                // stops moving.
                if (!CoinCounter.Instance.IsAnimation()) {
                    waitTime += Util.DeltaTime;

                    if (!this.waitCoinHide) {
                        if (this.coinWaitTime < waitTime) {
                            // When passed a while, hide out.
                            this.coinAnimator.SetInteger(
                                "State", ANIMSTATE_OUT);
                            // waitCoinAnim now waits for the Out state exit, which sets it back to
                            // false and so ends the loop below.
                            this.waitCoinAnim = true;
                            this.waitCoinHide = true;

                            yield return null;
                        }
                    }
                }

                // Leave the loop only after the fade-out has really finished, not just when it was
                // requested.
                if (this.waitCoinHide && !this.waitCoinAnim) {
                    break;
                }

                yield return null;
            }

            // The animator is reset to the hidden state before it is deactivated, so the next
            // cycle starts from Hide.
            this.coinAnimator.SetInteger("State", ANIMSTATE_HIDE);
            this.coinAnimator.gameObject.SetActive(false);

            // Ending.
            this.crCoinUpdate = null;
        }
        
        /// <summary>
        /// ステート軸アニメーションステート処理終了時イベント.
        /// </summary>
        /// <param name="animState">Common animation state.</param>
        /// <param name="animator">Animator.</param>
        /// <param name="stateInfo">State information.</param>
        /// <param name="layerIndex">Layer index.</param>
        public void OnRecieveStateExit(
            CommonAnimationState animState,
            Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // In and Out both mean the same thing to the coroutine: the awaited animation has
            // finished.
            switch (animState.state)
            {
            case AnimationState.In:
                this.waitCoinAnim = false;
                break;
            case AnimationState.Out:
                this.waitCoinAnim = false;
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// ステート軸アニメーションステート処理開始時イベント.
        /// </summary>
        /// <param name="animState">Common animation state.</param>
        /// <param name="animator">Animator.</param>
        /// <param name="stateInfo">State information.</param>
        /// <param name="layerIndex">Layer index.</param>
        public void OnRecieveStateEnter(
            CommonAnimationState animState,
            Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        /// <summary>
        /// ステート軸アニメーションステート処理中ステート更新時イベント.
        /// </summary>
        /// <param name="animState">Common animation state.</param>
        /// <param name="animator">Animator.</param>
        /// <param name="stateInfo">State information.</param>
        /// <param name="layerIndex">Layer index.</param>
        public void OnRecieveStateUpdate(
            CommonAnimationState animState,
            Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
