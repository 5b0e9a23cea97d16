using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// A serializable float range. Nothing stops min from being greater than max.
/// </summary>
[System.Serializable]
public struct MinMax
{
    public float min;
    public float max;
    public MinMax(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
    /// <summary>
    /// A new random float between min and max on each read, from Unity's Random.
    /// </summary>
    public float randomValue
    {
        get
        {
            return Random.Range(min, max);
        }
    }
    /// <summary>
    /// Limits value to the range. For example, a range of 1 to 3 turns 5 into 3.
    /// </summary>
    public float Clamp(float value)
    {
        return Mathf.Clamp(value, min, max);
    }
}//MinMax
//****************************************
// ミンマックスの範囲指定
//****************************************
public class MinMaxRangeAttribute : PropertyAttribute
{
    /// <summary>
    /// Inspector limits meant for a MinMax field marked with this attribute.
    /// </summary>
    public float minLimit;
    public float maxLimit;

    public MinMaxRangeAttribute(float minLimit, float maxLimit)
    {
        this.minLimit = minLimit;
        this.maxLimit = maxLimit;
    }
}//MinMaxRangeAttribute


namespace QuavoNor
{
    [CreateAssetMenu(menuName = "ScriptableObject/GameParam")]
    public class GameParam : BaseScriptableObject<GameParam>
    {
        /************************************************************/
        /*  Variable                                                */
        /************************************************************/
        /// <summary>
        /// インタースティシャル間隔
        /// </summary>
        public int InterstitialInterval;
		/// <summary>
		/// レビューポップアップの最大回数
		/// </summary>
		public int ReviewCountMax;
        /// <summary>
        /// レビューポップアップを再度出し直すゲームプレイ回数
        /// </summary>
        public int ReviewGameCount;
        /// <summary>
        /// レビューポップアップを出現させるハイスコア
        /// </summary>
        public int ReviewMinScore;
        /// <summary>
        /// レビューポップアップ出現させるハイスコアマージン
        /// </summary>
        public int ReviewScoreMargin;

        /// <summary>
        /// マックスのコインの枚数
        /// </summary>
        public int MaxCoin;
        /// <summary>
        /// 初期コインの枚数
        /// </summary>
        public int InitCoin;
        /// <summary>
        /// ログインボーナス
        /// </summary>
        public int LoginCoin;
        /// <summary>
        /// ムービー報酬の枚数
        /// </summary>
        public int MovieCoin;
        /// <summary>
        /// 広告主購入時の枚数
        /// </summary>
        public int NoAdCoin;
        /// <summary>
        /// ショップに並ぶアイテムの種類と価格
        /// </summary>
        public ShopItem[] ShopItems = new ShopItem[4];

        /* ボール */
        /// <summary>
        /// ボール最大数
        /// </summary>
        public int BallCountMax;
        /// <summary>
        /// ボールの初期半径 半径は移動スピードの基準になる
        /// </summary>
        public float BallSize;
        /// <summary>
        /// ボールの初期半径:レーザー状態
        /// </summary>
        public float BallSizeLaser;
        /// <summary>
        /// ボールの初期移動スピード
        /// </summary>
        public float BallSpeed;
        /// <summary>
        /// ボール再度出すまでの時間
        /// </summary>
        public float BallShotWait;
        /// <summary>
        /// ボール攻撃力
        /// </summary>
        public float BallAttack;
        /// <summary>
        /// 射出制限角度
        /// </summary>
        public float BallShotLimitDegree;
        //各移動量は、ボールサイズ(半径メートル) = BallSize
        /// <summary>
        /// ランダムが起動する時間Min
        /// </summary>
        public float BallRefTimeMin;
        /// <summary>
        /// ランダムが起動する時間Max
        /// </summary>
        public float BallRefTimeMax;
        /// <summary>
        /// ボールの壁衝突時の、横方向への移動Min
        /// </summary>
        public float BallRefAngleMin;
        /// <summary>
        /// ボールの壁衝突時の、横方向への移動Max
        /// </summary>
        public float BallRefAngleMax;
        /// <summary>
        /// ランダム移動が起動する間隔:秒
        /// </summary>
        public float BallRandAngleTime;
        /// <summary>
        /// ランダム角度Min
        /// </summary>
        public float BallRandAngleMin;
        /// <summary>
        /// ランダム角度Max
        /// </summary>
        public float BallRandAngleMax;
        /// <summary>
        /// パワーアップ時間
        /// </summary>
        public int BallPowerUpTime;
        /// <summary>
        /// パワーアップ時の成長スピード
        /// </summary>
        public float BallPowerUpParam;
        /// <summary>
        /// パワーアップ時のレベルの最大
        /// </summary>
        public float BallPowerMax;

