namespace QuavoNor
{
	/// <summary>
	/// セーブデータ管理. Create gives a new handle; the files live under
	/// Application.persistentDataPath.
	/// </summary>
	public class SaveDataManager : SingletonBaseBehaviour<SaveDataManager>
	{
		/// <summary>ハンドル作成.</summary>
		public SaveDataHandle Create()
		{
			return new SaveDataHandle();
		}
	}
}
