/*
 * Drives a minus/plus button pair with press-and-hold auto-repeat for a TwoButton debug row. The
 * OnEventDown and OnEventUp methods record which button is held. While one is held, OnUpdate fires
 * onButton at once, then again after FirstRepeatWait, then every RepeatWait. onButton calls the
 * data's onSub or onAdd and then the shared callback. Setup must have supplied the row before any
 * press.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuavoNor
{
    public class DebugMenuTwoButton : BaseBehaviour
    {
        public Button ButtonSub;
        public Button ButtonAdd;
        public Text TextLabel;

        private DebugMenuItem dmItem;

        private float pushTime;

        private bool firstWait;

        private bool downSub;

        private bool downAdd;


        public DebugMenuTwoButton()
        {

        }


        public override void OnAwake()
        {

        }


        public override void OnStart()
        {
            this.pushTime = 0f;
            this.firstWait = true;
            this.downSub = false;
            this.downAdd = false;
        }


        private void onButton()
        {
			// onSub or onAdd and callback are invoked without null checks, so a TwoButton item's
			// data must set all three.
			if (this.downSub) {
                dmItem.ItemData.TwoButton.onSub(this.dmItem);
            } else if (this.downAdd) {
                dmItem.ItemData.TwoButton.onAdd(this.dmItem);
            }

            dmItem.ItemData.callback(this.dmItem);
        }


        public override void OnUpdate()
        {
            if (false == (this.downSub || this.downAdd)) {
                return;
            }

			var firstRepeatWait = this.dmItem.ItemData.TwoButton.FirstRepeatWait;
			var repeatWait = this.dmItem.ItemData.TwoButton.RepeatWait;
			var nextWait = this.firstWait ? firstRepeatWait : repeatWait;

			// Trace with the defaults: the press frame fires and sets pushTime to 0.4; later
			// frames subtract deltaTime until it reaches 0 or below, then it fires again and adds
			// 0.15. Because the wait is added, not assigned, any overshoot shortens the next wait.
			if (this.pushTime <= 0f) {
				this.onButton();

				this.pushTime += nextWait;
				this.firstWait = false;
				return;
			}
			
			this.pushTime -= Time.deltaTime;
        }


        public void Setup(DebugMenuItem item)
        {
            this.dmItem = item;
        }


        /// <summary>
        /// Pressing one side cancels the other, but pushTime and firstWait are left as they were.
        /// </summary>
        public void OnEventDownSub()
        {
            this.downSub = true;
            this.downAdd = false;
        }


        public void OnEventUpSub()
        {
            // Resetting pushTime and firstWait makes the next press fire on its first frame and
            // use the longer first wait again.
            this.pushTime = 0f;
            this.downSub = false;
            this.firstWait = true;
        }


        public void OnEventDownAdd()
        {
            this.downAdd = true;
            this.downSub = false;
        }


        public void OnEventUpAdd()
        {
            this.pushTime = 0f;
            this.downAdd = false;
            this.firstWait = true;
        }
    }
}
