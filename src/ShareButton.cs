/*
 * Shares a screenshot. A click starts a coroutine that asks ScreenCapture for a capture named
 * share and waits frame by frame until it is done. It then passes the file path to ShareSheet with
 * empty text. isSharing drops clicks while a capture is running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
	/// <summary>
	/// シェアボタン（常駐シーン）
	/// 押すと画面をキャプチャして、PNGをシェアシートに渡す
	/// </summary>
	public class ShareButton : SingletonBaseBehaviour<ShareButton>
	{
		private static readonly string CAPTURE_NAME = "share";

		[SerializeField]
		private Button button;

		[SerializeField]
		private ScreenCapture screenCapture;

		private bool isSharing;

		public override void OnAwake()
		{
			base.OnAwake();
			this.button.onClick.AddListener(this.onClick);
		}

		/// <summary>
		/// ボタンの表示・非表示
		/// </summary>
		public void SetActive(bool active)
		{
			this.button.gameObject.SetActive(active);
		}

		/// <summary>
		/// ボタンを押せるか
		/// </summary>
		public void SetControlEnable(bool enable)
		{
			this.button.interactable = enable;
		}

		private void onClick()
		{
			// キャプチャ中は受け付けない
			if (this.isSharing)
			{
				return;
			}
			base.StartCoroutine(this.share());
		}

		private IEnumerator share()
		{
			this.isSharing = true;

			this.screenCapture.StartCapture(CAPTURE_NAME);
			while (!this.screenCapture.IsDone)
			{
				yield return null;
			}

			ShareSheet.Share(this.screenCapture.GetPath(), string.Empty);

			// The flag is cleared only after Share returns, so the next click can start a new
			// capture.
			this.isSharing = false;
		}
	}
}
