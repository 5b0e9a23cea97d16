using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// カウンターの基底.
	/// Count is the shown number and endCount the number it counts to. Add and Set start a count
	/// from the shown number to the new end over the given time (Time.deltaTime, so a game pause
	/// does not hold it); a time of 0 or less jumps at once.
	/// </summary>
	public class CounterBase : BaseBehaviour
	{
		protected int Count { get; set; }
		protected int endCount;

		private int		startCount		= 0;
		private float	animTime		= 0f;
		private float	animTimer		= 0f;
		private bool	isAnimation		= false;

		/// <summary>毎フレーム: カウントを進める.</summary>
		public override void OnUpdate()
		{
			if (!this.isAnimation)
			{
				return;
			}

			this.animTimer += Time.deltaTime;
			if (this.animTime <= this.animTimer)
			{
				this.SkipAnimation();
				return;
			}

			float rate = this.animTimer / this.animTime;
			this.Count = this.startCount + Mathf.RoundToInt((this.endCount - this.startCount) * rate);
		}

		/// <summary>
		/// 加算. The end value grows by value and the shown number counts to it in time seconds.
		/// </summary>
		protected void Add(int value, float time)
		{
			this.Set(this.endCount + value, time);
		}

		/// <summary>
		/// 設定. The shown number counts from where it is to value in time seconds.
		/// </summary>
		protected void Set(int value, float time)
		{
			this.endCount		= value;
			this.startCount		= this.Count;
			this.animTime		= time;
			this.animTimer		= 0f;
			this.isAnimation	= true;

			if (time <= 0f)
			{
				this.SkipAnimation();
			}
		}

		/// <summary>
		/// アニメーションを飛ばす: the shown number becomes the end value at once.
		/// </summary>
		protected void SkipAnimation()
		{
			this.Count			= this.endCount;
			this.isAnimation	= false;
		}

		/// <summary>カウント中か.</summary>
		public bool IsAnimation()
		{
			return this.isAnimation;
		}
	}
}
