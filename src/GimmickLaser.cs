/*
 * Laser gimmick: a ball hit runs the base hit step, switches the ball manager to laser mode, plays
 * an effect and sound, and disables the trigger; GetSize reports the box collider's size.
 */
using UnityEngine;

//****************************************
//
// レーザーギミッククラス
//
//****************************************
namespace QuavoNor
{
	public class GimmickLaser : GimmickBase
	{
		/// <summary>
		/// ボールのヒット処理
		/// </summary>
		protected override void hitBall( Ball ball )
		{
			base.hitBall( ball );

			//ボールのモード変更を行う
			SingletonBaseBehaviour<BallManager>.Instance.SetLaserMode();
			
			//エフェクト再生
			SingletonBaseBehaviour<EffectManager>.Instance.Play( EffectLabel.GmkLaser, this.transform.position );

			//SE再生
			SingletonBaseBehaviour<Sound>.Instance.PlaySE( Sound.SELabel.game_get_gimmick );

			//当たり判定を解除
			this.hitCol.enabled = false;
		}


		/// <summary>
		/// 判定用サイズを取得
		/// </summary>
		public override Vector3 GetSize()
		{
			// The cast requires a BoxCollider on the object.
			BoxCollider col = (BoxCollider)this.hitCol;
			return col.size;
		}
	}
}
