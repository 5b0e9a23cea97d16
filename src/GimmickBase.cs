/*
 * Abstract base for board gimmicks, run as a phase machine from OnUpdate. OnStart or Setup enters
 * INIT, which passes straight to WAIT. WAIT grows the scale from zero to one once, then idles
 * until a ball enters the trigger. hitBall fires the start callback and enters ACTION, whose
 * default moves on to END, where the collider is disabled and the end callback fires once.
 * StartContinue pushes a live gimmick back along Z through CONTINUE and then returns it to WAIT.
 */
using UnityEngine;
using DG.Tweening;


//****************************************
//
// ギミック基底クラス
//
//****************************************
namespace QuavoNor
{
	public abstract class GimmickBase : BasePhaseBehaviour
	{
		//フェーズ
		private const int			PHASE_NONE			=0;
		private const int			PHASE_INIT			=1;
		private const int			PHASE_WAIT			=2;
		private const int			PHASE_ACTION		=3;
		private const int			PHASE_END			=4;
		private const int			PHASE_CONTINUE		=5;

		//拡大時間
		private const float			ENTRY_SCALE_TIME	=0.5f;

		//アニメステート
		private static readonly int	ANIMSTATE_IDLE		=0;

		private static readonly string ANIMPRM_STATE	="State";

		//-----------------------------------
		//メンバ変数
		//-----------------------------------
		protected Animator		anim;
		/// <summary>
		/// Cached in OnAwake and fetched again in Setup if still null; subclasses cast it to their
		/// own collider type.
		/// </summary>
		protected Collider		hitCol;
		public GimmickType		gmkType{ get; private set; }
		public int gridX{get;set;}
		public int gridZ{get;set;}

		/// <summary>
		/// Local Z at the start and end of the continue slide, set on the first CONTINUE frame.
		/// </summary>
		protected float			moveStartPos;
		protected float			moveTargetPos;

		public abstract Vector3 GetSize();

		//====================================
		//ユーザイベント
		//====================================
		public class GimmickEvent : UnityEngine.Events.UnityEvent<GimmickBase>{
		}

		protected	GimmickEvent	onActionStart = new GimmickEvent();
		protected	GimmickEvent	onActionEnd = new GimmickEvent();

		
		/**
		 * 作成時処理
		 */
		public override void OnAwake()
		{
			this.anim = GetComponent<Animator>();
			this.hitCol = GetComponent<Collider>();
		}

		
		/**
		 * 開始処理
		 */
		public override void OnStart()
		{
			ChangePhase( PHASE_INIT );
		}

		
		/**
		 * 更新処理
		 */
		public override void OnUpdate()
		{
			switch( GetCurrentPhase() ){
			case PHASE_INIT:		phaseInit();		break;
			case PHASE_WAIT:		phaseWait();		break;
			case PHASE_ACTION:		phaseAction();		break;
			case PHASE_END:			phaseEnd();			break;
			case PHASE_CONTINUE:	phaseContinue();	break;
			}
		}

		/**
		 * 初期化フェーズ
		 */
		private void phaseInit()
		{
			//次フェーズ
			ChangePhase( PHASE_WAIT );
		}

		
		/**
		 * ロードフェーズ
		 */
		private void phaseWait()
		{
			if( PhaseOnceCall() ){
				//リロード
				if( this.anim ){
					this.anim.SetInteger( ANIMPRM_STATE, ANIMSTATE_IDLE );
				}

				// Setup sets the scale to zero, so this grows the gimmick in over 0.5 seconds.
				this.gameObject.transform.DOScale( 1, ENTRY_SCALE_TIME ).SetEase( DG.Tweening.Ease.InQuad );
				//SE再生
				SingletonBaseBehaviour<Sound>.Instance.PlaySE( Sound.SELabel.game_gimmick_appear );
			}
		}

		
		/**
		 * アクションフェーズ
		 */
		virtual protected void phaseAction()
		{
			//次フェーズ
			ChangePhase( PHASE_END );
		}
		

		/**
		 * 終了フェーズ
		 */
		private void phaseEnd()
		{
			//初回時初期化
			if( PhaseOnceCall() ){
				// PhaseOnceCall limits this to the first END frame, so the end callback, which the
				// manager uses to return the object to the pool, fires once.
				this.hitCol.enabled = false;
				this.onActionEnd.Invoke(this);
			}
		}
		

