/*
 * Runs a shop screen where each toggle button selects one shop item, matched to
 * GameParam.Entity.ShopItems by array position. OnAwake fills the count and price texts, builds
 * the info-label map, clears the selection and only then attaches toggle listeners. Every toggle
 * change plays a sound and calls applyItemState, which caches the selected total in buyPrice and
 * shows an info message. BuyItem turns the current selection into GlobalData ball and bomb counts
 * and returns that cached price.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace QuavoNor
{
    /// <summary>
    /// Item shop.
    /// </summary>
    public class ItemShop : BaseBehaviour
    {
        // Item buttons.
        [SerializeField]
        private ShopButtonModule[] itemButtons = null;
        // Info text.
        [SerializeField]
        private LocalizeText infoText = null;

        // Total buy price.
        private int buyPrice = 0;

        // Item info label list.
        private Dictionary<int, string> itemInfoLabelList = new Dictionary<int, string>();

        /// <summary>
        /// 起動.
        /// </summary>
        public override void OnAwake()
        {
            for (int i = 0; i < this.itemButtons.Length; ++i) {
                if (null != this.itemButtons[i].CountText) {
                    // Button i shows shop item i, so ShopItems needs at least as many entries as
                    // itemButtons; a missing CountText or PriceText is skipped.
                    this.itemButtons[i].CountText.text = GameParam.Entity.ShopItems[i].Count.ToString();
                }
                if (null != this.itemButtons[i].PriceText) {
                    this.itemButtons[i].PriceText.text = GameParam.Entity.ShopItems[i].Price.ToString();
                }
            }

            // Keys run from -1 to 3: -1 is the message with nothing selected, 0 to 2 share the
            // ball message and 3 shows the roller message. applyItemState looks up an index here,
            // so each button index needs a key.
            this.itemInfoLabelList.Add(-1, MsgSystem.Label.ItemInfoInit.ToString());
            this.itemInfoLabelList.Add(0, MsgSystem.Label.ItemInfoBall.ToString());
            this.itemInfoLabelList.Add(1, MsgSystem.Label.ItemInfoBall.ToString());
            this.itemInfoLabelList.Add(2, MsgSystem.Label.ItemInfoBall.ToString());
            this.itemInfoLabelList.Add(3, MsgSystem.Label.ItemInfoRoller.ToString());

            // Runs before the listeners below are attached, so clearing the toggles here plays no
            // sound and triggers no handler.
            this.resetItems();
            this.applyItemState();

            for (int i = 0; i < this.itemButtons.Length; ++i) {
                this.itemButtons[i].TglButton.onValueChanged.RemoveAllListeners();
                // Copied on each pass because the lambda would otherwise capture the single loop
                // variable i and see its final value.
                int index = i;
                this.itemButtons[i].TglButton.onValueChanged.AddListener((value) => {
                    if (SingletonBaseBehaviour<Sound>.Instance) {
                        SingletonBaseBehaviour<Sound>.Instance.PlaySE(
                            value
                                ? Sound.SELabel.sys_select_on
                                : Sound.SELabel.sys_select_off);
                    }

                    // Passing the changed toggle's index makes the info text describe that item.
                    this.applyItemState(index);
                });
            }
        }
        
        /// <summary>
        /// 開始.
        /// </summary>
        public override void OnStart()
        {
        }
        
        /// <summary>
        /// 更新.
        /// </summary>
        public override void OnUpdate()
        {
        }

        /// <summary>
        /// Reset items variables.
        /// </summary>
        private void resetItems()
        {
            for (var i = 0; i < this.itemButtons.Length; ++i) {
                // Once listeners exist, as in a later Reset call, turning a selected toggle off
                // raises onValueChanged, which plays the off sound and calls applyItemState for
                // that toggle.
                this.itemButtons[i].TglButton.isOn = false;
            }

            this.buyPrice = 0;
        }

        /// <summary>
        /// Calc amount of payment of selected items.
        /// </summary>
        /// <returns>Amount of payment.</returns>
        private int calcTotalPrice()
        {
            var ret = 0;
            // Example: with toggles 0 and 3 on and prices 100 and 300, the result is 400; an empty
            // selection gives 0.
            for (var i = 0; i < this.itemButtons.Length; ++i) {
                if (!this.itemButtons[i].TglButton.isOn) {
                    continue;
                }

                ret += GameParam.Entity.ShopItems[i].Price;
            }

            return ret;
        }

        /// <summary>
        /// Apply item state.
        /// </summary>
        /// <param name="index">Index of ini.</param>
        private void applyItemState (int index = -1) {
            bool isOnCheck = false;
            int totalPrice = this.calcTotalPrice ();
            int coin = Singleton<SaveSystem>.Instance.GetData ().Coin;

            for (int i = 0; i < this.itemButtons.Length; ++i)
            {
                // Selected toggles are made interactable; toggles that are off are left as they
                // are.
                if (this.itemButtons[i].TglButton.isOn)
                {
                    this.itemButtons[i].TglButton.interactable = true;
                    isOnCheck					               = true;
                }
            }

            this.buyPrice = totalPrice;

            // With no toggle on, the default message at key -1 replaces whatever index was passed,
            // such as the toggle just turned off; while another toggle stays on, the message
            // follows the toggle last changed even if it was turned off.
            if (!isOnCheck) {
                index = -1;
            }
            this.infoText.SetMessageData(this.itemInfoLabelList [index]);
            this.infoText.ApplyLocalizeData ();
        }
        
        /// <summary>
        /// アイテムの選択状態をリセットする.
        /// </summary>
        public void Reset() {
            this.resetItems();
            this.applyItemState();
        }

        /// <summary>
        /// Purchase items.
        /// </summary>
        public int BuyItem () {
            // Both totals start from zero on each call, so they hold only this selection; item
            // types other than Ball and Bomb add nothing.
            GlobalData.AddBallCount = 0;
            GlobalData.AddBombCount = 0;
            for (int i = 0; i < this.itemButtons.Length; ++i) {
                if (!this.itemButtons [i].TglButton.isOn) {
                    continue;
                }

                switch (GameParam.Entity.ShopItems[i].ItemType)
                {
                    case ShopItemType.Ball:
                        GlobalData.AddBallCount += GameParam.Entity.ShopItems[i].Count;
                        break;
                    case ShopItemType.Bomb:
                        GlobalData.AddBombCount += GameParam.Entity.ShopItems[i].Count;
                        break;
                    default:
                        break;
                }
            }

            // This is the total cached by the last applyItemState call, not summed again here, and
            // the selection itself is left unchanged.
            return this.buyPrice;
        }
        
        /// <summary>
        /// Getter buy price.
        /// </summary>
        /// <returns>Amount of payment.</returns>
        public int GetPrice() {
            return this.buyPrice;
        }
        
        /// <summary>
        /// アイテム選択操作有効無効を設定.
        /// </summary>
        /// <param name="enable">有効ならtrue.</param>
        public void SetControlEnable(bool enable) {
            for (int i = 0; i < this.itemButtons.Length; ++i) {
                // Switches the Toggle components' enabled flag, not interactable, so the
                // interactable state set by applyItemState is untouched.
                this.itemButtons[i].TglButton.enabled = enable;
            }
        }

    }
}
