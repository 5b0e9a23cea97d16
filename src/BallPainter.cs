/*
 * Stamps floor marks where this object touches a collider tagged "Floor" during the paintTime
 * seconds after WriteEnable. The brush alpha fades in step with the remaining time, and extra
 * stamps are placed between consecutive contact points to fill gaps. FixedUpdate counts the timer
 * down, and GlobalData.BloodPaintEnable turns off both the timer and the painting.
 */
using UnityEngine;

namespace QuavoNor
{
    public class BallPainter : BaseBehaviour
    {
		[SerializeField] Es.InkPainter.Brush brush;
		/// <summary>
		/// Number of extra stamps between two contacts; 3 places them at 1/4, 2/4 and 3/4 of the
		/// way.
		/// </summary>
		[SerializeField] int divCount = 3;
        [SerializeField] float paintTime = 0.3f;

        // ペイント対象
        Es.InkPainter.InkCanvas targetCanvas;

        // ペイント時間
        float writeTimer;

        // ペイント開始フラグ
        bool writeInit;

        // 前回ペイント位置
        Vector3 beforePaintPos;

        // 初期のブラシアルファ
        float defaultBrushAlpha;

        public override void OnAwake()
        {
            writeTimer = 0f;
            writeInit = false;
            defaultBrushAlpha = brush.Color.a;
        }

        public override void OnStart()
        {
        }

        public override void OnFixedUpdate()
        {
            if (!GlobalData.BloodPaintEnable) { return; }

            if (writeTimer <= 0f)
            {
                return;
            }

            // When the timer runs out, the next WriteEnable starts again from a zeroed previous
            // position.
            writeTimer -= Util.DeltaTime;
            if (writeTimer <= 0f)
            {
                writeTimer = 0f;
                beforePaintPos = Vector3.zero;
            }
        }

        /// <summary>
        /// 衝突イベント
        /// </summary>
        public void OnCollisionStay(Collision collision)
        {
            if (!GlobalData.BloodPaintEnable) { return; }
            if (!enabled) { return; }
            if (writeTimer <= 0f)
            {
                return;     // ペイント時間外
            }

            if (!collision.gameObject.CompareTag("Floor"))
            {
                return;     // 床以外は判定しない
            }

            bool paintFlag = false;     // ペイントフラグ
            Color brushColor = brush.Color;
            // Alpha falls linearly to zero; with paintTime 0.3 and 0.15 s left, the brush is at
            // half its starting alpha.
            brushColor.a = defaultBrushAlpha * (writeTimer / paintTime); 
            brush.Color = brushColor;

            foreach (ContactPoint _cp in collision.contacts)
            {
                if (null == targetCanvas)
                {
                    // The first InkCanvas found on a contacted collider is cached and painted from
                    // then on.
                    targetCanvas = _cp.otherCollider.GetComponent<Es.InkPainter.InkCanvas>();
                }

                if (targetCanvas != null)
                {
                    // ペイントする
                    targetCanvas.Paint(brush, _cp.point);

                    // 分割ペイントを行うかの判定
                    bool smoothPaint = true;
                    if (paintFlag)
                    {
                        smoothPaint = false;        // 一回のCollisionでは一度だけ分割ペイントを行う
                    }
                    else if (beforePaintPos == _cp.point)
                    {
                        smoothPaint = false;        // ペイント位置が同じ
                    }
                    else if (writeInit)
                    {
                        smoothPaint = false;        // ペイント開始直後
                    }
                    // The first contact after WriteEnable only stamps and records its point, so
                    // interpolation starts from the second contact.
                    writeInit = false;

                    // 分割ペイント
                    if (smoothPaint)
                    {
                        paintFlag = true;        // 分割ペイントフラグをオン

                        // ペイントの隙間を埋める処理
                        float div = 1f / (divCount + 1);
                        // With divCount 3, div is 0.25.
                        for (int i = 0; i < divCount; ++i)
                        {
                            Vector3 pos = Vector3.Lerp(beforePaintPos, _cp.point, div * (i + 1));
                            targetCanvas.Paint(brush, pos);
                        }

                    }

                    // Every painted contact becomes the start of the next gap fill, including
                    // contacts that were not interpolated.
                    beforePaintPos = _cp.point;
                }

            }
        }

        public void WriteEnable()
        {
            writeTimer = paintTime;
            writeInit = true;
        }
    }
}
