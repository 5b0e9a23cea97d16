/*
 * Keeps this camera's viewport at the aspect ratio of SystemConfig.Instance.Resolution by
 * shrinking and centring its normalized rect. OnAwake caches the configured width-to-height ratio
 * and the camera's starting rect size, and adjusts at once if the camera's aspect is off by at
 * least marginAspectRate. OnUpdate repeats that check every frame. updateScreenRate compares
 * height-to-width ratios and narrows either the width (bars at the sides) or the height (bars top
 * and bottom).
 */
using UnityEngine;

namespace QuavoNor
{
    public class AspectCamera : BaseBehaviour
    {
        float aspectRate;
        Camera myCamera;

        float defaultWidth;
        float defaultHeight;

        /// <summary>
        /// Tolerance on the width-to-height difference; with 0.01, a camera aspect of 1.775 against
        /// a target of 1.7778 counts as matching and the rect is left alone.
        /// </summary>
        [SerializeField]
        float marginAspectRate = 0.01f;

        public override void OnAwake()
        {
            // 基本とするアスペクト比
            this.aspectRate = SystemConfig.Instance.Resolution.x / SystemConfig.Instance.Resolution.y;

            this.myCamera = this.GetComponent<Camera>();

            // 基本とするカメラrectサイズを記憶しておく
            this.defaultWidth = this.myCamera.rect.width;
            this.defaultHeight = this.myCamera.rect.height;

            // アスペクト比の差がある時のみ実行
            if (this.isChangeAspect()) {
                this.updateScreenRate();
            }
        }

        public override void OnStart()
        {
            this.myCamera.ResetAspect();
        }

        void updateScreenRate()
        {
            // 特定のアスペクト比(横長設定)を維持するようにカメラのRectをいじる
            // h:w
            float changedAspectRate = SystemConfig.Instance.Resolution.y / SystemConfig.Instance.Resolution.x;
            // h:w
            float myScreenRate = Screen.height / (float)Screen.width;

            // Worked case: a 1920x1080 setting gives 0.5625, and a 2400x1080 screen gives 0.45, so
            // the screen is relatively wider; mulrate = 0.45 / 0.5625 = 0.8, giving a rect at x
            // 0.1 with width 0.8. A taller 1080x1920 screen takes the else branch with mulrate
            // 0.5625 / 1.778 ≈ 0.316 and a y offset of about 0.342.
            if (changedAspectRate > myScreenRate) {
                // デフォルトから狭めないと行けない分の横から割合

                // 設定のアスペクト比と同じあたまで画面を狭めた時に横幅がどれくらいになるか
                float mulrate = myScreenRate / changedAspectRate;
                // Only the width is recomputed here; the height keeps the value cached in OnAwake,
                // as the width does in the other branch.
                myCamera.rect = new Rect((1f - mulrate) * 0.5f, 0, mulrate, this.defaultHeight);
            } else {
                float mulrate = changedAspectRate / myScreenRate;
                myCamera.rect = new Rect(0, (1f - mulrate) * 0.5f, this.defaultWidth, mulrate);
            }

            // ResetAspect makes camera.aspect follow the new pixel rect, so the next
            // isChangeAspect sees a diff under the margin and OnUpdate stops re-adjusting.
            this.myCamera.ResetAspect();
        }

        /// <summary>
        /// カメラアスペクトとシステム設定のアスペクトの差が一定以上かどうか
        /// 一定以上ならRectを調整する形に
        /// </summary>
        /// <returns>The change aspect.</returns>
        bool isChangeAspect()
        {
            var diff = this.myCamera.aspect - this.aspectRate;

            if (Mathf.Abs(diff) < this.marginAspectRate) {
                return false;
            }

            return true;
        }

        public override void OnUpdate()
        {
            if (false == this.isChangeAspect()) {
                return;
            }

            this.updateScreenRate();
            this.myCamera.ResetAspect();
        }
    }
}
