/*
 * Ball pickup gimmick: when hit, it runs the base hit step, has the ball manager split the hit
 * ball and raise its count, plays an effect and sound, then switches off its own trigger.
 */
using UnityEngine;
using QuavoNor;

namespace QuavoNor
{
	public class GimmickBall : GimmickBase
	{
		protected override void hitBall( Ball ball )
		{
			base.hitBall( ball );

			SingletonBaseBehaviour<BallManager>.Instance.Split( ball );

			//ボールの増加
			SingletonBaseBehaviour<BallManager>.Instance.BallCount++;

			SingletonBaseBehaviour<EffectManager>.Instance.Play( EffectLabel.GmkBall, this.transform.position );

			//SE再生
			SingletonBaseBehaviour<Sound>.Instance.PlaySE( Sound.SELabel.game_get_gimmick );
			this.hitCol.enabled = false;
		}

		public override Vector3 GetSize()
		{
			BoxCollider col = (BoxCollider)this.hitCol;
			return col.size;
		}
	}
}
