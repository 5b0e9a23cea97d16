using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// フェーズ管理付きの基底.
	/// A plain int phase (0 at first): ChangePhase sets it, PhaseOnceCall is true on the first call
	/// after each change, and GetPhaseTimer is the time spent in the phase (Util.DeltaTime, counted
	/// before each OnUpdate). The subclass dispatches on GetCurrentPhase in its own OnUpdate.
	/// </summary>
	public class BasePhaseBehaviour : BaseBehaviour
	{
		private int		currentPhase	= 0;
		private bool	phaseOnce		= true;
		private float	phaseTimer		= 0f;

		protected override void Update()
		{
			this.phaseTimer += Util.DeltaTime;
			base.Update();
		}

		/// <summary>
		/// フェーズ変更. Asking for the phase already current changes nothing (the phase goes on:
		/// no second once-call, the timer keeps running), so a repeated event such as a second ball
		/// hitting an item does not start its action over.
		/// </summary>
		protected void ChangePhase(int phase)
		{
			if (phase == this.currentPhase)
			{
				return;
			}
			this.currentPhase	= phase;
			this.phaseOnce		= true;
			this.phaseTimer		= 0f;
		}

		/// <summary>現在のフェーズ.</summary>
		protected int GetCurrentPhase()
		{
			return this.currentPhase;
		}

		/// <summary>
		/// フェーズ変更後の最初の呼び出しだけtrue.
		/// </summary>
		protected bool PhaseOnceCall()
		{
			if (!this.phaseOnce)
			{
				return false;
			}
			this.phaseOnce = false;
			return true;
		}

		/// <summary>現在のフェーズに入ってからの時間 (秒).</summary>
		protected float GetPhaseTimer()
		{
			return this.phaseTimer;
		}
	}
}
