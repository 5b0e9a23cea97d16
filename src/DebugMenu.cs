/*
 * Shows a debug panel when a rightward swipe near the top of the screen is detected, and fills it
 * with rows built from DebugMenuItemData. OnAwake takes the title text's parent as the panel root,
 * OnStart hides it and wires the close button, and OnUpdate polls checkMenuShow every frame. On
 * the frame the panel opens, each item's showCallback runs so it can refresh what it shows. Setup
 * instantiates one item prefab per data entry under Content, with a build-time label in front on
 * the first call.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

namespace QuavoNor
{
    /// <summary>
    /// デバッグメニューのUI制御を行います
    /// シーンごとにセットアップが異なります
    /// </summary>
    public class DebugMenu : SingletonBaseBehaviour<DebugMenu>
    {
        /// <summary>
        /// A swipe is judged once the log reaches this size; the oldest sample is then dropped, so
        /// the test runs over the latest 9 positions.
        /// </summary>
        static readonly int touchLogSize = 10;

        /// <summary>
        /// メニューアイテムオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject ItemObject;

        /// <summary>
        /// メニュー項目データの親
        /// </summary>
        [SerializeField]
        private GameObject Content;

        /// <summary>
        /// タイトル表示用テキスト
        /// </summary>
        [SerializeField]
        private Text TitleText;

        /// <summary>
        /// 閉じるボタン
        /// </summary>
        [SerializeField]
        private Button CloseButton;

        /// <summary>
        /// 一番上の親オブジェクト
        /// </summary>
        private GameObject topObject;

        /// <summary>
        /// タッチログ
        /// </summary>
        private List<Vector2> touchLog = new List<Vector2>();

        /// <summary>
        /// メニュー項目リスト
        /// </summary>
        private List<DebugMenuItem> menuItems = new List<DebugMenuItem>();


        public override void OnAwake()
        {
            // The panel root is the title text's direct parent; activating or hiding it shows or
            // hides the whole menu.
            topObject = this.TitleText.gameObject.transform.parent.gameObject;
        }


        public override void OnStart()
        {
            this.topObject.SetActive(false);
            this.CloseButton.onClick.AddListener(() => { this.topObject.SetActive(false); });
        }


        public override void OnUpdate()
        {
            // checkMenuShow is false while the panel is already open, so the showCallbacks run
            // once per opening, not every frame.
            if (this.checkMenuShow()) {
                this.topObject.SetActive(true);

                foreach (DebugMenuItem item in this.menuItems) {
                    if (item.ItemData.showCallback == null) {
                        continue;
                    }

                    item.ItemData.showCallback.Invoke(item);
                }
            }
        }


        /// <summary>
        /// メニューが表示されるかどうかを返す
        /// </summary>
        /// <returns><c>true</c>, if menu show was checked, <c>false</c> otherwise.</returns>
        private bool checkMenuShow()
        {
            // Skipping detection while open also leaves the touch log untouched until the panel
            // closes.
            if (this.topObject.activeSelf) {
                return false;
            }

            // メニュー表示条件
            // 画面最上部から右方向へのスワイプ
            // スワイプ地点が前回スワイプ地点の右側でなくてはならない
            if (TouchPanel.TouchState.Moved != TouchPanel.Instance.GetTouchState(0)) {
                // Any frame without a moving first touch empties the log, so the swipe must be one
                // unbroken drag.
                if (0 < this.touchLog.Count) {
                    this.touchLog.RemoveAll(v => {
                        return true;
                    });
                }

                return false;
            }

            // タッチ地点記録
            this.touchLog.Add((Vector2)TouchPanel.Instance.GetTouchPosition(0));

            // ログ一定数以上ならスワイプ条件を判定
            if (touchLogSize <= this.touchLog.Count) {
                // After the 10th sample, dropping the oldest leaves 9; every later moving frame
                // adds one and drops one, keeping a sliding window of 9.
                this.touchLog.RemoveAt(0);
            }
            else {
                return false;
            }

            // Starting at float.MinValue lets the first sample pass the x test.
            float posX = float.MinValue;

            foreach (Vector2 pos in this.touchLog) {
                // 上から1/5の位置じゃなければ失格
                if (pos.y < (TouchPanel.Instance.TargetCamera.orthographicSize * 0.8f)) {
                    return false;
                }

                // 右方向へのスワイプじゃなければ失格
                if (pos.x <= posX) {
                    return false;
                }

                posX = pos.x;
            }

            return true;
        }


        /// <summary>
        /// メニュータイトルを設定します
        /// </summary>
        /// <param name="name">Name.</param>
        public void SetTitle(string name)
        {
            this.TitleText.text = name;
        }


        /// <summary>
        /// メニュー設定
        /// </summary>
        public void Setup(DebugMenuItemData[] itemList)
        {
            // The label is added only while menuItems is empty, so later Setup calls append rows
            // without another label.
            this.addBuildDateItem();

            foreach (DebugMenuItemData itemData in itemList) {
                // worldPositionStays is false, so the prefab's local layout is kept under Content.
                GameObject go = GameObject.Instantiate(this.ItemObject, this.Content.transform, false);
                DebugMenuItem item = go.GetComponent<DebugMenuItem>();
                item.Setup(itemData);
                this.menuItems.Add(item);
            }
        }


        /// <summary>
        /// ビルド日時表示項目追加
        /// </summary>
        private void addBuildDateItem()
        {
            if (0 < this.menuItems.Count) {
                return;
            }

            // If the asset is missing, nothing is added and menuItems stays empty, so the next
            // Setup tries again.
            TextAsset text = Resources.Load<TextAsset>("DebugPrefabs/build_time");

            if (null == text) {
                return;
            }

            DebugMenuItemData itemData = new DebugMenuItemData();
            itemData.Label = text.text;
            itemData.ItemType = DebugMenuItem.Type.LabelOnly;


            GameObject go = GameObject.Instantiate(this.ItemObject, this.Content.transform, false);
            DebugMenuItem item = go.GetComponent<DebugMenuItem>();
            item.Setup(itemData);
            this.menuItems.Add(item);
        }


        /// <summary>
        /// デバッグメニューが出ているかどうかを返す
        /// </summary>
        /// <returns><c>true</c>, if open was ised, <c>false</c> otherwise.</returns>
        public bool IsOpen()
        {
            // topObject is null before OnAwake has run; the menu then reports closed.
            if (null == this.topObject) {
                return false;
            }

            return this.topObject.activeSelf;
        }
    }
}
