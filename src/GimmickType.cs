namespace QuavoNor
{
	/// <summary>
	/// ギミックの種類. GimmickManager loops over 0..2 and keeps the value as an int (grid, reboot
	/// save data), so Bomb = 0, Ball = 1, Laser = 2.
	/// </summary>
	public enum GimmickType
	{
		Bomb	= 0,
		Ball	= 1,
		Laser	= 2,
	}
}
