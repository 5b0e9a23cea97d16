/*
 * Holds the system save record. Every field is stored in a crypt wrapper and reached through a
 * plain property. Clear sets first-run defaults, WriteSaveData writes all fields in a fixed order,
 * and ReadSaveData reads them back in the same order. Records older than version 2 lack the last
 * five fields, so reading fills those with defaults and then raises the version so the next write
 * uses the full layout.
 */
using UnityEngine;

namespace QuavoNor {
/*****************************************************************************
	システムセーブデータ
*****************************************************************************/
public class SystemSaveData : SaveDataFormatBase {
	/// <summary>
	/// This is the fixed length passed to ReadString for both the key string and the hash string.
	/// </summary>
	public static readonly int NOAD_KEY_SIZE = 12;
	public static readonly string NOAD_CONST_KEY = "YOUR_NOADKEY";

	/// <summary>
	/// Version is written first in each record, and ReadSaveData uses it to decide whether the
	/// version 2 fields follow.
	/// </summary>
	public static readonly int SAVE_VERSION = 2; // バージョン.

	/***************************************************************************/


	/*****************************************************/
	// 暗号化クラス
	private CryptInt crVersion = new CryptInt();
	/// <summary>
	/// Every field, crVersion included, is held in one of these wrappers and is read and written
	/// through its matching property below.
	/// </summary>
	private CryptLong crBootCount = new CryptLong();
	private CryptLong crBeforeDate = new CryptLong();
	private CryptInt crLanguage = new CryptInt();
	private CryptString crNoAdKey = new CryptString();
	private CryptString crNoAdHash = new CryptString();
	private CryptBool crNoAd = new CryptBool();
	private CryptBool crBgmEnable = new CryptBool();
	private CryptBool crSeEnable = new CryptBool();
	private CryptBool crGraphicsQuality = new CryptBool();
	private CryptInt crCoin = new CryptInt();
	private CryptInt crHighScore = new CryptInt();
	private CryptBool crReboot = new CryptBool();
	private CryptLong crRebootDate = new CryptLong();
	private CryptInt crGoldInterval = new CryptInt();
	private CryptInt crHighCombo = new CryptInt();
	private CryptBool crReviewFlag = new CryptBool();
	private CryptInt crReviewCount = new CryptInt();
	private CryptInt crGameCount = new CryptInt();
	private CryptInt crReviewGameCount = new CryptInt();


	/*****************************************************/
	// 要素アクセス

	public int Version { get{return crVersion.value;} set{crVersion.value = value;} }
	public long BootCount { get{return crBootCount.value;} set{crBootCount.value = value;} }
	public long BeforeDate { get{return crBeforeDate.value;} set{crBeforeDate.value = value;} }
	public int Language { get{return crLanguage.value;} set{crLanguage.value = value;} }
	public string NoAdKey { get{return crNoAdKey.value;} set{crNoAdKey.value = value;} }
	public string NoAdHash { get{return crNoAdHash.value;} set{crNoAdHash.value = value;} }
	public bool NoAd { get{return crNoAd.value;} set{crNoAd.value = value;} }
	public bool BgmEnable { get{return crBgmEnable.value;} set{crBgmEnable.value = value;} }
	public bool SeEnable { get{return crSeEnable.value;} set{crSeEnable.value = value;} }
	public bool GraphicsQuality { get{return crGraphicsQuality.value;} set{crGraphicsQuality.value = value;} }
	public int Coin { get{return crCoin.value;} set{crCoin.value = value;} }
	public int HighScore { get{return crHighScore.value;} set{crHighScore.value = value;} }
	public bool Reboot { get{return crReboot.value;} set{crReboot.value = value;} }
	public long RebootDate { get{return crRebootDate.value;} set{crRebootDate.value = value;} }
	public int GoldInterval { get{return crGoldInterval.value;} set{crGoldInterval.value = value;} }
	public int HighCombo { get{return crHighCombo.value;} set{crHighCombo.value = value;} }
	public bool ReviewFlag { get{return crReviewFlag.value;} set{crReviewFlag.value = value;} }
	public int ReviewCount { get{return crReviewCount.value;} set{crReviewCount.value = value;} }
	public int GameCount { get{return crGameCount.value;} set{crGameCount.value = value;} }
	public int ReviewGameCount { get{return crReviewGameCount.value;} set{crReviewGameCount.value = value;} }



