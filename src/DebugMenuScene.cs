using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuavoNor
{
	/// <summary>
	///デバッグメニュー処理.
	/// Sets the scene's DebugMenu up with the values the game reads and nothing else sets: the game
	/// speed (GlobalData.GameSpeed, a slider in tenths) and the manual pause (GlobalData.Pause, a
	/// toggle). DebugMenu adds the build-time label before them.
	/// </summary>
	public class DebugMenuScene : BaseBehaviour
	{
		// スライダーの1目盛り = 速度0.1.
		private static readonly float SPEED_STEP = 0.1f;

		public override void OnStart()
		{
			SingletonBaseBehaviour<DebugMenu>.Instance.Setup(new DebugMenuItemData[] {
				this.gameSpeedItem(),
				this.pauseItem(),
			});
		}

		// ゲーム速度 (x0.1 - x3.0).
		private DebugMenuItemData gameSpeedItem()
		{
			DebugMenuItemData data = new DebugMenuItemData();
			data.Label = "GameSpeed";
			data.ItemType = DebugMenuItem.Type.Slider;
			data.Slider.MinValue = 1;
			data.Slider.MaxValue = 30;
			data.Slider.initValue = Mathf.RoundToInt(GlobalData.GameSpeed / SPEED_STEP);
			data.callback = (DebugMenuItem item) => {
				GlobalData.GameSpeed = item.SliderParam * SPEED_STEP;
				item.SetParamLabel(speedLabel());
			};
			// 開くたびに今の値を表示.
			data.showCallback = (DebugMenuItem item) => { item.SetParamLabel(speedLabel()); };
			return data;
		}

		// 手動ポーズ.
		private DebugMenuItemData pauseItem()
		{
			DebugMenuItemData data = new DebugMenuItemData();
			data.Label = "Pause";
			data.ItemType = DebugMenuItem.Type.Toggle;
			data.Toggle.initValue = GlobalData.Pause;
			data.callback = (DebugMenuItem item) => {
				GlobalData.Pause = item.ToggleParam;
				item.SetParamLabel(pauseLabel());
			};
			data.showCallback = (DebugMenuItem item) => { item.SetParamLabel(pauseLabel()); };
			return data;
		}

		private static string speedLabel()
		{
			return "x" + GlobalData.GameSpeed.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
		}

		private static string pauseLabel()
		{
			return GlobalData.Pause ? "ON" : "OFF";
		}
	}

}
