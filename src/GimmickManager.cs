/*
 * Singleton that spawns, places and tracks gimmicks on the same grid size the enemy manager uses.
 * Setup sizes its buffers. On turn 0 of each period, Entry plans how many of each type appear on
 * each turn, and every Entry call then spawns that turn's counts on random free cells. gridState
 * holds -1 for an empty cell or the gimmick type's int value, and each gimmick's end callback
 * clears its cell and returns the object to the pool. Game start, continue and action checks fan
 * out over gmkList, and the reboot methods save and restore live gimmicks and per-turn counts.
 */
using System.Collections.Generic;
using UnityEngine;
using QuavoNor;

namespace QuavoNor
{
	//****************************************
	//
	// ギミック管理クラス
	//
	//****************************************
	public class GimmickManager : SingletonBaseBehaviour<GimmickManager>
	{
		//ギミックのプレファブ
		[SerializeField] private GimmickBomb	bombPrefab;
		[SerializeField] private GimmickBall	ballPrefab;
		[SerializeField] private GimmickLaser	laserPrefab;

		/// <summary>
		/// 生成しないギミック用インデックス
		/// </summary>
		struct	StartPosData{
			public int			x;
			public int			z;
		}

		//--------------------------------
		// メンバ変数
		//--------------------------------
		private int[,]						gridState;				//ギミックの状態
		private int							currentPeriod;			//現在のピリオド
		private	List<GimmickBase>			gmkList = new List<GimmickBase>();

		//エントリー系
		private int[]						entryOrderBomb;			//爆発の出現数
		private int[]						entryOrderBall;			//加速の出現数
		private int[]						entryOrderLaser;		//レーザーの出現数
		/// <summary>
		/// Turn indices 0 to PeriodTurn-1, shuffled so planned entries land on random turns;
		/// tmpTurnBuffer is scratch space for the shuffle.
		/// </summary>
		private int[]						turnNoList;				//出現ターンシャッフル用
		private int[]						tmpTurnBuffer;
		/// <summary>
		/// Candidate cells found by setEntryGridIndex; only the first entryEnableCount entries are
		/// valid.
		/// </summary>
		private int[]						entryEnableIdxX;		//配置可能座標
		private int[]						entryEnableIdxZ;
		private int							entryEnableCount;		//何マスあるか

		
		//リブート
		private RebootSaveData.GimmickOrderData[]	rebootOrderDataBuffer;

		//静的コールバック
		private static UnityEngine.Events.UnityAction<GimmickBase>	ed;

		
		/// <summary>
		/// 出現順の適用
		/// </summary>
		private void applyEntryOrder()
		{
			//出現する順番を設定
			for( int i=0; i<this.entryOrderBomb.Length; i++ ){
				this.entryOrderBomb[i]=0;
				this.entryOrderBall[i]=0;
				this.entryOrderLaser[i]=0;
			}

			//ターン番号をリストに格納
			for( var i=0;i<this.turnNoList.Length;i++ ){
				this.turnNoList[i] = i;
			}

			//シャッフル
			this.turnNoList = Util.ShuffleArray( this.turnNoList, this.tmpTurnBuffer );

			// One cursor into the shuffled turns is shared by all three types, so each type draws
			// the turns after the previous type's draws, wrapping to the start.
			int	turn=0;

			//設定から、ランダムでギミックの数を決める
			GameParam.GmkBase[]	baseList=new GameParam.GmkBase[]{
				BaseScriptableObject<GameParam>.Entity.GmkBomb,
				BaseScriptableObject<GameParam>.Entity.GmkBall,
				BaseScriptableObject<GameParam>.Entity.GmkLaser,
			};

			// j is cast to GimmickType, so this covers the types mapped in the switch to Bomb,
			// Ball and Laser.
			for( int j=0, jEnd=3; j<jEnd; j++ ){
				int	[]	gmkCountList=null;

				//ギミック情報
				switch( (GimmickType)j ){
				case GimmickType.Bomb:	gmkCountList=this.entryOrderBomb;	break;
				case GimmickType.Ball:	gmkCountList=this.entryOrderBall;	break;
				case GimmickType.Laser:	gmkCountList=this.entryOrderLaser;	break;
				}

				//現在の進行度に合わせて、出現するターンと回数を記録
				if( this.currentPeriod < baseList[j].FastEntryPeriod-1 ){
					// FastEntryPeriod counts from 1: with a value of 3, the type first appears
					// when currentPeriod reaches 2.
					continue;
				}
				for( var n=0; n<baseList[j].PeriodEntryCount; n++ ){
					var	turnIdx=this.turnNoList[turn];
					turn++;
					if( this.turnNoList.Length<=turn ){
						turn=0;
					}

					//指定ターン数前だったら、ずらす
					if( turnIdx<baseList[j].FastEntryTurn-1 ){
						// A turn before FastEntryTurn-1 is discarded and the draw retried, so the
						// type still gets its full PeriodEntryCount. Example: with 5 turns
						// shuffled as 3,0,4,1,2, two entries and FastEntryTurn 2, turn 3 counts, 0
						// is skipped and 4 counts.
						n--;
						continue;
					}

					// After the cursor wraps, the same turn can be drawn again, so one turn can
					// hold more than one gimmick of a type.
					gmkCountList[ turnIdx ]++;
				}

			}
		}