	/*****************************************************/
	// 初期化
	public void Clear() {
		// A cleared record is already at the current version.
		Version = SAVE_VERSION;
		BootCount = 1;
		BeforeDate = 0;
		// The default is the device's system language, stored as the integer value of Unity's
		// SystemLanguage enum.
		Language = (int)Application.systemLanguage;
		NoAdKey = null;
		NoAdHash = null;
		NoAd = false;
		BgmEnable = true;
		SeEnable = true;
		GraphicsQuality = true;
		Coin = 0;
		Reboot = false;
		RebootDate = 0;
		GoldInterval = 0;
		HighScore = 0;
		HighCombo = 0;
		ReviewFlag = false;
		ReviewCount = 0;
		GameCount = 0;
		ReviewGameCount = 0;
	}


	/*****************************************************/
	// セーブデータ読み書き
	override public void WriteSaveData(SaveDataBuffer saveBuffer) {
		// This order is the file format. ReadSaveData must read each field in exactly this
		// sequence and type, and later fields sit behind its version check.
		saveBuffer.WriteInt(Version);
		saveBuffer.WriteLong(BootCount);
		saveBuffer.WriteLong(BeforeDate);
		saveBuffer.WriteInt(Language);
		saveBuffer.WriteString(NoAdKey);
		saveBuffer.WriteString(NoAdHash);
		saveBuffer.WriteBool(NoAd);
		saveBuffer.WriteBool(BgmEnable);
		saveBuffer.WriteBool(SeEnable);
		saveBuffer.WriteBool(GraphicsQuality);
		saveBuffer.WriteInt(Coin);
		saveBuffer.WriteInt(HighScore);
		saveBuffer.WriteBool(Reboot);
		saveBuffer.WriteLong(RebootDate);
		saveBuffer.WriteInt(GoldInterval);
		saveBuffer.WriteInt(HighCombo);
		saveBuffer.WriteBool(ReviewFlag);
		saveBuffer.WriteInt(ReviewCount);
		saveBuffer.WriteInt(GameCount);
		saveBuffer.WriteInt(ReviewGameCount);
	}


	override public void ReadSaveData(SaveDataBuffer saveBuffer) {
		Version = saveBuffer.ReadInt();
		BootCount = saveBuffer.ReadLong();
		BeforeDate = saveBuffer.ReadLong();
		Language = saveBuffer.ReadInt();
		// Both strings are read with the fixed size NOAD_KEY_SIZE.
		NoAdKey = saveBuffer.ReadString(NOAD_KEY_SIZE);
		NoAdHash = saveBuffer.ReadString(NOAD_KEY_SIZE);
		NoAd = saveBuffer.ReadBool();
		BgmEnable = saveBuffer.ReadBool();
		SeEnable = saveBuffer.ReadBool();
		GraphicsQuality = saveBuffer.ReadBool();
		Coin = saveBuffer.ReadInt();
		HighScore = saveBuffer.ReadInt();
		Reboot = saveBuffer.ReadBool();
		RebootDate = saveBuffer.ReadLong();
		GoldInterval = saveBuffer.ReadInt();

		// バージョン2以降
		if (2 <= Version) {
			HighCombo = saveBuffer.ReadInt();
			ReviewFlag = saveBuffer.ReadBool();
			ReviewCount = saveBuffer.ReadInt();
			GameCount = saveBuffer.ReadInt();
			ReviewGameCount = saveBuffer.ReadInt();
		}
		else {
			HighCombo = 0;
			ReviewFlag = false;
			ReviewCount = 0;
			GameCount = 0;
			ReviewGameCount = 0;
		}

		// 現バージョンに統一
		Version = SAVE_VERSION;
	}


}

} // QuavoNor
