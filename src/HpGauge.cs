using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
    /// <summary>
    /// Gauge HP.
    /// </summary>
    public class HpGauge : BaseBehaviour
    {
        [SerializeField]
        private Image bg = null;
        [SerializeField]
        private Image backBar = null;
        [SerializeField]
        private Image frontBar = null;
        [SerializeField]
        private float value = 0f;
        [SerializeField]
        private float maxValue = 200f;

        // For auto drawing.
        private static Canvas         drawCanvas          = null;
        private static RectTransform  drawCanvasTransform = null;
        private static bool           drawSwitch          = false;
        private        Vector3        prevPosition        = Vector3.zero;
        private        Vector3        prevCameraPosition  = Vector3.zero;
        private        bool           setupFlag           = false;
        private        bool           prevDrawSwitch      = false;
        private        bool           visibleFlag         = false;

        // HP gauge sequence.
        private Sequence gaugeSequence = null;

        /// <summary>
        /// Getter/setter enemy target.
        /// </summary>
        public EnemyBase Target { get; set; }

        /// <summary>
        /// Getter/setter value.
        /// </summary>
        public float Value
        {
            get { return this.value;  }
            set {
                // Clamped to the range [0, maxValue]. decrease is old minus new, so it is
                // positive when HP drops.
                float checkValue = Mathf.Max(0f, Mathf.Min(value, this.maxValue));
                float decrease = this.value - checkValue;
                this.value = checkValue;
                // The sign of decrease chooses which bar jumps at once and which one follows
                // with a tween.
                this.changedValue(decrease);
            }
        }

        /// <summary>
        /// Getter/setter max value.
        /// </summary>
        public float MaxValue
        {
            get
            {
                return this.maxValue;
            }
            set
            {
                float checkValue = Mathf.Max(0f, value);
                this.maxValue = checkValue;
                this.value = Mathf.Min(this.value, this.maxValue);

                // Changing the maximum redraws both bars at once at the current ratio, without any
                // tween.
                Reset();
            }
        }

        /// <summary>
        /// Setter draw canvas static.
        /// </summary>
        /// <param name="target">Target canvas.</param>
        public static void SetCanvas(Canvas target)
        {
            if (null == target) {
                return;
            }

            HpGauge.drawCanvas          = target;
            HpGauge.drawCanvasTransform = target.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Setter draw canvas enable static.
        /// </summary>
        /// <param name="enable">If true, enable draw canvas.</param>
        public static void SetCanvasEnable(bool enable)
        {
            if (null == drawCanvas) {
                return;
            }

            // The switch flips only on a disabled-to-enabled change. This makes every gauge
            // recompute its position once, even if the target and camera have not moved.
            if (!drawCanvas.enabled && enable) {
                drawSwitch = !drawSwitch;
            }

            drawCanvas.enabled = enable;
        }

        /// <summary>
        /// 起動.
        /// </summary>
        public override void OnAwake()
        {
        }
        
        /// <summary>
        /// 開始.
        /// </summary>
        public override void OnStart()
        {
            this.Reset();
        }

        /// <summary>
        /// 更新.
        /// </summary>
        public override void OnUpdate()
        {
            if (null == drawCanvas) {
                return;
            }

            if (null == this.Target) {
                return;
            }

            // A gauge whose enemy became inactive gives itself back to the pool and forgets the
            // target.
            if (!this.Target.gameObject.activeSelf) {
                this.Target = null;
                SingletonBaseBehaviour<UiObjectPool>.Instance.ReleaseGameObject(this.gameObject);
                return;
            }

            // Nothing has moved and the canvas was not re-enabled, so the previous position is
            // still valid.
            if (!this.setupFlag &&
                drawSwitch == prevDrawSwitch		&&
                prevPosition == this.Target.transform.position	&&
                prevCameraPosition == Camera.main.transform.position) {

                return;
            }

            Vector2 localPoint = Vector2.zero;
            // Projects the enemy's world position onto the draw canvas, in its local space,
            // through that canvas's camera.
            Vector2 screenPos  = RectTransformUtility.WorldToScreenPoint(Camera.main, this.Target.transform.position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(drawCanvasTransform, screenPos, drawCanvas.worldCamera, out localPoint);
            this.gameObject.transform.localPosition = localPoint;

            this.prevPosition = this.Target.transform.position;
            this.prevCameraPosition = Camera.main.transform.position;
            this.prevDrawSwitch     = drawSwitch;

            // After Setup, the bars stay hidden until the first position update. This keeps a
            // gauge from flashing at a stale position; SetVisible stored the real visibility in
            // visibleFlag meanwhile.
            if (this.setupFlag) {
                this.setupFlag = false;

                this.bg.enabled        = this.visibleFlag;
                this.frontBar.enabled  = this.visibleFlag;
                this.backBar.enabled   = this.visibleFlag;

                return;
            }
        }

        /// <summary>
        /// Reset value of bars.
        /// </summary>
        public void Reset()
		{
			// A maxValue of 0 makes this ratio NaN or infinite; updateColor guards against it, but
			// this line does not.
			float rate		= this.value / this.maxValue;
			Vector3 scale	= this.backBar.rectTransform.localScale;
			scale.x			= rate;

            this.backBar.rectTransform.localScale   = scale;
            this.frontBar.rectTransform.localScale  = scale;

            // A catch-up tween still running would overwrite the new scale.
            if (null != this.gaugeSequence) {
                this.gaugeSequence.Kill();
            }
            this.gaugeSequence = null;
        }

        /// <summary>
        /// Quick set value (not change back-front bar).
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetValueQuick(float value)
        {
            // Both bars are set to the same scale at once, so no catch-up tween is shown.
            this.value               = Mathf.Max(0f, Mathf.Min(value, this.maxValue));
            float rate               = this.value / this.maxValue;
            this.frontBar.rectTransform.SetLocalScaleX(rate);
            this.backBar.rectTransform.SetLocalScaleX(rate);
            if (null != this.gaugeSequence) {
                this.gaugeSequence.Kill();
                this.gaugeSequence = null;
            }

            this.updateColor();
        }

        /// <summary>
        /// Setup gauge.
        /// </summary>
        public void Setup() {
            this.setupFlag              = true;
            this.bg.enabled        = false;
            this.frontBar.enabled  = false;
            this.backBar.enabled   = false;
        }

        /// <summary>
        /// Setter gauge visible.
        /// </summary>
        /// <param name="enable">If true, visible gauge.</param>
        public void SetVisible(bool enable) {
            this.visibleFlag = enable;
            if (!this.setupFlag) {
                this.bg.enabled        = enable;
                this.frontBar.enabled  = enable;
                this.backBar.enabled   = enable;
            }
        }

        /// <summary>
        /// Change color bars.
        /// </summary>
        private void updateColor()
        {
            if (0f == this.MaxValue) {
                return;
            }

            if (null == this.frontBar) {
                return;
            }
            if (null == this.backBar) {
                return;
            }

            float rate = this.Value / this.MaxValue;

            // Color bands by HP ratio: above BorderDamaged it is fine, above BorderDanger it is
            // damaged, otherwise danger.
            if (GraphicsParam.Entity.BorderDamaged < rate)
            {
                this.frontBar.color = GraphicsParam.Entity.ColorFine;
                this.backBar.color = GraphicsParam.Entity.BackColorFine;
            }
            else if (GraphicsParam.Entity.BorderDanger < rate)
            {
                this.frontBar.color = GraphicsParam.Entity.ColorDamaged;
                this.backBar.color = GraphicsParam.Entity.BackColorDamaged;
            }
            else
            {
                this.frontBar.color = GraphicsParam.Entity.ColorDanger;
                this.backBar.color = GraphicsParam.Entity.BackColorDanger;
            }
        }

        /// <summary>
        /// When changed value.
        /// </summary>
        /// <param name="decrease">Old value minus new value.</param>
        private void changedValue(float decrease)
        {
            if (decrease > 0f) {
                this.reducedValue(decrease);
            } else if (0f > decrease) {
                this.gainedValue(-decrease);
            }

            this.updateColor();
        }

        /// <summary>
        /// When decrement value event.
        /// </summary>
        /// <param name="decrement">Value decrement.</param>
        private void reducedValue(float decrement)
        {
            // An HP drop moves the front bar first and the back bar then follows.
            this.animateBar(this.value / this.maxValue, this.frontBar, this.backBar);
        }

        /// <summary>
        /// When increment value event.
        /// </summary>
        /// <param name="increment">Value increment.</param>
        private void gainedValue(float increment)
        {
            // Here the back bar jumps to the new ratio and the front bar catches up.
            this.animateBar(this.value / this.maxValue, this.backBar, this.frontBar);
        }

        /// <summary>
        /// Setter animation of bars.
        /// </summary>
        /// <param name="scaleX">Scale x axis.</param>
        /// <param name="leadBar">Bar of lead scale.</param>
        /// <param name="animationBar">Bar of animate scale.</param>
        private void animateBar(float scaleX, Image leadBar, Image animationBar)
        {
            Vector3 scale			= leadBar.rectTransform.localScale;
            scale.x					= scaleX;
            leadBar.rectTransform.localScale	= scale;

            // Kill animation of previous.
            if (null != this.gaugeSequence) {
                // Only one catch-up tween runs at a time; a new change replaces the old one.
                this.gaugeSequence.Kill();
            }
            // Create animation.
            this.gaugeSequence		= DOTween.Sequence();
            // The trailing bar waits 0.3 s and then moves for 0.5 s.
            this.gaugeSequence.Append(animationBar.rectTransform.DOScaleX(scaleX, 0.5f).SetDelay(0.3f));
            this.gaugeSequence.AppendCallback(() => {
                this.gaugeSequence = null;
            });
        }
    }
}
