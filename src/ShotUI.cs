/*
 * Draws the aiming line for a shot as a LineRenderer path that starts at the ball and bounces off
 * walls. SetBallPos must come before SetStartTouchPos, which anchors the line at the ball; each
 * SetCurrentTouchPos then aims opposite to the drag and rebuilds the path with setShotRay. Touch
 * coordinates are laid onto a horizontal plane at height lineUiPosY, with touch x kept as x and
 * touch y used as z. The laser flag changes the line color, the cast radius and whether enemies
 * stop the line.
 */
using UnityEngine;

namespace QuavoNor
{
    public class ShotUI : SingletonBaseBehaviour<ShotUI>
    {
        [SerializeField]
        private LineRenderer    lineRender;
        [SerializeField]
        private float           lineUiPosY;
        [SerializeField]
        private Camera          gameCamera;
        /// <summary>
        /// Recursion stops once count reaches this, so the path has at most maxRootRef + 1
        /// segments.
        /// </summary>
        [SerializeField]
        private int             maxRootRef;
        /// <summary>
        /// Total path length, shared across all segments.
        /// </summary>
        [SerializeField]
        private float           lineLength;
        [SerializeField]
        private Color normalColor;
        [SerializeField]
        private Color laserColor;

        private Vector3 ballPos;
        private Vector3 startPos;
        private Vector3 currentPos;
        private Ray shotRay;
        private bool laserFlag;

        public override void OnAwake()
        {
        }
        public override void OnStart()
        {
        }
        public override void OnUpdate()
        {
        }
        public void SetBallPos(Vector3 pos)
        {
            ballPos = pos;
        }

        public void SetStartTouchPos(Vector2 pos)
        {
            lineRender.enabled = true;
            shotRay.origin = ballPos;
            shotRay.direction = ballPos;
            startPos = pos;
            startPos.z = pos.y;
            startPos.y = lineUiPosY;
            // Both points sit on the ball, so the line has zero length until the first drag
            // update.
            lineRender.positionCount = 2;
            lineRender.SetPosition(0, ballPos);
            lineRender.SetPosition(1, ballPos);
        }

        private void setShotRay(int count, Ray ray, float length)
        {
            // In laser mode only walls are cast against, so the line passes through enemies.
            int layer = LayerMask.GetMask("Wall");
            if (!laserFlag)
            {
                layer |= LayerMask.GetMask("Enemy");
            }
            RaycastHit hit;
            // A sphere of the ball's radius is cast, so the line bends where the ball's surface
            // would touch, not where its centre would.
            if (Physics.SphereCast(ray, GameParam.GetBallSize(laserFlag)*0.5f, out hit, Mathf.Infinity, layer)) 
            {
                lineRender.positionCount = count+2;
                // Each hit adds a point at the hit or at the remaining length, whichever is
                // nearer. With 10 units left and a wall 4 away, the point sits at 4 and the
                // reflected cast gets 6; with a wall 12 away, the point sits at 10 and tracing
                // stops.
                float distance = Mathf.Min(hit.distance, length);
                Vector3 end = ray.origin + ray.direction * distance;
                lineRender.SetPosition(count+1, end);
                if (maxRootRef <= count)
                {
                    return;
                }
                if (length - (hit.distance) <= 0f)
                {
                    return;
                }
                // An enemy hit ends the path without a bounce.
                if (hit.collider.gameObject.CompareTag("Enemy"))
                {
                    return;
                }
                Vector3 reflection = Vector3.Reflect(ray.direction, hit.normal);
                Ray refRay = new Ray(end, reflection);
                setShotRay(count + 1, refRay, length - hit.distance);
            }
        }

        public void SetCurrentTouchPos(Vector2 pos)
        {
            currentPos.x = pos.x;
            currentPos.y = lineUiPosY;
            currentPos.z = pos.y;
            // The direction points from the current touch back to the start touch, so dragging one
            // way aims the other.
            shotRay.direction = startPos - currentPos;
            setShotRay(0, shotRay, lineLength);
        }
        public void ClearTouchUI()
        {
            lineRender.enabled = false;
        }

        public void SetVisible(bool enable)
        {
            lineRender.enabled = enable;
        }

        public void SetLaserFlag(bool enable)
        {
            laserFlag = enable;
            lineRender.material.color = laserFlag ? laserColor : normalColor;
        }
    }
}
