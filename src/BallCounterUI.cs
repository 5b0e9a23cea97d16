/*
 * Positions a count label over a ball on a UI canvas and shows the count as "×" followed by the
 * number. OnAwake caches the canvas RectTransform, which SetPosition uses, so SetPosition should
 * not be called before OnAwake has run. SetPosition projects the world position through the main
 * camera to a screen point, then into the canvas's local space, and adds a fixed offset.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
	/// <summary>
	/// ボール数カウンターUI.
	/// </summary>
	public class BallCounterUI : BaseBehaviour
	{
		[SerializeField]
		private Canvas drawCanvas;

		[SerializeField]
		private Text countText;

		[SerializeField]
		private Vector2 offsetPos;


		private const int STRING_CAPACITY = 4; // 表示文字数.


		private RectTransform drawCanvasTransform;
		private Vector3 targetPos;
		private StringBuilder stringBuilder = new StringBuilder(STRING_CAPACITY);


		public override void OnAwake()
		{
			drawCanvasTransform = drawCanvas.gameObject.GetComponent<RectTransform>();
		}

		public override void OnStart()
		{
		}

		public override void OnUpdate()
		{
		}

		//----------------------------------------
		// public methods.

		/// <summary>
		/// 有効化.
		/// </summary>
		public void SetActive(bool active)
		{
			// 子オブジェクトごと有効化.
			gameObject.SetActive(active);
		}

		/// <summary>
		/// 位置をセット.
		/// </summary>
		public void SetPosition(Vector3 ballPos)
		{
			// Skips reprojection when the ball has not moved. targetPos starts at zero, so a first
			// call with a ball exactly at the origin leaves the label where it is.
			if (targetPos == ballPos) { return; }

			targetPos = ballPos;

			var localPos = Vector2.zero;

			var pos = RectTransformUtility.WorldToScreenPoint(Camera.main, targetPos);

			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(drawCanvasTransform, pos, drawCanvas.worldCamera, out localPos))
			{
				return;
			}

			localPos += offsetPos;

			transform.localPosition = localPos;
		}

		/// <summary>
		/// カウントをセット.
		/// </summary>
		public void SetCount(int value)
		{
			// Negative counts are clamped, so -3 is shown as "×0".
			if (value < 0) { value = 0; }

			// The builder is reused across calls, so it must be cleared before appending.
			stringBuilder.Length = 0;
			stringBuilder.Append("×");
			stringBuilder.Append(value);

			countText.text = stringBuilder.ToString();
		}
	}
}
