using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// セーブファイル1つ分のハンドル.
	/// Init binds a file name (under Application.persistentDataPath) to a data object; Save writes
	/// the object, Load reads it back. The file is the data followed by its SHA-256, so a cut or
	/// changed file fails to load (Load returns false) instead of giving wrong values.
	/// </summary>
	public class SaveDataHandle
	{
		private static readonly int HASH_SIZE = 32;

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
		/// 保存. Writes to a temporary file first and then replaces the old one. False on an I/O error.
		/// </summary>
		public bool Save()
		{
			SaveDataBuffer buffer = new SaveDataBuffer();
			this.saveData.WriteSaveData(buffer);
			byte[] body = buffer.ToArray();
			byte[] hash = SHA256.HashData(body);

			string path = this.getPath();
			string tmpPath = path + ".tmp";
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (FileStream file = File.Create(tmpPath))
				{
					file.Write(body, 0, body.Length);
					file.Write(hash, 0, hash.Length);
				}
				File.Move(tmpPath, path, true);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				Debug.LogError("save failed: " + this.fileName + " (" + e.Message + ")");
				return false;
			}
			return true;
		}

		/// <summary>
		/// 読み込み. False when the file is missing, cannot be read, or is damaged (its hash does not
		/// match or its contents do not read as this data).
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

			// データ + ハッシュ.
			if (bytes.Length < HASH_SIZE)
			{
				Debug.LogWarning("save data damaged: " + this.fileName);
				return false;
			}
			int bodySize = bytes.Length - HASH_SIZE;
			byte[] hash = SHA256.HashData(new ReadOnlySpan<byte>(bytes, 0, bodySize));
			if (!new ReadOnlySpan<byte>(bytes, bodySize, HASH_SIZE).SequenceEqual(hash))
			{
				Debug.LogWarning("save data damaged: " + this.fileName);
				return false;
			}

			byte[] body = new byte[bodySize];
			Array.Copy(bytes, body, bodySize);
			try
			{
				this.saveData.ReadSaveData(new SaveDataBuffer(body));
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
