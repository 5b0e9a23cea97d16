/*
 * Test scene that takes normal zombies from the ObjectPool with one button and releases them with
 * another, showing the count. Each new zombie is placed on an eight-column grid by
 * setEnemyGridIndex, and the list keeps spawn order, so removal always takes the newest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
    public class TestModelScene : BaseBehaviour
    {
        [SerializeField]
        private EnemyZombieNormal normalZombiePrefab = null;
        [SerializeField]
        private EnemyZombieMiddle middleZombiePrefab = null;
        [SerializeField]
        private EnemyZombieBoss bossZombiePrefab = null;
        [SerializeField]
        private EnemyZombieGold goldZombiePrefab = null;
        [SerializeField]
        private Button AddNormal = null;
        [SerializeField]
        private Text CountText = null;

        [SerializeField]
        private Button SubNormal = null;
        private List<EnemyBase> normalList = new List<EnemyBase>();

        public override void OnAwake()
        {

        }

        public override void OnStart()
        {
            SingletonBaseBehaviour<Main>.Instance.Transition.FadeOut(SingletonBaseBehaviour<SystemConfig>.Instance.FadeTime);

            this.AddNormal.onClick.AddListener(() =>
            {
                // The count before adding is the new zombie's zero-based index.
                int currentIndex = this.normalList.Count;
                var zombie = SingletonBaseBehaviour<ObjectPool>.Instance.GetGameObject(this.normalZombiePrefab.gameObject,
                    Vector3.zero, this.normalZombiePrefab.transform.rotation);
                EnemyBase eb = zombie.GetComponent<EnemyBase>();
                this.normalList.Add(eb);

                // Eight columns per row. The Nth zombie (from 0) goes to column N % 8, row N / 8 + 1.
                this.setEnemyGridIndex(eb, currentIndex % 8, (currentIndex / 8) + 1);
                this.CountText.text = this.normalList.Count.ToString();
            });


            this.SubNormal.onClick.AddListener(() =>
            {
                // An empty list makes the button do nothing.
                if (this.normalList.Count <= 0)
                {
                    return;
                }

                // The newest zombie goes back to the pool before its list entry is removed.
                SingletonBaseBehaviour<ObjectPool>.Instance.ReleaseGameObject(this.normalList[this.normalList.Count - 1].gameObject);
                this.normalList.RemoveAt(this.normalList.Count - 1);

                this.CountText.text = this.normalList.Count.ToString();
            });
        }

        public override void OnUpdate()
        {

        }

        /// <summary>
        /// 敵の初期位置を設定する
        /// </summary>
        /// <param name="enemy"></param>
        /// <param name="gridIdxX"></param>
        /// <param name="gridIdxZ"></param>
        private void setEnemyGridIndex(EnemyBase enemy, int gridIdxX, int gridIdxZ)
        {
            //グリッド座標取得
            float gridPositionX = gridIdxX * GameConfig.GridSize;
            float gridPositionZ = gridIdxZ * GameConfig.GridSize;
            //フィールドズレ分
            int gridNumX = 1;
            // gridNumX is fixed at 1, so fieldOffset is always 0 here.
            float fieldOffset = (gridNumX - 1) * GameConfig.GridSize * 0.5f;
            // The row starts half of eight cells left of the origin, and half the enemy's size is
            // added so its edge, not its centre, lines up with the cell corner.
            float gridCornerPositionX = GameConfig.GridSize * 8 * -0.5f;
            gridCornerPositionX += enemy.GetSize().x * 0.5f;
            gridCornerPositionX += fieldOffset + gridPositionX;
            float gridCornerPositionZ = enemy.GetSize().z * 0.5f;

            gridCornerPositionZ += fieldOffset + gridPositionZ;

            // Example with GridSize 1 and a 1 by 1 enemy: index 9 is column 1, row 2, giving x =
            // -4 + 0.5 + 1 = -2.5 and z = 0.5 + 2 = 2.5.
            enemy.transform.SetLocalPosition(gridCornerPositionX, 0, gridCornerPositionZ);
            enemy.gridX = gridIdxX;
            enemy.gridZ = gridIdxZ;
        }
    }
}