        /* ゲーム全般 */
        /// <summary>
        /// コンテニュー回数
        /// </summary>
        public int ContinueMax;
        /// <summary>
        /// 時間切れまでの猶予時間
        /// </summary>
        public int ContinueTimeLimit;
        /// <summary>
        /// 1周期 ゾンビが戻ってくるまでのターン
        /// </summary>
        public int PeriodTurn;
        /// <summary>
        /// ゾンビの１周期に含まれる出現ウェイト回数
        /// </summary>
        public int EntryWaitTurn;
        /// <summary>
        /// ボスが登場するまでのターン
        /// 回を重ねれば重ねるほど、沸く数が減り、HPが増えるので注意する
        /// </summary>
        public int BossEntryTurn;

        //* 敵が出現直後のバラけ */
        /// <summary>
        /// Start出現体数
        /// </summary>
        public int StartEntryCount;
        /// <summary>
        /// Start出現体最大Z
        /// </summary>
        public int StartEntryLimitZ;

        /// <summary>
        /// 敵が発生するライン
        /// </summary>
        public int EnemyEntryLineZ;
        /// <summary>
        /// 敵が発生できる最大出目
        /// </summary>
        public int EnemyEntryMaxZ;
        /// <summary>
        /// Curveによるエントリーカーブ。
        /// かなりの確度で敵が登場するタイミングを制御できる。
        /// このアニメーションカーブのピックアップは８８種類
        /// </summary>
        public AnimationCurve EntryCurveNormal;
        /// <summary>
        /// ミドル用のエントリー制御
        /// </summary>
        public AnimationCurve EntryCurveMiddle;

        /// <summary>
        /// 敵の増幅制御カーブを指定
        /// </summary>
        public AnimationCurve EnemyUpHpCurve;
        /// <summary>
        /// ボス特化
        /// </summary>
        public AnimationCurve EnemyUpHpCurveBoss;
        /// <summary>
        /// ゾンビが前進していく量
        /// </summary>
        public int EnemyMoveLength;
        /// <summary>
        /// 前進弁保移動に必要な時間
        /// </summary>
        public float EnemyMoveTime;
        /// <summary>
        /// ゾンビが登場限界まで行ったら、どの程度にバックするのか
        /// </summary>
        public int EnemyContinueBack;
        /// <summary>
        /// Continue後の後退スピード
        /// </summary>
        public float EnemyContinueBackTime;
        /// <summary>
        /// ０体が登場する場合の、登場数の最低値
        /// </summary>
        public int EnemyZeroEntryMin;
        /// <summary>
        /// ０体が登場する場合の、登場数の最大値
        /// </summary>
        public int EnemyZeroEntryMax;

        /// <summary>
        /// ゴールドゾンビを登場しようとしだすターン数
        /// </summary>
        public int GoldEntryInterval;
        // 20.5の表現の仕方
        /// <summary>
        /// どの時点の一定周期(小数部)でゴールドが出現するか。20.5は20周期の
        /// ５０Pのところで出現する
        /// </summary>
        public int GoldEntryFastPeriod;
        /// <summary>
        /// 最終確率の範囲
        /// これを切り上げで、周期を数で取得
        /// </summary>
        public int GoldEntryLatePeriod;
        /// <summary>
        /// 最初のゴールドターンがくるところ
        /// </summary>
        public int GoldEntryFastTurn;
        /// <summary>
        /// スタートから   この数×この数  で抽選し、その値になったらゴールドターンに加算。
        /// </summary>
        public int GoldEntryLateTurn;


