/*
 * Counts consecutive combos and slides the combo panel in along local X on the first combo, then
 * back out after a reset. OnAwake records the laid-out position as the shown position and parks
 * the panel slideDisablePos away from it. AddCombo and Reset each kill any running slide before
 * starting their own, so only one tween moves the panel at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace QuavoNor
{
    /// <summary>
    /// コンボUI
    /// </summary>
    public class ComboUI : SingletonBaseBehaviour<ComboUI>
    {
        [SerializeField] private float slideDisablePos = 0.0f;
        [SerializeField] private float slideTime = 0.0f;

        [SerializeField] private Text countText = null;
        private Vector3 activePosition = Vector3.zero;

        private int comboCount = 0;

        private bool activeUI = false;

        private Tweener slideTween = null;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void OnAwake()
        {
            this.activePosition = this.transform.localPosition;
            this.transform.SetLocalPositionX(this.activePosition.x + this.slideDisablePos);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void OnStart()
        {

        }

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
            this.comboCount = 0;

            // A reset while hidden only zeroes the count; the text keeps its old value until the
            // next AddCombo writes 1.
            if (!this.activeUI)
            {
                return;
            }

            this.activeUI = false;

            if (null != this.slideTween) { this.slideTween.Kill(); }
            // The slide-out starts after a 0.3 second delay; the final true asks DOTween to snap
            // the position to whole units.
            this.slideTween = this.transform.DOLocalMoveX(this.activePosition.x + this.slideDisablePos, this.slideTime, true).SetDelay(0.3f);
        }

        /// <summary>
        /// コンボ
        /// </summary>
        public void AddCombo()
        {
            this.comboCount++;
            if (null != this.countText)
            {
                this.countText.text = this.comboCount.ToString();
            }

            // Later combos only update the text, because the panel is already in or sliding in.
            if (this.activeUI)
            {
                return;
            }

            this.activeUI = true;

            // A slide-out still waiting on its delay is dropped, so it cannot hide the new combo.
            if (null != this.slideTween) { this.slideTween.Kill(); }
            this.slideTween = this.transform.DOLocalMoveX(this.activePosition.x, this.slideTime, true);
        }

        /// <summary>
        /// コンボ数を返す
        /// </summary>
        /// <returns></returns>
        public int GetCombo()
        {
            return this.comboCount;
        }
    }
}
