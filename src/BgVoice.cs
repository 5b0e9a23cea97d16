/*
 * Plays background zombie voices while active and while the enemy count is above zero. After each
 * clip it waits for the clip's length plus an interval that shrinks as enemies increase, and it
 * plays louder with more enemies. Labels come from a shuffled playlist that leaves out the last
 * one played, so the same voice never plays twice in a row.
 */
using UnityEngine;

namespace QuavoNor
{
    public class BgVoice : SingletonBaseBehaviour<BgVoice>
    {
        [SerializeField] int maxSoundEnemy;     // 最大サウンド数になる敵数

        // 発声間隔
        [SerializeField] float waitTimeMin;     // 最短発声間隔
        [SerializeField] float waitTimeMax;     // 最長発声間隔
        [SerializeField] float waitTimeRand;    // 発声間隔に加えるランダム要素

        // 音量
        [SerializeField] float volumeMin;       // 最小音量
        [SerializeField] float valumeRand;      // 音量に加えるランダム要素

        // パン
        [SerializeField] float panRand;         // パンに加えるランダム要素

        static readonly Sound.VOICELabel[] soundList =
        {
            Sound.VOICELabel.enemy_zombie_a,
            Sound.VOICELabel.enemy_zombie_b,
            Sound.VOICELabel.enemy_zombie_c,
            Sound.VOICELabel.enemy_zombie_d,
            Sound.VOICELabel.enemy_zombie_e,
            Sound.VOICELabel.enemy_zombie_f,
        };
        int[] playSounds;
        int[] tempArray;

        int enemyCount;
        float entryTimer;
        float nextEntryTime;
        int playIndex;
        bool activeFlag;

        public override void OnAwake()
        {
            // The playlist holds one fewer entry than soundList; with 6 labels it has 5, and the
            // first round leaves out the last label.
            playSounds = new int[soundList.Length - 1];
            tempArray = new int[soundList.Length - 1];
            for (int i = 0; i < playSounds.Length; ++i)
            {
                playSounds[i] = i;
            }

            Util.ShuffleArray<int>(playSounds, tempArray);

            playIndex = 0;
        }

        public override void OnUpdate()
        {
            if (!activeFlag) { return; }
            if (enemyCount == 0) { return; }

            entryTimer += Util.DeltaTime;
            // The next voice is due after the previous clip's length plus the random wait.
            if (nextEntryTime <= entryTimer)
            {
                float time = playVoice();
                entryTimer = 0f;
                nextEntryTime = calcNextWaitTime() + time;
            }
        }

        void resetSoundList()
        {
            // The last entry of the finished round is left out of the new round, so it cannot play
            // again at once.
            int last = playSounds[playSounds.Length - 1];       // 最後に再生したサウンドを取得

            int index = 0;
            for (int i = 0; i < soundList.Length; ++i)
            {
                if (last == i) { continue; }

                playSounds[index] = i;
                ++index;
            }

            Util.ShuffleArray<int>(playSounds, tempArray);
        }

        float calcVolume()
        {
            // At or above maxSoundEnemy the volume is a flat 1 with no random part.
            if (maxSoundEnemy <= enemyCount)
            {
                return 1f;
            }

            // With maxSoundEnemy 10, 5 enemies and volumeMin 0.4, the base is 0.7, plus up to
            // valumeRand at random.
            float p = Mathf.Clamp01((float)enemyCount / (float)maxSoundEnemy);
            float volume = Mathf.Lerp(volumeMin, 1f, p);
            float rand = valumeRand * Random.value;

            return volume + rand;
        }

        float playVoice()
        {
            // サウンド
            int soundIndex = playSounds[playIndex];
            Sound.VOICELabel soundLabel = soundList[soundIndex];

            // サウンド再生
            AudioSource source = Sound.Instance.PlayVoice(soundLabel);
            // If no source is returned, the playlist does not advance and no clip length is added
            // to the wait.
            if (null == source)
            {
                return 0f;
            }

            // サウンド再生設定
            source.volume = calcVolume();
            // Pan is random, anywhere from -panRand to panRand.
            source.panStereo = Random.Range(-panRand, panRand);

            ++playIndex;
            if (playSounds.Length <= playIndex)
            {
                resetSoundList();
                playIndex = 0;
            }

            return source.clip.length;
        }

        // 待機間隔をランダムに算出
        float calcNextWaitTime()
        {
            float p = Mathf.Clamp01((float)enemyCount / (float)maxSoundEnemy);
            // More enemies mean shorter gaps: at p 0 the wait is waitTimeMax, and at p 1 it is
            // waitTimeMin.
            float waitTime = Mathf.Lerp(waitTimeMax, waitTimeMin, p);
            float rand = waitTimeRand * Random.value;

            return waitTime + rand;
        }

        /// <summary>
        /// 敵の数を設定する
        /// </summary>
        public void SetEnemyCount(int count)
        {
            enemyCount = count;
        }

        /// <summary>
        /// Updateを可能化するか設定
        /// </summary>
        public void SetActive(bool value)
        {
            activeFlag = value;
        }

        public void StopVoice()
        {
            Sound.Instance.StopVoice();
        }
    }
}
