/*
 * Boss zombie enemy that scales its max HP with a period curve, adds boss voices to hit and death
 * sounds, and runs a scripted entry cutscene. StartEntryEvent raises entryEventFlag and starts
 * onUpdateEntryEvent. That coroutine hides the model, shadow and HP gauge and lowers BGM volume.
 * It then plays a DOTween sequence that flies the camera to the boss, reveals the model with its
 * entry animation, shakes the camera and returns it. After that it restores the volume and gauge
 * and clears the flag, which IsEntryCompleted reports. The death explosion fires once, when the
 * death animation reaches DEAD_ANIM_END.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

namespace QuavoNor
{
	///ボスゾンビ敵
	public class EnemyZombieBoss : EnemyBase
	{
		/// <summary>
		/// Fraction of the death animation's normalized time (0 to 1) at which the explosion
		/// starts.
		/// </summary>
		const float DEAD_ANIM_END = 0.95f;
		/// <summary>
		/// BGM volume the entry event fades to over 1.5 seconds.
		/// </summary>
		static float BGM_VOLUME = 0.6f;
		static readonly Vector3 DEAD_EFF_OFFSET = new Vector3(0f, 0f, 0.5f);

		bool entryEventFlag = false;
		const float SPR_SHADOW_SCALE = 4f;
		protected override float getMaxHp ( int period )
		{
			GameParam.EnemyParam param = GameParam.GetEnemyParam ( enemyType );
			// For example, a base HP of 100 with the boss curve giving 3 at this period yields a
			// max HP of 300.
			return param.HP * BaseScriptableObject<GameParam>.Entity.EnemyUpHpCurveBoss.Evaluate( period );
		}
		protected override void playHitSE ()
		{
			base.playHitSE ();
			SingletonBaseBehaviour<Sound>.Instance.PlayVoice( Sound.VOICELabel.boss_damage );
		}
		protected override void playDeathSE ()
		{
			base.playDeathSE();
			// The death voice is stopped before it is played again.
			SingletonBaseBehaviour<Sound>.Instance.StopVoice( Sound.VOICELabel.boss_death );
			SingletonBaseBehaviour<Sound>.Instance.PlayVoice( Sound.VOICELabel.boss_death );
		}
		public void StartEntryEvent ()
		{
			// Set here as well as inside the coroutine, so IsEntryCompleted reads false as soon as
			// this returns.
			entryEventFlag = true;
			StartCoroutine( onUpdateEntryEvent() );
		}
		IEnumerator onUpdateEntryEvent ()
		{
			//エントリーイベントが始まったのでtrue
			entryEventFlag = true;
			
			// カメラ演出
			var camera = SingletonBaseBehaviour<GameCamera>.Instance.gameCamera;
			// The camera pose is captured before any tween so the last steps of the sequence can
			// return it with local-space moves.
			var startPos = camera.transform.localPosition;
			var startRot = camera.transform.localEulerAngles;
			bool completeFlag = false;

			// The model stays hidden until the first sequence callback, and the shadow stays at
			// scale 0 until the shadow callback tweens it.
			HpGauge.SetCanvasEnable( false );
			meshRenderer.enabled = false;
			if ( null != shadow ) shadow.transform.SetLocalScale( 0f );
			yield return null;

			// Saved before the fade, then written back directly once the sequence reports
			// completion.
			var prevBgmVolume = SingletonBaseBehaviour<Sound>.Instance.Param.BGMVolume;
			DOTween.To(
				() => SingletonBaseBehaviour<Sound>.Instance.Param.BGMVolume,
				( x ) =>
				{
					SingletonBaseBehaviour<Sound>.Instance.Param.BGMVolume = x;
				},
				BGM_VOLUME,
				1.5f
			);
			SingletonBaseBehaviour<Sound>.Instance.PlayVoice( Sound.VOICELabel.boss_entry, 2.8f );
			SingletonBaseBehaviour<Sound>.Instance.PlaySE( Sound.SELabel.game_boss_appear, 2.1f );
			
			// The first four tweens run together: the camera moves above and behind the boss (8
			// up, 6 back) over 1.5 seconds while pitching to 31 degrees over 1.8 seconds. The
			// callback that reveals the model runs only after all four finish.
			var seq = DOTween.Sequence()
				.Append( camera.transform.DOMoveX( transform.position.x, 1.5f ).SetEase( Ease.OutQuart ) )
				.Join( camera.transform.DOMoveY( transform.position.y + 8f, 1.5f ).SetEase( Ease.OutCubic ) )
				.Join( camera.transform.DOMoveZ( transform.position.z + -6f, 1.5f ).SetEase( Ease.OutQuart ) )
				.Join( camera.transform.DORotate( new Vector3( 31f, 0f, 0f ), 1.8f ) )
				.AppendCallback( () =>
				{
					meshRenderer.enabled = true;
					anim.Play("GameModel_Zombie_Entry(Boss)");
					SingletonBaseBehaviour<Sound>.Instance.PlaySE( Sound.SELabel.game_entry_boss, 0.16f );
				} );

			if( null != shadow )
			{
				// Added only with a shadow; the callback starts a 0.25s scale tween that runs on its
				// own and does not lengthen the sequence.
				seq.AppendCallback( () => shadow.transform.DOScale( getShadowScale(), 0.25f ) );
			}

			seq.AppendCallback( () => SingletonBaseBehaviour<EffectManager>.Instance.PlayDelayed( EffectLabel.Smoke, this.transform.localPosition, 3f, Quaternion.identity, 0.09f ) )
				.Append( camera.transform.DORotate( new Vector3( 30f, 0f, 0f ), 0.18f ).SetEase( Ease.OutSine ) )
				.Append( camera.transform.DORotate( new Vector3( 38f, 0f, 0f ), 0.07f ).SetEase( Ease.InSine ) )
				.Append( camera.transform.DOShakePosition( 0.3f, 0.4f, 10 ) )
				.AppendInterval( 0.4f )
				.Append( camera.transform.DOMove( camera.transform.forward * 1f, 0.08f ).SetEase( Ease.OutQuad ).SetRelative() )
				.Append( camera.transform.DOShakePosition( 0.6f, 0.4f, 30 ) )
				.Join( camera.transform.DOShakePosition( 0.7f, 0.08f, 40 ).SetDelay( 0.9f ) )
				.AppendInterval( 0.4f )
				.Append( camera.transform.DOLocalMove( startPos, 1f ) )
				.Join( camera.transform.DOLocalRotate( startRot, 1f ) )
				.AppendCallback( () => completeFlag = true );

			//終了するまで待つ
			while( false == completeFlag ) yield return null;

			// Written straight back rather than tweened, so any difference from the ducked level
			// shows as a jump.
			SingletonBaseBehaviour<Sound>.Instance.Param.BGMVolume = prevBgmVolume;

			HpGauge.SetCanvasEnable( true );

			//エントリーイベント終了を通達
			entryEventFlag = false;
		}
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
				SingletonBaseBehaviour<GameCamera>.Instance.Shake( ShakeType.BossDead );
				// The explosion is placed 0.5 units along z from the boss, and playedDeadEffect
				// stops later state updates from repeating it.
				SingletonBaseBehaviour<EffectManager>.Instance.Play( EffectLabel.BossDead, transform.position + DEAD_EFF_OFFSET );
				playedDeadEffect = true;
			}
		}
		//エントリーイベント完了しているか返す（エントリーイベント中はfalseを返す）
		public override bool IsEntryCompleted ()
		{
			return !entryEventFlag;
		}
		protected override float getShadowScale ()
		{
			return SPR_SHADOW_SCALE;
		}
	}
}
