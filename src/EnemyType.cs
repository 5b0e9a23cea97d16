namespace QuavoNor
{
	/// <summary>
	/// 敵の種類. The value is kept as an int in the enemy grid (-1 = empty) and in the reboot save
	/// data, so the numbers must stay as they are.
	/// </summary>
	public enum EnemyType
	{
		NormalZombie	= 0,
		MiddleZombie	= 1,
		BossZombie		= 2,
		GoldZombie		= 3,
	}
}
