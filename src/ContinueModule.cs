/*
 * Drives the continue dialog's Animator through its integer State parameter: Open writes 1 and
 * shows the starting timer value, Close writes 2. IsOpenAnimation and IsCloseAnimation are raised
 * by those calls and lowered when the In or Out animation state exits, so callers can poll them to
 * wait for the dialog to finish opening or closing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
    /// <summary>
    /// コンティニューモジュール
    /// </summary>
    public class ContinueModule : BaseBehaviour, IAnimationStateReciever
    {
        [SerializeField] public Animator Anim = null;
        [SerializeField] public Image TimerImage = null;
        [SerializeField] public Text TimerText = null;
        [SerializeField] public LocalizeText ContinueText = null;
        [SerializeField] public Button YesButton = null;
        [SerializeField] public Button NoButton = null;

        public bool IsOpenAnimation { get; private set; }
        public bool IsCloseAnimation { get; private set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void OnAwake()
        {
            this.IsOpenAnimation = false;
            this.IsCloseAnimation = false;
        }

        /// <summary>
        /// 開く
        /// </summary>
        public void Open(int initTime)
        {
            // Registration with CommonAnimationState for this object comes before the State
            // change; Close does not repeat it.
            CommonAnimationState.SetTarget(this.Anim, this.gameObject);
            this.Anim.SetInteger("State", 1);
            this.IsOpenAnimation = true;

            // The text shows initTime as given; nothing in this class counts it down.
            this.TimerText.text = initTime.ToString();
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        public void Close()
        {
            this.Anim.SetInteger("State", 2);
            this.IsCloseAnimation = true;
        }

        #region IAnimationStateReciever
        public void OnRecieveStateExit(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Only exits of the In and Out states matter; any other state leaves both flags as
            // they are.
            switch(state.state)
            {
                case AnimationState.In: this.IsOpenAnimation = false; break;
                case AnimationState.Out: this.IsCloseAnimation = false; break;
            }
        }

        public void OnRecieveStateEnter(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {

        }

        public void OnRecieveStateUpdate(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {

        }
        #endregion IAnimationStateReciever
    }
}
