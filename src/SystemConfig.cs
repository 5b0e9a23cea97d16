/*
 * Holds two inspector-set values that other code reads through getters: the scene fade time in
 * seconds (default 0.5) and the reference resolution (default 640×1136).
 */
using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// システム設定（常駐シーン）
	/// </summary>
	public class SystemConfig : SingletonBaseBehaviour<SystemConfig>
	{
		// シーン遷移のフェード時間（秒）
		[SerializeField]
		private float fadeTime = 0.5f;

		// 基準解像度（レターボックス、カメラ、キャンバスの基準）
		[SerializeField]
		private Vector2 resolution = new Vector2(640f, 1136f);

		public float FadeTime { get { return this.fadeTime; } }

		public Vector2 Resolution { get { return this.resolution; } }
	}
}
