/*
 * Stamps a randomly chosen brush at a world point on one canvas, scaled by the given size times a
 * random factor.
 */
using Es.InkPainter;
using UnityEngine;

namespace QuavoNor
{
    /// <summary>
    /// 血ペイント
    /// </summary>
    public class BloodPainter : SingletonBaseBehaviour<BloodPainter>
    {
        [SerializeField] InkCanvas targetCanvas;
        [SerializeField] float baseBrushScale;
        [SerializeField] float randBrushScale;
        [SerializeField] Brush[] brushList;

        public override void OnAwake()
        {
        }

        public override void OnStart()
        {

        }

        public override void OnUpdate()
        {
        }

        /// <summary>
        /// 描画
        /// </summary>
        public bool Entry(Vector3 worldPoint, float size)
        {
            // When painting is turned off this reports success without painting; it returns false
            // only when no canvas is set.
            if (!GlobalData.BloodPaintEnable) { return true; }
            if (null == targetCanvas) { return false; }

            Brush paintBrush = brushList[Random.Range(0, brushList.Length)];
            // With size 2, base 1 and rand 0.5, the scale falls between 2 and 3; the value stays
            // on the shared brush.
            paintBrush.Scale = size * (baseBrushScale + Random.value * randBrushScale);
            return targetCanvas.Paint(paintBrush, worldPoint);
        }
    }
}
