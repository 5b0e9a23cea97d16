namespace QuavoNor
{
	/// <summary>
	/// カメラシェイクの種類 (GameCamera.ShakeParam.Type).
	/// </summary>
	public enum ShakeType
	{
		BossDead,
		GmkBomb,
	}
}