		//ギミックの追加
		private GimmickBase addGimmick( GimmickType type )
		{
			//ボールの最大数チェック
			if( type == GimmickType.Ball ){
				// No ball gimmick is made once the ball count equals the maximum; callers skip the
				// null result.
				if( SingletonBaseBehaviour<BallManager>.Instance.BallCount == BaseScriptableObject<GameParam>.Entity.BallCountMax ){
					return null;
				}
			}

			//オブジェクトを作成
			GimmickBase	prefab=null;
			switch( type ){
			case GimmickType.Bomb:		prefab=this.bombPrefab;		break;
			case GimmickType.Ball:		prefab=this.ballPrefab;		break;
			case GimmickType.Laser:		prefab=this.laserPrefab;	break;
			}

			//ゲームオブジェクトの設定
			GameObject	obj = SingletonBaseBehaviour<ObjectPool>.Instance.GetGameObject( prefab.gameObject, Vector3.zero, prefab.transform.rotation );
			GimmickBase	gmk = obj.GetComponent<GimmickBase>();
			gmk.Setup( type, this.currentPeriod );
			this.gmkList.Add( gmk );

			//当たった時のコールバックを設定
			gmk.SetActionStartCallback( (GimmickBase _gmk)=>{
				//とりあえずなにもなし
			});

			//アクションが終わって、消える時のコールバックを設定
			gmk.SetActionEndCallback( (GimmickBase _gmk)=>{
				//状態初期化
				this.gridState[_gmk.gridX, _gmk.gridZ] = -1;
				// The end callback frees the grid cell and the list slot before the object goes
				// back to the pool for reuse.
				this.gmkList.Remove( _gmk );

				//オブジェクトプールに入れる
				SingletonBaseBehaviour<ObjectPool>.Instance.ReleaseGameObject( _gmk.gameObject );
			});

			return gmk;
		}


