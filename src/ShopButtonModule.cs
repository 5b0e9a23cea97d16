//----------------------------------------
// ショップボタンUIモジュール
//----------------------------------------
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace QuavoNor {
/// <summary>
/// Holds the count label, price label and toggle for one shop button, all assigned in the
/// inspector, and has no behaviour of its own.
/// </summary>
public class ShopButtonModule : BaseBehaviour {
	[SerializeField] public Text CountText;		// カウント表示.
	[SerializeField] public Text PriceText;		// 価格表示.
	[SerializeField] public Toggle TglButton;		// 購入/アイテム選択.
}

} // QuavoNor
