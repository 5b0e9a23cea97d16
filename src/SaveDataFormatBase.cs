namespace QuavoNor
{
	/// <summary>
	/// セーブデータの基底. WriteSaveData and ReadSaveData put the fields into a SaveDataBuffer and
	/// take them out again in the same order.
	/// </summary>
	public abstract class SaveDataFormatBase
	{
		public abstract void WriteSaveData(SaveDataBuffer saveBuffer);
		public abstract void ReadSaveData(SaveDataBuffer saveBuffer);
	}
}
