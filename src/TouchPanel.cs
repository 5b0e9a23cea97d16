/*
 * Reports the touch state and position for touch indexes 0 to 4, and uses the left mouse button as
 * index 0 when there is no touch at all. OnLateUpdate stores each index's position while it is
 * touched, so GetTouchPoint can return the last position after release. It also stores the mouse
 * position, which lets GetTouchState tell Moved from Stationary on the next frame.
 * GetTouchPosition converts the screen point through targetCamera, which has to be assigned.
 */
using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// タッチ入力（常駐シーン）
	/// タッチがあればタッチ、なければマウス（index 0 のみ）から状態と位置を返す
	/// 位置はスクリーン座標、GetTouchPosition のみ TargetCamera のワールド座標
	/// </summary>
	public class TouchPanel : SingletonBaseBehaviour<TouchPanel>
	{
		public enum TouchState
		{
			None,		// タッチなし
			Began,
			Moved,
			Stationary,
			Ended,
		}

		/// <summary>
		/// GetTouchPoint indexes lastTouchPoint by this bound, so an index of 5 or more throws
		/// there when that index is not currently touched.
		/// </summary>
		private const int TOUCH_MAX = 5;

		[SerializeField]
		private Camera targetCamera;

		private Vector2[] lastTouchPoint = new Vector2[TOUCH_MAX];
		private Vector2 prevMousePoint;

		public Camera TargetCamera { get { return this.targetCamera; } }

		public override void OnLateUpdate()
		{
			// 最後にタッチしていた位置と、マウス移動判定用の位置を記録
			for (int i = 0; i < TOUCH_MAX; i++)
			{
				if (TouchState.None != GetTouchState(i))
				{
					this.lastTouchPoint[i] = GetTouchPoint(i);
				}
			}
			this.prevMousePoint = Input.mousePosition;
		}

		/// <summary>
		/// タッチ状態
		/// </summary>
		public TouchState GetTouchState(int index = 0)
		{
			if (index < Input.touchCount)
			{
				switch (Input.GetTouch(index).phase)
				{
				case TouchPhase.Began:		return TouchState.Began;
				case TouchPhase.Moved:		return TouchState.Moved;
				case TouchPhase.Stationary:	return TouchState.Stationary;
				// Ended and Canceled both map to Ended.
				default:					return TouchState.Ended;
				}
			}

			// The mouse stands in only for index 0, and only while no touch is present.
			if (0 != index || 0 < Input.touchCount)
			{
				return TouchState.None;
			}

			if (Input.GetMouseButtonDown(0))
			{
				return TouchState.Began;
			}
			if (Input.GetMouseButtonUp(0))
			{
				return TouchState.Ended;
			}
			if (Input.GetMouseButton(0))
			{
				// Compared with the mouse position recorded in the previous OnLateUpdate, so a
				// button held on the same pixel reports Stationary.
				return (this.prevMousePoint != (Vector2)Input.mousePosition) ? TouchState.Moved : TouchState.Stationary;
			}
			return TouchState.None;
		}

		/// <summary>
		/// 現在のタッチ位置（スクリーン座標、タッチがなければ最後の位置）
		/// </summary>
		public Vector2 GetTouchPoint(int index)
		{
			if (index < Input.touchCount)
			{
				return Input.GetTouch(index).position;
			}
			// Includes the mouse-up frame, so the Ended frame still returns the release position.
			if (0 == index && 0 == Input.touchCount && (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)))
			{
				return Input.mousePosition;
			}
			return this.lastTouchPoint[index];
		}

		/// <summary>
		/// 最後にタッチしていた位置（スクリーン座標、離した瞬間は離した位置）
		/// GetTouchPoint がすでにそれを返す（タッチがなければ最後の位置）
		/// </summary>
		public Vector2 GetLastTouchPoint(int index)
		{
			return GetTouchPoint(index);
		}

		/// <summary>
		/// タッチ位置（TargetCamera のワールド座標）
		/// </summary>
		public Vector3 GetTouchPosition(int index)
		{
			// The screen point's z is 0, so the result lies at the camera's own depth. Its x and y
			// are meaningful for an orthographic camera.
			return this.targetCamera.ScreenToWorldPoint(GetTouchPoint(index));
		}
	}
}