		//座標を決める
		Vector3	setPosIndex( GimmickBase gmk, int gridIdxX, int gridIdxZ )
		{
			float	offsetW = gridIdxX * GameConfig.GridSize;
			float	offsetH = gridIdxZ * GameConfig.GridSize;

			float	sizeHalf = GameConfig.GridSize * 0.5f;
			// X is centred on the grid and Z starts at the front edge: with 5 columns and grid
			// size 1, column 0 lands at -2 and column 4 at 2, while row 0 lands at 0.5.
			float	centerW = GameConfig.GridSize * -this.gridState.GetLength( 0 ) * 0.5f;
					centerW += sizeHalf;
					centerW += offsetW;

			float	centerH = sizeHalf;
					centerH += offsetH;

			//座標設定
			gmk.transform.SetLocalPosition( centerW, 0, centerH );
			// Marks the cell occupied with the type value so that entry and continue logic see it.
			this.gridState[gridIdxX,gridIdxZ] = (int)gmk.gmkType;
			gmk.gridX = gridIdxX;
			gmk.gridZ = gridIdxZ;

			return gmk.transform.localPosition;
		}


		//出現座標を決める
		private bool setEntryGridIndex()
		{
			//出現位置決めパラメーター
			this.entryEnableCount=0;

			//レーン情報
			int[,]	gridEnemy = SingletonBaseBehaviour<EnemyManager>.Instance.GetGridStateList();

			//出現オフセット＋出現数でワク外にならないように
			int	endLineZ = BaseScriptableObject<GameParam>.Entity.GmkEntyrLineZ + BaseScriptableObject<GameParam>.Entity.GmkEntyrLengthZ;
			// The search runs from GmkEntyrLineZ for GmkEntyrLengthZ rows, cut off at
			// MainStageLength, so gimmicks only spawn within the main stage.
			if( BaseScriptableObject<GameParam>.Entity.MainStageLength < endLineZ ){
				endLineZ = BaseScriptableObject<GameParam>.Entity.MainStageLength;
			}

			int maxLengthX = gridEnemy.GetLength(0) - 1;
			for( var gz=BaseScriptableObject<GameParam>.Entity.GmkEntyrLineZ; gz<endLineZ ; gz++ ){
				// gx stops before width-1, so the last column is never a candidate.
				for( var gx=0; gx<maxLengthX; gx++ ){
					//敵とかぶらないように
					if( gridEnemy[gx,gz] != -1 ){
						// A cell qualifies only when both the enemy grid and gridState hold -1
						// there.
						continue;
					}

					//ギミックとかぶらないように
					if( this.gridState[gx,gz] != -1 ){
						continue;
					}

					//出現配列の更新
					this.entryEnableIdxX[ this.entryEnableCount ] = gx;
					this.entryEnableIdxZ[ this.entryEnableCount ] = gz;
					this.entryEnableCount++;
				}
			}
			if( this.entryEnableCount == 0 ){
				return false;
			}

			return true;
		}


		//-----------------------------
		// インスタンス
		//-----------------------------
		/// <summary>
		/// 準備
		/// </summary>
		public void Setup()
		{
			this.entryOrderBomb = new int[ BaseScriptableObject<GameParam>.Entity.PeriodTurn ];
			this.entryOrderBall = new int[ BaseScriptableObject<GameParam>.Entity.PeriodTurn ];
			this.entryOrderLaser = new int[ BaseScriptableObject<GameParam>.Entity.PeriodTurn ];
			this.turnNoList = new int[ BaseScriptableObject<GameParam>.Entity.PeriodTurn ];
			this.tmpTurnBuffer = new int[ BaseScriptableObject<GameParam>.Entity.PeriodTurn ];

			//出現可能なXZ座標の数計算
			int[,]	gridEnemy = SingletonBaseBehaviour<EnemyManager>.Instance.GetGridStateList();
			// Upper bound on candidates: every cell from the entry line to the back of the grid.
			var	maxCount = gridEnemy.GetLength(0) * (gridEnemy.GetLength(1) - BaseScriptableObject<GameParam>.Entity.GmkEntyrLineZ);
			this.entryEnableIdxX=new int[maxCount];
			this.entryEnableIdxZ=new int[maxCount];

			//グリッド状態を作る
			this.gridState = new int[gridEnemy.GetLength(0), gridEnemy.GetLength(1)];
			// -1 marks a free cell throughout this class.
			for( var z=0; z<this.gridState.GetLength(1); z++ ){
				for( var x=0; x<this.gridState.GetLength(0); x++ ){
					this.gridState[x,z] = -1;
				}
			}
		}


