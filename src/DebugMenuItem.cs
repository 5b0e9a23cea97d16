/*
 * One debug-menu row whose visible control depends on DebugMenuItemData.ItemType. Setup stores the
 * data, shows the label, hides all four controls, then enables and wires only the one the type
 * selects. User changes call data.callback with this item, after the new slider or toggle value is
 * cached in SliderParam or ToggleParam. SetParamLabel writes to the text of the active control,
 * and SetSliderParam and SetToggleParam move the controls from code.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace QuavoNor
{
    public class DebugMenuItem : BaseBehaviour
    {
        /// <summary>
        /// 設定タイプ
        /// </summary>
        public enum Type : int
        {
            /// <summary>
            /// Values run from 0 to 4 in declaration order.
            /// </summary>
            LabelOnly = 0,
            Button,
            TwoButton,
            Slider,
            Toggle,
        }


        /// <summary>
        /// スライダーパラメタ
        /// </summary>
        /// <value>The slider param.</value>
		public float SliderParam {
			get;
			private set;
		}


		/// <summary>
		/// トグルパラメタ
		/// </summary>
		/// <value>The toggle param.</value>
		public bool ToggleParam {
			get;
			private set;
		}


		[SerializeField]
        private Text itemName;

        [SerializeField]
        private Button itemButton;

        [SerializeField]
        private DebugMenuTwoButton itemTwoButton;

        [SerializeField]
        private Slider itemSlider;

        [SerializeField]
        private Toggle itemToggle;

        [SerializeField]
        private Text textButton;

        [SerializeField]
        private Text textSlider;

        [SerializeField]
        private Text textToggle;

        private DebugMenuItemData itemData = null;


        /// <summary>
        /// メニュー項目データ
        /// </summary>
        public DebugMenuItemData ItemData
        {
            get
            {
                return this.itemData;
            }
        }


        public override void OnAwake()
        {

        }


        public override void OnStart()
        {

        }


        public override void OnUpdate()
        {

        }


        /// <summary>
        /// Each call adds listeners without removing earlier ones, so calling Setup twice on one
        /// row wires the callback twice.
        /// </summary>
        public void Setup(DebugMenuItemData data)
        {
            // With null data, itemData stays as it was; SetParamLabel needs a prior Setup with
            // non-null data, since it switches on itemData.ItemType.
            if (null == data) {
                return;
            }

            this.itemData = data;
            this.itemName.text = data.Label;

            this.itemButton.gameObject.SetActive(false);
            this.itemTwoButton.gameObject.SetActive(false);
            this.itemSlider.gameObject.SetActive(false);
            this.itemToggle.gameObject.SetActive(false);

            switch (data.ItemType) {
                case Type.LabelOnly:
                    break;
                case Type.Button:
                    this.itemButton.gameObject.SetActive(true);
                    // The button passes no value; the callback reads what it needs from this item.
                    this.itemButton.onClick.AddListener(() => { data.callback(this); });
                    break;
                case Type.TwoButton:
                    this.itemTwoButton.gameObject.SetActive(true);
                    this.itemTwoButton.Setup(this);
                    break;
                case Type.Slider:
                    this.itemSlider.gameObject.SetActive(true);
                    // The listener is attached before the range and value are set below, so those
                    // assignments can fire it and run data.callback during Setup, for example an
                    // initValue of 10 on a slider sitting at 0.
                    this.itemSlider.onValueChanged.AddListener((float param) => {
                        this.SliderParam = param;
                        data.callback(this);
                    });
                    // Range and wholeNumbers are set before value, so initValue is clamped to the
                    // new range: with the defaults 0 to 100, an initValue of 150 becomes 100.
                    this.itemSlider.wholeNumbers = data.Slider.isWholeNumbers;
                    this.itemSlider.minValue = data.Slider.MinValue;
                    this.itemSlider.maxValue = data.Slider.MaxValue;
                    this.itemSlider.value = data.Slider.initValue;
                    break;
                case Type.Toggle:
                    this.itemToggle.gameObject.SetActive(true);
                    this.itemToggle.onValueChanged.AddListener((bool param) => {
                        this.ToggleParam = param;
                        data.callback(this);
                    });
                    // Like the slider, this assignment fires the listener if it changes the
                    // toggle's state.
                    this.itemToggle.isOn = data.Toggle.initValue;
                    break;
            }
        }


        public void SetParamLabel(string text)
        {
            switch (this.itemData.ItemType) {
                case Type.LabelOnly:
                    break;
                case Type.Button:
                    this.textButton.text = text;
                    break;
                case Type.TwoButton:
                    this.itemTwoButton.TextLabel.text = text;
                    break;
                case Type.Slider:
                    this.textSlider.text = text;
                    break;
                case Type.Toggle:
                    this.textToggle.text = text;
                    break;
            }
        }


        /// <summary>
        /// Setting value goes through onValueChanged when it changes, so SliderParam updates and
        /// data.callback runs just as for user input; SetToggleParam behaves the same way.
        /// </summary>
        public void SetSliderParam(float param)
        {
            this.itemSlider.value = param;
        }


        public void SetToggleParam(bool param)
        {
            this.itemToggle.isOn = param;
        }
    }
}
