/*
 * Middle-sized zombie whose death hook plays the EnemyDead effect at double scale. It fires when
 * the death animation reaches 92 percent of its normalized time, at most once.
 */
using UnityEngine;

namespace QuavoNor
{
	///中くらいサイズのゾンビ
	public class EnemyZombieMiddle : EnemyBase
	{
		const float DEAD_ANIM_END = 0.92f;
		//アニメーションイベントから呼ばれる（複雑だから）
		public override void OnRecieveStateUpdate ( EnemyAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			//死亡アニメーションでなかったら終了
			if ( EnemyAnimType.Dead != state.Anim ) return;
			//すでに死亡アニメーションが終わっているか
			if ( true == deadAnimEnd ) return;
			//既に死亡エフェクトを起動していたら（ここで弾いてるのは参照が辛いから）
			if ( true == playedDeadEffect ) return;
			//ゾンビが死んだ時のアニメーションのおおよその終了部分まで到達したら
			if ( DEAD_ANIM_END <= stateInfo.normalizedTime )
			{
				//爆発エフェクトを発生
				GameObject effect = SingletonBaseBehaviour<EffectManager>.Instance.Play( EffectLabel.EnemyDead, transform.position );
				// Play can return no object, so the scale is applied only when one came back.
				if ( null != effect )
				{
					effect.transform.SetLocalScale( 2f );
				}
				// The flag is set even when no effect object was returned, so there is no retry.
				playedDeadEffect = true;
			}
		}
	}
}
