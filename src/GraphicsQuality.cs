namespace QuavoNor
{
	/// <summary>
	/// 画質. The names are the project's quality level names (Util.SetQualitySettings).
	/// </summary>
	public enum GraphicsQuality
	{
		Low,
		High,
	}
}
