/*
 * Moves an IFade mask range over time. FadeIn and FadeOut record a start, a target, a duration and
 * a callback. Update then lerps the range by elapsed time each frame. When the rate reaches 1,
 * Update ends the fade and runs the callback once. The range field holds the current value, and
 * every step reads and writes it.
 */
using System;
using UnityEngine;

/// <summary>
/// 画面遷移のフェード
/// IFade（FadeImage / FadeUI）のマスク範囲を時間をかけて動かす
/// FadeIn  : 画面を覆う（範囲 0 → 1）。シーン切り替えの前に呼ぶ
/// FadeOut : 画面を出す（範囲 1 → 0）。シーンの準備ができたら呼ぶ
/// </summary>
public class Fade : MonoBehaviour
{
	// IFade を実装したコンポーネント（FadeImage / FadeUI）
	[SerializeField]
	private MonoBehaviour fadeTarget;

	// 開始時の範囲（1 = 覆った状態で起動し、最初のシーンが FadeOut する）
	[SerializeField]
	private float range = 1f;

	private IFade fade;
	private float startRange;
	private float endRange;
	private float fadeTime;
	private float timer;
	private Action onComplete;

	/// <summary>
	/// フェード中か
	/// </summary>
	public bool IsFade { get; private set; }

	void Awake()
	{
		// A fadeTarget that does not implement IFade leaves fade null, and updateRange then only
		// stores the range.
		this.fade = this.fadeTarget as IFade;
	}

	void Start()
	{
		this.updateRange(this.range);
	}

	/// <summary>
	/// 画面を覆う
	/// </summary>
	public void FadeIn(float time, Action action = null)
	{
		this.startFade(1f, time, action);
	}

	/// <summary>
	/// 画面を出す
	/// </summary>
	public void FadeOut(float time, Action action = null)
	{
		this.startFade(0f, time, action);
	}

	private void startFade(float target, float time, Action action)
	{
		// フェード中に呼ばれたら今の範囲から新しい方向へ動かす（前のコールバックは呼ばない）
		this.startRange = this.range;
		this.endRange = target;
		this.fadeTime = time;
		this.timer = 0f;
		this.onComplete = action;
		this.IsFade = true;
	}

	void Update()
	{
		if (!this.IsFade)
		{
			return;
		}

		this.timer += Time.deltaTime;
		// A zero or negative time finishes on the first Update. For example, fadeTime 0.5 and
		// timer 0.25 give rate 0.5, which is halfway from startRange to endRange.
		float rate = (0f < this.fadeTime) ? Mathf.Clamp01(this.timer / this.fadeTime) : 1f;
		this.updateRange(Mathf.Lerp(this.startRange, this.endRange, rate));

		if (rate < 1f)
		{
			return;
		}

		// コールバックの中で次のフェードを始められるように、先に終了させてから呼ぶ
		this.IsFade = false;
		Action action = this.onComplete;
		this.onComplete = null;
		if (null != action)
		{
			action();
		}
	}

	private void updateRange(float value)
	{
		this.range = value;
		if (null != this.fade)
		{
			this.fade.UpdateMaskCutout(value);
		}
	}
}
