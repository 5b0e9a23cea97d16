/*
 * Moves one pooled ball after it is shot. While isShooting, OnLateUpdate stops the ball where it
 * crosses back over the shot line. Otherwise, from the second frame on, it steers the heading off
 * the four axis directions, pushes a stalled ball along z, restores lost speed and spins the
 * model. Shoot records the launch velocity as the speed reference and resets shootTimer, which
 * every time-based rule reads. OnUpdate sends the ball back to the ObjectPool once it leaves the
 * stage, invoking the single remove listener first.
 */
using System;
using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// ボール処理.
	/// </summary>
	public class Ball : BaseBehaviour
	{
		/// <summary>
		/// UnityEvent that passes the removed ball to its listener.
		/// </summary>
		public   class  EventRemove : UnityEngine.Events.UnityEvent<Ball>	{ }

		/// <summary>
		/// Seconds of near-stillness before checkMoveStop pushes the ball.
		/// </summary>
		private const	float			StopCheckTime		= 0.2f;		//!< 止まってる判定する時間.
		/// <summary>
		/// Distance along z that a stalled ball is pushed.
		/// </summary>
		private const	float			StopCheckMove		= 0.2f;		//!< 止まっている判定する移動距離.
		private const	float			VelocityMargin		= 1f;		//!< 移動準正誤.
		/// <summary>
		/// Compared against a difference of squared speeds, not of speeds.
		/// </summary>
		private const	float			VelocityMargin2		= 1f;		//!< 移動準正誤.
		private static readonly float	stopCheckLengthMargin	= 0.05f;
		/// <summary>
		/// Squared so it can be compared with sqrMagnitude without a square root: 0.05 becomes
		/// 0.0025.
		/// </summary>
		private static readonly float	stopCheckLengthMargin2
													= stopCheckLengthMargin * stopCheckLengthMargin;

		const	float		LASERBALL_ROT_SPD	= 10f;	// レーザーボールの回転スピード.

		private Rigidbody			rBody;				//!< 剛体.
		private SphereCollider		ballCol;
		private Vector3				prevPosition;
		/// <summary>
		/// Launch velocity recorded by Shoot and used as the reference in checkMoveVelocity.
		/// </summary>
		private Vector3				defaultVelocity;	//!< デフォルトブレ量.
		private float				defaultMagnitude;	//!< デフォルトブレ量.
		/// <summary>
		/// Seconds since Shoot, advanced at the end of each OnLateUpdate.
		/// </summary>
		private float				shootTimer;
		/// <summary>
		/// Accumulates while the ball moves less than 0.05 between late updates.
		/// </summary>
		private float				freezeTimer;
		private bool				isNextBall;			//!< 次のボール用フラグ.
		private bool				isShooting;			//!< ショット中フラグ.
		private bool				isLaser;
		/// <summary>
		/// True from Shoot until the end of the next OnLateUpdate, so the corrections and spin skip
		/// the shot frame.
		/// </summary>
		private bool				isShootInit;

		private BallPainter			painter;			//!< 描画管理クラス.

		private EventRemove			onRemove		= new EventRemove();	//!< 除去時のコールバック.

		private float				moveRotateSpeed;	//!< 回転スピード.
		private float				moveRotate;			//!< 回転量.

		private float				powerUpValue;		//!< ボール威力.

		public bool NextBallFlag	{ get { return this.isNextBall; } }

		public override void OnAwake()
		{
			this.rBody	= GetComponent<Rigidbody>();
			this.ballCol= GetComponent<SphereCollider>();
			this.painter= GetComponent<BallPainter>();
			// Shoot overwrites this using GameParam.GetBallSize(isLaser) instead of BallSize.
			this.moveRotateSpeed	= Mathf.PI * BaseScriptableObject<GameParam>.Entity.BallSize * BaseScriptableObject<GameParam>.Entity.BallSpeed;
		}
		public override void OnStart()
		{
		}

		/// <summary>
		/// The ball is removed when it is a full radius behind z = 0 or when BallManager reports it
		/// outside the stage.
		/// </summary>
		private void updateCheckRemove()
		{
			bool	isRemove	= false;
			// 画面内かチェック.
			if( base.transform.localPosition.z < -this.ballCol.radius )	{ isRemove = true; }
			if( SingletonBaseBehaviour<BallManager>.Instance.IsInnerStage( base.transform.localPosition, this.ballCol.radius ) == false )	{ isRemove = true; }

			if( isRemove == true )
			{ Delete(); }
		}
		/// <summary>
		/// If the ball has moved at least 0.05 since the last late update, the timer resets. After
		/// 0.2 s below that, rotation is zeroed and the ball jumps 0.2 toward +z if its z velocity
		/// is positive, otherwise toward -z. The jump is larger than the margin, so the next frame
		/// resets the timer.
		/// </summary>
		private void checkMoveStop()
		{
			Vector3	moveDist	= base.transform.localPosition - this.prevPosition;
			if( stopCheckLengthMargin2 <= moveDist.sqrMagnitude )
			{ this.freezeTimer = 0f; return; }
			this.freezeTimer += Util.DeltaTime;
			if( this.freezeTimer < StopCheckTime )
			{ return; }
			this.transform.localRotation	= Quaternion.Euler( 0f, 0f, 0f );
			if( 0f < rBody.velocity.z )
			{ this.transform.AddPositionZ(  StopCheckMove ); }
			else
			{ this.transform.AddPositionZ( -StopCheckMove ); }
		}
		/// <summary>
		/// Returns 0 before BallRefTimeMin, then rises linearly to 1 at BallRefTimeMax. For
		/// example, with Min 1, Max 3 and a timer of 2, it returns 0.5.
		/// </summary>
		private float calcBallRefParam()
		{
			// 角度を変えない時間.
			if( this.shootTimer < BaseScriptableObject<GameParam>.Entity.BallRefTimeMin )
			{ return 0f; }
			float	param	= ( this.shootTimer- BaseScriptableObject<GameParam>.Entity.BallRefTimeMin ) / (
					BaseScriptableObject<GameParam>.Entity.BallRefTimeMax -
					BaseScriptableObject<GameParam>.Entity.BallRefTimeMin );
			param	= Mathf.Clamp01( param );
			return param;
		}
		/// <summary>
		/// If moveAngle lies within borderDegree of baseAngle, it is pushed just past the border on
		/// its own side. For example, base 90, move 95 and border 10 give 100. An exact match picks
		/// a side at random, and angles already outside the border come back unchanged.
		/// </summary>
		private float changeMoveAngle( float baseAngle, float moveAngle, float borderDegree )
		{
			float	deltaAngle	= Mathf.DeltaAngle( baseAngle, moveAngle );
			if( borderDegree <= Mathf.Abs( deltaAngle ) )	{ return moveAngle; }
			float	border		= borderDegree + Mathf.Epsilon;
			if( deltaAngle < 0f	)	{ return baseAngle - border; }
			if( 0f < deltaAngle	)	{ return baseAngle + border; }
			return baseAngle + (UnityEngine.Random.value < 0.5f ? border : -border );
		}
		/// <summary>
		/// Angle is measured from +z toward +x, and the speed is always BallSpeed in the xz plane.
		/// For example, 90 gives (BallSpeed, 0, 0).
		/// </summary>
		private void setMoveAngle( float angle )
		{
			Vector3	vel;
			vel.x	= Mathf.Sin( Mathf.Deg2Rad * angle ) * BaseScriptableObject<GameParam>.Entity.BallSpeed;
			vel.y	= 0f;
			vel.z	= Mathf.Cos( Mathf.Deg2Rad * angle ) * BaseScriptableObject<GameParam>.Entity.BallSpeed;
			this.rBody.velocity	= vel;
		}
		private void checkMoveAngle( float timeParam )
		{
			Vector3	moveParam	= rBody.velocity;
			if( Vector3.zero == moveParam )
			{ return; }
			if( this.shootTimer < BaseScriptableObject<GameParam>.Entity.BallRefTimeMin )
			{ return; }
			// Atan2(x, z) uses the same angle convention as setMoveAngle.
			float	atan	= Mathf.Atan2( moveParam.x, moveParam.z ) * Mathf.Rad2Deg;
			float	oldAtan	= atan;
			// The forbidden band around each axis widens from BallRefAngleMin to BallRefAngleMax
			// as timeParam goes from 0 to 1.
			float	border	= Mathf.Lerp(
				BaseScriptableObject<GameParam>.Entity.BallRefAngleMin,
				BaseScriptableObject<GameParam>.Entity.BallRefAngleMax,
				timeParam );
			atan	= changeMoveAngle(   0f, atan, border );
			atan	= changeMoveAngle(  90f, atan, border );
			atan	= changeMoveAngle( 180f, atan, border );
			atan	= changeMoveAngle( -90f, atan, border );
			// Velocity is only rewritten when the heading changed; rewriting it also resets the
			// speed to BallSpeed.
			if( oldAtan == atan )
			{ return; }
			setMoveAngle( atan );
		}
		/// <summary>
		/// Acts only when the squared speed has fallen by VelocityMargin2 or more below the launch
		/// value. It then rescales the current direction to the launch speed, and a zero velocity
		/// becomes -z. For example, launch 10 (100) against now 9.9 (98.01) differs by 1.99, so the
		/// speed returns to 10. At 9.96 (99.2), the difference is 0.8 and nothing changes.
		/// </summary>
		private void checkMoveVelocity()
		{
			Vector3	moveParam		= this.rBody.velocity;
			float	deltaMagnitude	= this.defaultVelocity.sqrMagnitude - moveParam.sqrMagnitude;
			if( deltaMagnitude < VelocityMargin2 )
			{ return; }
			if( moveParam != Vector3.zero )
			{ moveParam.Normalize(); }
			else
			{ moveParam.Set( 0f, 0f, -1f ); }	// ゼロオフセット.
			moveParam	*= this.defaultMagnitude;
			this.rBody.velocity	= moveParam;
		}

		/// <summary>
		/// 線と線の交差部取得.
		/// </summary>
		bool calcCrossLine( Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, out Vector3 cross )
		{
			cross	= Vector3.zero;

			// Segment intersection in the xz plane, with y ignored; a zero denominator means the
			// segments are parallel. r and s are the positions along segments a and b, and both
			// must lie in [0, 1]. Worked case: a from (0,0,1) to (0,0,-1) and b from (-1,0,0) to
			// (1,0,0) give denominator 4, r = s = 0.5, and a crossing at the origin.
			float	bunbo	= ( a2.x - a1.x ) * ( b2.z - b1.z ) - ( a2.z - a1.z ) * ( b2.x - b1.x );

			if( bunbo == 0f )
			{ return false; }

			Vector3	vec_ab	= b1 - a1;
			float	r		= ( ( b2.z - b1.z ) * vec_ab.x - ( b2.x - b1.x ) * vec_ab.z ) / bunbo;
			float	s		= ( ( a2.z - a1.z ) * vec_ab.x - ( a2.x - a1.x ) * vec_ab.z ) / bunbo;

			if( r < 0f || 1f < r )
			{ return false; }

			if( s < 0f || 1f < s )
			{ return false; }

			cross	= a1 + ( r * ( a2 - a1 ) );

			return true;
		}


		// 終了ラインを超えそうならとどめる.
		void overShotLine()
		{
			// ボール撤退?.
			if( SingletonBaseBehaviour<BallManager>.Instance.IsBallGoneBack() == true )
			{ return; }

			Vector3[]	linePos	= SingletonBaseBehaviour<BallManager>.Instance.GetShotLinePoints();
			Vector3		result;

			// 線と線の交差でチェック.
			bool	ret		= calcCrossLine( this.prevPosition, transform.localPosition, linePos[ 0 ], linePos[ 1 ], out result );
			if( ret == false )
			{ return; }

			// ボールが右端からはみ出ないように調整.
			float	size	= GameParam.GetBallSize( isLaser );
			// Keeps the ball's edge 0.01 inside the stage. For example, half width 5, size 0.5 and
			// x 4.8 clamp to 4.49.
			float	width	= StageObject.Instance.GetStageWidth() * 0.5f;
			if( result.x - size < -width )
			{ result.x = -width + size + 0.01f; }
			else
			if( width < result.x + size )
			{ result.x =  width - size - 0.01f; }

			// After reporting the stop point, the ball is parked: no longer shooting, still,
			// collider off and flagged as the next ball.
			SingletonBaseBehaviour<BallManager>.Instance.SetBackBallPos( result );

			isShooting  				= false;
			base.transform.localPosition= result;
			Stop();
			ballCol.enabled				= false;
			isNextBall					= true;
		}

		public override void OnUpdate()
		{
			updateCheckRemove();
		}
		public override void OnLateUpdate()
		{
			if( !this.isShooting )
			{ return; }
			// Z軸が戻っているなら止める.
			float	ballShotPosZ	= SingletonBaseBehaviour<BallManager>.Instance.BallShotPosZ;
			// True only on the frame the ball moves from above the shot line's z to at or below
			// it.
			if( base.transform.localPosition.z <= ballShotPosZ && ballShotPosZ < this.prevPosition.z )
			{
				overShotLine();
				return;
			}

			// Order matters: the angle fix may change speed, and the speed fix then restores the
			// launch magnitude.
			if( !this.isShootInit && 0f < this.shootTimer )
			{
				// 移動角度を補正.
				float	param	= calcBallRefParam();
				checkMoveAngle( param );
				// 止まってたら動かす.
				checkMoveStop();
				// 移動速度を補正.
				checkMoveVelocity();
			}


			// A normal ball rolls about its heading, adding moveRotateSpeed degrees per frame and
			// wrapping past 360. A laser ball spins 10 degrees per frame about Y.
			if( !this.isShootInit && 0f < this.shootTimer )
			{
				// 回転.
				if( false == isLaser )
				{
					Vector3	vel = rBody.velocity;
					if( vel != Vector3.zero )
					{
						Quaternion	q	= Quaternion.LookRotation( vel );
						q	*= Quaternion.Euler( moveRotate, 0f, 0f );
						moveRotate	+= this.moveRotateSpeed;
						if( 360f < moveRotate )
						{ moveRotate	-= 360f; }
						transform.localRotation	= q;
					}
				}
				else
				{
					// レーザーボールは回転.
					transform.AddEulerAnglesY( LASERBALL_ROT_SPD );
				}
			}
			// Stored after all corrections, for the next frame's stall and crossing checks.
			this.prevPosition	= base.transform.localPosition;
			this.isShootInit	= false;
			this.shootTimer		+= Util.DeltaTime;
		}

		/// <summary>
		/// Resets the flags and timer only; velocity and collider are left as they are.
		/// </summary>
		public void Setup( bool laser )
		{
			this.isNextBall	= false;
			this.isShooting	= false;
			this.shootTimer	= 0f;
			this.isLaser	= laser;
		}

		public void Shoot( Vector3 velocity, bool laser )
		{
			// Stop also clears angular velocity left from previous use of this pooled ball.
			Stop();
			rBody.velocity		= velocity;
			this.prevPosition	= base.transform.localPosition;
			ballCol.enabled		= true;
			this.shootTimer		= 0f;
			this.defaultVelocity= velocity;
			this.defaultMagnitude	= defaultVelocity.magnitude;
			this.isLaser		= laser;
			this.isShooting		= true;
			this.isShootInit	= true;
			this.isNextBall		= false;
			// Damage multiplier starts at 1 for every shot.
			this.powerUpValue	= 1f;

			moveRotateSpeed		= Mathf.PI * BaseScriptableObject<GameParam>.Entity.BallSpeed;
			moveRotateSpeed		*= GameParam.GetBallSize( isLaser );
		}
		public bool IsActive()
		{
			return base.gameObject.activeSelf;
		}
		public void Stop()
		{
			rBody.velocity			= Vector3.zero;
			rBody.angularVelocity	= Vector3.zero;
		}
		/// <summary>
		/// Earlier listeners are removed, so only the latest callback runs.
		/// </summary>
		public void SetRemoveCallback( UnityEngine.Events.UnityAction<Ball> action )
		{
			this.onRemove.RemoveAllListeners();
			onRemove.AddListener( action );
		}
		public void HitEnemy()
		{
			// After BallPowerUpTime, each hit multiplies power by BallPowerUpParam, capped at
			// BallPowerMax. For example, with 1.5 and a cap of 2, the value goes 1 to 1.5 to 2.
			if( BaseScriptableObject<GameParam>.Entity.BallPowerUpTime <= shootTimer )
			{
				if( this.powerUpValue < BaseScriptableObject<GameParam>.Entity.BallPowerMax )
				{
					this.powerUpValue	*= BaseScriptableObject<GameParam>.Entity.BallPowerUpParam;
					this.powerUpValue	 = Mathf.Min( this.powerUpValue, BaseScriptableObject<GameParam>.Entity.BallPowerMax );
				}
			}
			// After BallRandAngleTime, each hit turns the heading by a random amount between Min
			// and Max to a random side, and setMoveAngle resets the speed to BallSpeed.
			if( BaseScriptableObject<GameParam>.Entity.BallRandAngleTime <= shootTimer )
			{
				// 反射角度を追加する.
				float	atan	= Mathf.Atan2( rBody.velocity.x, rBody.velocity.z ) * Mathf.Rad2Deg;
				float	add		= UnityEngine.Random.Range( BaseScriptableObject<GameParam>.Entity.BallRandAngleMin,
												BaseScriptableObject<GameParam>.Entity.BallRandAngleMax );
				atan	+= add * ( ( UnityEngine.Random.value < 0.5f ) ? -1 : 1 );
				setMoveAngle( atan );
			}
		}
		public float GetAttackDamage()
		{
			float	pow		= isLaser ? BaseScriptableObject<GameParam>.Entity.GmkLaser.AttackPower : BaseScriptableObject<GameParam>.Entity.BallAttack;
			return pow * this.powerUpValue;
		}
		public void KillEnemy()
		{
			painter.WriteEnable();
		}
		public Vector3 GetVelocity()
		{
			return rBody.velocity;
		}
		public bool IsLaser()
		{
			return isLaser;
		}
		public void Delete()
		{
			this.isShooting	= false;
			// The listener runs before the object returns to the pool.
			this.onRemove.Invoke( this );
			SingletonBaseBehaviour<ObjectPool>.Instance.ReleaseGameObject( gameObject );
		}
	}
}
