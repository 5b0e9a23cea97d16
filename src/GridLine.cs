/*
 * Draws a play-field grid as one LineRenderer strip and fades its alpha. OnStart builds the points
 * once; SetVisible either starts the fade cycle or starts a fade to zero, and OnUpdate advances it
 * each frame by Util.DeltaTime. While visible the alpha keeps bouncing between alphaMin and
 * alphaMax, each leg lasting alphaAnimTime; after hiding, the fade runs to zero and then updates
 * stop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuavoNor
{
    /// <summary>
    /// グリッド線
    /// </summary>
    public class GridLine : BaseBehaviour
    {
        [SerializeField]
        private float gridWidth = 10.0f;

        [SerializeField]
        private float gridHeight = 20.0f;

        [SerializeField]
        private LineRenderer lineRender = null;

        [SerializeField]
        private Vector3 offsetPos;

        [SerializeField]
        private float marginSize = 0.0f;

        [SerializeField]
        private float alphaMin = 0.0f;
        [SerializeField]
        private float alphaMax = 0.0f;
        [SerializeField]
        private float alphaAnimTime = 0.0f;

        /// <summary>
        /// isViewGridLine is the requested visibility; alphaAnimPlaying stays true until a fade
        /// towards zero completes, so a hide request still gets its fade-out frames.
        /// </summary>
        private bool isViewGridLine = false;
        private bool alphaUpFlag = false;
        private bool alphaAnimPlaying = false;

        private float startAlpha = 0.0f;
        private float targetAlpha = 0.0f;
        private float currentAlpha = 0.0f;

        private float animTimer = 0.0f;
        
        public override void OnAwake()
        {

        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void OnStart()
        {
            Vector3[] linePositions = this.createLinePositions();
            this.lineRender.positionCount = linePositions.Length;
            this.lineRender.SetPositions(linePositions);
            this.animTimer = 0.0f;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public override void OnUpdate()
        {
            if (!this.isViewGridLine && !this.alphaAnimPlaying)
            {
                return;
            }

            float t = Mathf.Clamp01(this.animTimer / this.alphaAnimTime);
            float alpha = Mathf.Lerp(this.startAlpha, this.targetAlpha, t);
            // Writing through material changes this renderer's own material instance rather than
            // the shared asset.
            Color mc = this.lineRender.material.color;
            mc.a = alpha;
            this.lineRender.material.color = mc;
            this.currentAlpha = alpha;
            this.animTimer += Util.DeltaTime;
            // At the end of a leg the direction flips, so a min-to-max leg is followed by
            // max-to-min. When hidden the flip still happens, but no further updates run.
            if (1 <= t)
            {
                if(!this.isViewGridLine)
                {
                    this.alphaAnimPlaying = false; //透明に向かっている場合にアニメ終了
                }

                this.alphaUpFlag = !this.alphaUpFlag;
                this.animTimer = 0.0f;
                this.startAlpha = this.alphaUpFlag ? this.alphaMin : this.alphaMax;
                this.targetAlpha = this.alphaUpFlag ? this.alphaMax : this.alphaMin;
            }
        }

        /// <summary>
        /// ラインの位置を計算
        /// </summary>
        /// <returns></returns>
        private Vector3[] createLinePositions()
        {
            // marginSize extends every segment beyond the grid edge at both ends.
            float halfWidth = this.gridWidth * 0.5f;
            float halfHeight = this.gridHeight * 0.5f;
            float marginWidth = halfWidth + this.marginSize;
            float marginHeight = halfHeight + this.marginSize;

            List<Vector3> positions = new List<Vector3>();

            //縦線候補
            {
                // All points sit in one strip, so consecutive pairs are joined; alternating the
                // start side makes the line snake back and forth instead of crossing the grid
                // diagonally.
                bool left = true;
                int indexZ = 0;
                while (true)
                {
                    Vector3 p0 = new Vector3(left ? -marginWidth : marginWidth, 0, indexZ * GameConfig.GridSize);
                    Vector3 p1 = new Vector3(-p0.x, p0.y, p0.z);

                    p0 += this.offsetPos;
                    p1 += this.offsetPos;

                    positions.Add(p0);
                    positions.Add(p1);

                    // The row that first passes the bound is still added. Example with GridSize 1,
                    // gridHeight 20 and zero offset: rows land at z 0 through 21.
                    if ((this.gridHeight - this.offsetPos.z) < p0.z)
                    {
                        break;
                    }

                    left = !left;
                    indexZ++;
                }
            }

            //横線候補
            {
                bool top = false;
                int indexX = 0;
                while (true)
                {
                    Vector3 p0 = new Vector3(indexX * GameConfig.GridSize, 0, top ? -marginHeight : marginHeight);
                    Vector3 p1 = new Vector3(p0.x, p0.y, -p0.z);

                    p0 += this.offsetPos;
                    p1 += this.offsetPos;

                    // Shifting by -halfWidth and +halfHeight starts the columns at the grid's left
                    // edge and centres them on the rows' depth span.
                    p0.x -= halfWidth;
                    p1.x -= halfWidth;
                    p0.z += halfHeight;
                    p1.z += halfHeight;

                    positions.Add(p0);
                    positions.Add(p1);

                    top = !top;

                    // Same rule as the rows: with GridSize 1, gridWidth 10 and zero offset,
                    // columns land at x -5 through 6.
                    if ((halfWidth - this.offsetPos.x) < p0.x)
                    {
                        break;
                    }

                    indexX++;
                }
            }

            return positions.ToArray();
        }

        public void SetVisible(bool enable)
        {
            this.isViewGridLine = enable;
            if (enable)
            {
                this.startAlpha = this.alphaMin;
                this.targetAlpha = this.alphaMax;
                this.alphaAnimPlaying = true;
                this.alphaUpFlag = true;
            }
            else
            {
                // The fade-out starts from whatever alpha is showing now.
                this.startAlpha = this.currentAlpha;
                this.targetAlpha = 0.0f;
                this.animTimer = 0.0f;
                // With no fade running, OnUpdate returns early once hidden, so alpha is set to
                // zero at once.
                if (!this.alphaAnimPlaying)
                {
                    Color mc = this.lineRender.material.color;
                    mc.a = 0.0f;
                    this.lineRender.material.color = mc;
                }
            }
        }
    }
}
