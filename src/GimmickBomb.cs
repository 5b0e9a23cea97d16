/*
 * Bomb gimmick: once hit, it hides its range marker and waits 0.3 seconds. It then shows an
 * explosion object with effect, sound and camera shake, and hides its own meshes. When the phase
 * timer reaches 0.8 seconds the explosion is hidden again, and the base action step moves the bomb
 * to END. The hit radius, range marker and explosion sizes come from the bomb entry in GameParam.
 */
using UnityEngine;


//****************************************
//
// 爆発ギミック
//
//****************************************
namespace QuavoNor
{
	public class GimmickBomb : GimmickBase
	{
		//-----------------------------
		// 定数
		//-----------------------------
		private static readonly float	EFFECT_SIZE=1.6f;
		private static readonly float	EXPLOSION_TIME=0.5f;
		private static readonly float	EXPLOSION_DELAY=0.3f;
		private static readonly float	EFFECT_OFFSET_Y;	//エフェクトのY座標オフセット

		//-----------------------------
		// メンバ変数
		//-----------------------------
		[SerializeField] private GameObject		explosionObject;
		[SerializeField] private GameObject		rangeObject;
		[SerializeField] private MeshRenderer	bodyMesh;
		[SerializeField] private MeshRenderer	lightMesh;

		private static Vector3	tempSize;
		private SphereCollider	expCol;
		private Rigidbody		expBody;
		private Vector3			effectPos;
		private float			hitTimer;
		private float			hitSize;

		/**
		 * 作成時処理
		 */
		public override void OnAwake()
		{
			base.OnAwake();
			
			this.expCol = this.explosionObject.GetComponent<SphereCollider>();
			this.expBody = this.explosionObject.GetComponent<Rigidbody>();

			//効果コリジョンの生成
			this.explosionObject.transform.SetLocalScale(BaseScriptableObject<GameParam>.Entity.GmkBomb.ExpSize);

			//当たりサイズを設定
			SphereCollider col = (SphereCollider)this.hitCol;
			// HitSize drives the range marker scale, the trigger radius and the size GetSize
			// reports, so the three stay equal.
			this.rangeObject.transform.SetLocalScale(BaseScriptableObject<GameParam>.Entity.GmkBomb.HitSize);
			col.radius = BaseScriptableObject<GameParam>.Entity.GmkBomb.HitSize;
			this.hitSize = BaseScriptableObject<GameParam>.Entity.GmkBomb.HitSize;

		}


		/// <summary>
		/// ギミック設定
		/// </summary>
		public override void Setup( GimmickType type, int period )
		{
			//表示を戻す
			this.bodyMesh.enabled = true;
			this.lightMesh.enabled = true;
			this.rangeObject.SetActive(true);
			this.explosionObject.SetActive(false);

			//ベース
			base.Setup( type, period );
		}


		/**
		 * アクションフェーズ
		 */
		override protected void phaseAction()
		{
			//初回時初期化
			if( PhaseOnceCall() ){
				//非表示に
				this.rangeObject.SetActive(false);
				// The first ACTION frame only arms the countdown; it starts running from the next
				// frame.
				this.hitTimer = EXPLOSION_DELAY;
				return;
			}

			//爆発起動
			if( 0 < this.hitTimer ){
				this.hitTimer -= Util.DeltaTime;

				//爆発
				if( this.hitTimer <= 0 ){
					this.explosionObject.SetActive( true );

					//爆発エフェクト
					this.effectPos = this.explosionObject.transform.position;
					this.effectPos.y += EFFECT_OFFSET_Y;
					GameObject	effect = SingletonBaseBehaviour<EffectManager>.Instance.Play( EffectLabel.GmkExp, this.effectPos );
					// The effect is scaled against its base size of 1.6, so an explosion size of
					// 3.2 gives scale 2.
					effect.transform.SetLocalScale( BaseScriptableObject<GameParam>.Entity.GmkBomb.ExpSize / EFFECT_SIZE );

					//サウンド
					SingletonBaseBehaviour<Sound>.Instance.PlaySE( Sound.SELabel.game_tnt_explosion );

					//ゲームカメラシェイク
					SingletonBaseBehaviour<GameCamera>.Instance.Shake( ShakeType.GmkBomb );

					//非表示に
					this.bodyMesh.enabled = false;
					this.lightMesh.enabled = false;
					this.expCol.enabled = true;
					this.expBody.WakeUp();
				}
				return;
			}
			
			//残り時間
			if( GetPhaseTimer() < EXPLOSION_TIME + EXPLOSION_DELAY ){
				// The phase timer counts from entering ACTION, so the 0.5 + 0.3 check leaves the
				// explosion up for about 0.5 seconds after the 0.3 second delay.
				return;
			}
			
			//リソースの解放
			this.explosionObject.SetActive(false);
			this.expCol.enabled = false;

			//ベース処理
			base.phaseAction();
		}
		

		/// <summary>
		/// 判定用サイズを取得
		/// </summary>
		public override Vector3 GetSize()
		{
			// Returns a cube of the hit size through a shared static vector; the caller receives a
			// copy.
			tempSize.Set( this.hitSize, this.hitSize, this.hitSize );
			return tempSize;
		}
	}
}
