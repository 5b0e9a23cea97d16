/*
 * Tracks enemies on a grid of columns and rows and spawns, positions, saves and restores them
 * through one manager per scene. Setup must run first. It sizes the grid from the two border
 * colliders, marks every cell -1 for empty, loads per-turn spawn amounts and may schedule one gold
 * zombie. The per-turn, boss, gold and quick paths find a free block through getEntryGridIndex and
 * create a pooled enemy through addEnemy; setEnemyGridIndex then moves it and writes its type
 * number into the cells it covers. Death callbacks clear those cells and move the enemy from
 * enemyList to deadList until its object is released. CallEntryBefore and StartContinue shift the
 * whole grid by rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace QuavoNor
{

    /// <summary>
    /// Grid, lists and counters belong to the instance, except the two static candidate arrays.
    /// Every instance shares those arrays, and Setup allocates them only while they are still null.
    /// </summary>
    public class EnemyManager : SingletonBaseBehaviour<EnemyManager>
    {
        //----------------------------------
        // インスペクタ
        //----------------------------------

        /// <summary>通常ゾンビプレハブ</summary>
        [SerializeField] private EnemyZombieNormal normalZombiePrefab = null;

        /// <summary>中ゾンビプレハブ</summary>
        [SerializeField] private EnemyZombieMiddle middleZombiePrefab = null;

        /// <summary>ボスゾンビプレハブ</summary>
        [SerializeField] private EnemyZombieBoss bossZombiePrefab = null;

        /// <summary>黄金ゾンビプレハブ</summary>
        [SerializeField] private EnemyZombieGold goldZombiePrefab = null;

        /// <summary>HPゲージプレハブ</summary>
        [SerializeField] private HpGauge hpGaugePrefab = null;

        /// <summary>ボスHPゲージプレハブ</summary>
        [SerializeField] private HpGauge hpGaugeBossPrefab = null;

        /// <summary>HPゲージ用Canvas</summary>
        [SerializeField] private Canvas hpGaugeCanvas = null;

        /// <summary>出現時の境界線（左）</summary>
        [SerializeField] private GameObject EntryBorderLeft = null;

        /// <summary>出現時の境界線（右）</summary>
        [SerializeField] private GameObject EntryBorderRight = null;




        //----------------------------------
        // メンバ変数
        //----------------------------------
        /// <summary>出現可能位置X</summary>
        private static int[] entryEnableIdxX = null;

        /// <summary>出現可能位置Z</summary>
        private static int[] entryEnableIdxZ = null;

        /// <summary>エネミー位置</summary>
        private int[,] enemyGridState = null;

        /// <summary>エネミー位置記憶</summary>
        private int[,] enemyGridStateTemp = null;

        /// <summary>出現量</summary>
        private float[] enemyEntryValueNormal = null;

        /// <summary>出現量</summary>
        private float[] enemyEntryValueMiddle = null;

        /// <summary>ボス出現予約中</summary>
        private bool bossReserve = false;

        /// <summary>リブートリザーブ中</summary>
        private bool rebootWait = false;

        /// <summary>黄金ゾンビ出現ターン</summary>
        private int goldZombieEntryTurn = 0;

        /// <summary>エネミーContinue用カウント</summary>
        private int continueTurn = 0;

        /// <summary>エネミーリスト</summary>
        private List<EnemyBase> enemyList = new List<EnemyBase>();

        /// <summary>死亡演出再生中リスト</summary>
        private List<EnemyBase> deadList = new List<EnemyBase>();

        /// <summary>エネミーの大きさ：小</summary>
        private const int ENEMY_SIZE_NORMAL = 1;

        /// <summary>エネミーの大きさ：中</summary>
        private const int ENEMY_SIZE_MIDDLE = 2;

        /// <summary>エネミーの大きさ：大</summary>
        private const int ENEMY_SIZE_BOSS = 3;

        /// <summary>リブート時に1フレーム内に登場する数</summary>
        private const int REBOOT_1FRAME_ENTRY = 4;

        /// <summary>黄金ゾンビのゴールドバー出現が存在しないターン</summary>
        public const int NO_GOLD_ENTRY = -1;

        /// <summary>
        /// ゾンビの場所管理用データの書き込み
        /// </summary>
        /// <param name="gridX">設置するエリアの横位置</param>
        /// <param name="gridZ">設置するエリアの縦位置</param>
        /// <param name="size">設置するエリアのサイズ</param>
        /// <param name="state">設定するステータス</param>
        /// <returns>設置の成否</returns>
        private bool setGridState(int gridX, int gridZ, int size, int state)
        {
            // Only the far edges are checked. A block of size 3 at gridX 4 needs columns 4 to 6,
            // so a grid 6 columns wide (indices 0 to 5) rejects it because 6 <= 4 + 3 - 1.
            if (
                ( enemyGridState.GetLength( 0 ) <= ( gridX + size - 1 ) )
                ||
                ( enemyGridState.GetLength( 1 ) <= ( gridZ + size - 1 ) )
            ) {
                // Nothing is written when the block would overhang, so a false result leaves the
                // grid unchanged.
                return false;
            }

            // Fills the whole size-by-size square from (gridX, gridZ) toward higher x and z. State
            // -1 marks cells empty; any other value is the occupant's EnemyType number.
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    enemyGridState[gridX + i, gridZ + j] = state;
                }
            }

            return true;
        }


        /// <summary>
        /// 入場してくる敵用にゾンビの場所管理用データをマスにすり合わせる
        /// </summary>
        /// <param name="move"></param>
        private void moveGridState(int move)
        {
            // A zero shift would only copy the grid onto itself, so it is skipped.
            if (move == 0)
            {
                return;
            }

            // The snapshot comes first because rows are overwritten in place, and later reads must
            // still see the old rows. Array.Copy copies every element of the two-dimensional array
            // into the buffer of the same shape.
            Array.Copy(enemyGridState, enemyGridStateTemp, enemyGridState.Length);

            for (int z = 0; z < enemyGridState.GetLength(1); z++)
            {
                for (int x = 0; x < enemyGridState.GetLength(0); x++)
                {
                    // Row z takes the old content of row z + move. A move of 1 pulls every row one
                    // step toward z 0 and drops row 0; a negative move pushes rows toward higher
                    // z. With move -3, rows 0 to 2 would read rows -3 to -1, so they become empty.
                    int checkZ = z + move;
                    if( ( 0 <= checkZ ) && ( checkZ < enemyGridStateTemp.GetLength( 1 ) ) ) {
                        enemyGridState[x, z] = enemyGridStateTemp[x, checkZ];
                    } else {
                        // Rows with no source get -1, the value of NO_GOLD_ENTRY, which the grid
                        // reads as an empty cell.
                        enemyGridState[x, z] = EnemyManager.NO_GOLD_ENTRY;
                    }
                }
            }
        }


        /// <summary>
        /// エネミーHpGauge生成
        /// </summary>
        /// <param name="enemy">対象エネミー</param>
        private void entryHpGauge( EnemyBase enemy )
        {
            GameObject gaugeObj = null;
            // Bosses get the boss gauge prefab; every other type gets the standard one.
            if (enemy.enemyType != EnemyType.BossZombie)
            {
                gaugeObj = UiObjectPool.Instance.GetGameObject(hpGaugePrefab.gameObject);
            }
            else
            {
                gaugeObj = UiObjectPool.Instance.GetGameObject(hpGaugeBossPrefab.gameObject);
            }
            // The scale is reset on every fetch, so a reused pooled gauge starts at 1.
            gaugeObj.transform.SetLocalScale( 1.0f );

            HpGauge hpGauge = gaugeObj.GetComponent<HpGauge>();
            // Target, maximum and current HP are read from the enemy, so addEnemy calls this only
            // after enemy.Setup has run.
            hpGauge.Target   = enemy;
            hpGauge.MaxValue = enemy.MaxHP;
            hpGauge.SetValueQuick( enemy.HP );

            enemy.Gauge = hpGauge;
            enemy.Gauge.Setup();
            // Gauges start hidden; among the callers in this class, only FirstEntry turns them on.
            enemy.Gauge.SetVisible(false);
        }


        /// <summary>
        /// エネミー出現
        /// </summary>
        /// <param name="type">エネミータイプ</param>
        /// <param name="period">エネミー用ピリオド</param>
        /// <returns>生成したエネミー</returns>
        private EnemyBase addEnemy(EnemyType type, int period, int activePosIndex = 0)
        {
            EnemyBase prefab = null;
            // Each of the four enemy types has its own prefab.
            switch (type)
            {
                case EnemyType.NormalZombie:
                    prefab = normalZombiePrefab;
                    break;
                case EnemyType.MiddleZombie:
                    prefab = middleZombiePrefab;
                    break;
                case EnemyType.BossZombie:
                    prefab = bossZombiePrefab;
                    break;
                case EnemyType.GoldZombie:
                    prefab = goldZombiePrefab;
                    break;
            }

            // The enemy is taken from the pool at the origin with the prefab's rotation. It has no
            // grid position or grid cells until setEnemyGridIndex is called.
            GameObject obj = ObjectPool.Instance.GetGameObject(
                prefab.gameObject,
                Vector3.zero,
                prefab.transform.rotation
            );
            EnemyBase enemy = obj.GetComponent<EnemyBase>();
            // activePosIndex defaults to 0 for callers that pass none, such as the boss and
            // first-wave paths.
            enemy.Setup(type, period, activePosIndex);
            // The enemy joins enemyList at once, so turn, count and save queries include it from
            // here on.
            enemyList.Add(enemy);

            entryHpGauge(enemy);

            // When death starts, the enemy frees its cells using its stored gridX, gridZ and type
            // size. It also moves from enemyList to deadList, so queries about living enemies skip
            // it while its death plays.
            enemy.SetDeadStartCallback((e) => {
                setGridState(e.gridX, e.gridZ, getEnemySize(e.enemyType), -1);
                enemyList.Remove(e);
                deadList.Add(e);
            });

            // When death ends, the enemy leaves deadList and its object goes back to the pool.
            // Until then, RemoveUnusedMaterial still counts it.
            enemy.SetDeadEndCallback((e)=>{
                deadList.Remove(e);
                ObjectPool.Instance.ReleaseGameObject(e.gameObject);
            });

            return enemy;
        }


        /// <summary>
        /// Enemy用のマス数で何個分の大きさか返却する
        /// </summary>
        /// <param name="type">エネミータイプ</param>
        /// <returns>大きさ</returns>
        private int getEnemySize(EnemyType type)
        {
            // Returns the footprint in cells per side: normal and gold 1, middle 2, boss 3. Any
            // other type falls back to 1.
            switch (type)
            {
                case EnemyType.NormalZombie:
                    return ENEMY_SIZE_NORMAL;
                case EnemyType.MiddleZombie:
                    return ENEMY_SIZE_MIDDLE;
                case EnemyType.BossZombie:
                    return ENEMY_SIZE_BOSS;
                case EnemyType.GoldZombie:
                    return ENEMY_SIZE_NORMAL;
            }

            return ENEMY_SIZE_NORMAL;
        }


        /// <summary>
        /// エネミーを指定したマスに配置する
        /// </summary>
        /// <param name="enemy">対象エネミー</param>
        /// <param name="gridIdxX">配置位置インデックスX</param>
        /// <param name="gridIdxZ">配置位置インデックスZ</param>
        private void setEnemyGridIndex(EnemyBase enemy, int gridIdxX, int gridIdxZ)
        {
            // Grid indices become local units when multiplied by GameConfig.GridSize.
            float posX = (float)gridIdxX * GameConfig.GridSize;
            float posZ = (float)gridIdxZ * GameConfig.GridSize;

            // A multi-cell enemy is centred on its block by adding half of (size - 1) cells. For a
            // boss of size 3 that is 1.0 grid unit.
            int size = getEnemySize(enemy.enemyType);

            // ゾンビ位置
            float centerShiftEnemy = (float)( size - 1 ) * GameConfig.GridSize * 0.5f;

            // 右位置
            float posXright = GameConfig.GridSize * (float)(-this.enemyGridState.GetLength(0)) * 0.5f;
            // x starts at the left edge of a grid centred on 0 (minus half the total width), then
            // adds half the model width and the block offset. Example: with GridSize 1, 6 columns
            // and GetSize().x of 1, a normal enemy in column 0 lands at -3 + 0.5 = -2.5, and one
            // in column 5 at 2.5.
            posXright += enemy.GetSize().x * 0.5f;
            posXright += centerShiftEnemy + posX;

            // z has no centring term: row 0 starts at local 0, and half the model depth plus the
            // block offset are added.
            float posZBottom = enemy.GetSize().z * 0.5f;
            posZBottom += centerShiftEnemy + posZ;
            enemy.transform.SetLocalPosition(posXright, 0, posZBottom); 
            
            // The type number covers the whole footprint. The stored gridX and gridZ are the
            // values the death callback and GetRebootData use later.
            this.setGridState(gridIdxX, gridIdxZ, size, (int)enemy.enemyType);

            enemy.gridX = gridIdxX;
            enemy.gridZ = gridIdxZ;           
        }


        /// <summary>
        /// エネミーを配置できるマスの座標を取得する
        /// </summary>
        /// <param name="gridX">X座標</param>
        /// <param name="gridZ">Z座標</param>
        /// <param name="size">サイズ</param>
        /// <returns>取得の成否</returns>
        private bool getEntryGridIndex(out int gridX, out int gridZ, int size)
        {
            // getNum counts the candidates written into the shared static arrays. Only the first
            // getNum entries are valid for this call.
            int getNum = 0;
            gridX = -1;
            gridZ = -1;

            // Gives the last column where a block of this size still fits. With 6 columns and size
            // 2, x runs from 0 to 4.
            int xLimit = this.enemyGridState.GetLength(0) - (size - 1);

            // Only the staging rows just past EnemyEntryMaxZ are searched, EntryWaitTurn rows
            // deep. For example, EnemyEntryMaxZ 7 and EntryWaitTurn 3 scan rows 8, 9 and 10.
            int start = GameParam.Entity.EnemyEntryMaxZ + 1;
            int limit = start + GameParam.Entity.EntryWaitTurn;

            for (int z = start; z < limit; z++)
            {
                for (int x = 0; x < xLimit; x++)
                {
                    // Checks the anchor cell cheaply before testing the full square.
                    if (this.enemyGridState[x, z] != -1)
                    {
                        continue;
                    }

                    bool isEnable = true;
                    // Tests every cell of the square. The break leaves only the inner loop, but
                    // isEnable has already become false, so the outcome is the same.
                    for (int i = 0; i < size; i++)
                    {
                        for (int j = 0; j < size; j++)
                        {
                            if (this.enemyGridState[x + i, z + j] != -1)
                            {
                                isEnable = false;
                                break;
                            }
                        }
                    }

                    //入場可能？
                    if (isEnable == false)
                    {
                        continue;
                    }

                    // Capacity is stageWidth * EntryWaitTurn from Setup. That covers every anchor
                    // this scan can produce, since xLimit never exceeds the grid width.
                    entryEnableIdxX[getNum] = x;
                    entryEnableIdxZ[getNum] = z;
                    getNum++;
                }
            }

            // With no free block, gridX and gridZ stay -1 and every caller stops spawning for this
            // call.
            if (getNum == 0)
            {
                return false;
            }

            //入場可能位置からランダムで取得
            int getIdx = 0;
            // Random.Range with int bounds excludes the maximum, so any of the getNum candidates
            // can be picked. A single candidate skips the random call.
            if (1 < getNum)
            {
                getIdx = UnityEngine.Random.Range(0, getNum);
            }
            gridX = entryEnableIdxX[getIdx];
            gridZ = entryEnableIdxZ[getIdx];

            return true;
        }


        /// <summary>
        /// ボスエネミー出現
        /// </summary>
        /// <param name="period">エネミー用ピリオド</param>
        /// <param name="turn">エネミー用ターン</param>
        /// <returns>出現の成否</returns>
        private bool entryBossEnemy(int period, int turn)
        {
            // Proceeds on the fixed boss turn, or on any later call while a boss is reserved.
            if (this.IsBossEntryTurn(turn) == false)
            {
                return false;
            }

            int posX = 0;
            int posZ = 0;

            // Only one boss may be alive. If one is present, the entry is postponed through
            // bossReserve, so IsBossEntryTurn keeps returning true on later turns until a boss is
            // placed.
            foreach (EnemyBase e in this.enemyList)
            {
                if (e.enemyType != EnemyType.BossZombie)
                {
                    continue;
                }

                this.bossReserve = true;

                return false;
            }

            // A free 3x3 block is needed; without one the boss is postponed in the same way.
            if (!getEntryGridIndex(out posX, out posZ, ENEMY_SIZE_BOSS))
            {
                this.bossReserve = true;

                return false;
            }

            EnemyBase enemy = addEnemy(EnemyType.BossZombie, period);
            if (!enemy)
            {
                this.bossReserve = true;

                return false;
            }
            // The reservation is cleared only once the boss has actually been created.
            this.bossReserve = false;
            setEnemyGridIndex(enemy, posX, posZ);
            // StartEntryEvent begins the boss's entry. IsBossEntryCompleted waits until that boss
            // reports IsEntryCompleted.
            EnemyZombieBoss bossZombie = enemy as EnemyZombieBoss;
            bossZombie.StartEntryEvent();

            return true;
        }


        /// <summary>
        /// Spawns the one scheduled gold zombie once the absolute turn reaches goldZombieEntryTurn.
        /// On each later call it tries again while no free single cell exists.
        /// </summary>
        private bool entryGoldEnemy( int period, int turn )
        {
            // Builds the absolute turn across periods. Period 2, turn 4 with PeriodTurn 10 gives
            // 24, the same scale Setup uses for goldZombieEntryTurn.
            int checkTurn = period * GameParam.Entity.PeriodTurn + turn;
            if( this.goldZombieEntryTurn == EnemyManager.NO_GOLD_ENTRY ) {
                return false;
            }
            if( checkTurn < this.goldZombieEntryTurn ) {
                return false;
            }

            int posX = 0;
            int posZ = 0;

            if( this.getEntryGridIndex( out posX, out posZ, ENEMY_SIZE_NORMAL ) == false ) {
                return false;
            }

            // The rest position is drawn from EnemyEntryLineZ to EnemyEntryMaxZ inclusive; the + 1
            // offsets the exclusive int maximum.
            int activePosIndex = UnityEngine.Random.Range( GameParam.Entity.EnemyEntryLineZ, GameParam.Entity.EnemyEntryMaxZ + 1 );
            EnemyBase enemy = addEnemy( EnemyType.GoldZombie, period, activePosIndex );
            if( enemy == null ) {
                return false;
            }

            // Clearing the schedule makes this spawn happen once per Setup. Resetting the saved
            // GoldInterval restarts the value that Setup compares with GoldEntryInterval.
            this.goldZombieEntryTurn = EnemyManager.NO_GOLD_ENTRY;
            Singleton<SaveSystem>.Instance.GetData().GoldInterval = 0;

            setEnemyGridIndex( enemy, posX, posZ );
            return true;
        }


        /// <summary>
        /// 中エネミー出現
        /// </summary>
        /// <param name="period">エネミー用ピリオド</param>
        /// <param name="turn">エネミー用ターン</param>
        /// <returns>実際の出現数</returns>
        private int entryMiddleEnemy(int period, int turn)
        {
            // Turns beyond the end of the precomputed table spawn nothing.
            if (this.enemyEntryValueMiddle.Length <= turn)
            {
                return 0;
            }

            // GameParam converts this turn's table value into a whole count; zero ends the call
            // early.
            int entryCount = GameParam.CalcEntryEnemyCount(this.enemyEntryValueMiddle[turn]);
            if (entryCount == 0)
            {
                return 0;
            }

            int posX = 0;
            int posZ = 0;

            //静止位置初期値
            int activePosIndex = UnityEngine.Random.Range(GameParam.Entity.EnemyEntryLineZ, GameParam.Entity.EnemyEntryMaxZ + 1);

            // The first rest index was drawn in EnemyEntryLineZ..EnemyEntryMaxZ. Each spawned
            // enemy takes the next index, wrapping back to EnemyEntryLineZ.
            int realCount = 0;
            for (int i = 0; i < entryCount; i++)
            {
                // 自分のサイズ分だけ空いているかチェック
                if (this.getEntryGridIndex(out posX, out posZ, ENEMY_SIZE_MIDDLE) == false)
                {
                    // setEnemyGridIndex marks each new block before the next search, so later
                    // passes see it as taken. Once no block is left, the remaining count is
                    // dropped, not carried to the next turn.
                    break;
                }

                EnemyBase enemy = addEnemy(EnemyType.MiddleZombie, period, activePosIndex);
                if (!enemy)
                {
                    // A missing enemy advances neither the rest index nor realCount.
                    continue;
                }

                // Example: with EnemyEntryLineZ 3, EnemyEntryMaxZ 5 and a first index of 4, four
                // spawns rest at 4, 5, 3 and 4.
                activePosIndex++;
                if (GameParam.Entity.EnemyEntryMaxZ < activePosIndex) {
                    activePosIndex = GameParam.Entity.EnemyEntryLineZ;
                }

                setEnemyGridIndex(enemy, posX, posZ);

                realCount++;
            }

            return realCount;
        }


        /// <summary>
        /// 通常エネミー出現
        /// </summary>
        /// <param name="period">エネミー用ピリオド</param>
        /// <param name="turn">エネミー用ターン</param>
        /// <returns>実際の出現数</returns>
        private int entryNormalEnemy(int period, int turn)
        {
            if (this.enemyEntryValueNormal.Length <= turn)
            {
                // Works like entryMiddleEnemy, but uses 1x1 blocks and the table for normal
                // zombies.
                return 0;
            }

            int entryCount = GameParam.CalcEntryEnemyCount(this.enemyEntryValueNormal[turn]);
            if (entryCount == 0)
            {
                return 0;
            }

            int posX = 0;
            int posZ = 0;

            //静止位置初期値
            int activePosIndex = UnityEngine.Random.Range(GameParam.Entity.EnemyEntryLineZ, GameParam.Entity.EnemyEntryMaxZ + 1);
            
            int realCount = 0;
            for (int i = 0; i < entryCount; i++)
            {
                //戦闘位置に出せるかチェック
                if (this.getEntryGridIndex(out posX, out posZ, ENEMY_SIZE_NORMAL) == false)
                {
                    // No free single cell is left in the staging rows, so the rest of this turn's
                    // count is dropped.
                    break;
                }
                
                EnemyBase enemy = addEnemy(EnemyType.NormalZombie, period, activePosIndex);
                if (!enemy)
                {
                    continue;
                }

                // The rest index cycles through the entry rows exactly as for middle zombies.
                activePosIndex++;
                if (GameParam.Entity.EnemyEntryMaxZ < activePosIndex )
                {
                    activePosIndex = GameParam.Entity.EnemyEntryLineZ;
                }

                setEnemyGridIndex(enemy, posX, posZ);

                realCount++;
            }

            return realCount;
        }




        //----------------------------------
        // 親クラスからのオーバーライド
        //----------------------------------

        /// <summary>OnAwakeの代わりに呼ばれるAwake</summary>
        public override void OnAwake()
        {
            base.OnAwake();

            // HpGauge receives its canvas at Awake, before Setup or any spawn creates a gauge.
            HpGauge.SetCanvas(this.hpGaugeCanvas);
        }



        //----------------------------------
        // パブリックメソッド
        //----------------------------------

        /// <summary>
        /// セットアップ
        /// </summary>
        public void Setup()
        {
            // 配置されている場所の左端の位置（境界線+半径）
            float left
                = this.EntryBorderLeft.transform.localPosition.x
                + (this.EntryBorderLeft.GetComponent<BoxCollider>().size.x / 2)
                + this.EntryBorderLeft.GetComponent<BoxCollider>().center.x;

            // 配置されている場所の右端の位置（境界線-半径）
            float right
                = this.EntryBorderRight.transform.localPosition.x
                - (this.EntryBorderRight.GetComponent<BoxCollider>().size.x / 2)
                + this.EntryBorderRight.GetComponent<BoxCollider>().center.x;

            // 左右の壁の内側に入る横1列のマスの数
            int stageWidth
                = Mathf.FloorToInt( right )
                - Mathf.CeilToInt( left );

            // 縦方向のマスの数
            int enemyStateNum
                 = GameParam.Entity.MainStageLength
                 + GameParam.Entity.EntryWaitTurn  // 配置してから入場直前までに必要なマス
                 + GameParam.Entity.EnemyContinueBack
                 + 3;//終端位置などのオーバーラン対策

            // Columns are floor(right) - ceil(left); inner edges of -3.5 and 3.5 give 3 - (-3) =
            // 6. Rows cover the stage length, the staging rows, room for continue push-back and 3
            // spare rows.
            this.enemyGridState     = new int[stageWidth, enemyStateNum];
            this.enemyGridStateTemp = new int[stageWidth, enemyStateNum];
            // Every cell starts at -1, the empty marker. The temp grid is filled too, though
            // moveGridState overwrites it before reading.
            for (int z = 0; z < this.enemyGridState.GetLength(1); z++)
            {
                for (int x = 0; x < this.enemyGridState.GetLength(0); x++)
                {
                    this.enemyGridState[x, z] = -1;
                    this.enemyGridStateTemp[x, z] = -1;
                }
            }

            // Sized to the staging area that getEntryGridIndex scans. Because the static arrays
            // are created only while null, a later Setup keeps the first size.
            int candidateMax = stageWidth * GameParam.Entity.EntryWaitTurn;
            if (entryEnableIdxX == null)
            {
                entryEnableIdxX = new int[candidateMax];
            }
            if (entryEnableIdxZ == null)
            {
                entryEnableIdxZ = new int[candidateMax];
            }

            // Per-turn spawn amounts, indexed by the turn that Entry passes in.
            this.enemyEntryValueNormal = GameParam.CalcNormalEnemyEntryValue();
            this.enemyEntryValueMiddle = GameParam.CalcMiddleEnemyEntryValue();

            // No gold zombie is scheduled unless the saved GoldInterval has reached
            // GoldEntryInterval.
            this.goldZombieEntryTurn = EnemyManager.NO_GOLD_ENTRY;
            if( GameParam.Entity.GoldEntryInterval <= Singleton<SaveSystem>.Instance.GetData().GoldInterval ) {
                // The period is picked in GoldEntryFastPeriod..GoldEntryLatePeriod inclusive;
                // Random is skipped when both bounds match.
                int entryPeriod = GameParam.Entity.GoldEntryFastPeriod;
                if( entryPeriod != GameParam.Entity.GoldEntryLatePeriod ) {
                    entryPeriod = UnityEngine.Random.Range( GameParam.Entity.GoldEntryFastPeriod, GameParam.Entity.GoldEntryLatePeriod + 1 );
                }
                // The period becomes zero-based before the absolute turn is built.
                entryPeriod -= 1;

                int entryTurn = GameParam.Entity.GoldEntryFastTurn;
                if( entryTurn != GameParam.Entity.GoldEntryLateTurn ) {
                    entryTurn = UnityEngine.Random.Range( GameParam.Entity.GoldEntryFastTurn, GameParam.Entity.GoldEntryLateTurn + 1 );
                }
                
                // Example: a picked period of 3 becomes 2; with PeriodTurn 10 and turn 4 the
                // target is 24, which entryGoldEnemy matches at period 2, turn 4.
                this.goldZombieEntryTurn = entryPeriod * GameParam.Entity.PeriodTurn + entryTurn;
            }
        }


        /// <summary>
        /// ボス登場タイミングかどうか
        /// </summary>
        /// <param name="turn">ターン</param>
        /// <returns>ボス登場タイミングかどうか</returns>
        public bool IsBossEntryTurn(int turn)
        {
			// A postponed boss makes every later turn a boss turn until entryBossEnemy succeeds.
			if (this.bossReserve) {
				return true;
			}

            // The turn is compared with BossEntryTurn - 1; for example, BossEntryTurn 5 matches
            // turn 4.
            return turn == (GameParam.Entity.BossEntryTurn - 1);
        }


        /// <summary>
        /// ボス登場
        /// </summary>
        /// <param name="period">エネミー用ピリオド</param>
        /// <param name="turn">エネミー用ターン</param>
        /// <returns>ボスを登場済みかどうか</returns>
        public bool EntryBoss(int period, int turn)
        {
            // Returns false both when it is not a boss turn and when the boss is postponed.
            return this.entryBossEnemy(period, turn);
        }


        /// <summary>
        /// ボスが全て登場完了したかチェック
        /// </summary>
        /// <returns>ボス登場完了したか</returns>
        public bool IsBossEntryCompleted()
        {
            // True when no boss in enemyList is still entering, including when there is no boss at
            // all.
            return 0 == (this.enemyList
                .Where(e => EnemyType.BossZombie == e.enemyType)
                .Where(e => !e.IsEntryCompleted())
                .Count());
        }


        /// <summary>
        /// 入場
        /// </summary>
        public void Entry( int period, int turn )
        {
            // 黄金ゾンビ
            this.entryGoldEnemy( period, turn );

            // 継続中は視認性を落とすため、通常ゾンビだけしか登場させない
            if (this.continueTurn == 0)
            {
                // Middle zombies spawn first, so their 2x2 blocks are claimed before single cells
                // fill the staging rows.
                this.entryMiddleEnemy(period, turn);
                this.entryNormalEnemy(period, turn);
            }
            // While continueTurn is above zero, only the gold spawn runs. Example: after
            // StartContinue with EnemyContinueBack 3, three calls skip middle and normal zombies
            // (3 to 2, 2 to 1, 1 to 0), and the fourth spawns them.
            if( 0 < this.continueTurn ){
                this.continueTurn--;
            }
        }


        /// <summary>
        /// 1ターン目のみの入場
        /// </summary>
        public void FirstEntry()
        {
            // The opening wave goes straight onto playfield rows, not the staging rows, and skips
            // getEntryGridIndex.
            int stageWidth = this.enemyGridState.GetLength(0);
            // Uses rows StartEntryLimitZ up to MainStageLength - 2.
            int posZCount = (GameParam.Entity.MainStageLength - GameParam.Entity.StartEntryLimitZ - 1);
            int entryAreaNum = stageWidth * posZCount;

            // とりあえず可能配置の位置を計算
            EnemyManager.StartPosData[] posAll = new StartPosData[entryAreaNum];
            List<StartPosData> cellList = new List<StartPosData>(entryAreaNum);
            // A random parity decides whether the first cell is used.
            bool enableRight = (UnityEngine.Random.value < 0.5f);
            int posZBack = GameParam.Entity.StartEntryLimitZ;
            bool isEven = ( ( stageWidth % 2 ) == 0 );
            for (int i = 0; i < entryAreaNum; i++ )
            {
                // 横のマス数が偶数の場合は行が変わるたびに配置を反転して互い違いにする
                int posZ = ( i / stageWidth ) + GameParam.Entity.StartEntryLimitZ;
                // Builds a checkerboard: enableRight flips after every cell, and with an even
                // width it flips again at each new row to offset the rows. Example: width 4,
                // starting true, gives x 0 and 2 in the first row and x 1 and 3 in the second.
                // With an odd width, the per-cell flip alone shifts each row.
                if( isEven && ( posZBack != posZ ) ) {
                    enableRight = !enableRight;
                }
                posZBack = posZ;
                if( enableRight ) {
                    posAll[i].x = ( i % stageWidth );
                    posAll[i].z = posZ;
                    // StartPosData is a struct, so the list stores a copy of the cell.
                    cellList.Add( posAll[i] );
                }
                
                // 2マス毎に1マス配置する
                enableRight = !enableRight;
            }

            // ランダムで入場
            cellList = Util.ShuffleArray( cellList );
            // Places at most StartEntryCount enemies, and fewer if the checkerboard has fewer
            // cells.
            for (int i = 0; i < GameParam.Entity.StartEntryCount; i++ )
            {
                // 置けなかったので抜ける
                if (cellList.Count <= i)
                {
                    break;
                }

                // Opening enemies use period 0 and rest index 0, and their gauges are shown at
                // once.
                EnemyBase enemy = addEnemy(EnemyType.NormalZombie, 0);
                if (!enemy)
                {
                    continue;
                }
                enemy.Gauge.SetVisible(true);
                setEnemyGridIndex(enemy, cellList[i].x, cellList[i].z );
            }
        }


        /// <summary>
        /// クイックでの入場
        /// </summary>
        /// <param name="entryCount">出現させる数</param>
        /// <returns>実際の出現数</returns>
        public int QuickEntry(int period, int entryCount)
        {
            int posX = 0;
            int posZ = 0;

            int realCount = 0;
            for ( int i = 0; i < entryCount; i ++ )
            {
                // Uses the same staging search; the rest index passed is the staging row posZ
                // itself.
                if (this.getEntryGridIndex(out posX, out posZ, ENEMY_SIZE_NORMAL) == false)
                {
                    break;
                }

                EnemyBase enemy = addEnemy(EnemyType.NormalZombie, period, posZ);
                if (!enemy)
                {
                    continue;
                }

                this.setEnemyGridIndex(enemy, posX, posZ);
                // StartQuickEntry runs after placement, so the enemy already has its position and
                // grid cells.
                enemy.StartQuickEntry();

                realCount++;
            }

            return realCount;
        }


        /// <summary>
        /// GameStart演出開始
        /// </summary>
        public void GameStart()
        {
            foreach (EnemyBase enemy in this.enemyList)
            {
                enemy.GameStart();
            }
        }


        /// <summary>
        /// エネミーターン開始
        /// </summary>
        /// <returns>一体でも動く可能性があるか</returns>
        public bool StartEnemyTurn()
        {
            bool ret = false;

            // Every enemy's StartEnemyTurn is called even after one returns true, because the
            // result is folded into ret instead of returned early.
            foreach (EnemyBase enemy in this.enemyList)
            {
                if (enemy.StartEnemyTurn())
                {
                    ret = true;
                }
            }

            return ret;
        }


        public void CallEntryBefore()
        {
            // Shifts every row one step toward z 0 (see moveGridState).
            this.moveGridState(1);
        }


        /// <summary>
        /// エネミーターン終了チェック
        /// </summary>
        /// <returns>終了したかどうか</returns>
        public bool IsEndEnemyTurn()
        {
            // True only when every enemy reports IsTurnEnd; an empty list counts as ended.
            return !this.enemyList.Any(enemy => !enemy.IsTurnEnd());
        }


        /// <summary>
        /// GameOver演出開始
        /// </summary>
        public void StartGameOver()
        {
            foreach (EnemyBase enemy in this.enemyList)
            {
                enemy.StartGameOver();
            }
        }


        /// <summary>
        /// 戦闘Continue演出開始
        /// </summary>
        public void StartContinue()
        {
            foreach (EnemyBase enemy in this.enemyList)
            {
                enemy.StartContinue();
            }

            // The countdown pauses middle and normal spawns in Entry. The grid shifts
            // EnemyContinueBack rows toward higher z, which leaves the lowest rows empty.
            this.continueTurn = GameParam.Entity.EnemyContinueBack;
            this.moveGridState(-GameParam.Entity.EnemyContinueBack);
        }


        /// <summary>
        /// コンティニュー終了チェック
        /// </summary>
        /// <returns>終了したどうか</returns>
        public bool IsEndContinue()
        {
            // True only when every enemy reports IsContinueEnd; an empty list counts as ended.
            return !enemyList.Any(enemy => !enemy.IsContinueEnd());
        }


        /// <summary>
        /// ピンチ状態（HP１へのコスト増加）があるかどうか
        /// </summary>
        /// <returns></returns>
        public bool IsPinch()
        {
            // True if any single enemy reports a pinch.
            return enemyList.Any(enemy => enemy.IsPinch());
        }


        /// <summary>
        /// ゲームオーバーになってるかどうか
        /// </summary>
        /// <returns>ゲームオーバー状態かどうか</returns>
        public bool IsGameOver()
        {
            return this.enemyList.Any(enemy => enemy.IsGameOver());
        }


        /// <summary>
        /// ステージ内にいるエネミーの数を取得
        /// </summary>
        /// <returns>エネミーの数</returns>
        public int GetEnemyCount()
        {
            // Dying enemies sit in deadList and are not counted. Only enemies with ActivePos 0 or
            // less whose gridZ is at most MainStageLength count.
            return this.enemyList.Count(enemy => enemy.ActivePos <= 0 && enemy.gridZ <= GameParam.Entity.MainStageLength );
        }


        /// <summary>
        /// レベル切替時、未使用のEnemyMaterialを破棄する
        /// </summary>
        /// <param name="period">レベルの期間</param>
        public void RemoveUnusedMaterial(int period)
        {
            // Keys are compared with enemy periods, so each key stands for the period its
            // materials belong to.
            int keyCount = SingletonBaseBehaviour<EnemyMaterials>.Instance.GetKeyCount();
            int[] keys = SingletonBaseBehaviour<EnemyMaterials>.Instance.GetKeys();
            // Keys of older periods that a living normal zombie still uses are set to -1 in the
            // keys array, so they survive the removal pass.
            for ( int i = 0; i < this.enemyList.Count; i++ ) {
                EnemyBase enemy = this.enemyList[ i ];
                if( period <= enemy.period ) {
                    continue;
                }
                if( enemy.enemyType != EnemyType.NormalZombie ) {
                    continue;
                }
                for( int j = 0; j < keyCount; j++ ) {
                    if( keys[ j ] == enemy.period ) {
                        keys[ j ] = -1;
                    }
                }
            }
            // Dying normal zombies protect their period's materials in the same way.
            for( int i = 0; i < this.deadList.Count; i++ )
            {
                EnemyBase enemy = this.deadList[i];
                if( period <= enemy.period )
                {
                    continue;
                }
                if( enemy.enemyType != EnemyType.NormalZombie )
                {
                    continue;
                }
                for( int j = 0; j < keyCount; j++ )
                {
                    if( keys[ j ] == enemy.period )
                    {
                        keys[ j ] = -1;
                    }
                }
            }

            // Only keys below period that were not marked -1 are removed. Example: period 3, keys
            // 1, 2 and 3, and a living normal zombie of period 1; the keys become -1, 2 and 3, so
            // only key 2's materials are destroyed.
            for ( int i = 0; i < keyCount; i ++ ) {
                if( period <= keys[ i ] ) {
                    continue;
                }
                if( keys[ i ] < 0 ) {
                    continue;
                }
                Material[] mat = SingletonBaseBehaviour<EnemyMaterials>.Instance.GetMaterial(keys[i]);
                if (mat != null)
                {
                    // The key is removed from the store, then each of its materials is destroyed
                    // immediately.
                    SingletonBaseBehaviour<EnemyMaterials>.Instance.Remove(keys[i]);
                    for ( int j = 0; j < mat.Length; j ++ ) {
                        UnityEngine.Object.DestroyImmediate(mat[j]);
                    }
                }
            }
        }


        //----------------------------------
        // Getter
        //----------------------------------

        public RebootSaveData.EnemyData[] GetRebootData()
        {
            if (this.enemyList.Count == 0)
            {
                // An empty list yields null, not an empty array.
                return null;
            }

            // Only enemies in enemyList are saved; dying enemies in deadList are left out.
            RebootSaveData.EnemyData[] ret = new RebootSaveData.EnemyData[this.enemyList.Count];

            for (int i = 0; i < this.enemyList.Count; i++)
            {
                ret[i].Type   = (int)this.enemyList[i].enemyType;
                ret[i].Period = this.enemyList[i].period;
                ret[i].Hp     = this.enemyList[i].HP;
                ret[i].MaxHp  = this.enemyList[i].MaxHP;
                ret[i].PosX = this.enemyList[i].gridX;
                ret[i].PosZ = this.enemyList[i].gridZ;
                ret[i].ActivePos = this.enemyList[i].ActivePos;
            }

            return ret;
        }

        /// <summary>
        /// This value, together with GetBossReserve and GetGoldZombieEntryTurn, is what Reboot
        /// reads back from RebootSaveData.
        /// </summary>
        public int GetContinueTurn() {
            return this.continueTurn;
        }

        public bool GetBossReserve() {
            return this.bossReserve;
        }

        public int GetGoldZombieEntryTurn() {
            return this.goldZombieEntryTurn;
        }


        //----------------------------------
        // 再起動用
        //----------------------------------

        /// <summary>
        /// リブート用
        /// </summary>
        /// <param name="data">リブート用データ</param>
        public bool Reboot(RebootSaveData data)
        {
            // The counters are restored even when there are no enemies to place.
            this.rebootWait    = false;
            this.continueTurn  = data.ContinueTurn;
            this.bossReserve   = data.BossReserve;
            this.goldZombieEntryTurn = data.GoldZombieTurn;

            //配置するゾンビがいなかったら抜ける
            if (data.EnemyCount == 0)
            {
                return true;
            }

            //想定数と異なるので処理中断
            if (data.EnemyCount != data.EnemyDataList.Length)
            {
                // On a count mismatch, false is returned before any enemy is created, and
                // rebootWait stays false.
                return false;
            }
            // The flag is set before the coroutine starts, so IsRebootWait is true from this frame
            // on.
            this.rebootWait = true;

            base.StartCoroutine(this.rebootAsync(data));

            return true;
        }

        /// <summary>
        /// Recreates saved enemies, REBOOT_1FRAME_ENTRY of them per frame.
        /// </summary>
        private IEnumerator rebootAsync(RebootSaveData data)
        {
            int entryCount = 0;

            for (int i = 0; i < data.EnemyDataList.Length; i++)
            {
                RebootSaveData.EnemyData enemyData = data.EnemyDataList[i];

                // 配置する
                EnemyBase enemy = this.addEnemy((EnemyType)enemyData.Type, enemyData.Period, enemyData.ActivePos);
                // Cells come from the save, not from getEntryGridIndex. enemy.Reboot then restores
                // period, HP, maximum HP and rest position over what Setup set.
                this.setEnemyGridIndex(enemy, enemyData.PosX, enemyData.PosZ);
                enemy.Reboot(enemyData.Period, enemyData.Hp, enemyData.MaxHp, enemyData.ActivePos);

                entryCount++;
                // Example: 10 enemies yield after the 4th and 8th, so they appear over three
                // frames and rebootWait clears in the frame of the last two.
                if (REBOOT_1FRAME_ENTRY <= entryCount)
                {
                    entryCount = 0;
                    yield return null;
                }
            }

            this.rebootWait = false;
        }

        public bool IsRebootWait()
        {
            // True from a successful Reboot that has enemies until the coroutine has created all
            // of them.
            return this.rebootWait;
        }

        public int[,] GetGridStateList() {
            // Returns the live grid array rather than a copy, so writes made through it change
            // what later spawns see.
            return this.enemyGridState;
        }


        /// <summary>
        /// 黄金出現デバッグ用
        /// </summary>
        [Conditional( "DEBUG_MODE" )]
        public void dbgGoldEntry(int period) {
            // Because of the Conditional attribute, calls are dropped unless DEBUG_MODE is defined
            // where they are made. This spawns a gold zombie at once with quick entry, without
            // touching goldZombieEntryTurn or the saved GoldInterval.
            int posX = 0;
            int posZ = 0;

            if( this.getEntryGridIndex( out posX, out posZ, ENEMY_SIZE_NORMAL ) == false ) {
                return;
            }

            // The staging row posZ doubles as the rest index, as in QuickEntry.
            EnemyBase enemy = addEnemy( EnemyType.GoldZombie, period, posZ );
            if( enemy == null ) {
                return;
            }

            setEnemyGridIndex( enemy, posX, posZ );
            enemy.StartQuickEntry();
        }



        //----------------------------------
        // 内部データ
        //----------------------------------

        /// <summary>自動出現位置作成用Data</summary>
        private struct StartPosData  {

            /// <summary>座標X</summary>
            public int x;

            /// <summary>座標Z</summary>
            public int z;
        }

    }


}
