namespace QuavoNor
{
	/// <summary>
	/// エフェクトの種類. (int)label is matched with EffectData.Label in the scene's EffectManager.
	/// </summary>
	public enum EffectLabel
	{
		BallHit		= 0,
		EnemyDead	= 1,
		BossDead	= 2,
		Smoke		= 3,
		NormalCoin	= 4,
		SpecialCoin	= 5,
		ChangeLaser	= 6,
		GmkEntry	= 7,
		GmkExp		= 8,
		GmkBall		= 9,
		GmkLaser	= 10,
	}
}
