/*
 * Runs one zombie enemy through a per-frame phase machine. Setup rolls its HP, coin drop and look,
 * and the enemy then idles. On each enemy turn, StartEnemyTurn lowers gridZ and either slides the
 * enemy one cell forward, snaps it forward while it is hidden off-screen, or drops it in from
 * above once gridZ reaches its activePos. Ball, laser, explosion and roller contacts feed
 * addDamage; at zero HP the death path paints blood, pays coins, raises the dead-start event and
 * waits for the animator's exit callback before raising the dead-end event. StartGameOver and
 * StartContinue switch the enemy to the joy animation or to a backward slide, and the playGameOver
 * flag decides where a running move or entry ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;


namespace QuavoNor
{
	public class EnemyBase : BasePhaseBehaviour, IEnemyStateReciever
	{
		/// <summary>
		/// Added to the world position when the death effect spawns, shifting it 0.6 along z.
		/// </summary>
		private static readonly Vector3 DEAD_EFF_OFFSET = new Vector3( 0f, 0f, 0.6f );

		[SerializeField]
		protected Renderer	meshRenderer = null;

		// 移動ディレイ
		private const float MOVE_DELAY_TIME = 0.3f;
		// 移動ディレイランダム
		private const float MOVE_RAND_TIME = 0.3f;

		// 出現座標
		private const float ENTRY_POS_Y = 12f;
		// 出現ランダムタイム
		private const float ENTRY_RAND_TIME = 0.4f;
		// 落下時間
		private const float ENTRY_FALL_TIME_MIN = 0.8f;
		private const float ENTRY_FALL_TIME_MAX = 1.0f;

		// 死亡アニメーション終了位置(％)
		private const float DEAD_ANIM_END = 0.8f;

		// シャドウのスケール
		private const float SPR_SHADOW_SCALE = 3.0f;
		// シャドウの座標
		private const float SPR_SHADOW_OFFSET_Y = 0.02f;
		private const float SPR_SHADOW_OFFSET_Z = -0.1f;

		// SEのランダムピッチ値 - 最小
		private const float SE_RAND_PITCH_MIN = 0.9f;
		// SEのランダムピッチ値 - 最大
		private const float SE_RAND_PITCH_MAX = 1.2f;

		// 当たりエフェクト再生ディレイ
		private const float HIT_EFF_WAIT_TIME = 0.2f;

		// 喜怒哀楽ランダムタイムMAX
		private const float JOY_RAND_DELAY_TIME = 0.5f;


		/// <summary>
		/// Three slots for hit effects still playing; playHitEffect fills a slot and the effect's
		/// end callback empties it, so at most three play at once.
		/// </summary>
		protected GameObject[] hitEffectList = new GameObject[3];

		/// <summary>
		/// Passes the enemy itself; each event keeps only the listener last set through
		/// SetDeadStartCallback or SetDeadEndCallback.
		/// </summary>
		public class DeadEvent : UnityEvent<EnemyBase>{}
		protected DeadEvent onDeadStart = new DeadEvent();
		protected DeadEvent onDeadEnd = new DeadEvent();

		/// <summary>
		/// Values written to the animator's State integer by playAnim.
		/// </summary>
		protected const int ANIMSTATE_IDLE   = 0;
		protected const int ANIMSTATE_WALK   = 1;
		protected const int ANIMSTATE_DEAD   = 2;
		protected const int ANIMSTATE_DAMAGE = 3;
		protected const int ANIMSTATE_JOY    = 4;
		protected const int ANIMSTATE_FALL   = 5;
		protected const int ANIMSTATE_LANDING= 6;

		/// <summary>
		/// Values for the animator's Zombie integer chosen in Setup: gold zombies use IDLE_GOLD,
		/// others pick one of the two types at even odds.
		/// </summary>
		protected const int IDLE_TYPE00      = 0;
		protected const int IDLE_TYPE01      = 1;
		protected const int IDLE_GOLD        = 2;

		protected const string ANIMPRM_STATE = "State";
		protected const string ANIMPRM_DEAD  = "Death";
		protected const string ANIMPRM_DEAD_M  = "Death(Middle)";
		protected const string ANIMPRM_DAMAGE= "Damage";
		protected const string ANIMPRM_ZOMBIE = "Zombie";

		// フェーズ
		private const int PHASE_NONE       = 0;
		private const int PHASE_INIT       = 1;
		private const int PHASE_WAIT       = 2;
		private const int PHASE_DEAD       = 4;
		private const int PHASE_MOVE       = 5;
		private const int PHASE_ENTRY      = 6;
		private const int PHASE_CONTINUE   = 7;
		private const int PHASE_GAMEOVER   = 8;

		/// <summary>
		/// Set only by Setup; it selects HP parameters, sounds, the death trigger and the coin
		/// effect.
		/// </summary>
		public EnemyType	enemyType		{ get; private set; }

		public int		period		{ get; set; }
		public int		gridX		{ get; set; }
		/// <summary>
		/// Cell index along the lane; each enemy turn lowers it by one and a continue raises it by
		/// EnemyContinueBack, and it is compared with activePos, MainStageLength and the dead line.
		/// </summary>
		public int		gridZ		{ get; set; }
		public float	HP			{ get { return hp; } }
		public float	MaxHP		{ get { return maxHp; } }
		public int		ActivePos	{ get { return activePos; } }
		public HpGauge	Gauge		{ get { return hpGauge; } set { hpGauge = value; } }


		protected float hp;
		protected float maxHp;
		protected Animator anim = null;
		protected BoxCollider hitCol = null;

		// 移動
		protected float moveDelay;
		protected float moveDelayMax;
		protected float moveTimeMax;
		protected float moveStartPos;
		protected float moveTargetPos;

		/// <summary>
		/// Set by the animator's exit callback for the death state; phaseDead waits on it.
		/// </summary>
		protected bool	deadAnimEnd;
		protected bool	playedDeadEffect = false;

		/// <summary>
		/// Set by StartGameOver and cleared by StartContinue; a move or entry that finishes while
		/// it is set goes to the game-over phase instead of waiting.
		/// </summary>
		protected bool	playGameOver = false;

		/// <summary>
		/// Rolled once in Setup; zero means no coin on death.
		/// </summary>
		protected int	dropCoin = 0;

		/// <summary>
		/// Zero means the enemy is on screen; any other value is the gridZ at which the hidden
		/// enemy drops in, and the entry resets it to zero.
		/// </summary>
		protected int	activePos = 0;
		protected HpGauge	hpGauge = null;

		/// <summary>
		/// Countdown in seconds, set to HIT_EFF_WAIT_TIME after each hit effect and lowered in
		/// OnUpdate; while positive, new hit effects are skipped.
		/// </summary>
		protected float	hitEffectWait;

		/// <summary>
		/// Stays null when GraphicsQuality is on, so every use checks for null.
		/// </summary>
		protected GameObject shadow;


		public override void OnAwake()
		{
			anim = GetComponent<Animator>();
			hitCol = GetComponent<BoxCollider>();

			// The shadow exists only when the saved GraphicsQuality is false; the null check keeps
			// a repeated OnAwake from creating a second one.
			if( Singleton<SaveSystem>.Instance.GetData().GraphicsQuality == false ){
				if( null == shadow ){
					shadow = SingletonBaseBehaviour<ShadowManager>.Instance.Create( this.gameObject );
				}
			}
		}

		public override void OnStart()
		{
		}

		public override void OnDestroy()
		{
			for( int i = 0; i < hitEffectList.Length; i++ ){
				hitEffectList[ i ] = null;
			}
		}

		public override void OnUpdate()
		{
			// The hit-effect countdown runs every frame whatever the phase; a phase without a
			// case, such as PHASE_NONE, does nothing here.
			if( 0f < hitEffectWait ){
				hitEffectWait -= Util.DeltaTime;
			}




			switch( GetCurrentPhase() )
			{
			case PHASE_INIT:    phaseInit();     break;
			case PHASE_WAIT:    phaseWait();     break;
			case PHASE_DEAD:    phaseDead();     break;
			case PHASE_MOVE:    phaseMove();     break;
			case PHASE_ENTRY:   phaseEntry();    break;
			case PHASE_CONTINUE:phaseContinue(); break;
			case PHASE_GAMEOVER:phaseGameOver(); break;
			}
		}

		// 初期化
		private void phaseInit()
		{
			ChangePhase( PHASE_WAIT );
		}

		// 待機
		private void phaseWait()
		{
			if( PhaseOnceCall() == true ){
				playAnim( ANIMSTATE_IDLE );
			}
		}

		// 死亡
		private void phaseDead()
		{
			if( PhaseOnceCall() == true ){
				// Disabling the collider stops further hits while the death animation plays.
				hitCol.enabled = false;
				deadAnimEnd = false;

				playAnim( ANIMSTATE_DEAD );

			}else{
				// The enemy stays here until the animator reports the death state's exit; after
				// that, onDeadEnd is raised with this enemy on each update while the phase remains
				// dead.
				if( deadAnimEnd == false ){
					return;
				}

				onDeadEnd.Invoke( this );
			}
		}


		// 移動
		private void phaseMove()
		{
			if( PhaseOnceCall() == true ){
				// Both fields take the same random start delay of 0 to 0.3 seconds; moveDelay
				// counts down, while moveDelayMax is kept to offset the phase timer below.
				moveDelayMax = moveDelay = ( Random.value * MOVE_RAND_TIME );
				// Only an on-screen enemy inside the main stage gets its gauge and collider back
				// here; StartContinue hides both when it pushes the enemy past the stage.
				if( ( activePos == 0 )&&( gridZ <= GameParam.Entity.MainStageLength )){
					// ｙ座標が０なら画面上のキャラなのでステートを変える
					hpGauge.SetVisible( true );
					hitCol.enabled = true;
				}

				moveStartPos = transform.localPosition.z;
				moveTargetPos = moveStartPos - GameParam.Entity.EnemyMoveLength;

				// Each enemy's move lasts 1 to 1.3 times the shared move time.
				moveTimeMax = GameParam.Entity.EnemyMoveTime * Random.Range( 1f, 1.3f );

				if( activePos != 0 ){
					// 画面外は一瞬で移動する
					transform.SetLocalPositionZ( moveTargetPos );
					ChangePhase( playGameOver ? PHASE_GAMEOVER : PHASE_WAIT );	//PhaseWait
					return;
				}
			}

			// ディレイ
			if( 0f < moveDelay ){
				moveDelay -= Util.DeltaTime;
				if( moveDelay <= 0f ){
					playAnim( ANIMSTATE_WALK );
				}
				return;
			}


			// The phase timer includes the start delay, so the delay is subtracted before scaling.
			// Example: delay 0.2, move time 0.5 and timer 0.45 give rate 0.5, halfway to the
			// target; a rate of 1 or more pins the enemy to the target and ends the move.
			float rate = ( GetPhaseTimer() - moveDelayMax ) / moveTimeMax;
			float targetPos = Mathf.Lerp( moveStartPos, moveTargetPos, rate );
			if( 1f <= rate ){
				targetPos = moveTargetPos;
			}

			transform.SetLocalPositionZ( targetPos );

			if( rate < 1f ){
				return;
			}

			ChangePhase( playGameOver ? PHASE_GAMEOVER : PHASE_WAIT );	//PhaseWait
		}


		// 登場
		private void phaseEntry()
		{
			if( PhaseOnceCall() == true ){
				// The phase update only starts the coroutine; the coroutine changes the phase
				// after landing, and until then IsTurnEnd reports the turn as unfinished.
				StartCoroutine( onPhaseEntry() );
			}
		}

		/// <summary>
		/// Places the enemy ENTRY_POS_Y above a point one cell ahead in z and waits 0 to 0.4
		/// seconds. It then falls there over 0.8 to 1.0 seconds with an ease-in while the shadow
		/// grows from zero to full size.
		/// </summary>
		IEnumerator onPhaseEntry()
		{
			
			// 敵が見えるようにする
			meshRenderer.enabled = true;
			hitCol.enabled = true;

			// 影を見えるようにする
			if( null != shadow ){
				shadow.SetActive( true );
			}

			// 移動先座標
			Vector3 targetPos = transform.localPosition;
			targetPos.z -= GameParam.Entity.EnemyMoveLength;

			// 初期座標
			Vector3 initPos = targetPos;
			initPos.y += ENTRY_POS_Y;

			transform.localPosition = initPos;
			playAnim( ANIMSTATE_FALL );

			// ディレイ
			float waitTime = Random.value * ENTRY_RAND_TIME;
			while( 0f < waitTime ){
				waitTime -= Util.DeltaTime;
				yield return null;
			}

			// 移動
			float moveTime = Random.Range( ENTRY_FALL_TIME_MIN, ENTRY_FALL_TIME_MAX );

			// シャドウを消しておく
			if( null != shadow ){
				shadow.transform.SetLocalScale( 0f );
			}

			bool completeFlag = false;

			Sequence seq = DOTween.Sequence();
			// The update callback is attached to the whole sequence, so the shadow is repositioned
			// on every tick of the fall.
			seq.Append( transform.DOLocalMove( targetPos, moveTime ).SetEase( Ease.InQuad ) )
			.OnUpdate( () => {
				// 影を地面の高さに合わせる
				if( null == shadow ){
					return;
				}
				shadow.transform.SetLocalPositionY( -transform.localPosition.y + SPR_SHADOW_OFFSET_Y );
			} );

			if( null != shadow ){
				// Join runs the shadow scaling alongside the fall, with the same time and ease.
				seq.Join( shadow.transform.DOScale( getShadowScale(), moveTime ).SetEase( Ease.InQuad ) );
			}

			// Runs after the fall ends and releases the wait loop further down.
			seq.AppendCallback( () => {
				completeFlag = true;
			} );

			// 煙エフェクト
			// 影が消えるまでのディレイ
			waitTime = moveTime - 0.1f;
			while( 0f < waitTime ){
				waitTime -= Util.DeltaTime;
				yield return null;
			}

			GameObject go = SingletonBaseBehaviour<EffectManager>.Instance.Play( EffectLabel.Smoke, targetPos );
			if( null != go ){
				// Middle zombies get smoke at twice the scale.
				go.transform.SetLocalScale( enemyType == EnemyType.MiddleZombie ? 2 : 1 );
			}

			while( completeFlag == false ){
				yield return null;
			}

			// 影を再表示する
			if( null != shadow ){
				shadow.transform.SetLocalPositionY( SPR_SHADOW_OFFSET_Y );
				shadow.transform.SetLocalScale( getShadowScale() );
			}

			// 着地SE
			playEntrySE();

			// 着地
			playAnim( ANIMSTATE_LANDING );


			// HPゲージON
			hpGauge.SetVisible( true );
			// Clearing activePos marks the enemy as on screen, so later turns move it normally and
			// StartEnemyTurn returns true for it.
			activePos = 0;

			ChangePhase( playGameOver ? PHASE_GAMEOVER : PHASE_WAIT );	//PhaseWait
		}


		// コンティニュー時の位置戻し
		private void phaseContinue()
		{
			if( PhaseOnceCall() == true ){
				playAnim( ANIMSTATE_IDLE );
				moveStartPos = transform.localPosition.z;
				// Continue pushes the enemy backward by EnemyContinueBack cells over
				// EnemyContinueBackTime; StartContinue has already moved gridZ by the same count.
				moveTargetPos = moveStartPos + GameParam.Entity.EnemyContinueBack * GameParam.Entity.EnemyMoveLength;

			}

			// There is no start delay here, so the rate is simply the phase timer over the back
			// time; the enemy always returns to waiting, because StartContinue has cleared
			// playGameOver.
			float rate = GetPhaseTimer() / GameParam.Entity.EnemyContinueBackTime;

			float targetPos = Mathf.Lerp( moveStartPos, moveTargetPos, rate );
			if( 1f <= rate ){
				targetPos = moveTargetPos;
			}

			transform.SetLocalPositionZ( targetPos );

			if( rate < 1f ){
				return;
			}

			ChangePhase( PHASE_WAIT );	//PhaseWait
		}


		// ゲームオーバー待ち
		private void phaseGameOver()
		{
			if( PhaseOnceCall() == true ){
				StartCoroutine( updateGameOver() );
			}
		}

		IEnumerator updateGameOver()
		{
			// The random 0 to 0.5 second wait spreads out when each enemy's joy animation starts;
			// the wait stops early if the phase changes, such as when a continue begins.
			float delayTime = Random.value * JOY_RAND_DELAY_TIME;
			while( 0f < delayTime ){
				if( GetCurrentPhase() != PHASE_GAMEOVER ){
					// フェーズ変わったら終了
					yield break;
				}

				delayTime -= Util.DeltaTime;
				yield return null;
			}

			playAnim( ANIMSTATE_JOY );
		}

		// 影
		private void setupShadow()
		{
			// Resets the shadow to full size, ground height and a small z offset, then shows it;
			// in Setup, setActivePos hides it again for an off-screen enemy.
			if( null == shadow ){
				return;
			}

			shadow.transform.SetLocalScale( getShadowScale() );
			shadow.transform.SetLocalPositionY( SPR_SHADOW_OFFSET_Y );
			shadow.transform.SetLocalPositionZ( SPR_SHADOW_OFFSET_Z );

			shadow.SetActive( true );
		}

		// 影の大きさ
		protected virtual float getShadowScale()
		{
			// Subclasses can override this to size the shadow; the entry fall grows the shadow
			// toward this value.
			return SPR_SHADOW_SCALE;
		}




		// アクティブな位置
		private void setActivePos( int activePosIndex )
		{
			// A nonzero index hides the mesh, collider and shadow; onPhaseEntry turns them back on
			// when the enemy drops in.
			activePos = activePosIndex;

			if( activePos == 0 ){
				// 画面上のキャラなので何もしない
				return;
			}

			// 画面外なのでキャラを隠しておく
			meshRenderer.enabled = false;
			hitCol.enabled = false;

			// 影を隠しておく
			if( null != shadow ){
				shadow.SetActive( false );
			}
		}

		// アニメーション
		protected void playAnim( int animState )
		{
			if( null == anim ){
				return;
			}

			// State is written for every animation; only death and damage also fire a trigger, and
			// middle zombies use their own death trigger.
			anim.SetInteger( ANIMPRM_STATE, animState );
			switch( animState)
			{
			case ANIMSTATE_IDLE:
			case ANIMSTATE_WALK:
			case ANIMSTATE_JOY:
				break;

			case ANIMSTATE_DEAD:
				if( enemyType == EnemyType.MiddleZombie ){
					anim.SetTrigger( ANIMPRM_DEAD_M);
				}else{
					anim.SetTrigger( ANIMPRM_DEAD );
				}
				break;

			case ANIMSTATE_DAMAGE:
				anim.SetTrigger( ANIMPRM_DAMAGE );
				break;
			}
		}


		protected virtual float getMaxHp( int period )
		{
			// Base HP is scaled by EnemyUpHpCurve at the period: HP 10 with a curve value of 1.5
			// gives 15. The method reads enemyType, so Setup assigns the type first.
			GameParam.EnemyParam param = GameParam.GetEnemyParam( enemyType );
			return param.HP * GameParam.Entity.EnemyUpHpCurve.Evaluate( period );
		}

		// 血しぶきえがくきー
		private void drawEffect()
		{
			Vector3 pos = transform.position;
			// Setting y to zero paints the blood mark at ground level, sized by the collider's
			// width.
			pos.y = 0f;	// 0に戻す
			SingletonBaseBehaviour<BloodPainter>.Instance.Entry( pos, hitCol.size.x );
		}

		// 死亡処理開始
		private void deadStart()
		{
			hp = 0f;
			// Resetting the flag lets the animator update callback play the death effect once for
			// this death.
			playedDeadEffect = false;

			drawEffect();

			playDeathSE();

			// コインがあれば獲得
			if( 0 < dropCoin ){
				// Coins go straight into the save data and the header display; gold zombies show
				// the special coin effect.
				Singleton<SaveSystem>.Instance.GetData().Coin += dropCoin;

				// HPゲージ上に
				SingletonBaseBehaviour<HeaderUI>.Instance.AddCoin( dropCoin );


				EffectLabel label = EffectLabel.NormalCoin;
				if( enemyType == EnemyType.GoldZombie ){
					label = EffectLabel.SpecialCoin;
				}
				SingletonBaseBehaviour<EffectManager>.Instance.Play( label, this.transform.position );
			}

			// Listeners hear of the death before the phase switches to dead.
			onDeadStart.Invoke( this );

			ChangePhase( PHASE_DEAD );
		}

		// ダメージ計算
		private void addDamage( float damage )
		{
			// Once hp reaches zero, later hits are ignored, so deadStart runs only once. Example:
			// hp 5 and damage 8 leave -3, which is clamped to 0, and death starts.
			if( hp <= 0f ){
				// 死亡中なら何もしない
				return;
			}

			hp -= damage;
			if( hp < 0f ){
				hp = 0f;
			}
			// The gauge must be assigned through Gauge before any hit lands.
			hpGauge.Value = hp;

			if( hp <= 0f ){
				deadStart();
			}
		}


		// ヒットSE
		protected virtual void playHitSE()
		{
			Sound.SELabel label = Sound.SELabel.game_hit_light;
			switch( enemyType )
			{
			case EnemyType.NormalZombie:	label = Sound.SELabel.game_hit_light;	break;
			case EnemyType.MiddleZombie:	label = Sound.SELabel.game_hit_middle;	break;
			case EnemyType.BossZombie:		label = Sound.SELabel.game_hit_heavy;	break;
			case EnemyType.GoldZombie:		label = Sound.SELabel.game_hit_gold;break;
			}

			AudioSource audioSource = SingletonBaseBehaviour<Sound>.Instance.PlaySE( label );

			if( null != audioSource ){
				// Each hit sound gets a random pitch between 0.9 and 1.2.
				audioSource.pitch = Random.Range( SE_RAND_PITCH_MIN, SE_RAND_PITCH_MAX );
			}
		}

		// 登場時SE
		private void playEntrySE()
		{
			Sound.SELabel label = Sound.SELabel.game_hit_light;
			switch( enemyType )
			{
			case EnemyType.NormalZombie:	label = Sound.SELabel.game_entry_zako;		break;
			case EnemyType.MiddleZombie:	label = Sound.SELabel.game_entry_middle;	break;
			case EnemyType.BossZombie:		label = Sound.SELabel.game_entry_boss;		break;
			// Gold zombies share the normal zombie's landing sound; any other type keeps the light
			// hit sound.
			case EnemyType.GoldZombie:		label = Sound.SELabel.game_entry_zako;		break;
			}

			SingletonBaseBehaviour<Sound>.Instance.PlaySE( label );
		}



		// 死亡時SE
		protected virtual void playDeathSE()
		{
			
			Sound.SELabel label = Sound.SELabel.game_hit_light;
			float delay = 0f;

			switch( enemyType )
			{
			case EnemyType.NormalZombie:	label = Sound.SELabel.game_death_zako;		delay = 0.83f;	break;
			case EnemyType.MiddleZombie:	label = Sound.SELabel.game_death_middle;	delay = 1.72f;	break;
			case EnemyType.BossZombie:		label = Sound.SELabel.game_death_boss;		delay = 0.89f;	break;
			case EnemyType.GoldZombie:		label = Sound.SELabel.game_death_gold;		delay = 1.15f;	break;
			}


			// Each type's death sound starts after its own delay, handed to PlaySE, with the same
			// random pitch range as hits.
			AudioSource audioSource  = SingletonBaseBehaviour<Sound>.Instance.PlaySE( label, delay);

			if( null != audioSource ){
				audioSource.pitch = Random.Range( SE_RAND_PITCH_MIN, SE_RAND_PITCH_MAX );
			}
		}



		// 当たりエフェクト再生終了
		private void onEndHitEffect( int index )
		{
			// Frees the slot when its effect ends, so later hits can use it.
			hitEffectList[ index ] = null;
		}


		// 当たりエフェクト
		private void playHitEffect( Vector3 position )
		{
			// Hits during the 0.2 second cooldown, or with all three slots busy, play no effect;
			// otherwise the first free slot takes the effect, its index is captured for the end
			// callback, and the cooldown restarts.
			if( 0f < hitEffectWait ){
				// ディレイ中
				return;
			}

			// 空いているのを探す
			int index = -1;
			for( int i = 0; i < hitEffectList.Length; i++ ){
				if( hitEffectList[ i ] == null ){
					index = i;
					break;
				}
			}

			if( index < 0 ){
				// 空いてないから終了
				return;
			}

			hitEffectList[ index ] = SingletonBaseBehaviour<EffectManager>.Instance.Play( EffectLabel.BallHit, position,
				() => onEndHitEffect( index ) );
			hitEffectWait = HIT_EFF_WAIT_TIME;
		}



		// ボールと接触
		private void hitBall( Ball ball, Collision collision )
		{
			ball.HitEnemy();

			// Damage is applied before the hp check below, so a killing hit calls KillEnemy on the
			// ball instead of playing the damage animation.
			addDamage( ball.GetAttackDamage() );

			// The effect appears at the collision's first contact point.
			playHitEffect( collision.contacts[ 0 ].point );


			playHitSE();

			// コンボ更新
			SingletonBaseBehaviour<ComboUI>.Instance.AddCombo();

			if( 0f < hp ){
				playAnim( ANIMSTATE_DAMAGE );
			}else{
				ball.KillEnemy();
			}
		}

		// 爆弾と接触
		private void hitExplosion()
		{
			// ダメージ計算
			float damage = maxHp * GameParam.GetEnemyParam( enemyType ).BombDamage;
			// Explosions deal a fixed fraction of max HP: maxHp 20 with BombDamage 0.5 deals 10.
			// The hit sound plays only if the enemy survives, since a kill already plays the death
			// sound.
			addDamage( damage );

			// コンボ更新
			SingletonBaseBehaviour<ComboUI>.Instance.AddCombo();

			if( 0f < hp ){
				playHitSE();
				playAnim( ANIMSTATE_DAMAGE );
			}

		}

		// ローラー（戦車）と接触
		private void hitDeathRoller()
		{
			playHitSE();

			// コンボ更新
			SingletonBaseBehaviour<ComboUI>.Instance.AddCombo();

			// Damage equal to max HP kills the enemy whenever hp is not above maxHp.
			addDamage( maxHp );

		}


		// レーザーと接触
		private void hitLaser( Ball ball )
		{
			// Works like a ball hit, but the effect plays at the enemy's own position and the
			// ball's HitEnemy is not called.
			addDamage( ball.GetAttackDamage() );

			playHitEffect( transform.position );


			playHitSE();

			// コンボ更新
			SingletonBaseBehaviour<ComboUI>.Instance.AddCombo();

			if( 0f < hp ){
				playAnim( ANIMSTATE_DAMAGE );
			}else{
				ball.KillEnemy();
			}
		}




		// 衝突
		private void OnCollisionEnter( Collision collision )
		{
			// Only objects tagged Ball are handled here; explosions, rollers and lasers arrive as
			// triggers.
			if( collision.gameObject.CompareTag( "Ball" ) == true ){
				hitBall( collision.gameObject.GetComponent<Ball>(), collision );
				return;
			}

		}

		private void OnTriggerEnter( Collider collider )
		{
			// Tags are tested in order, and the first match handles the contact.
			if( collider.gameObject.CompareTag( "Explosion" ) == true ){
				hitExplosion();
				return;
			}
			if( collider.gameObject.CompareTag( "Roller" ) == true ){
				hitDeathRoller();
				return;
			}
			if( collider.gameObject.CompareTag( "LaserHit" ) == true ){
				// Laser damage comes from the ball that owns the laser collider.
				hitLaser( collider.GetComponent<LaserCollider>().ParentBall );
				return;
			}
		}



		/////////////////////////////////////////////////////////////
		// ステートリスナー
		public void OnRecieveStateEnter( EnemyAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			EnemyAnimType type = state.Anim;

			switch( type )
			{
			case EnemyAnimType.Dead:
				// 待機モーションに戻しておく
				anim.SetInteger( ANIMPRM_STATE, ANIMSTATE_IDLE );
				break;
			}


		}

		public void OnRecieveStateExit( EnemyAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			EnemyAnimType type = state.Anim;

			switch( type )
			{
			case EnemyAnimType.Dead:
				// 死亡終了
				deadAnimEnd = true;
				// モデルはもう使用しないので、画面外へ移動しておく
				transform.SetLocalPositionY( 100f );
				break;
			}

		}

		public virtual void OnRecieveStateUpdate( EnemyAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			EnemyAnimType type = state.Anim;
			// The death effect plays once the death animation passes 80 percent of its length; the
			// two flags stop it from playing twice or after the exit.
			if( type != EnemyAnimType.Dead ){
				return;
			}
			if( deadAnimEnd == true ){
				// Exitが呼ばれたけどUpdateが呼ばれていない場合があるので
				return;
			}

			// 死亡エフェクト再生
			if( playedDeadEffect == true ){
				// 再生済みの場合
				return;
			}

			if( DEAD_ANIM_END <= stateInfo.normalizedTime ){
				SingletonBaseBehaviour<EffectManager>.Instance.Play( EffectLabel.EnemyDead, transform.position + DEAD_EFF_OFFSET );
				playedDeadEffect = true;
			}

		}
		/////////////////////////////////////////////////////////////


		// コールバック関数登録
		public void SetDeadStartCallback( UnityAction<EnemyBase> action )
		{
			// Clearing first keeps only the latest callback, so repeated calls never stack
			// listeners.
			onDeadStart.RemoveAllListeners();
			onDeadStart.AddListener( action );
		}
		public void SetDeadEndCallback( UnityAction<EnemyBase> action )
		{
			onDeadEnd.RemoveAllListeners();
			onDeadEnd.AddListener( action );
		}

		// 初期設定
		public virtual void Setup( EnemyType type, int period, int activePosIndex=0 )
		{
			// 初期化呼びだしだと FindWithTag 時にanimがまだ取得できていないのでここで取得してみる
			if( null == anim ){
				anim = GetComponent<Animator>();
			}
			if( null == hitCol ){
				hitCol = GetComponent<BoxCollider>();
			}
			EnemyAnimationState.SetTarget( anim, this.gameObject );


			// ゾンビの色
			switch( type )
			{
			case EnemyType.GoldZombie:
				anim.SetInteger( ANIMPRM_ZOMBIE, IDLE_GOLD );
				break;

			default:
				anim.SetInteger( ANIMPRM_ZOMBIE, ( Random.value < 0.5f )?IDLE_TYPE00:IDLE_TYPE01 );

				break;
			}


			enemyType = type;
			this.period = period;

			hitCol.enabled = true;

			playAnim( ANIMSTATE_IDLE );


			// 体力
			GameParam.EnemyParam param = GameParam.GetEnemyParam( enemyType );
			// enemyType is already assigned at this point because getMaxHp reads it.
			hp = getMaxHp( period );
			maxHp = hp;

			// 予めドロップするコインを決めておく
			dropCoin = 0;
			// Coins are rolled up front: with a CoinDropRate of 0.25, about one spawn in four
			// carries coins.
			if( Random.value < param.CoinDropRate ){
				dropCoin = param.Coin;
			}

			// 影
			setupShadow();

			// アクティブかどうかの設定
			setActivePos( activePosIndex );

			// INIT moves to WAIT on the next update, which starts the idle animation.
			ChangePhase( PHASE_INIT );
		}

		// ゲーム開始
		public void GameStart()
		{
			// Hits are enabled only for an enemy inside the main stage and on screen.
			if(( gridZ < GameParam.Entity.MainStageLength )&&( activePos <= 0 )){
				hitCol.enabled = true;
			}
		}


		// 自分のターン開始
		public bool StartEnemyTurn()
		{
			// A dead enemy is left unchanged and returns false. Example with activePos 3 and gridZ
			// 5: the first turn lowers gridZ to 4, snaps the hidden enemy forward and returns
			// false; the next turn lowers it to 3, starts the entry and returns true.
			if( GetCurrentPhase() == PHASE_DEAD ){
				// 死亡中なら何もしない
				return false;
			}

			// エリアを移動する
			gridZ--;

			if( activePos != 0 ){
				// 初回登場判定
				if( gridZ == activePos ){
					// 登場
					ChangePhase( PHASE_ENTRY );
					return true;
				}
			}

			// 移動
			ChangePhase( PHASE_MOVE );

			return ( activePos == 0 );
		}

		// 速攻登場
		public void StartQuickEntry()
		{
			// １個後ろに設定
			transform.AddLocalPositionZ( GameParam.Entity.EnemyMoveLength );

			// Shifting one cell back means the entry's one-cell step lands the enemy where it
			// stood; gridZ is not changed here.
			ChangePhase( PHASE_ENTRY );
		}

		// 自分のターン終了したか
		public bool IsTurnEnd()
		{
			int phase = GetCurrentPhase();
			// Moving, entering and dead enemies all count as unfinished.
			return ((phase != PHASE_MOVE)&&( phase != PHASE_ENTRY )&&( phase != PHASE_DEAD ));
		}

		// ゲームオーバー時の処理
		public void StartGameOver()
		{
			if( GetCurrentPhase() == PHASE_DEAD ){
				// 死亡中なら何もしない
				return;
			}

			// An enemy that is already waiting starts the game-over phase now; one still moving or
			// entering reaches it when that finishes, through playGameOver.
			playGameOver = true;
			if( GetCurrentPhase() == PHASE_WAIT ){
				ChangePhase( PHASE_GAMEOVER );
			}
		}


		// コンティニュー開始
		public void StartContinue()
		{
			if( GetCurrentPhase() == PHASE_DEAD ){
				// 死亡中なら何もしない
				return;
			}

			gridZ += GameParam.Entity.EnemyContinueBack;

			// Enemies pushed past the main stage lose their gauge and collider; phaseMove restores
			// them once they step back inside.
			if( GameParam.Entity.MainStageLength < gridZ ){
				hpGauge.SetVisible( false );
				hitCol.enabled = false;
			}


			playGameOver = false;

			playAnim( ANIMSTATE_IDLE );

			ChangePhase( PHASE_CONTINUE );
		}

		// コンティニュー終了か
		public bool IsContinueEnd()
		{
			return GetCurrentPhase() != PHASE_CONTINUE;
		}


		// ピンチ判定（送信機の１つ前に居るかどうか
		public bool IsPinch()
		{
			// IsPinch uses <= and IsGameOver uses <: with a dead-line index of 2, gridZ 2 is a
			// pinch but not game over, and gridZ 1 is both.
			return ( gridZ <= SingletonBaseBehaviour<DeadLine>.Instance.GetDeadLineGridIndex() );
		}

		// ゲームオーバー判定
		public bool IsGameOver()
		{
			return ( gridZ < SingletonBaseBehaviour<DeadLine>.Instance.GetDeadLineGridIndex() );
		}


		// 当たりサイズ
		public Vector3 GetSize()
		{
			return hitCol.size;
		}

		// 再起動
		public void Reboot( int period, float setHP, float setMaxHP, int activePos )
		{
			this.period = period;
			this.maxHp = setMaxHP;
			hp = setHP;
			this.activePos = activePos;

			// The maximum is set before the value; the gauge is shown only for an on-screen enemy,
			// and the phase is left as it was.
			hpGauge.MaxValue = this.maxHp;
			hpGauge.SetValueQuick( hp );
			if( activePos == 0 ){
				hpGauge.SetVisible( true );
			}
		}

		// 登場開始判定
		public virtual bool IsEntryCompleted()
		{
			// The base enemy reports its entry as complete at once; subclasses may override this.
			return true;
		}
	}
}
