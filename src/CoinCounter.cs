/*
 * Holds the scene's coin count display as a lazily found single instance and keeps every coin
 * total it sets within GameParam's MaxCoin. Setup and the non-animated SetCoin write Count and
 * endCount together, while AddCoin and the animated SetCoin pass the change to the base counter's
 * Add and Set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
    /// <summary>
    /// コインカウンター
    /// </summary>
    public class CoinCounter : CounterBase
    {
        private static CoinCounter mInstance;
        public static CoinCounter Instance
        {
            get
            {
                // The scene is searched only while nothing is cached; if no CoinCounter exists a
                // warning is logged and null is returned, so callers must handle null.
                if (mInstance == null)
                {
                    mInstance = (CoinCounter)FindObjectOfType(typeof(CoinCounter));
                    if (mInstance == null)
                    {
                        Debug.LogWarning(typeof(CoinCounter) + " is nothing");
                    }
                }
                return mInstance;
            }
        }

        /// <summary>
        /// 破棄時の処理
        /// </summary>
        public override void OnDestroy()
        {
            // Clearing the cache makes the next Instance access search the scene again instead of
            // returning a destroyed object.
            mInstance = null;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="coin"></param>
        public void Setup(int coin)
        {
            this.Count = coin;
            this.endCount = coin;
        }

        public void AddCoin(int addCoin)
        {
            int addValue = addCoin;
            // The cap is measured from endCount. Example: MaxCoin 999, endCount 990, addCoin 20
            // gives 1010, which reaches the cap, so only 9 is added.
            if (BaseScriptableObject<GameParam>.Entity.MaxCoin <= this.endCount + addCoin)
            {
                addValue = BaseScriptableObject<GameParam>.Entity.MaxCoin - this.endCount;
            }

            this.Add(addValue, 0.5f);
        }

        /// <summary>
        /// コインを設定する
        /// </summary>
        /// <param name="coin">設定するコイン枚数</param>
        /// <param name="anim">カウントアップアニメをするならtrue</param>
        /// <param name="time">アニメ時間</param>
        public void SetCoin(int coin, bool anim = false, float time = 0.2f)
        {
            // Only the upper bound is enforced; a negative coin passes through unchanged.
            if (BaseScriptableObject<GameParam>.Entity.MaxCoin < coin)
            {
                coin = BaseScriptableObject<GameParam>.Entity.MaxCoin;
            }

            if (anim)
            {
                this.Set(coin, time);
            }
            else
            {
                this.SkipAnimation();
                this.Count = coin;
                this.endCount = coin;
            }
        }

        /// <summary>
        /// 現在のコインの枚数を返す
        /// </summary>
        /// <returns></returns>
        public int GetCoin()
        {
            return this.Count;
        }
    }
}
