using UnityEngine;
using UnityEngine.Events;


namespace QuavoNor
{
	/// <summary>
	/// Settings for one menu item; only the part matching ItemType is used.
	/// </summary>
	public class DebugMenuItemData
	{
		public DebugMenuItemData()
		{
			this.Label = "default";

			// Defaults: a whole-number slider from 0 to 100 starting at 0, toggle off, and
			// TwoButton repeating after 0.4 s, then every 0.15 s.
			this.Slider.isWholeNumbers = true;
			this.Slider.MinValue = 0;
			this.Slider.MaxValue = 100;
			this.Slider.initValue = 0;

			this.Toggle.initValue = false;

			this.TwoButton.FirstRepeatWait = 0.4f;
			this.TwoButton.RepeatWait = 0.15f;
		}


		/// <summary>
		/// メニュータイトルラベル
		/// </summary>
		public string Label;


		/// <summary>
		/// タイプ
		/// </summary>
		public DebugMenuItem.Type ItemType;


		/// <summary>
		/// ボタン及びスライダーイベント関数
		/// </summary>
		public UnityAction<DebugMenuItem> callback;


		/// <summary>
		/// 表示時に呼ばれるイベント関数
		/// </summary>
		public UnityAction<DebugMenuItem> showCallback;


		/// <summary>
		/// スライダー用データ
		/// </summary>
		public DebugMenuItemData.SliderData Slider;


		/// <summary>
		/// A value type held in a field: copying it to a local and editing the copy does not change
		/// the item.
		/// </summary>
		public struct SliderData
		{
			/// <summary>
			/// 整数かどうか
			/// </summary>
			public bool isWholeNumbers;

			/// <summary>
			/// スライダー最小値
			/// </summary>
			public int MinValue;

			/// <summary>
			/// スライダー最大値
			/// </summary>
			public int MaxValue;

			/// <summary>
			/// 初期値
			/// </summary>
			public int initValue;
		}


		/// <summary>
		/// トグル用データ
		/// </summary>
		public DebugMenuItemData.ToggleData Toggle;


		public struct ToggleData
		{
			/// <summary>
			/// 初期値
			/// </summary>
			public bool initValue;
		}


		/// <summary>
		/// 2個ボタン用データ
		/// </summary>
		public DebugMenuItemData.TwoButtonData TwoButton;


		public struct TwoButtonData
		{
			/// <summary>
			/// 初回リピート待ち
			/// </summary>
			public float FirstRepeatWait;

			/// <summary>
			/// リピート待ち
			/// </summary>
			public float RepeatWait;

			/// <summary>
			/// イベント関数
			/// </summary>
			public UnityAction<DebugMenuItem> onSub;

			/// <summary>
			/// イベント関数
			/// </summary>
			public UnityAction<DebugMenuItem> onAdd;
		}
	}
}
