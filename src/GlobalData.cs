/*
 * Static settings and flags shared across the game; GameSpeed starts at 1 and BloodPaintEnable at
 * true, while every other field starts at false or zero.
 */
using UnityEngine;

//****************************************
//
// プレイヤーデータ
//
//****************************************
namespace QuavoNor
{
	public static class GlobalData
	{
		//手動ポーズ状態か
		public static bool		Pause;

		//リプレイ準備させるか
		public static bool		ReadyEveryPlay;

		//インタースティシャルを抑制
		public static bool		NoInterstitial;

		//ボールの増加数
		public static int				AddBallCount;
		public static int				AddBombCount;
		public static float				GameSpeed=1.0f;
		public static bool				BloodPaintEnable=true;
		public static bool				CallReviewPopup;
	}
}
