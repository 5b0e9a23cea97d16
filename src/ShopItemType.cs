namespace QuavoNor
{
	/// <summary>
	/// ショップアイテムの種類 (GameParam.ShopItem.ItemType). Bomb is the death roller.
	/// </summary>
	public enum ShopItemType
	{
		Ball,
		Bomb,
	}
}