		/// <summary>
		/// ギミックの生成
		/// </summary>
		public void Entry( int period, int turn )
		{
			//現在の進行度
			this.currentPeriod = period;

			//ターンの最初に順番を計算
			if( turn == 0 ){
				// The plan is rebuilt only at the start of a period, so counts restored by Reboot
				// apply until the next turn 0.
				this.applyEntryOrder();
			}

			//出現数がないから終了
			if( this.entryOrderBomb[turn] <= 0
			&&	this.entryOrderBall[turn] <= 0
			&&	this.entryOrderLaser[turn] <= 0 ){
				return;
			}

			//出現可能位置があるよ？
			if( this.setEntryGridIndex() == false ){
				return;
			}

			//エントリー配列からランダムで抽出
			int[]	entryArray = new int[this.entryEnableCount];
			for( int i=0; i<this.entryEnableCount; i++ ){
				entryArray[i] = i;
			}
			// The shuffled candidate indices give each spawned gimmick a distinct random free
			// cell.
			entryArray = Util.ShuffleArray( entryArray );

			//出現
			int	entryOrderIdx=0;
			for( int i=0, iEnd=3; i<iEnd; i++ ){
				int	[]	entryList=null;

				//ギミック情報
				switch( (GimmickType)i ){
				case GimmickType.Bomb:	entryList=this.entryOrderBomb;	break;
				case GimmickType.Ball:	entryList=this.entryOrderBall;	break;
				case GimmickType.Laser:	entryList=this.entryOrderLaser;	break;
				}

				//カウントの分だけ生成
				for( int j=0, jEnd=entryList[turn]; j<jEnd; j++ ){
					//範囲外？
					if( entryArray.Length <= entryOrderIdx ){
						// Once the free cells run out the whole spawn stops, so types later in the
						// Bomb, Ball, Laser order lose their entries for this turn.
						return;
					}

					//ギミックの生成
					GimmickBase	newGmk = this.addGimmick( (GimmickType)i );
					if( null == newGmk ){
						// A refused ball gimmick uses no cell, so the next gimmick takes that
						// cell.
						continue;
					}

					//座標の設定
					var	arrayIdx = entryArray[entryOrderIdx];
					var	pos = this.setPosIndex( newGmk, this.entryEnableIdxX[arrayIdx], this.entryEnableIdxZ[arrayIdx] );

					//生成エフェクト
					SingletonBaseBehaviour<EffectManager>.Instance.Play( EffectLabel.GmkEntry, pos );
					
					entryOrderIdx ++;
				}
			}
			
		}

		
		/// <summary>
		/// ゲーム開始
		/// </summary>
		public void GameStart()
		{
			foreach( var gmk in this.gmkList ){
				gmk.GameStart();
			}
		}


		/// <summary>
		/// ギミックの行動が終わったか
		/// </summary>
		public bool IsEndAction()
		{
			foreach( var gmk in this.gmkList ){
				if( gmk.IsActionEnd() == false ){
					return false;
				}
			}
			// True when the list is empty.
			return true;
		}


		/// <summary>
		/// 継続の開始
		/// </summary>
		public void StartContinue()
		{
			// Every cell is cleared before any gimmick moves, so a gimmick stepping into a cell
			// that another one is leaving is not wiped when that other cell is cleared.
			foreach( var gmk in this.gmkList ){
				this.gridState[gmk.gridX, gmk.gridZ] = -1;
			}
			foreach( var gmk in this.gmkList ){
				gmk.StartContinue();
				// Gimmicks in END keep their grid Z and are marked again at their old cell.
				this.gridState[gmk.gridX, gmk.gridZ] = (int)gmk.gmkType;
			}
		}

		
		/// <summary>
		/// ギミックの継続終了
		/// </summary>
		public bool IsEndContinue()
		{
			foreach( var gmk in this.gmkList ){
				if( gmk.IsContinueEnd() == false ){
					return false;
				}
			}
			return true;
		}



