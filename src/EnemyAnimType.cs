namespace QuavoNor
{
	/// <summary>
	/// 敵アニメーションの種類 (EnemyAnimationState.Anim).
	/// </summary>
	public enum EnemyAnimType
	{
		Dead,
	}
}