		/**
		 * 継続フェーズ
		 */
		private void phaseContinue()
		{
			//初回時初期化
			if( PhaseOnceCall() ){
				//リロード
				if( this.anim ){
					this.anim.SetInteger( ANIMPRM_STATE, ANIMSTATE_IDLE );
				}

				//現在座標の取得
				this.moveStartPos = this.transform.localPosition.z;
				//終点座標の設定
				this.moveTargetPos = this.moveStartPos + BaseScriptableObject<GameParam>.Entity.EnemyContinueBack;
			}

			//進捗率の計算
			float	elapseRatio = this.GetPhaseTimer() / BaseScriptableObject<GameParam>.Entity.EnemyContinueBackTime;

			//移動座標を設定
			float	nextZ = Mathf.Lerp( this.moveStartPos, this.moveTargetPos, elapseRatio );
			//終了タイミングなら、最終地点に

			if( 1.0f <= elapseRatio ){
				// Example: with a back time of 2 seconds, 1 second in gives ratio 0.5 and Z
				// halfway; once the ratio reaches 1, Z is set exactly to the target and the phase
				// returns to WAIT.
				nextZ = this.moveTargetPos;
			}

			//値を設定
			this.transform.SetLocalPositionZ( nextZ );

			//移動中なら終了
			if( elapseRatio < 1.0f ){
				return;
			}

			//次のフェーズへ
			ChangePhase( PHASE_WAIT );
		}

		
		/**
		 * トリガー
		 */
		private void OnTriggerEnter( Collider collider )
		{
			// Only colliders tagged Ball count; the Ball component is passed as found, and the
			// base step does not use it.
			if( collider.gameObject.CompareTag( "Ball") ){
				this.hitBall( collider.gameObject.GetComponent<Ball>() );
				return;
			}
		}

		
		//ボールに当たった時の処理
		virtual protected void hitBall( Ball ball )
		{
			//スタート
			this.onActionStart.Invoke(this);
			//次フェーズ
			ChangePhase( PHASE_ACTION );
		}


		/// <summary>
		/// コールバック設定
		/// </summary>
		public void SetActionStartCallback( UnityEngine.Events.UnityAction<GimmickBase> action )
		{
			// Clearing first keeps exactly one listener, since a pooled object is set up again on
			// each reuse.
			this.onActionStart.RemoveAllListeners();
			this.onActionStart.AddListener( action );
		}

		public void SetActionEndCallback( UnityEngine.Events.UnityAction<GimmickBase> action )
		{
			this.onActionEnd.RemoveAllListeners();
			this.onActionEnd.AddListener( action );
		}

		
		/// <summary>
		/// ギミックの生成
		/// </summary>
		virtual public void Setup( GimmickType type, int period )
		{
			//コンポーネントの。再取得
			if( null == this.anim ){
				this.anim = GetComponent<Animator>();
			}
			if( null == this.hitCol ){
				this.hitCol = GetComponent<Collider>();
			}

			// Re-enables the trigger that a hit or the end phase switched off during a previous
			// use.
			this.hitCol.enabled = true;

			//リロード
			if( this.anim ){
				this.anim.SetInteger( ANIMPRM_STATE, ANIMSTATE_IDLE );
				this.anim.Play("idle");
			}
			this.gameObject.transform.SetLocalScale(0);
			
			this.gmkType = type;
			//フェーズ更新
			ChangePhase( PHASE_INIT );
		}

		
		/// <summary>
		/// ゲーム開始
		/// </summary>
		public void GameStart()
		{
			// Only items within the main stage length are hittable at game start.
			this.hitCol.enabled = ( this.gridZ < BaseScriptableObject<GameParam>.Entity.MainStageLength );
		}

		
		/// <summary>
		/// アクションが終わったか
		/// </summary>
		public bool IsActionEnd()
		{
			// True in every phase except ACTION, including before any hit.
			return !(this.GetCurrentPhase() == PHASE_ACTION);
		}
		

		/// <summary>
		/// 継続の開始
		/// </summary>
		public void StartContinue()
		{
			//すでに終了していたらスルー
			if( this.GetCurrentPhase() == PHASE_END ){
				// A gimmick already in END keeps its grid cell and does not slide.
				return;
			}

			//グリッド座標を更新
			this.gridZ += BaseScriptableObject<GameParam>.Entity.EnemyContinueBack;

			// The grid Z moves by the same EnemyContinueBack that phaseContinue adds to local Z.
			ChangePhase( PHASE_CONTINUE );
		}

		
		/// <summary>
		/// コンティニューが終わったか
		/// </summary>
		public bool IsContinueEnd()
		{
			return !(this.GetCurrentPhase() == PHASE_CONTINUE);
		}


		/// <summary>
		/// リブート
		/// </summary>
		public void Reboot()
		{
		}

	}
}
