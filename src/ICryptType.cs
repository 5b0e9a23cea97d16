namespace QuavoNor
{
	/// <summary>
	/// メモリ上で難読化して値を持つ型. value is the plain value.
	/// </summary>
	public interface ICryptType<T>
	{
		T value { get; set; }
	}
}
