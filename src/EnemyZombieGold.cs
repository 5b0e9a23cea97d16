/*
 * Gold zombie whose death hook plays a SpecialCoin effect 0.6 units along z from its position. It
 * fires once the death animation passes 80 percent of its normalized time and is not already
 * finished.
 */
using UnityEngine;

namespace QuavoNor
{
	///金色のゾンビ
	public class EnemyZombieGold : EnemyBase
	{
		const float DEAD_ANIM_END = 0.8f;
		static readonly Vector3 DEAD_EFF_OFFSET = new Vector3( 0f, 0f, 0.6f );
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
				SingletonBaseBehaviour<EffectManager>.Instance.Play( EffectLabel.SpecialCoin, transform.position + DEAD_EFF_OFFSET );
				// Once this flag is set, later state updates return early, so the coin effect
				// plays a single time.
				playedDeadEffect = true;
			}
		}
	}
}
