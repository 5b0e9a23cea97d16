using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace QuavoNor {
/*****************************************************************************
	セーブシステム
	Owns the system save data (SystemSaveData) and the reboot data (RebootSaveData), each in its own
	file under Application.persistentDataPath, and loads both on first use. A missing or damaged
	file gives fresh data: system data Clear()ed with GameParam.InitCoin coins, reboot data empty.
	A plain class (no scene object needed); it uses SaveDataHandle directly.
*****************************************************************************/
public class SaveSystem : Singleton<SaveSystem> {
	private static readonly string SYSTEM_FILE_NAME = "system.sav";
	private static readonly string REBOOT_FILE_NAME = "reboot.sav";

	// 広告削除キーの文字.
	private static readonly string NOAD_KEY_CHARS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

	private SystemSaveData systemData;
	private RebootSaveData rebootData;
	private SaveDataHandle systemHandle = new SaveDataHandle();
	private SaveDataHandle rebootHandle = new SaveDataHandle();


	/*****************************************************/
	// 初回アクセスで読み込み
	public SaveSystem() {
		systemData = new SystemSaveData();
		systemHandle.Init(SYSTEM_FILE_NAME, systemData);
		if (systemHandle.Load()) {
			// BootCount goes up only after a successful load, and it is not saved here.
			systemData.BootCount = systemData.BootCount + 1;
		}
		else {
			// 新規 (読み込み途中で失敗したデータは使わない).
			systemData = new SystemSaveData();
			systemData.Clear();
			// GameParam must already be loadable when SaveSystem is first accessed and the file is
			// missing or damaged.
			systemData.Coin = BaseScriptableObject<GameParam>.Entity.InitCoin;
			// Without rebinding, Save would keep writing the discarded object.
			systemHandle.Init(SYSTEM_FILE_NAME, systemData);
		}

		rebootData = new RebootSaveData();
		rebootHandle.Init(REBOOT_FILE_NAME, rebootData);
		if (!rebootHandle.Load()) {
			// Clear wipes any fields that a failed read left behind.
			rebootData.Clear();
		}
	}


	/*****************************************************/
	// システムデータ
	public SystemSaveData GetData() {
		return systemData;
	}

	public void Save() {
		// The bool result is dropped; a failed write only appears in the log.
		systemHandle.Save();
	}

	// ログイン日時を今にする.
	public void SetData_BeforeDate() {
		systemData.BeforeDate = DateTime.Now.Ticks;
	}


	/*****************************************************/
	// 広告削除
	// noAd: true = 購入済にする (新しいキーとそのハッシュを記録), false = 未購入に戻す.
	// save: true なら今すぐ保存 (StoreSystem は購入時 false で、後で ReserveSave する).
	public void SetData_NoAd(bool noAd, bool save) {
		if (noAd) {
			// Each purchase gets a new random key made from NOAD_KEY_CHARS.
			string key = RandomNumberGenerator.GetString(NOAD_KEY_CHARS, SystemSaveData.NOAD_KEY_SIZE);
			systemData.NoAdKey = key;
			systemData.NoAdHash = makeNoAdHash(key);
			systemData.NoAd = true;
		}
		else {
			systemData.NoAdKey = null;
			systemData.NoAdHash = null;
			systemData.NoAd = false;
		}

		if (save) {
			Save();
		}
	}

	// 広告削除済か: the flag counts only with a key whose hash matches.
	public bool GetData_NoAd() {
		if (!systemData.NoAd) {
			return false;
		}
		string key = systemData.NoAdKey;
		// A missing key or hash counts as not purchased, even when the flag is set.
		if (string.IsNullOrEmpty(key) || systemData.NoAdHash == null) {
			return false;
		}
		// The stored hash must equal the one recomputed from the stored key.
		return systemData.NoAdHash == makeNoAdHash(key);
	}

	// SHA-256(キー + 固定キー) の16進先頭 NOAD_KEY_SIZE 文字.
	private static string makeNoAdHash(string key) {
		byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key + SystemSaveData.NOAD_CONST_KEY));
		// Each hash byte gives two hex chars, so 32 bytes give 64; a NOAD_KEY_SIZE above 64 makes
		// Substring throw.
		return Convert.ToHexString(hash).Substring(0, SystemSaveData.NOAD_KEY_SIZE);
	}


	/*****************************************************/
	// リブートデータ
	public RebootSaveData GetRebootData() {
		return rebootData;
	}

	public void SaveReboot() {
		rebootHandle.Save();
	}

	// リブートデータを消す (システムデータ側のフラグと日時も).
	public void ClearRebootData() {
		rebootData.Clear();
		systemData.Reboot = false;
		// Only memory is changed here; callers must call Save and SaveReboot to persist it.
		systemData.RebootDate = 0;
	}

	// リブートデータの日時を今にする.
	public void SetData_RebootDate() {
		systemData.RebootDate = DateTime.Now.Ticks;
	}

	// リブートデータの日時が有効か: recorded, and not later than now (a clock set back).
	public bool CheckRebootDate() {
		long date = systemData.RebootDate;
		// A tick value outside DateTime's range would make the constructor throw, so it counts as
		// invalid.
		if (date <= 0 || DateTime.MaxValue.Ticks < date) {
			return false;
		}
		return new DateTime(date) <= DateTime.Now;
	}
}

} // QuavoNor