        /* ゲーム固有 */
        /// <summary>
        /// メインクエストのステージ長
        /// 最終ステージの位置を最後に指定
        /// </summary>
        public int MainStageLength = 19;
        /// <summary>
        /// NormalZombiのパラメータ
        /// </summary>
        public EnemyParam NormalZombie;
        /// <summary>
        /// MiddleZombieのパラメータ
        /// </summary>
        public EnemyParam MiddleZombie;
        /// <summary>
        /// ボスのパラメータ
        /// </summary>
        public EnemyParam BossZombie;
        /// <summary>
        /// ゴールドZombieのパラメータ
        /// </summary>
        public EnemyParam GoldZombie;

        /// <summary>
        /// ギミックが発生するライン
        /// </summary>
        public int GmkEntyrLineZ;
        /// <summary>
        /// 出目
        /// </summary>
        public int GmkEntyrLengthZ;
        /// <summary>
        /// 爆弾パラメータ
        /// </summary>
        public GmkBombParam GmkBomb;
        /// <summary>
        /// ボール発射パラメータ
        /// </summary>
        public GmkBallParam GmkBall;
        /// <summary>
        /// レーザーパラメータ
        /// </summary>
        public GmkLaserParam GmkLaser;

        // =============== 計算用の変数は下に記述 =============== 

        //****************************************
        // 通常ゾンビの出現カーブより、値を取る
        //****************************************
        private static float[] calcEnemyEntryValue(GameParam gp, AnimationCurve param)
        {
            // Builds one value per turn of a period: a sample from the curve, then EntryWaitTurn
            // zeros, repeated, and cut off at PeriodTurn values. For example, with PeriodTurn 10
            // and EntryWaitTurn 2, loopCount is 5 and the step is 0.2, giving
            // c(0.2),0,0,c(0.4),0,0,c(0.6),0,0,c(0.8).
            List<float> ret = new List<float>(gp.PeriodTurn);
            // Float division, so a PeriodTurn that is not a multiple still gives a partial last
            // cycle, and the loop bound rounds up. For example, 10/3 gives 3.33 and runs four
            // times.
            float loopCount = (float)gp.PeriodTurn / gp.EntryWaitTurn;
            float curveStep = 1.0f / loopCount;

            for (int i = 0; i < loopCount; i++)
            {
                // Curve time runs through (0,1] in steps of 1/loopCount. Time 0 is never sampled,
                // and 1.0 is reached only when the array has room for it.
                float dat = param.Evaluate(curveStep * (i + 1));
                ret.Add(dat);
                // The length cap is checked after every add, so the result never has more than
                // PeriodTurn values.
                if (gp.PeriodTurn <= ret.Count)
                {
                    break;
                }
                for (int j = 0; j < gp.EntryWaitTurn; j++)
                {
                    ret.Add(0);
                    if (gp.PeriodTurn <= ret.Count)
                    {
                        break;
                    }
                }
            }
            return ret.ToArray();


        }//calcEnemyEntryValue
        /// <summary>
        /// 通常ゾンビの出現カーブより、値を取る
        /// </summary>
        public static float[] CalcNormalEnemyEntryValue()
        {
            return calcEnemyEntryValue(GameParam.Entity, GameParam.Entity.EntryCurveNormal);
        }//CalcNormalEnemyEntryValue
        /// <summary>
        /// ミドルゾンビの出現カーブより、値を取る
        /// </summary>
        public static float[] CalcMiddleEnemyEntryValue()
        {
            return calcEnemyEntryValue(GameParam.Entity, GameParam.Entity.EntryCurveMiddle);
        }//CalcMiddleEnemyEntryValue