		//リブートデータの取得
		public RebootSaveData.GimmickData[] GetRebootData()
		{
			if( this.gmkList.Count == 0 ){
				// No live gimmicks gives null rather than an empty array.
				return null;
			}

			RebootSaveData.GimmickData[]	dataList = new RebootSaveData.GimmickData[this.gmkList.Count];
			for( int i=0;i<this.gmkList.Count; i++){
				dataList[i].Type = (int)this.gmkList[i].gmkType;
				dataList[i].PosX = this.gmkList[i].gridX;
				dataList[i].PosZ = this.gmkList[i].gridZ;
			}
			
			return dataList;
		}

		//リブート出現数の取得
		public RebootSaveData.GimmickOrderData[] GetRebootOrderData()
		{
			//バッファ
			if( this.rebootOrderDataBuffer == null ){
				// The buffer is made once and reused, so each call overwrites the array returned
				// by the previous call.
				this.rebootOrderDataBuffer = new RebootSaveData.GimmickOrderData[BaseScriptableObject<GameParam>.Entity.PeriodTurn];
			}
			for( int i=0;i<this.rebootOrderDataBuffer.Length; i++){
				this.rebootOrderDataBuffer[i].BombCount=0;
				this.rebootOrderDataBuffer[i].BallCount=0;
				this.rebootOrderDataBuffer[i].LaserCount=0;
			}

			for( int i=0;i<this.entryOrderBomb.Length; i++){
				this.rebootOrderDataBuffer[i].BombCount = this.entryOrderBomb[i];
			}
			for( int i=0;i<this.entryOrderBall.Length; i++){
				this.rebootOrderDataBuffer[i].BallCount = this.entryOrderBall[i];
			}
			for( int i=0;i<this.entryOrderLaser.Length; i++){
				this.rebootOrderDataBuffer[i].LaserCount = this.entryOrderLaser[i];
			}

			return this.rebootOrderDataBuffer;
		}


		/// <summary>
		/// リブート
		/// </summary>
		public bool Reboot( RebootSaveData data )
		{
			//最初から
			if( 0 < data.GimmickCount ){
				//不正データチェック
				if( data.GimmickCount != data.GimmickDataList.Length ){
					// A count that disagrees with the list length rejects the save before anything
					// is spawned.
					return false;
				}

				//ギミックを順次生成する
				for( int i=0; i<data.GimmickDataList.Length; i++ ){
					var	param = data.GimmickDataList[i];

					//ギミック生成
					GimmickBase	gmk = this.addGimmick( (GimmickType)param.Type );
					if( null == gmk ){
						// A ball gimmick refused by the ball cap is skipped rather than failing
						// the reboot.
						continue;
					}
					this.setPosIndex( gmk, param.PosX, param.PosZ );
					gmk.Reboot();
				}
			}

			//出現順データがあるなら張り付ける
			if( 0 < data.GimmickOrderCount ){
				//不正データチェック
				if( data.GimmickOrderCount != data.GimmickOrderDataList.Length ){
					// This rejection happens after the saved gimmicks above have already been
					// spawned.
					return false;
				}

				//ギミック出現数を張りつける
				for( int i=0; i<data.GimmickOrderDataList.Length; i++ ){
					if( BaseScriptableObject<GameParam>.Entity.PeriodTurn<=i){
						// Saved turns beyond PeriodTurn are ignored.
						break;
					}
					var	param = data.GimmickOrderDataList[i];
					this.entryOrderBomb[i] = param.BombCount;
					this.entryOrderBall[i] = param.BallCount;
					this.entryOrderLaser[i] = param.LaserCount;
				}
			}
			
			return true;
		}
	}
}
