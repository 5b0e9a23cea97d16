using System;
using System.IO;
using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// セーブファイル1つ分のハンドル.
	/// Init binds a file name (under Application.persistentDataPath) to a data object; Save writes
	/// the object, Load reads it back.
	/// </summary>
	public class SaveDataHandle
	{
		private string				fileName;
		private SaveDataFormatBase	saveData;

		/// <summary>初期化.</summary>
		public void Init(string fileName, SaveDataFormatBase data)
		{
			this.fileName	= fileName;
			this.saveData	= data;
		}

		/// <summary>セーブデータ.</summary>
		public SaveDataFormatBase GetSaveData()
		{
			return this.saveData;
		}

		private string getPath()
		{
			return Path.Combine(Application.persistentDataPath, this.fileName);
		}

		/// <summary>
		/// 保存. False on an I/O error.
		/// </summary>
		public bool Save()
		{
			SaveDataBuffer buffer = new SaveDataBuffer();
			this.saveData.WriteSaveData(buffer);

			string path = this.getPath();
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, buffer.ToArray());
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				Debug.LogError("save failed: " + this.fileName + " (" + e.Message + ")");
				return false;
			}
			return true;
		}

		/// <summary>
		/// 読み込み. False when the file is missing, cannot be read, or is damaged (its contents do
		/// not read as this data).
		/// </summary>
		public bool Load()
		{
			string path = this.getPath();
			if (!File.Exists(path))
			{
				return false;
			}

			byte[] bytes;
			try
			{
				bytes = File.ReadAllBytes(path);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				Debug.LogWarning("load failed: " + this.fileName + " (" + e.Message + ")");
				return false;
			}

			try
			{
				this.saveData.ReadSaveData(new SaveDataBuffer(bytes));
			}
			catch (InvalidDataException)
			{
				Debug.LogWarning("save data damaged: " + this.fileName);
				return false;
			}
			return true;
		}
	}
}