        /// <summary>
        /// Turns a fractional expected count into an integer, with the fraction as the chance of
        /// one extra enemy. For example, 2.3 gives 3 with 30% chance and 2 otherwise.
        /// </summary>
        public static int CalcEntryEnemyCount(float value)
        {
            // Exactly zero returns 0 without drawing a random number.
            if (value == 0)
            {
                return 0;
            }
            var baseValue = Mathf.FloorToInt(value);
            var extra = 0;
            if (Random.value < (value - baseValue))
            {
                extra = 1;
            }
            return (baseValue + extra);
        }//CalcEntryEnemyCount

        /// <summary>
        /// Returns null for any enemy type other than the four listed. Callers must handle that.
        /// </summary>
        public static EnemyParam GetEnemyParam(EnemyType enemyType)
        {
            switch (enemyType)
            {
                case EnemyType.NormalZombie:
                    return GameParam.Entity.NormalZombie;
                case EnemyType.MiddleZombie:
                    return GameParam.Entity.MiddleZombie;
                case EnemyType.BossZombie:
                    return GameParam.Entity.BossZombie;
                case EnemyType.GoldZombie:
                    return GameParam.Entity.GoldZombie;
            }
            return null;
        }//GetEnemyParam

        /// <summary>
        /// レーザー状態を指定して、アクセサが返す
        /// </summary>
        public static float GetBallSize(bool laser)
        {
            // The laser state uses its own base radius, and the normal radius is the base for
            // movement speed.
            return laser ? GameParam.Entity.BallSizeLaser : GameParam.Entity.BallSize;
        }//GetBallSize


        /// <summary>
        /// ショップのアイテム
        /// </summary>
        [System.Serializable]
        public class ShopItem
        {
            /// <summary>
            /// An entry in ShopItems: an item kind, how many are given, and its coin price.
            /// </summary>
            public ShopItemType ItemType;
            public int Count;
            public int Price;
        }
        /// <summary>
        /// 敵のパラメータ
        /// ゾンビと明記せずEnemyとすることで、Mgkが利用しやすいように
        /// </summary>
        [System.Serializable]
        public class EnemyParam
        {
            /// <summary>
            /// その敵の最大HP
            /// </summary>
            public float HP;
            /// <summary>
            /// ボムをうけたときのダメージ
            /// </summary>
            public float BombDamage;
            /// <summary>
            /// 敵を倒したときに得られるコイン
            /// </summary>
            public int Coin;
            /// <summary>
            /// ゾンビを倒したときにドロップ小判を沸かす確率
            /// </summary>
            public float CoinDropRate;

        }//EnemyParam

        /// <summary>
        /// Gimmickの登場規則
        /// </summary>
		[System.Serializable]
        public class GmkBase
        {
            /// <summary>
            /// ... 周期を何回でてくるのか
            /// </summary>
            public int PeriodEntryCount;
            /// <summary>
            /// 最初のターンの登場規則をどこに設定するか
            /// </summary>
            public int FastEntryTurn;
            /// <summary>
            /// 最初のターンが発生後、どの周期の周期から出現を開始させるのか
            /// </summary>
            public int FastEntryPeriod;

        }//GmkBase
        /// <summary>
        /// Bomb gimmick, with separate explosion and hit sizes on top of the shared entry rules.
        /// </summary>
        [System.Serializable]
        public class GmkBombParam : GmkBase
        {
            /// <summary>
            /// 爆弾の爆発サイズ
            /// </summary>
            public float ExpSize;
            /// <summary>
            /// 爆弾の当たり判定
            /// </summary>
            public float HitSize;
        }
        /// <summary>
        /// Ball-shot gimmick. ShotDegree is the sideways bend of each shot.
        /// </summary>
        [System.Serializable]
        public class GmkBallParam : GmkBase
        {
            /// <summary>
            /// ボール射出攻撃をしたときに、左右に何度曲がるか
            /// </summary>
            public float ShotDegree;
        }
        /// <summary>
        /// Laser gimmick, with its own attack power.
        /// </summary>
        [System.Serializable]
        public class GmkLaserParam : GmkBase
        {
            /// <summary>
            /// レーザーの攻撃力
            /// </summary>
            public float AttackPower;
        }

    }//GameParam
}//QuavoNor
