/*
 * Plays the open and close animations of a result panel and reports whether each is still running.
 * Open sets the animator's State parameter to 1 and raises IsOpenAnimation; Close sets it to 2 and
 * raises IsCloseAnimation. OnRecieveStateExit lowers the matching flag when the In or Out state
 * ends, so callers can poll the flags to wait. Opening for a continue also hides the OK button and
 * shifts the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace QuavoNor
{
	public class ResultModule : BaseBehaviour, IAnimationStateReciever {

        /** アタッチメント用 */
        [SerializeField]        public Text ScoreText;
        [SerializeField]        public Text HighScoreText;
        [SerializeField]        public Animator NewRecordAnim;
        [SerializeField]        public Text ComboText;
        [SerializeField]        public Text BestComboText;
        [SerializeField]        public Animator NewComboAnim;
        [SerializeField]        public Animator Anim;
        [SerializeField]        public Button OkButton;
        /// <summary>
        /// Added to the awake position when opening for a continue. For example, a default of (0,
        /// 100) with an offset of (0, -40) places the panel at (0, 60).
        /// </summary>
        [SerializeField]		private Vector2 		continueOffset;

        /** アニメーションしてる？ */
        public bool IsOpenAnimation
        {
            get;
            private set;
        }

        /** アニメーションしてる？ */
        public bool IsCloseAnimation
        {
            get;
            private set;
        }

        private Vector2 defaultPosition;

        /** アウェイク */
        public override void OnAwake()
        {
            this.IsOpenAnimation = false;
            this.IsCloseAnimation = false;
            
            // Captured once at awake, dropping z. Open builds every position from this value, so
            // any move made to the panel after awake is overwritten.
            this.defaultPosition =  this.transform.localPosition;
		}
    
        /** 開く */
        public void Open( bool isContinue )
        {
			// Only Open calls SetTarget, so Close assumes Open has already run on this animator.
			CommonAnimationState.SetTarget(this.Anim, this.gameObject);    
            this.Anim.SetInteger("State", 1);
            this.IsOpenAnimation = true;
            this.OkButton.gameObject.SetActive(!isContinue);
            
            if(isContinue)
            {
                // The Vector2 sum is cast back to Vector3 with z set to zero.
                transform.localPosition = (Vector3)(this.defaultPosition + this.continueOffset);
            }
            else
            {
                transform.localPosition = (Vector3)this.defaultPosition;               
            }
        }

        /** 閉じる */
        public void Close()
        {
        	this.Anim.SetInteger("State", 2);
        	this.IsCloseAnimation = true;
        }

        /** ステート終了 */
        public void OnRecieveStateExit(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            switch(state.state)
            {
                    case AnimationState.In :	this.IsOpenAnimation = false;	break;
                    case AnimationState.Out :	this.IsCloseAnimation = false;	break;
            }
		}

        /** ステート開始 */
        public void OnRecieveStateEnter(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
		}

        /** ステートアップデート */
        public void OnRecieveStateUpdate(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
		}
	}
}
